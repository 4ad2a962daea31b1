-- Offline POS master data: module 2290 离线资料 lists the company's packages (table 722
-- DEFPOSZIP); its 其他 - 打包下载资料 runs DEFPOSOFF_DOPOSZIP(), which posts the request type DoPosZip
-- (PosZip.cs): the server runs the program's own packer, Builder.DOPOSZIP, which packs the SKUs, outside
-- barcodes, till parameters, receipt template and single-item price rules into PosBase.sdf, zips it and
-- records the package here through the procedures below. The package's file cell downloads and unpacks it.

CREATE TABLE defposzip (
  id serial PRIMARY KEY, cid integer NOT NULL, userid integer, filever varchar(20), filename varchar(100),
  filename_path varchar(300), filesize varchar(50) DEFAULT '', tableinfo varchar(1000) DEFAULT '',
  filememo varchar(500) DEFAULT '', createtime timestamp DEFAULT localtimestamp(0));

-- Search only; newest first. The file column has id 7229, the one whose FILESIZE "size/zipped size" the
-- list reads as "download the .zip"; 打包下载资料 is an Others column shown in the list's 其他 menu.
INSERT INTO systable(id, tablename, dispname, realtable, dispkey, actiontype, sortcolid, isasc, sortcol) VALUES
  (722, 'DEFPOSZIP', '离线资料包', 'DEFPOSZIP', 72202, 1, 72201, 0, 'ID DESC');
INSERT INTO syscolumn(id, tableid, columnname, dispname, fullname, permistype, inputtype, controltype, datatype, labeltext, colwidth, sortid, process) VALUES
  (72201, 722, 'ID',        '编号',     'DEFPOSZIP.ID',        20, 1,  2,   1, '编号',     60,  1, ''),
  (72202, 722, 'FILEVER',   '版本',     'DEFPOSZIP.FILEVER',   84, 2,  2,   1, '版本',     120, 2, ''),
  (7229,  722, 'FILENAME',  '资料包',   'DEFPOSZIP.FILENAME',  20, 2,  512, 1, '资料包',   120, 3, ''),
  (72203, 722, 'FILESIZE',  '大小',     'DEFPOSZIP.FILESIZE',  20, 2,  2,   1, '大小',     100, 4, ''),
  (72204, 722, 'TABLEINFO', '打包内容', 'DEFPOSZIP.TABLEINFO', 20, 2,  2,   1, '打包内容', 260, 5, ''),
  (72205, 722, 'FILEMEMO',  '说明',     'DEFPOSZIP.FILEMEMO',  20, 2,  2,   1, '说明',     160, 6, ''),
  (72206, 722, 'CREATETIME','时间',     'DEFPOSZIP.CREATETIME',84, 2,  32,  4, '时间',     140, 7, ''),
  (72207, 722, 'DOPOSZIP',  '打包下载资料', '',                16, 64, 2,   1, '打包下载资料', 0, 8, 'DEFPOSOFF_DOPOSZIP()');

INSERT INTO sysmodule(id, parentid, modulename, dispname, icon, modulelevel, alllevel, contenttype, modulediag, contentid, sortid) VALUES
  (2290, 2021, 'DEFPOSOFF', '离线资料', 'table', 4, '200020103', 2, '', 722, 3);

-- The till's parameters: print the receipt 小票 once, round down to the yuan (3910 0).
INSERT INTO sysparm(cid, parmcode, parmname, parmvalue, profile) VALUES
  (1, 3902, '打印小票', '1', 1), (1, 3901, '小票模板', '小票', 0), (1, 3904, '打印份数', '1', 1), (1, 3910, '抹零', '0', 1);

-- The offline receipt: the bill and its lines, read from the till's PosRetail with PSql(masterid, store name).
INSERT INTO systemplate(cid, tableid, pname, psql, pxml) VALUES (1, 0, '小票',
'select masterid, famount, ''{1}'' storename from busretail where masterid=''{0}''; select sku, qty from busretaildt where masterid=''{0}'' order by id',
'<?xml version="1.0" encoding="utf-8"?>
<Report xmlns="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition">
  <DataSources><DataSource Name="D"><ConnectionProperties><DataProvider>System.Data.DataSet</DataProvider><ConnectString /></ConnectionProperties></DataSource></DataSources>
  <DataSets>
    <DataSet Name="BUSRETAIL"><Fields>
      <Field Name="MASTERID"><DataField>MASTERID</DataField></Field>
      <Field Name="FAMOUNT"><DataField>FAMOUNT</DataField></Field>
      <Field Name="STORENAME"><DataField>STORENAME</DataField></Field>
    </Fields><Query><DataSourceName>D</DataSourceName><CommandText /></Query></DataSet>
    <DataSet Name="BUSRETAILDT"><Fields>
      <Field Name="SKU"><DataField>SKU</DataField></Field>
      <Field Name="QTY"><DataField>QTY</DataField></Field>
    </Fields><Query><DataSourceName>D</DataSourceName><CommandText /></Query></DataSet>
  </DataSets>
  <Body><Height>1in</Height><ReportItems>
    <Textbox Name="tbStore"><Top>0in</Top><Left>0in</Left><Height>0.25in</Height><Width>2.5in</Width><Value>=First(Fields!STORENAME.Value, "BUSRETAIL")</Value></Textbox>
    <Textbox Name="tbBill"><Top>0.3in</Top><Left>0in</Left><Height>0.25in</Height><Width>2.5in</Width><Value>=First(Fields!MASTERID.Value, "BUSRETAIL")</Value></Textbox>
    <Textbox Name="tbSum"><Top>0.6in</Top><Left>0in</Left><Height>0.25in</Height><Width>2.5in</Width><Value>=Sum(Fields!QTY.Value, "BUSRETAILDT")</Value></Textbox>
  </ReportItems></Body>
  <Width>2.8in</Width><PageWidth>3in</PageWidth><PageHeight>4in</PageHeight>
</Report>');

-- ---------------------------------------------------------------- what Builder.DOPOSZIP reads
-- The SKUs as the till sells them (DPRICE its price), and each SKU's outside barcode (defskuview.skuout).
ALTER TABLE defsku ADD COLUMN IF NOT EXISTS skuout varchar(30);
ALTER TABLE sysparm ADD COLUMN IF NOT EXISTS isdel integer DEFAULT 0;
CREATE VIEW defskuviewoff AS
  SELECT k.cid, k.sku, k.rprice AS dprice, s.style, s.stylename AS skuname, s.isdel FROM defsku k JOIN defstyle s ON s.id = k.styleid;
CREATE FUNCTION getday() RETURNS integer LANGUAGE sql AS $$ SELECT to_char(localtimestamp, 'YYYYMMDD')::integer $$;

-- Single-item price rules (单品补充策略), status 2 = in force from DATEBEG to DATEEND (yyyymmdd), in all
-- stores or the listed ones, on listed styles, SKUs or attributes; DISTYPE 1 discount %, 2 price, 3 off.
CREATE TABLE defposone (
  id integer PRIMARY KEY, cid integer NOT NULL, masterid integer, disname varchar(50), allstore integer DEFAULT 1,
  datebeg integer, dateend integer, status integer DEFAULT 1);
CREATE TABLE defposonestore (masterid integer NOT NULL, storeid integer NOT NULL);
CREATE TABLE defposonestyle (masterid integer NOT NULL, styleid integer NOT NULL, distype integer, execontent numeric(14,2));
CREATE TABLE defposonesku (masterid integer NOT NULL, skuid integer NOT NULL, distype integer, execontent numeric(14,2));
CREATE TABLE defattrib (id integer PRIMARY KEY, cid integer NOT NULL, attribname varchar(50));
CREATE TABLE defposoneattrib (masterid integer NOT NULL, attribid integer NOT NULL, distype integer, execontent numeric(14,2));
INSERT INTO defposone(id, cid, masterid, disname, allstore, datebeg, dateend, status) VALUES (1, 1, 1, 'T恤L码特价', 1, 20260101, 20991231, 2);
INSERT INTO defposonesku(masterid, skuid, distype, execontent) VALUES (1, 2, 2, 79);

-- A new package of user p1's company: its record (ID, CID, FILEVER) and the file it is to be zipped to,
-- under the server's file folder (FILENAME_PATH \<company>\POSZIP\PosBase_<id>.zip).
CREATE FUNCTION defposzip_create(p1 numeric, OUT r_out1 refcursor) LANGUAGE plpgsql AS $$
DECLARE v_id integer; v_cid integer; v_code varchar(20);
BEGIN
  SELECT u.cid, y.code INTO v_cid, v_code FROM sysuser u JOIN syscompany y ON y.id = u.cid WHERE u.id = p1;
  INSERT INTO defposzip(cid, userid, filever, filename) VALUES (v_cid, p1, to_char(localtimestamp, 'YYYYMMDDHH24MISS'), 'PosBase.sdf')
    RETURNING id INTO v_id;
  UPDATE defposzip SET filename_path = '\' || v_code || '\POSZIP\PosBase_' || v_id || '.zip' WHERE id = v_id;
  OPEN r_out1 FOR SELECT id, cid, filever, filename_path FROM defposzip WHERE id = v_id;
END $$;
-- The receipt templates the till prints offline: the one parameter 3901 of company p1 names.
CREATE FUNCTION gettempoff(p1 numeric, OUT r_out text) LANGUAGE sql AS $$
  SELECT coalesce(string_agg(t.id::text, ','), '0') FROM systemplate t JOIN sysparm p ON p.cid = t.cid AND p.parmcode = 3901
    WHERE t.cid = p1 AND t.pname = p.parmvalue $$;
-- Package p1 is done: what it holds (p2) and its sizes (p3 "<size> 压缩后 <zipped>", FILESIZE "<size>/<zipped>").
CREATE FUNCTION defposzip_done(p1 numeric, p2 text, p3 text) RETURNS void LANGUAGE sql AS $$
  UPDATE defposzip SET tableinfo = p2, filememo = p3, filesize = replace(p3, ' 压缩后 ', '/') WHERE id = p1 $$;
