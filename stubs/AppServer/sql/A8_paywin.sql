-- Payment windows of the till and of 收款单. Each first-commit payment window has a pay type (CLASSEX =
-- its class; 券 'PosPay1:<check procedure>'), offered by the till of store S02 (淮海路店: DEFPAYTYPE.STOREID; the
-- other stores' tills keep their pay types); 收款单 (761) offers those whose window it opens (Builder_Busin.BusPay)
-- and those without a window (cash). The windows call the procedures below;
-- every gateway answers unpaid (api_epay / api_paysqb, the 银联商务 stand-in stubs/OutsideApis/UmsGateway.cs at
-- parameters 3024-3026) until a test's own call marks the payment paid. 农行扫码 and the bank-card terminal
-- (MIS) are devices that are not here. Terminal activation (收钱吧) and registration (通联) issue no key: no
-- store has a 收钱吧 service-provider account, and no store has a 通联 certificate until one is uploaded.

-- ---------------------------------------------------------------- pay types
ALTER TABLE defpaytype ADD COLUMN IF NOT EXISTS storeid integer;
ALTER TABLE defpaytype ALTER COLUMN classex TYPE varchar(60);
INSERT INTO defpaytype(id, cid, paytype, payname, ab, classex, sortid, storeid) VALUES
  (3101, 1, '31', 'POS 通', '', 'PosUmsPay', 31, 2),
  (3102, 1, '32', '收钱吧扫码', '', 'PosSqbPay', 32, 2),
  (3103, 1, '33', '农信支付', '', 'PosNXPay', 33, 2),
  (3104, 1, '34', '工行支付', '', 'PosGHPay', 34, 2),
  (3105, 1, '35', '通联支付', '', 'PosVspPay', 35, 2),
  (3106, 1, '36', '通联分账', '', 'PosVsp2Pay', 36, 2),
  (3107, 1, '37', '农行扫码', '', 'PosBmpPay', 37, 2),
  (3108, 1, '38', '刷卡', '', 'PosMisPay', 38, 2),
  (3109, 1, '39', '代金券', '', 'PosPay1:PosCoupon_Chk', 39, 2),
  (3110, 1, '40', '会员储值', '', 'PosVipPay', 40, 2);
UPDATE syscolumn SET cascadefilter = '(DEFPAYTYPE.CLASSEX IS NULL OR DEFPAYTYPE.CLASSEX IN ('''', ''PosWxPay'', ''PosAliPay'','
  || ' ''PosUmsPay'', ''PosSqbPay'', ''PosNXPay'', ''PosGHPay'', ''PosVspPay''))' WHERE id = 76105;

-- Pay types of a bill's till: the company's, less those of another store.
CREATE OR REPLACE FUNCTION getpospaytype(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT p.id, p.payname AS name, p.ab, p.classex AS process FROM defpaytype p
    WHERE p.cid = p1 AND p.isdel = 0 AND (p.storeid IS NULL OR p.storeid = (SELECT t.storeid FROM tmpretail t WHERE t.id = p2))
    ORDER BY p.sortid, p.id;
END $$;

-- ---------------------------------------------------------------- what the windows record on a bill / receipt
-- UMSTYPE 4: paid at 银联商务 (REFNO its order id); MIS*: the bank-card terminal's answer.
ALTER TABLE tmpretail ADD COLUMN IF NOT EXISTS umstype integer DEFAULT 0, ADD COLUMN IF NOT EXISTS refno varchar(60) DEFAULT '',
  ADD COLUMN IF NOT EXISTS traceno varchar(60) DEFAULT '', ADD COLUMN IF NOT EXISTS orderno varchar(200) DEFAULT '',
  ADD COLUMN IF NOT EXISTS misout varchar(400) DEFAULT '', ADD COLUMN IF NOT EXISTS mistype integer DEFAULT 0;
-- PAYNO: the gateway's order id of a collected receipt (SetBusPay).
ALTER TABLE buspay ADD COLUMN IF NOT EXISTS payno varchar(60) DEFAULT '';

-- The document's payment (GetBusPay2 of 61_buspay.sql) with the company and the till number of its store, which
-- the 银联商务 calls read (cid, storeno).
DO $$ DECLARE f regprocedure;
BEGIN
  SELECT oid::regprocedure INTO f FROM pg_proc WHERE proname = 'getbuspay2';
  EXECUTE format('ALTER FUNCTION %s RENAME TO getbuspay2_doc', f);
END $$;
CREATE FUNCTION getbuspay2(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_c refcursor; v_r record; v_j jsonb;
BEGIN
  v_c := getbuspay2_doc(p1, p2, p3);
  FETCH v_c INTO v_r;
  IF NOT FOUND THEN CLOSE v_c; OPEN r_out1 FOR SELECT NULL::text AS masterid WHERE false; RETURN; END IF;
  CLOSE v_c;
  v_j := to_jsonb(v_r);
  v_j := v_j || coalesce((SELECT jsonb_build_object('cid', s.cid, 'storeno', s.storeno) FROM defstore s
    WHERE s.id = (v_j->>'storeid')::integer), jsonb_build_object('cid', (SELECT u.cid FROM buspay u WHERE u.id = p2), 'storeno', ''));
  OPEN r_out1 FOR EXECUTE (SELECT 'SELECT ' || string_agg(format('%L::text AS %I', value, key), ', ') FROM jsonb_each_text(v_j));
END $$;

-- 银联商务 merchant and terminal of a till (store, POS number): column 0 merchant, 1 terminal.
CREATE TABLE IF NOT EXISTS defstoreums (
  id integer PRIMARY KEY, cid integer NOT NULL, storeid integer REFERENCES defstore(id), storeno varchar(5) DEFAULT '',
  umsmerchant varchar(40) DEFAULT '', umsterminal varchar(40) DEFAULT '', sqbsn varchar(60) DEFAULT '',
  sqbkey varchar(200) DEFAULT '', sqbtime timestamp, memo varchar(200) DEFAULT '', modifyid integer, modifytime timestamp);
CREATE FUNCTION getstoreums(p1 integer, p2 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM defstoreums WHERE storeid = p1 AND storeno = coalesce(p2, '') AND umsmerchant <> '') THEN
    PERFORM geterr('POS机号 ' || coalesce(p2, '') || ' 没有银联商务商户号！');
  END IF;
  OPEN r_out1 FOR SELECT umsmerchant, umsterminal FROM defstoreums WHERE storeid = p1 AND storeno = coalesce(p2, '');
END $$;
-- 银联商务 paid a receipt (p1 table, p2 document, p3 the gateway's order id); GetBusPayCnt: 1 once it is paid.
CREATE FUNCTION setbuspay(p1 integer, p2 integer, p3 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF p1 <> 761 THEN PERFORM geterr('表 ' || p1 || ' 不是收款单！'); END IF;
  UPDATE buspay SET payno = p3 WHERE id = p2;
END $$;
CREATE FUNCTION getbuspaycnt(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT count(1)::text INTO r_out FROM buspay WHERE p1 = 761 AND id = p2 AND coalesce(payno, '') <> '';
END $$;
-- The original 银联商务 payment of a refund: number,amount,amount,gateway order id,,state (0 paid: refund).
CREATE FUNCTION getbuspay_orig(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT o.masterid || ',' || o.amount || ',' || o.amount || ',' || o.payno || ',,0' INTO r_out
    FROM buspayret r JOIN buspay o ON o.id = r.origid WHERE p1 = 762 AND r.id = p2 AND o.payno <> '';
  r_out := coalesce(r_out, '');
END $$;
CREATE FUNCTION tmpretail_getorigums(p1 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT o.masterid || ',' || o.famount || ',' || o.famount || ',' || o.refno || ',,0' INTO r_out
    FROM tmpretail t JOIN tmpretail o ON o.id = t.origid WHERE t.id = p1 AND o.umstype > 1;
  r_out := coalesce(r_out, '');
END $$;

-- The original payment of a return / refund for the other windows: number,amount[,...] from the original
-- bill (707) or the refunded receipt (762).
CREATE FUNCTION paywin_orig(p1 integer, p2 integer) RETURNS text LANGUAGE sql AS $$
  SELECT coalesce(CASE WHEN p1 = 762 THEN (SELECT o.masterid || ',' || o.amount FROM buspayret r JOIN buspay o ON o.id = r.origid WHERE r.id = p2)
    ELSE (SELECT o.masterid || ',' || o.famount FROM tmpretail t JOIN tmpretail o ON o.id = t.origid WHERE t.id = p2) END, '') $$;
CREATE FUNCTION getorigsqb(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN r_out := paywin_orig(p1, p2); IF r_out <> '' THEN r_out := r_out || ',' || split_part(r_out, ',', 2); END IF; END $$;
CREATE FUNCTION busretail_getorignx(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN r_out := paywin_orig(p1, p2); END $$;
-- 工行: number,amount,the gateway's order number of its 工行 payment (its first two characters: 15 scan code,
-- 00 card), as the gateway answered it.
CREATE FUNCTION busretail_getoriggh(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT o || ',' || e.orderno INTO r_out FROM paywin_orig(p1, p2) o
    JOIN epay_paid e ON e.provider = '工行支付' AND e.masterid = split_part(o, ',', 1) AND e.orderno <> '';
  r_out := coalesce(r_out, '');
END $$;
CREATE FUNCTION tmpretail_getorigvsp2(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN r_out := paywin_orig(p1, p2); END $$;
-- MIS: number,card amount,scan amount,refno,traceno,misout,orderno (7 fields).
CREATE FUNCTION tmpretail_getorigmis(p1 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT o.masterid || ',' || o.famount || ',' || o.famount || ',' || o.refno || ',' || o.traceno || ',' || replace(o.misout, ',', ' ')
      || ',' || o.orderno INTO r_out FROM tmpretail t JOIN tmpretail o ON o.id = t.origid WHERE t.id = p1 AND o.mistype > 0;
  r_out := coalesce(r_out, '');
END $$;

-- ---------------------------------------------------------------- 收钱吧 (PAYSQB through the server)
-- The till's 收钱吧 settings: the note shown on the window (GetSqbPayLite); GetSqbPay (activation, signing) also
-- needs the service provider's account (vendor sn/key), which no store has here.
CREATE FUNCTION getsqbpaylite(p1 integer, p2 text, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT u.id, s.storename, coalesce(u.memo, '') AS memo FROM defstore s
    LEFT JOIN defstoreums u ON u.storeid = s.id AND u.storeno = coalesce(p2, '') WHERE s.id = p1;
END $$;
CREATE FUNCTION getsqbpay(p1 integer, p2 text, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  PERFORM geterr('店铺 ' || coalesce((SELECT store FROM defstore WHERE id = p1), '') || ' 没有收钱吧服务商账号，不能激活或签到！');
  OPEN r_out1 FOR SELECT 1 WHERE false;
END $$;
CREATE OR REPLACE FUNCTION getsysdate(OUT r_out text) LANGUAGE sql AS $$ SELECT to_char(localtimestamp(0), 'YYYY-MM-DD HH24:MI:SS') $$;
-- PAYSQB "<pay type>.<Pay|Query|Void|Refund>" (number, ...): a payment waits for the customer (DETAIL Timer) and a
-- query finds it unpaid until a test put the number and the pay type into epay_paid; a paid query answers the
-- amount in cents.
CREATE OR REPLACE FUNCTION api_paysqb(query text, a1 text DEFAULT NULL, a2 text DEFAULT NULL, a3 text DEFAULT NULL, a4 text DEFAULT NULL,
  a5 text DEFAULT NULL, a6 text DEFAULT NULL, a7 text DEFAULT NULL, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_op text := split_part(query, '.', 2); v_paid epay_paid;
BEGIN
  SELECT * INTO v_paid FROM epay_paid WHERE masterid = a1 AND provider = split_part(query, '.', 1);
  IF v_op IN ('Pay', 'Query') THEN
    IF v_paid.masterid IS NULL THEN
      RAISE EXCEPTION '等待顾客付款' USING DETAIL = CASE v_op WHEN 'Pay' THEN 'Timer' ELSE '订单 ' || a1 || ' 未支付，等待顾客付款' END;
    END IF;
    r_out := CASE v_op WHEN 'Pay' THEN '' ELSE round(v_paid.amount * 100)::text END;
  ELSIF v_op = 'Void' THEN
    IF v_paid.masterid IS NOT NULL THEN RAISE EXCEPTION '订单 % 已支付，不能撤单', a1; END IF;
    r_out := '';
  ELSIF v_op = 'Refund' THEN
    -- Refund (original number, refund number, cents, ...).
    SELECT api_epay(split_part(query, '.', 1) || '.Refund', a1, '', a2, (a3::numeric / 100)::text) INTO r_out;
  ELSE
    RAISE EXCEPTION '支付网关未接入：%', query;
  END IF;
END $$;

-- ---------------------------------------------------------------- 通联 / 通联分账 settings of a store
-- The certificate (RSA private key) is a file the user uploads (under /<company>/cert/); CERT_PATH names it.
ALTER TABLE defstoreepay ADD COLUMN IF NOT EXISTS pubkey varchar(1000) DEFAULT '', ADD COLUMN IF NOT EXISTS cert_path varchar(200) DEFAULT '',
  ADD COLUMN IF NOT EXISTS apiurl varchar(200) DEFAULT '', ADD COLUMN IF NOT EXISTS aeskey varchar(100) DEFAULT '';
CREATE FUNCTION getepay_vsp(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT e.mchid AS cusid, e.appid, e.pubkey, e.cert_path, e.memo, s.store, e.sub_mchid AS sub_appid,
      s.vspterminfo FROM defstore s LEFT JOIN defstoreepay e ON e.storeid = s.id AND e.provider = 'VSP' WHERE s.id = p1;
END $$;
CREATE FUNCTION getepay_vsp2(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT e.appid, e.pubkey, e.aeskey, e.apiurl, e.cert_path, e.memo, s.store, s.vspterminfo
    FROM defstore s LEFT JOIN defstoreepay e ON e.storeid = s.id AND e.provider = 'VSP2' WHERE s.id = p1;
END $$;
ALTER TABLE defstore ADD COLUMN IF NOT EXISTS vspterminfo varchar(400) DEFAULT '', ADD COLUMN IF NOT EXISTS address varchar(200) DEFAULT '';
INSERT INTO defstoreepay(storeid, provider, appid, mchid, memo, cert_path) VALUES
  (2, 'VSP', '00000031', '990000000000031', '请扫描顾客付款码（通联）', '/000001/cert/vsp_S02.pem'),
  (2, 'VSP2', '00000032', '', '请扫描顾客付款码（通联分账）', '/000001/cert/vsp_S02.pem');

-- ---------------------------------------------------------------- 代金券 (PosPay1) and 会员储值 (PosVipPay)
-- A store coupon: DOCNO, its value, STATUS 1 unused, 2 used.
CREATE TABLE defcoupon (id integer PRIMARY KEY, cid integer NOT NULL, docno varchar(30) NOT NULL, amount numeric(14,2),
  status integer DEFAULT 1, UNIQUE (cid, docno));
-- PosPay1's check (bill, pay type, code, amount due): MSG "有效" or why not, AMT what it may pay.
CREATE FUNCTION poscoupon_chk(p1 integer, p2 integer, p3 text, p4 numeric, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE v defcoupon;
BEGIN
  SELECT c.* INTO v FROM defcoupon c JOIN tmpretail t ON t.cid = c.cid WHERE t.id = p1 AND c.docno = upper(trim(p3));
  OPEN r_out1 FOR SELECT CASE WHEN v.id IS NULL THEN '无效：券 ' || p3 || ' 不存在' WHEN v.status <> 1 THEN '无效：券已使用'
      ELSE '有效' END AS msg, coalesce(v.amount, 0) AS amt;
END $$;
-- Member balance (会员储值) and its password as Func.Encrypt writes it.
ALTER TABLE defvip ADD COLUMN IF NOT EXISTS vipamount numeric(14,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS vippswd varchar(64) DEFAULT '';
-- PosVipChk2 (bill, encrypted password, pay type): "有效,balance" for the bill's member, else why not.
CREATE FUNCTION posvipchk2(p1 integer, p2 text, p3 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
DECLARE v defvip;
BEGIN
  SELECT d.* INTO v FROM defvip d JOIN tmpretail t ON t.vipid = d.id WHERE t.id = p1;
  OPEN r_out1 FOR SELECT CASE WHEN v.id IS NULL THEN '无效：请选择VIP！' WHEN coalesce(v.vippswd, '') <> coalesce(p2, '') THEN '无效：密码错误'
    WHEN v.vipamount <= 0 THEN '无效：余额不足' ELSE '有效,' || v.vipamount END AS rst;
  OPEN r_out2 FOR SELECT v.vipno, v.vipamount;
END $$;
CREATE FUNCTION posvipchk(p1 integer, p2 text, p3 integer, p4 integer, p5 text, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
DECLARE v defvip;
BEGIN
  SELECT * INTO v FROM defvip WHERE id = p1;
  OPEN r_out1 FOR SELECT CASE WHEN v.id IS NULL THEN '无效：请选择VIP！' WHEN coalesce(v.vippswd, '') <> coalesce(p2, '') THEN '无效：密码错误'
    WHEN v.vipamount <= 0 THEN '无效：余额不足' ELSE '有效,' || v.vipamount END AS rst;
  OPEN r_out2 FOR SELECT v.vipno, v.vipamount;
END $$;
-- A saved coupon payment uses the coupon, a member-balance payment takes it off the bill's member (refused below
-- zero); a deleted one gives it back.
CREATE FUNCTION tmpretailpay_paywin() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE v_class text; v_left numeric; r tmpretailpay := CASE WHEN TG_OP = 'DELETE' THEN OLD ELSE NEW END;
BEGIN
  SELECT classex INTO v_class FROM defpaytype WHERE id = r.paytypeid;
  IF v_class LIKE 'PosPay1:%' THEN
    UPDATE defcoupon c SET status = CASE WHEN TG_OP = 'DELETE' THEN 1 ELSE 2 END FROM tmpretail t
      WHERE t.id = r.masterid AND c.cid = t.cid AND c.docno = r.docno AND c.status = CASE WHEN TG_OP = 'DELETE' THEN 2 ELSE 1 END;
    IF TG_OP = 'INSERT' AND NOT FOUND THEN PERFORM geterr('券 ' || r.docno || ' 不存在或已使用！'); END IF;
  ELSIF v_class = 'PosVipPay' THEN
    UPDATE defvip v SET vipamount = v.vipamount + CASE WHEN TG_OP = 'DELETE' THEN r.amount ELSE -r.amount END FROM tmpretail t
      WHERE t.id = r.masterid AND v.id = t.vipid RETURNING v.vipamount INTO v_left;
    IF TG_OP = 'INSERT' AND v_left IS NULL THEN PERFORM geterr('本单没有会员！'); END IF;
    IF TG_OP = 'INSERT' AND v_left < 0 THEN PERFORM geterr('会员余额不足！'); END IF;
  END IF;
  RETURN r;
END $$;
CREATE TRIGGER tmpretailpay_paywin AFTER INSERT OR DELETE ON tmpretailpay FOR EACH ROW EXECUTE FUNCTION tmpretailpay_paywin();

-- ---------------------------------------------------------------- seed
-- 银联商务 parameters (stubs/OutsideHost points them at its stand-in; the tests at theirs).
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3024, '银联商务地址', '', 0), (1, 3025, '银联商务AppId', '', 0), (1, 3026, '银联商务AppKey', '', 0);
INSERT INTO defstoreums(id, cid, storeid, storeno, umsmerchant, umsterminal, memo) VALUES
  (1, 1, 2, 'B', '898310000000031', '31000001', '请使用收钱吧机器或扫描顾客付款码'),
  (2, 1, 1, 'A', '', '', '');
INSERT INTO defcoupon(id, cid, docno, amount, status) VALUES (1, 1, 'Q3100', 30, 1), (2, 1, 'Q3101', 30, 2);
UPDATE defvip SET vipamount = 500, vippswd = 'C2B81F0E4415CD1A22E0E90D77D53506' WHERE id = 1;
UPDATE defstore SET vspterminfo = '{"type":"1","termno":"S0100001"}', address = '南京路 1 号' WHERE id = 1;
-- Receipts to collect by the new windows: SK3101 银联商务 (store S02), SK3103 农信;
INSERT INTO buspay(id, cid, masterid, docdate, storeid, paytypeid, amount, status) VALUES
  (3101, 1, 'SK3101', '20261210', 2, 3101, 120, 1), (3103, 1, 'SK3103', '20261210', 2, 3103, 88, 1);
-- TK3101 refunds 50 of SK3101 once that is collected.
INSERT INTO buspayret(id, cid, masterid, docdate, origid, amount, status) VALUES (3101, 1, 'TK3101', '20261211', 3101, 50, 1);

-- ---------------------------------------------------------------- payment settings (menu 零售管理 > 支付设置)
-- 3101 DEFSTOREUMS 收款终端 (a till's 银联商务 / 收钱吧 terminal; 其他 - 激活 on its edit form: DEFSTOREUMS_ACT()),
-- 3102 DEFEPAY 收支定义 (a store's payment accounts; 其他 - 微信秘钥: DEFEPAY_WXKEY() stores the key encrypted);
-- 311 DEFSTORE (its list is module 26006 店铺, sql/A3_members.sql) gets 其他 - 通联终端登记 (VSPTERMINFO_GET()) on its
-- edit form (Update).
CREATE TABLE defepay (id integer PRIMARY KEY, cid integer NOT NULL, storeid integer REFERENCES defstore(id),
  provider varchar(10) DEFAULT 'WX', mchid varchar(40) DEFAULT '', wxkey varchar(200) DEFAULT '');
INSERT INTO defepay(id, cid, storeid, provider, mchid) VALUES (1, 1, 1, 'WX', '1900000001'), (2, 1, 2, 'WX', '1900000002');
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (3101, 'DEFSTOREUMS', '收款终端', 'DEFSTOREUMS', 310103, 25, 310101, 1, 'ID'),
  (3102, 'DEFEPAY', '收支定义', 'DEFEPAY', 310203, 25, 310201, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (310101, 3101, 'ID', '编号', 'DEFSTOREUMS.ID', 0, 0, 1, 2, 1, '编号', 60, 1, ''),
  (310102, 3101, 'STOREID', '店铺', 'DEFSTOREUMS.STOREID', 311, 95, 4, 2, 1, '店铺', 100, 2, ''),
  (310103, 3101, 'STORENO', 'POS机号', 'DEFSTOREUMS.STORENO', 0, 95, 2, 2, 1, 'POS机号', 60, 3, ''),
  (310104, 3101, 'UMSMERCHANT', '银联商户号', 'DEFSTOREUMS.UMSMERCHANT', 0, 95, 2, 2, 1, '银联商户号', 120, 4, ''),
  (310105, 3101, 'UMSTERMINAL', '银联终端号', 'DEFSTOREUMS.UMSTERMINAL', 0, 95, 2, 2, 1, '银联终端号', 100, 5, ''),
  (310106, 3101, 'SQBSN', '收钱吧终端', 'DEFSTOREUMS.SQBSN', 0, 20, 2, 2, 1, '收钱吧终端', 120, 6, ''),
  (310107, 3101, 'ACT', '激活', '', 0, 4, 64, 2, 1, '激活', 0, 7, 'DEFSTOREUMS_ACT()'),
  (310201, 3102, 'ID', '编号', 'DEFEPAY.ID', 0, 0, 1, 2, 1, '编号', 60, 1, ''),
  (310202, 3102, 'STOREID', '店铺', 'DEFEPAY.STOREID', 311, 95, 4, 2, 1, '店铺', 100, 2, ''),
  (310203, 3102, 'MCHID', '商户号', 'DEFEPAY.MCHID', 0, 95, 2, 2, 1, '商户号', 120, 3, ''),
  (310204, 3102, 'WXKEY', '微信秘钥', 'DEFEPAY.WXKEY', 0, 20, 2, 2, 1, '微信秘钥', 200, 4, ''),
  (310205, 3102, 'SETKEY', '微信秘钥', '', 0, 4, 64, 2, 1, '微信秘钥', 0, 5, 'DEFEPAY_WXKEY()'),
  (3100001, 311, 'VSPTERMINFO', '通联终端', 'DEFSTORE.VSPTERMINFO', 0, 95, 2, 2, 1, '通联终端', 200, 4, ''),
  (3100002, 311, 'VSPTERM', '通联终端登记', '', 0, 4, 64, 2, 1, '通联终端登记', 0, 5, 'VSPTERMINFO_GET()');
UPDATE systable SET actiontype = actiontype | 16 WHERE id = 311;
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (31001, 202, 'G_PAYSET', '支付设置', '', 3, '2000231', 0, '', 0, 31),
  (31002, 31001, 'DEFSTOREUMS', '收款终端', 'table', 4, '200023101', 2, '', 3101, 1),
  (31003, 31001, 'DEFEPAY', '收支定义', 'table', 4, '200023102', 2, '', 3102, 2);
