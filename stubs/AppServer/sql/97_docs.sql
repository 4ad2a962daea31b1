-- Documents reached from the menu and edited there: the purchase (9001), transfer (9003)
-- and distribution (9004) documents can be added, changed (保存 in the edit form) and deleted; the
-- purchase's edit form has its SKU lines (9002, entered through the matrix) and ratio lines (9005) as
-- pages (a page takes the table's ActionType1), its lines page with the SKU scan bar; the distribution
-- list is module 149 next to the purchase list.
UPDATE systable SET actiontype = 57 WHERE id IN (9001, 9002, 9003, 9004, 9005);
UPDATE systable SET actiontype1 = 57 WHERE id IN (9002, 9005);
UPDATE systable SET subs = 1 WHERE id = 9001;
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (9001, 9001, 9002, '采购明细', 900202, 'BUSPURDT.MASTERID', 1),
  (9002, 9001, 9005, '配码明细', 900502, 'BUSPURDTRAT.MASTERID', 2);
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (149, 5351, 'BUSRATION', '配货单', 'table', 4, '200030102', 2, '', 9004, 2);

-- 批量扫描 in the purchase's 其他 menu (the builder action BATCH_SCAN, SelectType 8: the page shown is
-- read again once its window closes) books the typed SKU codes onto the purchase's lines.
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process, selecttype) VALUES
  (900109, 9001, 'BATCH_SCAN', '批量扫描', '', 4, 64, 2, 1, '批量扫描', 0, 9, 'BATCH_SCAN()', 8);

-- ---------------------------------------------------------------- RFID scans onto a document
-- RFID扫描 / RFID扫描(WS) in the purchase's 其他 menu (builder actions RFID_SCAN, RFID_SCANWS; PropType 8:
-- the tags are collected in the reader window first) read the unique codes of the tags; a document's
-- unique codes are kept in <its lines table>MS by line.
CREATE TABLE buspurdtms (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES buspur(id),
  mastercode varchar(50) NOT NULL, skuid integer NOT NULL REFERENCES defsku(id), dtid integer);
INSERT INTO defmastercode(id, cid, skuid, mastercode, mastercode2) VALUES
  (11, 1, 101, 'E0001', ''), (12, 1, 102, 'E0002', ''), (13, 1, 104, 'E0003', '');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process, selecttype, proptype) VALUES
  (900110, 9001, 'RFID_SCAN', 'RFID扫描', '', 4, 64, 2, 1, 'RFID扫描', 0, 10, 'RFID_SCAN()', 8, 8),
  (900111, 9001, 'RFID_SCANWS', 'RFID扫描(WS)', '', 4, 64, 2, 1, 'RFID扫描(WS)', 0, 11, 'RFID_SCANWS()', 8, 8);

-- The codes of the reader's list p4 (<DS><data>code</data>..</DS>) for record p2 of table p1 (p3 the
-- user) that are no unique code of the user's company: the question whether to go on without them.
CREATE FUNCTION rfid_check(p1 numeric, p2 numeric, p3 numeric, p4 text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT '唯一码 ' || string_agg(x.code, ',') || ' 不存在，是否继续导入其他唯一码？' INTO r_out
  FROM (SELECT DISTINCT upper(trim((unnest(xpath('/DS/data/text()', xmlparse(document p4))))::text)) AS code) x
  WHERE NOT EXISTS (SELECT 1 FROM defmastercode m JOIN sysuser u ON u.cid = m.cid WHERE u.id = p3 AND m.mastercode = x.code);
END $$;

-- Books the known codes of list p4 not yet on record p2 of table p1 (p3 the user): each adds one to
-- the line of its SKU in the table's lines (<real table>DT) and is kept in its MS table; then the
-- table's saved procedure runs.
CREATE FUNCTION rfid_scan(p1 numeric, p2 numeric, p3 numeric, p4 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE
  t systable;
  g record;
  v_id integer;
BEGIN
  SELECT * INTO t FROM systable WHERE id = p1;
  FOR g IN SELECT DISTINCT m.mastercode, m.skuid, m.cid
      FROM (SELECT upper(trim((unnest(xpath('/DS/data/text()', xmlparse(document p4))))::text)) AS code) x
      JOIN defmastercode m ON m.mastercode = x.code JOIN sysuser u ON u.cid = m.cid AND u.id = p3 LOOP
    EXECUTE format('SELECT count(1) FROM %sdtms WHERE masterid = $1 AND mastercode = $2', t.realtable) INTO v_id USING p2, g.mastercode;
    CONTINUE WHEN v_id > 0;
    EXECUTE format('SELECT max(id) FROM %sdt WHERE masterid = $1 AND skuid = $2', t.realtable) INTO v_id USING p2, g.skuid;
    IF v_id IS NULL THEN
      v_id := get_seq(t.realtable || 'DT');
      EXECUTE format('INSERT INTO %sdt(id, cid, masterid, skuid, qty) VALUES ($1, $2, $3, $4, 1)', t.realtable) USING v_id, g.cid, p2, g.skuid;
    ELSE
      EXECUTE format('UPDATE %sdt SET qty = qty + 1 WHERE id = $1', t.realtable) USING v_id;
    END IF;
    EXECUTE format('INSERT INTO %sdtms(id, cid, masterid, mastercode, skuid, dtid) VALUES ($1, $2, $3, $4, $5, $6)', t.realtable)
      USING get_seq(t.realtable || 'DTMS'), g.cid, p2, g.mastercode, g.skuid, v_id;
  END LOOP;
  IF t.saved <> '' THEN EXECUTE format('SELECT %s($1::integer, $2::integer)', t.saved) USING p2, p3; END IF;
END $$;

-- 唯一码扫描 in the 其他 menu of a purchase line's edit form (builder action MSSCAN) adds the scanned unique
-- codes, with their linked codes, to the line.
ALTER TABLE buspurdtms ADD COLUMN mastercode2 varchar(50);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (900206, 9002, 'MSSCAN', '唯一码扫描', '', 4, 64, 2, 1, '唯一码扫描', 0, 6, 'MSSCAN()');

-- ---------------------------------------------------------------- 铺货 (BusRation0)
-- A 铺货单 (table 9006, module 150) gives its store's (STOREID) stock out to the receiving stores; it is
-- kept with the distributions, whose list (9004) shows those of a purchase only.
UPDATE systable SET datafilter = 'BUSRATION.STOREID IS NULL' WHERE id = 9004;
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol, datafilter) VALUES
  (9006, 'BUSRATION0', '铺货单', 'BUSRATION', 900602, 57, 900601, 0, 'ID DESC', 'BUSRATION0.STOREID IS NOT NULL');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (900601, 9006, 'ID',      '编号',   'BUSRATION0.ID',      0,   0,  1,  2, 1, '编号', 60, 1, ''),
  (900602, 9006, 'BILLNO',  '单号',   'BUSRATION0.BILLNO',  0,   95, 2,  2, 1, '单号', 120, 2, ''),
  (900603, 9006, 'STOREID', '发货仓', 'BUSRATION0.STOREID', 311, 95, 4,  2, 1, '发货仓', 100, 3, ''),
  (900604, 9006, 'DESTS',   '收货店', 'BUSRATION0.DESTS',   0,   95, 2,  2, 1, '收货店', 200, 4, ''),
  (900605, 9006, 'RATION',  '铺货',   'BUSRATION0.RATION',  0,   95, 16, 2, 1, '铺货', 400, 5, 'BusRation0');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (150, 5351, 'BUSRATION0', '铺货单', 'table', 4, '200030103', 2, '', 9006, 3);
INSERT INTO busration(id, cid, billno, storeid, dests) VALUES (2, 1, 'PH0002', 3, '1,2');
CREATE FUNCTION busration0_save(p1 numeric, p2 numeric) RETURNS void LANGUAGE sql AS $$ SELECT busration_save(p1, p2) $$;
