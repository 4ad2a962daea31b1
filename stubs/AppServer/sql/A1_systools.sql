-- System tools, print templates and company administration: the menu rows and table metadata
-- that reach the handlers of Builder.SysTools.cs, Builder.EditPanels.cs, Builder.Scan.cs and Builder.MasterData.cs, and the tables and
-- procedures they call. Loaded after the numbered files.

-- ---------------------------------------------------------------- menu group
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (24001, 102, 'G_SYSADMIN', '系统管理', '', 3, '1000224', 0, '', 0, 24);

-- ---------------------------------------------------------------- 1. print templates (table 717)
-- The templates that 打印设置 lists: 其他 of the list has 模板预览 (the template on the document the list
-- was opened for), 模板设计器 and the two report designer downloads; 修改's 其他 has 定位数据集 and 模板设计器.
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (2400001, 717, 'PREVIEW', '模板预览',       '', 16, 64, 2, 1, '模板预览',       0, 8,  'SYSTEMPVIEW_PREVIEW()'),
  (2400002, 717, 'DATASET', '定位数据集',     '', 4,  64, 2, 1, '定位数据集',     0, 9,  'SYSTEMPVIEW_DATASET()'),
  (2400003, 717, 'DESIGN',  '模板设计器',     '', 20, 64, 2, 1, '模板设计器',     0, 10, 'SYSTEMPVIEW_DESIGN()'),
  (2400004, 717, 'RDLC',    '下载报表设计器', '', 16, 64, 2, 1, '下载报表设计器', 0, 11, 'SYSTEMPVIEW_RDLC()'),
  (2400005, 717, 'RDLCLP',  '下载报表设计器(LP)', '', 16, 64, 2, 1, '下载报表设计器(LP)', 0, 12, 'SYSTEMPVIEW_RDLCLP()');

-- The template of row p1 of the template list (a template's row id is its id times 10) for the designer
-- of user p2: the template's id, the name of the table it prints and its RDL. Only the user's company's
-- templates (or the shared ones of company 0).
CREATE FUNCTION gettempdesign(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM systempview v JOIN sysuser u ON u.id = p2 AND v.cid IN (u.cid, 0) WHERE v.id = p1) THEN
    RAISE EXCEPTION '模板 % 不存在', p1;
  END IF;
  OPEN r_out1 FOR SELECT v.tempid, t.tablename, v.pxml FROM systempview v LEFT JOIN systable t ON t.id = v.tableid WHERE v.id = p1;
END $$;

-- ---------------------------------------------------------------- 2. table scripts (table 550)
-- The table designer keeps the scripts 生成建表脚本 (CREATESQL()) makes from the table's metadata: the
-- create script and the alter script of what the database's table still lacks.
ALTER TABLE systable ADD COLUMN IF NOT EXISTS createsql text DEFAULT '', ADD COLUMN IF NOT EXISTS modifysql text DEFAULT '';
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, textrows, colspan, sortid, process) VALUES
  (2400006, 550, 'CREATESQL', '建表脚本', 'SYSTABLE.CREATESQL', 4, 2, 2, 1, '建表脚本', 300, 6, 3, 4, ''),
  (2400007, 550, 'MODIFYSQL', '改表脚本', 'SYSTABLE.MODIFYSQL', 4, 2, 2, 1, '改表脚本', 300, 6, 3, 5, ''),
  (2400008, 550, 'CREATESQL_DO', '生成建表脚本', '', 4, 64, 2, 1, '生成建表脚本', 0, 1, 1, 6, 'CREATESQL()');
UPDATE syscolumn SET rowspan = 6 WHERE id IN (2400006, 2400007); -- the scripts: multi-line boxes of their six rows
-- After the action the form reloads its record (SelectType Cascade), so the new scripts show.
UPDATE syscolumn SET selecttype = 2 WHERE id = 2400008;

-- What the database already has of table p1: the names of its columns, constraints and indexes, upper case.
CREATE FUNCTION systable_schema(p1 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR
    SELECT upper(c.column_name::text) AS name FROM information_schema.columns c
      WHERE c.table_schema = current_schema() AND c.table_name = lower(p1)
    UNION SELECT upper(k.constraint_name::text) FROM information_schema.table_constraints k
      WHERE k.table_schema = current_schema() AND k.table_name = lower(p1)
    UNION SELECT upper(i.indexname::text) FROM pg_indexes i
      WHERE i.schemaname = current_schema() AND i.tablename = lower(p1)
    ORDER BY 1;
END $$;

-- ---------------------------------------------------------------- 3. pictures and files by name
-- 款式 (module 24002, list of DEFSTYLE 327): 其他 - 批量导入图片 (IMAGE_IMP(), column IMAGE_STYLE: the key
-- column is STYLE) uploads pictures named <style>(n).jpg into the style's IMAGEn.
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (2400009, 327, 'IMAGE1', '图片', 'DEFSTYLE.IMAGE1', 16, 2, 2, 1, '图片', 160, 4, ''),
  (2400010, 327, 'IMAGE_STYLE', '批量导入图片', '', 16, 64, 2, 1, '批量导入图片', 0, 5, 'IMAGE_IMP()');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (24002, 24001, 'DEFSTYLE_IMG', '款式图片', 'table', 4, '100022401', 2, '', 327, 1);
-- A numbered picture <style>(n).jpg (n >= 2) goes into IMAGEn of the style's image table DEFSTYLEIMG.
ALTER TABLE defstyle ADD COLUMN image2 varchar(100), ADD COLUMN image2_path varchar(200),
  ADD COLUMN image3 varchar(100), ADD COLUMN image3_path varchar(200);
CREATE VIEW defstyleimg AS SELECT id AS styleid, cid, style, image2, image2_path, image3, image3_path FROM defstyle;
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2404, 'DEFSTYLEIMG', '款式图片', 'DEFSTYLEIMG', 240402, 1, 240401, 1, 'STYLEID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (240401, 2404, 'STYLEID', '编号', 'DEFSTYLEIMG.STYLEID', 0, 1, 2, 1, '编号', 60, 1),
  (240402, 2404, 'STYLE', '款号', 'DEFSTYLEIMG.STYLE', 16, 2, 2, 1, '款号', 100, 2),
  (240403, 2404, 'IMAGE2', '图片2', 'DEFSTYLEIMG.IMAGE2', 16, 2, 2, 1, '图片2', 160, 3),
  (240404, 2404, 'IMAGE3', '图片3', 'DEFSTYLEIMG.IMAGE3', 16, 2, 2, 1, '图片3', 160, 4);

-- Files of documents: 进货单 (9101) 其他 - 导入文件 (IMAGE_IMPDT(), its Memo the folder the files go to)
-- takes files named <document number>(n).ext; each is recorded against its document (Images_IMP), and
-- 单据文件 (module 24003, table 2403) lists them.
CREATE TABLE busfile (
  id serial PRIMARY KEY, cid integer NOT NULL, tableid integer NOT NULL, docid integer NOT NULL,
  docno varchar(50), filename varchar(200), filename_path varchar(300), qty integer DEFAULT 0,
  createtime timestamp DEFAULT localtimestamp(0));
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process, memo) VALUES
  (2400011, 9101, 'FILE_IMP', '导入文件', '', 16, 64, 2, 1, '导入文件', 0, 10, 'IMAGE_IMPDT()', 'BUSFILE');
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2403, 'BUSFILE', '单据文件', 'BUSFILE', 240303, 1, 240301, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (240301, 2403, 'ID', '编号', 'BUSFILE.ID', 0, 1, 2, 1, '编号', 60, 1),
  (240302, 2403, 'DOCNO', '单号', 'BUSFILE.DOCNO', 80, 2, 2, 1, '单号', 120, 2),
  (240303, 2403, 'FILENAME', '文件', 'BUSFILE.FILENAME', 80, 2, 2, 1, '文件', 200, 3),
  (240304, 2403, 'QTY', '数量', 'BUSFILE.QTY', 16, 2, 2, 1, '数量', 60, 4),
  (240305, 2403, 'CREATETIME', '时间', 'BUSFILE.CREATETIME', 16, 2, 32, 4, '时间', 140, 5);
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (24003, 24001, 'BUSFILE', '单据文件', 'table', 4, '100022402', 2, '', 2403, 2);

-- File p4 (stored as p5, count p6) uploaded by the action column p1 for company p2 and named after the
-- document p3: the document of the column's table whose number (the table's display key) is p3.
CREATE FUNCTION images_imp(p1 integer, p2 integer, p3 text, p4 text, p5 text, p6 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_table integer; v_real text; v_key text; v_doc integer;
BEGIN
  SELECT t.id, t.realtable, k.columnname INTO v_table, v_real, v_key
    FROM syscolumn c JOIN systable t ON t.id = c.tableid JOIN syscolumn k ON k.id = t.dispkey WHERE c.id = p1;
  IF v_table IS NULL THEN RAISE EXCEPTION '导入列 % 不存在', p1; END IF;
  EXECUTE format('SELECT max(id) FROM %I WHERE cid = $1 AND %I = $2', lower(v_real), lower(v_key)) INTO v_doc USING p2, p3;
  IF v_doc IS NULL THEN RAISE EXCEPTION '单据 % 不存在', p3; END IF;
  INSERT INTO busfile(cid, tableid, docid, docno, filename, filename_path, qty)
    VALUES (p2, v_table, v_doc, p3, p4, p5, coalesce(nullif(p6, ''), '0')::integer);
END $$;

-- ---------------------------------------------------------------- 4. roles, caches, currencies
-- 角色 (531) 其他 - 复制角色: the roles of another 账套 (company, by its code) into the user's company.
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (2400012, 531, 'ROLE_COPY', '复制角色', '', 16, 64, 2, 1, '复制角色', 0, 5, 'SYSROLE_COPY()');

-- A second 账套 with its own roles and their grants.
INSERT INTO syscompany(id, code, fname, name) VALUES (2, '000002', '示例商贸分公司', '分公司');
INSERT INTO sysrole(id, cid, code, name, isdel) VALUES
  (2001, 2, 'R01', '店长(分公司)', 0), (2002, 2, 'R03', '仓管', 0), (2003, 2, 'R04', '已停用', 1);
INSERT INTO syspermis(organid, organtype, moduleid, actiontype) VALUES
  (2001, 2, 10111, 569), (2001, 2, 20121, 1), (2002, 2, 20121, 17), (2003, 2, 10111, 1);

-- User p1 copies the roles of the company whose code is p2: a role whose code the user's company has
-- takes the source's name and grants, any other is added with its grants. Deleted roles stay behind.
CREATE FUNCTION sysrole_copy(p1 integer, p2 text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE v_cid integer; v_src integer; r record; v_id integer;
BEGIN
  SELECT u.cid INTO v_cid FROM sysuser u WHERE u.id = p1;
  SELECT c.id INTO v_src FROM syscompany c WHERE c.code = trim(p2);
  IF v_src IS NULL THEN RAISE EXCEPTION '账套 % 不存在', p2; END IF;
  IF v_src = v_cid THEN RAISE EXCEPTION '不能从本账套复制角色'; END IF;
  FOR r IN SELECT s.id, s.code, s.name FROM sysrole s WHERE s.cid = v_src AND s.isdel = 0 ORDER BY s.id LOOP
    SELECT t.id INTO v_id FROM sysrole t WHERE t.cid = v_cid AND t.code = r.code AND t.isdel = 0;
    IF v_id IS NULL THEN
      v_id := (SELECT coalesce(max(id), 0) + 1 FROM sysrole);
      INSERT INTO sysrole(id, cid, code, name) VALUES (v_id, v_cid, r.code, r.name);
    ELSE
      UPDATE sysrole SET name = r.name WHERE id = v_id;
    END IF;
    DELETE FROM syspermis WHERE organid = v_id AND organtype = 2;
    INSERT INTO syspermis(organid, organtype, moduleid, actiontype)
      SELECT v_id, 2, p.moduleid, p.actiontype FROM syspermis p WHERE p.organid = r.id AND p.organtype = 2;
  END LOOP;
END $$;

-- Request types CLEAR_REDIS / CLEAR_CRMREDIS (query: the company code): the real server drops the
-- company's cached data; this one keeps no cache, so it clears nothing, records the request and says so.
CREATE FUNCTION clear_cache(p_kind text, p_code text) RETURNS text LANGUAGE plpgsql AS $$
DECLARE v_cid integer;
BEGIN
  SELECT c.id INTO v_cid FROM syscompany c WHERE c.code = p_code;
  IF v_cid IS NULL THEN RAISE EXCEPTION '公司 % 不存在', p_code; END IF;
  INSERT INTO syslog(cid, userid, tableid, action, masterid, machine) VALUES (v_cid, 0, 0, p_kind, '应用服务器无缓存，未清除', '');
  RETURN '应用服务器无缓存，未清除';
END $$;
CREATE FUNCTION api_clear_redis(query text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN r_out := clear_cache('CLEAR_REDIS', query); END $$;
CREATE FUNCTION api_clear_crmredis(query text, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN r_out := clear_cache('CLEAR_CRMREDIS', query); END $$;

-- 币种 (module 24004, table 2402 DEFCURRENCY): 其他 - 获取汇率 (DEFCURRENCY_GET()) fetches each currency's rate
-- from the rate service (client settings RateApiUrl / RateApiKey): EXCHANGE to CNY, EXCHANGE2 from CNY.
CREATE TABLE defcurrency (
  id integer PRIMARY KEY, cid integer NOT NULL, ccode varchar(10) NOT NULL, cname varchar(50),
  exchange numeric(16,6) DEFAULT 0, exchange2 numeric(16,6) DEFAULT 0, isdel integer DEFAULT 0,
  modifytime timestamp DEFAULT localtimestamp(0));
INSERT INTO defcurrency(id, cid, ccode, cname, isdel) VALUES
  (1, 1, 'USD', '美元', 0), (2, 1, 'EUR', '欧元', 0), (3, 1, 'TWD', '新台币', 0), (4, 1, 'GBP', '英镑', 1);
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2402, 'DEFCURRENCY', '币种', 'DEFCURRENCY', 240203, 1, 240202, 1, 'CCODE');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (240201, 2402, 'ID', '编号', 'DEFCURRENCY.ID', 0, 1, 2, 1, '编号', 60, 1, ''),
  (240202, 2402, 'CCODE', '币种', 'DEFCURRENCY.CCODE', 80, 2, 2, 1, '币种', 80, 2, ''),
  (240203, 2402, 'CNAME', '名称', 'DEFCURRENCY.CNAME', 80, 2, 2, 1, '名称', 100, 3, ''),
  (240204, 2402, 'EXCHANGE', '汇率', 'DEFCURRENCY.EXCHANGE', 16, 2, 2, 2, '汇率', 100, 4, ''),
  (240205, 2402, 'EXCHANGE2', '反向汇率', 'DEFCURRENCY.EXCHANGE2', 16, 2, 2, 2, '反向汇率', 100, 5, ''),
  (240206, 2402, 'MODIFYTIME', '更新时间', 'DEFCURRENCY.MODIFYTIME', 16, 2, 32, 4, '更新时间', 140, 6, ''),
  (240207, 2402, 'RATE_GET', '获取汇率', '', 16, 64, 2, 1, '获取汇率', 0, 7, 'DEFCURRENCY_GET()');
UPDATE syscolumn SET "precision" = 4 WHERE id IN (240204, 240205); -- rates to four places
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (24004, 24001, 'DEFCURRENCY', '币种', 'table', 4, '100022403', 2, '', 2402, 3);

-- ---------------------------------------------------------------- 5. companies
-- 公司 (module 24005, table 2401 SYSCOMPANY) and 公司(全部) (module 24006, table 192 SYSCOMPANYALL, the
-- companies on their own servers): 注册码, 登录该公司 and 管理公司 are registration and company-login checks
-- (no request type here accepts a key, CheckLogin refuses); 修改公司ID renumbers a company (no = its id).
ALTER TABLE syscompany ADD COLUMN IF NOT EXISTS no integer, ADD COLUMN IF NOT EXISTS url varchar(200) DEFAULT '',
  ADD COLUMN IF NOT EXISTS companycode varchar(20) GENERATED ALWAYS AS (code) STORED;
INSERT INTO syscompany(id, code, fname, name) VALUES (3, '000003', '新建公司', '新建');
UPDATE syscompany SET no = id;
CREATE TABLE IF NOT EXISTS syscompanyall (
  id integer PRIMARY KEY, companycode varchar(20) NOT NULL, fname varchar(100), url varchar(200) DEFAULT '');
INSERT INTO syscompanyall(id, companycode, fname, url) VALUES
  (1, '000001', '示例商贸有限公司', '127.0.0.1:18080'), (2, '000002', '示例商贸分公司', '127.0.0.1:18080');

INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (2401, 'SYSCOMPANY', '公司', 'SYSCOMPANY', 240103, 1, 240101, 1, 'ID'),
  (192, 'SYSCOMPANYALL', '公司(全部)', 'SYSCOMPANYALL', 19203, 1, 19201, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (240101, 2401, 'ID', '编号', 'SYSCOMPANY.ID', 0, 1, 2, 1, '编号', 60, 1, ''),
  (240102, 2401, 'CODE', '公司编码', 'SYSCOMPANY.CODE', 80, 2, 2, 1, '公司编码', 80, 2, ''),
  (240103, 2401, 'FNAME', '公司名称', 'SYSCOMPANY.FNAME', 80, 2, 2, 1, '公司名称', 180, 3, ''),
  (240104, 2401, 'URL', '服务器', 'SYSCOMPANY.URL', 16, 2, 2, 1, '服务器', 140, 4, ''),
  (240105, 2401, 'REGCODE', '注册码', '', 16, 64, 2, 1, '注册码', 0, 5, 'SYSCOMPANY_REGCODE()'),
  (240106, 2401, 'LOGIN', '登录该公司', '', 16, 64, 2, 1, '登录该公司', 0, 6, 'SYSCOMPANY_LOGIN()'),
  (240107, 2401, 'ADMIN', '管理公司', '', 16, 64, 2, 1, '管理公司', 0, 7, 'SYSCOMPANY_ADMIN()'),
  (240108, 2401, 'EDITID', '修改公司ID', '', 16, 64, 2, 1, '修改公司ID', 0, 8, 'SYSCOMPANY_EDITID()'),
  (240109, 2401, 'CLEAR_REDIS', '清除缓存', '', 16, 64, 2, 1, '清除缓存', 0, 9, 'CLEAR_REDIS()'),
  (240110, 2401, 'CLEAR_CRMREDIS', '清除CRM缓存', '', 16, 64, 2, 1, '清除CRM缓存', 0, 10, 'CLEAR_CRMREDIS()'),
  (19201, 192, 'ID', '编号', 'SYSCOMPANYALL.ID', 0, 1, 2, 1, '编号', 60, 1, ''),
  (19202, 192, 'COMPANYCODE', '公司编码', 'SYSCOMPANYALL.COMPANYCODE', 80, 2, 2, 1, '公司编码', 80, 2, ''),
  (19203, 192, 'FNAME', '公司名称', 'SYSCOMPANYALL.FNAME', 80, 2, 2, 1, '公司名称', 180, 3, ''),
  (19204, 192, 'URL', '服务器', 'SYSCOMPANYALL.URL', 16, 2, 2, 1, '服务器', 140, 4, ''),
  (19233, 192, 'REGCODE', '注册码', '', 16, 64, 2, 1, '注册码', 0, 5, 'SYSCOMPANYALL_REGCODE()'),
  (19234, 192, 'LOGIN', '登录该公司', '', 16, 64, 2, 1, '登录该公司', 0, 6, 'SYSCOMPANYALL_LOGIN()'),
  (19235, 192, 'ADMIN', '管理公司', '', 16, 64, 2, 1, '管理公司', 0, 7, 'SYSCOMPANY_ADMIN()');
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (24005, 24001, 'SYSCOMPANY', '公司', 'table', 4, '100022404', 2, '', 2401, 4),
  (24006, 24001, 'SYSCOMPANYALL', '公司(全部)', 'table', 4, '100022405', 2, '', 192, 5);

-- The customer code is searched by an index of the name the table designer gives it (IX_<table>_<column>),
-- which the alter script then leaves out.
CREATE INDEX ix_defcustom_code ON defcustom (code);
