-- POS sale, continued: the Alipay store account (GetEPayAli2), the bill date (F11,
-- SetPosDate) and another user's discount (PosUserDis) on the till's bill.

-- ---------------------------------------------------------------- Alipay (PosAliPay)
-- The store's Alipay account of the store payment accounts (sql/60_pos.sql); p1 user, p2 store id.
CREATE FUNCTION getepayali2(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT e.appid, e.mchid, e.memo, s.store FROM defstoreepay e JOIN defstore s ON s.id = e.storeid
    JOIN sysuser u ON u.cid = s.cid WHERE u.id = p1 AND e.storeid = p2 AND e.provider = 'ALI';
END $$;
INSERT INTO defstoreepay(storeid, provider, appid, memo) VALUES
  (1, 'ALI', '2021000000000001', '请扫描顾客支付宝付款码'), (2, 'ALI', '2021000000000001', '请扫描顾客支付宝付款码');
-- 3695 Alipay by the customer's code (刷卡支付 tab) on, 3696 QR tab off.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3695, '支付宝付款码支付', '1', 0), (1, 3696, '支付宝扫码支付', '0', 0);

-- ---------------------------------------------------------------- F11 修改日期 (PosDate)
-- The business date of an unpaid bill: p1 bill id, p2 the date as the number yyyymmdd. It may lie from
-- today back by the days of sysparm 3905 (the calendar's range on the till), no further, not ahead.
CREATE FUNCTION setposdate(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_date date; v_days integer;
BEGIN
  BEGIN v_date := to_date(p2::text, 'YYYYMMDD'); EXCEPTION WHEN others THEN v_date := NULL; END;
  IF v_date IS NULL OR to_char(v_date, 'YYYYMMDD') <> p2::text THEN PERFORM geterr('日期 ' || p2 || ' 不对！'); END IF;
  SELECT coalesce(max(p.parmvalue), '0')::integer INTO v_days FROM sysparm p JOIN tmpretail t ON t.cid = p.cid
    WHERE t.id = p1 AND p.parmcode = 3905;
  IF v_date > current_date OR v_date < current_date - v_days THEN
    PERFORM geterr('日期只能在 ' || to_char(current_date - v_days, 'YYYYMMDD') || ' 到 ' || to_char(current_date, 'YYYYMMDD') || ' 之间！');
  END IF;
  UPDATE tmpretail SET billdate = p2::text WHERE id = p1 AND status IN (0, 1);
  IF NOT FOUND THEN PERFORM geterr('零售单不存在或已付款！'); END IF;
END $$;
-- 3905: the till's date may go back 7 days.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES (1, 3905, '零售日期可改天数', '7', 0);

-- ---------------------------------------------------------------- PosEdit 折扣 with another user's password
-- The lowest discount (percent) of another user of the till's store, found by that user's password:
-- p1 the cashier, p2 store id, p3 the password as Func.Encrypt gives it. Row: posdis, username.
CREATE FUNCTION posuserdis(p1 integer, p2 integer, p3 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_id integer;
BEGIN
  SELECT max(u.id) INTO v_id FROM sysuser u JOIN sysuser c ON c.cid = u.cid
    WHERE c.id = p1 AND u.id <> p1 AND u.storeid = p2 AND u.isdel = 0 AND u.loginpswd = p3;
  IF v_id IS NULL THEN PERFORM geterr('密码不对，或不是本店用户！'); END IF;
  OPEN r_out1 FOR SELECT posdis, username FROM sysuser WHERE id = v_id;
END $$;
-- The store manager of S01 (password 888888), who may give down to 70%.
INSERT INTO sysuser(id, cid, usercode, username, loginpswd, storeid, companycode, companyfname, accmonth, posdis)
  VALUES (18, 1, '018', '店长', '4C5F7267E57B03349BE7252719E33EDD', 1, '000001', '示例商贸有限公司', 202601, 70);
