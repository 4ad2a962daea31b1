-- Edit-form actions any table may carry: on the supplier's edit form (table 1020)
-- 保存并记账 (SAVE_SUBMIT), 保存并继续 (SAVE_CONTINUE), 复制新增 (DOWHILE: the column's procedure
-- DEFSUPPLY_COPY(v_id, v_emit)), 记账并复制 (two procedures of the id, one after the other) and 网站
-- (OPENURL: the address in the column's memo); 打开连带模块
-- (SYSTABLE_OPENMOD) in the table list 550; 打开单据 (OPENMSG) in the list of messages received;
-- 全矩阵 (BUSDTREFMATRIX) on the purchase's edit form and 加载全部款 (BUSRATION_GETALL) on the
-- distribution's.

-- ---------------------------------------------------------------- a menu group for these lists
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (25001, 200, 'BUSIN_TOOL', '单据工具', 'others', 2, '20025', 0, '', 0, 25),
  (25002, 25001, 'G_TOOL', '单据工具', '', 3, '2002501', 0, '', 0, 1),
  (25003, 25002, 'SYSTABLE', '表设计', 'table', 4, '200250101', 2, '', 550, 1),
  (25004, 25002, 'SYSMSGDT', '收到的消息', 'table', 4, '200250102', 2, '', 2501, 2);

-- ---------------------------------------------------------------- the supplier's edit form
-- The supplier's web site (the column's memo) is a setting of the data, as the user enters it.
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process, memo) VALUES
  (2500001, 1020, 'SAVE_SUBMIT',    '保存并记账', '', 4, 64, 2, 1, '保存并记账', 0, 20, 'SAVE_SUBMIT()', ''),
  (2500002, 1020, 'SAVE_CONTINUE',  '保存并继续', '', 4, 64, 2, 1, '保存并继续', 0, 21, 'SAVE_CONTINUE()', ''),
  (2500003, 1020, 'DEFSUPPLY_COPY', '复制新增',   '', 4, 64, 2, 1, '复制新增',   0, 22, 'DOWHILE()', ''),
  (2500004, 1020, 'OPENURL',        '网站',       '', 4, 64, 2, 1, '网站',       0, 23, 'OPENURL()', 'www.example.com'),
  (2500010, 1020, 'SUBMIT_COPY',    '记账并复制', '', 4, 64, 2, 1, '记账并复制', 0, 24, 'DEFSUPPLY_SUBMIT|DEFSUPPLY_COPY', '');

-- 记账 from the edit form runs the submit procedure in the block, with the id as a number.
CREATE FUNCTION defsupply_submit(p1 numeric, p2 text) RETURNS void LANGUAGE sql AS $$ SELECT defsupply_submit(p1::integer, p2) $$;

-- The steps of 记账并复制, each called with the supplier's id alone.
CREATE FUNCTION defsupply_submit(p1 numeric, OUT r_out text) LANGUAGE plpgsql AS $$ BEGIN PERFORM defsupply_submit(p1::integer, ''); END $$;
CREATE FUNCTION defsupply_copy(p1 numeric, OUT r_out text) LANGUAGE plpgsql AS $$ BEGIN PERFORM defsupply_copy(p1, ''); END $$;

-- 复制新增: a copy of supplier p1 under the next free code "<code>-n", not yet submitted, with its contacts.
CREATE FUNCTION defsupply_copy(p1 numeric, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_id integer; v_code varchar; n integer := 1;
BEGIN
  SELECT code INTO v_code FROM defsupply WHERE id = p1;
  IF v_code IS NULL THEN RAISE EXCEPTION 'ORA-20000: 供应商不存在'; END IF;
  WHILE EXISTS (SELECT 1 FROM defsupply WHERE code = v_code || '-' || n) LOOP n := n + 1; END LOOP;
  SELECT coalesce(max(id), 0) + 1 INTO v_id FROM defsupply;
  INSERT INTO defsupply(id, cid, code, name, areaid, tel, status)
    SELECT v_id, cid, v_code || '-' || n, name, areaid, tel, 1 FROM defsupply WHERE id = p1;
  INSERT INTO defsupplyct(id, cid, masterid, name, tel)
    SELECT (SELECT coalesce(max(id), 0) FROM defsupplyct) + row_number() OVER (ORDER BY c.id), c.cid, v_id, c.name, c.tel
    FROM defsupplyct c WHERE c.masterid = p1;
END $$;

-- ---------------------------------------------------------------- the table list 550
-- It opens each module over the table in the module editor (table 532), whose edit form reads the
-- module row under the company filter, as it does every table the client does not know as shared.
ALTER TABLE sysmodule ADD COLUMN IF NOT EXISTS cid integer DEFAULT 1;
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (2500005, 550, 'SYSTABLE_OPENMOD', '打开连带模块', '', 16, 64, 2, 1, '打开连带模块', 0, 20, 'SYSTABLE_OPENMOD()');

-- ---------------------------------------------------------------- messages about documents
-- A message may be about a document (TABLEID, DOCID); SYSMSGDT are its recipients, each with the
-- time they read it. The list 收到的消息 shows the user's own.
ALTER TABLE sysmsg ADD COLUMN IF NOT EXISTS tableid integer, ADD COLUMN IF NOT EXISTS docid integer;
CREATE TABLE sysmsgdt (id serial PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES sysmsg(id) ON DELETE CASCADE,
  userid integer NOT NULL, readtime timestamp);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, datafilter, sortcolid, isasc, sortcol) VALUES
  (2501, 'SYSMSGDT', '收到的消息', 'SYSMSGDT', 250102, 1, 'SYSMSGDT.USERID=$USERID$', 250101, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (250101, 2501, 'ID',       '编号', 'SYSMSGDT.ID',       0,   20, 1,  2, 1, '编号', 60, 1, ''),
  (250102, 2501, 'MASTERID', '消息', 'SYSMSGDT.MASTERID', 536, 84, 4,  2, 1, '消息', 200, 2, ''),
  (250103, 2501, 'READTIME', '阅读时间', 'SYSMSGDT.READTIME', 0, 84, 2, 32, 4, '阅读时间', 140, 3, ''),
  (250104, 2501, 'OPENMSG',  '打开单据', '',               0,   16, 64, 2, 1, '打开单据', 0, 4, 'OPENMSG()');

-- ---------------------------------------------------------------- purchase and distribution
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (2500006, 9001, 'BUSDTREFMATRIX',   '全矩阵',     '', 4, 64, 2, 1, '全矩阵',     0, 20, 'BUSDTREFMATRIX()'),
  (2500007, 9004, 'BUSRATION_GETALL', '加载全部款', '', 4, 64, 2, 1, '加载全部款', 0, 20, 'BUSRATION_GETALL()');
