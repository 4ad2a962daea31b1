-- Receipts (收款单, table 761) of store S02 to collect through the payment windows of sql/A8_paywin.sql:
-- SK3151 收钱吧扫码, SK3152 农信, SK3153 工行, SK3154 通联 (unpaid; the refund test marks them paid), SK3155 农信
-- (a test marks it paid at the gateway). All 未记账.
INSERT INTO buspay(id, cid, masterid, docdate, storeid, paytypeid, amount, status) VALUES
  (3151, 1, 'SK3151', '20261212', 2, 3102, 61, 1), (3152, 1, 'SK3152', '20261212', 2, 3103, 62, 1),
  (3153, 1, 'SK3153', '20261212', 2, 3104, 63, 1), (3154, 1, 'SK3154', '20261212', 2, 3105, 64, 1),
  (3155, 1, 'SK3155', '20261212', 2, 3103, 65, 1);
-- Refunds (退款单) of 20 of each once collected: TK3151 收钱吧, TK3152 农信, TK3153 工行, TK3154 通联.
INSERT INTO buspayret(id, cid, masterid, docdate, origid, amount, status) VALUES
  (3151, 1, 'TK3151', '20261213', 3151, 20, 1), (3152, 1, 'TK3152', '20261213', 3152, 20, 1),
  (3153, 1, 'TK3153', '20261213', 3153, 20, 1), (3154, 1, 'TK3154', '20261213', 3154, 20, 1);
