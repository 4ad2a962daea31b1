-- Matrix entry on a document: Oracle XML forms the client's save blocks use, a purchase
-- document BUSPUR (table 9001) with its SKU lines BUSPURDT (9002, a matrix table) and the procedures
-- the matrix window calls (GetMatrixGrid3, GETMATRIXPRICE, checkbrand), store stock, status 57.

-- ---------------------------------------------------------------- Oracle XML
-- xmltype variables, xmlType.createXML(text), VALUE(t) of a row of TABLE(xmlsequence(extract(x, p)))
-- (the Oracle stand-in turns that into unnest(xpath(p, x))), and extractvalue(node, path): the text of
-- the node's first match. The save blocks read ids and quantities from it and compare them with
-- number columns, but also texts (names, phones) they store in text columns: Oracle converts the text
-- implicitly, so it gives an xmlval, a text that converts itself to a number where one is compared or
-- computed with, and to text/varchar/integer where it is stored or joined (||).
CREATE DOMAIN xmltype AS xml;
CREATE SCHEMA xmltype;
CREATE FUNCTION xmltype.createxml(p text) RETURNS xml LANGUAGE sql IMMUTABLE AS $$ SELECT xmlparse(document p) $$;
CREATE FUNCTION value(x xml) RETURNS xml LANGUAGE sql IMMUTABLE AS $$ SELECT x $$;
CREATE TYPE xmlval AS (v text);
CREATE FUNCTION xmlval_num(x xmlval) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT x.v::numeric $$;
CREATE FUNCTION xmlval_int(x xmlval) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT x.v::numeric::integer $$;
CREATE FUNCTION xmlval_text(x xmlval) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT x.v $$;
CREATE FUNCTION xmlval_varchar(x xmlval) RETURNS varchar LANGUAGE sql IMMUTABLE AS $$ SELECT x.v $$;
CREATE CAST (xmlval AS numeric) WITH FUNCTION xmlval_num(xmlval) AS IMPLICIT;
CREATE CAST (xmlval AS text) WITH FUNCTION xmlval_text(xmlval) AS IMPLICIT;
CREATE CAST (xmlval AS integer) WITH FUNCTION xmlval_int(xmlval) AS ASSIGNMENT;
CREATE CAST (xmlval AS varchar) WITH FUNCTION xmlval_varchar(xmlval) AS ASSIGNMENT;
CREATE FUNCTION xmlval_cat(a text, b xmlval) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT a || b.v $$;
CREATE FUNCTION xmlval_cat(a xmlval, b text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT a.v || b $$;
CREATE OPERATOR || (LEFTARG = text, RIGHTARG = xmlval, FUNCTION = xmlval_cat);
CREATE OPERATOR || (LEFTARG = xmlval, RIGHTARG = text, FUNCTION = xmlval_cat);
CREATE FUNCTION extractvalue(x xml, p text) RETURNS xmlval LANGUAGE sql IMMUTABLE AS $$
  SELECT ROW(nullif(trim(((xpath(p || '/text()', x))[1])::text), ''))::xmlval $$;

-- The list grid's save block (TSQL.SAVE) records each row's outcome in tmpmsg, Oracle's temporary
-- table whose rows go at commit (here a deferred trigger empties it), the failed row's message cut
-- by geterrm(message, length), and names the row with to_char(its key text).
CREATE TABLE tmpmsg (id numeric, msg varchar(400));
CREATE FUNCTION tmpmsg_clear() RETURNS trigger LANGUAGE plpgsql AS $$ BEGIN DELETE FROM tmpmsg; RETURN NULL; END $$;
CREATE CONSTRAINT TRIGGER tmpmsg_commit AFTER INSERT ON tmpmsg DEFERRABLE INITIALLY DEFERRED
  FOR EACH ROW EXECUTE FUNCTION tmpmsg_clear();
CREATE FUNCTION geterrm(p1 text, p2 integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT substr(regexp_replace(p1, '^ORA-[0-9]{5}: ', ''), 1, p2) $$;
CREATE FUNCTION to_char(p varchar) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT p::text $$;

-- ---------------------------------------------------------------- stock and its kinds
-- Stock of a SKU in a store (库存) and on its way there (在途).
CREATE TABLE defstock (storeid integer NOT NULL REFERENCES defstore(id), skuid integer NOT NULL REFERENCES defsku(id),
  qty numeric(12,2) DEFAULT 0, wayqty numeric(12,2) DEFAULT 0, PRIMARY KEY (storeid, skuid));
INSERT INTO defstock(storeid, skuid, qty, wayqty) VALUES (3, 101, 20, 0), (3, 102, 15, 5), (3, 104, 8, 0), (1, 101, 2, 0);

-- The matrix rows per colour: 1/2 the sending store's stock/in transit, 4/8 the receiving one's.
INSERT INTO sysstatus(id, statusname, cid) VALUES (57, '库存种类', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (5701, 57, 1, '发货库存', -1), (5702, 57, 2, '发货在途', -1), (5704, 57, 4, '收货库存', -1), (5708, 57, 8, '收货在途', -1);

-- A SKU's style (table 297 DEFSKU), the matrix window's style box.
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (4025, 297, 'STYLEID', '款号', 'DEFSKU.STYLEID', 327, 95, 4, 2, 1, '款号', 100, 5);

-- ---------------------------------------------------------------- the purchase document
-- FPRICE on the document: one purchase price for the whole document (the matrix asks for it).
CREATE TABLE buspur (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), storeid integer REFERENCES defstore(id),
  fprice numeric(12,2), qty numeric(12,2) DEFAULT 0, status integer DEFAULT 1, modifyid integer, modifytime timestamp);
CREATE TABLE buspurdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES buspur(id),
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0, fprice numeric(12,2));
INSERT INTO buspur(id, cid, billno, storeid, fprice) VALUES (1, 1, 'CG0001', 3, NULL), (2, 1, 'CG0002', 3, 45);

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol, showtype, saved) VALUES
  (9001, 'BUSPUR', '采购单', 'BUSPUR', 900102, 1, 900101, 0, 'ID DESC', 0, 'BusPur_Saved'),
  (9002, 'BUSPURDT', '采购明细', 'BUSPURDT', 900203, 1, 900201, 1, 'ID', 512, '');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, memo) VALUES
  (900101, 9001, 'ID', '编号', 'BUSPUR.ID', 0, 0, 1, 2, 1, '编号', 60, 1, ''),
  (900102, 9001, 'BILLNO', '单号', 'BUSPUR.BILLNO', 0, 95, 2, 2, 1, '单号', 120, 2, ''),
  (900103, 9001, 'STOREID', '入库仓', 'BUSPUR.STOREID', 0, 95, 2, 2, 1, '入库仓', 100, 3, '入库'),
  (900104, 9001, 'QTY', '数量', 'BUSPUR.QTY', 0, 16, 2, 2, 2, '数量', 80, 4, ''),
  (900105, 9001, 'MODIFYID', '修改人', 'BUSPUR.MODIFYID', 0, 0, 2, 2, 1, '修改人', 60, 5, ''),
  (900201, 9002, 'ID', '编号', 'BUSPURDT.ID', 0, 0, 1, 2, 1, '编号', 60, 1, ''),
  (900202, 9002, 'MASTERID', '主表', 'BUSPURDT.MASTERID', 0, 0, 1, 2, 1, '主表', 60, 2, ''),
  (900203, 9002, 'SKUID', '条码', 'BUSPURDT.SKUID', 297, 95, 4, 2, 1, '条码', 130, 3, ''),
  (4762, 9002, 'QTY', '数量', 'BUSPURDT.QTY', 0, 95, 2, 2, 2, '数量', 60, 4, ''),
  (900205, 9002, 'FPRICE', '单价', 'BUSPURDT.FPRICE', 0, 95, 2, 2, 2, '单价', 80, 5, '');
UPDATE syscolumn SET proptype = 32 WHERE id = 4762; -- a line's 数量 is required
UPDATE syscolumn SET "precision" = 2 WHERE id = 900205; -- 单价 in yuan and fen

-- Column 4762 is the quantity column whose precision and format every matrix window shows
-- quantities in: whole numbers.
UPDATE syscolumn SET "precision" = 0, customformat = '0' WHERE id = 4762;

-- ---------------------------------------------------------------- procedures
-- A SKU may be booked only when it exists in the user's company (p1 the brand, unused).
CREATE FUNCTION checkbrand(p1 text, p2 numeric, p3 numeric) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM defsku k JOIN sysuser u ON u.cid = k.cid WHERE k.id = p2 AND u.id = p3) THEN
    PERFORM geterr('条码' || p2 || '不存在');
  END IF;
END $$;

-- After the lines changed: a line without a price (one scanned in) takes the document's; the
-- document's quantity is the sum of its lines.
CREATE FUNCTION buspur_saved(p1 numeric, p2 numeric) RETURNS void LANGUAGE sql AS $$
  UPDATE buspurdt d SET fprice = b.fprice FROM buspur b WHERE b.id = p1 AND d.masterid = p1 AND d.fprice IS NULL;
  UPDATE buspur SET qty = (SELECT coalesce(sum(d.qty), 0) FROM buspurdt d WHERE d.masterid = p1) WHERE id = p1 $$;

-- The matrix of style p1 with the stock of the sending store p2 and the receiving store p3 (document
-- table p4, record p5; numbers, as the block's number variables pass them): 1 the SKUs (ID, CLRID, SIZEID, CLRFNAME) in colour order, 2 per SKU the sending
-- store's stock/in transit and the receiving store's stock/in transit, 3 the style (id, name), 4 the
-- style's sizes (SIZEID, SIZEFNAME) in size-column order.
CREATE FUNCTION getmatrixgrid3(p1 numeric, p2 numeric, p3 numeric, p4 numeric, p5 numeric,
  OUT r_out1 refcursor, OUT r_out2 refcursor, OUT r_out3 refcursor, OUT r_out4 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT k.id, k.clrid, k.sizeid, c.clrname AS clrfname FROM defsku k JOIN defclr c ON c.id = k.clrid
    JOIN defsize z ON z.id = k.sizeid WHERE k.styleid = p1 ORDER BY c.clr, z.sizecol;
  OPEN r_out2 FOR SELECT k.id, coalesce(o.qty, 0) AS origqty, coalesce(o.wayqty, 0) AS origway,
      coalesce(d.qty, 0) AS destqty, coalesce(d.wayqty, 0) AS destway
    FROM defsku k LEFT JOIN defstock o ON o.skuid = k.id AND o.storeid = p2 LEFT JOIN defstock d ON d.skuid = k.id AND d.storeid = p3
    WHERE k.styleid = p1 ORDER BY k.id;
  OPEN r_out3 FOR SELECT s.id, s.stylename FROM defstyle s WHERE s.id = p1;
  OPEN r_out4 FOR SELECT z.id AS sizeid, z.sizename AS sizefname FROM defsize z
    WHERE z.id IN (SELECT k.sizeid FROM defsku k WHERE k.styleid = p1) ORDER BY z.sizecol;
END $$;

-- The one price of a purchase document that all its lines take (empty when the document has none);
-- other documents have none.
CREATE FUNCTION getmatrixprice(p1 integer, p2 integer, p3 integer, p4 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  IF p2 = 9001 THEN SELECT b.fprice::text INTO r_out FROM buspur b WHERE b.id = p3; END IF;
END $$;

-- ---------------------------------------------------------------- the transfer document (BusTranEx)
-- A transfer BUSTRAN (table 9003) gathers goods into its store STOREID from the other stores: its lines
-- BUSTRANDT say how much of a SKU each sending store gives. The document's sub-item is the transfer
-- matrix BusTranEx. 4002: entering more than a store can give (可配) 1 asks, 2 refuses with a warning.
CREATE TABLE bustran (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), storeid integer REFERENCES defstore(id),
  status integer DEFAULT 1);
CREATE TABLE bustrandt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES bustran(id),
  storeid integer NOT NULL REFERENCES defstore(id), skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0);
INSERT INTO bustran(id, cid, billno, storeid) VALUES (1, 1, 'DB0001', 2);
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES (1, 4002, '超可配量', '2', 0);

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9003, 'BUSTRAN', '调拨单', 'BUSTRAN', 900302, 1, 900301, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (900301, 9003, 'ID',      '编号',   'BUSTRAN.ID',      0,  1,  2, 1, '编号', 60, 1, ''),
  (900302, 9003, 'BILLNO',  '单号',   'BUSTRAN.BILLNO',  95, 2,  2, 1, '单号', 120, 2, ''),
  (900303, 9003, 'STOREID', '调入仓', 'BUSTRAN.STOREID', 95, 2,  2, 1, '调入仓', 100, 3, ''),
  (900304, 9003, 'TRAN',    '调拨',   'BUSTRAN.TRAN',    95, 16, 2, 1, '调拨', 400, 4, 'BusTranEx');

-- A style in a colour is one entry of the transfer: its id is style id * 1000 + colour id.
-- The styles/colours that another store than the document's has in stock (ID, STYLE, CLRNAME,
-- STYLENAME, RPRICE, LOAD 0 = its stores not read yet).
CREATE FUNCTION bustranex_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT k.styleid * 1000 + k.clrid AS id, s.style, c.clrname, s.stylename, max(k.rprice) AS rprice, 0 AS load
    FROM defstock t JOIN defsku k ON k.id = t.skuid JOIN defstyle s ON s.id = k.styleid JOIN defclr c ON c.id = k.clrid
    WHERE t.qty > 0 AND t.storeid <> (SELECT b.storeid FROM bustran b WHERE b.id = p1)
    GROUP BY k.styleid, k.clrid, s.style, c.clr, c.clrname, s.stylename ORDER BY s.style, c.clr;
END $$;

-- Entry p2 of transfer p1: per sending store (one holding a SKU of it) and SKU the size, what the store
-- can give (its stock), what it sold (paid retail bills) and what this transfer takes (QTY).
CREATE FUNCTION bustranex_get2(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT p2 AS id, st.id AS storeid, st.store || ' ' || st.storename AS storefname, k.id AS skuid,
      z.id AS sizeid, z.sizecol, z.sizename AS sizefname, coalesce(t.qty, 0) AS qtycan,
      (SELECT coalesce(sum(d.qty), 0) FROM tmpretaildt d JOIN tmpretail r ON r.id = d.masterid
        WHERE r.storeid = st.id AND d.skuid = k.id AND r.status = 2) AS qtyout,
      coalesce((SELECT sum(d.qty) FROM bustrandt d WHERE d.masterid = p1 AND d.storeid = st.id AND d.skuid = k.id), 0) AS qty
    FROM defsku k JOIN defsize z ON z.id = k.sizeid CROSS JOIN defstore st LEFT JOIN defstock t ON t.storeid = st.id AND t.skuid = k.id
    WHERE k.styleid = p2 / 1000 AND k.clrid = p2 % 1000 AND st.id <> (SELECT b.storeid FROM bustran b WHERE b.id = p1)
      AND EXISTS (SELECT 1 FROM defstock x JOIN defsku y ON y.id = x.skuid
        WHERE x.storeid = st.id AND y.styleid = k.styleid AND y.clrid = k.clrid AND x.qty > 0)
    ORDER BY st.store, z.sizecol;
END $$;

-- Saves entry p2 of transfer p1: its lines are replaced by the XML's <R><S>store</S><K>sku</K><Q>qty</Q></R>.
CREATE FUNCTION bustranex_set(p1 integer, p2 integer, p3 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE
  r xml;
BEGIN
  DELETE FROM bustrandt d USING defsku k WHERE d.masterid = p1 AND k.id = d.skuid AND k.styleid = p2 / 1000 AND k.clrid = p2 % 1000;
  FOREACH r IN ARRAY xpath('/T/R', xmlparse(document p3)) LOOP
    INSERT INTO bustrandt(id, cid, masterid, storeid, skuid, qty)
      SELECT get_seq('BUSTRANDT'), b.cid, p1, extractvalue(r, 'R/S'), extractvalue(r, 'R/K'), extractvalue(r, 'R/Q')
      FROM bustran b WHERE b.id = p1;
  END LOOP;
END $$;

-- ---------------------------------------------------------------- navigation pages
-- 业务管理 (200) gets the purchase (535 NavPur), sales (420 NavSale) and stock (137 NavStock) navigation
-- pages; their tiles open modules by id: 147 the purchase list (table 9001) on NavPur and NavStock, and
-- the transfer list (table 9003) in NavSale's own group.
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (535, 200, 'NAV_PUR', '采购导航', 'nav', 2, '20003', 0, '', 0, 3),
  (420, 200, 'NAV_SALE', '销售导航', 'nav', 2, '20004', 0, '', 0, 4),
  (137, 200, 'NAV_STOCK', '库存导航', 'nav', 2, '20005', 0, '', 0, 5),
  (5351, 535, 'G_PUR', '采购业务', '', 3, '2000301', 0, '', 0, 1),
  (147, 5351, 'BUSPUR', '采购单', 'table', 4, '200030101', 2, '', 9001, 1),
  (4201, 420, 'G_TRAN', '调拨业务', '', 3, '2000401', 0, '', 0, 1),
  (4211, 4201, 'BUSTRAN', '调拨单', 'table', 4, '200040101', 2, '', 9003, 1);
