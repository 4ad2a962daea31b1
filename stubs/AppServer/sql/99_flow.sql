-- Workflow on a document table: with sysparm 2014 on, a table with a FLOWTABLE row gets 流程办理
-- instead of 提交/撤回 (Builder.List/EditForm). 费用单 (module 20141, table 9130 BUSFEE) goes through 费用审批:
-- 申请 -> 审批 (by 审批员, user 19; it may end the run, or send it back to the previous step or the first one).
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES (1, 2014, '启用工作流', '1', 0);
CREATE TABLE busfee (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), amount numeric(14,2) DEFAULT 0,
  memo varchar(200) DEFAULT '', status integer DEFAULT 1);
INSERT INTO busfee(id, cid, billno, amount, memo, status) VALUES
  (1, 1, 'FY0001', 360, '差旅费', 1), (2, 1, 'FY0002', 80, '办公用品', 2), (3, 1, 'FY0003', 1200, '培训费', 1);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9130, 'BUSFEE', '费用单', 'BUSFEE', 913002, 17, 913001, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (913001, 9130, 'ID', '编号', 'BUSFEE.ID', 0, 1, 2, 1, '编号', 60, 1),
  (913002, 9130, 'BILLNO', '单号', 'BUSFEE.BILLNO', 95, 2, 2, 1, '单号', 100, 2),
  (913003, 9130, 'AMOUNT', '金额', 'BUSFEE.AMOUNT', 95, 2, 2, 2, '金额', 80, 3),
  (913004, 9130, 'MEMO', '事由', 'BUSFEE.MEMO', 95, 2, 2, 1, '事由', 160, 4),
  (913005, 9130, 'STATUS', '状态', 'BUSFEE.STATUS', 80, 2, 2, 1, '状态', 60, 5);
UPDATE syscolumn SET "precision" = 2 WHERE id = 913003; -- 金额 in yuan and fen, as the other amounts
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (2014, 201, 'G_FEE', '费用', '', 3, '2000104', 0, '', 0, 4),
  (20141, 2014, 'BUSFEE', '费用单', 'table', 4, '200010401', 2, '', 9130, 1);
INSERT INTO flowdef(id, cid, defname, ver) VALUES (2, 1, '费用审批', 1);
INSERT INTO flownode(id, masterid, nodeno, nodename, canend, synctype, backtype, topid, allids) VALUES
  (21, 2, 1, '申请', 0, 0, 0, 1, '1'),
  (22, 2, 2, '审批', 1, 0, 3, 19, '19');
INSERT INTO flowlink(id, flowid, masterid, nextid, cond) VALUES (201, 2, 21, 22, '');
INSERT INTO flowtable(cid, tableid, flowid) VALUES (1, 9130, 2);
-- The approver (审批 goes to them unless the applicant picks another handler); users' ids are none of the
-- stores' ids 2 and 3, as both come from one sequence on the real server.
INSERT INTO sysuser(id, cid, usercode, username, loginpswd, companycode, companyfname, token)
  SELECT 19, cid, '001', '审批员', loginpswd, companycode, companyfname, 'appsrv-token-000001-001' FROM sysuser WHERE id = 1;
-- FY0001 has no run yet; FY0002 went through (user 1 applied and approved it, which ended the run); FY0003
-- waits for user 1's approval.
INSERT INTO flowrun(id, cid, docid, tableid, flowid, runname, userid, status, dateend) VALUES
  (2, 1, 2, 9130, 2, '系统管理员', 1, 2, localtimestamp(0)), (3, 1, 3, 9130, 2, '系统管理员', 1, 1, NULL);
INSERT INTO flowrunstep(id, masterid, stepno, nodeid, userid, istop, steptype, dateend, loaded) VALUES
  (2, 2, 1, 21, 1, 1, 8, localtimestamp(0), 1), (3, 2, 2, 22, 1, 1, 8, localtimestamp(0), 1),
  (4, 3, 1, 21, 1, 1, 8, localtimestamp(0), 1), (5, 3, 2, 22, 1, 1, 1, NULL, 0);
-- What a node's handler may do with a column of the document (Pers: 1 see, 2 edit): at 审批 the note.
CREATE TABLE flownodecol (nodeid integer NOT NULL REFERENCES flownode(id), colid integer NOT NULL, pers integer DEFAULT 1,
  PRIMARY KEY (nodeid, colid));
INSERT INTO flownodecol(nodeid, colid, pers) VALUES (22, 913004, 3);

-- The run of document p1 of table p2: its latest run, else a new one of the table's flow started by user p3,
-- whose first step (the flow's node 1) is the user's.
CREATE FUNCTION flowrun_create(p1 integer, p2 integer, p3 integer, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_run integer; v_flow integer;
BEGIN
  SELECT max(r.id) INTO v_run FROM flowrun r WHERE r.docid = p1 AND r.tableid = p2;
  IF v_run IS NULL THEN
    SELECT f.flowid INTO v_flow FROM flowtable f JOIN sysuser u ON u.cid = f.cid WHERE f.tableid = p2 AND u.id = p3;
    IF v_flow IS NULL THEN RAISE EXCEPTION '表 % 没有工作流', p2; END IF;
    SELECT coalesce(max(id), 0) + 1 INTO v_run FROM flowrun;
    INSERT INTO flowrun(id, cid, docid, tableid, flowid, runname, userid)
      SELECT v_run, u.cid, p1, p2, v_flow, u.username, p3 FROM sysuser u WHERE u.id = p3;
    INSERT INTO flowrunstep(id, masterid, stepno, nodeid, userid, istop, steptype)
      SELECT (SELECT coalesce(max(id), 0) + 1 FROM flowrunstep), v_run, 1, n.id, p3, 1, 1
      FROM flownode n WHERE n.masterid = v_flow AND n.nodeno = 1;
  END IF;
  r_out := v_run;
END $$;

-- For the edit form of document p2 of table p1 and user p3: T0 the run (0 when none), the node it is at and
-- the user's step type there (0 when the step isn't the user's); T1 what that node lets do with the columns.
CREATE FUNCTION flowrun_getcolpers(p1 integer, p2 integer, p3 integer, OUT r_out1 refcursor, OUT r_out2 refcursor)
  LANGUAGE plpgsql AS $$
DECLARE v_run integer := 0; v_node integer; v_no integer := 0; v_type integer := 0;
BEGIN
  SELECT r.id, n.id, n.nodeno, CASE WHEN s.userid = p3 THEN s.steptype ELSE 0 END INTO v_run, v_node, v_no, v_type
    FROM flowrun r JOIN flowrunstep s ON s.masterid = r.id JOIN flownode n ON n.id = s.nodeid
    WHERE r.tableid = p1 AND r.docid = p2 ORDER BY r.id DESC, s.stepno DESC, (s.userid = p3) DESC LIMIT 1;
  OPEN r_out1 FOR SELECT coalesce(v_run, 0) AS runid, coalesce(v_no, 0) AS nodeno, coalesce(v_type, 0) AS steptype;
  OPEN r_out2 FOR SELECT c.colid, c.pers FROM flownodecol c WHERE c.nodeid = v_node;
END $$;

-- 回退 of step p1 with the p2-th back type its node allows (in the order 1 previous step, 2 first step,
-- 4 any node p3 the run went through), note p4: the step is sent back, and the node gets a new step for
-- the user who handled it.
CREATE FUNCTION flowrun_back(p1 integer, p2 integer, p3 integer, p4 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v flowrunstep; v_bt integer; v_to flowrunstep;
BEGIN
  SELECT * INTO v FROM flowrunstep WHERE id = p1 AND steptype IN (1, 2, 4);
  IF v.id IS NULL THEN RAISE EXCEPTION '流程步骤已办理或不存在'; END IF;
  SELECT b INTO v_bt FROM unnest(ARRAY[1, 2, 4]) WITH ORDINALITY x(b, i), flownode n
    WHERE n.id = v.nodeid AND n.backtype & b > 0 ORDER BY i OFFSET p2 LIMIT 1;
  SELECT s.* INTO v_to FROM flowrunstep s JOIN flownode n ON n.id = s.nodeid
    WHERE s.masterid = v.masterid AND s.stepno < v.stepno AND s.istop = 1
      AND (v_bt = 1 AND s.stepno = v.stepno - 1 OR v_bt = 2 AND n.nodeno = 1 OR v_bt = 4 AND s.nodeid = p3)
    ORDER BY s.stepno DESC LIMIT 1;
  IF v_to.id IS NULL THEN RAISE EXCEPTION '找不到要退回的步骤'; END IF;
  UPDATE flowrunstep SET steptype = 16, dateend = localtimestamp(0), memo = coalesce(p4, '') WHERE id = p1;
  INSERT INTO flowrunstep(id, masterid, stepno, nodeid, userid, istop, steptype)
    SELECT (SELECT coalesce(max(id), 0) + 1 FROM flowrunstep), v.masterid, v.stepno + 1, v_to.nodeid, v_to.userid, 1, 1;
END $$;

-- 撤销上次提交 of step p1: while no handler of the next steps has opened them, they are taken away and the
-- step is the user's to do again.
CREATE FUNCTION flowrun_fetch(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v flowrunstep;
BEGIN
  SELECT * INTO v FROM flowrunstep WHERE id = p1 AND steptype IN (8, 16);
  IF v.id IS NULL THEN RAISE EXCEPTION '流程步骤未提交'; END IF;
  IF EXISTS (SELECT 1 FROM flowrunstep s WHERE s.masterid = v.masterid AND s.stepno > v.stepno AND (s.loaded = 1 OR s.steptype NOT IN (1, 2)))
  THEN RAISE EXCEPTION '下一步已在办理，不能撤销'; END IF;
  DELETE FROM flowrunstep WHERE masterid = v.masterid AND stepno > v.stepno;
  UPDATE flowrunstep SET steptype = 2, dateend = NULL, memo = '' WHERE id = p1;
END $$;

-- 撤销结束 of run p1: it is open again, and its last step is to do again.
CREATE FUNCTION flowrun_unsubmit(p1 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE flowrun SET status = 1, dateend = NULL WHERE id = p1 AND status = 2;
  IF NOT FOUND THEN RAISE EXCEPTION '流程未结束'; END IF;
  UPDATE flowrunstep SET steptype = 2, dateend = NULL
    WHERE masterid = p1 AND istop = 1 AND stepno = (SELECT max(stepno) FROM flowrunstep WHERE masterid = p1);
END $$;

-- The steps of run p1, as 80_admin.sql gives them, with CanFetch: a step sent on or back whose next steps no
-- handler has opened yet.
CREATE OR REPLACE FUNCTION flowrunstep_get(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT s.id, s.masterid, s.stepno, s.nodeid, s.userid, u.username, s.istop, s.datebeg, s.dateend,
    s.steptype, CASE WHEN s.steptype IN (8, 16) AND EXISTS (SELECT 1 FROM flowrunstep x WHERE x.masterid = s.masterid
      AND x.stepno > s.stepno) AND NOT EXISTS (SELECT 1 FROM flowrunstep x WHERE x.masterid = s.masterid
      AND x.stepno > s.stepno AND (x.loaded = 1 OR x.steptype NOT IN (1, 2))) THEN 1 ELSE 0 END AS canfetch
    FROM flowrunstep s LEFT JOIN sysuser u ON u.id = s.userid WHERE s.masterid = p1 ORDER BY s.stepno, s.id;
END $$;
