-- Online POS: stores, styles/SKUs with prices, staff, VIPs, pay types, the temporary
-- retail bill TMPRETAIL (table 707) with its lines TMPRETAILDT (708), staff shares and payments, the
-- module rows (728 PosMain, 2289 PosNavi) and the procedures the POS forms call. Payment gateways are
-- not rebuilt: api_epay / api_paysqb answer unpaid unless a test itself put a row into epay_paid.

-- ---------------------------------------------------------------- tables
CREATE SEQUENCE pos_seq START 1000;
CREATE TABLE defstore (
  id integer PRIMARY KEY, cid integer NOT NULL, store varchar(20) NOT NULL, storename varchar(50),
  storeno varchar(5) DEFAULT '', ispos integer DEFAULT 1, isdel integer DEFAULT 0);
CREATE TABLE defemp (
  id integer PRIMARY KEY, cid integer NOT NULL, storeid integer, empcode varchar(20), empname varchar(50),
  isdel integer DEFAULT 0);
CREATE TABLE defstyle (
  id integer PRIMARY KEY, cid integer NOT NULL, style varchar(30) NOT NULL, stylename varchar(60),
  isms integer DEFAULT 0, sndays integer DEFAULT 0, isdel integer DEFAULT 0);
CREATE TABLE defsku (
  id integer PRIMARY KEY, cid integer NOT NULL, styleid integer REFERENCES defstyle(id), sku varchar(30) NOT NULL,
  rprice numeric(12,2) DEFAULT 0, sndays integer DEFAULT 0);
CREATE VIEW defskuview AS
  SELECT k.id, k.cid, k.sku, k.styleid, s.style, s.stylename, k.rprice, k.sndays FROM defsku k JOIN defstyle s ON s.id = k.styleid;
CREATE TABLE defvip (
  id integer PRIMARY KEY, cid integer NOT NULL, vipno varchar(30), vipname varchar(50), mobil varchar(20),
  discount numeric(6,2) DEFAULT 100, totleamount numeric(12,2) DEFAULT 0, isdel integer DEFAULT 0);
-- CLASSEX names the payment form (PosWxPay ...); empty = cash-like, paid on the spot.
CREATE TABLE defpaytype (
  id integer PRIMARY KEY, cid integer NOT NULL, paytype varchar(10), payname varchar(30), ab varchar(10) DEFAULT '',
  classex varchar(30) DEFAULT '', sortid integer DEFAULT 0, isdel integer DEFAULT 0);

-- Status: 0 open, 1 hung (挂单), 2 paid and submitted.
CREATE TABLE tmpretail (
  id integer PRIMARY KEY, cid integer NOT NULL, storeid integer, masterid varchar(30), billdate varchar(8),
  userid integer, vipid integer, emps varchar(200) DEFAULT '', status integer DEFAULT 0,
  qty numeric(13,3) DEFAULT 0, ramount numeric(14,2) DEFAULT 0, famount numeric(14,2) DEFAULT 0,
  payamount numeric(14,2) DEFAULT 0, maling numeric(14,2) DEFAULT 0, origid integer,
  createtime timestamp DEFAULT localtimestamp(0), submittime timestamp);
-- STATUS: 1 sale, 8 return, 16 gift, 32 order pick-up, 64 order cancel. Amounts: RAMOUNT = RPRICE*QTY,
-- FAMOUNT = FPRICE*QTY rounded to cents, YAMOUNT = RAMOUNT-FAMOUNT, DISCOUNT = FPRICE/RPRICE in percent.
CREATE TABLE tmpretaildt (
  id integer PRIMARY KEY, cid integer, masterid integer NOT NULL, skuid integer, skuname varchar(60),
  qty numeric(13,3) DEFAULT 1, rprice numeric(14,4) DEFAULT 0, dprice numeric(14,4) DEFAULT 0,
  fprice numeric(14,4), sysprice numeric(14,4) DEFAULT 0, ramount numeric(14,2) DEFAULT 0,
  famount numeric(14,2) DEFAULT 0, yamount numeric(14,2) DEFAULT 0, discount numeric(8,2) DEFAULT 100,
  status integer, disid integer, orgmid integer, noprice integer DEFAULT 0);
CREATE TABLE tmpretailemp (masterid integer NOT NULL, empid integer NOT NULL, ratio numeric(6,2), PRIMARY KEY (masterid, empid));
CREATE TABLE tmpretailpay (
  id serial PRIMARY KEY, masterid integer NOT NULL, paytypeid integer NOT NULL, amount numeric(14,2), docno varchar(60) DEFAULT '');
-- Test-only: a gateway payment counts as paid only when a test inserted its bill number here with the provider
-- (the query's name before the dot: 微信, 农信支付, ...). REFUNDED: what the gateway has refunded of it since;
-- ORDERNO: the gateway's order number of the payment (工行 answers it and refunds by it).
CREATE TABLE epay_paid (masterid varchar(40), provider varchar(20) DEFAULT '', amount numeric(14,2), coupon varchar(20) DEFAULT '',
  refunded numeric(14,2) DEFAULT 0, orderno varchar(60) DEFAULT '', PRIMARY KEY (masterid, provider));

-- ---------------------------------------------------------------- Oracle helpers the client's SQL calls
CREATE OR REPLACE FUNCTION get_seq(p1 text) RETURNS integer LANGUAGE sql AS $$ SELECT nextval('pos_seq')::integer $$;
-- Raises like Oracle's raise_application_error: callers strip the 11-character "ORA-20001: " head.
CREATE OR REPLACE FUNCTION geterr(p_msg text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN RAISE EXCEPTION 'ORA-20001: %', p_msg; END $$;
-- The SKU id of a code (SKU code of the user's company); the third argument stands for the
-- unique-code flag, which the stand-in's SKUs never set.
CREATE OR REPLACE FUNCTION getskuid(p_sku text, p_userid numeric, p_isms numeric) RETURNS integer LANGUAGE plpgsql AS $$
DECLARE v_id integer;
BEGIN
  SELECT max(k.id) INTO v_id FROM defsku k JOIN sysuser u ON u.cid = k.cid WHERE u.id = p_userid AND k.sku = upper(p_sku);
  IF v_id IS NULL THEN PERFORM geterr('条码 ' || p_sku || ' 不存在！'); END IF;
  RETURN v_id;
END $$;
-- The style code of a code that is a style rather than a SKU, else null.
CREATE OR REPLACE FUNCTION getstyle(p_sku text, p_userid numeric) RETURNS text LANGUAGE sql AS $$
  SELECT max(s.style) FROM defstyle s JOIN sysuser u ON u.cid = s.cid WHERE u.id = p_userid AND s.style = upper(p_sku) $$;

-- A line's amounts follow its quantity and prices (the line table's save rule).
CREATE FUNCTION tmpretaildt_calc() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF NEW.skuid IS NOT NULL AND (TG_OP = 'INSERT' OR NEW.skuid IS DISTINCT FROM OLD.skuid) THEN
    SELECT k.rprice, s.stylename INTO NEW.rprice, NEW.skuname FROM defsku k JOIN defstyle s ON s.id = k.styleid WHERE k.id = NEW.skuid;
    NEW.dprice := NEW.rprice; NEW.sysprice := NEW.rprice;
    IF TG_OP = 'INSERT' THEN
      -- A line scanned with a negative quantity (the till's 退货 mode) is a return line.
      NEW.status := coalesce(NEW.status, CASE WHEN NEW.qty < 0 THEN 8 ELSE 1 END);
      NEW.fprice := coalesce(NEW.fprice, NEW.rprice);
      -- A return line's original bill (ORGMID): the store's newest paid bill that sold the SKU.
      IF NEW.status = 8 AND NEW.orgmid IS NULL THEN
        SELECT max(o.id) INTO NEW.orgmid FROM tmpretail o JOIN tmpretaildt d ON d.masterid = o.id JOIN tmpretail t ON t.id = NEW.masterid
          WHERE o.storeid = t.storeid AND o.status = 2 AND d.skuid = NEW.skuid AND d.qty > 0;
      END IF;
    END IF;
  END IF;
  NEW.fprice := coalesce(NEW.fprice, NEW.rprice);
  NEW.ramount := round(NEW.rprice * NEW.qty, 2);
  NEW.famount := round(NEW.fprice * NEW.qty, 2);
  NEW.yamount := NEW.ramount - NEW.famount;
  NEW.discount := CASE WHEN NEW.rprice = 0 THEN 100 ELSE round(NEW.fprice / NEW.rprice * 100, 2) END;
  RETURN NEW;
END $$;
CREATE TRIGGER tmpretaildt_calc BEFORE INSERT OR UPDATE ON tmpretaildt FOR EACH ROW EXECUTE FUNCTION tmpretaildt_calc();
-- The bill's totals follow its lines; its original (ORIGID, which the refund windows read) is its return lines'.
CREATE FUNCTION tmpretail_sum() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE v_m integer := CASE WHEN TG_OP = 'DELETE' THEN OLD.masterid ELSE NEW.masterid END;
BEGIN
  UPDATE tmpretail SET qty = coalesce((SELECT sum(qty) FROM tmpretaildt WHERE masterid = v_m), 0),
    ramount = coalesce((SELECT sum(ramount) FROM tmpretaildt WHERE masterid = v_m), 0),
    famount = coalesce((SELECT sum(famount) FROM tmpretaildt WHERE masterid = v_m), 0),
    origid = coalesce(origid, (SELECT max(orgmid) FROM tmpretaildt WHERE masterid = v_m)) WHERE id = v_m;
  RETURN NULL;
END $$;
CREATE TRIGGER tmpretail_sum AFTER INSERT OR UPDATE OR DELETE ON tmpretaildt FOR EACH ROW EXECUTE FUNCTION tmpretail_sum();

-- ---------------------------------------------------------------- POS procedures
-- The cashier's open bill in this store, or a new one of its till (p3, the POS number: the bill's STORENO and
-- its number's prefix); number = POS number + date + sequence.
CREATE FUNCTION tmpretail_create(p1 integer, p2 integer, p3 text, p4 integer, p5 text, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_id integer;
BEGIN
  SELECT max(id) INTO v_id FROM tmpretail WHERE cid = p1 AND storeid = p2 AND userid = p4 AND status = 0;
  IF v_id IS NULL THEN
    v_id := nextval('pos_seq');
    INSERT INTO tmpretail(id, cid, storeid, masterid, billdate, userid, storeno)
      VALUES (v_id, p1, p2, coalesce(p3, '') || coalesce(p5, '') || lpad(v_id::text, 6, '0'), p5, p4, coalesce(p3, ''));
  END IF;
  r_out := v_id::text;
END $$;
-- Staff shares of a bill: <T><R><E>empid</E><D>percent</D></R>...</T>.
CREATE FUNCTION tmpretail_setemps(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  DELETE FROM tmpretailemp WHERE masterid = p1;
  INSERT INTO tmpretailemp(masterid, empid, ratio)
    SELECT p1, (xpath('/R/E/text()', r))[1]::text::integer, (xpath('/R/D/text()', r))[1]::text::numeric
    FROM unnest(xpath('/T/R', p2::xml)) r;
  UPDATE tmpretail SET emps = coalesce((SELECT string_agg(e.empname, ',' ORDER BY e.empcode) FROM tmpretailemp t
    JOIN defemp e ON e.id = t.empid WHERE t.masterid = p1), '') WHERE id = p1;
END $$;
CREATE FUNCTION tmpretail_hang(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM tmpretaildt WHERE masterid = p1) THEN PERFORM geterr('没有商品，不能挂单！'); END IF;
  UPDATE tmpretail SET status = 1 WHERE id = p1 AND status = 0;
END $$;
-- Staff of a store: ID, NAME.
CREATE FUNCTION posemp_get(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT id, empname AS name FROM defemp WHERE cid = p1 AND isdel = 0 AND (storeid = p2 OR storeid IS NULL) ORDER BY empcode;
END $$;
-- Pay types: ID, NAME, AB (shortcut key), PROCESS (payment form class).
CREATE FUNCTION getpospaytype(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT id, payname AS name, ab, classex AS process FROM defpaytype WHERE cid = p1 AND isdel = 0 ORDER BY sortid, id;
END $$;
-- The VIP shown on a bill.
CREATE FUNCTION getposvipbyid2(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT id, vipno, vipname, mobil, discount, totleamount FROM defvip WHERE id = p1;
END $$;
-- Payments of a bill: <T><R><P>paytypeid</P><A>amount</A><D>docno</D></R>...</T>; p2 = change given.
-- A return bill (negative total) is paid back, so the payments must then be negative too.
CREATE FUNCTION pospay_save(p1 integer, p2 numeric, p3 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_famount numeric; v_paid numeric;
BEGIN
  SELECT famount INTO v_famount FROM tmpretail WHERE id = p1 AND status IN (0, 1);
  IF v_famount IS NULL THEN PERFORM geterr('零售单不存在或已付款！'); END IF;
  DELETE FROM tmpretailpay WHERE masterid = p1;
  INSERT INTO tmpretailpay(masterid, paytypeid, amount, docno)
    SELECT p1, (xpath('/R/P/text()', r))[1]::text::integer, (xpath('/R/A/text()', r))[1]::text::numeric,
      coalesce((xpath('/R/D/text()', r))[1]::text, '')
    FROM unnest(xpath('/T/R', p3::xml)) r;
  SELECT coalesce(sum(amount), 0) INTO v_paid FROM tmpretailpay WHERE masterid = p1;
  IF v_paid - coalesce(p2, 0) <> v_famount THEN
    PERFORM geterr('付款 ' || v_paid || ' 减找零 ' || coalesce(p2, 0) || ' 不等于应付 ' || v_famount);
  END IF;
  UPDATE tmpretail SET payamount = v_paid, maling = coalesce(p2, 0) WHERE id = p1;
END $$;
-- Submits a paid bill (the first commit calls tmpretail_submit(id, memo)) and posts it to the sales
-- tables busretail / busretaildt / busretaildtpay / busretaildtemp (sql/70_offline.sql); the cash
-- payment is posted net of the change given.
CREATE FUNCTION tmpretail_submit(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_id integer;
BEGIN
  IF NOT EXISTS (SELECT 1 FROM tmpretaildt WHERE masterid = p1) THEN PERFORM geterr('没有商品！'); END IF;
  UPDATE tmpretail SET status = 2, submittime = localtimestamp(0) WHERE id = p1 AND status IN (0, 1);
  IF NOT FOUND THEN RETURN; END IF;
  INSERT INTO busretail(cid, masterid, billdate, store, vipno, remark, status, creater, createtime, submiter, submitdate,
      qty, damount, famount)
    SELECT t.cid, t.masterid, t.billdate, s.store, coalesce(v.vipno, ''), coalesce(p2, ''), 2, u.username, t.createtime,
      u.username, t.submittime, t.qty, (SELECT coalesce(sum(round(d.dprice * d.qty, 2)), 0) FROM tmpretaildt d WHERE d.masterid = p1),
      t.famount
    FROM tmpretail t LEFT JOIN defstore s ON s.id = t.storeid LEFT JOIN defvip v ON v.id = t.vipid
      LEFT JOIN sysuser u ON u.id = t.userid WHERE t.id = p1
    RETURNING id INTO v_id;
  INSERT INTO busretaildt(masterid, sku, qty, dprice, rprice, fprice, famount, status, createtime)
    SELECT v_id, k.sku, d.qty, d.dprice, d.rprice, d.fprice, d.famount, d.status, localtimestamp(0)
    FROM tmpretaildt d JOIN defsku k ON k.id = d.skuid WHERE d.masterid = p1 ORDER BY d.id;
  INSERT INTO busretaildtpay(masterid, paytypename, amount)
    SELECT v_id, p.payname, y.amount - CASE WHEN y.paytypeid = 1 THEN t.maling ELSE 0 END
    FROM tmpretailpay y JOIN tmpretail t ON t.id = y.masterid JOIN defpaytype p ON p.id = y.paytypeid WHERE y.masterid = p1 ORDER BY y.id;
  INSERT INTO busretaildtemp(masterid, emp, discount)
    SELECT v_id, e.empname, r.ratio FROM tmpretailemp r JOIN defemp e ON e.id = r.empid WHERE r.masterid = p1;
END $$;
-- Goods description sent with a mobile payment.
CREATE FUNCTION tmpretail_getinfo(p1 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT coalesce(string_agg(skuname, ',' ORDER BY id), '商品') INTO r_out FROM tmpretaildt WHERE masterid = p1;
END $$;
-- Original bill of a return: number, its amount in fields 1-4 (微信 reads field 1, 支付宝 2, 通联 3, 农行扫码 4)
-- and the reference 农行扫码 sends its terminal (none: that terminal is not here).
CREATE FUNCTION tmpretail_getorig(p1 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT o.masterid || repeat(',' || o.famount, 4) || ',' INTO r_out FROM tmpretail t JOIN tmpretail o ON o.id = t.origid WHERE t.id = p1;
  r_out := coalesce(r_out, '');
END $$;

-- Stores a user may work in, by purpose (8 = POS): every POS store of the user's company.
CREATE FUNCTION getstore(p1 numeric, p2 numeric) RETURNS TABLE(id integer) LANGUAGE sql AS $$
  SELECT s.id FROM defstore s JOIN sysuser u ON u.cid = s.cid WHERE u.id = p1 AND s.isdel = 0 $$;

-- Shop dashboard (PosNavi_Get: store id, POS number, user, period 0/1 today, 2 yesterday, 3 this
-- week, 4 this month) over the store's submitted bills of the period:
-- T0 row 0 store code and name, rows 1-3 (label, value) sales, target, percent of target (sysparm 3985,
-- the store's monthly target); T1 (label, value) bills, pieces, average bill; T2 (pay type, amount) of
-- every pay type; T3 the dashboard's grids (ico, name, issort, proc, isswitch): none.
CREATE FUNCTION posnavi_get(p1 integer, p2 text, p3 integer, p4 integer,
  OUT r_out1 refcursor, OUT r_out2 refcursor, OUT r_out3 refcursor, OUT r_out4 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_from date; v_to date := current_date; v_amt numeric; v_cnt integer; v_qty numeric; v_target numeric;
BEGIN
  v_from := CASE p4 WHEN 2 THEN current_date - 1 WHEN 3 THEN date_trunc('week', current_date)::date
    WHEN 4 THEN date_trunc('month', current_date)::date ELSE current_date END;
  IF p4 = 2 THEN v_to := current_date - 1; END IF;
  SELECT count(*), coalesce(sum(qty), 0), coalesce(sum(famount), 0) INTO v_cnt, v_qty, v_amt FROM tmpretail
    WHERE storeid = p1 AND status = 2 AND billdate BETWEEN to_char(v_from, 'YYYYMMDD') AND to_char(v_to, 'YYYYMMDD');
  SELECT coalesce(max(p.parmvalue), '0')::numeric INTO v_target FROM sysparm p JOIN defstore s ON s.cid = p.cid
    WHERE s.id = p1 AND p.parmcode = 3985;
  OPEN r_out1 FOR SELECT a, b FROM (VALUES
      (0, (SELECT store FROM defstore WHERE id = p1), (SELECT storename FROM defstore WHERE id = p1)),
      (1, '销售额', v_amt::text), (2, '目标', v_target::text),
      (3, '达成率', CASE WHEN v_target = 0 THEN '0' ELSE round(v_amt / v_target * 100, 0)::text END)) x(n, a, b) ORDER BY n;
  OPEN r_out2 FOR SELECT a, b FROM (VALUES (1, '单数', v_cnt::text), (2, '件数', round(v_qty)::text),
      (3, '客单价', CASE WHEN v_cnt = 0 THEN '0' ELSE round(v_amt / v_cnt, 2)::text END)) x(n, a, b) ORDER BY n;
  -- Every pay type of the company, 0 where the period has none: the dashboard fills its columns by position.
  OPEN r_out3 FOR SELECT p.payname, coalesce(sum(y.amount) - sum(CASE WHEN p.id = 1 THEN t.maling ELSE 0 END), 0) AS amount
    FROM defpaytype p JOIN defstore s ON s.cid = p.cid AND s.id = p1
    LEFT JOIN (tmpretailpay y JOIN tmpretail t ON t.id = y.masterid AND t.storeid = p1 AND t.status = 2
      AND t.billdate BETWEEN to_char(v_from, 'YYYYMMDD') AND to_char(v_to, 'YYYYMMDD')) ON y.paytypeid = p.id
    WHERE p.isdel = 0 GROUP BY p.id, p.payname ORDER BY p.id;
  OPEN r_out4 FOR SELECT ''::text AS ico, ''::text AS name, 0 AS issort, ''::text AS proc, 0 AS isswitch WHERE false;
END $$;

-- ---------------------------------------------------------------- payment gateways (not rebuilt)
-- EPAY: query "<provider>.<Micropay|Query|Refund|Void|UnifiedOrder|Pay>", args (bill number, ...).
-- Unpaid unless the test's own row in epay_paid (bill number and provider) says otherwise: Micropay answers
-- "Timer" (waiting for the customer), Query fails with the gateway's unpaid answer; Refund takes back from a
-- paid number.
CREATE FUNCTION api_epay(query text, a1 text DEFAULT NULL, a2 text DEFAULT NULL, a3 text DEFAULT NULL, a4 text DEFAULT NULL,
  a5 text DEFAULT NULL, a6 text DEFAULT NULL, a7 text DEFAULT NULL, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_op text := split_part(query, '.', 2); v_prov text := split_part(query, '.', 1); v_paid epay_paid;
BEGIN
  -- 工行 refunds by its order number: Refund (order number, refund number, refund amount).
  IF v_prov = '工行支付' AND v_op = 'Refund' THEN
    a4 := a3; a3 := a2; a1 := coalesce((SELECT masterid FROM epay_paid WHERE provider = v_prov AND orderno = a1), a1);
  END IF;
  SELECT * INTO v_paid FROM epay_paid WHERE masterid = a1 AND provider = v_prov;
  IF v_op IN ('Micropay', 'Pay') THEN
    r_out := CASE WHEN v_paid.masterid IS NULL THEN 'Timer' ELSE v_paid.amount || ',' || v_paid.coupon END;
  ELSIF v_op = 'Query' THEN
    IF v_paid.masterid IS NULL THEN RAISE EXCEPTION 'USERPAYING：用户尚未支付'; END IF;
    r_out := v_paid.amount || ',' || CASE v_prov WHEN '工行支付' THEN v_paid.orderno ELSE v_paid.coupon END;
  ELSIF v_op = 'Refund' THEN
    -- Refund (original number, original amount, refund number, refund amount): only of a paid
    -- number, and never more than is left of it. The refund is a payment of its own number back (which
    -- 工行 then queries).
    IF v_paid.masterid IS NULL THEN RAISE EXCEPTION 'ORDERNOTEXIST：原交易 % 未支付', a1; END IF;
    IF v_paid.refunded + a4::numeric > v_paid.amount THEN RAISE EXCEPTION 'REFUND_FEE_INVALID：退款金额大于可退金额'; END IF;
    UPDATE epay_paid SET refunded = refunded + a4::numeric WHERE masterid = a1 AND provider = v_prov;
    INSERT INTO epay_paid(masterid, provider, amount) VALUES (a3, v_prov, a4::numeric)
      ON CONFLICT (masterid, provider) DO UPDATE SET amount = epay_paid.amount + excluded.amount;
    r_out := a4;
  ELSE
    RAISE EXCEPTION '支付网关未接入：%', query;
  END IF;
END $$;
CREATE FUNCTION api_paysqb(query text, a1 text DEFAULT NULL, a2 text DEFAULT NULL, a3 text DEFAULT NULL, a4 text DEFAULT NULL,
  a5 text DEFAULT NULL, a6 text DEFAULT NULL, a7 text DEFAULT NULL, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT api_epay(query, a1, a2, a3, a4, a5, a6, a7) INTO r_out;
END $$;

-- ---------------------------------------------------------------- seed
INSERT INTO defstore(id, cid, store, storename, storeno, ispos) VALUES
  (1, 1, 'S01', '南京路店', 'A', 1), (2, 1, 'S02', '淮海路店', 'B', 1), (3, 1, 'W01', '总仓', '', 0);
INSERT INTO defemp(id, cid, storeid, empcode, empname) VALUES
  (1, 1, 1, 'E01', '张丽'), (2, 1, 1, 'E02', '王芳'), (3, 1, 2, 'E03', '李强');
INSERT INTO defstyle(id, cid, style, stylename) VALUES
  (1, 1, 'T100', '纯棉T恤'), (2, 1, 'J200', '牛仔裤'), (3, 1, 'C300', '羊毛大衣');
INSERT INTO defsku(id, cid, styleid, sku, rprice) VALUES
  (1, 1, 1, 'T100-01-M', 99), (2, 1, 1, 'T100-01-L', 99), (3, 1, 2, 'J200-02-30', 259), (4, 1, 3, 'C300-03-M', 1299.9);
INSERT INTO defvip(id, cid, vipno, vipname, mobil, discount) VALUES (1, 1, 'V0001', '陈女士', '13800000001', 95);
INSERT INTO defpaytype(id, cid, paytype, payname, ab, classex, sortid) VALUES
  (1, 1, '01', '现金', 'F1', '', 1), (2, 1, '02', '银行卡', 'F2', '', 2),
  (3, 1, '03', '微信', 'F3', 'PosWxPay', 3), (4, 1, '04', '支付宝', 'F4', 'PosAliPay', 4);

-- Module 728 零售收银 (PosMain over TMPRETAIL) and 2289 店务导航 under 业务管理 > 零售管理.
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (202, 200, 'BUSIN_POS', '零售管理', 'pos', 2, '20002', 0, '', 0, 2),
  (2021, 202, 'G_POS', '零售', '', 3, '2000201', 0, '', 0, 1),
  (728, 2021, 'POSMAIN', '零售收银', 'pos', 4, '200020101', 1, 'PosMain', 707, 1),
  (2289, 2021, 'POSNAVI', '店务导航', 'nav', 4, '200020102', 1, 'PosNavi', 0, 2);

-- Tables 297 DEFSKU (foreign table of the line's SKU), 707 TMPRETAIL, 708 TMPRETAILDT (Matrix show
-- type 512: the scan bar; Insert+Update+Delete 56).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol, showtype) VALUES
  (297, 'DEFSKU', '条码', 'DEFSKU', 4022, 1, 4022, 1, 'SKU', 0),
  (707, 'TMPRETAIL', '零售单', 'TMPRETAIL', 70702, 1, 70701, 0, 'ID DESC', 0),
  (708, 'TMPRETAILDT', '零售明细', 'TMPRETAILDT', 70803, 56, 70801, 1, 'ID', 512);
-- The line's SKU joins DEFSKU as an inner join (JoinType 4): every line has a SKU.
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, controltype, datatype, "precision", labeltext, colwidth, sortid) VALUES
  (4021, 297, 'ID', '编号', 'DEFSKU.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1),
  (4022, 297, 'SKU', '条码', 'DEFSKU.SKU', 0, 95, 2, 0, 2, 1, 0, '条码', 120, 2),
  (70701, 707, 'ID', '编号', 'TMPRETAIL.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1),
  (70702, 707, 'MASTERID', '单号', 'TMPRETAIL.MASTERID', 0, 16, 2, 0, 2, 1, 0, '单号', 140, 2),
  (70703, 707, 'BILLDATE', '日期', 'TMPRETAIL.BILLDATE', 0, 16, 2, 0, 2, 1, 0, '日期', 90, 3),
  (70704, 707, 'FAMOUNT', '金额', 'TMPRETAIL.FAMOUNT', 0, 16, 2, 0, 2, 2, 2, '金额', 90, 4),
  (70801, 708, 'ID', '编号', 'TMPRETAILDT.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1),
  (70802, 708, 'MASTERID', '主表', 'TMPRETAILDT.MASTERID', 0, 0, 1, 0, 2, 1, 0, '主表', 60, 2),
  (70803, 708, 'SKUID', '条码', 'TMPRETAILDT.SKUID', 297, 16, 4, 0, 2, 1, 0, '条码', 130, 3),
  (70804, 708, 'SKUNAME', '品名', 'TMPRETAILDT.SKUNAME', 0, 16, 2, 0, 2, 1, 0, '品名', 120, 4),
  (70805, 708, 'QTY', '数量', 'TMPRETAILDT.QTY', 0, 29, 2, 0, 2, 2, 0, '数量', 60, 5),
  (70806, 708, 'RPRICE', '零售价', 'TMPRETAILDT.RPRICE', 0, 29, 2, 0, 2, 2, 2, '零售价', 80, 6),
  (70807, 708, 'FPRICE', '成交价', 'TMPRETAILDT.FPRICE', 0, 29, 2, 0, 2, 2, 2, '成交价', 80, 7),
  (70808, 708, 'DISCOUNT', '折扣', 'TMPRETAILDT.DISCOUNT', 0, 29, 2, 0, 2, 2, 2, '折扣', 60, 8),
  (70809, 708, 'RAMOUNT', '零售额', 'TMPRETAILDT.RAMOUNT', 0, 16, 2, 0, 2, 2, 2, '零售额', 80, 9),
  (70810, 708, 'FAMOUNT', '成交额', 'TMPRETAILDT.FAMOUNT', 0, 29, 2, 0, 2, 2, 2, '成交额', 80, 10),
  (70811, 708, 'YAMOUNT', '优惠额', 'TMPRETAILDT.YAMOUNT', 0, 29, 2, 0, 2, 2, 2, '优惠额', 80, 11),
  (70812, 708, 'STATUS', '状态', 'TMPRETAILDT.STATUS', 0, 16, 32, 708, 16, 32, 0, '状态', 60, 12),
  (70813, 708, 'DISID', '促销', 'TMPRETAILDT.DISID', 0, 16, 2, 0, 2, 1, 0, '促销', 60, 13),
  (70814, 708, 'ORGMID', '原单', 'TMPRETAILDT.ORGMID', 0, 16, 2, 0, 2, 1, 0, '原单', 60, 14),
  (70815, 708, 'NOPRICE', '不计价', 'TMPRETAILDT.NOPRICE', 0, 16, 2, 0, 2, 1, 0, '不计价', 60, 15);
INSERT INTO sysstatus(id, statusname, cid) VALUES (708, '零售状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (70801, 708, 1, '销售', -16777216), (70808, 708, 8, '退货', -65536), (70816, 708, 16, '赠品', -16776961),
  (70832, 708, 32, '取货', -16744448), (70864, 708, 64, '退订', -8355712);

-- 3911: a payment may exceed what is left (cash with change, at most 100 over).
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES (1, 3911, '允许找零', '1', 1);

-- Store payment accounts (收支定义): the WeChat/Alipay merchant of a store and the note shown on the
-- payment window.
CREATE TABLE defstoreepay (storeid integer NOT NULL, provider varchar(10) NOT NULL, appid varchar(40) DEFAULT '',
  mchid varchar(40) DEFAULT '', sub_mchid varchar(40) DEFAULT '', memo varchar(200) DEFAULT '', PRIMARY KEY (storeid, provider));
CREATE FUNCTION getepay_wx(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT e.appid, e.mchid, e.sub_mchid, e.memo, s.store FROM defstoreepay e JOIN defstore s ON s.id = e.storeid
    WHERE e.storeid = p1 AND e.provider = 'WX';
END $$;
INSERT INTO defstoreepay(storeid, provider, appid, mchid, memo) VALUES
  (1, 'WX', 'wx0000000000000001', '1900000001', '请扫描顾客微信付款码'), (2, 'WX', 'wx0000000000000001', '1900000002', '请扫描顾客微信付款码');

-- Extended attribute definitions (扩展属性) that list and edit builders read; the POS has none.
CREATE TABLE IF NOT EXISTS defattribdef (
  id integer PRIMARY KEY, cid integer, attribdef varchar(20), attribdefname varchar(50), isallow integer DEFAULT 1,
  isrequired integer DEFAULT 0, iscube integer DEFAULT 0, isdetail integer DEFAULT 0);

-- 3031/3032: style details shown beside matrix lines (none); table 327 DEFSTYLE is where they would come from.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3031, '矩阵显示款式资料', '', 0), (1, 3032, '款式资料前置', '', 0);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (327, 'DEFSTYLE', '款式', 'DEFSTYLE', 32702, 1, 32702, 1, 'STYLE');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (32701, 327, 'ID', '编号', 'DEFSTYLE.ID', 0, 1, 2, 1, '编号', 60, 1),
  (32702, 327, 'STYLE', '款号', 'DEFSTYLE.STYLE', 95, 2, 2, 1, '款号', 100, 2),
  (32703, 327, 'STYLENAME', '品名', 'DEFSTYLE.STYLENAME', 95, 2, 2, 1, '品名', 120, 3);

-- 1 when the store is a buyer's (franchise) store: one with a buyer id of its own.
ALTER TABLE defstore ADD COLUMN buyerid integer DEFAULT 0;
CREATE OR REPLACE FUNCTION isbuyer(p1 numeric) RETURNS integer LANGUAGE sql AS $$
  SELECT CASE WHEN EXISTS (SELECT 1 FROM defstore WHERE id = p1 AND coalesce(buyerid, 0) > 0) THEN 1 ELSE 0 END $$;

-- Status 120: the retail bill types the till offers (FrameManager.StatusDts); 3975 full-price/gift
-- modes off, 3930 0 = returns allowed, 3979 orders off.
INSERT INTO sysstatus(id, statusname, cid) VALUES (120, '零售单据状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (12001, 120, 1, '正常', -16777216), (12002, 120, 2, '全额', -16777216), (12004, 120, 4, '赠品', -16776961),
  (12008, 120, 8, '退货', -65536), (12016, 120, 16, '预约', -16744448), (12032, 120, 32, '取货', -16744448),
  (12064, 120, 64, '退订', -8355712);
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3975, '零售模式(全额/赠品)', '00', 0), (1, 3930, '禁止退货', '0', 0), (1, 3979, '预约销售', '0', 0);

-- For a comma list of module ids: one character each, 1 when the user may open that module.
CREATE FUNCTION getsamemods(p1 text, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT string_agg(CASE WHEN EXISTS (SELECT 1 FROM sysmodule m, sysuser u WHERE m.id = x.id::integer AND u.id = p2)
    THEN '1' ELSE '0' END, '' ORDER BY x.n) INTO r_out
  FROM unnest(string_to_array(replace(p1, ' ', ''), ',')) WITH ORDINALITY AS x(id, n);
END $$;
UPDATE syscolumn SET jointype = 4 WHERE id = 70803;

-- 3661 WeChat pay by the customer's code (scan tab) on, 3662 QR tab off; 3985 store monthly target.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3661, '微信付款码支付', '1', 0), (1, 3662, '微信扫码支付', '0', 0), (1, 3985, '店铺月目标', '20000', 0);

-- PosStore (店铺/POS机号 setup) edits TMPRETAIL.STOREID (a store of table 311 DEFSTORE) and STORENO.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (311, 'DEFSTORE', '店铺', 'DEFSTORE', 31103, 1, 31102, 1, 'STORE');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (31101, 311, 'ID', '编号', 'DEFSTORE.ID', 0, 0, 1, 2, 1, '编号', 60, 1),
  (31102, 311, 'STORE', '店铺编号', 'DEFSTORE.STORE', 0, 95, 2, 2, 1, '店铺编号', 80, 2),
  (31103, 311, 'STORENAME', '店铺', 'DEFSTORE.STORENAME', 0, 95, 2, 2, 1, '店铺', 120, 3),
  (70705, 707, 'STOREID', '店铺', 'TMPRETAIL.STOREID', 311, 31, 4, 2, 1, '店铺', 120, 5),
  (70706, 707, 'STORENO', 'POS机号', 'TMPRETAIL.STORENO', 0, 31, 2, 2, 1, 'POS机号', 60, 6);
ALTER TABLE tmpretail ADD COLUMN storeno varchar(5) DEFAULT '';
