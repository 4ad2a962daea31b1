-- List toolbar 导入 (SysImport): the import records (table 603 SYSIMPORT, one per imported file) and
-- their failed rows (table 604 SYSIMPORTDT, a sub-table page of the record). The import itself is the
-- request type SysImport in Import.cs. Loaded after schema.sql and seed.sql.

-- Status 603: state of an import record. 1 importing (also while it runs in the background), 4 done,
-- 8 stopped by an error.
INSERT INTO sysstatus(id, statusname, cid) VALUES (603, '导入状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (60301, 603, 1, '导入中', -16776961), (60302, 603, 4, '已完成', -16777216), (60303, 603, 8, '失败', -65536);

CREATE TABLE sysimport (
  id integer PRIMARY KEY, cid integer, tableid integer, parentid integer DEFAULT 0, createid integer,
  filename varchar(300), filepath varchar(300), filememo varchar(500) DEFAULT '', rowsnum integer DEFAULT 0,
  errnum integer DEFAULT 0, status integer DEFAULT 1, spans integer DEFAULT 0,
  createtime timestamp DEFAULT localtimestamp(0), endtime timestamp);
CREATE TABLE sysimportdt (
  id integer PRIMARY KEY, cid integer, masterid integer NOT NULL REFERENCES sysimport(id) ON DELETE CASCADE,
  rowno integer, errmsg varchar(2000));

-- Search only (1); Subs 1: the record's failed rows show on a page of its form. PermisType 84 =
-- ModifyDisp+ListDisp+SearchDisp, 20 = ModifyDisp+ListDisp, 0 = kept for filters only.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol, statuscolid, subs) VALUES
  (603, 'SYSIMPORT', '导入记录', 'SYSIMPORT', 60303, 1, 60308, 0, 'CREATETIME DESC', 60307, 1),
  (604, 'SYSIMPORTDT', '失败行', 'SYSIMPORTDT', 60404, 1, 60403, 1, 'ROWNO', 0, 0);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, statusid, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (60301, 603, 'ID',         '编号',   'SYSIMPORT.ID',         20, 1,  0,   2,  1,  '编号',   60,  1),
  (60302, 603, 'TABLEID',    '表',     'SYSIMPORT.TABLEID',    0,  1,  0,   2,  1,  '表',     60,  2),
  (60303, 603, 'FILENAME',   '文件',   'SYSIMPORT.FILENAME',   84, 2,  0,   2,  1,  '文件',   200, 3),
  (60304, 603, 'FILEMEMO',   '结果',   'SYSIMPORT.FILEMEMO',   84, 2,  0,   2,  1,  '结果',   260, 4),
  (60305, 603, 'ROWSNUM',    '行数',   'SYSIMPORT.ROWSNUM',    20, 2,  0,   2,  1,  '行数',   60,  5),
  (60306, 603, 'ERRNUM',     '失败',   'SYSIMPORT.ERRNUM',     20, 2,  0,   2,  1,  '失败',   60,  6),
  (60307, 603, 'STATUS',     '状态',   'SYSIMPORT.STATUS',     84, 32, 603, 16, 32, '状态',   70,  7),
  (60308, 603, 'CREATETIME', '时间',   'SYSIMPORT.CREATETIME', 84, 2,  0,   32, 4,  '时间',   140, 8),
  (60309, 603, 'SPANS',      '秒',     'SYSIMPORT.SPANS',      20, 2,  0,   2,  1,  '秒',     50,  9),
  (60310, 603, 'CREATEID',   '导入人', 'SYSIMPORT.CREATEID',   0,  1,  0,   2,  1,  '导入人', 60,  10),
  (60311, 603, 'FILEPATH',   '服务器文件', 'SYSIMPORT.FILEPATH', 0, 2, 0,   2,  1,  '服务器文件', 200, 11),
  (60401, 604, 'ID',         '编号',   'SYSIMPORTDT.ID',       0,  1,  0,   2,  1,  '编号',   60,  1),
  (60402, 604, 'MASTERID',   '导入记录', 'SYSIMPORTDT.MASTERID', 0, 1, 0,   2,  1,  '导入记录', 60, 2),
  (60403, 604, 'ROWNO',      '行号',   'SYSIMPORTDT.ROWNO',    16, 2,  0,   2,  1,  '行号',   60,  3),
  (60404, 604, 'ERRMSG',     '错误',   'SYSIMPORTDT.ERRMSG',   16, 2,  0,   2,  1,  '错误',   400, 4);
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (603, 603, 604, '失败行', 60402, 'SYSIMPORTDT.MASTERID', 1);

-- The customer code is the customer list's code column (Table.DispUniqueCol: Unique 512 + Letter 2048):
-- an imported row whose code exists updates that customer instead of adding another.
UPDATE syscolumn SET permistype = permistype | 512 | 2048 WHERE id = 100102;
