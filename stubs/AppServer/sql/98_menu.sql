-- Menu entries for jobs of the client that no other seed row reaches.

-- ---------------------------------------------------------------- a user's grants
-- 用户 (module 10221, list of table 530; Search + Update); its edit form's 其他 menu has 授权, as the
-- role's has, whose Process Permis opens the user's own grants (with those of the user's roles).
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10221, 1021, 'SYSUSER', '用户', 'table', 4, '100020121', 2, '', 530, 21);
UPDATE systable SET actiontype = 17 WHERE id = 530;
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (53004, 530, 'PERMIS', '授权', '', 4, 64, 2, 1, '授权', 0, 4, 'Permis');

-- ---------------------------------------------------------------- navigation pages
-- The menu tree opens a navigation page for its group 535 (采购导航), 420 (销售导航) or 137 (库存导航)
-- when the user's CopyRight is 2 (the login row's column): the three are groups of the module 业务导航
-- of 业务管理, each with its list.
ALTER TABLE sysuser ADD COLUMN copyright integer DEFAULT 2;
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (203, 200, 'BUSIN_NAV', '业务导航', 'nav', 2, '20003', 0, '', 0, 3);
DELETE FROM sysmodule WHERE id IN (5351, 4201);
UPDATE sysmodule SET parentid = 203, modulelevel = 3,
  alllevel = CASE id WHEN 535 THEN '2000301' WHEN 420 THEN '2000302' ELSE '2000303' END WHERE id IN (535, 420, 137);
UPDATE sysmodule SET parentid = 535, alllevel = '200030101' WHERE id = 147;
UPDATE sysmodule SET parentid = 420, alllevel = '200030201' WHERE id = 4211;

-- ---------------------------------------------------------------- 收款 actions
-- 收款单's edit form: 其他 - 移动支付退款 (TMPORDER_RET()) refunds part of a collected mobile receipt at its
-- gateway; 退款单's: 其他 - 核实 (BUSPAYRET_CHECK()) checks and pays out the refund document, as 记账 does.
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (76108, 761, 'ORDERRET', '移动支付退款', '', 4, 64, 2, 1, '移动支付退款', 0, 8, 'TMPORDER_RET()'),
  (76207, 762, 'RETCHECK', '核实', '', 4, 64, 2, 1, '核实', 0, 7, 'BUSPAYRET_CHECK()');

-- The refund of collected mobile receipt p1: its next refund number (MASTERID, the receipt's number + R + n),
-- pay type, payment window, what is left of it (AMOUNT) and its number (ORIGDOC); no row for any other receipt.
CREATE FUNCTION tmporder_ret(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT b.masterid || 'R' || ((SELECT count(*) FROM buspayretlog l WHERE l.masterid LIKE b.masterid || 'R%') + 1)
      AS masterid, t.payname AS paytypename, t.classex, b.amount - buspay_refunded(b.id) AS amount, b.masterid AS origdoc
    FROM buspay b JOIN defpaytype t ON t.id = b.paytypeid
    WHERE b.id = p1 AND b.status = 2 AND t.classex IN ('PosWxPay', 'PosAliPay');
END $$;

-- ---------------------------------------------------------------- cubes (DataCube)
-- 销售分析 - 客户销售多维 opens cube table 9110 as a DataCube (ContentType 4 with no page); the saved
-- cubes of syscube are what 系统工具 - DoCube测试 opens by id.
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (20132, 2013, 'CUBE_CUSTOMDT', '客户销售多维', 'report', 4, '200010302', 4, '', 9110, 2);
CREATE TABLE syscube (id integer PRIMARY KEY, cid integer NOT NULL, tableid integer NOT NULL, dispname varchar(100));
INSERT INTO syscube(id, cid, tableid, dispname) VALUES (1, 1, 9110, '客户销售多维');

-- ---------------------------------------------------------------- 进货单 - 其他 - 报表 (RdlcGrid)
-- The lines' table (BUSINDT, 9102) that the report reads, and the columns template 503 selects: the
-- receipt's code and name (its number and supplier), each line's style, colour, size and price from its SKU.
ALTER TABLE busin ADD COLUMN code varchar(30) GENERATED ALWAYS AS (billno) STORED, ADD COLUMN supplyid integer,
  ADD COLUMN name varchar(100) DEFAULT '';
UPDATE busin SET supplyid = 1, name = (SELECT s.name FROM defsupply s WHERE s.id = 1);
ALTER TABLE busindt ADD COLUMN style varchar(30), ADD COLUMN stylename varchar(60), ADD COLUMN clrname varchar(20),
  ADD COLUMN sizegid integer, ADD COLUMN sizecol integer, ADD COLUMN sizename varchar(20),
  ADD COLUMN dprice numeric(12,2) DEFAULT 0, ADD COLUMN amount numeric(14,2) DEFAULT 0;
CREATE FUNCTION busindt_sku() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  SELECT k.style, k.stylename, k.clrname, k.sizegid, k.sizecol, k.sizename, k.rprice
    INTO NEW.style, NEW.stylename, NEW.clrname, NEW.sizegid, NEW.sizecol, NEW.sizename, NEW.dprice
    FROM defskuview k WHERE k.id = NEW.skuid;
  NEW.amount := NEW.qty * NEW.dprice;
  RETURN NEW;
END $$;
CREATE TRIGGER busindt_sku BEFORE INSERT OR UPDATE ON busindt FOR EACH ROW EXECUTE FUNCTION busindt_sku();
UPDATE busindt SET qty = qty;
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9102, 'BUSINDT', '进货明细', 'BUSINDT', 910203, 1, 910201, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (910201, 9102, 'ID', '编号', 'BUSINDT.ID', 0, 0, 1, 2, 1, '编号', 60, 1),
  (910202, 9102, 'MASTERID', '进货单', 'BUSINDT.MASTERID', 0, 0, 1, 2, 1, '进货单', 60, 2),
  (910203, 9102, 'SKUID', '条码', 'BUSINDT.SKUID', 297, 95, 4, 2, 1, '条码', 130, 3),
  (910204, 9102, 'QTY', '数量', 'BUSINDT.QTY', 0, 95, 2, 2, 2, '数量', 80, 4),
  (910205, 9102, 'DPRICE', '单价', 'BUSINDT.DPRICE', 0, 16, 2, 2, 2, '单价', 80, 5),
  (910206, 9102, 'AMOUNT', '金额', 'BUSINDT.AMOUNT', 0, 16, 2, 2, 2, '金额', 100, 6);
UPDATE syscolumn SET "precision" = 2 WHERE id IN (910205, 910206); -- 单价 and 金额 in yuan and fen
