-- Serial numbers: 提货单 (module 25007, table 2505 BUSTAKE) gives goods out of its
-- store (STOREID, memo 出库); its lines 提货明细 (table 1764, whose lines take serial numbers) are
-- entered through the scan bar: a SKU with shelf-life days (SNDAYS) opens the serial numbers of it in
-- stock at the store (table 1763 ACCSTOCKSNVIEW) to pick from, and the picked ones become lines
-- (AddSkuSN).

-- A phone style whose SKUs are kept by serial number (SNDAYS > 0), with numbers in stock at 总仓 (3)
-- and one at 南京路店 (1).
INSERT INTO defstyle(id, cid, style, stylename, sndays) VALUES (2590, 1, 'P2590', '手机', 365);
INSERT INTO defsku(id, cid, styleid, clrid, sizeid, sku, rprice, sndays) VALUES
  (2591, 1, 2590, 1, 11, 'P2590-01-S', 1999, 365), (2592, 1, 2590, 2, 11, 'P2590-02-S', 1999, 365);
CREATE TABLE accstocksn (id integer PRIMARY KEY, cid integer NOT NULL, storeid integer NOT NULL REFERENCES defstore(id),
  skuid integer NOT NULL REFERENCES defsku(id), sn varchar(50) NOT NULL, qty numeric(12,2) DEFAULT 1, indate date);
INSERT INTO accstocksn(id, cid, storeid, skuid, sn, qty, indate) VALUES
  (1, 1, 3, 2591, 'SN0001', 1, DATE '2026-11-01'), (2, 1, 3, 2591, 'SN0002', 1, DATE '2026-11-02'),
  (3, 1, 3, 2591, 'SN0003', 1, DATE '2026-11-03'), (4, 1, 1, 2591, 'SN0004', 1, DATE '2026-11-04'),
  (5, 1, 3, 2592, 'SN0005', 1, DATE '2026-11-05'), (6, 1, 3, 2591, 'SN0006', 0, DATE '2026-10-01');
-- The serial numbers in stock.
CREATE VIEW accstocksnview AS
  SELECT t.id, t.cid, t.storeid, t.skuid, k.styleid, t.sn, t.indate FROM accstocksn t JOIN defsku k ON k.id = t.skuid WHERE t.qty > 0;

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (1763, 'ACCSTOCKSNVIEW', '有序列号', 'ACCSTOCKSNVIEW', 176302, 1, 176302, 1, 'SN');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (176301, 1763, 'ID',      '编号',   'ACCSTOCKSNVIEW.ID',      0,   0,  1, 2,  1, '编号', 60, 1),
  (176302, 1763, 'SN',      '序列号', 'ACCSTOCKSNVIEW.SN',      0,   95, 2, 2,  1, '序列号', 120, 2),
  (176303, 1763, 'SKUID',   '条码',   'ACCSTOCKSNVIEW.SKUID',   297, 16, 4, 2,  1, '条码', 130, 3),
  (176304, 1763, 'INDATE',  '入库日期', 'ACCSTOCKSNVIEW.INDATE', 0,  16, 2, 32, 4, '入库日期', 100, 4);

-- ---------------------------------------------------------------- the pickup document
CREATE TABLE bustake (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), storeid integer REFERENCES defstore(id),
  qty numeric(12,2) DEFAULT 0);
CREATE TABLE bustakedt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES bustake(id) ON DELETE CASCADE,
  skuid integer NOT NULL REFERENCES defsku(id), sn varchar(50), qty numeric(12,2) DEFAULT 0);
INSERT INTO bustake(id, cid, billno, storeid) VALUES (1, 1, 'TH0001', 3);

INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (25007, 25002, 'BUSTAKE', '提货单', 'table', 4, '200250105', 2, '', 2505, 5);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, actiontype1, sortcolid, isasc, sortcol, showtype, saved, subs) VALUES
  (2505, 'BUSTAKE', '提货单', 'BUSTAKE', 250502, 57, 0, 250501, 0, 'ID DESC', 0, '', 1),
  (1764, 'BUSTAKEDT', '提货明细', 'BUSTAKEDT', 176403, 57, 57, 176401, 1, 'ID', 512, '', 0);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, memo) VALUES
  (250501, 2505, 'ID',       '编号',   'BUSTAKE.ID',       0,   0,  1, 2, 1, '编号', 60, 1, ''),
  (250502, 2505, 'BILLNO',   '单号',   'BUSTAKE.BILLNO',   0,   95, 2, 2, 1, '单号', 120, 2, ''),
  (250503, 2505, 'STOREID',  '发货仓', 'BUSTAKE.STOREID',  311, 95, 4, 2, 1, '发货仓', 100, 3, '出库'),
  (250504, 2505, 'QTY',      '数量',   'BUSTAKE.QTY',      0,   16, 2, 2, 2, '数量', 80, 4, ''),
  (176401, 1764, 'ID',       '编号',   'BUSTAKEDT.ID',       0,   0,  1, 2, 1, '编号', 60, 1, ''),
  (176402, 1764, 'MASTERID', '主表',   'BUSTAKEDT.MASTERID', 0,   0,  1, 2, 1, '主表', 60, 2, ''),
  (176403, 1764, 'SKUID',    '条码',   'BUSTAKEDT.SKUID',    297, 95, 4, 2, 1, '条码', 130, 3, ''),
  (176404, 1764, 'SN',       '序列号', 'BUSTAKEDT.SN',       0,   95, 2, 2, 1, '序列号', 120, 4, ''),
  (176405, 1764, 'QTY',      '数量',   'BUSTAKEDT.QTY',      0,   95, 2, 2, 2, '数量', 60, 5, '');
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (25003, 2505, 1764, '提货明细', 176402, 'BUSTAKEDT.MASTERID', 1);
UPDATE syscolumn SET proptype = 32 WHERE id = 250503; -- 发货仓 is required

-- The serial numbers that query p1 (SELECT ID FROM ACCSTOCKSNVIEW WHERE ID IN (...)) picked become lines
-- of document p2 in lines table p3, one piece each; a number already on the document is not taken twice,
-- nor one that is no longer in stock at the document's store.
CREATE FUNCTION addskusn(p1 text, p2 numeric, p3 numeric) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record;
BEGIN
  IF p3 <> 1764 THEN PERFORM geterr('该明细不录入序列号'); END IF;
  FOR r IN EXECUTE 'SELECT v.id, v.cid, v.skuid, v.sn, v.storeid FROM accstocksnview v WHERE v.id IN (' || p1 || ') ORDER BY v.sn' LOOP
    IF r.storeid IS DISTINCT FROM (SELECT b.storeid FROM bustake b WHERE b.id = p2) THEN
      PERFORM geterr('序列号' || r.sn || '不在本仓库存');
    END IF;
    IF NOT EXISTS (SELECT 1 FROM bustakedt d WHERE d.masterid = p2 AND d.sn = r.sn) THEN
      INSERT INTO bustakedt(id, cid, masterid, skuid, sn, qty) VALUES (get_seq('BUSTAKEDT'), r.cid, p2, r.skuid, r.sn, 1);
    END IF;
  END LOOP;
  UPDATE bustake SET qty = (SELECT coalesce(sum(d.qty), 0) FROM bustakedt d WHERE d.masterid = p2) WHERE id = p2;
END $$;
