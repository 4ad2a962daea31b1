-- Printing and reports: print templates (SysTemplate: PXml = RDLC, PSql = data SQL), the
-- template choice (GetTempDef / GetTempDef2), paper sizes (status 125), size names for matrix reports
-- (GetSizes), and the seed templates of the customer list (table 1001): its print form and the RDLC grid
-- (template table 714) over the customer's detail lines (table DEFCUSTOMDT).

-- ---------------------------------------------------------------- tables
-- ISDEF marks the table's default template (GetTempDef); without one the first template counts.
ALTER TABLE systemplate ADD COLUMN IF NOT EXISTS isdef integer DEFAULT 0;

-- Detail lines of a customer (style, colour, size, quantity): the rows of the RDLC grid.
CREATE TABLE defcustomdt (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer NOT NULL REFERENCES defcustom(id),
  style varchar(20), stylename varchar(50), clrname varchar(20), sizegid integer, sizecol integer,
  sizename varchar(20), qty numeric(12,2) DEFAULT 0, dprice numeric(12,2) DEFAULT 0, amount numeric(14,2) DEFAULT 0);

-- Size groups and their sizes; SizeCol is the size's column in a matrix.
CREATE TABLE defsizegroup (id integer PRIMARY KEY, cid integer NOT NULL, name varchar(50));
CREATE TABLE defsize (
  id integer PRIMARY KEY, cid integer NOT NULL, sizegid integer NOT NULL REFERENCES defsizegroup(id),
  sizecol integer NOT NULL, sizename varchar(20));

-- ---------------------------------------------------------------- procedures
-- Template of a table for a user: the company's default template, else its first one; 0 when none.
CREATE FUNCTION gettempdef(p1 integer, p2 integer, OUT r_out integer) LANGUAGE plpgsql AS $$
BEGIN
  SELECT t.id INTO r_out FROM systemplate t JOIN sysuser u ON u.cid = t.cid AND u.id = p2
    WHERE t.tableid = p1 ORDER BY coalesce(t.isdef, 0) DESC, t.id LIMIT 1;
  r_out := coalesce(r_out, 0);
END $$;

-- Template of a table by its name (PName) for a user; 0 when none.
CREATE FUNCTION gettempdef2(p1 integer, p2 integer, p3 text, OUT r_out integer) LANGUAGE plpgsql AS $$
BEGIN
  SELECT t.id INTO r_out FROM systemplate t JOIN sysuser u ON u.cid = t.cid AND u.id = p2
    WHERE t.tableid = p1 AND t.pname = p3 ORDER BY t.id LIMIT 1;
  r_out := coalesce(r_out, 0);
END $$;

-- Size names by size column for the size groups in p2 (",1,2,"; "," = all of the company's groups).
-- First row: 0 and the group names; then one row per SizeCol with the groups' size names, each
-- group on its own line (in group order, blank where a group has no size in that column).
CREATE FUNCTION getsizes(p1 integer, p2 text, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
BEGIN
  OPEN r_out1 FOR
    WITH g AS (SELECT sg.id, sg.name FROM defsizegroup sg WHERE sg.cid = p1
                 AND (replace(p2, ',', '') = '' OR sg.id::text = ANY (string_to_array(p2, ',')))),
         c AS (SELECT DISTINCT s.sizecol FROM defsize s JOIN g ON g.id = s.sizegid)
    SELECT 0 AS sizecol, (SELECT string_agg(g.name, chr(13) || chr(10) ORDER BY g.id) FROM g) AS sizes, 0 AS ord
    UNION ALL
    SELECT c.sizecol, (SELECT string_agg(coalesce(s.sizename, ' '), chr(13) || chr(10) ORDER BY g.id)
                         FROM g LEFT JOIN defsize s ON s.sizegid = g.id AND s.sizecol = c.sizecol), 1
    FROM c ORDER BY 3, 1;
END $$;

-- Table definition by id, or by name when the id is 0 (Tables["<name>"], e.g. a detail table "<name>DT").
CREATE OR REPLACE FUNCTION systable_get(p1 integer, p2 integer, p3 text, OUT r_out1 refcursor, OUT r_out2 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_id integer;
BEGIN
  SELECT t.id INTO v_id FROM systable t
    WHERE (p2 <> 0 AND t.id = p2) OR (p2 = 0 AND upper(t.tablename) = upper(p3)) LIMIT 1;
  OPEN r_out1 FOR SELECT t.* FROM systable t WHERE t.id = v_id AND EXISTS (SELECT 1 FROM sysuser u WHERE u.id = p1);
  OPEN r_out2 FOR SELECT c.* FROM syscolumn c WHERE c.tableid = v_id ORDER BY c.sortid, c.id;
END $$;

-- ---------------------------------------------------------------- seed
-- The customer list also prints: ShowType Print (128: 打印, 打印设置, 打印预览). Its RDLC grid is opened by
-- Builder.DoRdlcGrid (the 矩阵明细 item exists only on BusPrint lists, which also search by style and SKU).
UPDATE systable SET showtype = showtype | 128 WHERE id = 1001;

-- 3104 size groups merged in matrix reports; 3105 the title printed on reports.
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3104, '尺码组合并方式', '1', 0),
  (1, 3105, '打印标题', '示例商贸有限公司', 0);

-- Status 125: paper sizes of print templates, "name(width x height)" in mm. 1 = the template's own size.
INSERT INTO sysstatus(id, statusname, cid) VALUES (125, '纸张大小', 0);
INSERT INTO sysstatusdt(id, masterid, value, name, color) VALUES
  (12501, 125, 1, '自定义', 0), (12502, 125, 2, 'A4(210x297)', 0), (12503, 125, 3, 'A5(148x210)', 0),
  (12504, 125, 4, '二等分(240x140)', 0);

-- Detail table of the customer list, found by name (DEFCUSTOM + DT).
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, actiontype1, sortcolid, isasc, sortcol, statuscolid) VALUES
  (5001, 'DEFCUSTOMDT', '客户明细', 'DEFCUSTOMDT', 500103, 1, 0, 500101, 1, 'ID', 0);
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, statusid, controltype, datatype, labeltext, colwidth, sortid) VALUES
  (500101, 5001, 'ID',        '编号', 'DEFCUSTOMDT.ID',        0,  1, 0, 2, 1,  '编号', 60, 1),
  (500102, 5001, 'MASTERID',  '客户', 'DEFCUSTOMDT.MASTERID',  0,  1, 0, 2, 1,  '客户', 60, 2),
  (500103, 5001, 'STYLE',     '款号', 'DEFCUSTOMDT.STYLE',     95, 2, 0, 2, 1,  '款号', 100, 3),
  (500104, 5001, 'STYLENAME', '品名', 'DEFCUSTOMDT.STYLENAME', 95, 2, 0, 2, 1,  '品名', 120, 4),
  (500105, 5001, 'CLRNAME',   '颜色', 'DEFCUSTOMDT.CLRNAME',   95, 2, 0, 2, 1,  '颜色', 80, 5),
  (500106, 5001, 'SIZECOL',   '尺码列', 'DEFCUSTOMDT.SIZECOL', 95, 2, 0, 2, 2,  '尺码列', 60, 6),
  (500107, 5001, 'QTY',       '数量', 'DEFCUSTOMDT.QTY',       95, 2, 0, 2, 2,  '数量', 80, 7),
  (500108, 5001, 'DPRICE',    '单价', 'DEFCUSTOMDT.DPRICE',    95, 2, 0, 2, 2,  '单价', 80, 8),
  (500109, 5001, 'AMOUNT',    '金额', 'DEFCUSTOMDT.AMOUNT',    95, 2, 0, 2, 2,  '金额', 100, 9);
UPDATE syscolumn SET "precision" = 2 WHERE id IN (500108, 500109); -- 单价 and 金额 in yuan and fen

INSERT INTO defsizegroup(id, cid, name) VALUES (1, 1, '服装码'), (2, 1, '鞋码');
INSERT INTO defsize(id, cid, sizegid, sizecol, sizename) VALUES
  (11, 1, 1, 1, 'S'), (12, 1, 1, 2, 'M'), (13, 1, 1, 3, 'L'),
  (21, 1, 2, 1, '38'), (22, 1, 2, 2, '39'), (23, 1, 2, 3, '40'), (24, 1, 2, 4, '41');

INSERT INTO defcustomdt(id, cid, masterid, style, stylename, clrname, sizegid, sizecol, sizename, qty, dprice, amount) VALUES
  (1, 1, 1, 'T100', '纯棉T恤', '白色', 1, 1, 'S', 10, 59, 590),
  (2, 1, 1, 'T100', '纯棉T恤', '白色', 1, 2, 'M', 12, 59, 708),
  (3, 1, 1, 'X200', '运动鞋', '黑色', 2, 3, '40', 5, 199, 995),
  (4, 1, 2, 'T100', '纯棉T恤', '蓝色', 1, 3, 'L', 8, 59, 472);

-- Print templates of the customer list: the default customer card (A4) and a label with its own
-- size, printed landscape (PDir 2). PSql: $ID$ = the record's id; the company filter is added on load.
INSERT INTO systemplate(id, cid, tableid, pname, pdir, psize, pwidth, pheight, isdef, psql, pxml) VALUES
(501, 1, 1001, '客户资料卡', '1', 2, 0, 0, 1,
 'select a.id, a.code, a.name, a.status, d.name statusname from defcustom a left join sysstatusdt d on d.masterid = 1 and d.value = a.status where a.id = $ID$',
 '<?xml version="1.0" encoding="utf-8"?>
<Report xmlns="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition">
  <PageWidth>21cm</PageWidth><PageHeight>29.7cm</PageHeight>
  <LeftMargin>2cm</LeftMargin><RightMargin>2cm</RightMargin><TopMargin>2cm</TopMargin><BottomMargin>2cm</BottomMargin>
  <Width>17cm</Width>
  <ReportParameters>
    <ReportParameter Name="TITLE"><DataType>String</DataType><Prompt>TITLE</Prompt></ReportParameter>
    <ReportParameter Name="NAME"><DataType>String</DataType><Prompt>NAME</Prompt></ReportParameter>
    <ReportParameter Name="REMARK"><DataType>String</DataType><Prompt>REMARK</Prompt></ReportParameter>
  </ReportParameters>
  <DataSets>
    <DataSet Name="DEFCUSTOM">
      <Query><DataSourceName>DS</DataSourceName><CommandText>DEFCUSTOM</CommandText></Query>
      <Fields>
        <Field Name="ID"><DataField>ID</DataField></Field>
        <Field Name="CODE"><DataField>CODE</DataField></Field>
        <Field Name="NAME"><DataField>NAME</DataField></Field>
        <Field Name="STATUSNAME"><DataField>STATUSNAME</DataField></Field>
        <Field Name="CODE_BARCODE"><DataField>CODE_BARCODE</DataField></Field>
      </Fields>
    </DataSet>
  </DataSets>
  <Body>
    <Height>6cm</Height>
    <ReportItems>
      <Textbox Name="txTitle"><Top>0cm</Top><Left>0cm</Left><Height>1cm</Height><Width>17cm</Width>
        <Style><FontSize>16pt</FontSize><FontWeight>Bold</FontWeight><TextAlign>Center</TextAlign></Style>
        <Value>=Parameters!TITLE.Value &amp; " 客户资料卡"</Value></Textbox>
      <Textbox Name="txCode"><Top>1.5cm</Top><Left>0cm</Left><Height>0.8cm</Height><Width>8cm</Width>
        <Value>="客户编码：" &amp; First(Fields!CODE.Value, "DEFCUSTOM")</Value></Textbox>
      <Textbox Name="txName"><Top>2.5cm</Top><Left>0cm</Left><Height>0.8cm</Height><Width>8cm</Width>
        <Value>="客户名称：" &amp; Parameters!NAME.Value</Value></Textbox>
      <Textbox Name="txStatus"><Top>3.5cm</Top><Left>0cm</Left><Height>0.8cm</Height><Width>8cm</Width>
        <Value>="状态：" &amp; First(Fields!STATUSNAME.Value, "DEFCUSTOM")</Value></Textbox>
      <Textbox Name="txRemark"><Top>4.5cm</Top><Left>0cm</Left><Height>0.8cm</Height><Width>8cm</Width>
        <Value>="备注：" &amp; Parameters!REMARK.Value</Value></Textbox>
      <Image Name="imgCode"><Top>1.5cm</Top><Left>9cm</Left><Height>1.5cm</Height><Width>7cm</Width>
        <Source>Database</Source><Value>=First(Fields!CODE_BARCODE.Value, "DEFCUSTOM")</Value>
        <MIMEType>image/bmp</MIMEType><Sizing>FitProportional</Sizing></Image>
    </ReportItems>
  </Body>
</Report>'),
(502, 1, 1001, '客户标签', '2', 1, 100, 60, 0,
 'select a.id, a.code, a.name from defcustom a where a.id = $ID$',
 '<?xml version="1.0" encoding="utf-8"?>
<Report xmlns="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition">
  <PageWidth>10cm</PageWidth><PageHeight>6cm</PageHeight>
  <LeftMargin>0.5cm</LeftMargin><RightMargin>0.5cm</RightMargin><TopMargin>0.5cm</TopMargin><BottomMargin>0.5cm</BottomMargin>
  <Width>9cm</Width>
  <DataSets>
    <DataSet Name="LABEL">
      <Query><DataSourceName>DS</DataSourceName><CommandText>LABEL</CommandText></Query>
      <Fields>
        <Field Name="CODE"><DataField>CODE</DataField></Field>
        <Field Name="NAME"><DataField>NAME</DataField></Field>
        <Field Name="CODE_X_BARCODE"><DataField>CODE_X_BARCODE</DataField></Field>
      </Fields>
    </DataSet>
  </DataSets>
  <Body>
    <Height>4cm</Height>
    <ReportItems>
      <Textbox Name="txName"><Top>0cm</Top><Left>0cm</Left><Height>0.8cm</Height><Width>9cm</Width>
        <Value>=First(Fields!NAME.Value, "LABEL")</Value></Textbox>
      <Image Name="imgCode"><Top>1cm</Top><Left>0cm</Left><Height>1.5cm</Height><Width>6cm</Width>
        <Source>Database</Source><Value>=First(Fields!CODE_X_BARCODE.Value, "LABEL")</Value>
        <MIMEType>image/bmp</MIMEType><Sizing>FitProportional</Sizing></Image>
    </ReportItems>
  </Body>
</Report>'),
-- The RDLC grid (template table 714): {0} = the list's real table, {1} discount and price columns,
-- {2} quantity suffix, {3} amount column; $ID$ = "in (ids)" of the checked records. AddSizes adds a row
-- without a record for each size column that no line uses.
(503, 1, 714, '矩阵合并明细', '1', 0, 0, 0, 1,
 'select a.masterid, b.code, b.name, a.style, a.stylename, a.clrname, a.sizegid, a.sizecol, a.sizename, a.qty{2} qty{1}, a.{3} amount from {0}dt a join {0} b on b.id = a.masterid where a.masterid $ID$',
 '<?xml version="1.0" encoding="utf-8"?>
<Report xmlns="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition">
  <PageWidth>21cm</PageWidth><PageHeight>29.7cm</PageHeight>
  <LeftMargin>1cm</LeftMargin><RightMargin>1cm</RightMargin><TopMargin>1cm</TopMargin><BottomMargin>1cm</BottomMargin>
  <Width>19cm</Width>
  <ReportParameters>
    <ReportParameter Name="HasFPrice"><DataType>String</DataType><DefaultValue><Values><Value>0</Value></Values></DefaultValue><Prompt>HasFPrice</Prompt></ReportParameter>
  </ReportParameters>
  <DataSets>
    <DataSet Name="BusOutDt">
      <Query><DataSourceName>DS</DataSourceName><CommandText>BusOutDt</CommandText></Query>
      <Fields>
        <Field Name="MASTERID"><DataField>MASTERID</DataField></Field>
        <Field Name="CODE"><DataField>CODE</DataField></Field>
        <Field Name="NAME"><DataField>NAME</DataField></Field>
        <Field Name="STYLE"><DataField>STYLE</DataField></Field>
        <Field Name="STYLENAME"><DataField>STYLENAME</DataField></Field>
        <Field Name="CLRNAME"><DataField>CLRNAME</DataField></Field>
        <Field Name="SIZES"><DataField>SIZES</DataField></Field>
        <Field Name="QTY"><DataField>QTY</DataField></Field>
        <Field Name="FPRICE"><DataField>FPRICE</DataField></Field>
        <Field Name="AMOUNT"><DataField>AMOUNT</DataField></Field>
      </Fields>
    </DataSet>
  </DataSets>
  <Body>
    <Height>3cm</Height>
    <ReportItems>
      <Table Name="tbGrid"><DataSetName>BusOutDt</DataSetName><Top>0cm</Top><Left>0cm</Left><Width>19cm</Width>
        <TableColumns>
          <TableColumn><Width>3cm</Width></TableColumn><TableColumn><Width>4cm</Width></TableColumn>
          <TableColumn><Width>2.5cm</Width></TableColumn><TableColumn><Width>2.5cm</Width></TableColumn>
          <TableColumn><Width>2cm</Width></TableColumn><TableColumn><Width>2.5cm</Width></TableColumn>
          <TableColumn><Width>2.5cm</Width></TableColumn>
        </TableColumns>
        <Header><TableRows><TableRow><Height>0.7cm</Height><TableCells>
          <TableCell><ReportItems><Textbox Name="h1"><Value>款号</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="h2"><Value>品名</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="h3"><Value>颜色</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="h4"><Value>尺码</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="h5"><Value>数量</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="h6"><Value>=IIf(Parameters!HasFPrice.Value = "1", "结算价", "单价")</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="h7"><Value>金额</Value></Textbox></ReportItems></TableCell>
        </TableCells></TableRow></TableRows></Header>
        <TableGroups><TableGroup>
          <Grouping Name="gMaster"><GroupExpressions><GroupExpression>=Fields!MASTERID.Value</GroupExpression></GroupExpressions></Grouping>
          <Header><TableRows><TableRow><Height>0.7cm</Height><TableCells>
            <TableCell><ColSpan>7</ColSpan><ReportItems><Textbox Name="g1"><Value>="客户：" &amp; Fields!CODE.Value &amp; " " &amp; Fields!NAME.Value</Value></Textbox></ReportItems></TableCell>
          </TableCells></TableRow></TableRows></Header>
        </TableGroup></TableGroups>
        <Details><TableRows><TableRow><Height>1cm</Height><TableCells>
          <TableCell><ReportItems><Textbox Name="d1"><Value>=Fields!STYLE.Value</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="d2"><Value>=Fields!STYLENAME.Value</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="d3"><Value>=Fields!CLRNAME.Value</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="d4"><Value>=Fields!SIZES.Value</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="d5"><Value>=Fields!QTY.Value</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="d6"><Value>=Fields!FPRICE.Value</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="d7"><Value>=Fields!AMOUNT.Value</Value></Textbox></ReportItems></TableCell>
        </TableCells></TableRow></TableRows></Details>
        <Footer><TableRows><TableRow><Height>0.7cm</Height><TableCells>
          <TableCell><ColSpan>4</ColSpan><ReportItems><Textbox Name="f1"><Value>合计</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="f5"><Value>=Sum(Fields!QTY.Value)</Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="f6"><Value></Value></Textbox></ReportItems></TableCell>
          <TableCell><ReportItems><Textbox Name="f7"><Value>=Sum(Fields!AMOUNT.Value)</Value></Textbox></ReportItems></TableCell>
        </TableCells></TableRow></TableRows></Footer>
      </Table>
    </ReportItems>
  </Body>
</Report>');
SELECT setval(pg_get_serial_sequence('systemplate', 'id'), (SELECT max(id) FROM systemplate));
