-- WMS middle platform (中台): the WMS in and out orders (WMSIN/WMSINDT, WMSOUT/WMSOUTDT) with
-- their steps and uploads, the downloads from the 中台 (styles, in/out orders, 预配单, 调拨入库, 物料采购),
-- and the out order's boxes (WMSOUTBOX/WMSOUTBOXDT) with their packing-list prints.
--
-- The 中台 is another server speaking the same API.ashx protocol. Its stand-in is this server under its
-- own account (company 000029 中台, token of user 29001): the client posts WMSAPI_SET, WMSAPI_STYLE_GET,
-- WMSAPI_GETID, WMSAPI_PREALLOCATE_GET, WMSAPI_PROIN_GET and WMSAPI_ACCPROVIDEMIN_GET to the address and
-- token SysParm_GetWMS gives (company parameters 4534 address, 4535 token), and they are answered from
-- the 中台's own data (tables wmsapi_*), which also keep what is uploaded. The server-side procedures
-- that fetch from the 中台 themselves (style_api.*, wms_api.*, usp_T_PreAllocate) are given its address
-- and token, or read the company's, and read the 中台's data under that token.

-- ---------------------------------------------------------------- the 中台's account and settings
INSERT INTO syscompany(id, code, fname, name, appkey, copyright) VALUES (29, '000029', '仓储中台', '中台', '', 2);
INSERT INTO sysuser(id, cid, usercode, username, loginpswd, companycode, companyfname, token) VALUES
  (29001, 29, 'WMS', '中台接口', '', '000029', '仓储中台', 'wms-token-000029');

-- 4534/4535: the 中台's API address (as HttpProvider.POSTURL, the path before /API.ashx) and token;
-- 3525: upload the WMS orders to the 中台; 4536/4537: in/out orders downloaded up to; 4539: 调拨入库 from;
-- 4538: the style/supplier upload address. The style download time is the parameter of code apiGetStyle.
ALTER TABLE sysparm ADD COLUMN IF NOT EXISTS code varchar(50);
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile, code) VALUES
  (1, 3525, '上传WMS中台', '1', 0, NULL),
  (1, 4534, 'WMS中台地址', 'http://127.0.0.1:18080/eBoss_YUN', 0, NULL),
  (1, 4535, 'WMS中台令牌', 'wms-token-000029', 0, NULL),
  (1, 4536, '中台入库单下载时间', to_char(localtimestamp(0) - interval '7 days', 'yyyy-mm-dd hh24:mi:ss'), 0, NULL),
  (1, 4537, '中台出库单下载时间', to_char(localtimestamp(0) - interval '7 days', 'yyyy-mm-dd hh24:mi:ss'), 0, NULL),
  (1, 4538, '款号供应商上传地址', 'http://127.0.0.1:18080/eBoss_YUN', 0, NULL),
  (1, 4539, '调拨入库下载时间', to_char(localtimestamp(0) - interval '7 days', 'yyyy-mm-dd hh24:mi:ss'), 0, NULL),
  (1, 4540, '中台款号下载时间', to_char(localtimestamp(0) - interval '7 days', 'yyyy-mm-dd hh24:mi:ss'), 0, 'apiGetStyle');
-- The parameters by code (code) or number (paracode), as the download handlers read and move them
-- (to_char(:p1, 'yyyy-mm-dd hh24:mi:ss') of a bound time: Oracle takes the text as the time it is).
CREATE OR REPLACE FUNCTION to_char(p1 text, p2 text) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN p1 ~ '^\s*\d{4}-\d' THEN to_char(p1::timestamp, p2) ELSE to_char(p1::numeric, p2) END $$;
CREATE VIEW syspara AS SELECT cid, parmcode::varchar AS paracode, code, parmvalue AS value FROM sysparm;

-- The 中台's address and token for company p1 (p2 unused): one row, none when no address is set.
CREATE FUNCTION sysparm_getwms(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT a.parmvalue AS url, coalesce(t.parmvalue, '') AS token
    FROM sysparm a LEFT JOIN sysparm t ON t.cid = a.cid AND t.parmcode = 4535
    WHERE a.cid = p1 AND a.parmcode = 4534 AND coalesce(a.parmvalue, '') <> '';
END $$;

-- ---------------------------------------------------------------- the 中台's own data
-- Its catalogue (brands, styles, SKUs), its documents by kind (IN/OUT in and out orders, PRE 预配单,
-- PROIN 调拨入库, ACCMIN 物料采购) with their lines, and the orders uploaded to it.
CREATE TABLE wmsapi_brand (brand_code varchar(20) PRIMARY KEY, brand_name varchar(50));
CREATE TABLE wmsapi_style (style_code varchar(30) PRIMARY KEY, style_name varchar(60), brand_code varchar(20),
  price numeric(12,2) DEFAULT 0, modifytime timestamp);
CREATE TABLE wmsapi_sku (sku varchar(30) PRIMARY KEY, style_code varchar(30));
CREATE TABLE wmsapi_doc (id integer PRIMARY KEY, kind varchar(10) NOT NULL, code varchar(30) NOT NULL, mtype integer DEFAULT 0,
  doctype varchar(20), store varchar(20), store2 varchar(20), partner varchar(50), d_date date, modifytime timestamp,
  UNIQUE (kind, code));
CREATE TABLE wmsapi_docdt (docid integer NOT NULL REFERENCES wmsapi_doc(id), item varchar(30) NOT NULL, itemname varchar(60),
  qty numeric(12,2), price numeric(12,2) DEFAULT 0);
CREATE TABLE wmsapi_upload (id serial PRIMARY KEY, isin integer, doctype varchar(20), code varchar(30), diffremark varchar(500),
  createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE wmsapi_uploaddt (uploadid integer NOT NULL REFERENCES wmsapi_upload(id), sku varchar(30), qty numeric(12,2));

INSERT INTO wmsapi_brand VALUES ('B29', '中台品牌'), ('B30', '中台二线');
INSERT INTO wmsapi_style VALUES
  ('W2901', '中台衬衫', 'B29', 159, localtimestamp(0) - interval '2 days'),
  ('W2902', '中台外套', 'B30', 459, localtimestamp(0) - interval '30 days'),
  ('T100', '纯棉T恤', 'B29', 99, localtimestamp(0) - interval '30 days'),
  ('J200', '牛仔裤', 'B29', 259, localtimestamp(0) - interval '30 days');
INSERT INTO wmsapi_sku VALUES ('W2901-01-M', 'W2901'), ('W2901-01-L', 'W2901'), ('W2902-02-L', 'W2902'),
  ('T100-01-M', 'T100'), ('T100-01-L', 'T100'), ('J200-02-30', 'J200');
INSERT INTO wmsapi_doc(id, kind, code, mtype, doctype, store, store2, partner, d_date, modifytime) VALUES
  (1, 'IN',  'RK2901', 1, '采购入库', 'W01', '', '', current_date - 2, localtimestamp(0) - interval '2 days'),
  (2, 'IN',  'RK2902', 2, '退货入库', 'W01', '', '', current_date - 1, localtimestamp(0) - interval '1 day'),
  (3, 'IN',  'RK2800', 1, '采购入库', 'W01', '', '', current_date - 20, localtimestamp(0) - interval '20 days'),
  (4, 'OUT', 'CK2901', 1, '销售出库', 'W01', '', '', current_date - 1, localtimestamp(0) - interval '1 day'),
  (5, 'PRE', 'YP2901', 0, '预配单', 'S01', '', '', date '2026-11-28', localtimestamp(0) - interval '3 days'),
  (6, 'PROIN', 'DB2901', 0, '调拨入库', 'W01', 'S01', '', current_date - 2, localtimestamp(0) - interval '2 days'),
  (7, 'PROIN', 'DB2800', 0, '调拨入库', 'W01', 'S02', '', current_date - 20, localtimestamp(0) - interval '20 days'),
  (8, 'ACCMIN', 'WL2901', 0, '物料采购', '', '', '无锡辅料厂', current_date - 2, localtimestamp(0) - interval '2 days'),
  (9, 'ACCMIN', 'WL2902', 0, '物料采购', '', '', '无锡纸箱厂', current_date - 1, localtimestamp(0) - interval '1 day'),
  (10, 'ACCMIN', 'WL2800', 0, '物料采购', '', '', '无锡辅料厂', current_date - 20, localtimestamp(0) - interval '20 days');
INSERT INTO wmsapi_docdt(docid, item, itemname, qty, price) VALUES
  (1, 'T100-01-M', '', 10, 0), (1, 'T100-01-L', '', 5, 0), (2, 'J200-02-30', '', 2, 0), (3, 'T100-01-M', '', 1, 0),
  (4, 'T100-01-M', '', 3, 0), (4, 'J200-02-30', '', 4, 0),
  (5, 'T100-01-M', '', 6, 0), (5, 'J200-02-30', '', 1, 0),
  (6, 'T100-01-L', '', 8, 0), (7, 'J200-02-30', '', 1, 0),
  (8, 'M001', '纽扣', 1000, 0.05), (8, 'M002', '吊牌', 500, 0.2), (9, 'M101', '纸箱', 50, 3.5), (10, 'M001', '纽扣', 200, 0.05);

-- The 中台 account of a token (the token its API calls carry); p1 the address the caller was given.
CREATE FUNCTION wmsapi_account(p1 text, p2 text) RETURNS integer LANGUAGE plpgsql AS $$
DECLARE v_cid integer;
BEGIN
  SELECT u.cid INTO v_cid FROM sysuser u JOIN syscompany c ON c.id = u.cid WHERE u.token = p2 AND u.isdel = 0 AND c.code = '000029';
  IF coalesce(p1, '') = '' OR v_cid IS NULL THEN RAISE EXCEPTION '中台地址或令牌无效'; END IF;
  RETURN v_cid;
END $$;

-- The company's own 中台 settings, checked as above.
CREATE FUNCTION wmsapi_company(p1 integer) RETURNS integer LANGUAGE plpgsql AS $$
BEGIN
  RETURN wmsapi_account((SELECT parmvalue FROM sysparm WHERE cid = p1 AND parmcode = 4534),
    (SELECT parmvalue FROM sysparm WHERE cid = p1 AND parmcode = 4535));
END $$;

-- ---------------------------------------------------------------- the 中台's API (request types)
-- WMSAPI_SET: an in (ISIN 1) or out order as the DataSet XML of its header (DOCTYPE, MASTERID, DIFFREMARK[IN])
-- and its SKU lines (SKU, QTY). The order must be one of the 中台's, every SKU one of its catalogue.
CREATE FUNCTION wmsapi_set(p1 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_x xml := xmlparse(document p1); v_isin integer; v_code text; v_id integer; v_bad text;
BEGIN
  v_isin := ((xpath('/*/Table/ISIN/text()', v_x))[1])::text::integer;
  v_code := ((xpath('/*/Table/MASTERID/text()', v_x))[1])::text;
  IF NOT EXISTS (SELECT 1 FROM wmsapi_doc WHERE kind = CASE v_isin WHEN 1 THEN 'IN' ELSE 'OUT' END AND code = v_code) THEN
    RAISE EXCEPTION '中台无此单据 %', coalesce(v_code, '');
  END IF;
  SELECT string_agg(s, ',') INTO v_bad FROM (SELECT (xpath('/Table1/SKU/text()', l))[1]::text AS s FROM unnest(xpath('/*/Table1', v_x)) l) x
    WHERE NOT EXISTS (SELECT 1 FROM wmsapi_sku k WHERE k.sku = x.s);
  IF v_bad IS NOT NULL THEN RAISE EXCEPTION '中台无此条码 %', v_bad; END IF;
  INSERT INTO wmsapi_upload(isin, doctype, code, diffremark) VALUES (v_isin, ((xpath('/*/Table/DOCTYPE/text()', v_x))[1])::text, v_code,
    coalesce(((xpath('/*/Table/DIFFREMARKIN/text()', v_x))[1])::text, ((xpath('/*/Table/DIFFREMARK/text()', v_x))[1])::text, ''))
    RETURNING id INTO v_id;
  INSERT INTO wmsapi_uploaddt(uploadid, sku, qty)
    SELECT v_id, (xpath('/Table1/SKU/text()', l))[1]::text, (xpath('/Table1/QTY/text()', l))[1]::text::numeric FROM unnest(xpath('/*/Table1', v_x)) l;
END $$;

-- WMSAPI_STYLE_GET: the styles changed after p1 up to p2.
CREATE FUNCTION wmsapi_style_get(p1 timestamp, p2 timestamp, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT style_code, brand_code FROM wmsapi_style WHERE modifytime > p1 AND modifytime <= p2 ORDER BY modifytime, style_code;
END $$;

-- WMSAPI_GETID: the in (p1 0) or out orders changed after p2 up to p3: number and type.
CREATE FUNCTION wmsapi_getid(p1 integer, p2 timestamp, p3 timestamp, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT code, mtype FROM wmsapi_doc WHERE kind = CASE p1 WHEN 0 THEN 'IN' ELSE 'OUT' END
    AND modifytime > p2 AND modifytime <= p3 ORDER BY modifytime, code;
END $$;

-- WMSAPI_PREALLOCATE_GET: the 预配单 of number p2 (p1 the type, p3 a filter, unused).
CREATE FUNCTION wmsapi_preallocate_get(p1 integer, p2 text, p3 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT code, to_char(d_date, 'yyyy-mm-dd') AS d_date FROM wmsapi_doc WHERE kind = 'PRE' AND code = p2;
END $$;

-- A 中台 document as the JSON text the downloads pass on: number, date, stores, partner, time, lines.
CREATE FUNCTION wmsapi_doctext(p1 integer) RETURNS text LANGUAGE sql AS $$
  SELECT json_build_object('code', d.code, 'd_date', to_char(d.d_date, 'yyyy-mm-dd'), 'store', d.store, 'store2', d.store2,
      'partner', d.partner, 'modifytime', to_char(d.modifytime, 'yyyy-mm-dd hh24:mi:ss'),
      'lines', (SELECT coalesce(json_agg(json_build_object('item', l.item, 'itemname', l.itemname, 'qty', l.qty, 'price', l.price)), '[]')
                FROM wmsapi_docdt l WHERE l.docid = d.id))::text
  FROM wmsapi_doc d WHERE d.id = p1 $$;

-- WMSAPI_PROIN_GET / WMSAPI_ACCPROVIDEMIN_GET: the 调拨入库 / 物料采购 documents changed after p1 up to p2,
-- or the one of number p3; one row per document, its JSON text.
CREATE FUNCTION wmsapi_docs(p_kind text, p1 timestamp, p2 timestamp, p3 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT wmsapi_doctext(id) AS content FROM wmsapi_doc WHERE kind = p_kind
    AND (CASE WHEN coalesce(p3, '') = '' THEN modifytime > p1 AND modifytime <= p2 ELSE code = p3 END) ORDER BY modifytime, code;
END $$;
CREATE FUNCTION wmsapi_proin_get(p1 timestamp, p2 timestamp, p3 text, OUT r_out1 refcursor) LANGUAGE sql AS $$
  SELECT wmsapi_docs('PROIN', p1, p2, p3) $$;
CREATE FUNCTION wmsapi_accprovidemin_get(p1 timestamp, p2 timestamp, p3 text, OUT r_out1 refcursor) LANGUAGE sql AS $$
  SELECT wmsapi_docs('ACCMIN', p1, p2, p3) $$;

-- ---------------------------------------------------------------- styles from the 中台
ALTER TABLE defstyle ADD COLUMN IF NOT EXISTS brandid integer;
CREATE TABLE IF NOT EXISTS defbrand (id integer PRIMARY KEY, cid integer NOT NULL, brand varchar(20) NOT NULL, brandname varchar(50));
CREATE SCHEMA style_api;

-- The brand p2 of company p1 as the 中台 has it (added or renamed).
CREATE FUNCTION style_api.brand_put(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE b wmsapi_brand%ROWTYPE;
BEGIN
  SELECT * INTO b FROM wmsapi_brand WHERE brand_code = p2;
  IF b.brand_code IS NULL THEN RAISE EXCEPTION '中台无此品牌 %', p2; END IF;
  UPDATE defbrand SET brandname = b.brand_name WHERE cid = p1 AND brand = b.brand_code;
  IF NOT FOUND THEN INSERT INTO defbrand(id, cid, brand, brandname) VALUES (get_seq('DEFBRAND'), p1, b.brand_code, b.brand_name); END IF;
END $$;

-- The style p2 of company p1 as the 中台 has it, with its brand and its SKUs (at the style's price).
CREATE FUNCTION style_api.style_put(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE s wmsapi_style%ROWTYPE; v_id integer;
BEGIN
  SELECT * INTO s FROM wmsapi_style WHERE style_code = p2;
  IF s.style_code IS NULL THEN RAISE EXCEPTION '中台无此款号 %', p2; END IF;
  SELECT id INTO v_id FROM defstyle WHERE cid = p1 AND style = s.style_code;
  IF v_id IS NULL THEN
    v_id := get_seq('DEFSTYLE');
    INSERT INTO defstyle(id, cid, style, stylename) VALUES (v_id, p1, s.style_code, s.style_name);
  END IF;
  UPDATE defstyle SET stylename = s.style_name, brandid = (SELECT id FROM defbrand WHERE cid = p1 AND brand = s.brand_code) WHERE id = v_id;
  INSERT INTO defsku(id, cid, styleid, sku, rprice)
    SELECT get_seq('DEFSKU'), p1, v_id, k.sku, s.price FROM wmsapi_sku k
    WHERE k.style_code = s.style_code AND NOT EXISTS (SELECT 1 FROM defsku d WHERE d.cid = p1 AND d.sku = k.sku);
END $$;

-- By the company's own 中台 settings (WMSSTYLE_GET) or by the address and token given (WMSSTYLE_GETID).
CREATE FUNCTION style_api.stylebrand_get(p1 integer, p2 text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM wmsapi_company(p1); PERFORM style_api.brand_put(p1, p2); r_out := p2; END $$;
CREATE FUNCTION style_api.style_get(p1 integer, p2 text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM wmsapi_company(p1); PERFORM style_api.style_put(p1, p2); r_out := p2; END $$;
-- By style code: the style's brand, then the style.
CREATE FUNCTION style_api.stylebrand_getid(p1 integer, p2 text, p3 text, p4 text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  PERFORM wmsapi_account(p2, p3);
  r_out := (SELECT brand_code FROM wmsapi_style WHERE style_code = p4);
  IF r_out IS NULL THEN RAISE EXCEPTION '中台无此款号 %', p4; END IF;
  PERFORM style_api.brand_put(p1, r_out);
END $$;
CREATE FUNCTION style_api.style_getid(p1 integer, p2 text, p3 text, p4 text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM wmsapi_account(p2, p3); PERFORM style_api.style_put(p1, p4); r_out := p4; END $$;

-- ---------------------------------------------------------------- WMS in and out orders
-- STATUS 1 下载, 2 收货中, 4 完成; WBACK/WBACK2 (upload to the 中台) 0 not yet, 4 done, 8 failed.
CREATE TABLE wmsin (id integer PRIMARY KEY, cid integer NOT NULL, masterid varchar(30) NOT NULL, doctype varchar(20), mtype integer DEFAULT 0,
  storeid integer, status integer DEFAULT 1, wback integer DEFAULT 0, diffremarkin varchar(500) DEFAULT '', createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE wmsindt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES wmsin(id) ON DELETE CASCADE,
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0, qtyin numeric(12,2) DEFAULT 0);
CREATE TABLE wmsout (id integer PRIMARY KEY, cid integer NOT NULL, masterid varchar(30) NOT NULL, doctype varchar(20), mtype integer DEFAULT 0,
  storeid integer, status integer DEFAULT 1, wback2 integer DEFAULT 0, diffremark varchar(500) DEFAULT '', createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE wmsoutdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES wmsout(id) ON DELETE CASCADE,
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0, qtyout numeric(12,2) DEFAULT 0);
-- The out order's boxes (生成装箱单) and their lines.
CREATE TABLE wmsoutbox (id integer PRIMARY KEY, cid integer NOT NULL, outid integer NOT NULL REFERENCES wmsout(id) ON DELETE CASCADE,
  boxno varchar(40), qty numeric(12,2) DEFAULT 0, createid integer, createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE wmsoutboxdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES wmsoutbox(id) ON DELETE CASCADE,
  outid integer NOT NULL, skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0);

-- An out order entered here, which the 中台 does not know: CK2800.
INSERT INTO wmsout(id, cid, masterid, doctype, mtype, storeid, status) VALUES (2901, 1, 'CK2800', '销售出库', 1, 3, 1);
INSERT INTO wmsoutdt(id, cid, masterid, skuid, qty) VALUES (2901, 1, 2901, 4, 2);

CREATE SCHEMA wms_api;
-- The 中台's in (IN) or out (OUT) order p5 (of type p6 unless 0) for company p1: the order and its lines,
-- unless it is here already; its id.
CREATE FUNCTION wms_api.doc_put(p_kind text, p1 integer, p5 text, p6 integer) RETURNS integer LANGUAGE plpgsql AS $$
DECLARE d wmsapi_doc%ROWTYPE; v_id integer; v_bad text;
BEGIN
  SELECT * INTO d FROM wmsapi_doc WHERE kind = p_kind AND code = p5 AND (coalesce(p6, 0) = 0 OR mtype = p6);
  IF d.id IS NULL THEN RAISE EXCEPTION '中台无此%单 %', CASE p_kind WHEN 'IN' THEN '入库' ELSE '出库' END, p5; END IF;
  SELECT string_agg(l.item, ',') INTO v_bad FROM wmsapi_docdt l WHERE l.docid = d.id
    AND NOT EXISTS (SELECT 1 FROM defsku k WHERE k.cid = p1 AND k.sku = l.item);
  IF v_bad IS NOT NULL THEN RAISE EXCEPTION '条码 % 不存在，请先下载款号', v_bad; END IF;
  IF p_kind = 'IN' THEN
    SELECT id INTO v_id FROM wmsin WHERE cid = p1 AND masterid = d.code;
    IF v_id IS NOT NULL THEN RETURN v_id; END IF;
    v_id := get_seq('WMSIN');
    INSERT INTO wmsin(id, cid, masterid, doctype, mtype, storeid)
      VALUES (v_id, p1, d.code, d.doctype, d.mtype, (SELECT id FROM defstore WHERE cid = p1 AND store = d.store));
    INSERT INTO wmsindt(id, cid, masterid, skuid, qty)
      SELECT get_seq('WMSINDT'), p1, v_id, k.id, l.qty FROM wmsapi_docdt l JOIN defsku k ON k.cid = p1 AND k.sku = l.item WHERE l.docid = d.id;
  ELSE
    SELECT id INTO v_id FROM wmsout WHERE cid = p1 AND masterid = d.code;
    IF v_id IS NOT NULL THEN RETURN v_id; END IF;
    v_id := get_seq('WMSOUT');
    INSERT INTO wmsout(id, cid, masterid, doctype, mtype, storeid)
      VALUES (v_id, p1, d.code, d.doctype, d.mtype, (SELECT id FROM defstore WHERE cid = p1 AND store = d.store));
    INSERT INTO wmsoutdt(id, cid, masterid, skuid, qty)
      SELECT get_seq('WMSOUTDT'), p1, v_id, k.id, l.qty FROM wmsapi_docdt l JOIN defsku k ON k.cid = p1 AND k.sku = l.item WHERE l.docid = d.id;
  END IF;
  RETURN v_id;
END $$;
CREATE FUNCTION wms_api.wmsin_getid(p1 integer, p2 text, p3 text, p4 text, p5 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM wmsapi_account(p2, p3); r_out := wms_api.doc_put('IN', p1, p4, p5); END $$;
CREATE FUNCTION wms_api.wmsout_getid(p1 integer, p2 text, p3 text, p4 text, p5 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM wmsapi_account(p2, p3); r_out := wms_api.doc_put('OUT', p1, p4, p5); END $$;

-- The steps (DoWhile: p1 the order, p2 the confirmed codes). 开始收货: a downloaded in order is being
-- received, each line's received quantity starts at its quantity. 收货完成 / 出库完成: the order is done;
-- its difference remark names the lines whose received / shipped quantity differs from the ordered one
-- (an out order's lines without a shipped quantity ship in full).
CREATE FUNCTION wmsin_do2(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce((SELECT status FROM wmsin WHERE id = p1), 0) <> 1 THEN RAISE EXCEPTION 'ORA-20000: 入库单已开始收货'; END IF;
  UPDATE wmsindt SET qtyin = qty WHERE masterid = p1 AND coalesce(qtyin, 0) = 0;
  UPDATE wmsin SET status = 2 WHERE id = p1;
END $$;
CREATE FUNCTION wmsin_do4(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce((SELECT status FROM wmsin WHERE id = p1), 0) <> 2 THEN RAISE EXCEPTION 'ORA-20000: 请先开始收货'; END IF;
  UPDATE wmsin SET status = 4, diffremarkin = coalesce((SELECT string_agg(k.sku || ':' || d.qty::numeric(12,0) || '/' || d.qtyin::numeric(12,0), ',' ORDER BY k.sku)
      FROM wmsindt d JOIN defsku k ON k.id = d.skuid WHERE d.masterid = p1 AND d.qtyin <> d.qty), '') WHERE id = p1;
END $$;
CREATE FUNCTION wmsout_do4(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF coalesce((SELECT status FROM wmsout WHERE id = p1), 4) = 4 THEN RAISE EXCEPTION 'ORA-20000: 出库单已完成或不存在'; END IF;
  UPDATE wmsoutdt SET qtyout = qty WHERE masterid = p1 AND coalesce(qtyout, 0) = 0;
  UPDATE wmsout SET status = 4, diffremark = coalesce((SELECT string_agg(k.sku || ':' || d.qty::numeric(12,0) || '/' || d.qtyout::numeric(12,0), ',' ORDER BY k.sku)
      FROM wmsoutdt d JOIN defsku k ON k.id = d.skuid WHERE d.masterid = p1 AND d.qtyout <> d.qty), '') WHERE id = p1;
END $$;

-- 生成装箱单 (p1 the out order, p2 the user): its boxes made again, one box per style of its lines (the
-- shipped quantity, else the ordered one), numbered <order>-1, -2 ... in style order.
CREATE FUNCTION wmsout_boxadd(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE g record; v_box integer; n integer := 0; v_no text;
BEGIN
  SELECT masterid INTO v_no FROM wmsout WHERE id = p1;
  DELETE FROM wmsoutbox WHERE outid = p1;
  FOR g IN SELECT k.styleid, s.style FROM wmsoutdt d JOIN defsku k ON k.id = d.skuid JOIN defstyle s ON s.id = k.styleid
      WHERE d.masterid = p1 GROUP BY k.styleid, s.style ORDER BY s.style LOOP
    n := n + 1;
    v_box := get_seq('WMSOUTBOX');
    INSERT INTO wmsoutbox(id, cid, outid, boxno, createid) SELECT v_box, o.cid, p1, v_no || '-' || n, p2 FROM wmsout o WHERE o.id = p1;
    INSERT INTO wmsoutboxdt(id, cid, masterid, outid, skuid, qty)
      SELECT get_seq('WMSOUTBOXDT'), d.cid, v_box, p1, d.skuid, CASE WHEN d.qtyout <> 0 THEN d.qtyout ELSE d.qty END
      FROM wmsoutdt d JOIN defsku k ON k.id = d.skuid WHERE d.masterid = p1 AND k.styleid = g.styleid;
    UPDATE wmsoutbox SET qty = (SELECT sum(qty) FROM wmsoutboxdt WHERE masterid = v_box) WHERE id = v_box;
  END LOOP;
  IF n = 0 THEN RAISE EXCEPTION '出库单没有明细，不能装箱'; END IF;
END $$;

-- ---------------------------------------------------------------- 预配单 (usp_T_PreAllocate)
-- The 预配单 fetched from the 中台: number, date, period, store, lines.
CREATE TABLE t_preallocate (id integer PRIMARY KEY, cid integer NOT NULL, fbillno varchar(30) NOT NULL, d_date varchar(20), fyearperiod varchar(6),
  fstore varchar(20), fqty numeric(12,2) DEFAULT 0, createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE t_preallocatedt (id integer PRIMARY KEY, masterid integer NOT NULL REFERENCES t_preallocate(id) ON DELETE CASCADE,
  sku varchar(30), qty numeric(12,2));
-- p1 0, p2/p3 the 中台's address and token, p4 the 预配单 (Code, D_Date, FYearPeriod): it and its lines,
-- read from the 中台, replace the one of that number of the company that uses this 中台 token.
CREATE FUNCTION usp_t_preallocate(p1 integer, p2 text, p3 text, p4 json) RETURNS void LANGUAGE plpgsql AS $$
DECLARE d wmsapi_doc%ROWTYPE; v_id integer; v_cid integer;
BEGIN
  PERFORM wmsapi_account(p2, p3);
  SELECT min(cid) INTO v_cid FROM sysparm WHERE parmcode = 4535 AND parmvalue = p3;
  SELECT * INTO d FROM wmsapi_doc WHERE kind = 'PRE' AND code = p4->>'Code';
  IF d.id IS NULL THEN RAISE EXCEPTION '中台无此预配单 %', p4->>'Code'; END IF;
  DELETE FROM t_preallocate WHERE cid = v_cid AND fbillno = d.code;
  v_id := get_seq('T_PREALLOCATE');
  INSERT INTO t_preallocate(id, cid, fbillno, d_date, fyearperiod, fstore, fqty)
    VALUES (v_id, v_cid, d.code, p4->>'D_Date', p4->>'FYearPeriod', d.store, (SELECT sum(qty) FROM wmsapi_docdt WHERE docid = d.id));
  INSERT INTO t_preallocatedt(id, masterid, sku, qty) SELECT get_seq('T_PREALLOCATEDT'), v_id, item, qty FROM wmsapi_docdt WHERE docid = d.id;
END $$;

-- ---------------------------------------------------------------- 调拨入库 and 物料采购
CREATE TABLE busproin (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30) NOT NULL, fromstore varchar(20), storeid integer,
  d_date date, qty numeric(12,2) DEFAULT 0, status integer DEFAULT 1, createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE busproindt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busproin(id) ON DELETE CASCADE,
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2));
CREATE TABLE accprovidemin (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30) NOT NULL, supplier varchar(50), d_date date,
  amount numeric(14,2) DEFAULT 0, status integer DEFAULT 1, remark varchar(200) DEFAULT '', createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE accprovidemindt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES accprovidemin(id) ON DELETE CASCADE,
  matcode varchar(30), matname varchar(60), qty numeric(12,2), price numeric(12,4));

-- The 调拨入库 documents p2 (the 中台's JSON texts) for company p1: each one not here yet, received into
-- its store with its SKU lines; r_out the number added.
CREATE FUNCTION wmsapi_proin_get(p1 integer, p2 text[], OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE j json; v_id integer; n integer := 0; v_bad text;
BEGIN
  FOREACH j IN ARRAY coalesce(p2, '{}')::json[] LOOP
    CONTINUE WHEN EXISTS (SELECT 1 FROM busproin WHERE cid = p1 AND billno = j->>'code');
    SELECT string_agg(l->>'item', ',') INTO v_bad FROM json_array_elements(j->'lines') l
      WHERE NOT EXISTS (SELECT 1 FROM defsku k WHERE k.cid = p1 AND k.sku = l->>'item');
    IF v_bad IS NOT NULL THEN RAISE EXCEPTION '调拨入库单 % 的条码 % 不存在', j->>'code', v_bad; END IF;
    v_id := get_seq('BUSPROIN');
    INSERT INTO busproin(id, cid, billno, fromstore, storeid, d_date)
      VALUES (v_id, p1, j->>'code', j->>'store', (SELECT id FROM defstore WHERE cid = p1 AND store = j->>'store2'), (j->>'d_date')::date);
    INSERT INTO busproindt(id, cid, masterid, skuid, qty)
      SELECT get_seq('BUSPROINDT'), p1, v_id, k.id, (l->>'qty')::numeric FROM json_array_elements(j->'lines') l JOIN defsku k ON k.cid = p1 AND k.sku = l->>'item';
    UPDATE busproin SET qty = (SELECT coalesce(sum(qty), 0) FROM busproindt WHERE masterid = v_id) WHERE id = v_id;
    n := n + 1;
  END LOOP;
  r_out := n::text;
END $$;

-- The 物料采购 documents p2 for company p1: each one not here yet, as a 物料采购单 already taken over
-- (status 2, remark 由物料采购单, created at the 中台's time, from which the next download starts).
CREATE FUNCTION wmsapi_accprovidemin_get(p1 integer, p2 text[], OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE j json; v_id integer; n integer := 0;
BEGIN
  FOREACH j IN ARRAY coalesce(p2, '{}')::json[] LOOP
    CONTINUE WHEN EXISTS (SELECT 1 FROM accprovidemin WHERE cid = p1 AND billno = j->>'code');
    v_id := get_seq('ACCPROVIDEMIN');
    INSERT INTO accprovidemin(id, cid, billno, supplier, d_date, status, remark, createtime)
      VALUES (v_id, p1, j->>'code', j->>'partner', (j->>'d_date')::date, 2, '由物料采购单 ' || (j->>'code') || ' 下载', (j->>'modifytime')::timestamp);
    INSERT INTO accprovidemindt(id, cid, masterid, matcode, matname, qty, price)
      SELECT get_seq('ACCPROVIDEMINDT'), p1, v_id, l->>'item', l->>'itemname', (l->>'qty')::numeric, (l->>'price')::numeric FROM json_array_elements(j->'lines') l;
    UPDATE accprovidemin SET amount = (SELECT coalesce(sum(qty * price), 0) FROM accprovidemindt WHERE masterid = v_id) WHERE id = v_id;
    n := n + 1;
  END LOOP;
  r_out := n::text;
END $$;

-- ---------------------------------------------------------------- metadata: modules, tables, actions
-- 业务管理 - 仓储中台: WMS入库单 (2901, lines 2902), WMS出库单 (2903, lines 2904, boxes 2905 with their lines
-- 2906), 预配单 (2907), 调拨入库 (2908), 物料采购 (2910) and the styles (327) with the 中台 downloads.
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (29001, 200, 'WMS', '仓储中台', 'stock', 2, '20029', 0, '', 0, 29),
  (29002, 29001, 'G_WMS', '中台业务', '', 3, '2002901', 0, '', 0, 1),
  (29003, 29002, 'WMSIN', 'WMS入库单', 'table', 4, '200290101', 2, '', 2901, 1),
  (29004, 29002, 'WMSOUT', 'WMS出库单', 'table', 4, '200290102', 2, '', 2903, 2),
  (29005, 29002, 'T_PREALLOCATE', '预配单', 'table', 4, '200290103', 2, '', 2907, 3),
  (29006, 29002, 'BUSPROIN', '调拨入库', 'table', 4, '200290104', 2, '', 2908, 4),
  (29007, 29002, 'ACCPROVIDEMIN', '物料采购', 'table', 4, '200290105', 2, '', 2910, 5),
  (29008, 29002, 'DEFSTYLE_WMS', '中台款式', 'table', 4, '200290106', 2, '', 327, 6);

INSERT INTO sysstatus(id, statusname, cid) VALUES (2901, 'WMS单据状态', 0), (2902, '中台上传', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (290101, 2901, 1, '已下载', -16777216), (290102, 2901, 2, '收货中', -16776961), (290104, 2901, 4, '已完成', -16744448),
  (290200, 2902, 0, '未上传', -16777216), (290204, 2902, 4, '已上传', -16744448), (290208, 2902, 8, '上传失败', -65536);

-- Search+Update (17): the lists open their documents' edit forms, whose pages are the lines (and boxes).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, actiontype1, sortcolid, isasc, sortcol, subs) VALUES
  (2901, 'WMSIN', 'WMS入库单', 'WMSIN', 290102, 17, 0, 290101, 0, 'ID DESC', 1),
  (2902, 'WMSINDT', 'WMS入库明细', 'WMSINDT', 290203, 1, 1, 290201, 1, 'ID', 0),
  (2903, 'WMSOUT', 'WMS出库单', 'WMSOUT', 290302, 17, 0, 290301, 0, 'ID DESC', 1),
  (2904, 'WMSOUTDT', 'WMS出库明细', 'WMSOUTDT', 290403, 1, 1, 290401, 1, 'ID', 0),
  (2905, 'WMSOUTBOX', '装箱单', 'WMSOUTBOX', 290503, 1, 1, 290503, 1, 'BOXNO', 0),
  (2906, 'WMSOUTBOXDT', '装箱明细', 'WMSOUTBOXDT', 290604, 1, 1, 290601, 1, 'ID', 0),
  (2907, 'T_PREALLOCATE', '预配单', 'T_PREALLOCATE', 290702, 1, 0, 290701, 0, 'ID DESC', 0),
  (2908, 'BUSPROIN', '调拨入库', 'BUSPROIN', 290802, 1, 0, 290801, 0, 'ID DESC', 0),
  (2910, 'ACCPROVIDEMIN', '物料采购', 'ACCPROVIDEMIN', 291002, 1, 0, 291001, 0, 'ID DESC', 0);
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (2901, 2901, 2902, '入库明细', 290202, 'WMSINDT.MASTERID', 1),
  (2903, 2903, 2904, '出库明细', 290402, 'WMSOUTDT.MASTERID', 1),
  (2905, 2903, 2905, '装箱单', 290502, 'WMSOUTBOX.OUTID', 2);

INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, controltype,
  datatype, "precision", labeltext, colwidth, sortid, process, proptype) VALUES
  (290101, 2901, 'ID', '编号', 'WMSIN.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (290102, 2901, 'MASTERID', '单号', 'WMSIN.MASTERID', 0, 85, 2, 0, 2, 1, 0, '单号', 110, 2, '', 0),
  (290103, 2901, 'DOCTYPE', '类型', 'WMSIN.DOCTYPE', 0, 85, 2, 0, 2, 1, 0, '类型', 80, 3, '', 0),
  (290104, 2901, 'STOREID', '仓库', 'WMSIN.STOREID', 311, 85, 4, 0, 2, 1, 0, '仓库', 80, 4, '', 0),
  (290105, 2901, 'STATUS', '状态', 'WMSIN.STATUS', 0, 81, 32, 2901, 16, 32, 0, '状态', 70, 5, '', 0),
  (290106, 2901, 'WBACK', '上传', 'WMSIN.WBACK', 0, 81, 32, 2902, 16, 32, 0, '上传', 70, 6, '', 0),
  (290107, 2901, 'DIFFREMARKIN', '收货差异', 'WMSIN.DIFFREMARKIN', 0, 85, 2, 0, 2, 1, 0, '收货差异', 160, 7, '', 0),
  (290110, 2901, 'WMSIN_DO2', '开始收货', '', 0, 16, 64, 0, 2, 1, 0, '开始收货', 0, 10, 'WMSIN_DO2()', 0),
  (290111, 2901, 'WMSIN_DO4', '收货完成', '', 0, 16, 64, 0, 2, 1, 0, '收货完成', 0, 11, 'WMSIN_DO4()', 0),
  (290112, 2901, 'WMSIN_BACK', '重新上传', '', 0, 16, 64, 0, 2, 1, 0, '重新上传', 0, 12, 'WMSIN_BACK()', 0),
  -- Over the list's rows at once (TmpSql): the list's own record stays 0, so these are the in orders.
  (290113, 2901, 'WMSAPI_GET', '下载入库单', '', 0, 16, 64, 0, 2, 1, 0, '下载入库单', 0, 13, 'WMSAPI_GET()', 16),
  (290114, 2901, 'WMSAPI_GETID', '按单号下载入库单', '', 0, 16, 64, 0, 2, 1, 0, '按单号下载入库单', 0, 14, 'WMSAPI_GETID()', 16),
  (290201, 2902, 'ID', '编号', 'WMSINDT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (290202, 2902, 'MASTERID', '入库单', 'WMSINDT.MASTERID', 0, 0, 1, 0, 2, 1, 0, '入库单', 60, 2, '', 0),
  (290203, 2902, 'SKUID', '条码', 'WMSINDT.SKUID', 297, 85, 4, 0, 2, 1, 0, '条码', 130, 3, '', 0),
  (290204, 2902, 'QTY', '数量', 'WMSINDT.QTY', 0, 85, 2, 0, 2, 2, 0, '数量', 60, 4, '', 0),
  (290205, 2902, 'QTYIN', '实收', 'WMSINDT.QTYIN', 0, 95, 2, 0, 2, 2, 0, '实收', 60, 5, '', 0),
  (290301, 2903, 'ID', '编号', 'WMSOUT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (290302, 2903, 'MASTERID', '单号', 'WMSOUT.MASTERID', 0, 85, 2, 0, 2, 1, 0, '单号', 110, 2, '', 0),
  (290303, 2903, 'DOCTYPE', '类型', 'WMSOUT.DOCTYPE', 0, 85, 2, 0, 2, 1, 0, '类型', 80, 3, '', 0),
  (290304, 2903, 'STOREID', '仓库', 'WMSOUT.STOREID', 311, 85, 4, 0, 2, 1, 0, '仓库', 80, 4, '', 0),
  (290305, 2903, 'STATUS', '状态', 'WMSOUT.STATUS', 0, 81, 32, 2901, 16, 32, 0, '状态', 70, 5, '', 0),
  (290306, 2903, 'WBACK2', '上传', 'WMSOUT.WBACK2', 0, 81, 32, 2902, 16, 32, 0, '上传', 70, 6, '', 0),
  (290307, 2903, 'DIFFREMARK', '出库差异', 'WMSOUT.DIFFREMARK', 0, 85, 2, 0, 2, 1, 0, '出库差异', 160, 7, '', 0),
  (290310, 2903, 'WMSOUT_DO4', '出库完成', '', 0, 16, 64, 0, 2, 1, 0, '出库完成', 0, 10, 'WMSOUT_DO4()', 0),
  (290311, 2903, 'WMSOUT_BACK', '重新上传', '', 0, 16, 64, 0, 2, 1, 0, '重新上传', 0, 11, 'WMSOUT_BACK()', 0),
  -- Row by row: the record is the (checked or current) out order, so these are the out orders.
  (290312, 2903, 'WMSAPI_GET', '下载出库单', '', 0, 16, 64, 0, 2, 1, 0, '下载出库单', 0, 12, 'WMSAPI_GET()', 0),
  (290313, 2903, 'WMSAPI_GETID', '按单号下载出库单', '', 0, 16, 64, 0, 2, 1, 0, '按单号下载出库单', 0, 13, 'WMSAPI_GETID()', 0),
  (290314, 2903, 'WMSOUT_BOXADD', '生成装箱单', '', 0, 4, 64, 0, 2, 1, 0, '生成装箱单', 0, 14, 'WMSOUT_BOXADD()', 0),
  (290315, 2903, 'WMSOUT_BOXSEL', '打印所选箱单', '', 0, 4, 64, 0, 2, 1, 0, '打印所选箱单', 0, 15, 'WMSOUT_BOXSEL()', 0),
  (290316, 2903, 'WMSOUT_BOXALL', '打印整单箱单', '', 0, 4, 64, 0, 2, 1, 0, '打印整单箱单', 0, 16, 'WMSOUT_BOXALL()', 0),
  (290401, 2904, 'ID', '编号', 'WMSOUTDT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (290402, 2904, 'MASTERID', '出库单', 'WMSOUTDT.MASTERID', 0, 0, 1, 0, 2, 1, 0, '出库单', 60, 2, '', 0),
  (290403, 2904, 'SKUID', '条码', 'WMSOUTDT.SKUID', 297, 85, 4, 0, 2, 1, 0, '条码', 130, 3, '', 0),
  (290404, 2904, 'QTY', '数量', 'WMSOUTDT.QTY', 0, 85, 2, 0, 2, 2, 0, '数量', 60, 4, '', 0),
  (290405, 2904, 'QTYOUT', '实发', 'WMSOUTDT.QTYOUT', 0, 95, 2, 0, 2, 2, 0, '实发', 60, 5, '', 0),
  (290501, 2905, 'ID', '编号', 'WMSOUTBOX.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (290502, 2905, 'OUTID', '出库单', 'WMSOUTBOX.OUTID', 0, 0, 1, 0, 2, 1, 0, '出库单', 60, 2, '', 0),
  (290503, 2905, 'BOXNO', '箱号', 'WMSOUTBOX.BOXNO', 0, 85, 2, 0, 2, 1, 0, '箱号', 120, 3, '', 0),
  (290504, 2905, 'QTY', '件数', 'WMSOUTBOX.QTY', 0, 85, 2, 0, 2, 2, 0, '件数', 60, 4, '', 0),
  (290601, 2906, 'ID', '编号', 'WMSOUTBOXDT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (290602, 2906, 'MASTERID', '箱', 'WMSOUTBOXDT.MASTERID', 0, 0, 1, 0, 2, 1, 0, '箱', 60, 2, '', 0),
  (290603, 2906, 'OUTID', '出库单', 'WMSOUTBOXDT.OUTID', 0, 0, 1, 0, 2, 1, 0, '出库单', 60, 3, '', 0),
  (290604, 2906, 'SKUID', '条码', 'WMSOUTBOXDT.SKUID', 297, 85, 4, 0, 2, 1, 0, '条码', 130, 4, '', 0),
  (290605, 2906, 'QTY', '数量', 'WMSOUTBOXDT.QTY', 0, 85, 2, 0, 2, 2, 0, '数量', 60, 5, '', 0),
  (290701, 2907, 'ID', '编号', 'T_PREALLOCATE.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (290702, 2907, 'FBILLNO', '单号', 'T_PREALLOCATE.FBILLNO', 0, 85, 2, 0, 2, 1, 0, '单号', 110, 2, '', 0),
  (290703, 2907, 'D_DATE', '日期', 'T_PREALLOCATE.D_DATE', 0, 85, 2, 0, 2, 1, 0, '日期', 90, 3, '', 0),
  (290704, 2907, 'FYEARPERIOD', '期间', 'T_PREALLOCATE.FYEARPERIOD', 0, 85, 2, 0, 2, 1, 0, '期间', 70, 4, '', 0),
  (290705, 2907, 'FSTORE', '店铺', 'T_PREALLOCATE.FSTORE', 0, 85, 2, 0, 2, 1, 0, '店铺', 70, 5, '', 0),
  (290706, 2907, 'FQTY', '数量', 'T_PREALLOCATE.FQTY', 0, 85, 2, 0, 2, 2, 0, '数量', 60, 6, '', 0),
  (290710, 2907, 'WMSAPI_GETNOSUB', '下载预配单', '', 0, 16, 64, 0, 2, 1, 0, '下载预配单', 0, 10, 'WMSAPI_GETNOSUB()', 0),
  (290801, 2908, 'ID', '编号', 'BUSPROIN.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (290802, 2908, 'BILLNO', '单号', 'BUSPROIN.BILLNO', 0, 85, 2, 0, 2, 1, 0, '单号', 110, 2, '', 0),
  (290803, 2908, 'FROMSTORE', '调出仓', 'BUSPROIN.FROMSTORE', 0, 85, 2, 0, 2, 1, 0, '调出仓', 70, 3, '', 0),
  (290804, 2908, 'STOREID', '调入店', 'BUSPROIN.STOREID', 311, 85, 4, 0, 2, 1, 0, '调入店', 80, 4, '', 0),
  (290805, 2908, 'QTY', '数量', 'BUSPROIN.QTY', 0, 85, 2, 0, 2, 2, 0, '数量', 60, 5, '', 0),
  (290810, 2908, 'BUSPROIN_GET', '下载调拨入库单', '', 0, 16, 64, 0, 2, 1, 0, '下载调拨入库单', 0, 10, 'BUSPROIN_GET()', 0),
  (290811, 2908, 'BUSPROIN_GETID', '按单号下载调拨入库单', '', 0, 16, 64, 0, 2, 1, 0, '按单号下载调拨入库单', 0, 11, 'BUSPROIN_GETID()', 0),
  (291001, 2910, 'ID', '编号', 'ACCPROVIDEMIN.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1, '', 0),
  (291002, 2910, 'BILLNO', '单号', 'ACCPROVIDEMIN.BILLNO', 0, 85, 2, 0, 2, 1, 0, '单号', 110, 2, '', 0),
  (291003, 2910, 'SUPPLIER', '供应商', 'ACCPROVIDEMIN.SUPPLIER', 0, 85, 2, 0, 2, 1, 0, '供应商', 100, 3, '', 0),
  (291004, 2910, 'AMOUNT', '金额', 'ACCPROVIDEMIN.AMOUNT', 0, 85, 2, 0, 2, 2, 2, '金额', 80, 4, '', 0),
  (291005, 2910, 'REMARK', '备注', 'ACCPROVIDEMIN.REMARK', 0, 85, 2, 0, 2, 1, 0, '备注', 160, 5, '', 0),
  (291010, 2910, 'ACCPROVIDEMIN_GET', '下载物料采购单', '', 0, 16, 64, 0, 2, 1, 0, '下载物料采购单', 0, 10, 'ACCPROVIDEMIN_GET()', 0),
  (291011, 2910, 'ACCPROVIDEMIN_GETID', '按单号下载物料采购单', '', 0, 16, 64, 0, 2, 1, 0, '按单号下载物料采购单', 0, 11, 'ACCPROVIDEMIN_GETID()', 0),
  -- The style list (327): 中台 downloads and the style upload; the supplier list (1020): the supplier upload.
  (2900001, 327, 'WMSSTYLE_GET', '中台下载款号', '', 0, 16, 64, 0, 2, 1, 0, '中台下载款号', 0, 10, 'WMSSTYLE_GET()', 16),
  (2900002, 327, 'WMSSTYLE_GETID', '按款号下载', '', 0, 16, 64, 0, 2, 1, 0, '按款号下载', 0, 11, 'WMSSTYLE_GETID()', 16),
  (2900003, 327, 'DEFSTYLE_SET', '款号上传', '', 0, 16, 64, 0, 2, 1, 0, '款号上传', 0, 12, 'DEFSTYLE_SET()', 16),
  (2900004, 1020, 'DEFPROVIDE_SET', '供应商上传', '', 0, 16, 64, 0, 2, 1, 0, '供应商上传', 0, 20, 'DEFPROVIDE_SET()', 16);

-- ---------------------------------------------------------------- packing-list prints
-- 打印所选箱单 prints the ticked boxes (table 2905's template, $ID$ = box ids), 打印整单箱单 all boxes of the
-- out order (table 2906's, $ID$ = the order): each box with its lines (a = the box, for the company filter).
INSERT INTO systemplate(cid, tableid, pname, isdef, psql, pxml) VALUES
(1, 2905, '装箱单', 1,
 'select o.masterid, a.boxno, k.sku, d.qty from wmsoutbox a join wmsout o on o.id = a.outid join wmsoutboxdt d on d.masterid = a.id join defsku k on k.id = d.skuid where a.id in ($ID$) order by a.boxno, k.sku',
 '<?xml version="1.0" encoding="utf-8"?>
<Report xmlns="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition">
  <Width>12cm</Width>
  <DataSets>
    <DataSet Name="WMSOUTBOX">
      <Query><DataSourceName>DS</DataSourceName><CommandText>WMSOUTBOX</CommandText></Query>
      <Fields>
        <Field Name="MASTERID"><DataField>MASTERID</DataField></Field>
        <Field Name="BOXNO"><DataField>BOXNO</DataField></Field>
        <Field Name="SKU"><DataField>SKU</DataField></Field>
        <Field Name="QTY"><DataField>QTY</DataField></Field>
      </Fields>
    </DataSet>
  </DataSets>
  <Body><Height>2cm</Height><ReportItems>
    <Table Name="tbBox"><DataSetName>WMSOUTBOX</DataSetName><Top>0cm</Top><Left>0cm</Left><Width>12cm</Width>
      <TableColumns><TableColumn><Width>3cm</Width></TableColumn><TableColumn><Width>3cm</Width></TableColumn>
        <TableColumn><Width>4cm</Width></TableColumn><TableColumn><Width>2cm</Width></TableColumn></TableColumns>
      <Header><TableRows><TableRow><Height>0.7cm</Height><TableCells>
        <TableCell><ReportItems><Textbox Name="h1"><Value>出库单</Value></Textbox></ReportItems></TableCell>
        <TableCell><ReportItems><Textbox Name="h2"><Value>箱号</Value></Textbox></ReportItems></TableCell>
        <TableCell><ReportItems><Textbox Name="h3"><Value>条码</Value></Textbox></ReportItems></TableCell>
        <TableCell><ReportItems><Textbox Name="h4"><Value>数量</Value></Textbox></ReportItems></TableCell>
      </TableCells></TableRow></TableRows></Header>
      <Details><TableRows><TableRow><Height>0.7cm</Height><TableCells>
        <TableCell><ReportItems><Textbox Name="d1"><Value>=Fields!MASTERID.Value</Value></Textbox></ReportItems></TableCell>
        <TableCell><ReportItems><Textbox Name="d2"><Value>=Fields!BOXNO.Value</Value></Textbox></ReportItems></TableCell>
        <TableCell><ReportItems><Textbox Name="d3"><Value>=Fields!SKU.Value</Value></Textbox></ReportItems></TableCell>
        <TableCell><ReportItems><Textbox Name="d4"><Value>=Fields!QTY.Value</Value></Textbox></ReportItems></TableCell>
      </TableCells></TableRow></TableRows></Details>
    </Table>
  </ReportItems></Body>
</Report>');
INSERT INTO systemplate(cid, tableid, pname, isdef, psql, pxml)
  SELECT 1, 2906, '整单装箱单', 1, replace(psql, 'where a.id in ($ID$)', 'where a.outid in ($ID$)'), pxml FROM systemplate WHERE tableid = 2905;

-- The 物料采购单 downloaded before (WL2800): the next download starts from its time.
DO $$ BEGIN PERFORM wmsapi_accprovidemin_get(1, ARRAY[wmsapi_doctext(10)]); END $$;
