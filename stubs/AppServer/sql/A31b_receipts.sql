-- Receipts (收款单, table 761) of store S02 to collect through the payment windows of sql/A31_paywin.sql
-- (issue 31): SK3151 收钱吧扫码, SK3152 农信, SK3153 工行, SK3154 通联 (left unpaid by the tests), SK3155 农信
-- (a test marks it paid at the gateway). All 未记账.
INSERT INTO buspay(id, cid, docno, docdate, storeid, paytypeid, amount, status) VALUES
  (3151, 1, 'SK3151', '20261212', 2, 3102, 61, 1), (3152, 1, 'SK3152', '20261212', 2, 3103, 62, 1),
  (3153, 1, 'SK3153', '20261212', 2, 3104, 63, 1), (3154, 1, 'SK3154', '20261212', 2, 3105, 64, 1),
  (3155, 1, 'SK3155', '20261212', 2, 3103, 65, 1);
