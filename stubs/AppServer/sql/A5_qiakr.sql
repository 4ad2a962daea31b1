-- qiakr (洽客) product sync: the supplier's brands, categories with their norms and stores that
-- QKHelper downloads (QKBrand_Get, QKCATEGORY_Get, QKProductNorms_Get, QKStore_Get take the qiakr replies as
-- XML), the styles it uploads (QKProduct_GetId, QKProduct_SetId), and the stock, prices and store shelves of
-- an uploaded style (QKPRODUCTSTORE_GET, QKPRODUCTSTORE_GETSTOCK). A qiakr store is one of the company's
-- stores when its extCode is that store's code; the supplier's (总仓) stock is the store coded by 3407.
-- Menu 洽客 (28001) under 系统设置: the lists QKBRAND, QKCATEGORY, QKSTORE, QKPRODUCT and their 其他 actions.

UPDATE sysparm SET parmvalue = 'W01' WHERE cid = 1 AND parmcode = 3407;

-- The qiakr platform's brands, categories and norms are the account's, not a company's (their procedures
-- take no company): the list of every company with a qiakr account (sysparm 3401) shows them, once each, so
-- that a style's brand and category (foreign keys to these lists) are one row each.
CREATE TABLE qkbrand (id integer PRIMARY KEY, brandname varchar(100), gettime timestamp DEFAULT localtimestamp(0));
CREATE TABLE qkcategory (
  id integer PRIMARY KEY, familyid integer NOT NULL, familyname varchar(100), familypriority varchar(20),
  categoryname varchar(100), gettime timestamp DEFAULT localtimestamp(0));
CREATE TABLE qkproductnorms (
  categoryid integer NOT NULL, normsid integer NOT NULL, normsname varchar(100), PRIMARY KEY (categoryid, normsid));
CREATE TABLE qkstore (
  cid integer NOT NULL, id integer NOT NULL, name varchar(100), extcode varchar(50),
  gettime timestamp DEFAULT localtimestamp(0), PRIMARY KEY (cid, id));
-- A style's qiakr fields (its id is the style's) and the product and stock ids qiakr gave it, or the error
-- of its last upload.
CREATE TABLE qkproduct (
  id integer PRIMARY KEY REFERENCES defstyle(id), cid integer NOT NULL, categoryid integer, brandid integer,
  limitcount integer DEFAULT 0, limitdelivery integer DEFAULT 0, commissiontype integer DEFAULT 0,
  commissionrate numeric(6,2) DEFAULT 0, commissionvalue numeric(12,2) DEFAULT 0, coupondisable integer DEFAULT 0,
  productid integer, stockid integer, error varchar(1000) DEFAULT '', settime timestamp);
INSERT INTO qkproduct(id, cid, categoryid, brandid) VALUES (11, 1, 11, 101), (12, 1, 21, 102);

CREATE VIEW qkbrandlist AS SELECT c.cid, b.id, b.brandname, b.gettime FROM qkbrand b
  CROSS JOIN (SELECT DISTINCT cid FROM sysparm WHERE parmcode = 3401) c;
CREATE VIEW qkcategorylist AS
  SELECT c.cid, g.id, g.categoryname, g.familyname,
    (SELECT string_agg(n.normsid || ' ' || n.normsname, ',' ORDER BY n.normsid) FROM qkproductnorms n WHERE n.categoryid = g.familyid) AS norms,
    g.gettime
  FROM qkcategory g CROSS JOIN (SELECT DISTINCT cid FROM sysparm WHERE parmcode = 3401) c;
CREATE VIEW qkstorelist AS
  SELECT q.cid, q.id, q.name, q.extcode, s.storename, q.gettime
  FROM qkstore q LEFT JOIN defstore s ON s.cid = q.cid AND s.store = q.extcode AND s.isdel = 0;
CREATE VIEW qkproductlist AS
  SELECT s.id, s.cid, s.style, s.stylename, p.categoryid, p.brandid, p.productid, p.stockid, p.error, p.settime
  FROM defstyle s LEFT JOIN qkproduct p ON p.id = s.id
  WHERE s.isdel = 0;
-- 修改 on 洽客商品 gives the style its qiakr category and brand, which its upload reads.
CREATE FUNCTION qkproductlist_set() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO qkproduct(id, cid, categoryid, brandid) VALUES (OLD.id, OLD.cid, NEW.categoryid, NEW.brandid)
  ON CONFLICT (id) DO UPDATE SET categoryid = excluded.categoryid, brandid = excluded.brandid;
  RETURN NEW;
END $$;
CREATE TRIGGER qkproductlist_set INSTEAD OF UPDATE ON qkproductlist FOR EACH ROW EXECUTE FUNCTION qkproductlist_set();

-- One page of brands (the qk_brand reply as XML).
CREATE FUNCTION qkbrand_get(p1 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v xml;
BEGIN
  FOR v IN SELECT unnest(xpath('/qk_brand/brandList/qk_brandList', p1::xml)) LOOP
    INSERT INTO qkbrand(id, brandname) VALUES ((xpath('/*/id/text()', v))[1]::text::integer, (xpath('/*/brandName/text()', v))[1]::text)
    ON CONFLICT (id) DO UPDATE SET brandname = excluded.brandname, gettime = localtimestamp(0);
  END LOOP;
END $$;

-- The categories (qk_category): each secondary category under its family.
CREATE FUNCTION qkcategory_get(p1 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE f xml; v xml;
BEGIN
  FOR f IN SELECT unnest(xpath('/qk_category/categoryList/qk_categoryList', p1::xml)) LOOP
    FOR v IN SELECT unnest(xpath('/*/categorySecondaryList/qk_categorySecondaryList', f)) LOOP
      INSERT INTO qkcategory(id, familyid, familyname, familypriority, categoryname)
      VALUES ((xpath('/*/categorySecondaryId/text()', v))[1]::text::integer, (xpath('/*/categoryFamilyId/text()', f))[1]::text::integer,
              (xpath('/*/categoryFamilyName/text()', f))[1]::text, (xpath('/*/familyPriority/text()', f))[1]::text,
              (xpath('/*/categorySecondaryName/text()', v))[1]::text)
      ON CONFLICT (id) DO UPDATE SET familyid = excluded.familyid, familyname = excluded.familyname,
        familypriority = excluded.familypriority, categoryname = excluded.categoryname, gettime = localtimestamp(0);
    END LOOP;
  END LOOP;
END $$;

-- The norms of every family (qk_productNorms): a family's norms are replaced by the ones sent.
CREATE FUNCTION qkproductnorms_get(p1 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v xml;
BEGIN
  DELETE FROM qkproductnorms WHERE categoryid IN (SELECT (xpath('/*/categoryId/text()', x))[1]::text::integer
    FROM unnest(xpath('/qk_productNorms/productNormsList/qk_productNormsList', p1::xml)) x);
  FOR v IN SELECT unnest(xpath('/qk_productNorms/productNormsList/qk_productNormsList', p1::xml)) LOOP
    INSERT INTO qkproductnorms(categoryid, normsid, normsname)
    VALUES ((xpath('/*/categoryId/text()', v))[1]::text::integer, (xpath('/*/normsId/text()', v))[1]::text::integer,
            (xpath('/*/normsName/text()', v))[1]::text)
    ON CONFLICT (categoryid, normsid) DO UPDATE SET normsname = excluded.normsname;
  END LOOP;
END $$;

-- The company's qiakr stores (qk_store).
CREATE FUNCTION qkstore_get(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v xml;
BEGIN
  FOR v IN SELECT unnest(xpath('/qk_store/storeList/qk_storeList', p2::xml)) LOOP
    INSERT INTO qkstore(cid, id, name, extcode)
    VALUES (p1, (xpath('/*/id/text()', v))[1]::text::integer, (xpath('/*/name/text()', v))[1]::text,
            coalesce((xpath('/*/extCode/text()', v))[1]::text, ''))
    ON CONFLICT (cid, id) DO UPDATE SET name = excluded.name, extcode = excluded.extcode, gettime = localtimestamp(0);
  END LOOP;
END $$;

-- Style p1 for qiakr: T0 the product's fields (its tag price the highest SKU price), T1 its SKUs with the
-- supplier's stock (store 3407).
CREATE FUNCTION qkproduct_getid(p1 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT s.style AS productcode, s.stylename AS productname, p.categoryid AS categorysecondaryid,
      (SELECT max(k.rprice) FROM defsku k WHERE k.styleid = s.id) AS tagprice, p.brandid, p.limitcount, p.limitdelivery,
      p.commissiontype, p.commissionrate, p.commissionvalue, p.coupondisable
    FROM defstyle s LEFT JOIN qkproduct p ON p.id = s.id WHERE s.id = p1;
  OPEN r_out2 FOR SELECT k.clrname, k.sizename, coalesce(t.qty, 0)::integer AS qty, k.sku, k.rprice
    FROM defskuview k
      LEFT JOIN defstock t ON t.skuid = k.id AND t.storeid = (SELECT d.id FROM defstore d JOIN sysparm m ON m.cid = d.cid
        AND m.parmcode = 3407 AND m.parmvalue = d.store WHERE d.cid = k.cid)
    WHERE k.styleid = p1 ORDER BY k.id;
END $$;

-- The upload's outcome: qiakr's product and stock ids, or (p4) its error, which keeps the ids it had.
CREATE FUNCTION qkproduct_setid(p1 integer, p2 integer, p3 integer, p4 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO qkproduct(id, cid) SELECT s.id, s.cid FROM defstyle s WHERE s.id = p1 ON CONFLICT (id) DO NOTHING;
  IF coalesce(p4, '') = '' THEN
    UPDATE qkproduct SET productid = p2, stockid = p3, error = '', settime = localtimestamp(0) WHERE id = p1;
  ELSE
    UPDATE qkproduct SET error = p4, settime = localtimestamp(0) WHERE id = p1;
  END IF;
END $$;

-- Uploaded style p1: its stock id, the qiakr stores that are the company's stores (ids), its name.
CREATE FUNCTION qkproductstore_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT coalesce(p.stockid::text, '') AS stockids,
      coalesce((SELECT string_agg(q.id::text, ',' ORDER BY q.id) FROM qkstore q
        JOIN defstore d ON d.cid = q.cid AND d.store = q.extcode AND d.isdel = 0 WHERE q.cid = s.cid), '') AS storeids,
      s.style || ' ' || s.stylename AS name
    FROM defstyle s LEFT JOIN qkproduct p ON p.id = s.id WHERE s.id = p1;
END $$;

-- The stock and prices of style p1's SKUs: p2 = 1 the supplier's (store 3407), 0 each qiakr store's (StoreId)
-- from its store.
CREATE FUNCTION qkproductstore_getstock(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  IF p2 = 1 THEN
    OPEN r_out1 FOR SELECT k.sku, coalesce(t.qty, 0)::integer AS qty, k.rprice
      FROM defskuview k
        LEFT JOIN defstock t ON t.skuid = k.id AND t.storeid = (SELECT d.id FROM defstore d JOIN sysparm m ON m.cid = d.cid
          AND m.parmcode = 3407 AND m.parmvalue = d.store WHERE d.cid = k.cid)
      WHERE k.styleid = p1 ORDER BY k.id;
  ELSE
    OPEN r_out1 FOR SELECT k.sku, coalesce(t.qty, 0)::integer AS qty, k.rprice, q.id AS storeid
      FROM defskuview k JOIN qkstore q ON q.cid = k.cid
        JOIN defstore d ON d.cid = q.cid AND d.store = q.extcode AND d.isdel = 0
        LEFT JOIN defstock t ON t.skuid = k.id AND t.storeid = d.id
      WHERE k.styleid = p1 ORDER BY q.id, k.id;
  END IF;
END $$;

-- ---------------------------------------------------------------- menu and lists
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2801, 'QKBRAND', '洽客品牌', 'QKBRANDLIST', 280102, 1, 280101, 1, 'ID'),
  (2802, 'QKCATEGORY', '洽客品类', 'QKCATEGORYLIST', 280202, 1, 280201, 1, 'ID'),
  (2803, 'QKSTORE', '洽客门店', 'QKSTORELIST', 280302, 1, 280301, 1, 'ID'),
  (2804, 'QKPRODUCT', '洽客商品', 'QKPRODUCTLIST', 280402, 1, 280401, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (280101, 2801, 'ID',           '品牌ID',   'QKBRAND.ID',              0, 1, 2, 1, '品牌ID', 80, 1, ''),
  (280102, 2801, 'BRANDNAME',    '品牌',     'QKBRAND.BRANDNAME',      48, 2, 2, 1, '品牌', 160, 2, ''),
  (280103, 2801, 'GETTIME',      '下载时间', 'QKBRAND.GETTIME',        48, 2, 2, 1, '下载时间', 130, 3, ''),
  (280104, 2801, 'GETBRAND',     '下载品牌', '',                       16, 64, 2, 1, '下载品牌', 0, 4, 'QKBRAND_GET()'),
  (280201, 2802, 'ID',           '品类ID',   'QKCATEGORY.ID',           0, 1, 2, 1, '品类ID', 80, 1, ''),
  (280202, 2802, 'CATEGORYNAME', '品类',     'QKCATEGORY.CATEGORYNAME', 48, 2, 2, 1, '品类', 120, 2, ''),
  (280203, 2802, 'FAMILYNAME',   '大类',     'QKCATEGORY.FAMILYNAME',   48, 2, 2, 1, '大类', 120, 3, ''),
  (280204, 2802, 'NORMS',        '规格',     'QKCATEGORY.NORMS',        48, 2, 2, 1, '规格', 160, 4, ''),
  (280205, 2802, 'GETTIME',      '下载时间', 'QKCATEGORY.GETTIME',      48, 2, 2, 1, '下载时间', 130, 5, ''),
  (280206, 2802, 'GETCATEGORY',  '下载品类', '',                       16, 64, 2, 1, '下载品类', 0, 6, 'QKCATEGORY_GET()'),
  (280301, 2803, 'ID',           '门店ID',   'QKSTORE.ID',              0, 1, 2, 1, '门店ID', 80, 1, ''),
  (280302, 2803, 'NAME',         '洽客门店', 'QKSTORE.NAME',           48, 2, 2, 1, '洽客门店', 160, 2, ''),
  (280303, 2803, 'EXTCODE',      '外部编码', 'QKSTORE.EXTCODE',        48, 2, 2, 1, '外部编码', 100, 3, ''),
  (280304, 2803, 'STORENAME',    '店铺',     'QKSTORE.STORENAME',      48, 2, 2, 1, '店铺', 120, 4, ''),
  (280305, 2803, 'GETTIME',      '下载时间', 'QKSTORE.GETTIME',        48, 2, 2, 1, '下载时间', 130, 5, ''),
  (280306, 2803, 'GETSTORE',     '下载门店', '',                       16, 64, 2, 1, '下载门店', 0, 6, 'QKSTORE_GET()'),
  (280401, 2804, 'ID',           '编号',     'QKPRODUCT.ID',            0, 1, 2, 1, '编号', 60, 1, ''),
  (280402, 2804, 'STYLE',        '款号',     'QKPRODUCT.STYLE',        52, 2, 2, 1, '款号', 100, 2, ''),
  (280403, 2804, 'STYLENAME',    '品名',     'QKPRODUCT.STYLENAME',    52, 2, 2, 1, '品名', 120, 3, ''),
  (280404, 2804, 'CATEGORYID',   '洽客品类', 'QKPRODUCT.CATEGORYID',   28, 4, 2, 1, '洽客品类', 100, 4, ''),
  (280405, 2804, 'BRANDID',      '洽客品牌', 'QKPRODUCT.BRANDID',      28, 4, 2, 1, '洽客品牌', 100, 5, ''),
  (280406, 2804, 'PRODUCTID',    '商品ID',   'QKPRODUCT.PRODUCTID',    48, 2, 2, 1, '商品ID', 80, 6, ''),
  (280407, 2804, 'STOCKID',      '库位ID',   'QKPRODUCT.STOCKID',      48, 2, 2, 1, '库位ID', 80, 7, ''),
  (280408, 2804, 'ERROR',        '上传错误', 'QKPRODUCT.ERROR',        48, 2, 2, 1, '上传错误', 200, 8, ''),
  (280409, 2804, 'SETTIME',      '上传时间', 'QKPRODUCT.SETTIME',      48, 2, 2, 1, '上传时间', 130, 9, ''),
  (280410, 2804, 'SET1',         '上传款式', '',                       16, 64, 2, 1, '上传款式', 0, 10, 'QKPRODUCT_SET1()'),
  (280411, 2804, 'WARE',         '库存价格到总仓', '',                 16, 64, 2, 1, '库存价格到总仓', 0, 11, 'QKPRODUCT_WARE()'),
  (280412, 2804, 'STORE',        '库存价格到门店', '',                 16, 64, 2, 1, '库存价格到门店', 0, 12, 'QKPRODUCT_STORE()'),
  (280413, 2804, 'WARESTORE',    '库存价格到总仓和门店', '',           16, 64, 2, 1, '库存价格到总仓和门店', 0, 13, 'QKPRODUCT_WARESTORE()'),
  (280414, 2804, 'UP',           '上架到门店', '',                     16, 64, 2, 1, '上架到门店', 0, 14, 'QKPRODUCT_UP()'),
  (280415, 2804, 'DOWN',         '下架到门店', '',                     16, 64, 2, 1, '下架到门店', 0, 15, 'QKPRODUCT_DOWN()');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (28001, 102, 'G_QK', '洽客', '', 3, '1000228', 0, '', 0, 28),
  (28002, 28001, 'QKBRAND', '洽客品牌', 'table', 4, '100022801', 2, '', 2801, 1),
  (28003, 28001, 'QKCATEGORY', '洽客品类', 'table', 4, '100022802', 2, '', 2802, 2),
  (28004, 28001, 'QKSTORE', '洽客门店', 'table', 4, '100022803', 2, '', 2803, 3),
  (28005, 28001, 'QKPRODUCT', '洽客商品', 'table', 4, '100022804', 2, '', 2804, 4);
-- 洽客商品's 修改: the style's 洽客品类 and 洽客品牌, picked from the downloaded lists.
UPDATE systable SET actiontype = 17 WHERE id = 2804;
UPDATE syscolumn SET fkid = CASE id WHEN 280404 THEN 2802 ELSE 2801 END WHERE id IN (280404, 280405);
