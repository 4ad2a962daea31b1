-- 物流接口 (YTZTest, module 10223): uploads products, shop orders (ecretail) and returns (ecreturn) to the
-- logistics gateway of sysvar 3350, signed with the key 3351; 3354 turns the product upload of the timer on,
-- 3355 is its interval in minutes (1 to 24), 3356 the end of the last window sent. Each upload is logged
-- under table 1742, which 物流接口日志 (module 1695) lists.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3350, '物流接口地址', '', 0), (1, 3351, '物流接口密钥', '', 0), (1, 3354, '物流接口上传商品', '1', 0),
  (1, 3355, '物流接口间隔分钟', '10', 0), (1, 3356, '物流接口上次时间', '', 0);
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10223, 1021, 'YTZTEST', '物流接口', 'web', 4, '100020123', 1, 'YTZTest', 0, 23),
  (1695, 1021, 'YTZLOG', '物流接口日志', 'web', 4, '100020124', 2, '', 1954, 24);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, datafilter, sortcolid, isasc, sortcol) VALUES
  (1954, 'YTZLOG', '物流接口日志', 'SYSLOG', 195403, 0, 'YTZLOG.TABLEID=1742', 195401, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (195401, 1954, 'ID', '编号', 'YTZLOG.ID', 0, 1, 2, 1, '编号', 60, 1),
  (195402, 1954, 'ACTION', '操作', 'YTZLOG.ACTION', 48, 2, 2, 1, '操作', 120, 2),
  (195403, 1954, 'MASTERID', '内容', 'YTZLOG.MASTERID', 48, 2, 2, 1, '内容', 400, 3),
  (195404, 1954, 'CREATETIME', '时间', 'YTZLOG.CREATETIME', 48, 2, 2, 1, '时间', 130, 4);

-- What is sent: a SKU changed in the window, a shop order's receiver, a return's sender; STATUS2 0 not sent,
-- 4 accepted, 8 refused (ERRMSG the gateway's answer).
ALTER TABLE defsku ADD COLUMN modifytime timestamp DEFAULT localtimestamp(0);
ALTER TABLE ecretail ADD COLUMN status2 integer DEFAULT 0, ADD COLUMN errmsg varchar(200), ADD COLUMN note varchar(200) DEFAULT '',
  ADD COLUMN receiver varchar(50) DEFAULT '', ADD COLUMN mobile varchar(30) DEFAULT '', ADD COLUMN province varchar(30) DEFAULT '',
  ADD COLUMN city varchar(30) DEFAULT '', ADD COLUMN district varchar(30) DEFAULT '', ADD COLUMN address varchar(200) DEFAULT '';
CREATE TABLE ecreturn (id serial PRIMARY KEY, cid integer NOT NULL, code varchar(50) NOT NULL, note varchar(200) DEFAULT '',
  sender varchar(50) DEFAULT '', mobile varchar(30) DEFAULT '', province varchar(30) DEFAULT '', city varchar(30) DEFAULT '',
  district varchar(30) DEFAULT '', address varchar(200) DEFAULT '', shipno varchar(50) DEFAULT '',
  gettime timestamp DEFAULT localtimestamp(0), status2 integer DEFAULT 0, errmsg varchar(200));
CREATE TABLE ecreturndt (returnid integer NOT NULL REFERENCES ecreturn(id) ON DELETE CASCADE, sku_code varchar(50), qty integer);

-- Page p1 (50 a page) of company p2's SKUs changed between p3 and p4, or of style p5: code, style, name,
-- size, colour, unit, price.
CREATE FUNCTION ytzstyle_get(p1 integer, p2 integer, p3 timestamp, p4 timestamp, p5 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT v.sku AS sp_code, v.style AS spucode, v.stylename AS prod_name, coalesce(v.sizename, '') AS property,
      coalesce(v.clrname, '') AS color, '件' AS unit, v.rprice AS sprice
    FROM defskuview v JOIN defsku k ON k.id = v.id
    WHERE v.cid = p2 AND CASE WHEN coalesce(p5, '') = '' THEN k.modifytime BETWEEN p3 AND p4 ELSE v.style = p5 END
    ORDER BY v.sku LIMIT 50 OFFSET (p1 - 1) * 50;
END $$;

-- Page p1 of company p2's shop orders not yet accepted, got between p3 and p4 (or the one of code p5): T0 the
-- order (code, amount, note, receiver, phone, province, city, district, address, id), T1 its lines.
CREATE FUNCTION ytzgetout(p1 integer, p2 integer, p3 timestamp, p4 timestamp, p5 text,
  OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_ids integer[];
BEGIN
  SELECT coalesce(array_agg(x.id), '{}') INTO v_ids FROM (SELECT e.id FROM ecretail e
    WHERE e.cid = p2 AND e.status2 <> 4 AND CASE WHEN coalesce(p5, '') = '' THEN e.gettime BETWEEN p3 AND p4 ELSE e.code = p5 END
    ORDER BY e.id LIMIT 50 OFFSET (p1 - 1) * 50) x;
  OPEN r_out1 FOR SELECT e.code AS masterid, e.amount, e.note, e.receiver, e.mobile, e.province, e.city, e.district, e.address, e.id
    FROM ecretail e WHERE e.id = ANY (v_ids) ORDER BY e.id;
  OPEN r_out2 FOR SELECT d.sku_code, coalesce(v.skuname, d.item_code) AS itemname, d.qty, d.price, d.retailid AS masterid
    FROM ecretaildt d LEFT JOIN defskuview v ON v.sku = d.sku_code WHERE d.retailid = ANY (v_ids) ORDER BY d.retailid;
END $$;

-- The same for returns: T0 (code, note, sender, phone, province, city, district, address, shipping no., id), T1 lines.
CREATE FUNCTION ytzgetin(p1 integer, p2 integer, p3 timestamp, p4 timestamp, p5 text,
  OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_ids integer[];
BEGIN
  SELECT coalesce(array_agg(x.id), '{}') INTO v_ids FROM (SELECT e.id FROM ecreturn e
    WHERE e.cid = p2 AND e.status2 <> 4 AND CASE WHEN coalesce(p5, '') = '' THEN e.gettime BETWEEN p3 AND p4 ELSE e.code = p5 END
    ORDER BY e.id LIMIT 50 OFFSET (p1 - 1) * 50) x;
  OPEN r_out1 FOR SELECT e.code AS masterid, e.note, e.sender, e.mobile, e.province, e.city, e.district, e.address, e.shipno, e.id
    FROM ecreturn e WHERE e.id = ANY (v_ids) ORDER BY e.id;
  OPEN r_out2 FOR SELECT d.sku_code, coalesce(v.skuname, d.sku_code) AS itemname, d.qty, d.returnid AS masterid
    FROM ecreturndt d LEFT JOIN defskuview v ON v.sku = d.sku_code WHERE d.returnid = ANY (v_ids) ORDER BY d.returnid;
END $$;

-- ytzapi.ashx (物流接口's 接口测试, and the gateway's calls back): the form's logistics_interface (an OrderInfo
-- or AsnInfo XML) signed in data_digest with a company's key 3351; answers that document's state here.
CREATE FUNCTION ashx_ytzapi(p1 text) RETURNS text LANGUAGE plpgsql AS $$
DECLARE v json := p1::json; v_xml text := coalesce(v->>'logistics_interface', ''); v_cid integer; v_doc xml; v_code text;
  v_state integer; v_err text;
BEGIN
  SELECT p.cid INTO v_cid FROM sysparm p WHERE p.parmcode = 3351 AND p.parmvalue <> ''
    AND encode(decode(md5(v_xml || p.parmvalue), 'hex'), 'base64') = v->>'data_digest';
  IF v_cid IS NULL THEN RETURN '<response><Success>false</Success><ErrorMessage>签名错误</ErrorMessage></response>'; END IF;
  v_doc := xmlparse(document v_xml);
  v_code := coalesce((xpath('/OrderInfo/orderCode/text()', v_doc))[1]::text, (xpath('/AsnInfo/asnCode/text()', v_doc))[1]::text);
  IF v_code IS NULL THEN RETURN '<response><Success>false</Success><ErrorMessage>不支持的请求</ErrorMessage></response>'; END IF;
  IF xpath_exists('/OrderInfo', v_doc) THEN
    SELECT e.status2, e.errmsg INTO v_state, v_err FROM ecretail e WHERE e.cid = v_cid AND e.code = v_code;
  ELSE
    SELECT e.status2, e.errmsg INTO v_state, v_err FROM ecreturn e WHERE e.cid = v_cid AND e.code = v_code;
  END IF;
  IF v_state IS NULL THEN RETURN '<response><Success>false</Success><ErrorMessage>单据 ' || v_code || ' 不存在</ErrorMessage></response>'; END IF;
  RETURN xmlelement(name response, xmlelement(name "Success", 'true'), xmlelement(name code, v_code),
    xmlelement(name status2, v_state), xmlelement(name "ErrorMessage", coalesce(v_err, '')))::text;
END $$;
