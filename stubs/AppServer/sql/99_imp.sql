-- 系统工具 - 数据导入 (IMPTest, module 10222): copies documents of another system's database into this one.
-- The form's fields are columns of table 987: the source system (ORIG, status 987) and the import of that
-- system (IMPID, a SYSTABLEIMP row: its key SQL and data SQL run on the source, whose rows go as DataSet XML
-- to IMP_<table> here). A failed row is kept in implog.
CREATE TABLE systableimp (id integer PRIMARY KEY, cid integer NOT NULL, orig integer NOT NULL, dispname varchar(100) NOT NULL,
  tableid integer NOT NULL, sql1 varchar(2000), sql2 varchar(2000), remark varchar(500) DEFAULT '');
CREATE TABLE implog (id integer PRIMARY KEY, cid integer, remark varchar(200), createtime timestamp DEFAULT localtimestamp(0));
INSERT INTO sysstatus(id, statusname, cid) VALUES (987, '导入来源', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES (98701, 987, 1, '旧进销存', 0);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (987, 'IMPTEST', '数据导入', 'SYSTABLEIMP', 98702, 1, 98702, 1, 'ID'),
  (988, 'SYSTABLEIMP', '导入定义', 'SYSTABLEIMP', 98803, 1, 98801, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (98701, 987, 'ORIG', '来源系统', 'IMPTEST.ORIG', 0, 95, 32, 987, 16, 32, '来源系统', 120, 1),
  (98702, 987, 'IMPID', '导入', 'IMPTEST.ID', 988, 95, 4, 0, 2, 1, '导入', 160, 2),
  (98801, 988, 'ID', '编号', 'SYSTABLEIMP.ID', 0, 0, 1, 0, 2, 1, '编号', 60, 1),
  (98802, 988, 'ORIG', '来源系统', 'SYSTABLEIMP.ORIG', 0, 95, 32, 987, 16, 32, '来源系统', 100, 2),
  (98803, 988, 'DISPNAME', '导入', 'SYSTABLEIMP.DISPNAME', 0, 95, 2, 0, 2, 1, '导入', 160, 3);
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10222, 1021, 'IMPTEST', '数据导入', 'others', 4, '100020122', 1, 'IMPTest', 987, 22);

-- The old system's suppliers (the source database here is this one, reached as Oracle through the stand-in);
-- S001 is here already, S103's phone is too long for this system.
CREATE TABLE old_supply (code varchar(20) PRIMARY KEY, name varchar(100), tel varchar(100));
INSERT INTO old_supply(code, name, tel) VALUES ('S001', '上海纺织厂', '021-1111'), ('S101', '杭州丝绸厂', '0571-5555'),
  ('S102', '苏州绣品厂', '0512-6666'), ('S103', '无锡布厂', '0510-7777' || repeat(' 转 8888', 8));
INSERT INTO systableimp(id, cid, orig, dispname, tableid, sql1, sql2, remark) VALUES
  (1, 1, 1, '旧系统供应商', 1020, 'select code, name from old_supply order by code',
   'select code, name, tel from old_supply where code = ''{0}''', '供应商按编码导入，已有的不导');

-- Imports the suppliers of the DataSet XML p2 into company p1; a code the company has is refused.
CREATE FUNCTION imp_defsupply(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record;
BEGIN
  FOR r IN SELECT * FROM xmltable('/*/*' PASSING xmlparse(document p2)
      COLUMNS code varchar(20) PATH 'CODE', name varchar(100) PATH 'NAME', tel varchar(50) PATH 'TEL') LOOP
    IF EXISTS (SELECT 1 FROM defsupply WHERE cid = p1 AND code = r.code) THEN RAISE EXCEPTION '供应商 % 单据已存在', r.code; END IF;
    INSERT INTO defsupply(id, cid, code, name, tel, status, createtime)
      VALUES ((SELECT coalesce(max(id), 0) + 1 FROM defsupply), p1, r.code, r.name, r.tel, 1, localtimestamp(0));
  END LOOP;
END $$;
