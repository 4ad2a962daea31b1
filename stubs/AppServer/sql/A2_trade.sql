-- Data exchange: 数据交换 (module 25010, table 2510 APIBUY) names another server's
-- company where this company buys (CCODE, its key SECRET, the address URL, this company's customer code
-- BUYER there) and, for a test run, a document number PCODE or a period PBEG..PEND. Its 其他 menu:
-- 下载采购单 (APIBUY_PUR()) fetches that company's submitted sales to us and saves each as a purchase
-- (apibuy_puradd); 上传采购退货 (APIBUY_PURRET()) and 上传零售单 (APIBUY_RETAIL()) send our purchase
-- returns and retail sales there (apibuy_purret, apibuy_retail) and mark them sent (ISSYNC). The other
-- server is the open API ebossapi.ashx (ashx_ebossapi, sql/99_openapi.sql), which answers these
-- requests ("api") in ebossapi_apibuy below, from its own company's data.

-- ---------------------------------------------------------------- the selling company (the other side)
-- Company 2501 sells to this company (its customer B001) the SKUs both know by the same codes (the one
-- database holds them once: its sales' lines name this company's SKU rows).
INSERT INTO syscompany(id, code, fname, name, appkey, copyright) VALUES (2501, '002501', '示例服饰厂', '示例服饰', 'K25-SECRET', 2);
INSERT INTO defbuyer(id, cid, buyer, buyername, credit) VALUES (2501, 2501, 'B001', '示例商贸', 100000);
ALTER TABLE bussale ADD COLUMN IF NOT EXISTS buyerid integer REFERENCES defbuyer(id), ADD COLUMN IF NOT EXISTS modifytime timestamp;
INSERT INTO bussale(id, cid, billno, buyerid, status, modifytime) VALUES
  (2501, 2501, 'FH2501', 2501, 2, TIMESTAMP '2026-12-01 10:00:00'), (2502, 2501, 'FH2502', 2501, 2, TIMESTAMP '2026-12-05 15:30:00'),
  (2503, 2501, 'FH2503', 2501, 1, TIMESTAMP '2026-12-06 09:00:00'), (2504, 2501, 'FH2504', 2501, 2, TIMESTAMP '2026-11-20 09:00:00');
INSERT INTO bussaledt(id, cid, masterid, skuid, qty, fprice) VALUES
  (2501, 2501, 2501, 101, 5, 50), (2502, 2501, 2501, 102, 3, 50), (2503, 2501, 2502, 101, 2, 48),
  (2504, 2501, 2503, 102, 9, 50), (2505, 2501, 2504, 102, 4, 50);
-- What a customer sends back (its purchase returns) and sold on (its retail sales), by its own numbers.
CREATE TABLE apibuyin (id serial PRIMARY KEY, cid integer NOT NULL, buyerid integer NOT NULL, kind varchar(10) NOT NULL,
  code varchar(50) NOT NULL, billdate varchar(10), sku varchar(30), qty numeric(12,2), fprice numeric(12,2),
  createtime timestamp DEFAULT localtimestamp(0));

-- The requests of a customer's 数据交换 to company p1 (v: appid, appkey, buyer, api, code, modifybeg, modifyend,
-- and the document sent as Table (its header) and Table1 (its lines)).
CREATE FUNCTION ebossapi_apibuy(p1 integer, v json) RETURNS text LANGUAGE plpgsql AS $$
DECLARE v_buyer integer; v_code text := coalesce(v->>'code', ''); v_data json; v_kind text;
BEGIN
  SELECT b.id INTO v_buyer FROM defbuyer b WHERE b.cid = p1 AND b.buyer = v->>'buyer';
  IF v_buyer IS NULL THEN RETURN json_build_object('success', false, 'error', '客户' || coalesce(v->>'buyer', '') || '不存在')::text; END IF;
  IF v->>'api' = 'apibuy_pur.tt4' THEN
    IF v_code = '' THEN
      -- The submitted sales to the customer changed in the period.
      SELECT coalesce(json_agg(json_build_object('masterid', b.billno) ORDER BY b.billno), '[]') INTO v_data FROM bussale b
        WHERE b.cid = p1 AND b.buyerid = v_buyer AND b.status = 2
          AND b.modifytime BETWEEN (v->>'modifybeg')::timestamp AND (v->>'modifyend')::timestamp;
    ELSE
      SELECT json_build_object('masterid', b.billno, 'billdate', to_char(b.modifytime, 'yyyymmdd'),
          'dt', (SELECT json_agg(json_build_object('sku', k.sku, 'qty', d.qty, 'fprice', d.fprice) ORDER BY d.id)
                 FROM bussaledt d JOIN defsku k ON k.id = d.skuid WHERE d.masterid = b.id))
        INTO v_data FROM bussale b WHERE b.cid = p1 AND b.buyerid = v_buyer AND b.status = 2 AND b.billno = v_code;
      IF v_data IS NULL THEN RETURN json_build_object('success', false, 'error', '单据' || v_code || '不存在')::text; END IF;
    END IF;
    RETURN json_build_object('success', true, 'data', v_data)::text;
  END IF;
  v_kind := CASE v->>'api' WHEN 'apibuy_purretadd.n' THEN 'PURRET' WHEN 'apibuy_retailadd.n' THEN 'RETAIL' END;
  IF v_kind IS NULL THEN RETURN json_build_object('success', false, 'error', '不支持的方法 ' || coalesce(v->>'api', ''))::text; END IF;
  IF json_array_length(coalesce(v->'Table', '[]')) = 0 OR json_array_length(coalesce(v->'Table1', '[]')) = 0 THEN
    RETURN json_build_object('success', false, 'error', '单据没有明细')::text;
  END IF;
  -- A document sent again replaces what it sent before.
  DELETE FROM apibuyin WHERE cid = p1 AND buyerid = v_buyer AND kind = v_kind AND code = v->'Table'->0->>'masterid';
  INSERT INTO apibuyin(cid, buyerid, kind, code, billdate, sku, qty, fprice)
    SELECT p1, v_buyer, v_kind, v->'Table'->0->>'masterid', v->'Table'->0->>'billdate', l->>'sku', (l->>'qty')::numeric, (l->>'fprice')::numeric
    FROM json_array_elements(v->'Table1') l;
  RETURN json_build_object('success', true)::text;
END $$;

-- ---------------------------------------------------------------- this company's side
CREATE TABLE apibuy (id integer PRIMARY KEY, cid integer NOT NULL, ccode varchar(20), url varchar(200), buyer varchar(20),
  secret varchar(100), isattr integer DEFAULT 0, storeid integer REFERENCES defstore(id), pcode varchar(50),
  pbeg timestamp, pend timestamp);
INSERT INTO apibuy(id, cid, ccode, url, buyer, secret, storeid, pbeg, pend) VALUES
  (1, 1, '002501', '', 'B001', 'K25-SECRET', 3, TIMESTAMP '2026-12-01 00:00:00', TIMESTAMP '2026-12-10 00:00:00');
ALTER TABLE buspur ADD COLUMN IF NOT EXISTS apicode varchar(50);
CREATE TABLE buspurret (id integer PRIMARY KEY, cid integer NOT NULL, masterid varchar(30) NOT NULL, billdate varchar(8),
  storeid integer REFERENCES defstore(id), status integer DEFAULT 2, issync integer DEFAULT 0, modifytime timestamp);
CREATE TABLE buspurretdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES buspurret(id),
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0, fprice numeric(12,2));
INSERT INTO buspurret(id, cid, masterid, billdate, storeid, status, modifytime) VALUES
  (1, 1, 'CT0001', '20261203', 3, 2, TIMESTAMP '2026-12-03 11:00:00'), (2, 1, 'CT0002', '20261212', 3, 2, TIMESTAMP '2026-12-12 11:00:00');
INSERT INTO buspurretdt(id, cid, masterid, skuid, qty, fprice) VALUES (1, 1, 1, 101, 2, 50), (2, 1, 2, 102, 1, 50);
ALTER TABLE busretail ADD COLUMN IF NOT EXISTS issync integer DEFAULT 0;
INSERT INTO busretail(cid, masterid, billdate, store, status, createtime, submitdate, qty, famount)
  VALUES (1, 'LS2501', '20261204', 'S01', 2, TIMESTAMP '2026-12-04 12:00:00', TIMESTAMP '2026-12-04 12:00:00', 3, 277);
INSERT INTO busretaildt(masterid, sku, qty, dprice, rprice, fprice, famount, status)
  SELECT r.id, x.sku, x.qty, 99, 99, x.fprice, x.qty * x.fprice, 1
  FROM busretail r, (VALUES ('S2601-01-S', 2, 89), ('S2601-01-M', 1, 99)) x(sku, qty, fprice) WHERE r.masterid = 'LS2501';

INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (25010, 25002, 'APIBUY', '数据交换', 'table', 4, '200250108', 2, '', 2510, 8);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2510, 'APIBUY', '数据交换', 'APIBUY', 251002, 57, 251001, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (251001, 2510, 'ID',     '编号',     'APIBUY.ID',     0,   0,  1,  2,  1, '编号', 60, 1, ''),
  (251002, 2510, 'CCODE',  '对方账套', 'APIBUY.CCODE',  0,   95, 2,  2,  1, '对方账套', 80, 2, ''),
  (251003, 2510, 'URL',    '服务器地址', 'APIBUY.URL',  0,   95, 2,  2,  1, '服务器地址', 200, 3, ''),
  (251004, 2510, 'BUYER',  '客户编号', 'APIBUY.BUYER',  0,   95, 2,  2,  1, '客户编号', 80, 4, ''),
  (251005, 2510, 'SECRET', '密钥',     'APIBUY.SECRET', 0,   15, 2,  2,  1, '密钥', 120, 5, ''),
  (251006, 2510, 'STOREID', '入库仓',  'APIBUY.STOREID', 311, 95, 4, 2,  1, '入库仓', 100, 6, ''),
  (251007, 2510, 'PCODE',  '测试单号', 'APIBUY.PCODE',  0,   95, 2,  2,  1, '测试单号', 100, 7, ''),
  (251008, 2510, 'PBEG',   '开始时间', 'APIBUY.PBEG',   0,   95, 2,  2,  1, '开始时间', 140, 8, ''),
  (251009, 2510, 'PEND',   '结束时间', 'APIBUY.PEND',   0,   95, 2,  2,  1, '结束时间', 140, 9, ''),
  (251010, 2510, 'APIBUY_PUR',    '下载采购单',   '', 0, 4, 64, 2, 1, '下载采购单', 0, 10, 'APIBUY_PUR()'),
  (251011, 2510, 'APIBUY_PURRET', '上传采购退货', '', 0, 4, 64, 2, 1, '上传采购退货', 0, 11, 'APIBUY_PURRET()'),
  (251012, 2510, 'APIBUY_RETAIL', '上传零售单',   '', 0, 4, 64, 2, 1, '上传零售单', 0, 12, 'APIBUY_RETAIL()');

-- A sale fetched through exchange p2 (p3 the reply as XML: <DS><data><masterid/><dt><sku/><qty/><fprice/></dt>..</data></DS>)
-- becomes a purchase of company p1 into the exchange's store, its lines by SKU code; each sale is taken once.
CREATE FUNCTION apibuy_puradd(p1 numeric, p2 numeric, p3 text, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE x xml := p3::xml; v_code text; v_id integer; d record; v_sku integer;
BEGIN
  v_code := (xpath('/DS/data/masterid/text()', x))[1]::text;
  IF v_code IS NULL THEN PERFORM geterr('没有单号'); END IF;
  IF EXISTS (SELECT 1 FROM buspur b WHERE b.cid = p1 AND b.apicode = v_code) THEN PERFORM geterr('采购单' || v_code || '已下载'); END IF;
  v_id := (SELECT coalesce(max(id), 0) + 1 FROM buspur);
  INSERT INTO buspur(id, cid, billno, storeid, apicode) SELECT v_id, p1, 'CG' || v_code, a.storeid, v_code FROM apibuy a WHERE a.id = p2 AND a.cid = p1;
  IF NOT FOUND THEN PERFORM geterr('数据交换设置不存在'); END IF;
  FOR d IN SELECT (xpath('/dt/sku/text()', t))[1]::text AS sku, (xpath('/dt/qty/text()', t))[1]::text::numeric AS qty,
      (xpath('/dt/fprice/text()', t))[1]::text::numeric AS fprice FROM unnest(xpath('/DS/data/dt', x)) t LOOP
    SELECT k.id INTO v_sku FROM defsku k WHERE k.cid = p1 AND k.sku = d.sku;
    IF v_sku IS NULL THEN PERFORM geterr('条码' || d.sku || '不存在'); END IF;
    INSERT INTO buspurdt(id, cid, masterid, skuid, qty, fprice)
      VALUES ((SELECT coalesce(max(id), 0) + 1 FROM buspurdt), p1, v_id, v_sku, d.qty, d.fprice);
  END LOOP;
  PERFORM buspur_saved(v_id, 0);
  r_out := v_id::text;
END $$;

-- Purchase returns of company p1 to send through exchange p2: with no number p3 those not yet sent that
-- changed in p4..p5 (their numbers); with one, its header and its lines.
CREATE FUNCTION apibuy_purret(p1 numeric, p2 numeric, p3 text, p4 text, p5 text, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce(p3, '') = '' THEN
    OPEN r_out1 FOR SELECT r.masterid FROM buspurret r WHERE r.cid = p1 AND r.status = 2 AND r.issync = 0
      AND r.modifytime BETWEEN p4::timestamp AND p5::timestamp ORDER BY r.masterid;
    OPEN r_out2 FOR SELECT 1 AS none WHERE false;
  ELSE
    OPEN r_out1 FOR SELECT r.masterid, r.billdate FROM buspurret r WHERE r.cid = p1 AND r.masterid = p3;
    OPEN r_out2 FOR SELECT k.sku, d.qty, d.fprice FROM buspurret r JOIN buspurretdt d ON d.masterid = r.id JOIN defsku k ON k.id = d.skuid
      WHERE r.cid = p1 AND r.masterid = p3 ORDER BY d.id;
  END IF;
END $$;

-- Retail sales of company p1 to send, as apibuy_purret does for returns.
CREATE FUNCTION apibuy_retail(p1 numeric, p2 numeric, p3 text, p4 text, p5 text, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce(p3, '') = '' THEN
    OPEN r_out1 FOR SELECT r.masterid FROM busretail r WHERE r.cid = p1 AND r.status = 2 AND coalesce(r.issync, 0) = 0
      AND coalesce(r.submitdate, r.createtime) BETWEEN p4::timestamp AND p5::timestamp ORDER BY r.masterid;
    OPEN r_out2 FOR SELECT 1 AS none WHERE false;
  ELSE
    OPEN r_out1 FOR SELECT r.masterid, r.billdate FROM busretail r WHERE r.cid = p1 AND r.masterid = p3;
    OPEN r_out2 FOR SELECT d.sku, d.qty, d.fprice FROM busretail r JOIN busretaildt d ON d.masterid = r.id
      WHERE r.cid = p1 AND r.masterid = p3 ORDER BY d.id;
  END IF;
END $$;
