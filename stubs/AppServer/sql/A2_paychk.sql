-- Payment check: 对账核实 (module 25011, table 2511 BUSPAYCHK) lists the lines of the
-- gateways' and banks' settlement statements, each naming a receipt (MASTERID, its number), the pay type
-- and the amount settled. 批量核实 (BUSPAY_CHK(), one run over the ticked lines) compares each line with
-- the posted receipt (BUSPAY_CHK) and then the verified totals (BUSPAY_CHKMNY); a line that matches is
-- marked verified. Nothing here posts a receipt or marks money as received.

CREATE TABLE buspaychk (id integer PRIMARY KEY, cid integer NOT NULL, stmtno varchar(30), masterid varchar(30) NOT NULL,
  paytypeid integer REFERENCES defpaytype(id), amount numeric(14,2) DEFAULT 0, chkflag integer DEFAULT 0, chktime timestamp);
-- Receipts SK2501 (WeChat, posted) and SK2502 (cash, not posted); statement DZ2501 names SK2501 twice.
INSERT INTO buspay(id, cid, masterid, docdate, storeid, paytypeid, amount, status) VALUES
  (2501, 1, 'SK2501', '20261207', 1, 3, 300, 2), (2502, 1, 'SK2502', '20261207', 1, 1, 80, 1);
INSERT INTO buspaychk(id, cid, stmtno, masterid, paytypeid, amount) VALUES
  (1, 1, 'DZ2501', 'SK2501', 3, 300), (2, 1, 'DZ2501', 'SK2501', 3, 300), (3, 1, 'DZ2501', 'SK2502', 1, 80),
  (4, 1, 'DZ2502', 'SK2501', 3, 290);

INSERT INTO sysstatus(id, statusname, cid) VALUES (2511, '核实状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (251101, 2511, 0, '未核实', -16777216), (251102, 2511, 1, '已核实', -16776961);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2511, 'BUSPAYCHK', '对账核实', 'BUSPAYCHK', 251103, 1, 251101, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, proptype, controltype, datatype, "precision", labeltext, colwidth, sortid, process) VALUES
  (251101, 2511, 'ID',        '编号',     'BUSPAYCHK.ID',        0,   0,  1,  0,    0,  2,  1,  0, '编号', 60, 1, ''),
  (251102, 2511, 'STMTNO',    '对账单',   'BUSPAYCHK.STMTNO',    0,   95, 2,  0,    0,  2,  1,  0, '对账单', 100, 2, ''),
  (251103, 2511, 'MASTERID',  '收款单号', 'BUSPAYCHK.MASTERID',  0,   95, 2,  0,    0,  2,  1,  0, '收款单号', 100, 3, ''),
  (251104, 2511, 'PAYTYPEID', '付款方式', 'BUSPAYCHK.PAYTYPEID', 763, 95, 4,  0,    0,  2,  1,  0, '付款方式', 90, 4, ''),
  (251105, 2511, 'AMOUNT',    '金额',     'BUSPAYCHK.AMOUNT',    0,   95, 2,  0,    0,  2,  2,  2, '金额', 90, 5, ''),
  (251106, 2511, 'CHKFLAG',   '核实',     'BUSPAYCHK.CHKFLAG',   0,   81, 32, 2511, 0,  16, 32, 0, '核实', 70, 6, ''),
  (251107, 2511, 'BUSPAY_CHK', '批量核实', '',                 0,   16, 64, 0,    16, 2,  1,  0, '批量核实', 0, 7, 'BUSPAY_CHK()');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (25011, 25002, 'BUSPAYCHK', '对账核实', 'table', 4, '200250109', 2, '', 2511, 9);

-- A statement line (receipt number p1, pay type p2 by id or name, amount p3; p4 the document in view)
-- against the posted receipt: '' and the line verified when they agree, else why not.
CREATE FUNCTION buspay_chk(p1 text, p2 text, p3 numeric, p4 numeric, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE b record;
BEGIN
  SELECT p.amount, p.status, t.payname INTO b FROM buspay p JOIN defpaytype t ON t.id = p.paytypeid
    WHERE p.masterid = p1 AND (t.id::text = p2 OR t.payname = p2);
  IF NOT FOUND THEN r_out := '没有该付款方式的收款单'; RETURN; END IF;
  IF b.status <> 2 THEN r_out := '收款单未记账'; RETURN; END IF;
  IF b.amount <> p3 THEN r_out := '金额不符，收款 ' || to_char(b.amount, 'FM999990.00') || '，对账 ' || to_char(p3, 'FM999990.00'); RETURN; END IF;
  UPDATE buspaychk c SET chkflag = 1, chktime = localtimestamp(0)
    WHERE c.id = (SELECT min(x.id) FROM buspaychk x WHERE x.masterid = p1 AND x.amount = p3 AND x.chkflag = 0
      AND x.paytypeid = (SELECT t.id FROM defpaytype t WHERE t.id::text = p2 OR t.payname = p2 LIMIT 1));
  r_out := '';
END $$;

-- The verified statement lines may not settle a receipt more than once: '' when none does, else the first.
CREATE FUNCTION buspay_chkmny(p1 numeric, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT c.masterid || ' 核实金额 ' || to_char(sum(c.amount), 'FM999990.00') || ' 大于收款金额 ' || to_char(max(p.amount), 'FM999990.00')
    INTO r_out FROM buspaychk c JOIN buspay p ON p.masterid = c.masterid
    WHERE c.chkflag = 1 GROUP BY c.masterid HAVING sum(c.amount) > max(p.amount) ORDER BY c.masterid LIMIT 1;
  r_out := coalesce(r_out, '');
END $$;
