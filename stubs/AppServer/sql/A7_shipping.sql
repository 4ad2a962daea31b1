-- Shipping: 发货单 BUSOUT (table 92) with its lines and boxes, made from WMS orders
-- (WMS出库单生成发货单, IMPBUS_DO: WMS_SOHEAD + GenBusout) and from selected customer orders (发货开单,
-- BUSOUT_JOINS: the procedure named by the action column), merged into a box document (合并装箱,
-- BUSOUT_BOXJOINS, table 794); box scanning on the 发货单's boxes (797 BUSBOX) and the 进货单's (828
-- BUSBOXIN) with their 打印并装新箱 / 打印并装箱完成 buttons (BUSBOX[IN]_NEXT/_DONE), which register
-- each closed box under its code (箱码 DEFBOX: DEFBOX_SCAN, DEFBOX_SCAN2 with DEFBOX_CHECK); and the
-- packing-list prints of 发货单, 进货单 (9101), 采购单 (9001) and 团购单 (BUSVIP), each through a plain
-- template of its box table. Menu: 业务管理 - 销售管理 - 发货管理.

-- ---------------------------------------------------------------- tables
-- The 发货单: ORIGIN what it was made from; BOXNO the box being packed, BOXDONE 1 once packing is done;
-- BOXJOINID the merged box document it went into.
CREATE TABLE busout (
  id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), buyername varchar(100) DEFAULT '',
  origin varchar(200) DEFAULT '', wmshid integer, qty numeric(12,2) DEFAULT 0, boxno integer DEFAULT 1,
  boxdone integer DEFAULT 0, boxjoinid integer, pickprint timestamp, createid integer,
  createtime timestamp DEFAULT localtimestamp(0));
CREATE TABLE busoutdt (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busout(id) ON DELETE CASCADE,
  skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0);
-- What each box holds: a SKU line of box BOXNO of the document MASTERID.
CREATE TABLE busbox (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busout(id) ON DELETE CASCADE,
  boxno integer, skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0);
ALTER TABLE busin ADD COLUMN IF NOT EXISTS boxno integer DEFAULT 1, ADD COLUMN IF NOT EXISTS boxdone integer DEFAULT 0;
CREATE TABLE busboxin (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busin(id) ON DELETE CASCADE,
  boxno integer, skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0);
-- The boxes planned for a purchase (预装箱).
CREATE TABLE busboxpredt (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES buspur(id) ON DELETE CASCADE,
  boxno integer NOT NULL, skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0);
-- Merged box documents (合并装箱单): the 发货单 merged (OUTS), their quantity and boxes.
CREATE TABLE busboxjoin (
  id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), outs varchar(1000) DEFAULT '',
  qty numeric(12,2) DEFAULT 0, boxes integer DEFAULT 0, createid integer, createtime timestamp DEFAULT localtimestamp(0));
-- 团购单 with its boxes (BOXNO, QTY) and the boxes' lines.
CREATE TABLE busvip (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), buyername varchar(100) DEFAULT '',
  qty numeric(12,2) DEFAULT 0);
CREATE TABLE busvipbox (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busvip(id) ON DELETE CASCADE,
  boxno integer NOT NULL, qty numeric(12,2) DEFAULT 0);
CREATE TABLE busvipboxdt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busvip(id) ON DELETE CASCADE,
  boxid integer NOT NULL REFERENCES busvipbox(id) ON DELETE CASCADE, skuid integer NOT NULL REFERENCES defsku(id), qty numeric(12,2) DEFAULT 0);
-- Box codes (箱码): MASTERID is the code; the box is box BOXNO of record DOCID of table TABLEID.
-- STATUS 1 装箱, 2 已复核 (CHECKQTY counted by DEFBOX_CHECK).
CREATE TABLE defbox (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid varchar(50) NOT NULL, tableid integer, docid integer,
  boxno integer, qty numeric(12,2) DEFAULT 0, status integer DEFAULT 1, checkqty numeric(12,2),
  checktime timestamp, createtime timestamp DEFAULT localtimestamp(0));
-- The WMS's outgoing orders (出库订单) and their lines, by SKU code.
CREATE TABLE IF NOT EXISTS wms_sohead (
  wmsh_id integer PRIMARY KEY, cid integer NOT NULL, wmsh_orderno integer NOT NULL, wmsh_custname varchar(100),
  wmsh_date date DEFAULT current_date);
CREATE TABLE IF NOT EXISTS wms_sodetail (
  wmsd_id integer PRIMARY KEY, wmsh_id integer NOT NULL REFERENCES wms_sohead(wmsh_id), wmsd_sku varchar(30),
  wmsd_qty numeric(12,2) DEFAULT 0);
-- The orders as the list shows them: the order number is the row id, so the ticked ids are order numbers.
CREATE VIEW wmsorder AS
  SELECT h.wmsh_orderno AS id, h.cid, h.wmsh_custname AS custname, h.wmsh_date AS orderdate,
    (SELECT sum(d.wmsd_qty) FROM wms_sodetail d WHERE d.wmsh_id = h.wmsh_id) AS qty,
    (SELECT string_agg(o.billno, ',') FROM busout o WHERE o.wmshid = h.wmsh_id) AS busoutno
  FROM wms_sohead h;
-- Customer orders (订货单) that can still be shipped, with what is left of them.
CREATE VIEW busbespeakout AS
  SELECT b.id, b.cid, b.billno, y.buyername, (SELECT sum(d.qty - d.qtyref) FROM busbespeakdt d WHERE d.masterid = b.id) AS qtyleft
  FROM busbespeak b LEFT JOIN defbuyer y ON y.id = b.buyerid;

-- ---------------------------------------------------------------- box lines
-- A scanned line goes into the box being packed (the document's BOXNO). The scan adds to the first line
-- of its SKU; when that line lies in a box already closed, the quantity goes to the SKU's line of the
-- open box instead (a new line if it has none). TG_ARGV[0]: the document table.
CREATE FUNCTION a30_boxline() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE v_box integer; v_id integer;
BEGIN
  EXECUTE format('SELECT boxno FROM %I WHERE id = $1', TG_ARGV[0]) INTO v_box USING NEW.masterid;
  IF TG_OP = 'INSERT' THEN
    NEW.boxno := coalesce(NEW.boxno, v_box, 1);
    RETURN NEW;
  END IF;
  IF OLD.boxno = v_box OR NEW.qty <= OLD.qty THEN RETURN NEW; END IF;
  EXECUTE format('SELECT min(id) FROM %I WHERE masterid = $1 AND skuid = $2 AND boxno = $3', TG_TABLE_NAME)
    INTO v_id USING NEW.masterid, NEW.skuid, v_box;
  IF v_id IS NULL THEN
    EXECUTE format('INSERT INTO %I(id, cid, masterid, boxno, skuid, qty) VALUES ($1, $2, $3, $4, $5, $6)', TG_TABLE_NAME)
      USING get_seq(TG_TABLE_NAME), NEW.cid, NEW.masterid, v_box, NEW.skuid, NEW.qty - OLD.qty;
  ELSE
    EXECUTE format('UPDATE %I SET qty = qty + $1 WHERE id = $2', TG_TABLE_NAME) USING NEW.qty - OLD.qty, v_id;
  END IF;
  RETURN NULL;
END $$;
CREATE TRIGGER busbox_line BEFORE INSERT OR UPDATE ON busbox FOR EACH ROW EXECUTE FUNCTION a30_boxline('busout');
CREATE TRIGGER busboxin_line BEFORE INSERT OR UPDATE ON busboxin FOR EACH ROW EXECUTE FUNCTION a30_boxline('busin');

-- Closes the open box of record p_id (document table p_doc, box lines p_box, box table id p_tid): an
-- empty box is refused for 装新箱; a box with lines is registered under its code <billno>-<box no>.
-- p_done: 装箱完成 (the document is done), else the next box is opened.
CREATE FUNCTION a30_boxclose(p_doc text, p_box text, p_tid integer, p_id integer, p_done boolean) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_cid integer; v_no text; v_box integer; v_done integer; v_qty numeric;
BEGIN
  EXECUTE format('SELECT cid, billno, boxno, boxdone FROM %I WHERE id = $1', p_doc) INTO v_cid, v_no, v_box, v_done USING p_id;
  IF v_cid IS NULL THEN PERFORM geterr('单据不存在'); END IF;
  IF v_done = 1 THEN PERFORM geterr(v_no || ' 已装箱完成'); END IF;
  EXECUTE format('SELECT sum(qty) FROM %I WHERE masterid = $1 AND boxno = $2', p_box) INTO v_qty USING p_id, v_box;
  IF coalesce(v_qty, 0) = 0 AND NOT p_done THEN PERFORM geterr('第' || v_box || '箱还没有装货'); END IF;
  IF coalesce(v_qty, 0) <> 0 THEN
    INSERT INTO defbox(id, cid, masterid, tableid, docid, boxno, qty) VALUES (get_seq('DEFBOX'), v_cid, v_no || '-' || v_box, p_tid, p_id, v_box, v_qty);
  END IF;
  IF p_done THEN
    EXECUTE format('UPDATE %I SET boxdone = 1 WHERE id = $1', p_doc) USING p_id;
  ELSE
    EXECUTE format('UPDATE %I SET boxno = boxno + 1 WHERE id = $1', p_doc) USING p_id;
  END IF;
END $$;

-- The buttons 打印并装新箱 / 打印并装箱完成 of the 发货单 (p1) and of the 进货单.
CREATE FUNCTION busbox_next(p1 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM a30_boxclose('busout', 'busbox', 797, p1, false); END $$;
CREATE FUNCTION busbox_done(p1 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM a30_boxclose('busout', 'busbox', 797, p1, true); END $$;
CREATE FUNCTION busboxin_next(p1 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM a30_boxclose('busin', 'busboxin', 828, p1, false); END $$;
CREATE FUNCTION busboxin_done(p1 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN PERFORM a30_boxclose('busin', 'busboxin', 828, p1, true); END $$;

-- ---------------------------------------------------------------- procedures
-- A 发货单 of WMS order p1 (WMSH_ID), asked from list table p2; p3 = 1: an order that already has its
-- 发货单 keeps it (no second one). The lines are the order's, by SKU code. Returns the 发货单.
CREATE FUNCTION genbusout(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE h wms_sohead; v_id integer; d record; v_sku integer;
BEGIN
  SELECT * INTO h FROM wms_sohead WHERE wmsh_id = p1;
  IF h.wmsh_id IS NULL THEN PERFORM geterr('WMS订单 ' || p1 || ' 不存在'); END IF;
  SELECT min(id) INTO v_id FROM busout WHERE wmshid = p1;
  IF v_id IS NOT NULL AND p3 <> 1 THEN PERFORM geterr('WMS订单 ' || h.wmsh_orderno || ' 已生成发货单'); END IF;
  IF v_id IS NULL THEN
    v_id := get_seq('BUSOUT');
    INSERT INTO busout(id, cid, billno, buyername, origin, wmshid)
      VALUES (v_id, h.cid, 'FH' || v_id, h.wmsh_custname, 'WMS:' || h.wmsh_orderno, p1);
    FOR d IN SELECT * FROM wms_sodetail WHERE wmsh_id = p1 ORDER BY wmsd_id LOOP
      SELECT max(k.id) INTO v_sku FROM defsku k WHERE k.cid = h.cid AND k.sku = upper(d.wmsd_sku);
      IF v_sku IS NULL THEN PERFORM geterr('条码 ' || d.wmsd_sku || ' 不存在'); END IF;
      INSERT INTO busoutdt(id, cid, masterid, skuid, qty) VALUES (get_seq('BUSOUTDT'), h.cid, v_id, v_sku, d.wmsd_qty);
    END LOOP;
    UPDATE busout SET qty = (SELECT coalesce(sum(qty), 0) FROM busoutdt WHERE masterid = v_id) WHERE id = v_id;
  END IF;
  OPEN r_out1 FOR SELECT o.id, o.billno, o.qty FROM busout o WHERE o.id = v_id;
END $$;

-- 发货开单 of the customer orders p1 ("3,7") by user p2: one 发货单 with what is left of their lines
-- (booked as shipped); the orders must be of one customer and have something left. Returns its id.
CREATE FUNCTION busbespeak_busout(p1 text, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_cid integer; v_id integer; v_n integer;
BEGIN
  SELECT u.cid INTO v_cid FROM sysuser u WHERE u.id = p2;
  SELECT count(DISTINCT coalesce(b.buyerid, 0)) INTO v_n FROM busbespeak b WHERE b.cid = v_cid AND b.id IN (SELECT id FROM getsplit(p1));
  IF v_n = 0 THEN PERFORM geterr('请选择订单'); END IF;
  IF v_n > 1 THEN PERFORM geterr('所选订单不是同一客户，不能合并发货'); END IF;
  IF NOT EXISTS (SELECT 1 FROM busbespeakdt d WHERE d.masterid IN (SELECT id FROM getsplit(p1)) AND d.qty > d.qtyref) THEN
    PERFORM geterr('所选订单已全部发货');
  END IF;
  v_id := get_seq('BUSOUT');
  INSERT INTO busout(id, cid, billno, buyername, origin, createid)
    SELECT v_id, v_cid, 'FH' || v_id, max(y.buyername), string_agg(b.billno, ',' ORDER BY b.billno), p2
    FROM busbespeak b LEFT JOIN defbuyer y ON y.id = b.buyerid WHERE b.cid = v_cid AND b.id IN (SELECT id FROM getsplit(p1));
  INSERT INTO busoutdt(id, cid, masterid, skuid, qty)
    SELECT get_seq('BUSOUTDT'), v_cid, v_id, d.skuid, sum(d.qty - d.qtyref)
    FROM busbespeakdt d JOIN busbespeak b ON b.id = d.masterid
    WHERE b.cid = v_cid AND b.id IN (SELECT id FROM getsplit(p1)) AND d.qty > d.qtyref GROUP BY d.skuid ORDER BY d.skuid;
  UPDATE busbespeakdt d SET qtyref = d.qty FROM busbespeak b
    WHERE b.id = d.masterid AND b.cid = v_cid AND b.id IN (SELECT id FROM getsplit(p1)) AND d.qty > d.qtyref;
  UPDATE busout SET qty = (SELECT coalesce(sum(qty), 0) FROM busoutdt WHERE masterid = v_id) WHERE id = v_id;
  r_out := v_id::text;
END $$;

-- 合并装箱 of the 发货单 p1 ("3,7") by user p2: a box document over them (none may be in another one);
-- its quantity and boxes are theirs. Returns its id.
CREATE FUNCTION busout_boxjoins(p1 text, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_cid integer; v_id integer; v_no text;
BEGIN
  SELECT u.cid INTO v_cid FROM sysuser u WHERE u.id = p2;
  IF NOT EXISTS (SELECT 1 FROM busout o WHERE o.cid = v_cid AND o.id IN (SELECT id FROM getsplit(p1))) THEN
    PERFORM geterr('请选择要合并装箱的发货单');
  END IF;
  SELECT min(o.billno) INTO v_no FROM busout o WHERE o.cid = v_cid AND o.id IN (SELECT id FROM getsplit(p1)) AND o.boxjoinid IS NOT NULL;
  IF v_no IS NOT NULL THEN PERFORM geterr('发货单 ' || v_no || ' 已合并装箱'); END IF;
  v_id := get_seq('BUSBOXJOIN');
  INSERT INTO busboxjoin(id, cid, billno, outs, qty, boxes, createid)
    SELECT v_id, v_cid, 'HX' || v_id, string_agg(o.billno, ',' ORDER BY o.billno), sum(o.qty),
      (SELECT count(DISTINCT (x.masterid, x.boxno)) FROM busbox x WHERE x.masterid IN (SELECT id FROM getsplit(p1))), p2
    FROM busout o WHERE o.cid = v_cid AND o.id IN (SELECT id FROM getsplit(p1));
  UPDATE busout SET boxjoinid = v_id WHERE cid = v_cid AND id IN (SELECT id FROM getsplit(p1));
  r_out := v_id::text;
END $$;

-- The box table of 发货单 p1 to print: p2 = 0 the boxes (BUSBOX, printed by the ticked lines' boxes);
-- p2 = 1 the whole document (BUSBOXDT), which first packs the lines into box 1 when it has no box.
CREATE FUNCTION buxout_boxprint(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM busout WHERE id = p1) THEN PERFORM geterr('发货单不存在'); END IF;
  IF p2 = 0 THEN r_out := 'BUSBOX'; RETURN; END IF;
  IF NOT EXISTS (SELECT 1 FROM busbox WHERE masterid = p1) THEN
    INSERT INTO busbox(id, cid, masterid, boxno, skuid, qty)
      SELECT get_seq('BUSBOX'), d.cid, d.masterid, 1, d.skuid, d.qty FROM busoutdt d WHERE d.masterid = p1 ORDER BY d.id;
  END IF;
  r_out := 'BUSBOXDT';
END $$;

-- The ids of the boxes numbered p2 ("1,2,15") of 团购单 p1; empty when none.
CREATE FUNCTION busvip_page(p1 integer, p2 text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT string_agg(b.id::text, ',' ORDER BY b.boxno) INTO r_out FROM busvipbox b
    WHERE b.masterid = p1 AND b.boxno IN (SELECT id FROM getsplit(p2));
END $$;

-- 复核 of box code p1 (p2 the confirmations): counts what its box holds now and marks it checked.
CREATE FUNCTION defbox_check(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE b defbox; v_qty numeric;
BEGIN
  SELECT * INTO b FROM defbox WHERE id = p1;
  IF b.id IS NULL THEN PERFORM geterr('箱码不存在'); END IF;
  IF b.tableid = 797 THEN SELECT sum(qty) INTO v_qty FROM busbox WHERE masterid = b.docid AND boxno = b.boxno;
  ELSIF b.tableid = 828 THEN SELECT sum(qty) INTO v_qty FROM busboxin WHERE masterid = b.docid AND boxno = b.boxno;
  END IF;
  IF coalesce(v_qty, 0) = 0 THEN PERFORM geterr('箱码 ' || b.masterid || ' 是空箱'); END IF;
  UPDATE defbox SET status = 2, checkqty = v_qty, checktime = localtimestamp(0) WHERE id = p1;
END $$;

-- ---------------------------------------------------------------- metadata
INSERT INTO sysstatus(id, statusname, cid) VALUES (3001, '箱码状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (300101, 3001, 1, '装箱', -16777216), (300102, 3001, 2, '已复核', -16776961);

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol, showtype, subs) VALUES
  (92,   'BUSOUT',        '发货单',       'BUSOUT',        9202,    57, 9201,    0, 'ID DESC', 0, 1),
  (3001, 'BUSOUTDT',      '发货明细',     'BUSOUTDT',      300103,  57, 300101,  1, 'ID', 0, 0),
  (797,  'BUSBOX',        '装箱明细',     'BUSBOX',        79704,   57, 79701,   1, 'BOXNO,ID', 512, 0),
  (3002, 'BUSBOXDT',      '整单箱单',     'BUSBOX',        300203,  1,  300201,  1, 'ID', 0, 0),
  (794,  'BUSBOXJOIN',    '合并装箱单',   'BUSBOXJOIN',    79402,   17, 79401,   0, 'ID DESC', 0, 0),
  (3004, 'WMSORDER',      'WMS出库订单',  'WMSORDER',      300401,  1,  300401,  0, 'ID DESC', 0, 0),
  (828,  'BUSBOXIN',      '进货装箱',     'BUSBOXIN',      82804,   57, 82801,   1, 'BOXNO,ID', 512, 0),
  (3005, 'BUSBOXINDT',    '进货整单箱单', 'BUSBOXIN',      300503,  1,  300501,  1, 'ID', 0, 0),
  (3006, 'BUSBOXPREDT',   '采购预装箱',   'BUSBOXPREDT',   300603,  1,  300601,  1, 'ID', 0, 0),
  (3007, 'BUSVIP',        '团购单',       'BUSVIP',        300702,  17, 300701,  0, 'ID DESC', 0, 1),
  (3008, 'BUSVIPBOX',     '团购箱单',     'BUSVIPBOX',     300803,  1,  300803,  1, 'BOXNO', 0, 0),
  (3009, 'BUSVIPBOXDT',   '团购整单箱单', 'BUSVIPBOXDT',   300903,  1,  300901,  1, 'ID', 0, 0),
  (3010, 'DEFBOX',        '箱码',         'DEFBOX',        301002,  17, 301001,  0, 'ID DESC', 0, 0),
  (3011, 'BUSBESPEAKOUT', '订单发货',     'BUSBESPEAKOUT', 301102,  1,  301101,  0, 'ID DESC', 0, 0);
UPDATE systable SET subs = 1 WHERE id = 9101;

INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, proptype,
  controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  -- 发货单 and its actions
  (9201, 92, 'ID', '编号', 'BUSOUT.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (9202, 92, 'BILLNO', '单号', 'BUSOUT.BILLNO', 0, 84, 2, 0, 0, 2, 1, '单号', 120, 2, ''),
  (9203, 92, 'BUYERNAME', '客户', 'BUSOUT.BUYERNAME', 0, 95, 2, 0, 0, 2, 1, '客户', 120, 3, ''),
  (9204, 92, 'ORIGIN', '来源', 'BUSOUT.ORIGIN', 0, 84, 2, 0, 0, 2, 1, '来源', 140, 4, ''),
  (9205, 92, 'QTY', '数量', 'BUSOUT.QTY', 0, 84, 2, 0, 0, 2, 2, '数量', 70, 5, ''),
  (9206, 92, 'BOXNO', '当前箱号', 'BUSOUT.BOXNO', 0, 84, 2, 0, 0, 2, 2, '当前箱号', 70, 6, ''),
  (9207, 92, 'BOXJOINID', '合并装箱单', 'BUSOUT.BOXJOINID', 0, 84, 2, 0, 0, 2, 1, '合并装箱单', 90, 7, ''),
  (9208, 92, 'BUSBOX_NEXT', '打印并装新箱', '', 0, 4, 2, 0, 64, 4, 1, '打印并装新箱', 0, 8, 'BUSBOX_NEXT'),
  (9209, 92, 'BUSBOX_DONE', '打印并装箱完成', '', 0, 4, 2, 0, 64, 4, 1, '打印并装箱完成', 0, 9, 'BUSBOX_DONE'),
  (9210, 92, 'BOXJOINS', '合并装箱', '', 0, 16, 64, 0, 16, 2, 1, '合并装箱', 0, 10, 'BUSOUT_BOXJOINS()'),
  (9211, 92, 'BOXSEL', '打印选中箱单', '', 0, 4, 64, 0, 0, 2, 1, '打印选中箱单', 0, 11, 'BUSOUT_BOXSEL()'),
  (9212, 92, 'BOXALL', '打印整单箱单', '', 0, 4, 64, 0, 0, 2, 1, '打印整单箱单', 0, 12, 'BUSOUT_BOXALL()'),
  (9213, 92, 'SHORTCUT', '装箱快捷码', '', 0, 4, 64, 0, 0, 2, 1, '装箱快捷码', 0, 14, 'BUSBOX_SHORTCUT()'),
  (300101, 3001, 'ID', '编号', 'BUSOUTDT.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (300102, 3001, 'MASTERID', '发货单', 'BUSOUTDT.MASTERID', 0, 0, 1, 0, 0, 2, 1, '发货单', 60, 2, ''),
  (300103, 3001, 'SKUID', '条码', 'BUSOUTDT.SKUID', 297, 95, 4, 0, 0, 2, 1, '条码', 130, 3, ''),
  (300104, 3001, 'QTY', '数量', 'BUSOUTDT.QTY', 0, 127, 2, 0, 0, 2, 2, '数量', 70, 4, ''),
  (79701, 797, 'ID', '编号', 'BUSBOX.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (79702, 797, 'MASTERID', '发货单', 'BUSBOX.MASTERID', 0, 0, 1, 0, 0, 2, 1, '发货单', 60, 2, ''),
  (79703, 797, 'BOXNO', '箱号', 'BUSBOX.BOXNO', 0, 84, 2, 0, 0, 2, 2, '箱号', 60, 3, ''),
  (79704, 797, 'SKUID', '条码', 'BUSBOX.SKUID', 297, 95, 4, 0, 0, 2, 1, '条码', 130, 4, ''),
  (79705, 797, 'QTY', '数量', 'BUSBOX.QTY', 0, 127, 2, 0, 0, 2, 2, '数量', 70, 5, ''),
  (300201, 3002, 'ID', '编号', 'BUSBOXDT.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (300202, 3002, 'BOXNO', '箱号', 'BUSBOXDT.BOXNO', 0, 16, 2, 0, 0, 2, 2, '箱号', 60, 2, ''),
  (300203, 3002, 'SKUID', '条码', 'BUSBOXDT.SKUID', 297, 16, 4, 0, 0, 2, 1, '条码', 130, 3, ''),
  -- 装箱打印 (PRINTSEL): the ticked boxes of the page of table FkId through the template named DispName.
  (9214, 92, 'PRINTSEL', '箱唛', '', 0, 4, 64, 0, 0, 2, 1, '箱唛', 0, 13, 'PRINTSEL()'),
  -- 合并装箱单
  (79401, 794, 'ID', '编号', 'BUSBOXJOIN.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (79402, 794, 'BILLNO', '单号', 'BUSBOXJOIN.BILLNO', 0, 84, 2, 0, 0, 2, 1, '单号', 120, 2, ''),
  (79403, 794, 'OUTS', '发货单', 'BUSBOXJOIN.OUTS', 0, 84, 2, 0, 0, 2, 1, '发货单', 200, 3, ''),
  (79404, 794, 'QTY', '数量', 'BUSBOXJOIN.QTY', 0, 84, 2, 0, 0, 2, 2, '数量', 70, 4, ''),
  (79405, 794, 'BOXES', '箱数', 'BUSBOXJOIN.BOXES', 0, 84, 2, 0, 0, 2, 2, '箱数', 60, 5, ''),
  -- WMS出库订单 (ID = the order number)
  (300401, 3004, 'ID', '订单号', 'WMSORDER.ID', 0, 80, 1, 0, 0, 2, 1, '订单号', 90, 1, ''),
  (300402, 3004, 'CUSTNAME', '客户', 'WMSORDER.CUSTNAME', 0, 80, 2, 0, 0, 2, 1, '客户', 140, 2, ''),
  (300403, 3004, 'QTY', '数量', 'WMSORDER.QTY', 0, 16, 2, 0, 0, 2, 2, '数量', 70, 3, ''),
  (300404, 3004, 'BUSOUTNO', '发货单', 'WMSORDER.BUSOUTNO', 0, 16, 2, 0, 0, 2, 1, '发货单', 120, 4, ''),
  (300405, 3004, 'IMPBUS', 'WMS出库单生成发货单', '', 0, 16, 64, 0, 16, 2, 1, 'WMS出库单生成发货单', 0, 5, 'IMPBUS_DO()'),
  -- 进货装箱 (the boxes of a 进货单) and the 进货单's box actions
  (82801, 828, 'ID', '编号', 'BUSBOXIN.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (82802, 828, 'MASTERID', '进货单', 'BUSBOXIN.MASTERID', 0, 0, 1, 0, 0, 2, 1, '进货单', 60, 2, ''),
  (82803, 828, 'BOXNO', '箱号', 'BUSBOXIN.BOXNO', 0, 84, 2, 0, 0, 2, 2, '箱号', 60, 3, ''),
  (82804, 828, 'SKUID', '条码', 'BUSBOXIN.SKUID', 297, 95, 4, 0, 0, 2, 1, '条码', 130, 4, ''),
  (82805, 828, 'QTY', '数量', 'BUSBOXIN.QTY', 0, 127, 2, 0, 0, 2, 2, '数量', 70, 5, ''),
  (300501, 3005, 'ID', '编号', 'BUSBOXINDT.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (300502, 3005, 'BOXNO', '箱号', 'BUSBOXINDT.BOXNO', 0, 16, 2, 0, 0, 2, 2, '箱号', 60, 2, ''),
  (300503, 3005, 'SKUID', '条码', 'BUSBOXINDT.SKUID', 297, 16, 4, 0, 0, 2, 1, '条码', 130, 3, ''),
  (3000001, 9101, 'BUSBOXIN_NEXT', '打印并装新箱', '', 0, 4, 2, 0, 64, 4, 1, '打印并装新箱', 0, 30, 'BUSBOXIN_NEXT'),
  (3000002, 9101, 'BUSBOXIN_DONE', '打印并装箱完成', '', 0, 4, 2, 0, 64, 4, 1, '打印并装箱完成', 0, 31, 'BUSBOXIN_DONE'),
  (3000003, 9101, 'BOXSEL', '打印选中箱单', '', 0, 4, 64, 0, 0, 2, 1, '打印选中箱单', 0, 32, 'BUSIN_BOXSEL()'),
  (3000004, 9101, 'BOXALL', '打印整单箱单', '', 0, 4, 64, 0, 0, 2, 1, '打印整单箱单', 0, 33, 'BUSIN_BOXALL()'),
  -- 采购单: 整单箱单 of its planned boxes
  (300601, 3006, 'ID', '编号', 'BUSBOXPREDT.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (300602, 3006, 'BOXNO', '箱号', 'BUSBOXPREDT.BOXNO', 0, 16, 2, 0, 0, 2, 2, '箱号', 60, 2, ''),
  (300603, 3006, 'SKUID', '条码', 'BUSBOXPREDT.SKUID', 297, 16, 4, 0, 0, 2, 1, '条码', 130, 3, ''),
  (3000005, 9001, 'BOXALL', '打印整单箱单', '', 0, 4, 64, 0, 0, 2, 1, '打印整单箱单', 0, 30, 'BUSPUR_BOXALL()'),
  -- 团购单 with its boxes
  (300701, 3007, 'ID', '编号', 'BUSVIP.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (300702, 3007, 'BILLNO', '单号', 'BUSVIP.BILLNO', 0, 84, 2, 0, 0, 2, 1, '单号', 120, 2, ''),
  (300703, 3007, 'BUYERNAME', '客户', 'BUSVIP.BUYERNAME', 0, 95, 2, 0, 0, 2, 1, '客户', 120, 3, ''),
  (300704, 3007, 'QTY', '数量', 'BUSVIP.QTY', 0, 84, 2, 0, 0, 2, 2, '数量', 70, 4, ''),
  (300705, 3007, 'BOXSEL', '打印选中箱单', '', 0, 4, 64, 0, 0, 2, 1, '打印选中箱单', 0, 5, 'BUSVIP_BOXSEL()'),
  (300706, 3007, 'BOXALL', '打印整单箱单', '', 0, 4, 64, 0, 0, 2, 1, '打印整单箱单', 0, 6, 'BUSVIP_BOXALL()'),
  (300801, 3008, 'ID', '编号', 'BUSVIPBOX.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (300802, 3008, 'MASTERID', '团购单', 'BUSVIPBOX.MASTERID', 0, 0, 1, 0, 0, 2, 1, '团购单', 60, 2, ''),
  (300803, 3008, 'BOXNO', '箱号', 'BUSVIPBOX.BOXNO', 0, 84, 2, 0, 0, 2, 2, '箱号', 60, 3, ''),
  (300804, 3008, 'QTY', '数量', 'BUSVIPBOX.QTY', 0, 84, 2, 0, 0, 2, 2, '数量', 70, 4, ''),
  (300901, 3009, 'ID', '编号', 'BUSVIPBOXDT.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (300902, 3009, 'BOXID', '箱', 'BUSVIPBOXDT.BOXID', 0, 16, 2, 0, 0, 2, 1, '箱', 60, 2, ''),
  (300903, 3009, 'SKUID', '条码', 'BUSVIPBOXDT.SKUID', 297, 16, 4, 0, 0, 2, 1, '条码', 130, 3, ''),
  -- 箱码: 扫描箱码 in the list, 复核并扫描 in the edit form
  (301001, 3010, 'ID', '编号', 'DEFBOX.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (301002, 3010, 'MASTERID', '箱码', 'DEFBOX.MASTERID', 0, 84, 2, 0, 0, 2, 1, '箱码', 120, 2, ''),
  (301003, 3010, 'BOXNO', '箱号', 'DEFBOX.BOXNO', 0, 84, 2, 0, 0, 2, 2, '箱号', 60, 3, ''),
  (301004, 3010, 'QTY', '数量', 'DEFBOX.QTY', 0, 84, 2, 0, 0, 2, 2, '数量', 70, 4, ''),
  (301005, 3010, 'CHECKQTY', '复核数量', 'DEFBOX.CHECKQTY', 0, 84, 2, 0, 0, 2, 2, '复核数量', 70, 5, ''),
  (301006, 3010, 'STATUS', '状态', 'DEFBOX.STATUS', 0, 84, 32, 3001, 0, 16, 32, '状态', 70, 6, ''),
  (301007, 3010, 'SCAN', '扫描箱码', '', 0, 16, 64, 0, 0, 2, 1, '扫描箱码', 0, 7, 'DEFBOX_SCAN()'),
  (301008, 3010, 'SCAN2', '复核并扫描', '', 0, 4, 64, 0, 0, 2, 1, '复核并扫描', 0, 8, 'DEFBOX_SCAN2()'),
  -- 订单发货: 发货开单 runs the procedure named by the column (BUSBESPEAK_BUSOUT) for the ticked orders
  (301101, 3011, 'ID', '编号', 'BUSBESPEAKOUT.ID', 0, 0, 1, 0, 0, 2, 1, '编号', 60, 1, ''),
  (301102, 3011, 'BILLNO', '订单号', 'BUSBESPEAKOUT.BILLNO', 0, 80, 2, 0, 0, 2, 1, '订单号', 120, 2, ''),
  (301103, 3011, 'BUYERNAME', '客户', 'BUSBESPEAKOUT.BUYERNAME', 0, 80, 2, 0, 0, 2, 1, '客户', 120, 3, ''),
  (301104, 3011, 'QTYLEFT', '未发数量', 'BUSBESPEAKOUT.QTYLEFT', 0, 16, 2, 0, 0, 2, 2, '未发数量', 80, 4, ''),
  (301105, 3011, 'BUSBESPEAK_BUSOUT', '发货开单', '', 0, 16, 64, 0, 16, 2, 1, '发货开单', 0, 5, 'BUSOUT_JOINS()');
UPDATE syscolumn SET fkid = 797 WHERE id = 9214;

INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (3001, 92, 3001, '发货明细', 300102, 'BUSOUTDT.MASTERID', 1),
  (3002, 92, 797, '装箱明细', 79702, 'BUSBOX.MASTERID', 2),
  (3003, 9101, 828, '进货装箱', 82802, 'BUSBOXIN.MASTERID', 1),
  (3004, 3007, 3008, '团购箱单', 300802, 'BUSVIPBOX.MASTERID', 1);

INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (30001, 201, 'G_BUSOUT', '发货管理', '', 3, '2000130', 0, '', 0, 30),
  (30002, 30001, 'WMSORDER', 'WMS出库订单', 'table', 4, '200013001', 2, '', 3004, 1),
  (30003, 30001, 'BUSBESPEAKOUT', '订单发货', 'table', 4, '200013002', 2, '', 3011, 2),
  (30004, 30001, 'BUSOUT', '发货单', 'table', 4, '200013003', 2, '', 92, 3),
  (30005, 30001, 'BUSBOXJOIN', '合并装箱单', 'table', 4, '200013004', 2, '', 794, 4),
  (30006, 30001, 'DEFBOX', '箱码', 'table', 4, '200013005', 2, '', 3010, 5),
  (30007, 30001, 'BUSVIP', '团购单', 'table', 4, '200013006', 2, '', 3007, 6);

-- ---------------------------------------------------------------- print templates
-- A plain report: one table of the data set's fields under their names.
CREATE FUNCTION a30_rdlc(p_ds text, p_fields text[]) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT '<?xml version="1.0" encoding="utf-8"?>
<Report xmlns="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition">
  <PageWidth>21cm</PageWidth><PageHeight>29.7cm</PageHeight><Width>19cm</Width>
  <DataSets><DataSet Name="' || p_ds || '"><Query><DataSourceName>DS</DataSourceName><CommandText>' || p_ds || '</CommandText></Query><Fields>'
  || (SELECT string_agg('<Field Name="' || f || '"><DataField>' || f || '</DataField></Field>', '' ORDER BY n) FROM unnest(p_fields) WITH ORDINALITY x(f, n))
  || '</Fields></DataSet></DataSets>
  <Body><Height>2cm</Height><ReportItems>
    <Table Name="tb"><DataSetName>' || p_ds || '</DataSetName><Top>0cm</Top><Left>0cm</Left><Width>19cm</Width>
      <TableColumns>' || (SELECT string_agg('<TableColumn><Width>3cm</Width></TableColumn>', '') FROM unnest(p_fields) f) || '</TableColumns>
      <Header><TableRows><TableRow><Height>0.7cm</Height><TableCells>'
  || (SELECT string_agg('<TableCell><ReportItems><Textbox Name="h' || n || '"><Value>' || f || '</Value></Textbox></ReportItems></TableCell>', '' ORDER BY n) FROM unnest(p_fields) WITH ORDINALITY x(f, n))
  || '</TableCells></TableRow></TableRows></Header>
      <Details><TableRows><TableRow><Height>0.7cm</Height><TableCells>'
  || (SELECT string_agg('<TableCell><ReportItems><Textbox Name="d' || n || '"><Value>=Fields!' || f || '.Value</Value></Textbox></ReportItems></TableCell>', '' ORDER BY n) FROM unnest(p_fields) WITH ORDINALITY x(f, n))
  || '</TableCells></TableRow></TableRows></Details>
    </Table>
  </ReportItems></Body>
</Report>' $$;

-- PSql: $ID$ the record id (whole-document prints) or the ticked rows' ids; the table aliased a (the
-- company filter goes in before the last order by).
INSERT INTO systemplate(cid, tableid, pname, isdef, psql, pxml) VALUES
(1, 92, '发货单', 1,
 'select b.billno, k.sku, a.qty from busoutdt a join busout b on b.id = a.masterid join defsku k on k.id = a.skuid where a.masterid = $ID$ order by a.id',
 a30_rdlc('BUSOUT', ARRAY['BILLNO', 'SKU', 'QTY'])),
(1, 797, '装箱单', 1,
 'select b.billno, a.boxno, k.sku, a.qty from busbox a join busout b on b.id = a.masterid join defsku k on k.id = a.skuid where (a.masterid, a.boxno) in (select x.masterid, x.boxno from busbox x where x.id in ($ID$)) order by a.boxno, a.id',
 a30_rdlc('BUSBOX', ARRAY['BILLNO', 'BOXNO', 'SKU', 'QTY'])),
(1, 797, '箱唛', 0,
 'select a.billno, a.boxno, a.qty from (select b.cid, b.billno, x.boxno, sum(x.qty) qty from busbox x join busout b on b.id = x.masterid where (x.masterid, x.boxno) in (select y.masterid, y.boxno from busbox y where y.id in ($ID$)) group by b.cid, b.billno, x.boxno) a where 1 = 1 order by a.boxno',
 a30_rdlc('BOXLABEL', ARRAY['BILLNO', 'BOXNO', 'QTY'])),
(1, 3002, '整单箱单', 1,
 'select b.billno, a.boxno, k.sku, a.qty from busbox a join busout b on b.id = a.masterid join defsku k on k.id = a.skuid where a.masterid = $ID$ order by a.boxno, a.id',
 a30_rdlc('BUSBOXDT', ARRAY['BILLNO', 'BOXNO', 'SKU', 'QTY'])),
(1, 9101, '进货单', 0,
 'select b.billno, k.sku, a.qty from busindt a join busin b on b.id = a.masterid join defsku k on k.id = a.skuid where a.masterid = $ID$ order by a.id',
 a30_rdlc('BUSIN', ARRAY['BILLNO', 'SKU', 'QTY'])),
(1, 828, '进货装箱单', 1,
 'select b.billno, a.boxno, k.sku, a.qty from busboxin a join busin b on b.id = a.masterid join defsku k on k.id = a.skuid where (a.masterid, a.boxno) in (select x.masterid, x.boxno from busboxin x where x.id in ($ID$)) order by a.boxno, a.id',
 a30_rdlc('BUSBOXIN', ARRAY['BILLNO', 'BOXNO', 'SKU', 'QTY'])),
(1, 3005, '进货整单箱单', 1,
 'select b.billno, a.boxno, k.sku, a.qty from busboxin a join busin b on b.id = a.masterid join defsku k on k.id = a.skuid where a.masterid = $ID$ order by a.boxno, a.id',
 a30_rdlc('BUSBOXINDT', ARRAY['BILLNO', 'BOXNO', 'SKU', 'QTY'])),
(1, 3006, '采购预装箱单', 1,
 'select b.billno, a.boxno, k.sku, a.qty from busboxpredt a join buspur b on b.id = a.masterid join defsku k on k.id = a.skuid where a.masterid = $ID$ order by a.boxno, a.id',
 a30_rdlc('BUSBOXPREDT', ARRAY['BILLNO', 'BOXNO', 'SKU', 'QTY'])),
(1, 3008, '团购箱单', 1,
 'select v.billno, x.boxno, k.sku, a.qty from busvipboxdt a join busvipbox x on x.id = a.boxid join busvip v on v.id = a.masterid join defsku k on k.id = a.skuid where a.boxid in ($ID$) order by x.boxno, a.id',
 a30_rdlc('BUSVIPBOX', ARRAY['BILLNO', 'BOXNO', 'SKU', 'QTY'])),
(1, 3009, '团购整单箱单', 1,
 'select v.billno, x.boxno, k.sku, a.qty from busvipboxdt a join busvipbox x on x.id = a.boxid join busvip v on v.id = a.masterid join defsku k on k.id = a.skuid where a.masterid = $ID$ order by x.boxno, a.id',
 a30_rdlc('BUSVIPBOXDT', ARRAY['BILLNO', 'BOXNO', 'SKU', 'QTY']));

-- ---------------------------------------------------------------- seed
-- WMS orders 70001 (2 white S2601 S, 1 M) and 70002 (3 grey S2602 L) of 华东客户.
INSERT INTO wms_sohead(wmsh_id, cid, wmsh_orderno, wmsh_custname) VALUES (3001, 1, 70001, '华东客户'), (3002, 1, 70002, '华东客户');
INSERT INTO wms_sodetail(wmsd_id, wmsh_id, wmsd_sku, wmsd_qty) VALUES
  (3001, 3001, 'S2601-01-S', 2), (3002, 3001, 'S2601-01-M', 1), (3003, 3002, 'S2602-03-L', 3);
-- Orders DH3001 / DH3002 of 华南客户 and DH3003 of 华北客户, each with something left to ship.
INSERT INTO defbuyer(id, cid, buyer, buyername, credit) VALUES (3001, 1, 'K301', '华南客户', 0), (3002, 1, 'K302', '华北客户', 0);
INSERT INTO busbespeak(id, cid, billno, orig, buyerid) VALUES (3001, 1, 'DH3001', 3, 3001), (3002, 1, 'DH3002', 3, 3001), (3003, 1, 'DH3003', 3, 3002);
INSERT INTO busbespeakdt(id, cid, masterid, skuid, qty, qtyref, dprice, fprice) VALUES
  (3001, 1, 3001, 101, 5, 1, 99, 50), (3002, 1, 3001, 102, 2, 0, 99, 50), (3003, 1, 3002, 101, 3, 0, 99, 50),
  (3004, 1, 3003, 104, 2, 0, 99, 50);
-- 发货单: FH3001 packed in two boxes (codes FH3001-1, FH3001-2), FH3002 not packed, FH3003 to pack,
-- FH3004 / FH3005 to merge.
INSERT INTO busout(id, cid, billno, buyername, origin, qty, boxno) VALUES
  (3001, 1, 'FH3001', '华南客户', '', 3, 3), (3002, 1, 'FH3002', '华南客户', '', 4, 1), (3003, 1, 'FH3003', '华南客户', '', 2, 1),
  (3004, 1, 'FH3004', '华东客户', '', 1, 1), (3005, 1, 'FH3005', '华东客户', '', 2, 1);
INSERT INTO busoutdt(id, cid, masterid, skuid, qty) VALUES
  (3001, 1, 3001, 101, 2), (3002, 1, 3001, 102, 1), (3003, 1, 3002, 111, 4), (3004, 1, 3003, 101, 2),
  (3005, 1, 3004, 104, 1), (3006, 1, 3005, 105, 2);
INSERT INTO busbox(id, cid, masterid, boxno, skuid, qty) VALUES
  (3001, 1, 3001, 1, 101, 2), (3002, 1, 3001, 2, 102, 1), (3003, 1, 3005, 1, 105, 2);
INSERT INTO defbox(id, cid, masterid, tableid, docid, boxno, qty) VALUES
  (3001, 1, 'FH3001-1', 797, 3001, 1, 2), (3002, 1, 'FH3001-2', 797, 3001, 2, 1);
-- 进货单 JH0001 in two boxes (3 white S2601 S, then 2 M), JH0002 in one.
UPDATE busin SET boxno = 3 WHERE id = 1;
INSERT INTO busboxin(id, cid, masterid, boxno, skuid, qty) VALUES (3001, 1, 1, 1, 101, 3), (3002, 1, 1, 2, 102, 2), (3003, 1, 2, 1, 112, 1);
-- 采购单 CG0001 planned in two boxes, CG0002 in one.
INSERT INTO busboxpredt(id, cid, masterid, boxno, skuid, qty) VALUES
  (3001, 1, 1, 1, 101, 6), (3002, 1, 1, 2, 104, 4), (3003, 1, 2, 1, 111, 9);
-- 团购单 TG3001 in four boxes, TG3002 in one.
INSERT INTO busvip(id, cid, billno, buyername, qty) VALUES (3001, 1, 'TG3001', '华南客户', 10), (3002, 1, 'TG3002', '华东客户', 1);
INSERT INTO busvipbox(id, cid, masterid, boxno, qty) VALUES
  (3001, 1, 3001, 1, 3), (3002, 1, 3001, 2, 2), (3003, 1, 3001, 3, 4), (3004, 1, 3001, 4, 1), (3005, 1, 3002, 1, 1);
INSERT INTO busvipboxdt(id, cid, masterid, boxid, skuid, qty) VALUES
  (3001, 1, 3001, 3001, 101, 3), (3002, 1, 3001, 3002, 102, 2), (3003, 1, 3001, 3003, 104, 4), (3004, 1, 3001, 3004, 105, 1),
  (3005, 1, 3002, 3005, 111, 1);

-- The pages of the 发货单 and 进货单 can be edited and scanned into (a page takes ActionType1).
UPDATE systable SET actiontype1 = 57 WHERE id IN (3001, 797, 828);
