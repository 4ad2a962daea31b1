-- Administration and tool forms: company settings (UserAdmin), change password,
-- permissions (Permis), SQL tool (UserTool), API list (APITest), workflow console (FlowConsole),
-- export list (SysExport). Loaded after schema.sql and seed.sql.

-- ---------------------------------------------------------------- company settings (UserAdmin)
ALTER TABLE syscompany
  ADD COLUMN loginset integer DEFAULT 0, ADD COLUMN ding1_path varchar(200), ADD COLUMN ding2_path varchar(200),
  ADD COLUMN loginbg varchar(200), ADD COLUMN loginbg_path varchar(200), ADD COLUMN logintxt varchar(200),
  ADD COLUMN loginxy varchar(50), ADD COLUMN loginbgtel varchar(200), ADD COLUMN loginbgtel_path varchar(200),
  ADD COLUMN logintxttel varchar(200), ADD COLUMN loginbgpad varchar(200), ADD COLUMN loginbgpad_path varchar(200),
  ADD COLUMN logintxtpad varchar(200);

-- Builder.AddLog2 writes id (get_seq), source and createid too.
ALTER TABLE syslog ADD COLUMN source varchar(100), ADD COLUMN createid integer;
CREATE SEQUENCE IF NOT EXISTS seq_all START 100000;
CREATE OR REPLACE FUNCTION get_seq(p1 text) RETURNS integer LANGUAGE sql AS $$ SELECT nextval('seq_all')::integer $$;

-- ---------------------------------------------------------------- API list (APITest)
CREATE TABLE systableapi (
  id integer PRIMARY KEY, apicode varchar(50) NOT NULL, apiname varchar(100), apitest varchar(4000));
INSERT INTO systableapi(id, apicode, apiname, apitest) VALUES
  (1, 'eboss.goods.get', '商品查询', '{"appid":"APPID","appkey":"APPKEY","method":"eboss.goods.get","code":""}'),
  (2, 'eboss.stock.get', '库存查询', '{"appid":"APPID","appkey":"APPKEY","method":"eboss.stock.get","store":""}'),
  (3, 'wscapi', '微商城接口', '{"appid":"APPID","appkey":"APPKEY"}');

-- ---------------------------------------------------------------- export list (SysExport, table 602)
CREATE TABLE sysexport (
  id serial PRIMARY KEY, cid integer, tableid integer, createid integer, filename varchar(300),
  filememo varchar(500), rowsnum integer DEFAULT 0, createtime timestamp DEFAULT localtimestamp(0));

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (602, 'SYSEXPORT', '导出记录', 'SYSEXPORT', 60203, 1, 60206, 0, 'CREATETIME DESC'),
  -- UserTool's company-list field MASTERID (a comma list of company ids).
  (1939, 'SYSTOOL', '系统工具', 'SYSCOMPANY', 0, 1, 0, 1, '');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (60201, 602, 'ID',         '编号',   'SYSEXPORT.ID',         0,  1, 2, 1, '编号',   60, 1),
  (60202, 602, 'TABLEID',    '表',     'SYSEXPORT.TABLEID',    0,  1, 2, 1, '表',     60, 2),
  (60203, 602, 'FILENAME',   '文件',   'SYSEXPORT.FILENAME',   48, 2, 2, 1, '文件',   260, 3),
  (60204, 602, 'FILEMEMO',   '条件',   'SYSEXPORT.FILEMEMO',   48, 2, 2, 1, '条件',   200, 4),
  (60205, 602, 'ROWSNUM',    '行数',   'SYSEXPORT.ROWSNUM',    48, 2, 2, 1, '行数',   60, 5),
  (60206, 602, 'CREATETIME', '时间',   'SYSEXPORT.CREATETIME', 48, 2, 2, 1, '时间',   130, 6),
  (60207, 602, 'CREATEID',   '导出人', 'SYSEXPORT.CREATEID',   0,  1, 2, 1, '导出人', 60, 7),
  (193901, 1939, 'MASTERID', '公司',   'SYSTOOL.MASTERID',     95, 2, 2, 1, '公司',   300, 1);

-- ---------------------------------------------------------------- menu items of the forms
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10212, 1021, 'USERADMIN', '公司设置', 'changepswd', 4, '100020102', 1, 'UserAdmin', 0, 2),
  (10213, 1021, 'USERTOOL',  '系统工具', 'others',     4, '100020103', 1, 'UserTool', 0, 3),
  (10214, 1021, 'APITEST',   '接口测试', 'web',        4, '100020104', 1, 'APITest', 0, 4),
  (10220, 1021, 'WEBPAGE',   '网页',     'web',        4, '100020120', 1, '$URL$/page.html', 0, 20);

-- ---------------------------------------------------------------- workflow (FlowEngine / FlowConsole)
-- A definition's nodes and the links between them; a run of a document through it and the run's
-- steps. StepType: 1 new, 2 todo, 4 hang, 8 next (sent on), 16 back. SyncType: 0 one next node only,
-- 1 several freely, 2 several that must go together.
CREATE TABLE flowdef (id integer PRIMARY KEY, cid integer, flowtypeid integer DEFAULT 0, defname varchar(100),
  remark varchar(500) DEFAULT '', ver integer DEFAULT 1);
CREATE TABLE flownode (id integer PRIMARY KEY, masterid integer NOT NULL REFERENCES flowdef(id), nodeno integer,
  nodename varchar(100), canend integer DEFAULT 0, synctype integer DEFAULT 0, mustmerg integer DEFAULT 0,
  backtype integer DEFAULT 0, userfilter integer DEFAULT 0, userselect integer DEFAULT 0, toptype integer DEFAULT 0,
  canedittop integer DEFAULT 0, signtype integer DEFAULT 0, signdisptype integer DEFAULT 0, canskip integer DEFAULT 0,
  procnext varchar(100) DEFAULT '', procback varchar(100) DEFAULT '', procfetch varchar(100) DEFAULT '',
  filter varchar(500) DEFAULT '', topid integer, allids varchar(500) DEFAULT '');
CREATE TABLE flowlink (id integer PRIMARY KEY, flowid integer NOT NULL REFERENCES flowdef(id),
  masterid integer NOT NULL REFERENCES flownode(id), nextid integer NOT NULL REFERENCES flownode(id),
  cond varchar(500) DEFAULT '');
-- Which table's documents go through which flow.
CREATE TABLE flowtable (id serial PRIMARY KEY, cid integer, tableid integer, flowid integer REFERENCES flowdef(id));
CREATE TABLE flowrun (id integer PRIMARY KEY, cid integer, docid integer, tableid integer, flowid integer,
  runname varchar(100), userid integer, datebeg timestamp DEFAULT localtimestamp(0), dateend timestamp,
  pid integer DEFAULT 0, status integer DEFAULT 1, ver integer DEFAULT 1);
CREATE TABLE flowrunstep (id integer PRIMARY KEY, masterid integer NOT NULL REFERENCES flowrun(id), stepno integer,
  nodeid integer, userid integer, istop integer DEFAULT 1, datebeg timestamp DEFAULT localtimestamp(0),
  dateend timestamp, steptype integer DEFAULT 1, canfetch integer DEFAULT 0, memo varchar(500) DEFAULT '',
  loaded integer DEFAULT 0);

-- The user's new steps of the run become todo (the user has it in hand).
CREATE FUNCTION flowrunstep_todo(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE flowrunstep SET steptype = 2 WHERE masterid = p1 AND userid = p2 AND steptype = 1;
END $$;

CREATE FUNCTION flowrun_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT r.id, r.docid, r.tableid, t.realtable, r.flowid, r.runname, r.userid, r.datebeg, r.dateend,
    r.pid, r.status, r.ver FROM flowrun r LEFT JOIN systable t ON t.id = r.tableid WHERE r.id = p1;
END $$;

CREATE FUNCTION flowdef_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT d.id, d.flowtypeid, d.defname, d.remark, d.ver FROM flowdef d WHERE d.id = p1;
END $$;

CREATE FUNCTION flowrunstep_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT s.id, s.masterid, s.stepno, s.nodeid, s.userid, u.username, s.istop, s.datebeg, s.dateend,
    s.steptype, s.canfetch FROM flowrunstep s LEFT JOIN sysuser u ON u.id = s.userid WHERE s.masterid = p1 ORDER BY s.stepno, s.id;
END $$;

CREATE FUNCTION flownode_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT n.* FROM flownode n WHERE n.masterid = p1 ORDER BY n.nodeno;
END $$;

-- Links of a flow: source node (MasterId, Prev) and next node (NextId, Next), with its condition.
CREATE FUNCTION flowlink_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT l.id, l.masterid, a.nodename prev, l.nextid, b.nodename "next", l.cond FROM flowlink l
    JOIN flownode a ON a.id = l.masterid JOIN flownode b ON b.id = l.nextid WHERE l.flowid = p1 ORDER BY l.id;
END $$;

-- 1 when the run's document meets the condition (SQL on the document's table), else 0. p2 is the key column.
CREATE FUNCTION flow_getdata(p1 integer, p2 text, p3 text, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_table text; v_doc integer; v_n integer;
BEGIN
  SELECT t.realtable, r.docid INTO v_table, v_doc FROM flowrun r JOIN systable t ON t.id = r.tableid WHERE r.id = p1;
  EXECUTE format('SELECT count(1) FROM %I WHERE %I = $1 AND (%s)', lower(v_table), lower(p2), p3) INTO v_n USING v_doc;
  r_out := CASE WHEN v_n > 0 THEN '1' ELSE '0' END;
END $$;

-- Who may take a node: its user filter, the default main handler's name, the handlers' ids and names.
CREATE FUNCTION flownode_getfilter(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT n.filter, coalesce(t.username, '') topname, n.allids allsql,
    coalesce((SELECT string_agg(u.username, ',' ORDER BY u.id) FROM sysuser u
              WHERE u.id::text = ANY (string_to_array(n.allids, ','))), '') allname
    FROM flownode n LEFT JOIN sysuser t ON t.id = n.topid WHERE n.id = p2;
END $$;

-- The console has opened the step.
CREATE FUNCTION flowrun_load(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE flowrunstep SET loaded = 1 WHERE id = p1;
END $$;

-- 1 when the next node p2 of step p1 already has an open step of this run (a parallel branch
-- merges there), else 0.
CREATE FUNCTION flowrun_ismerg(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT CASE WHEN count(1) > 0 THEN '1' ELSE '0' END INTO r_out FROM flowrunstep s JOIN flowrunstep c ON c.id = p1
    WHERE s.masterid = c.masterid AND s.nodeid = p2 AND s.steptype IN (1, 2, 4);
END $$;

-- The step is done: sent on, with the handler's note.
CREATE FUNCTION flowrun_done(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE flowrunstep SET steptype = 8, dateend = localtimestamp(0), memo = coalesce(p2, '') WHERE id = p1 AND steptype IN (1, 2, 4);
  IF NOT FOUND THEN RAISE EXCEPTION '流程步骤已办理或不存在'; END IF;
END $$;

-- Demo: customer documents (table 1001) go through 客户审批: 申请 -> 主管审批 (active customer)
-- or 经理审批 (stopped customer); both may be chosen together (SyncType 2), either may end it.
INSERT INTO flowdef(id, cid, defname, ver) VALUES (1, 1, '客户审批', 1);
INSERT INTO flownode(id, masterid, nodeno, nodename, canend, synctype, backtype, topid, allids) VALUES
  (11, 1, 1, '申请', 0, 2, 0, 1, '1'),
  (12, 1, 2, '主管审批', 1, 0, 5, 1, '1'),
  (13, 1, 3, '经理审批', 1, 0, 1, 1, '1');
INSERT INTO flowlink(id, flowid, masterid, nextid, cond) VALUES
  (101, 1, 11, 12, 'status=1'), (102, 1, 11, 13, 'status=0'), (103, 1, 12, 13, '');
-- (No FLOWTABLE row for 1001: that would put the shared customer list and edit form under the flow.)
-- Customer 1 is on its way: run 1, step 1 (申请) new for user 1.
INSERT INTO flowrun(id, cid, docid, tableid, flowid, runname, userid, status) VALUES (1, 1, 1, 1001, 1, '系统管理员', 1, 1);
INSERT INTO flowrunstep(id, masterid, stepno, nodeid, userid, istop, steptype) VALUES (1, 1, 1, 11, 1, 1, 1);

-- ---------------------------------------------------------------- permissions (Permis)
-- Grants: an organ (OrganType 1 user, 2 role) may do ActionType (bits of ActionType) on a module.
-- A user also has what the roles it belongs to have.
CREATE TABLE sysrole (id integer PRIMARY KEY, cid integer NOT NULL, code varchar(20), name varchar(50), isdel integer DEFAULT 0);
CREATE TABLE sysroleuser (roleid integer NOT NULL REFERENCES sysrole(id), userid integer NOT NULL, PRIMARY KEY (roleid, userid));
CREATE TABLE syspermis (organid integer NOT NULL, organtype integer NOT NULL, moduleid integer NOT NULL,
  actiontype integer NOT NULL DEFAULT 0, PRIMARY KEY (organid, organtype, moduleid));
-- Users and roles in one list (the copy target selector, table 538); role ids are kept apart from user ids.
CREATE VIEW sysorgview AS
  SELECT u.id, u.cid, '用户'::varchar(10) orgtype, u.usercode code, u.username name FROM sysuser u WHERE u.isdel = 0
  UNION ALL SELECT r.id, r.cid, '角色'::varchar(10), r.code, r.name FROM sysrole r WHERE r.isdel = 0;

-- The company's modules for the permission grid: id, name, level, AllLevel, the actions it offers.
CREATE FUNCTION sysmodule_company(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT m.id, m.modulename, m.dispname, m.modulelevel, m.alllevel, m.actiontype
    FROM sysmodule m WHERE EXISTS (SELECT 1 FROM sysuser u WHERE u.id = p1 AND u.isdel = 0) ORDER BY m.alllevel;
END $$;

-- T0 the organ's own grants (module, actions); T1 what it has through its roles (a user's roles).
CREATE FUNCTION syspermis_get(p1 integer, p2 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT p.moduleid, p.actiontype FROM syspermis p WHERE p.organid = p1 AND p.organtype = p2 ORDER BY p.moduleid;
  OPEN r_out2 FOR SELECT p.moduleid, bit_or(p.actiontype) actiontype FROM syspermis p
    JOIN sysroleuser ru ON ru.roleid = p.organid AND p.organtype = 2
    WHERE p2 = 1 AND ru.userid = p1 GROUP BY p.moduleid ORDER BY p.moduleid;
END $$;

-- Saves the organ's grants for a comma list of modules and the matching comma list of action masks.
CREATE FUNCTION syspermis_set(p1 integer, p2 integer, p3 text, p4 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_ids text[] := string_to_array(p3, ','); v_acts text[] := string_to_array(p4, ',');
BEGIN
  IF coalesce(array_length(v_ids, 1), 0) <> coalesce(array_length(v_acts, 1), 0) THEN
    RAISE EXCEPTION '模块与权限的个数不一致';
  END IF;
  FOR i IN 1 .. coalesce(array_length(v_ids, 1), 0) LOOP
    INSERT INTO syspermis(organid, organtype, moduleid, actiontype) VALUES (p1, p2, v_ids[i]::integer, v_acts[i]::integer)
    ON CONFLICT (organid, organtype, moduleid) DO UPDATE SET actiontype = excluded.actiontype;
  END LOOP;
  DELETE FROM syspermis WHERE organid = p1 AND organtype = p2 AND actiontype = 0;
END $$;

-- Copies the organ's grants onto the users/roles whose ids the selector's SQL (p3) selects from
-- SYSORGVIEW; their own grants are replaced.
CREATE FUNCTION syspermis_copy(p1 integer, p2 integer, p3 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r record;
BEGIN
  FOR r IN EXECUTE format('SELECT o.id, CASE WHEN o.orgtype = %L THEN 2 ELSE 1 END otype FROM sysorgview o WHERE o.id IN (%s)', '角色', p3) LOOP
    CONTINUE WHEN r.id = p1 AND r.otype = p2;
    DELETE FROM syspermis WHERE organid = r.id AND organtype = r.otype;
    INSERT INTO syspermis(organid, organtype, moduleid, actiontype)
      SELECT r.id, r.otype, p.moduleid, p.actiontype FROM syspermis p WHERE p.organid = p1 AND p.organtype = p2;
  END LOOP;
END $$;

-- Users and roles (tables 530 SYSUSER, 531 SYSROLE, whose edit forms have the 授权 button that opens
-- Permis) and the module
-- table 532 whose columns are Permis's search fields.
INSERT INTO sysrole(id, cid, code, name) VALUES (1001, 1, 'R01', '店长'), (1002, 1, 'R02', '收银员');
INSERT INTO sysroleuser(roleid, userid) VALUES (1002, 1);
-- 收银员 may search and export the customer list (1 + 512).
INSERT INTO syspermis(organid, organtype, moduleid, actiontype) VALUES (1002, 2, 10111, 513);
UPDATE sysmodule SET actiontype = 569 WHERE id IN (10111, 10121, 20111);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (530, 'SYSUSER', '用户', 'SYSUSER', 53003, 7, 53002, 1, 'USERCODE'),
  (531, 'SYSROLE', '角色', 'SYSROLE', 53103, 7, 53102, 1, 'CODE'),
  (532, 'SYSMODULE', '模块', 'SYSMODULE', 53202, 1, 53204, 1, 'ALLLEVEL');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (53001, 530, 'ID',          '编号',   'SYSUSER.ID',            0,  1, 2, 1, '编号', 60, 1),
  (53002, 530, 'USERCODE',    '编码',   'SYSUSER.USERCODE',      95, 2, 2, 1, '编码', 80, 2),
  (53003, 530, 'USERNAME',    '名称',   'SYSUSER.USERNAME',      95, 2, 2, 1, '名称', 120, 3),
  (53101, 531, 'ID',          '编号',   'SYSROLE.ID',            0,  1, 2, 1, '编号', 60, 1),
  (53102, 531, 'CODE',        '编码',   'SYSROLE.CODE',          95, 2, 2, 1, '编码', 80, 2),
  (53103, 531, 'NAME',        '名称',   'SYSROLE.NAME',          95, 2, 2, 1, '名称', 120, 3),
  (53201, 532, 'PARENTID',    '上级',   'SYSMODULE.PARENTID',    95, 2, 2, 1, '上级', 100, 1),
  (53202, 532, 'DISPNAME',    '模块',   'SYSMODULE.DISPNAME',    95, 2, 2, 1, '模块', 100, 2),
  (53203, 532, 'ALLLEVEL',    '层级',   'SYSMODULE.ALLLEVEL',    95, 2, 2, 1, '层级', 100, 3),
  (53204, 532, 'MODULELEVEL', '级别',   'SYSMODULE.MODULELEVEL', 95, 2, 2, 1, '级别', 100, 4);

-- Next node p2 of step p1 gets new steps: the main handler p4 (a user id, or the name the console
-- shows when it was left as proposed; TopType p3: 0 chosen, 1 first, 2 last of the handlers) and each
-- other handler of the comma id list p5.
CREATE FUNCTION flowrun_next(p1 integer, p2 integer, p3 text, p4 text, p5 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_run integer; v_no integer; v_cid integer; v_top integer;
  v_all text[] := array_remove(string_to_array(coalesce(p5, ''), ','), '');
BEGIN
  SELECT s.masterid, s.stepno, r.cid INTO v_run, v_no, v_cid FROM flowrunstep s JOIN flowrun r ON r.id = s.masterid WHERE s.id = p1;
  IF v_run IS NULL THEN RAISE EXCEPTION '流程步骤不存在'; END IF;
  IF coalesce(p4, '') ~ '^[0-9]+$' THEN v_top := p4::integer;
  ELSIF coalesce(p4, '') <> '' THEN
    SELECT u.id INTO v_top FROM sysuser u WHERE u.cid = v_cid AND u.isdel = 0 AND (u.username = p4 OR u.usercode = p4) ORDER BY u.id LIMIT 1;
  ELSIF coalesce(array_length(v_all, 1), 0) > 0 THEN
    v_top := (CASE WHEN p3 = '2' THEN v_all[array_length(v_all, 1)] ELSE v_all[1] END)::integer;
  END IF;
  IF v_top IS NULL THEN RAISE EXCEPTION '请选择下一步的主办人'; END IF;
  INSERT INTO flowrunstep(id, masterid, stepno, nodeid, userid, istop, steptype)
    SELECT (SELECT coalesce(max(id), 0) + 1 FROM flowrunstep), v_run, v_no + 1, p2, v_top, 1, 1;
  INSERT INTO flowrunstep(id, masterid, stepno, nodeid, userid, istop, steptype)
    SELECT (SELECT coalesce(max(id), 0) FROM flowrunstep) + row_number() OVER (ORDER BY u), v_run, v_no + 1, p2, u::integer, 0, 1
    FROM unnest(v_all) u WHERE u::integer <> v_top;
END $$;

-- New steps after step p1 on nodes that may be skipped are passed on at once (p2 unused here).
CREATE FUNCTION flowrun_skip(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE flowrunstep s SET steptype = 8, dateend = localtimestamp(0), memo = '跳过'
    FROM flowrunstep c, flownode n WHERE c.id = p1 AND s.masterid = c.masterid AND s.stepno > c.stepno
      AND s.steptype = 1 AND n.id = s.nodeid AND n.canskip = 1;
END $$;

-- The run of step p1 is finished.
CREATE FUNCTION flowrun_finish(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE flowrun r SET status = 2, dateend = localtimestamp(0) FROM flowrunstep s WHERE s.id = p1 AND r.id = s.masterid;
END $$;

-- Table 371 FLOWRUN: the workflow form (DataEdit) whose sub-item is the console FlowConsole; table
-- 537 the user list its handler fields pick from.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (371, 'FLOWRUN', '工作流', 'FLOWRUN', 37102, 1, 37101, 1, 'ID'),
  (537, 'SYSUSERS', '用户', 'SYSUSER', 53702, 1, 53701, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (37101, 371, 'ID',       '编号',   'FLOWRUN.ID',       0,  1,  2, 1, '编号', 60, 1, ''),
  (37102, 371, 'RUNNAME',  '发起人', 'FLOWRUN.RUNNAME',  95, 2,  2, 1, '发起人', 120, 2, ''),
  (37103, 371, 'STATUS',   '状态',   'FLOWRUN.STATUS',   95, 2,  2, 1, '状态', 60, 3, ''),
  (37104, 371, 'CONSOLE',  '办理',   'FLOWRUN.CONSOLE',  95, 16, 2, 1, '办理', 300, 4, 'FlowConsole'),
  (53701, 537, 'ID',       '编号',   'SYSUSERS.ID',      0,  1,  2, 1, '编号', 60, 1, ''),
  (53702, 537, 'USERNAME', '用户',   'SYSUSERS.USERNAME', 95, 2, 2, 1, '用户', 120, 2, '');

-- ---------------------------------------------------------------- DECODE for the list export SQL
-- Builder's export SQL shows status and yes/no columns with Oracle's DECODE(value, search1,
-- result1, ..., [default]) (Column.StatusSql, Column.Decode). decode(...) with 1 to 8 pairs,
-- with and without a default, as a CASE over the pairs.
DO $$
DECLARE n int; i int; args text; body text;
BEGIN
  FOR n IN 1..8 LOOP
    args := 'v anycompatible'; body := 'SELECT CASE';
    FOR i IN 1..n LOOP
      args := args || ', s' || i || ' anycompatible, r' || i || ' text';
      body := body || ' WHEN v = s' || i || ' THEN r' || i;
    END LOOP;
    EXECUTE format('CREATE OR REPLACE FUNCTION decode(%s) RETURNS text LANGUAGE sql IMMUTABLE AS %L', args, body || ' END');
    EXECUTE format('CREATE OR REPLACE FUNCTION decode(%s, d text) RETURNS text LANGUAGE sql IMMUTABLE AS %L', args, body || ' ELSE d END');
  END LOOP;
END $$;

-- ---------------------------------------------------------------- the role list and its 授权 button
-- 角色 (module 10219, list of table 531; Search + Update); its edit form's 其他 menu has 授权
-- (InputType Others, ModifyDisp), whose Process Permis opens the role's grants. 复制给 in Permis
-- picks users and roles from table 538 (SYSORGVIEW).
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (10219, 1021, 'SYSROLE', '角色', 'table', 4, '100020119', 2, '', 531, 19);
UPDATE systable SET actiontype = 17 WHERE id = 531;
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (53104, 531, 'PERMIS', '授权', '', 4, 64, 2, 1, '授权', 0, 4, 'Permis');
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (538, 'SYSORGVIEW', '用户和角色', 'SYSORGVIEW', 53804, 1, 53803, 1, 'CODE');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (53801, 538, 'ID',      '编号', 'SYSORGVIEW.ID',      0,  1, 2, 1, '编号', 60, 1),
  (53802, 538, 'ORGTYPE', '类型', 'SYSORGVIEW.ORGTYPE', 95, 2, 2, 1, '类型', 60, 2),
  (53803, 538, 'CODE',    '编码', 'SYSORGVIEW.CODE',    95, 2, 2, 1, '编码', 80, 3),
  (53804, 538, 'NAME',    '名称', 'SYSORGVIEW.NAME',    95, 2, 2, 1, '名称', 120, 4);

-- ---------------------------------------------------------------- client versions (GetNewVer, FormMain.Upgrade)
-- The client versions the server has to give out; GetNewVer (query: the company code) answers the newest.
CREATE TABLE sysclientver (ver integer PRIMARY KEY, createtime timestamp DEFAULT localtimestamp(0));
CREATE FUNCTION api_getnewver(p1 text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT coalesce(max(v.ver), 0)::text INTO r_out FROM sysclientver v;
END $$;
