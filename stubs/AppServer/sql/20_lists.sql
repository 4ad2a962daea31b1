-- Module lists and edit forms: what DataList, DataEdit, BatchEdit and UserCol read besides the
-- table metadata of schema.sql: the procedure catalogue (Func.HasProc reads user_objects), sub-tables
-- (SysSubTable_Get), the user's own columns (SysUserCol_get, table sysusercol), remembered input values
-- (sysdeflast), and a list module of its own: the supplier list (table 1020 DEFSUPPLY) with a required
-- name, a foreign key to the areas (table 1021 DEFAREA) and a submit status (status 20) with its
-- submit/unsubmit procedures. Loaded after schema.sql and seed.sql.

-- ---------------------------------------------------------------- catalogue and sequence
-- Oracle's USER_OBJECTS for Func.HasProc: the functions of this schema under their upper-case names.
CREATE OR REPLACE VIEW user_objects AS
  SELECT upper(p.proname)::varchar AS object_name, 'FUNCTION'::varchar AS object_type
  FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE n.nspname = 'public';

CREATE SEQUENCE IF NOT EXISTS seq_all START 100000;
-- Oracle's getsplit: the ids of a comma list, as rows (FROM TABLE(getsplit(:ids))).
CREATE OR REPLACE FUNCTION getsplit(p1 text) RETURNS TABLE(id integer) LANGUAGE sql AS $$
  SELECT trim(x)::integer FROM unnest(string_to_array(p1, ',')) x WHERE trim(x) <> '' $$;
-- Oracle's BITAND.
CREATE OR REPLACE FUNCTION bitand(p1 bigint, p2 bigint) RETURNS bigint LANGUAGE sql IMMUTABLE AS $$ SELECT p1 & p2 $$;
-- Raises like Oracle's raise_application_error: the text starts "ORA-20001: " (also in 60_pos.sql).
CREATE OR REPLACE FUNCTION geterr(p_msg text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN RAISE EXCEPTION 'ORA-20001: %', p_msg; END $$;
-- get_seq: the same definition as 80_admin.sql's (whichever file loads last, the ids come from seq_all).
CREATE OR REPLACE FUNCTION get_seq(p1 text) RETURNS integer LANGUAGE sql AS $$ SELECT nextval('seq_all')::integer $$;

-- The document number of record p2 of table p1 (its DispKey column), for the action log that
-- Builder.AddLog writes after each batch action (with the record's id in docid). The block passes
-- its v_id, a number(10), so the id is taken as numeric.
CREATE OR REPLACE FUNCTION getdocno(p1 integer, p2 numeric) RETURNS varchar LANGUAGE plpgsql AS $$
DECLARE v_table varchar; v_col varchar; v_no varchar;
BEGIN
  SELECT t.realtable, c.columnname INTO v_table, v_col FROM systable t JOIN syscolumn c ON c.id = t.dispkey WHERE t.id = p1;
  IF v_table IS NOT NULL THEN
    EXECUTE format('SELECT %I::varchar FROM %I WHERE id = $1', lower(v_col), lower(v_table)) INTO v_no USING p2;
  END IF;
  RETURN coalesce(v_no, p2::varchar);
END $$;

-- ---------------------------------------------------------------- tables
ALTER TABLE syslog ADD COLUMN IF NOT EXISTS docid integer;

-- Sub-tables of a master table: TableId the child table, ColumnId its key column towards the master.
CREATE TABLE syssubtable (
  id integer PRIMARY KEY, masterid integer NOT NULL, tableid integer NOT NULL, dispname varchar(50),
  columnid integer DEFAULT 0, fullname varchar(100) DEFAULT '', ones integer DEFAULT 0, notsave integer DEFAULT 0,
  isdel varchar(10) DEFAULT '', filter varchar(500), sortid integer DEFAULT 0);

-- A user's own columns of a table: order, shown in the list, shown in the search bar.
CREATE TABLE sysusercol (
  userid integer NOT NULL, tableid integer NOT NULL, colid integer NOT NULL, sortid integer DEFAULT 0,
  islist integer DEFAULT 1, issearch integer DEFAULT 0, PRIMARY KEY (userid, tableid, colid));

-- Last values entered by a user for columns marked DefLast.
CREATE TABLE sysdeflast (
  id integer PRIMARY KEY, cid integer, userid integer, tableid integer, columnid integer, deflast varchar(4000));

CREATE TABLE defarea (
  id integer PRIMARY KEY, cid integer NOT NULL, code varchar(20) NOT NULL, name varchar(50));

CREATE TABLE defsupply (
  id integer PRIMARY KEY, cid integer NOT NULL, code varchar(20) NOT NULL, name varchar(100) NOT NULL,
  areaid integer REFERENCES defarea(id), tel varchar(50), status integer DEFAULT 1,
  createid integer, createtime timestamp, modifyid integer, modifytime timestamp, isdel integer DEFAULT 0);

-- ---------------------------------------------------------------- procedures
-- Sub-tables of table p3 (p1 user, p2 record; a filter, when set, is a condition on the master record).
CREATE FUNCTION syssubtable_get(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT s.tableid, s.dispname, s.columnid, s.fullname, s.ones, s.notsave, s.isdel, s.filter
    FROM syssubtable s WHERE s.masterid = p3 ORDER BY s.sortid, s.id;
END $$;

-- The user's saved columns of a table.
CREATE FUNCTION sysusercol_get(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT u.colid, u.sortid, u.islist, u.issearch FROM sysusercol u
    WHERE u.userid = p1 AND u.tableid = p2 ORDER BY u.sortid, u.colid;
END $$;

-- Columns of table p2 that take part for record p3: those with an input filter (InputType Others).
CREATE FUNCTION getothers(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT c.id FROM syscolumn c WHERE c.tableid = p2 AND (c.inputtype & 64) > 0 ORDER BY c.id;
END $$;

-- Submit / unsubmit a supplier (p1 id, p2 the confirmations so far): status 1 未审核 <-> 2 已审核.
-- Refusals are raised as raise_application_error(-20000, ...) would be: an error, no question.
CREATE FUNCTION defsupply_submit(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF (SELECT status FROM defsupply WHERE id = p1) = 2 THEN RAISE EXCEPTION 'ORA-20000: 该供应商已审核'; END IF;
  UPDATE defsupply SET status = 2 WHERE id = p1;
END $$;
CREATE FUNCTION defsupply_unsubmit(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF (SELECT status FROM defsupply WHERE id = p1) <> 2 THEN RAISE EXCEPTION 'ORA-20000: 该供应商未审核'; END IF;
  UPDATE defsupply SET status = 1 WHERE id = p1;
END $$;

-- ---------------------------------------------------------------- seed: the supplier list
-- Menu: 系统设置 (102) - 供应商资料 - 供应商列表.
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (1029, 102, 'G_SUPPLY', '供应商资料', '', 3, '1000209', 0, '', 0, 9),
  (10291, 1029, 'DEFSUPPLY', '供应商列表', 'table', 4, '100020901', 2, '', 1020, 1);

-- Status 20: a document's state; 2 (已审核) is the submitted value (StatusDtId 2002).
INSERT INTO sysstatus(id, statusname, cid) VALUES (20, '审核状态', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (2001, 20, 1, '未审核', -16777216), (2002, 20, 2, '已审核', -16776961);

-- Table 1021 DEFAREA (the foreign table): Search only. Its code is unique and upper-case (PermisType
-- 2655 = 95 + Unique 512 + Letter 2048), so a search on an area also matches the code.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, sortcol) VALUES
  (1021, 'DEFAREA', '区域', 'DEFAREA', 102103, 1, 102102, 'CODE');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (102101, 1021, 'ID',   '编号',   'DEFAREA.ID',   0,  1, 2, 1, '编号', 60, 1),
  (102102, 1021, 'CODE', '区域编码', 'DEFAREA.CODE', 2655, 2, 2, 1, '区域编码', 80, 2),
  (102103, 1021, 'NAME', '区域名称', 'DEFAREA.NAME', 95, 2, 2, 1, '区域名称', 120, 3);

-- Table 1020 DEFSUPPLY: Search+Insert+Update+Delete+Submit+Unsubmit+Export = 761; the status column limits
-- editing once submitted (SubmitLimit). NAME is required (PropType 32); AREAID a foreign key to 1021.
-- Subs 1: the edit form has sub-table pages (syssubtable, below).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol,
  recycle, submit, unsubmit, statuscolid, statusdtid, submitlimit, submittext, subs) VALUES
  (1020, 'DEFSUPPLY', '供应商', 'DEFSUPPLY', 102003, 761, 102002, 1, 'CODE',
   '', 'defsupply_submit', 'defsupply_unsubmit', 102006, 2002, 1, '审核', 1);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, statusid, proptype,
  controltype, datatype, labeltext, colwidth, sortid) VALUES
  (102001, 1020, 'ID',     '编号',     'DEFSUPPLY.ID',     0,    0,  1,  0,  0, 2,  1,  '编号',     60,  1),
  (102002, 1020, 'CODE',   '供应商编码', 'DEFSUPPLY.CODE',   0,    95, 2,  0,  0, 2,  1,  '供应商编码', 100, 2),
  (102003, 1020, 'NAME',   '供应商名称', 'DEFSUPPLY.NAME',   0,    95, 2,  0,  32, 2, 1,  '供应商名称', 200, 3),
  (102004, 1020, 'AREAID', '区域',     'DEFSUPPLY.AREAID', 1021, 95, 4,  0,  0, 2,  1,  '区域',     100, 4),
  (102005, 1020, 'TEL',    '电话',     'DEFSUPPLY.TEL',    0,    95, 2,  0,  0, 2,  1,  '电话',     120, 5),
  (102006, 1020, 'STATUS', '状态',     'DEFSUPPLY.STATUS', 0,    81, 32, 20, 0, 16, 32, '状态',     80,  6);

INSERT INTO defarea(id, cid, code, name) VALUES (1, 1, 'A01', '华东'), (2, 1, 'A02', '华南'), (3, 1, 'A03', '华北');
INSERT INTO defsupply(id, cid, code, name, areaid, tel, status) VALUES
  (1, 1, 'S001', '上海纺织厂', 1, '021-1111', 2),
  (2, 1, 'S002', '广州制衣厂', 2, '020-2222', 1),
  (3, 1, 'S003', '北京布业',   3, '010-3333', 1),
  (4, 1, 'S004', '杭州丝绸',   1, '0571-4444', 1);

-- 2007: the page sizes a list offers (the first one is where it starts).
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES (1, 2007, '列表分页行数', '20,50,100,1000', 0);

-- ---------------------------------------------------------------- seed: the supplier's contacts
-- Table 1022 DEFSUPPLYCT, a sub-table of the supplier (its MASTERID column 102202 points at the
-- record): a grid page of the edit form whose rows BatchEdit sets in one go. Search+Insert+Update+
-- Delete = 57; NAME and TEL are shown and edited in the grid (PermisType 127 = 95 + ListEdit 32).
CREATE TABLE defsupplyct (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES defsupply(id) ON DELETE CASCADE,
  name varchar(50), tel varchar(50), createid integer, createtime timestamp, modifyid integer, modifytime timestamp);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (1022, 'DEFSUPPLYCT', '联系人', 'DEFSUPPLYCT', 102203, 57, 102201, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (102201, 1022, 'ID',       '编号',   'DEFSUPPLYCT.ID',       0,    0,   1, 2, 1, '编号',   60,  1),
  (102202, 1022, 'MASTERID', '供应商', 'DEFSUPPLYCT.MASTERID', 1020, 0,   4, 2, 1, '供应商', 100, 2),
  (102203, 1022, 'NAME',     '联系人', 'DEFSUPPLYCT.NAME',     0,    127, 2, 2, 1, '联系人', 100, 3),
  (102204, 1022, 'TEL',      '电话',   'DEFSUPPLYCT.TEL',      0,    127, 2, 2, 1, '电话',   120, 4);
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (1, 1020, 1022, '联系人', 102202, 'DEFSUPPLYCT.MASTERID', 1);
INSERT INTO defsupplyct(id, cid, masterid, name, tel) VALUES
  (1, 1, 4, '张三', '0571-1001'), (2, 1, 4, '李四', '0571-1002');
