-- Stand-in for the application server's Oracle schema (not available): the system tables that the
-- client's startup, menu, list and edit code read, and one short PL/pgSQL function for each stored
-- procedure the startup path calls. Procedures take p1..pn and return a scalar in OUT r_out or their
-- result sets in OUT refcursors r_out1..r_outN, as the client's OracleProvider/HttpProvider expect.
-- Loaded fresh by start.sh (the database is dropped and created first).
CREATE EXTENSION IF NOT EXISTS orafce;

-- Oracle's || takes a NULL operand as '' (PostgreSQL's gives NULL): the Oracle stand-in writes || as |||.
CREATE FUNCTION oracat(a text, b text) RETURNS text IMMUTABLE LANGUAGE sql
  AS $$ SELECT CASE WHEN a IS NULL AND b IS NULL THEN NULL ELSE coalesce(a, '') || coalesce(b, '') END $$;
CREATE FUNCTION oracat(a text, b anynonarray) RETURNS text IMMUTABLE LANGUAGE sql AS $$ SELECT oracat(a, b::text) $$;
CREATE FUNCTION oracat(a anynonarray, b text) RETURNS text IMMUTABLE LANGUAGE sql AS $$ SELECT oracat(a::text, b) $$;
CREATE OPERATOR ||| (FUNCTION = oracat, LEFTARG = text, RIGHTARG = text);
CREATE OPERATOR ||| (FUNCTION = oracat, LEFTARG = text, RIGHTARG = anynonarray);
CREATE OPERATOR ||| (FUNCTION = oracat, LEFTARG = anynonarray, RIGHTARG = text);
-- Oracle's LIKE takes a number as its text: parmcode like '39%'.
CREATE FUNCTION oralike(a numeric, b text) RETURNS boolean IMMUTABLE LANGUAGE sql AS $$ SELECT a::text LIKE b $$;
CREATE OPERATOR ~~ (FUNCTION = oralike, LEFTARG = numeric, RIGHTARG = text);

-- ---------------------------------------------------------------- tables
CREATE TABLE syscompany (
  id integer PRIMARY KEY, code varchar(20) NOT NULL UNIQUE, fname varchar(100), name varchar(50),
  appkey varchar(100) DEFAULT '', copyright integer DEFAULT 2);

-- One row carries every column User(DataRow) in src/Common/User.cs reads, plus Token.
CREATE TABLE sysuser (
  id integer PRIMARY KEY, cid integer NOT NULL REFERENCES syscompany(id), usercode varchar(20) NOT NULL,
  username varchar(50), loginpswd varchar(200), empid integer DEFAULT 0, storeid integer DEFAULT 0,
  buyerid integer DEFAULT 0, companycode varchar(20), companyfname varchar(100), xe integer DEFAULT 0,
  accmonth integer DEFAULT 0, sourcetype varchar(10) DEFAULT 'WIN', posdis numeric(10,4) DEFAULT 1,
  userpara integer DEFAULT 0, mattype integer DEFAULT 0, appkey varchar(100) DEFAULT '',
  brands varchar(500) DEFAULT '', brands2 varchar(500) DEFAULT '', canoffpos integer DEFAULT 0,
  lang varchar(10) DEFAULT '', tradition integer DEFAULT 0, isadmin integer DEFAULT 0,
  listday integer DEFAULT 0, rptday integer DEFAULT 0, rptmon integer DEFAULT 0,
  token varchar(64), isdel integer DEFAULT 0, UNIQUE (cid, usercode));

-- AllLevel codes: top module 3 chars, its child 5, a menu group 7, a menu item 9.
CREATE TABLE sysmodule (
  id integer PRIMARY KEY, parentid integer DEFAULT 0, modulename varchar(50), dispname varchar(50),
  icon varchar(50) DEFAULT '', modulelevel integer, alllevel varchar(20) NOT NULL,
  contenttype integer DEFAULT 0, modulediag varchar(200) DEFAULT '', contentid integer DEFAULT 0,
  modulememo varchar(200) DEFAULT '', sortid integer DEFAULT 0, actiontype integer DEFAULT 0);

CREATE TABLE sysfavor (
  id serial PRIMARY KEY, userid integer NOT NULL, moduleid integer NOT NULL, sortid integer DEFAULT 0,
  UNIQUE (userid, moduleid));

CREATE TABLE sysparm (
  id serial PRIMARY KEY, cid integer NOT NULL, parmcode integer NOT NULL, parmname varchar(100),
  parmvalue varchar(4000), parmpreid integer DEFAULT 0, profile integer DEFAULT 0, UNIQUE (cid, parmcode));
-- Per-user values ("个性化" parameters) override the company's.
CREATE TABLE sysparmuser (
  userid integer NOT NULL, parmcode integer NOT NULL, parmvalue varchar(4000), PRIMARY KEY (userid, parmcode));

CREATE TABLE sysmsg (
  id serial PRIMARY KEY, cid integer, userid integer, title varchar(200), content varchar(4000),
  sender varchar(50), createtime timestamp DEFAULT localtimestamp(0), isread integer DEFAULT 0);

CREATE TABLE syslog (
  id serial PRIMARY KEY, cid integer, userid integer, tableid integer, action varchar(100),
  masterid varchar(4000), machine varchar(100), createtime timestamp DEFAULT localtimestamp(0));

CREATE TABLE systable (
  id integer PRIMARY KEY, tablename varchar(50) NOT NULL, dispname varchar(50), realtable varchar(50),
  dispkey integer DEFAULT 0, actiontype integer DEFAULT 0, actiontype1 integer DEFAULT 0,
  datafilter varchar(1000) DEFAULT '', memo varchar(1000) DEFAULT '', sortcolid integer DEFAULT 0,
  isasc integer DEFAULT 1, sortcol varchar(100) DEFAULT '', showtype integer DEFAULT 0,
  loading varchar(100) DEFAULT '', saved varchar(100) DEFAULT '', recycle varchar(100) DEFAULT '',
  submit varchar(100) DEFAULT '', unsubmit varchar(100) DEFAULT '', import varchar(100) DEFAULT '',
  statuscolid integer DEFAULT 0, statusdtid integer DEFAULT 0, submitlimit integer DEFAULT 0,
  submittext varchar(100) DEFAULT '', subs integer DEFAULT 0);

CREATE TABLE syscolumn (
  id integer PRIMARY KEY, tableid integer NOT NULL REFERENCES systable(id), columnname varchar(50) NOT NULL,
  dispname varchar(50), fullname varchar(100), fkid integer DEFAULT 0, permistype integer DEFAULT 0,
  inputtype integer DEFAULT 2, memo varchar(500) DEFAULT '', docno varchar(50) DEFAULT '',
  statusid integer DEFAULT 0, filter varchar(500) DEFAULT '', jointype integer DEFAULT 1,
  reftype integer DEFAULT 1, cascadefilter varchar(500) DEFAULT '', proptype integer DEFAULT 0,
  controltype integer DEFAULT 2, datatype integer DEFAULT 1, "precision" integer DEFAULT 0,
  selecttype integer DEFAULT 1, labeltext varchar(50) DEFAULT '', labelwidth integer DEFAULT 30,
  controltext varchar(100) DEFAULT '', controlwidth integer DEFAULT 120, datetimeformat integer DEFAULT 1,
  customformat varchar(50) DEFAULT '', textrows integer DEFAULT 1, process varchar(200) DEFAULT '',
  colspan integer DEFAULT 1, rowspan integer DEFAULT 1, colwidth integer DEFAULT 100,
  summaryexpr varchar(200) DEFAULT '', aggrtype integer DEFAULT 0, isgroup integer DEFAULT 0,
  orienttype integer DEFAULT 0, sortid integer DEFAULT 0);

CREATE TABLE sysstatus (id integer PRIMARY KEY, statusname varchar(50) NOT NULL, cid integer DEFAULT 0);
CREATE TABLE sysstatusdt (
  id integer PRIMARY KEY, masterid integer NOT NULL REFERENCES sysstatus(id), value integer NOT NULL,
  name varchar(50) NOT NULL, color integer DEFAULT 0);

CREATE TABLE systemplate (
  id serial PRIMARY KEY, cid integer, tableid integer, pname varchar(100), pdir varchar(200) DEFAULT '',
  psize integer DEFAULT 0, pwidth integer DEFAULT 0, pheight integer DEFAULT 0, psql text DEFAULT '',
  pxml text DEFAULT '');

-- A small business table: the customer list.
CREATE TABLE defcustom (
  id integer PRIMARY KEY, cid integer NOT NULL, code varchar(20) NOT NULL, name varchar(100),
  status integer DEFAULT 1, isdel integer DEFAULT 0);

-- ---------------------------------------------------------------- procedures
-- Connection test before login: succeeds when the database answers.
CREATE FUNCTION checklogintest() RETURNS void LANGUAGE plpgsql AS $$ BEGIN PERFORM 1; END $$;

-- CheckLogin stands for the licence server, which this stand-in doesn't have: it always refuses.
CREATE FUNCTION checklogin(p1 text, p2 text, p3 text, p4 text, p5 text, OUT r_out1 refcursor)
LANGUAGE plpgsql AS $$ BEGIN RAISE EXCEPTION '许可服务器不可用，拒绝登录'; END $$;
CREATE FUNCTION checklogauto(p1 text, OUT r_out1 refcursor)
LANGUAGE plpgsql AS $$ BEGIN RAISE EXCEPTION '许可服务器不可用，拒绝登录'; END $$;

-- Logout: records it in syslog (the token stays, so other sessions of the seeded user go on).
CREATE FUNCTION checklogout(p1 integer, p2 text, p3 text, p4 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO syslog(cid, userid, tableid, action, masterid, machine)
  SELECT u.cid, u.id, 0, '退出', coalesce(p3, '') || coalesce(' ' || nullif(p4, ''), ''), p2 FROM sysuser u WHERE u.id = p1;
END $$;

-- Parameter value for a user: the user's own value, else the company's.
CREATE FUNCTION sysparm_get(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT coalesce((SELECT pu.parmvalue FROM sysparmuser pu WHERE pu.userid = p2 AND pu.parmcode = p1),
                  (SELECT s.parmvalue FROM sysparm s JOIN sysuser u ON u.cid = s.cid WHERE u.id = p2 AND s.parmcode = p1))
  INTO r_out;
END $$;

-- Saves a user's own value of a parameter; an empty one is NULL, as in Oracle: no own value.
CREATE FUNCTION sysparm_set(p1 integer, p2 text, p3 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO sysparmuser(userid, parmcode, parmvalue) VALUES (p3, p1, nullif(p2, ''))
  ON CONFLICT (userid, parmcode) DO UPDATE SET parmvalue = excluded.parmvalue;
END $$;

-- Company parameter by code and company id.
CREATE FUNCTION getsysvar(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT s.parmvalue INTO r_out FROM sysparm s WHERE s.cid = p2 AND s.parmcode = p1;
END $$;

CREATE FUNCTION setsysvar(p1 integer, p2 integer, p3 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO sysparm(cid, parmcode, parmvalue) VALUES (p2, p1, p3)
  ON CONFLICT (cid, parmcode) DO UPDATE SET parmvalue = excluded.parmvalue;
END $$;

-- Company parameters for a comma list of codes: value, code.
CREATE FUNCTION getsysvars(p1 text, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT s.parmvalue, s.parmcode FROM sysparm s
    WHERE s.cid = p2 AND s.parmcode::text = ANY (string_to_array(replace(p1, ' ', ''), ',')) ORDER BY s.parmcode;
END $$;

-- A user's own parameter values for a comma list of codes: value, code (codes the user hasn't set are left out).
CREATE FUNCTION getuservars(p1 text, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT pu.parmvalue, pu.parmcode FROM sysparmuser pu
    WHERE pu.userid = p2 AND pu.parmvalue IS NOT NULL
      AND pu.parmcode::text = ANY (string_to_array(replace(p1, ' ', ''), ',')) ORDER BY pu.parmcode;
END $$;

-- Module bar of a user: T0 top modules (ID first), T1 their children.
CREATE FUNCTION sysmodule_get2(p1 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT m.id, m.dispname, m.icon FROM sysmodule m
    WHERE m.modulelevel = 1 AND EXISTS (SELECT 1 FROM sysuser u WHERE u.id = p1 AND u.isdel = 0) ORDER BY m.sortid, m.id;
  OPEN r_out2 FOR SELECT c.id, c.parentid, c.dispname, c.icon FROM sysmodule c JOIN sysmodule m ON m.id = c.parentid
    WHERE c.modulelevel = 2 AND m.modulelevel = 1 AND EXISTS (SELECT 1 FROM sysuser u WHERE u.id = p1 AND u.isdel = 0)
    ORDER BY m.sortid, m.id, c.sortid, c.id;
END $$;

-- Menu tree under a child module: each group row (AllLevel of 7) followed by its items.
CREATE FUNCTION sysmodule_getsub(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT x.alllevel, x.id, x.dispname, x.icon, x.contenttype, x.modulediag, x.contentid, x.modulename
    FROM sysmodule x JOIN sysmodule s ON s.id = p2
    WHERE x.alllevel LIKE s.alllevel || '%' AND length(x.alllevel) IN (7, 9)
      AND EXISTS (SELECT 1 FROM sysuser u WHERE u.id = p1 AND u.isdel = 0)
    ORDER BY (SELECT g.sortid FROM sysmodule g WHERE g.alllevel = substr(x.alllevel, 1, 7)), substr(x.alllevel, 1, 7),
      length(x.alllevel), x.sortid, x.id;
END $$;

-- Favourites (T0) and, with a key, menu items whose name contains it (T1); PNAME is the parent's name.
CREATE FUNCTION sysfavor_get(p1 integer, p2 text, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT m.id, m.dispname, m.icon, p.dispname pname FROM sysfavor f
    JOIN sysmodule m ON m.id = f.moduleid LEFT JOIN sysmodule p ON p.id = m.parentid
    WHERE f.userid = p1 ORDER BY f.sortid, f.id;
  OPEN r_out2 FOR SELECT m.id, m.dispname, m.icon, p.dispname pname FROM sysmodule m
    LEFT JOIN sysmodule p ON p.id = m.parentid
    WHERE coalesce(p2, '') <> '' AND length(m.alllevel) = 9 AND m.dispname LIKE '%' || p2 || '%' ORDER BY m.alllevel;
END $$;

CREATE FUNCTION sysfavor_set(p1 integer, p2 integer) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO sysfavor(userid, moduleid, sortid)
  SELECT p1, p2, coalesce(max(sortid), 0) + 1 FROM sysfavor WHERE userid = p1
  ON CONFLICT (userid, moduleid) DO NOTHING;
END $$;

-- The oldest unread message of the user (p2 > 0: sent within the last p2 minutes); it is marked read.
CREATE FUNCTION getsysmsg2(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_id integer;
BEGIN
  SELECT m.id INTO v_id FROM sysmsg m WHERE m.userid = p1 AND m.isread = 0
    AND (p2 <= 0 OR m.createtime >= localtimestamp - make_interval(mins => p2)) ORDER BY m.createtime, m.id LIMIT 1;
  UPDATE sysmsg SET isread = 1 WHERE id = v_id;
  OPEN r_out1 FOR SELECT m.id, m.title, m.content, m.sender, m.createtime FROM sysmsg m WHERE m.id = v_id;
END $$;

-- One module row shaped like a menu item, when the user may open it.
CREATE FUNCTION getsamemod(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT m.id, m.dispname, m.icon, m.contenttype, m.modulediag, m.contentid, m.modulename
    FROM sysmodule m WHERE m.id = p1 AND EXISTS (SELECT 1 FROM sysuser u WHERE u.id = p2 AND u.isdel = 0);
END $$;

-- Row a DataEdit module opens: the first row of the module's table in the user's company.
CREATE FUNCTION dataeditid(p1 integer, p2 integer, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_table text; v_cid integer;
BEGIN
  SELECT t.realtable, u.cid INTO v_table, v_cid FROM sysmodule m JOIN systable t ON t.id = m.contentid
    JOIN sysuser u ON u.id = p2 WHERE m.id = p1;
  IF v_table IS NOT NULL THEN
    EXECUTE format('SELECT min(id)::text FROM %I WHERE cid = $1', lower(v_table)) INTO r_out USING v_cid;
  END IF;
END $$;

-- Action log: company, table/log type, action, detail, machine.
CREATE FUNCTION syslog_add(p1 integer, p2 integer, p3 text, p4 text, p5 text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO syslog(cid, tableid, action, masterid, machine) VALUES (p1, p2, p3, p4, p5);
END $$;

-- Table metadata: T0 the table row, T1 its column rows in display order. p3 is unused here.
CREATE FUNCTION systable_get(p1 integer, p2 integer, p3 text, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT t.* FROM systable t WHERE t.id = p2 AND EXISTS (SELECT 1 FROM sysuser u WHERE u.id = p1);
  OPEN r_out2 FOR SELECT c.* FROM syscolumn c WHERE c.tableid = p2 ORDER BY c.sortid, c.id;
END $$;

-- The same for a comma list of table ids; T1 rows are told apart by TableId.
CREATE FUNCTION systable_gets(p1 integer, p2 text, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT t.* FROM systable t
    WHERE t.id::text = ANY (string_to_array(replace(p2, ' ', ''), ',')) AND EXISTS (SELECT 1 FROM sysuser u WHERE u.id = p1)
    ORDER BY t.id;
  OPEN r_out2 FOR SELECT c.* FROM syscolumn c
    WHERE c.tableid::text = ANY (string_to_array(replace(p2, ' ', ''), ',')) ORDER BY c.tableid, c.sortid, c.id;
END $$;

-- Statuses for a comma list of ids: T0 ID, name; T1 ID, MasterId, value, name, colour.
-- Company 0 rows are shared by every company.
CREATE FUNCTION sysstatus_gets2(p1 text, p2 integer, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT s.id, s.statusname FROM sysstatus s
    WHERE s.id::text = ANY (string_to_array(replace(p1, ' ', ''), ',')) AND s.cid IN (0, p2) ORDER BY s.id;
  OPEN r_out2 FOR SELECT d.id, d.masterid, d.value, d.name, d.color FROM sysstatusdt d JOIN sysstatus s ON s.id = d.masterid
    WHERE s.id::text = ANY (string_to_array(replace(p1, ' ', ''), ',')) AND s.cid IN (0, p2) ORDER BY d.masterid, d.value;
END $$;
