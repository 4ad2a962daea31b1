-- Printing, second part: business print (业务打印, the barcode / price-tag labels of a document's SKU
-- lines: VW_ITEM8List, ExecSaveSQL, the calculation rules of table 542 and its template) and the
-- template designer (打印设置 → the templates of a table, table 717 SYSTEMPVIEW; VS设计 / 设计完成 =
-- SYSTEMPVIEW_BEG / SYSTEMPVIEW_END, which hand the template's .rdlc to the designer of setting DEVENV
-- and save it back). Loaded before 60_pos.sql / 90_matrix.sql: the functions read their SKU tables
-- (defskuview) only when they run.

-- ---------------------------------------------------------------- tables
-- Goods receipts (进货单, table 9101) and their SKU lines.
CREATE TABLE busin (id integer PRIMARY KEY, cid integer NOT NULL, billno varchar(30), status integer DEFAULT 1);
CREATE TABLE busindt (id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES busin(id),
  skuid integer NOT NULL, qty numeric(12,2) DEFAULT 0);

-- Table 542 BUSPRINTDT: the labels of one print batch (PRINTID), as VW_ITEM8List lays them out for the
-- batch; the client computes their print columns (rule 9 of table 542) and saves them back.
CREATE SEQUENCE busprint_seq;
CREATE TABLE busprintdt (
  id serial PRIMARY KEY, cid integer NOT NULL, printid integer NOT NULL, docid integer, skuid integer,
  skubarcode varchar(30), style varchar(20), stylename varchar(50), clrname varchar(20), sizename varchar(20),
  rprice numeric(12,2), qty numeric(12,2), pricetxt varchar(50));
-- Which documents were printed in which batch, by whom (syt_ItemBarcodePrintLog).
CREATE TABLE itembarcodeprintlog (
  id serial PRIMARY KEY, cid integer, tableid integer, itemid integer, printid integer, userid integer,
  printtime timestamp DEFAULT localtimestamp(0));

-- Calculation rules of a table: a rule RULENO with its child rules, each sets COLUMNNAME from EXPR (a
-- DataColumn expression, or a select) on the rows matching FILTER.
CREATE TABLE syscalcrule (
  id integer PRIMARY KEY, cid integer NOT NULL, tableid integer NOT NULL, parentid integer DEFAULT 0,
  ruleno integer DEFAULT 0, columnname varchar(50) DEFAULT '', expr varchar(1000) DEFAULT '',
  filter varchar(500) DEFAULT '', sortid integer DEFAULT 0);

-- The user who made a template may save an edited design of it (SYSTEMPVIEW_END).
ALTER TABLE systemplate ADD COLUMN IF NOT EXISTS createid integer DEFAULT 0;
-- The templates as the template list shows them: a template's row id is its id times 10.
CREATE VIEW systempview AS
  SELECT t.id * 10 AS id, t.id AS tempid, t.cid, t.tableid, t.pname, t.psize, t.pxml, t.createid FROM systemplate t;

-- ---------------------------------------------------------------- procedures
-- A new print batch number (the company's, p1; numbers are shared by all companies).
CREATE FUNCTION getprintid(p1 integer, OUT r_out integer) LANGUAGE plpgsql AS $$
BEGIN
  r_out := nextval('busprint_seq');
END $$;

-- The value of the argument "<name>:<value>" in args (VW_ITEM8List takes named arguments).
CREATE FUNCTION item8_arg(args text[], name text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT substr(a, length(name) + 2) FROM unnest(args) a WHERE a LIKE name || ':%' LIMIT 1 $$;

-- Labels of the SKU lines of the goods receipts wd_ItemIDs ("3,7") for batch wd_PrintID: logs the print
-- (syt_ItemBarcodePrintLog_Save: <T><R><T>table</T><I>id</I><P>batch</P><U>user</U></R></T>), lays the
-- labels out in busprintdt (the printing user's company) and returns them.
CREATE FUNCTION vw_item8list(p1 text, p2 text, p3 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE
  a text[] := ARRAY[p1, p2, p3];
  v_pid integer := item8_arg(a, 'wd_PrintID')::integer;
  v_log xml := xmlparse(document coalesce(item8_arg(a, 'syt_ItemBarcodePrintLog_Save'), '<T/>'));
  v_cid integer;
BEGIN
  IF v_pid IS NULL THEN RAISE EXCEPTION '打印批次号为空'; END IF;
  INSERT INTO itembarcodeprintlog(cid, tableid, itemid, printid, userid)
    SELECT u.cid, x.t, x.i, x.p, x.u FROM xmltable('/T/R' PASSING v_log
      COLUMNS t integer PATH 'T', i integer PATH 'I', p integer PATH 'P', u integer PATH 'U') x JOIN sysuser u ON u.id = x.u;
  SELECT max(l.cid) INTO v_cid FROM itembarcodeprintlog l WHERE l.printid = v_pid;
  INSERT INTO busprintdt(cid, printid, docid, skuid, skubarcode, style, stylename, clrname, sizename, rprice, qty)
    SELECT d.cid, v_pid, d.masterid, d.skuid, k.sku, k.style, k.stylename, k.clrname, k.sizename, k.rprice, d.qty
    FROM busindt d JOIN defskuview k ON k.id = d.skuid
    WHERE d.cid = v_cid AND d.masterid::text = ANY (string_to_array(replace(item8_arg(a, 'wd_ItemIDs'), ' ', ''), ','))
    ORDER BY d.masterid, d.id;
  OPEN r_out1 FOR SELECT p.id, p.printid, p.docid, p.skubarcode, p.style, p.stylename, p.clrname, p.sizename,
      p.rprice, p.qty, p.pricetxt
    FROM busprintdt p WHERE p.printid = v_pid ORDER BY p.id;
END $$;

-- Request type ExecSaveSQL (query: the changed tables, a1: their changed rows as DataSet XML): the
-- label rows of a print batch (ID, PRINTID) get their barcode and computed print columns; answers the
-- number of rows saved.
CREATE FUNCTION api_execsavesql(query text, a1 text DEFAULT NULL, OUT r_out text) LANGUAGE plpgsql AS $$
DECLARE v_n integer;
BEGIN
  UPDATE busprintdt p SET skubarcode = coalesce(x.skubarcode, p.skubarcode), pricetxt = x.pricetxt
    FROM xmltable('/*/*' PASSING xmlparse(document a1)
      COLUMNS id integer PATH 'ID', printid integer PATH 'PRINTID', skubarcode text PATH 'SKUBARCODE', pricetxt text PATH 'PRICETXT') x
    WHERE p.id = x.id AND p.printid = x.printid;
  GET DIAGNOSTICS v_n = ROW_COUNT;
  r_out := v_n::text;
END $$;

-- Calculation rules of table p2 for user p1's company.
CREATE FUNCTION syscalcrule_get(p1 integer, p2 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT r.id, r.parentid, r.ruleno, r.columnname, r.expr, r.filter, r.sortid
    FROM syscalcrule r JOIN sysuser u ON u.cid = r.cid AND u.id = p1 WHERE r.tableid = p2 ORDER BY r.sortid, r.id;
END $$;

-- ---------------------------------------------------------------- seed: business print
-- Module 20121 进货单 (table 9101, ShowType BusPrint 256: 其他 has 业务打印 and 矩阵明细, and the search
-- has the style box, DEFSKU.STYLEID, and the SKU box, the SKUID of table 37 DEFSTOCK, the stock of a SKU
-- in a store, whose STOREID the client requires).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol, showtype) VALUES
  (9101, 'BUSIN', '进货单', 'BUSIN', 910102, 17, 910101, 0, 'ID DESC', 256),
  (37, 'DEFSTOCK', '库存', 'DEFSTOCK', 3702, 1, 3702, 1, 'SKUID', 0),
  (542, 'BUSPRINTDT', '业务打印明细', 'BUSPRINTDT', 54203, 1, 54201, 1, 'ID', 0);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, fkid, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (910101, 9101, 'ID', '编号', 'BUSIN.ID', 0, 0, 1, 2, 1, '编号', 60, 1),
  (910102, 9101, 'BILLNO', '单号', 'BUSIN.BILLNO', 0, 95, 2, 2, 1, '单号', 120, 2),
  (3701, 37, 'STOREID', '店铺', 'DEFSTOCK.STOREID', 311, 95, 4, 2, 1, '店铺', 100, 1),
  (3702, 37, 'SKUID', '条码', 'DEFSTOCK.SKUID', 297, 95, 4, 2, 1, '条码', 130, 2),
  (3703, 37, 'QTY', '库存', 'DEFSTOCK.QTY', 0, 80, 2, 2, 2, '库存', 60, 3),
  (54201, 542, 'ID', '编号', 'BUSPRINTDT.ID', 0, 0, 1, 2, 1, '编号', 60, 1),
  (54202, 542, 'PRINTID', '批次', 'BUSPRINTDT.PRINTID', 0, 80, 2, 2, 1, '批次', 80, 2),
  (54203, 542, 'SKUBARCODE', '条码', 'BUSPRINTDT.SKUBARCODE', 0, 80, 2, 2, 1, '条码', 130, 3);
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (2012, 201, 'G_BUSIN', '进货资料', '', 3, '2000102', 0, '', 0, 2),
  (20121, 2012, 'BUSIN_DOC', '进货单', 'table', 4, '200010201', 2, '', 9101, 1);

-- Two receipts: JH0001 with S2601 white S x3 and M x2, JH0002 with S2602 grey L x1 (SKUs of 90_matrix.sql).
INSERT INTO busin(id, cid, billno) VALUES (1, 1, 'JH0001'), (2, 1, 'JH0002');
INSERT INTO busindt(id, cid, masterid, skuid, qty) VALUES (1, 1, 1, 101, 3), (2, 1, 1, 102, 2), (3, 1, 2, 112, 1);

-- Rule 9 of table 542 (before a label prints): the price line of each label.
INSERT INTO syscalcrule(id, cid, tableid, parentid, ruleno, columnname, expr, filter, sortid) VALUES
  (1, 1, 542, 0, 9, '', '', '', 1),
  (2, 1, 542, 1, 0, 'PRICETXT', '''零售价：'' + CONVERT(RPRICE, ''System.String'') + ''元''', '', 1);

-- The label template of table 542: one label per line of the batch ($ID$), with the SKU's barcode.
INSERT INTO systemplate(id, cid, tableid, pname, pdir, psize, pwidth, pheight, isdef, createid, psql, pxml) VALUES
(511, 1, 542, '条码价签', '1', 2, 0, 0, 1, 1,
 'select a.skubarcode, a.style, a.stylename, a.clrname, a.sizename, a.pricetxt, a.qty from busprintdt a where a.printid = $ID$ order by a.id',
 '<?xml version="1.0" encoding="utf-8"?>
<Report xmlns="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition">
  <PageWidth>21cm</PageWidth><PageHeight>29.7cm</PageHeight>
  <LeftMargin>1cm</LeftMargin><RightMargin>1cm</RightMargin><TopMargin>1cm</TopMargin><BottomMargin>1cm</BottomMargin>
  <Width>19cm</Width>
  <DataSets>
    <DataSet Name="LABEL">
      <Query><DataSourceName>DS</DataSourceName><CommandText>LABEL</CommandText></Query>
      <Fields>
        <Field Name="SKUBARCODE"><DataField>SKUBARCODE</DataField></Field>
        <Field Name="STYLE"><DataField>STYLE</DataField></Field>
        <Field Name="STYLENAME"><DataField>STYLENAME</DataField></Field>
        <Field Name="CLRNAME"><DataField>CLRNAME</DataField></Field>
        <Field Name="SIZENAME"><DataField>SIZENAME</DataField></Field>
        <Field Name="PRICETXT"><DataField>PRICETXT</DataField></Field>
        <Field Name="QTY"><DataField>QTY</DataField></Field>
        <Field Name="SKUBARCODE_BARCODE"><DataField>SKUBARCODE_BARCODE</DataField></Field>
      </Fields>
    </DataSet>
  </DataSets>
  <Body>
    <Height>3cm</Height>
    <ReportItems>
      <List Name="lsLabel"><DataSetName>LABEL</DataSetName><Top>0cm</Top><Left>0cm</Left><Height>3cm</Height><Width>19cm</Width>
        <ReportItems>
          <Textbox Name="txStyle"><Top>0cm</Top><Left>0cm</Left><Height>0.7cm</Height><Width>8cm</Width>
            <Value>=Fields!STYLE.Value &amp; " " &amp; Fields!STYLENAME.Value</Value></Textbox>
          <Textbox Name="txClr"><Top>0.7cm</Top><Left>0cm</Left><Height>0.7cm</Height><Width>8cm</Width>
            <Value>="颜色/尺码：" &amp; Fields!CLRNAME.Value &amp; "/" &amp; Fields!SIZENAME.Value &amp; " 数量：" &amp; Fields!QTY.Value</Value></Textbox>
          <Textbox Name="txPrice"><Top>1.4cm</Top><Left>0cm</Left><Height>0.7cm</Height><Width>8cm</Width>
            <Value>=Fields!PRICETXT.Value</Value></Textbox>
          <Image Name="imgSku"><Top>0cm</Top><Left>9cm</Left><Height>1.5cm</Height><Width>7cm</Width>
            <Source>Database</Source><Value>=Fields!SKUBARCODE_BARCODE.Value</Value>
            <MIMEType>image/bmp</MIMEType><Sizing>FitProportional</Sizing></Image>
          <Textbox Name="txSku"><Top>1.5cm</Top><Left>9cm</Left><Height>0.6cm</Height><Width>7cm</Width>
            <Value>="条码：" &amp; Fields!SKUBARCODE.Value</Value></Textbox>
        </ReportItems>
      </List>
    </ReportItems>
  </Body>
</Report>');
SELECT setval(pg_get_serial_sequence('systemplate', 'id'), (SELECT max(id) FROM systemplate));

-- ---------------------------------------------------------------- seed: template designer
-- The customer label (502) is the seeded user's own template; the customer card (501) is not.
UPDATE systemplate SET createid = 1 WHERE id = 502;

-- 打印设置 opens the templates of the table (table 717, the sub table of 550 SYSTABLE) for the
-- table's id; 修改 opens a template, whose 其他 menu has VS设计 and 设计完成 (PermisType 4 ModifyDisp).
-- 550 is the table designer a super user opens from a list (Search+Update): the list's own SYSTABLE row.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (550, 'SYSTABLE', '表设计', 'SYSTABLE', 55003, 17, 55001, 1, 'ID'),
  (717, 'SYSTEMPVIEW', '打印模板', 'SYSTEMPVIEW', 71703, 17, 71701, 1, 'ID');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, textrows, sortid, process) VALUES
  (55001, 550, 'ID', '编号', 'SYSTABLE.ID', 0, 1, 2, 1, '编号', 60, 1, 1, ''),
  (55002, 550, 'TABLENAME', '表名', 'SYSTABLE.TABLENAME', 95, 2, 2, 1, '表名', 120, 1, 2, ''),
  (55003, 550, 'DISPNAME', '显示名', 'SYSTABLE.DISPNAME', 95, 2, 2, 1, '显示名', 120, 1, 3, ''),
  (71701, 717, 'ID', '编号', 'SYSTEMPVIEW.ID', 0, 1, 2, 1, '编号', 60, 1, 1, ''),
  (71702, 717, 'TABLEID', '表', 'SYSTEMPVIEW.TABLEID', 80, 1, 2, 1, '表', 60, 1, 2, ''),
  (71703, 717, 'PNAME', '模板名称', 'SYSTEMPVIEW.PNAME', 95, 2, 2, 1, '模板名称', 160, 1, 3, ''),
  (71704, 717, 'PXML', '模板内容', 'SYSTEMPVIEW.PXML', 12, 2, 2, 1, '模板内容', 300, 10, 4, ''),
  (71705, 717, 'CREATEID', '创建人', 'SYSTEMPVIEW.CREATEID', 80, 1, 2, 1, '创建人', 60, 1, 5, ''),
  (71706, 717, 'VSBEG', 'VS设计', 'SYSTEMPVIEW.VSBEG', 4, 64, 2, 1, 'VS设计', 80, 1, 6, 'SYSTEMPVIEW_BEG()'),
  (71707, 717, 'VSEND', '设计完成', 'SYSTEMPVIEW.VSEND', 4, 64, 2, 1, '设计完成', 80, 1, 7, 'SYSTEMPVIEW_END()');
INSERT INTO syssubtable(id, masterid, tableid, dispname, columnid, fullname, sortid) VALUES
  (5501, 550, 717, '打印模板', 71702, 'SYSTEMPVIEW.TABLEID', 1);
UPDATE syscolumn SET rowspan = 10, colspan = 4 WHERE id = 71704; -- the template: a multi-line box across the form

-- ---------------------------------------------------------------- web report (DataWebRpt)
-- A cube module whose ModuleDiag is an http page ($URL$/WebRpt.aspx) opens DataWebRpt: the cube
-- table's search, 生成报表 records the report (SysWebRpt_add: the search as text and as cube XML) in
-- the user's history (table 2374 SYSWEBRPT), whose id the report page is then opened with.
CREATE TABLE syswebrpt (
  id serial PRIMARY KEY, cid integer NOT NULL, tableid integer NOT NULL, createid integer NOT NULL,
  filememo varchar(255) DEFAULT '', sqlcube text DEFAULT '', createtime timestamp DEFAULT localtimestamp(0));

-- Records a web report of user p1 over cube table p2 (p3 the search as text, p4 as cube XML); its id.
CREATE FUNCTION syswebrpt_add(p1 integer, p2 integer, p3 text, p4 text, OUT r_out integer) LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO syswebrpt(cid, tableid, createid, filememo, sqlcube)
    SELECT u.cid, p2, u.id, coalesce(p3, ''), coalesce(p4, '') FROM sysuser u WHERE u.id = p1
    RETURNING id INTO r_out;
  IF r_out IS NULL THEN RAISE EXCEPTION '用户 % 不存在', p1; END IF;
END $$;

-- Cube table 9110 客户销售分析 over the customers' detail lines: style as rows (searchable), colour as
-- columns, quantity and amount summed.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (9110, 'RPTCUSTOMDT', '客户销售分析', 'DEFCUSTOMDT', 911001, 1, 911001, 1, 'STYLE'),
  (2374, 'SYSWEBRPT', '网页报表', 'SYSWEBRPT', 237402, 1, 237401, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, orienttype, aggrtype) VALUES
  (911001, 9110, 'STYLE', '款号', 'RPTCUSTOMDT.STYLE', 80, 2, 2, 1, '款号', 100, 1, 4, 0),
  (911002, 9110, 'CLRNAME', '颜色', 'RPTCUSTOMDT.CLRNAME', 16, 2, 2, 1, '颜色', 80, 2, 2, 0),
  (911003, 9110, 'QTY', '数量', 'RPTCUSTOMDT.QTY', 16, 2, 2, 2, '数量', 80, 3, 8, 1),
  (911004, 9110, 'AMOUNT', '金额', 'RPTCUSTOMDT.AMOUNT', 16, 2, 2, 2, '金额', 100, 4, 8, 1),
  (237401, 2374, 'ID', '编号', 'SYSWEBRPT.ID', 16, 1, 2, 1, '编号', 60, 1, 0, 0),
  (237402, 2374, 'FILEMEMO', '报表条件', 'SYSWEBRPT.FILEMEMO', 16, 2, 2, 1, '报表条件', 260, 2, 0, 0),
  (237403, 2374, 'CREATETIME', '生成时间', 'SYSWEBRPT.CREATETIME', 16, 2, 2, 4, '生成时间', 140, 3, 0, 0);
UPDATE syscolumn SET "precision" = 2 WHERE id = 911004; -- 金额 in yuan and fen
INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (2013, 201, 'G_SALERPT', '销售分析', '', 3, '2000103', 0, '', 0, 3),
  (20131, 2013, 'RPT_CUSTOMDT', '客户销售分析', 'report', 4, '200010301', 4, '$URL$/WebRpt.aspx', 9110, 1);

-- ---------------------------------------------------------------- cloud print (YMHelper)
-- The RdlcViewer's 云打印 sends the report as PDF to the Jolimark cloud printer of the print setting
-- "YM:<device>": 6014 the cloud API's address (none set: the company has no cloud print), 6015 app id,
-- 6016 app key, 6017/6018 the access token and its expiry, which the client stores.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 6014, '映美云接口地址', '', 0), (1, 6015, '映美云AppId', 'ym-app-0001', 0),
  (1, 6016, '映美云AppKey', 'ym-key-0001', 0), (1, 6017, '映美云令牌', '', 0), (1, 6018, '映美云令牌过期时间', '', 0);

-- The company's cloud print settings: address, app id, app key, token, token expiry.
CREATE FUNCTION sysparm_getjolimark(p1 integer, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR SELECT
      (SELECT s.parmvalue FROM sysparm s WHERE s.cid = p1 AND s.parmcode = 6014) AS url,
      (SELECT s.parmvalue FROM sysparm s WHERE s.cid = p1 AND s.parmcode = 6015) AS appid,
      (SELECT s.parmvalue FROM sysparm s WHERE s.cid = p1 AND s.parmcode = 6016) AS appkey,
      (SELECT s.parmvalue FROM sysparm s WHERE s.cid = p1 AND s.parmcode = 6017) AS token,
      (SELECT s.parmvalue FROM sysparm s WHERE s.cid = p1 AND s.parmcode = 6018) AS expires
    WHERE EXISTS (SELECT 1 FROM syscompany c WHERE c.id = p1);
END $$;
