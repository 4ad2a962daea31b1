-- POS sale, continued (issue 18): the Alipay store account (GetEPayAli2), the bill date (F11,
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
