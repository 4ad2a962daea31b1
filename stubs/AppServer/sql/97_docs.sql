-- Documents reached from the menu and edited there (issue 17): the purchase (9001), transfer (9003)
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
