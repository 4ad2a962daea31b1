-- Weighed distribution (issue 17, BusRationW): a 配货单(称重) (table 9007, module 151) distributes a
-- purchase as the 配货单 does, but a store's part of a SKU is weighed: gross weight, tare and count are
-- kept with the line (BUSRATIONDT.W1/W2/Q1) and the quantity is gross less tare times count.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9007, 'BUSRATIONW', '配货单(称重)', 'BUSRATION', 900702, 57, 900701, 0, 'BUSRATIONW.ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (900701, 9007, 'ID',     '编号',   'BUSRATIONW.ID',     0,  1,  2, 1, '编号', 60, 1, ''),
  (900702, 9007, 'BILLNO', '单号',   'BUSRATIONW.BILLNO', 95, 2,  2, 1, '单号', 120, 2, ''),
  (900703, 9007, 'ORIG',   '采购单', 'BUSRATIONW.ORIG',   95, 2,  2, 1, '采购单', 100, 3, ''),
  (900704, 9007, 'DESTS',  '收货店', 'BUSRATIONW.DESTS',  95, 2,  2, 1, '收货店', 200, 4, ''),
  (900705, 9007, 'RATION', '配货',   'BUSRATIONW.RATION', 95, 16, 2, 1, '配货', 400, 5, 'BusRationW');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (151, 5351, 'BUSRATIONW', '配货单(称重)', 'table', 4, '200030104', 2, '', 9007, 4);
INSERT INTO busration(id, cid, billno, orig, dests) VALUES (3, 1, 'PH0003', 3, '1,2');

-- The rows of BusRation_Get carry the lines' weights; saving checks as BusRation_Save.
CREATE FUNCTION busrationw_get(p1 integer, p2 integer, p3 integer,
  OUT r_out1 refcursor, OUT r_out2 refcursor, OUT r_out3 refcursor) LANGUAGE sql AS $$ SELECT * FROM busration_get(p1, p2, p3) $$;
CREATE FUNCTION busrationw_save(p1 numeric, p2 numeric) RETURNS void LANGUAGE sql AS $$ SELECT busration_save(p1, p2) $$;
