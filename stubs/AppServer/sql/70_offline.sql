-- Offline POS upload: the retail bills that the offline till kept in its local
-- PosRetail.sdf arrive as `impstr_busretail(CID, xml)`, the XML of a 7-table DataSet (OffPosMain.DoUpload):
-- T1 master, T2 lines, T3 payments, T4/T5 empty, T6 staff shares, T7 unique codes (the client asks for
-- "sku,mastercode"; names may come back in either case). They are stored
-- under the company here; a bill number that is already stored is refused with 单据已存在！, which the
-- client takes as "uploaded".

-- ---------------------------------------------------------------- tables
CREATE TABLE busretail (
  id serial PRIMARY KEY, cid integer NOT NULL, masterid varchar(50) NOT NULL, billdate varchar(8),
  store varchar(50), vipno varchar(50), remark varchar(200), status integer, creater varchar(50),
  createtime timestamp, submiter varchar(50), submitdate timestamp, qty numeric(13,3) DEFAULT 0,
  damount numeric(14,2) DEFAULT 0, famount numeric(14,2) DEFAULT 0,
  uptime timestamp DEFAULT localtimestamp(0), UNIQUE (cid, masterid));
CREATE TABLE busretaildt (
  id serial PRIMARY KEY, masterid integer NOT NULL REFERENCES busretail(id), sku varchar(50) NOT NULL,
  qty numeric(13,3), dprice numeric(14,2), rprice numeric(14,2), fprice numeric(16,4),
  famount numeric(14,2), status integer, oneid integer, createtime timestamp);
CREATE TABLE busretaildtpay (
  masterid integer NOT NULL REFERENCES busretail(id), paytypename varchar(50), amount numeric(14,2));
CREATE TABLE busretaildtemp (
  masterid integer NOT NULL REFERENCES busretail(id), emp varchar(50), discount numeric(14,2));
CREATE TABLE busretaildtms (
  masterid integer NOT NULL REFERENCES busretail(id), sku varchar(50), mastercode varchar(50));

-- ---------------------------------------------------------------- procedures
-- p1 company id, p2 the DataSet XML (<NewDataSet><T1>..</T1><T2>..</T2>..</NewDataSet>).
CREATE FUNCTION impstr_busretail(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE
  x xml := p2::xml;
  v_mid text := (xpath('/NewDataSet/T1/MASTERID/text()', x))[1]::text;
  v_id integer;
BEGIN
  IF v_mid IS NULL THEN RAISE EXCEPTION '零售单数据为空！'; END IF;
  IF EXISTS (SELECT 1 FROM busretail WHERE cid = p1 AND masterid = v_mid) THEN
    RAISE EXCEPTION '单据已存在！';
  END IF;
  INSERT INTO busretail(cid, masterid, billdate, store, vipno, remark, status, creater, createtime, submiter, submitdate)
  SELECT p1, t.masterid, t.billdate, t.store, t.vipno, t.remark, t.status, t.creater,
         nullif(t.createtime, '')::timestamp, t.submiter, nullif(t.submitdate, '')::timestamp
  FROM xmltable('/NewDataSet/T1' PASSING x COLUMNS masterid text PATH 'MASTERID', billdate text PATH 'BILLDATE',
         store text PATH 'STORE', vipno text PATH 'VIPNO', remark text PATH 'REMARK', status integer PATH 'STATUS',
         creater text PATH 'CREATER', createtime text PATH 'CREATETIME', submiter text PATH 'SUBMITER',
         submitdate text PATH 'SUBMITDATE') t
  RETURNING id INTO v_id;
  -- A status 16 line (gift) counts one unit in its amount, as the till computes it.
  INSERT INTO busretaildt(masterid, sku, qty, dprice, rprice, fprice, famount, status, oneid, createtime)
  SELECT v_id, t.sku, t.qty, t.dprice, t.rprice, t.fprice,
         round(t.fprice * CASE t.status WHEN 16 THEN 1 ELSE t.qty END, 2), t.status, t.oneid,
         nullif(t.createtime, '')::timestamp
  FROM xmltable('/NewDataSet/T2' PASSING x COLUMNS sku text PATH 'SKU', qty numeric PATH 'QTY',
         dprice numeric PATH 'DPRICE', rprice numeric PATH 'RPRICE', fprice numeric PATH 'FPRICE',
         status integer PATH 'STATUS', oneid integer PATH 'ONEID', createtime text PATH 'CREATETIME') t;
  INSERT INTO busretaildtpay(masterid, paytypename, amount)
  SELECT v_id, t.paytypename, t.amount
  FROM xmltable('/NewDataSet/T3' PASSING x COLUMNS paytypename text PATH 'PAYTYPENAME', amount numeric PATH 'AMOUNT') t;
  INSERT INTO busretaildtemp(masterid, emp, discount)
  SELECT v_id, t.emp, t.discount
  FROM xmltable('/NewDataSet/T6' PASSING x COLUMNS emp text PATH 'EMP', discount numeric PATH 'DISCOUNT') t;
  INSERT INTO busretaildtms(masterid, sku, mastercode)
  SELECT v_id, t.sku, t.mastercode
  FROM xmltable('/NewDataSet/T7' PASSING x COLUMNS sku text PATH 'sku|SKU', mastercode text PATH 'mastercode|MASTERCODE') t;
  UPDATE busretail m SET qty = s.qty, damount = s.damount, famount = s.famount
  FROM (SELECT coalesce(sum(qty), 0) qty, coalesce(sum(dprice * CASE status WHEN 16 THEN 1 ELSE qty END), 0) damount,
               coalesce(sum(famount), 0) famount FROM busretaildt WHERE masterid = v_id) s
  WHERE m.id = v_id;
END $$;
