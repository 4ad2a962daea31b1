-- Online shop (微商城) orders, mini-program templates and the CRM helpers: the handlers of
-- src/Common/Builder.OnlineShop.cs, reached from 业务管理 - 微商城. The shop's orders (table 2702 WSORDER,
-- its lines 2704, the address form 2409, the areas 2701 and carriers 2703), the buyers' messages (2705 WSCTM),
-- the mini-program's message templates (2706 WXMITEMP) and the WeChat Work settings (2707 CRMCONFIG); the shop's
-- server side wscapi.ashx (ashx_wscapi here, wsc_getToken in Wsc.cs) and the logistics page GetTraffic.aspx.

-- ---------------------------------------------------------------- parameters
-- 4800-4803: the mini-program's appid, secret, kept token and its expiry (wscapi wsc_getToken); 4804 the WeChat API
-- address the server calls (empty: api.weixin.qq.com). 6010-6013: the address recognition service's client id,
-- secret, kept token and its expiry (ADDRESS_API reads them in this order).
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue) VALUES
  (1, 4800, '小程序AppId', ''), (1, 4801, '小程序AppSecret', ''), (1, 4802, '小程序令牌', ''), (1, 4803, '小程序令牌过期时间', ''),
  (1, 4804, '微信接口地址（应用服务器）', ''),
  (1, 6010, '智能地址API Key', ''), (1, 6011, '智能地址Secret Key', ''), (1, 6012, '智能地址令牌', ''), (1, 6013, '智能地址令牌过期时间', '')
ON CONFLICT (cid, parmcode) DO NOTHING;

-- A company parameter's value (getparm2(code, company)).
CREATE OR REPLACE FUNCTION getparm2(p1 integer, p2 integer) RETURNS varchar LANGUAGE sql AS $$
  SELECT coalesce((SELECT parmvalue FROM sysparm WHERE cid = p2 AND parmcode = p1), '') $$;

-- ---------------------------------------------------------------- tables
CREATE TABLE IF NOT EXISTS defdistrict (
  id integer PRIMARY KEY, cid integer NOT NULL, code varchar(20), name varchar(50), fullname varchar(200),
  province varchar(50), city varchar(50));
ALTER TABLE defdistrict ADD COLUMN IF NOT EXISTS code varchar(20), ADD COLUMN IF NOT EXISTS name varchar(50),
  ADD COLUMN IF NOT EXISTS fullname varchar(200), ADD COLUMN IF NOT EXISTS province varchar(50), ADD COLUMN IF NOT EXISTS city varchar(50);
CREATE TABLE deftraffic (id integer PRIMARY KEY, cid integer NOT NULL, code varchar(20), name varchar(50));
-- An order: AMOUNT is what the buyer pays (goods + freight + the seller's adjustment); its payment's number is
-- MASTERID, with "-PAYNO" once the price was changed (the void payment's number is not paid again).
CREATE TABLE wsorder (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid varchar(30) NOT NULL, payno integer DEFAULT 0,
  storeid integer, vipid integer, status integer DEFAULT 1, goodsamt numeric(14,2) DEFAULT 0,
  postfee numeric(14,2) DEFAULT 0, adjamt numeric(14,2) DEFAULT 0,
  amount numeric(14,2) GENERATED ALWAYS AS (goodsamt + postfee + adjamt) STORED,
  receiver varchar(50), mobil varchar(30), districtid integer REFERENCES defdistrict(id), address varchar(200),
  addrtext varchar(500) DEFAULT '', remark varchar(500) DEFAULT '', trafficid integer REFERENCES deftraffic(id),
  trafficno varchar(200) DEFAULT '', paytime timestamp, createid integer, createtime timestamp DEFAULT localtimestamp(0),
  modifyid integer, modifytime timestamp, UNIQUE (cid, masterid));
CREATE TABLE wsorderdt (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES wsorder(id), sku varchar(40),
  skuname varchar(100), qty numeric(12,2), price numeric(14,2), amount numeric(14,2));
CREATE TABLE wsctm (
  id integer PRIMARY KEY, cid integer NOT NULL, orderid integer REFERENCES wsorder(id), vipname varchar(50),
  content varchar(1000), createtime timestamp DEFAULT localtimestamp(0), reply varchar(1000) DEFAULT '',
  replyid integer, replytime timestamp, status integer DEFAULT 0);
CREATE TABLE wxmitemp (
  id serial PRIMARY KEY, cid integer NOT NULL, pritmplid varchar(100) NOT NULL, title varchar(100), type integer,
  content varchar(2000), example varchar(2000), createtime timestamp DEFAULT localtimestamp(0), UNIQUE (cid, pritmplid));
-- WeChat Work (企业微信): one application per KIND (1 通讯录, 2 客户联系) with its secret and kept token.
CREATE TABLE crmconfig (
  id integer PRIMARY KEY, cid integer NOT NULL, kind integer NOT NULL, corpid varchar(50) DEFAULT '',
  secret varchar(100) DEFAULT '', token varchar(600) DEFAULT '', expires varchar(20) DEFAULT '',
  modifyid integer, modifytime timestamp, UNIQUE (cid, kind));

-- ---------------------------------------------------------------- orders
-- The store's online payments go through 通联 (a VSP account) or else WeChat.
CREATE FUNCTION wsc_epay_isvsp(p1 integer) RETURNS integer LANGUAGE sql AS $$
  SELECT CASE WHEN EXISTS (SELECT 1 FROM defstoreepay WHERE storeid = p1 AND provider = 'VSP') THEN 1 ELSE 0 END $$;

CREATE FUNCTION wsorder_unpaid(p1 integer) RETURNS wsorder LANGUAGE plpgsql AS $$
DECLARE v wsorder;
BEGIN
  SELECT * INTO v FROM wsorder WHERE id = p1;
  IF v.id IS NULL THEN PERFORM geterr('订单不存在'); END IF;
  IF v.status NOT IN (1, 16) THEN PERFORM geterr('订单 ' || v.masterid || ' 已付款，不能改价'); END IF;
  RETURN v;
END $$;

-- 改运费 (order, freight, user): only while unpaid; the changed total is paid under a new payment number.
CREATE FUNCTION wsorder_postfee(p1 integer, p2 text, p3 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v wsorder := wsorder_unpaid(p1); v_fee numeric;
BEGIN
  IF trim(coalesce(p2, '')) !~ '^[0-9]+(\.[0-9]+)?$' THEN PERFORM geterr('运费须为不小于0的数字：' || coalesce(p2, '')); END IF;
  v_fee := trim(p2)::numeric;
  UPDATE wsorder SET postfee = v_fee, payno = payno + 1, modifyid = p3, modifytime = localtimestamp(0) WHERE id = p1;
END $$;

-- 改价 (order, the rise (+) or cut (-) against the goods, user): the total must stay above 0.
CREATE FUNCTION wsorder_adjamt(p1 integer, p2 text, p3 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v wsorder := wsorder_unpaid(p1); v_adj numeric;
BEGIN
  IF trim(coalesce(p2, '')) !~ '^[-+]?[0-9]+(\.[0-9]+)?$' THEN PERFORM geterr('改价金额须为数字：' || coalesce(p2, '')); END IF;
  v_adj := trim(p2)::numeric;
  IF v.goodsamt + v.postfee + v_adj <= 0 THEN PERFORM geterr('改价后应付金额须大于0'); END IF;
  UPDATE wsorder SET adjamt = v_adj, payno = payno + 1, modifyid = p3, modifytime = localtimestamp(0) WHERE id = p1;
END $$;

-- 物流方式 (p4 = 1: the carrier's id, code or name) or 物流单号 (order, value, user): a number ships a paid order.
CREATE FUNCTION wsorder2_editno(p1 integer, p2 text, p3 integer, p4 integer DEFAULT 0) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v wsorder; v_tid integer; v_no text := trim(coalesce(p2, ''));
BEGIN
  SELECT * INTO v FROM wsorder WHERE id = p1;
  IF v.id IS NULL THEN PERFORM geterr('订单不存在'); END IF;
  IF p4 = 1 THEN
    SELECT t.id INTO v_tid FROM deftraffic t WHERE t.cid = v.cid AND (t.id::text = v_no OR upper(t.code) = upper(v_no) OR t.name = v_no);
    IF v_tid IS NULL THEN PERFORM geterr('物流方式 ' || v_no || ' 不存在'); END IF;
    UPDATE wsorder SET trafficid = v_tid, modifyid = p3, modifytime = localtimestamp(0) WHERE id = p1;
  ELSE
    IF v_no <> '' AND v.status IN (1, 16) THEN PERFORM geterr('订单 ' || v.masterid || ' 未付款，不能发货'); END IF;
    IF v_no <> '' AND v.trafficid IS NULL THEN PERFORM geterr('请先设置物流方式'); END IF;
    UPDATE wsorder SET trafficno = v_no, status = CASE WHEN v_no <> '' AND status = 2 THEN 4 ELSE status END,
      modifyid = p3, modifytime = localtimestamp(0) WHERE id = p1;
  END IF;
END $$;

-- 物流跟踪: the page WebMobile/Vip/GetTraffic.aspx?tableid=..&id=.. (Wsc.cs) with the order's logistics data.
CREATE FUNCTION aspx_gettraffic(p1 text) RETURNS text LANGUAGE plpgsql AS $$
DECLARE q json := p1::json; v record;
BEGIN
  SELECT o.masterid, o.trafficno, o.receiver, o.mobil, o.address, d.fullname, t.name AS traffic, s.name AS status
    INTO v FROM wsorder o LEFT JOIN defdistrict d ON d.id = o.districtid LEFT JOIN deftraffic t ON t.id = o.trafficid
    LEFT JOIN sysstatusdt s ON s.masterid = 2701 AND s.value = o.status
    WHERE o.id = (CASE WHEN q->>'id' ~ '^[0-9]+$' THEN (q->>'id')::integer END);
  IF v.masterid IS NULL THEN RETURN '<html><body><p>订单不存在</p></body></html>'; END IF;
  RETURN '<html><head><meta charset="utf-8"><title>物流信息</title></head><body><table>'
    || '<tr><td>订单号</td><td>' || v.masterid || '</td></tr>'
    || '<tr><td>状态</td><td>' || coalesce(v.status, '') || '</td></tr>'
    || '<tr><td>物流方式</td><td>' || coalesce(v.traffic, '') || '</td></tr>'
    || '<tr><td>物流单号</td><td>' || coalesce(v.trafficno, '') || '</td></tr>'
    || '<tr><td>收货人</td><td>' || coalesce(v.receiver, '') || ' ' || coalesce(v.mobil, '') || '</td></tr>'
    || '<tr><td>收货地址</td><td>' || coalesce(v.fullname, '') || ' ' || coalesce(v.address, '') || '</td></tr>'
    || '</table></body></html>';
END $$;

-- ---------------------------------------------------------------- wscapi.ashx
-- The company a call is for: the mini-program appid (parameter 4800), or a company code with its key (接口测试).
CREATE FUNCTION wsc_cid(p1 json) RETURNS integer LANGUAGE sql AS $$
  SELECT coalesce(
    (SELECT p.cid FROM sysparm p WHERE p.parmcode = 4800 AND p.parmvalue <> '' AND p.parmvalue = p1->>'appid' ORDER BY p.cid LIMIT 1),
    (SELECT c.id FROM syscompany c WHERE c.code = p1->>'appid' AND c.appkey = coalesce(p1->>'appkey', ''))) $$;

-- wsc_getToken's data (Wsc.cs): the company, its appid and secret, the kept token while it is valid, the WeChat address.
CREATE FUNCTION wsc_app(p1 text) RETURNS TABLE(cid integer, appid varchar, secret varchar, token varchar, url varchar) LANGUAGE plpgsql AS $$
DECLARE v_cid integer := wsc_cid(p1::json);
BEGIN
  IF v_cid IS NULL THEN RETURN; END IF;
  RETURN QUERY SELECT v_cid, getparm2(4800, v_cid), getparm2(4801, v_cid),
    CASE WHEN getparm2(4803, v_cid) > to_char(localtimestamp, 'YYYY-MM-DD HH24:MI:SS') THEN getparm2(4802, v_cid) ELSE ''::varchar END,
    getparm2(4804, v_cid);
END $$;

-- Keeps the token WeChat gave (company, token, seconds it lasts; five minutes are kept in hand).
CREATE FUNCTION wsc_token_set(p1 integer, p2 text, p3 integer) RETURNS integer LANGUAGE plpgsql AS $$
BEGIN
  UPDATE sysparm SET parmvalue = CASE parmcode WHEN 4802 THEN p2
    ELSE to_char(localtimestamp + make_interval(secs => greatest(p3 - 300, 0)), 'YYYY-MM-DD HH24:MI:SS') END
   WHERE cid = p1 AND parmcode IN (4802, 4803);
  RETURN 1;
END $$;

-- wscapi.ashx {"api": ..., "appid": ...}: wsc_orderQuery (order_no) asks the gateway's record of the order's current
-- payment number (epay_paid, which only a test fills): paid for the whole amount, the order is marked paid (code 200).
CREATE FUNCTION ashx_wscapi(p1 text) RETURNS text LANGUAGE plpgsql AS $$
DECLARE v json := p1::json; v_cid integer := wsc_cid(p1::json); o wsorder; v_payno text; v_paid epay_paid;
BEGIN
  IF v_cid IS NULL THEN RETURN json_build_object('code', '401', 'msg', 'appid不存在')::text; END IF;
  IF coalesce(v->>'api', '') <> 'wsc_orderQuery' THEN
    RETURN json_build_object('code', '404', 'msg', '不支持的接口 ' || coalesce(v->>'api', ''))::text;
  END IF;
  SELECT * INTO o FROM wsorder WHERE cid = v_cid AND masterid = v->>'order_no';
  IF o.id IS NULL THEN RETURN json_build_object('code', '404', 'msg', '订单 ' || coalesce(v->>'order_no', '') || ' 不存在')::text; END IF;
  IF o.status NOT IN (1, 16) THEN RETURN json_build_object('code', '200', 'msg', '订单已付款', 'status', o.status)::text; END IF;
  v_payno := o.masterid || CASE WHEN o.payno = 0 THEN '' ELSE '-' || o.payno END;
  SELECT * INTO v_paid FROM epay_paid WHERE masterid = v_payno;
  IF v_paid.masterid IS NULL THEN RETURN json_build_object('code', '300', 'msg', '订单 ' || v_payno || ' 未支付')::text; END IF;
  IF v_paid.amount <> o.amount THEN
    UPDATE wsorder SET status = 16 WHERE id = o.id;
    RETURN json_build_object('code', '301', 'msg', '支付金额 ' || v_paid.amount || ' 与应付 ' || o.amount || ' 不符')::text;
  END IF;
  UPDATE wsorder SET status = 2, paytime = localtimestamp(0) WHERE id = o.id;
  RETURN json_build_object('code', '200', 'msg', '支付成功', 'status', 2)::text;
END $$;

-- ---------------------------------------------------------------- messages, templates, WeChat Work
-- 留言回复 (message, user, text).
CREATE FUNCTION wsctm_reply(p1 integer, p2 integer, p3 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF trim(coalesce(p3, '')) = '' THEN PERFORM geterr('回复内容不能为空'); END IF;
  UPDATE wsctm SET reply = p3, replyid = p2, replytime = localtimestamp(0), status = 1 WHERE id = p1;
  IF NOT FOUND THEN PERFORM geterr('请选择要回复的留言'); END IF;
END $$;

-- A template of the mini-program (company, priTmplId, title, type, content, example); one already there is updated.
CREATE FUNCTION wxmitemp_add(p1 integer, p2 text, p3 text, p4 text, p5 text, p6 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO wxmitemp(cid, pritmplid, title, type, content, example) VALUES (p1, p2, p3, nullif(p4, '')::integer, p5, p6)
  ON CONFLICT (cid, pritmplid) DO UPDATE SET title = excluded.title, type = excluded.type, content = excluded.content,
    example = excluded.example;
END $$;

-- WeChat Work: the corpid and secret of application kind p2 of company code p1, and the token it got.
CREATE FUNCTION crmconfig_getqy(p1 text, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT q.corpid, q.secret FROM crmconfig q JOIN syscompany c ON c.id = q.cid WHERE c.code = p1 AND q.kind = p2;
END $$;
CREATE FUNCTION crmconfig_setqy(p1 text, p2 integer, p3 text, p4 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE crmconfig q SET token = p3, expires = p4, modifytime = localtimestamp(0) FROM syscompany c
   WHERE c.id = q.cid AND c.code = p1 AND q.kind = p2;
END $$;

-- ---------------------------------------------------------------- 智能地址 (address recognition)
-- The texts to recognise for action column p2 on record p1: on an edit form one row (ID 0) naming the field that
-- holds the text (the action column's ControlText).
CREATE FUNCTION address_api(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT 0 AS id, c.controltext AS text FROM syscolumn c WHERE c.id = p2 AND c.controltext <> '';
END $$;

-- The recognised address (record, action column, company, the service's answer as <DS> XML): the receiver, mobile,
-- the company's area (its full name, as the form shows it) and the street address; a record p1 > 0 takes them.
CREATE FUNCTION address_api_set(p1 integer, p2 integer, p3 integer, p4 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE x xml := p4::xml; v_code text; v_prov text; v_city text; v_county text; v_did integer; v_full text;
  v_person text; v_phone text; v_detail text;
BEGIN
  v_code := (xpath('/DS/county_code/text()', x))[1]::text;
  v_prov := coalesce((xpath('/DS/province/text()', x))[1]::text, '');
  v_city := coalesce((xpath('/DS/city/text()', x))[1]::text, '');
  v_county := coalesce((xpath('/DS/county/text()', x))[1]::text, '');
  v_person := coalesce((xpath('/DS/person/text()', x))[1]::text, '');
  v_phone := coalesce((xpath('/DS/phonenum/text()', x))[1]::text, '');
  v_detail := coalesce((xpath('/DS/town/text()', x))[1]::text, '') || coalesce((xpath('/DS/detail/text()', x))[1]::text, '');
  SELECT d.id, d.fullname INTO v_did, v_full FROM defdistrict d WHERE d.cid = p3
    AND (d.code = v_code OR (d.name = v_county AND d.province = v_prov AND d.city = v_city)) ORDER BY (d.code = v_code) DESC LIMIT 1;
  IF v_did IS NULL THEN PERFORM geterr('地区 ' || v_prov || v_city || v_county || ' 不存在'); END IF;
  IF p1 > 0 THEN
    UPDATE wsorder SET receiver = v_person, mobil = v_phone, districtid = v_did, address = v_detail WHERE id = p1 AND cid = p3;
  END IF;
  OPEN r_out1 FOR SELECT v_person AS receiver, v_phone AS mobil, v_full AS districtid, v_detail AS address;
END $$;

-- ---------------------------------------------------------------- metadata
-- Status 2701: an order's state (16: its payment is being checked).
INSERT INTO sysstatus(id, statusname, cid) VALUES (2701, '微商城订单状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (270101, 2701, 1, '待付款', -16777216), (270102, 2701, 16, '支付确认中', -8355712), (270103, 2701, 2, '待发货', -16776961),
  (270104, 2701, 4, '已发货', -16744448), (270105, 2701, 8, '已完成', -8355712);
INSERT INTO sysstatus(id, statusname, cid) VALUES (2702, '留言状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES (270201, 2702, 0, '未回复', -16777216), (270202, 2702, 1, '已回复', -16776961);

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol, statuscolid, subs) VALUES
  (2701, 'DEFDISTRICT', '地区', 'DEFDISTRICT', 270103, 1, 270102, 1, 'CODE', 0, 0),
  (2703, 'DEFTRAFFIC', '物流方式', 'DEFTRAFFIC', 270303, 1, 270302, 1, 'CODE', 0, 0),
  -- Search + Update = 17; the edit form has the order's lines (Subs 1).
  (2702, 'WSORDER', '微商城订单', 'WSORDER', 270202, 17, 270216, 0, 'ID DESC', 270203, 1),
  (2704, 'WSORDERDT', '订单明细', 'WSORDERDT', 270403, 1, 270401, 1, 'ID', 0, 0),
  -- The order's address form (WSORDER_ADDRESS opens it): Update.
  (2409, 'WSORDERADDR', '收货地址', 'WSORDER', 240902, 17, 240901, 1, 'ID', 0, 0),
  (2705, 'WSCTM', '商城留言', 'WSCTM', 270504, 1, 270506, 0, 'ID DESC', 270508, 0),
  (2706, 'WXMITEMP', '小程序模板', 'WXMITEMP', 270603, 1, 270602, 1, 'PRITMPLID', 0, 0),
  (2707, 'CRMCONFIG', '企业微信设置', 'CRMCONFIG', 270702, 17, 270702, 1, 'KIND', 0, 0);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, controltype,
  datatype, labeltext, colwidth, sortid, process, controltext, textrows) VALUES
  (270101, 2701, 'ID',       '编号',   'DEFDISTRICT.ID',       0, 0,  1, 0, 2, 1, '编号', 60, 1, '', '', 1),
  (270102, 2701, 'CODE',     '区划代码', 'DEFDISTRICT.CODE',   0, 80, 2, 0, 2, 1, '区划代码', 80, 2, '', '', 1),
  (270103, 2701, 'FULLNAME', '地区',   'DEFDISTRICT.FULLNAME', 0, 80, 2, 0, 2, 1, '地区', 200, 3, '', '', 1),
  (270301, 2703, 'ID',       '编号',   'DEFTRAFFIC.ID',        0, 0,  1, 0, 2, 1, '编号', 60, 1, '', '', 1),
  (270302, 2703, 'CODE',     '编码',   'DEFTRAFFIC.CODE',      0, 80, 2, 0, 2, 1, '编码', 80, 2, '', '', 1),
  (270303, 2703, 'NAME',     '物流方式', 'DEFTRAFFIC.NAME',    0, 80, 2, 0, 2, 1, '物流方式', 120, 3, '', '', 1),

  (270201, 2702, 'ID',         '编号',     'WSORDER.ID',         0,    0,  1,  0,    2,  1,  '编号', 60, 1, '', '', 1),
  (270202, 2702, 'MASTERID',   '订单号',   'WSORDER.MASTERID',   0,    84, 2,  0,    2,  1,  '订单号', 120, 2, '', '', 1),
  (270203, 2702, 'STATUS',     '状态',     'WSORDER.STATUS',     0,    84, 32, 2701, 16, 32, '状态', 80, 3, '', '', 1),
  (270204, 2702, 'GOODSAMT',   '商品金额', 'WSORDER.GOODSAMT',   0,    20, 2,  0,    2,  2,  '商品金额', 80, 4, '', '', 1),
  (270205, 2702, 'POSTFEE',    '运费',     'WSORDER.POSTFEE',    0,    20, 2,  0,    2,  2,  '运费', 70, 5, '', '', 1),
  (270206, 2702, 'ADJAMT',     '调价',     'WSORDER.ADJAMT',     0,    20, 2,  0,    2,  2,  '调价', 70, 6, '', '', 1),
  (270207, 2702, 'AMOUNT',     '应付金额', 'WSORDER.AMOUNT',     0,    20, 2,  0,    2,  2,  '应付金额', 80, 7, '', '', 1),
  (270208, 2702, 'RECEIVER',   '收货人',   'WSORDER.RECEIVER',   0,    84, 2,  0,    2,  1,  '收货人', 80, 8, '', '', 1),
  (270209, 2702, 'MOBIL',      '手机',     'WSORDER.MOBIL',      0,    84, 2,  0,    2,  1,  '手机', 100, 9, '', '', 1),
  (270210, 2702, 'DISTRICTID', '地区',     'WSORDER.DISTRICTID', 2701, 20, 4,  0,    2,  1,  '地区', 160, 10, '', '', 1),
  (270211, 2702, 'ADDRESS',    '详细地址', 'WSORDER.ADDRESS',    0,    20, 2,  0,    2,  1,  '详细地址', 160, 11, '', '', 1),
  (270212, 2702, 'REMARK',     '卖家备注', 'WSORDER.REMARK',     0,    20, 2,  0,    2,  1,  '卖家备注', 120, 12, '', '', 1),
  (270213, 2702, 'TRAFFICID',  '物流方式', 'WSORDER.TRAFFICID',  2703, 20, 4,  0,    2,  1,  '物流方式', 80, 13, '', '', 1),
  (270214, 2702, 'TRAFFICNO',  '物流单号', 'WSORDER.TRAFFICNO',  0,    20, 2,  0,    2,  1,  '物流单号', 120, 14, '', '', 1),
  (270216, 2702, 'CREATETIME', '下单时间', 'WSORDER.CREATETIME', 0,    20, 2,  0,    32, 4,  '下单时间', 130, 15, '', '', 1),
  -- 其他: 支付查询 on the list; the rest on the order's form.
  (270281, 2702, 'DOCHK',      '支付查询', '', 0, 16, 64, 0, 2, 1, '支付查询', 0, 21, 'WSORDER_CHK()', '', 1),
  (270282, 2702, 'DOREMARK',   '卖家备注', '', 0, 4,  64, 0, 2, 1, '卖家备注', 0, 22, 'WSORDER_REMARK()', '', 1),
  (270283, 2702, 'DOADDRESS',  '修改地址', '', 0, 4,  64, 0, 2, 1, '修改地址', 0, 23, 'WSORDER_ADDRESS()', '', 1),
  (270284, 2702, 'DOADDRCOPY', '复制地址', '', 0, 4,  64, 0, 2, 1, '复制地址', 0, 24, 'WSORDER_ADDRCOPY()', '', 1),
  (270285, 2702, 'DOEDITNO',   '物流方式/单号', '', 0, 4, 64, 0, 2, 1, '物流方式/单号', 0, 25, 'WSORDER2_EDITNO()', '', 1),
  (270286, 2702, 'DOPOSTFEE',  '改运费',   '', 0, 4,  64, 0, 2, 1, '改运费', 0, 26, 'WSORDER_POSTFEE()', '', 1),
  (270287, 2702, 'DOADJAMT',   '改价',     '', 0, 4,  64, 0, 2, 1, '改价', 0, 27, 'WSORDER_ADJAMT()', '', 1),
  (270288, 2702, 'DOTRAFFIC',  '物流跟踪', '', 0, 4,  64, 0, 2, 1, '物流跟踪', 0, 28, 'GETTRAFFIC()', '', 1),

  (270401, 2704, 'ID',       '编号',   'WSORDERDT.ID',       0,    0,  1, 0, 2, 1, '编号', 60, 1, '', '', 1),
  (270402, 2704, 'MASTERID', '订单',   'WSORDERDT.MASTERID', 2702, 0,  4, 0, 2, 1, '订单', 100, 2, '', '', 1),
  (270403, 2704, 'SKU',      '条码',   'WSORDERDT.SKU',      0,    16, 2, 0, 2, 1, '条码', 120, 3, '', '', 1),
  (270404, 2704, 'SKUNAME',  '商品',   'WSORDERDT.SKUNAME',  0,    16, 2, 0, 2, 1, '商品', 160, 4, '', '', 1),
  (270405, 2704, 'QTY',      '数量',   'WSORDERDT.QTY',      0,    16, 2, 0, 2, 2, '数量', 60, 5, '', '', 1),
  (270406, 2704, 'PRICE',    '单价',   'WSORDERDT.PRICE',    0,    16, 2, 0, 2, 2, '单价', 80, 6, '', '', 1),
  (270407, 2704, 'AMOUNT',   '金额',   'WSORDERDT.AMOUNT',   0,    16, 2, 0, 2, 2, '金额', 80, 7, '', '', 1),

  (240901, 2409, 'ID',         '编号',     'WSORDERADDR.ID',         0,    0,  1, 0, 2, 1, '编号', 60, 1, '', '', 1),
  (240902, 2409, 'MASTERID',   '订单号',   'WSORDERADDR.MASTERID',   0,    4,  2, 0, 2, 1, '订单号', 120, 2, '', '', 1),
  (240903, 2409, 'RECEIVER',   '收货人',   'WSORDERADDR.RECEIVER',   0,    12, 2, 0, 2, 1, '收货人', 80, 3, '', '', 1),
  (240904, 2409, 'MOBIL',      '手机',     'WSORDERADDR.MOBIL',      0,    12, 2, 0, 2, 1, '手机', 100, 4, '', '', 1),
  (240905, 2409, 'DISTRICTID', '地区',     'WSORDERADDR.DISTRICTID', 2701, 12, 4, 0, 2, 1, '地区', 160, 5, '', '', 1),
  (240906, 2409, 'ADDRESS',    '详细地址', 'WSORDERADDR.ADDRESS',    0,    12, 2, 0, 2, 1, '详细地址', 160, 6, '', '', 1),
  (240907, 2409, 'ADDRTEXT',   '智能地址文本', 'WSORDERADDR.ADDRTEXT', 0,  12, 2, 0, 2, 1, '智能地址文本', 200, 7, '', '', 3),
  -- 其他 - 智能地址: recognises the text of ADDRTEXT (ControlText) into the fields above.
  (240981, 2409, 'DOADDRAPI',  '智能地址', '', 0, 4, 64, 0, 2, 1, '智能地址', 0, 21, 'ADDRESS_API()', 'ADDRTEXT', 1),

  (270501, 2705, 'ID',        '编号',   'WSCTM.ID',        0,    0,  1,  0,    2,  1,  '编号', 60, 1, '', '', 1),
  (270502, 2705, 'ORDERID',   '订单',   'WSCTM.ORDERID',   2702, 80, 4,  0,    2,  1,  '订单', 120, 2, '', '', 1),
  (270503, 2705, 'VIPNAME',   '买家',   'WSCTM.VIPNAME',   0,    80, 2,  0,    2,  1,  '买家', 80, 3, '', '', 1),
  (270504, 2705, 'CONTENT',   '留言',   'WSCTM.CONTENT',   0,    80, 2,  0,    2,  1,  '留言', 200, 4, '', '', 1),
  (270505, 2705, 'REPLY',     '回复',   'WSCTM.REPLY',     0,    80, 2,  0,    2,  1,  '回复', 200, 5, '', '', 1),
  (270506, 2705, 'CREATETIME','留言时间', 'WSCTM.CREATETIME', 0,  80, 2,  0,    32, 4,  '留言时间', 130, 6, '', '', 1),
  (270507, 2705, 'REPLYTIME', '回复时间', 'WSCTM.REPLYTIME', 0,   16, 2,  0,    32, 4,  '回复时间', 130, 7, '', '', 1),
  (270508, 2705, 'STATUS',    '状态',   'WSCTM.STATUS',    0,    80, 32, 2702, 16, 32, '状态', 70, 8, '', '', 1),
  (270581, 2705, 'DOREPLY',   '留言回复', '', 0, 16, 64, 0, 2, 1, '留言回复', 0, 21, 'WSCTM_REPLY()', '', 1),

  (270601, 2706, 'ID',        '编号',     'WXMITEMP.ID',        0, 0,  1, 0, 2, 1, '编号', 60, 1, '', '', 1),
  (270602, 2706, 'PRITMPLID', '模板ID',   'WXMITEMP.PRITMPLID', 0, 80, 2, 0, 2, 1, '模板ID', 200, 2, '', '', 1),
  (270603, 2706, 'TITLE',     '标题',     'WXMITEMP.TITLE',     0, 80, 2, 0, 2, 1, '标题', 120, 3, '', '', 1),
  (270604, 2706, 'TYPE',      '类型',     'WXMITEMP.TYPE',      0, 16, 2, 0, 2, 1, '类型', 50, 4, '', '', 1),
  (270605, 2706, 'CONTENT',   '内容',     'WXMITEMP.CONTENT',   0, 16, 2, 0, 2, 1, '内容', 200, 5, '', '', 1),
  (270606, 2706, 'EXAMPLE',   '示例',     'WXMITEMP.EXAMPLE',   0, 16, 2, 0, 2, 1, '示例', 200, 6, '', '', 1),
  (270681, 2706, 'DOGET',     '下载模板', '', 0, 16, 64, 0, 2, 1, '下载模板', 0, 21, 'WXMITEMP_GET()', '', 1),

  (270701, 2707, 'ID',      '编号',   'CRMCONFIG.ID',      0, 0,  1, 0, 2, 1, '编号', 60, 1, '', '', 1),
  (270702, 2707, 'KIND',    '应用',   'CRMCONFIG.KIND',    0, 20, 2, 0, 2, 1, '应用', 60, 2, '', '', 1),
  (270703, 2707, 'CORPID',  '企业ID', 'CRMCONFIG.CORPID',  0, 92, 2, 0, 2, 1, '企业ID', 140, 3, '', '', 1),
  (270704, 2707, 'SECRET',  'Secret', 'CRMCONFIG.SECRET',  0, 12, 2, 0, 2, 1, 'Secret', 200, 4, '', '', 1),
  (270705, 2707, 'TOKEN',   '令牌',   'CRMCONFIG.TOKEN',   0, 20, 2, 0, 2, 1, '令牌', 200, 5, '', '', 1),
  (270706, 2707, 'EXPIRES', '过期时间', 'CRMCONFIG.EXPIRES', 0, 20, 2, 0, 2, 1, '过期时间', 130, 6, '', '', 1),
  (270781, 2707, 'DOTOKEN', '获取令牌', '', 0, 16, 64, 0, 2, 1, '获取令牌', 0, 21, 'CRMCONFIG_TOKEN()', '', 1);
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (2701, 2702, 2704, '订单明细', 270402, 'WSORDERDT.MASTERID', 1);
UPDATE syscolumn SET "precision" = 2 WHERE id IN (270204, 270205, 270206, 270207, 270406, 270407); -- money in yuan and fen
-- After 卖家备注, 物流方式/单号, 改运费 and 改价 the order's form reloads its record (SelectType Cascade).
UPDATE syscolumn SET selecttype = 2 WHERE id IN (270282, 270285, 270286, 270287);

-- 业务管理 - 微商城 - 微商城: 订单, 留言, 小程序模板, 企业微信设置.
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (27001, 200,   'WSC',      '微商城',       'shop',  2, '20027',     0, '', 0, 27),
  (27002, 27001, 'G_WSC',    '微商城',       '',      3, '2002701',   0, '', 0, 1),
  (27011, 27002, 'WSORDER',  '微商城订单',   'table', 4, '200270101', 2, '', 2702, 1),
  (27012, 27002, 'WSCTM',    '商城留言',     'table', 4, '200270102', 2, '', 2705, 2),
  (27013, 27002, 'WXMITEMP', '小程序模板',   'table', 4, '200270103', 2, '', 2706, 3),
  (27014, 27002, 'CRMCONFIG','企业微信设置', 'table', 4, '200270104', 2, '', 2707, 4);

-- ---------------------------------------------------------------- seed
INSERT INTO defdistrict(id, cid, code, name, fullname, province, city) VALUES
  (1, 1, '310101', '黄浦区', '上海市 黄浦区', '上海市', '上海市'),
  (2, 1, '310104', '徐汇区', '上海市 徐汇区', '上海市', '上海市'),
  (3, 1, '330106', '西湖区', '浙江省 杭州市 西湖区', '浙江省', '杭州市'),
  (4, 1, '320102', '玄武区', '江苏省 南京市 玄武区', '江苏省', '南京市'),
  (5, 1, '110105', '朝阳区', '北京市 朝阳区', '北京市', '北京市'),
  (6, 1, '220104', '朝阳区', '吉林省 长春市 朝阳区', '吉林省', '长春市')
ON CONFLICT (id) DO NOTHING;
INSERT INTO deftraffic(id, cid, code, name) VALUES (1, 1, 'SF', '顺丰速运'), (2, 1, 'YTO', '圆通速递'), (3, 1, 'ZTO', '中通快递');
INSERT INTO wsorder(id, cid, masterid, storeid, vipid, status, goodsamt, postfee, receiver, mobil, districtid, address, trafficid, trafficno) VALUES
  (1, 1, 'WS2612010001', 1, 1, 1, 398, 10, '张三', '13800000001', 1, '南京东路100号', NULL, ''),
  (2, 1, 'WS2612010002', 1, 1, 2, 199, 0,  '李四', '13800000002', 3, '文三路1号', NULL, ''),
  (3, 1, 'WS2612010003', 2, 2, 4, 299, 0,  '王五', '13800000003', 4, '中山路8号', 1, 'SF1000000001');
INSERT INTO wsorderdt(id, cid, masterid, sku, skuname, qty, price, amount) VALUES
  (1, 1, 1, 'S2601-01-M', '圆领T恤 白 M', 2, 99, 198), (2, 1, 1, 'S2601-02-S', '圆领T恤 黑 S', 2, 100, 200),
  (3, 1, 2, 'S2601-01-S', '圆领T恤 白 S', 1, 199, 199), (4, 1, 3, 'S2601-01-M', '圆领T恤 白 M', 1, 299, 299);
INSERT INTO wsctm(id, cid, orderid, vipname, content) VALUES
  (1, 1, 1, '张三', '请问什么时候发货？'), (2, 1, 2, '李四', '能开发票吗？');
INSERT INTO crmconfig(id, cid, kind) VALUES (1, 1, 1), (2, 1, 2);

-- 接口测试's sample of wscapi (sql/80_admin.sql) names the call: the company's mini-program token.
UPDATE systableapi SET apitest = '{"appid":"APPID","appkey":"APPKEY","api":"wsc_getToken"}' WHERE id = 3;
