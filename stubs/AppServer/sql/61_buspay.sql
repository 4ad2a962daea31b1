-- Document payment and refund: the receipt document BUSPAY (table 761, module 20231 收款单) whose
-- Submit is BUSPAY_SUBMIT(), and the refund document BUSPAYRET (table 762, module 20232 退款单) whose Submit
-- is BUSPAYRET_SUBMIT(). The client's Builder.BusPay reads the document through GetBusPay2, opens the
-- payment window of the pay type's CLASSEX (PosWxPay ...) and, once that window returns OK, posts the
-- document with the bare procedure name (busPay_submit / busPayRet_submit). A refund is recorded through
-- BUSPAYRET_add. Gateways stay unpaid (api_epay, 60_pos.sql) unless a test marked the number paid.

-- ---------------------------------------------------------------- tables
-- MASTERID the document's number, DOCNO the payment platform's number of it (written by the client's 工行
-- window, Builder_Busin.busPayDocNo_FormClosing); STATUS 1 未记账, 2 已记账 (status 76).
CREATE TABLE buspay (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid varchar(30) NOT NULL, docdate varchar(8),
  storeid integer REFERENCES defstore(id), paytypeid integer REFERENCES defpaytype(id),
  amount numeric(14,2) DEFAULT 0, docno varchar(60) DEFAULT '', memo varchar(200) DEFAULT '', status integer DEFAULT 1,
  createid integer, createtime timestamp, modifyid integer, modifytime timestamp, submittime timestamp);
-- A refund of a receipt (ORIGID): the amount goes back by the receipt's pay type.
CREATE TABLE buspayret (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid varchar(30) NOT NULL, docdate varchar(8),
  origid integer NOT NULL REFERENCES buspay(id), amount numeric(14,2) DEFAULT 0, docno varchar(60) DEFAULT '', memo varchar(200) DEFAULT '',
  status integer DEFAULT 1, createid integer, createtime timestamp, modifyid integer, modifytime timestamp,
  submittime timestamp);
-- Refunds made: the document, the number sent to the gateway, the amount (negative) and who.
CREATE TABLE buspayretlog (
  id serial PRIMARY KEY, docid integer NOT NULL, masterid varchar(40), amount numeric(14,2), userid integer,
  createtime timestamp DEFAULT localtimestamp(0));

-- ---------------------------------------------------------------- procedures
-- What receipt p1 has had refunded (positive): its mobile refunds (numbers SK…R n, TMPORDER_RET) and the
-- refunds of its refund documents (logged under the document's number).
CREATE FUNCTION buspay_refunded(p1 integer) RETURNS numeric LANGUAGE sql AS $$
  SELECT coalesce(-sum(l.amount), 0) FROM buspay b JOIN buspayretlog l ON l.masterid LIKE b.masterid || 'R%'
      OR EXISTS (SELECT 1 FROM buspayret x WHERE x.id = l.docid AND x.origid = b.id AND x.masterid = l.masterid)
    WHERE b.id = p1 $$;

-- The payment of document p2 of table p1: p3 = 0 the receipt itself, 1 the refund of its original
-- receipt (ORIGAMT = what of the original is not yet refunded, ORIGDOC its number).
CREATE FUNCTION getbuspay2(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  IF p1 = 761 THEN
    OPEN r_out1 FOR SELECT b.masterid, t.payname AS paytypename, t.classex, b.amount, b.storeid, s.store
      FROM buspay b JOIN defpaytype t ON t.id = b.paytypeid LEFT JOIN defstore s ON s.id = b.storeid WHERE b.id = p2;
  ELSIF p1 = 762 THEN
    OPEN r_out1 FOR SELECT r.masterid, t.payname AS paytypename, t.classex, r.amount,
        o.amount - buspay_refunded(o.id) AS origamt, o.masterid AS origdoc, o.storeid, s.store
      FROM buspayret r JOIN buspay o ON o.id = r.origid JOIN defpaytype t ON t.id = o.paytypeid
      LEFT JOIN defstore s ON s.id = o.storeid WHERE r.id = p2;
  ELSE
    PERFORM geterr('表 ' || p1 || ' 不是收付款单据！');
  END IF;
END $$;

-- Records a refund (p1 document, p2 number sent to the gateway, p3 amount, p4 user).
CREATE FUNCTION buspayret_add(p1 integer, p2 text, p3 numeric, p4 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO buspayretlog(docid, masterid, amount, userid) VALUES (p1, p2, -abs(p3), p4);
END $$;

-- Posting (p1 id, numeric as the posting block passes it; p2 the confirmations so far): a posted document is not posted again.
CREATE FUNCTION buspay_submit(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF (SELECT status FROM buspay WHERE id = p1) = 2 THEN PERFORM geterr('收款单已记账！'); END IF;
  UPDATE buspay SET status = 2, submittime = localtimestamp(0) WHERE id = p1;
END $$;
-- Posts a refund document and records the refund against its original receipt.
CREATE FUNCTION buspayret_submit(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v buspayret;
BEGIN
  SELECT * INTO v FROM buspayret WHERE id = p1;
  IF v.status = 2 THEN PERFORM geterr('退款单已记账！'); END IF;
  UPDATE buspayret SET status = 2, submittime = localtimestamp(0) WHERE id = p1;
  PERFORM buspayret_add(p1::integer, v.masterid, v.amount, coalesce(v.modifyid, v.createid));
END $$;

-- ---------------------------------------------------------------- metadata
-- Menu: 业务管理 > 零售管理 > 收款 > 收款单 / 退款单 (lists).
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (2023, 202, 'G_BUSPAY', '收款', '', 3, '2000203', 0, '', 0, 3),
  (20231, 2023, 'BUSPAY', '收款单', 'table', 4, '200020301', 2, '', 761, 1),
  (20232, 2023, 'BUSPAYRET', '退款单', 'table', 4, '200020302', 2, '', 762, 2);

INSERT INTO sysstatus(id, statusname, cid) VALUES (76, '记账状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (7601, 76, 1, '未记账', -16777216), (7602, 76, 2, '已记账', -16776961);

-- Table 763 DEFPAYTYPE (foreign table of the pay type).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, sortcol) VALUES
  (763, 'DEFPAYTYPE', '付款方式', 'DEFPAYTYPE', 76303, 1, 76302, 'PAYTYPE');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (76301, 763, 'ID', '编号', 'DEFPAYTYPE.ID', 0, 1, 2, 1, '编号', 60, 1),
  (76302, 763, 'PAYTYPE', '编码', 'DEFPAYTYPE.PAYTYPE', 95, 2, 2, 1, '编码', 60, 2),
  (76303, 763, 'PAYNAME', '付款方式', 'DEFPAYTYPE.PAYNAME', 95, 2, 2, 1, '付款方式', 100, 3);

-- Tables 761 BUSPAY and 762 BUSPAYRET: Search+Insert+Update+Submit+Export = 601; posting is 记账 and a
-- posted document can no longer be edited (SubmitLimit on the status column).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol,
  submit, statuscolid, statusdtid, submitlimit, submittext) VALUES
  (761, 'BUSPAY', '收款单', 'BUSPAY', 76102, 601, 76102, 1, 'MASTERID', 'BUSPAY_SUBMIT()', 76107, 7602, 1, '记账'),
  (762, 'BUSPAYRET', '退款单', 'BUSPAYRET', 76202, 601, 76202, 1, 'MASTERID', 'BUSPAYRET_SUBMIT()', 76206, 7602, 1, '记账');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, controltype,
  datatype, "precision", labeltext, colwidth, sortid) VALUES
  (76101, 761, 'ID', '编号', 'BUSPAY.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1),
  (76102, 761, 'MASTERID', '单号', 'BUSPAY.MASTERID', 0, 95, 2, 0, 2, 1, 0, '单号', 120, 2),
  (76103, 761, 'DOCDATE', '日期', 'BUSPAY.DOCDATE', 0, 95, 2, 0, 2, 1, 0, '日期', 90, 3),
  (76104, 761, 'STOREID', '店铺', 'BUSPAY.STOREID', 311, 95, 4, 0, 2, 1, 0, '店铺', 100, 4),
  (76105, 761, 'PAYTYPEID', '付款方式', 'BUSPAY.PAYTYPEID', 763, 95, 4, 0, 2, 1, 0, '付款方式', 90, 5),
  (76106, 761, 'AMOUNT', '金额', 'BUSPAY.AMOUNT', 0, 95, 2, 0, 2, 2, 2, '金额', 90, 6),
  (76107, 761, 'STATUS', '状态', 'BUSPAY.STATUS', 0, 81, 32, 76, 16, 32, 0, '状态', 70, 7),
  (76201, 762, 'ID', '编号', 'BUSPAYRET.ID', 0, 0, 1, 0, 2, 1, 0, '编号', 60, 1),
  (76202, 762, 'MASTERID', '单号', 'BUSPAYRET.MASTERID', 0, 95, 2, 0, 2, 1, 0, '单号', 120, 2),
  (76203, 762, 'DOCDATE', '日期', 'BUSPAYRET.DOCDATE', 0, 95, 2, 0, 2, 1, 0, '日期', 90, 3),
  (76204, 762, 'ORIGID', '原收款单', 'BUSPAYRET.ORIGID', 761, 95, 4, 0, 2, 1, 0, '原收款单', 120, 4),
  (76205, 762, 'AMOUNT', '退款金额', 'BUSPAYRET.AMOUNT', 0, 95, 2, 0, 2, 2, 2, '退款金额', 90, 5),
  (76206, 762, 'STATUS', '状态', 'BUSPAYRET.STATUS', 0, 81, 32, 76, 16, 32, 0, '状态', 70, 6),
  (76208, 762, 'CREATEID', '创建人', 'BUSPAYRET.CREATEID', 0, 0, 1, 0, 2, 1, 0, '创建人', 60, 8),
  (76209, 762, 'MODIFYID', '修改人', 'BUSPAYRET.MODIFYID', 0, 0, 1, 0, 2, 1, 0, '修改人', 60, 9);
UPDATE syscolumn SET proptype = 32 WHERE id = 76204; -- 原收款单 is required

-- ---------------------------------------------------------------- seed
-- SK0001 a WeChat receipt to collect; SK0002 a WeChat receipt already collected (the refund test marks its
-- gateway payment paid), refunded by TK0001 (100 of 500) and TK0002 (600: more than the receipt);
-- SK0003 nothing to collect; SK0004 a cash receipt.
INSERT INTO buspay(id, cid, masterid, docdate, storeid, paytypeid, amount, status) VALUES
  (1, 1, 'SK0001', '20261201', 1, 3, 268, 1), (2, 1, 'SK0002', '20261202', 1, 3, 500, 2),
  (3, 1, 'SK0003', '20261203', 1, 3, 0, 1), (4, 1, 'SK0004', '20261204', 1, 1, 80, 1);
INSERT INTO buspayret(id, cid, masterid, docdate, origid, amount, status) VALUES
  (1, 1, 'TK0001', '20261205', 2, 100, 1), (2, 1, 'TK0002', '20261206', 2, 600, 1);
