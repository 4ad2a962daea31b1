-- Deposits and MRP.
-- 寄存领取 (module 25008, table 2506 BUSDEPOSITOUT): a customer picks up goods left with a store after a
-- sale to exchange them; 领取换货 (BUSDEPOSITOUT_RET()) on a pickup takes its lines back into the
-- till's open bill as returns at the price paid, and the till shows the bill, where the goods taken
-- instead are scanned. 物料需求 (module 25009, table 2507 MRPNEED) with its materials page MRPNEEDMAT:
-- 订购物料 (MRPNEED_DOPLAN()) orders, of the materials picked on the page, what the stock does not cover as
-- a material purchase MRPPUR.

-- ---------------------------------------------------------------- deposits
CREATE TABLE busdepositout (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), storeid integer REFERENCES defstore(id),
  origdoc varchar(30), status integer DEFAULT 1, retailid integer, pickuptime timestamp);
CREATE TABLE busdepositoutdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busdepositout(id),
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0, fprice numeric(12,2));
INSERT INTO busdepositout(id, cid, billno, storeid, origdoc) VALUES (1, 1, 'JC0001', 1, 'L0001'), (2, 1, 'JC0002', 1, 'L0002');
INSERT INTO busdepositoutdt(id, cid, masterid, skuid, qty, fprice) VALUES
  (1, 1, 1, 1, 2, 89), (2, 1, 1, 3, 1, 239), (3, 1, 2, 4, 1, 1199);

INSERT INTO sysstatus(id, statusname, cid) VALUES (2506, '寄存领取状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (250601, 2506, 1, '未领取', -16777216), (250602, 2506, 2, '已领取', -16776961);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2506, 'BUSDEPOSITOUT', '寄存领取', 'BUSDEPOSITOUT', 250602, 1, 250601, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (250601, 2506, 'ID',      '编号',   'BUSDEPOSITOUT.ID',      0,   0,  1,  0,    2,  1,  '编号', 60, 1, ''),
  (250602, 2506, 'BILLNO',  '单号',   'BUSDEPOSITOUT.BILLNO',  0,   95, 2,  0,    2,  1,  '单号', 120, 2, ''),
  (250603, 2506, 'STOREID', '店铺',   'BUSDEPOSITOUT.STOREID', 311, 95, 4,  0,    2,  1,  '店铺', 100, 3, ''),
  (250604, 2506, 'ORIGDOC', '原单',   'BUSDEPOSITOUT.ORIGDOC', 0,   95, 2,  0,    2,  1,  '原单', 120, 4, ''),
  (250605, 2506, 'STATUS',  '状态',   'BUSDEPOSITOUT.STATUS',  0,   81, 32, 2506, 16, 32, '状态', 80, 5, ''),
  (250606, 2506, 'BUSDEPOSITOUT_RET', '领取换货', '',        0,   16, 64, 0,    2,  1,  '领取换货', 0, 6, 'BUSDEPOSITOUT_RET()');

INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (25008, 25002, 'BUSDEPOSITOUT', '寄存领取', 'table', 4, '200250106', 2, '', 2506, 6),
  (25009, 25002, 'MRPNEED', '物料需求', 'table', 4, '200250107', 2, '', 2507, 7);

-- Pickup p2 into the till's open bill p1: each of its lines comes back as a return at the price paid;
-- the pickup is then taken (by that bill). A pickup is taken once, and only into an open bill of its store.
CREATE FUNCTION busdepositout_ret(p1 numeric, p2 numeric) RETURNS void LANGUAGE plpgsql AS $$
DECLARE d busdepositout%ROWTYPE; t tmpretail%ROWTYPE;
BEGIN
  SELECT * INTO d FROM busdepositout WHERE id = p2;
  SELECT * INTO t FROM tmpretail WHERE id = p1;
  IF d.id IS NULL THEN PERFORM geterr('寄存单不存在'); END IF;
  IF d.status = 2 THEN PERFORM geterr('寄存单' || d.billno || '已领取'); END IF;
  IF t.id IS NULL OR t.status <> 0 THEN PERFORM geterr('请先在收银台开单'); END IF;
  IF t.storeid IS DISTINCT FROM d.storeid THEN PERFORM geterr('寄存单不是本店的'); END IF;
  INSERT INTO tmpretaildt(id, cid, masterid, skuid, qty, fprice, status)
    SELECT get_seq('TMPRETAILDT'), t.cid, p1, x.skuid, -x.qty, x.fprice, 8 FROM busdepositoutdt x WHERE x.masterid = p2 ORDER BY x.id;
  UPDATE busdepositout SET status = 2, retailid = p1, pickuptime = localtimestamp(0) WHERE id = p2;
END $$;

-- ---------------------------------------------------------------- MRP
CREATE TABLE defmat (id integer PRIMARY KEY, cid integer NOT NULL, mat varchar(20) NOT NULL, matname varchar(50),
  unit varchar(10), stockqty numeric(12,2) DEFAULT 0);
CREATE TABLE mrpneed (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), status integer DEFAULT 1, attach varchar(300));
CREATE TABLE mrpneedmat (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES mrpneed(id),
  matid integer NOT NULL REFERENCES defmat(id), needqty numeric(12,2) DEFAULT 0, planqty numeric(12,2) DEFAULT 0);
CREATE TABLE mrppur (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), needid integer REFERENCES mrpneed(id),
  createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE mrppurdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES mrppur(id),
  matid integer NOT NULL REFERENCES defmat(id), qty numeric(12,2) DEFAULT 0);
INSERT INTO defmat(id, cid, mat, matname, unit, stockqty) VALUES
  (1, 1, 'M001', '纯棉布', '米', 120), (2, 1, 'M002', '纽扣', '个', 5000), (3, 1, 'M003', '拉链', '条', 0);
INSERT INTO mrpneed(id, cid, billno) VALUES (1, 1, 'XQ0001');
INSERT INTO mrpneedmat(id, cid, masterid, matid, needqty, planqty) VALUES
  (1, 1, 1, 1, 300, 0), (2, 1, 1, 2, 800, 0), (3, 1, 1, 3, 150, 50);

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, actiontype1, sortcolid, isasc, sortcol, subs) VALUES
  (2507, 'MRPNEED', '物料需求', 'MRPNEED', 250702, 57, 0, 250701, 0, 'ID DESC', 1),
  (2508, 'MRPNEEDMAT', '需求物料', 'MRPNEEDMAT', 250803, 57, 57, 250801, 1, 'ID', 0),
  (2509, 'DEFMAT', '物料', 'DEFMAT', 250903, 1, 0, 250902, 1, 'MAT', 0);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (250701, 2507, 'ID',       '编号', 'MRPNEED.ID',     0,    0,  1,  2, 1, '编号', 60, 1, ''),
  (250702, 2507, 'BILLNO',   '单号', 'MRPNEED.BILLNO', 0,    95, 2,  2, 1, '单号', 120, 2, ''),
  (250703, 2507, 'MRPNEED_DOPLAN', '订购物料', '',     0,    4,  64, 2, 1, '订购物料', 0, 3, 'MRPNEED_DOPLAN()'),
  (250704, 2507, 'ATTACH',   '附件', 'MRPNEED.ATTACH', 0,    4,  2, 512, 1, '附件', 120, 4, ''),
  (250801, 2508, 'ID',       '编号', 'MRPNEEDMAT.ID',       0,    0,  1, 2, 1, '编号', 60, 1, ''),
  (250802, 2508, 'MASTERID', '主表', 'MRPNEEDMAT.MASTERID', 0,    0,  1, 2, 1, '主表', 60, 2, ''),
  (250803, 2508, 'MATID',    '物料', 'MRPNEEDMAT.MATID',    2509, 95, 4, 2, 1, '物料', 120, 3, ''),
  (250804, 2508, 'NEEDQTY',  '需求量', 'MRPNEEDMAT.NEEDQTY', 0,   95, 2, 2, 2, '需求量', 80, 4, ''),
  (250805, 2508, 'PLANQTY',  '已订购', 'MRPNEEDMAT.PLANQTY', 0,   16, 2, 2, 2, '已订购', 80, 5, ''),
  (250901, 2509, 'ID',       '编号', 'DEFMAT.ID',       0,  0,  1, 2, 1, '编号', 60, 1, ''),
  (250902, 2509, 'MAT',      '物料编码', 'DEFMAT.MAT',  0,  95, 2, 2, 1, '物料编码', 80, 2, ''),
  (250903, 2509, 'MATNAME',  '物料名称', 'DEFMAT.MATNAME', 0, 95, 2, 2, 1, '物料名称', 120, 3, '');
-- 订购物料 reads the page shown again (SelectType 8). 附件 is a list view whose value is the file's own
-- address (NOPATH: no _PATH column).
UPDATE syscolumn SET selecttype = 8 WHERE id = 250703;
UPDATE syscolumn SET memo = 'NOPATH' WHERE id = 250704;
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (25004, 2507, 2508, '需求物料', 250802, 'MRPNEEDMAT.MASTERID', 1);

-- 订购物料 for need p1, its materials p2 (ids, comma-separated; empty: all): what a material still lacks
-- (needed, less the stock, less what is already ordered) is ordered on a new material purchase
-- CGWL<need number>-n, and counts as ordered.
CREATE FUNCTION mrpneed_doplan(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_id integer; v_no varchar;
BEGIN
  IF NOT EXISTS (SELECT 1 FROM mrpneedmat n JOIN defmat m ON m.id = n.matid
      WHERE n.masterid = p1 AND (coalesce(p2, '') = '' OR n.id::text = ANY (string_to_array(p2, ','))) AND n.needqty - m.stockqty - n.planqty > 0) THEN
    PERFORM geterr('没有需要订购的物料');
  END IF;
  SELECT 'CGWL' || b.billno || '-' || (SELECT count(1) + 1 FROM mrppur p WHERE p.needid = b.id) INTO v_no FROM mrpneed b WHERE b.id = p1;
  v_id := get_seq('MRPPUR');
  INSERT INTO mrppur(id, cid, billno, needid) SELECT v_id, b.cid, v_no, b.id FROM mrpneed b WHERE b.id = p1;
  INSERT INTO mrppurdt(id, cid, masterid, matid, qty)
    SELECT get_seq('MRPPURDT'), n.cid, v_id, n.matid, n.needqty - m.stockqty - n.planqty
    FROM mrpneedmat n JOIN defmat m ON m.id = n.matid WHERE n.masterid = p1 AND (coalesce(p2, '') = '' OR n.id::text = ANY (string_to_array(p2, ','))) AND n.needqty - m.stockqty - n.planqty > 0 ORDER BY n.id;
  UPDATE mrpneedmat n SET planqty = n.planqty + d.qty FROM mrppurdt d WHERE d.masterid = v_id AND d.matid = n.matid AND n.masterid = p1;
END $$;
