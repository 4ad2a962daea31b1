/*
 * Holds Oracle PL/SQL anonymous blocks, PL/SQL fragments and one SQL*Loader control file as text
 * templates with numbered placeholders such as {0}, which callers fill in with table names, column
 * lists, expressions and extra code. Values that change per call come in as bind variables :p1,
 * :p2 and so on, and results go out through :r_out or the cursor :r_out1. Fragments without their
 * own declare section, such as IMPRAT, INSERTMS, MATADD and SAVE, use variables like v_id, v_cid,
 * v_xml and v_sqlerr, so they must be placed inside a block that declares them, for example
 * through ORCL. Most templates follow the same pattern: find a detail row by master id and key
 * with nvl(max(id),0), insert it with Get_Seq when the result is 0, otherwise update its quantity.
 * The numbered slots around the insert and the update take extra code. Because the placeholders
 * use the brace style of string.Format, any literal brace added to a template would have to be
 * written doubled.
 */
namespace Normetro.Frame.Common
{
    public class TSQL
    {
        public const int BUSRETAILDT = 131;
        public const int TMPRETAILDT = 708;
        public const int BUSOUTDTSN = 1764;
        /// <summary>
        /// {0} takes the declarations and {1} the body. XML fragments such as MATADD or SAVE need
        /// v_xml, v_id and the other variables they use to be declared through {0}.
        /// </summary>
        public const string ORCL = "DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;";
        /// <summary>
        /// Runs {0} after savepoint a, with v_id bound from :p1 and v_emit from :p2. When an error
        /// is raised, the block rolls back to the savepoint only if the last three characters of
        /// SQLCODE are not '999'. For example, SQLCODE -20999 yields '999' and keeps the work done
        /// before the error, while -20001 yields '001' and rolls it back. :r_out gets SQLERRM
        /// followed by that three-character suffix, and stays null on success.
        /// </summary>
        public const string SUBMIT = @"declare
v_emit  nvarchar2(255);
v_err   nvarchar2(2000);
v_id    number(10);
begin
    v_id := :p1;
    v_emit := :p2;
    begin
        savepoint a;
        {0}      
    EXCEPTION
        WHEN OTHERS THEN
        if substr(SQLCODE,-3) != '999' then
            rollback to a;
        end if;
        v_err := SQLERRM || substr(SQLCODE,-3);
    end;
    :r_out := v_err;
end;";
        /// <summary>
        /// :p1 is a list of ids that getsplit turns into rows, and {0} runs once per id as g.id
        /// under its own savepoint. A failing id rolls back only its own work. It appends v_doc,
        /// v_act and SQLERRM from character 12, which skips the "ORA-nnnnn: " prefix, together with
        /// a CRLF. {0} is expected to set v_doc and v_act to label the failing row. {1} runs once
        /// after the loop, and :r_out returns the collected errors.
        /// </summary>
        public const string BATCH = @"declare 
v_ids clob;
v_err clob;
v_id number(10);
v_doc nvarchar2(100);
v_act nvarchar2(100);
v_status number(10);
v_isdel number(1);
begin
    v_ids := :p1;
    for g in (select id from table(getsplit(v_ids))) loop
    BEGIN
        savepoint a;
        {0}
    EXCEPTION
       WHEN OTHERS THEN
		rollback to a;
		v_err := v_err || v_doc || v_act || substr(SQLERRM,12,200) || chr(13) || chr(10);
    END;
    end loop;
    {1} --父表SAVE
    :r_out := v_err;
end;";
        /// <summary>
        /// Rows in the {0}ms table point at detail rows through dtid, so they are deleted before
        /// the detail rows in {0}. The table names are spliced into the text, while the id list
        /// reaches the dynamic SQL through USING as :1.
        /// </summary>
        public const string BATCHDELETE2 = @"declare 
v_sql clob;
v_ids clob;
begin
    v_ids := :p1;
    v_sql :='delete from {0}ms where dtid in (select id from table(getsplit(:1)))';    
    execute immediate v_sql using v_ids;
    v_sql :='delete from {0} where id in (select id from table(getsplit(:1)))';    
    execute immediate v_sql using v_ids;
    {1} --父表SAVE
    :r_out := '';
end;";
        /// <summary>
        /// Same as BATCHDELETE2 but without the {0}ms step.
        /// </summary>
        public const string BATCHDELETE = @"declare 
v_sql clob;
v_ids clob;
begin
    v_ids := :p1;
    v_sql :='delete from {0} where id in (select id from table(getsplit(:1)))';    
    execute immediate v_sql using v_ids;
    {1} --父表SAVE
    :r_out := '';
end;";
        /// <summary>
        /// In this control file, {0} is appended to ..\Server to form the input path. {1} is the
        /// target table, {2} the field delimiter, {3} the enclosing character, {4} the column list
        /// and {5} the number of leading records to skip. BINDSIZE and READSIZE are both 2 MB, and
        /// TRAILING NULLCOLS loads short records with null trailing columns.
        /// </summary>
        public const string IMPCTL = @"OPTIONS(ERRORS=-1,BINDSIZE=2097152,READSIZE=2097152,SKIP={5},ROWS=50000)
LOAD DATA
INFILE '..\Server{0}'
INSERT INTO TABLE {1}
FIELDS TERMINATED BY '{2}' 
OPTIONALLY ENCLOSED BY '{3}'
TRAILING NULLCOLS 
( {4} )";
        /// <summary>
        /// An import-row fragment keyed on master, style, colour and ratid, using variables
        /// v_masterid, v_styleid, v_clrid and v_ratid from the enclosing block. The update adds
        /// v_{3}, so the enclosing block must declare a variable named v_ followed by the quantity
        /// column name. {4} and {5} are the insert column list and its values, {1} runs after an
        /// insert and {2} after an update.
        /// </summary>
        public const string IMPRAT = @"
select nvl(max(id),0) into v_id from {0} where masterid=v_masterid and styleid=v_styleid and clrid=v_clrid and ratid=v_ratid;
if v_id=0 then
    v_id := Get_Seq('{0}');
    insert into {0}(id,cid,masterid,{4})
    values(v_id, v_cid, v_masterid,{5});
    {1}
else
    update {0} set {3}={3}+v_{3} where id=v_id;
    {2}
end if;";
        /// <summary>
        /// {0} and {1} are spliced directly before masterid, so each must end with a comma when it
        /// is not empty.
        /// </summary>
        public const string IMPSKUAT = @"
    insert into impmatrixdt(id,cid,{0} masterid,skuid,qty)
    values(Get_Seq('impmatrixdt'), v_cid, {1} v_masterid,v_skuid,g.qty);";
        /// <summary>
        /// Same shape as IMPRAT, but the match condition is supplied as {4}, the added column is
        /// {5} and the insert column list and values are {6} and {7}. {3} runs after either branch.
        /// </summary>
        public const string IMPSKU = @"
select nvl(max(id),0) into v_id from {0} where masterid=v_masterid and {4};
if v_id=0 then
    v_id := Get_Seq('{0}');
    insert into {0}(id,cid,masterid,{6})
    values(v_id, v_cid, v_masterid,{7});
    {1}
else
    update {0} set {5}={5}+v_{5} where id=v_id;
    {2}
end if;
{3}";
        /// <summary>
        /// Has no lookup, so each imported row becomes a new detail row even when the key repeats.
        /// Note that the column list and values move to {3} and {4}.
        /// </summary>
        public const string IMPSKU2 = @"
    v_id := Get_Seq('{0}');
    insert into {0}(id,cid,masterid,{3})
    values(v_id, v_cid, v_masterid,{4});
    {1}
{2}";
        /// <summary>
        /// :p1 is the company id and :p2 the master id. Each row of query {4} adds 1 for its
        /// material in column {5}. select max(id) returns null rather than raising when there is no
        /// match, which is why the test is "is null". For example, a material that appears three
        /// times ends with a value of 3.
        /// </summary>
        public const string IMPMAT = @"
declare
    v_id number(10);
    v_cid number(10);
    v_masterid number(10);
begin
v_cid := :p1;
v_masterid := :p2;
for g in ({4}) loop
    select max(id) into v_id from {0} where masterid=v_masterid and matid=g.id;
    if v_id is null then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,matid,{5})
        values(v_id, v_cid, v_masterid,g.id,1);
        {1}
    else
        update {0} set {5}={5}+1 where id=v_id;
        {2}
    end if;
end loop;
{3}
end;";
        /// <summary>
        /// The block walks staging table {0}, which must have a row_num column, and runs {2} per
        /// row under a savepoint. A failed row is rolled back, and its message from GetErrMsg is
        /// stored in sysimportdt with the source row number. After {4} and the commit, the summary
        /// counts total and successful rows: 10 rows with 2 errors gives 8 successes. filelog keeps
        /// the text after the last backslash, so 'C:\x\a.txt' becomes 'a.txt'. The staging table
        /// {5} is dropped last.
        /// </summary>
        public const string IMPORT = @"declare
v_id number(10);
v_cid number(10);
v_impid number(10);
v_beg timestamp;
v_cnt number(10);
v_rowno number(10);
v_rownum number(10);
v_errno number(10);
v_log nvarchar2(100);
v_filememo nvarchar2(500);
v_sqlerr nvarchar2(2000);
{1}
begin
v_impid := :p1;
v_log := :p2;
v_beg := :p3;
v_rowno := 0;
v_errno := 0;
v_cid := {3};
for g in (select * from {0}) loop
BEGIN
    v_rowno := v_rowno+1;
    v_rownum := g.row_num;
    savepoint a;
    {2}
EXCEPTION
	WHEN OTHERS THEN
		rollback to a;
        v_sqlerr := GetErrMsg(v_cid, SQLERRM);
        v_errno := v_errno+1;
        insert into sysimportdt(id,cid,masterid,rowno,errmsg)
        values(get_seq('sysimportdt'),v_cid,v_impid,v_rownum,v_sqlerr);
END;
end loop;
{4} --父表SAVE
commit;
v_filememo := '共有 '||v_rowno||' 条，成功 '||to_char(v_rowno-v_errno)||' 条';
if v_errno>0 then
    v_filememo := v_filememo||'，失败 '||v_errno||' 条
详细失败信息打开导入记录和 日志
'||v_impid;
end if;
update sysimport set status=4, endtime=sysdate, filememo=v_filememo 
, filelog=substr(v_log,INSTR(v_log,'\',-1,1)+1), filelog_path=v_log, spans=DateDiffS(systimestamp,v_beg)
where id=v_impid;
execute immediate 'drop table {5}';
:r_out := v_filememo;
end;";
        
        /// <summary>
        /// Each R element carries the material id in S and the quantity in Q. {1} and {2} are the
        /// company and master id expressions spliced into the text, {6} is the key column and {7}
        /// the quantity column. {8} sits behind "--", so only its first line is commented out.
        /// :r_out returns the v_id of the last row handled.
        /// </summary>
        public const string MATADD = @"v_xml:= xmlType.createXML(:p1);
for g in (select extractvalue(VALUE(t), 'R/S') matid,extractvalue(VALUE(t), 'R/Q') qty 
    FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
    select nvl(max(id),0) into v_id from {0} where masterid={2} and {6}=g.matid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{6},{7})
        values(v_id, {1}, {2}, g.matid, g.qty);
        {3}
    else
        update {0} set {7}={7}+g.qty where id=v_id;
        {4}
    end if;
end loop;
--{8}
{5}
:r_out := v_id;";
        /// <summary>
        /// First resolves :p1 as a SKU, and filters on SKUID when that SKU has sndays&gt;0. When
        /// getskuid raises, it tries the code as a style of the user's company with sndays&gt;0 and
        /// filters on STYLEID. Every path that leaves the filter null ends in geterr, including a
        /// resolved SKU without sndays. The returned text starts with " AND " so it can be appended
        /// to a where clause.
        /// </summary>
        public const string SCANSKUSN = @"declare
v_sku varchar2(50);v_style varchar2(50);v_userid number(10);
v_skuid number(10);v_isms number(1);v_styleid number(10);
v_filter nvarchar2(100);v_cnt number(10);
begin
v_sku:= :p1; v_userid := :p2;
begin    
    v_skuid := getskuid(v_sku,v_userid,v_isms);    
    select count(1) into v_cnt from defskuview where id=v_skuid and sndays>0;
    if v_cnt>0 then
        v_filter := ' AND ACCSTOCKSNVIEW.SKUID='||v_skuid;
    end if;
exception
    WHEN OTHERS THEN
    v_style := GetStyle(v_sku,v_userid);
    if v_style is null then
        geterr(substr(sqlerrm,12,500));
    else
        select max(a.id) into v_styleid from defstyle a, sysuser b 
        where a.style=v_style and a.cid=b.cid and b.id=v_userid and a.sndays>0;
        if v_styleid is null then
            geterr(v_style||' 款号没有设置有效天数！');
        else
            v_filter := ' AND ACCSTOCKSNVIEW.STYLEID='||v_styleid;
        end if;
    end if;
end;
if v_filter is null then
    geterr(v_sku||' 条码没有设置有效天数！');
end if;
:r_out := v_filter;
end;";
        /// <summary>
        /// Same lookups as SCANSKUSN, but nothing raises an error; when no SKU or style qualifies,
        /// :r_out is null.
        /// </summary>
        public const string SCANSKUSN2 = @"declare
v_sku varchar2(50);v_style varchar2(50);v_userid number(10);
v_skuid number(10);v_isms number(1);v_styleid number(10);
v_filter nvarchar2(100);v_cnt number(10);
begin
v_sku:= :p1; v_userid := :p2;
begin    
    v_skuid := getskuid(v_sku,v_userid,v_isms);    
    select count(1) into v_cnt from defskuview where id=v_skuid and sndays>0;
    if v_cnt>0 then
        v_filter := ' AND ACCSTOCKSNVIEW.SKUID='||v_skuid;
    end if;
exception
    WHEN OTHERS THEN
    v_style := GetStyle(v_sku,v_userid);
    if v_style is not null then
        select max(a.id) into v_styleid from defstyle a, sysuser b 
        where a.style=v_style and a.cid=b.cid and b.id=v_userid and a.sndays>0;
        if v_styleid is not null then
            v_filter := ' AND ACCSTOCKSNVIEW.STYLEID='||v_styleid;
        end if;
    end if;
end;
:r_out := v_filter;
end;";
        /// <summary>
        /// Runs only for unique-code SKUs, where v_isms=1. Quantity +1 records v_sku as a code row
        /// linked to detail v_id, and -1 deletes that code and raises an error if it is absent. A
        /// quantity of 2 fails the abs check.
        /// </summary>
        public const string INSERTMS = @"
--记录唯一码beg
if v_isms=1 then
    if abs(v_qty)!=1 then
        geterr('唯一码扫入数量必须是正负【1】！');
    end if;
    if v_qty=1 then
        insert into {0}ms(id,cid,masterid,mastercode,skuid,dtid)
        values(Get_Seq('{0}ms'),v_cid,v_masterid,v_sku,v_skuid,v_id);
    else
        select count(1) into v_cnt from {0}ms where masterid=v_masterid and mastercode=v_sku;
        if v_cnt=0 then
            geterr('唯一码不存在，不能冲掉！');
        end if;
        delete from {0}ms where masterid=v_masterid and mastercode=v_sku;
    end if;
end if;
--记录唯一码end
";
        /// <summary>
        /// S holds a scanned code, which getskuid resolves using user {9}, and checkbrand then
        /// validates the result. {8} runs only for rows that already exist, before their quantity
        /// is increased.
        /// </summary>
        public static string BATCHSCAN = @"v_xml:= xmlType.createXML(:p1);
for g in (select extractvalue(VALUE(t), 'R/S') sku,extractvalue(VALUE(t), 'R/Q') qty 
    FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
    v_skuid := getskuid(g.sku,{9},v_isms);    
    checkbrand('',v_skuid,{9});
    select nvl(max(id),0) into v_id from {0} where masterid={2} and {6}=v_skuid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{6},{7})
        values(v_id, {1}, {2}, v_skuid, g.qty);
        {3}
    else
        {8}
        update {0} set {7}={7}+g.qty where id=v_id;
        {4}
    end if;
    --MS
end loop;
{5}
:r_out := v_id;";
        /// <summary>
        /// Same rule as INSERTMS, driven by the XML loop. It uses g.qty and g.sku, with {1} as the
        /// company and {2} as the master id spliced in as text.
        /// </summary>
        public static string BATCHSCANMS = @"
    --记录唯一码beg
    if v_isms=1 then
        if abs(g.qty)!=1 then
            geterr('唯一码扫入数量必须是正负【1】！');
        end if;
        if g.qty=1 then
            insert into {0}ms(id,cid,masterid,mastercode,skuid,dtid)
            values(Get_Seq('{0}ms'),{1},{2},g.sku,v_skuid,v_id);
        else
            select count(1) into v_cnt from {0}ms where masterid={2} and mastercode=g.sku;
            if v_cnt=0 then
                geterr('唯一码不存在，不能冲掉！');
            end if;
            delete from {0}ms where masterid={2} and mastercode=g.sku;
        end if;
    end if;
    --记录唯一码end";
        /// <summary>
        /// Sets the quantity instead of adding to it. An existing row with Q=0 is deleted, but an
        /// unmatched SKU with Q=0 is still inserted with 0. For example, an existing row of 5 with
        /// Q=3 becomes 3.
        /// </summary>
        public static string SKUDOCADD = @"v_xml:= xmlType.createXML(:p1);
for g in (select extractvalue(VALUE(t), 'R/S') skuid,extractvalue(VALUE(t), 'R/Q') qty 
    FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
    checkbrand('',g.skuid,{8});
    select nvl(max(id),0) into v_id from {0} where masterid={2} and {6}=g.skuid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{6},{7})
        values(v_id, {1}, {2}, g.skuid, g.qty);
        {3}
    elsif g.qty=0 then
        delete {0} where id=v_id;
    else
        update {0} set {7}=g.qty where id=v_id;
        {4}
    end if;
end loop;
{5}
:r_out := v_id;";
        /// <summary>
        /// Adds Q to any existing row for the same SKU. {9} is the user passed to checkbrand, and
        /// {8} sits behind "--".
        /// </summary>
        public static string SKUADD = @"v_xml:= xmlType.createXML(:p1);
for g in (select extractvalue(VALUE(t), 'R/S') skuid,extractvalue(VALUE(t), 'R/Q') qty 
    FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
    checkbrand('',g.skuid,{9});
    select nvl(max(id),0) into v_id from {0} where masterid={2} and {6}=g.skuid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{6},{7})
        values(v_id, {1}, {2}, g.skuid, g.qty);
        {3}
    else
        update {0} set {7}={7}+g.qty where id=v_id;
        {4}
    end if;
end loop;
--{8}
{5}
:r_out := v_id;";
        /// <summary>
        /// Has no lookup, so every R element inserts a new row, and {4} has no place in the text.
        /// </summary>
        public static string SKUADD2 = @"v_xml:= xmlType.createXML(:p1);
for g in (select extractvalue(VALUE(t), 'R/S') skuid,extractvalue(VALUE(t), 'R/Q') qty 
    FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
    checkbrand('',g.skuid,{9});
    v_id := Get_Seq('{0}');
    insert into {0}(id,cid,masterid,{6},{7})
    values(v_id, {1}, {2}, g.skuid, g.qty);
    {3}
end loop;
--{8}
{5}
:r_out := v_id;";
        /// <summary>
        /// Sets the quantity for each listed SKU, then handles SKUs of style {8} that are missing
        /// from the XML. The '{0}'='BUSPANDDT' test compares the substituted text at run time and
        /// is case sensitive. Only that exact table zeroes the missing rows; any other table
        /// deletes them.
        /// </summary>
        public static string STYLEADD = @"v_xml:= xmlType.createXML(:p1);
for g in (select extractvalue(VALUE(t), 'R/S') skuid,extractvalue(VALUE(t), 'R/Q') qty 
    FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
    checkbrand('',g.skuid,{9});
    select nvl(max(id),0) into v_id from {0} where masterid={2} and {6}=g.skuid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{6},{7})
        values(v_id, {1}, {2}, g.skuid, g.qty);
        {3}
    else
        update {0} set {7}=g.qty where id=v_id;
        {4}
    end if;
end loop;
if '{0}'='BUSPANDDT' then
    update {0} set {7}=0 where masterid={2} and {6} in (select id from defsku where styleId='{8}' and id not in (select extractvalue(VALUE(t), 'R/S') id FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t));
else
    delete from {0} where masterid={2} and {6} in (select id from defsku where styleId='{8}' and id not in (select extractvalue(VALUE(t), 'R/S') id FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t));
end if;
{5}
:r_out := v_id;";
        /// <summary>
        /// Rows are keyed on style, colour and ratid taken from the S, C and R elements, and Q is
        /// added to any existing row.
        /// </summary>
        public static string RATADD = @"v_xml:= xmlType.createXML(:p1);
for g in (select extractvalue(VALUE(t), 'R/S') styleid, extractvalue(VALUE(t), 'R/C') clrid 
    ,extractvalue(VALUE(t), 'R/R') ratid ,extractvalue(VALUE(t), 'R/Q') qty 
    FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop

    select nvl(max(id),0) into v_id from {0} where masterid={2} and styleid=g.styleid
         and clrid=g.clrid and ratid=g.ratid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,styleid,clrid,ratid,{6})
        values(v_id, {1}, {2}, g.styleid, g.clrid, g.ratid, g.qty);
        {3}
    else
        update {0} set {6}={6}+g.qty where id=v_id;
        {4}
    end if;
end loop;
{5}
:r_out := v_id;";
        /// <summary>
        /// Style {7} is fixed, quantities are set rather than added, and the rows of that style
        /// whose colour and ratid pair is not in the XML are deleted. The XML therefore becomes the
        /// complete list for that style.
        /// </summary>
        public static string RATSTYLEADD = @"v_xml:= xmlType.createXML(:p1);
for g in (select extractvalue(VALUE(t), 'R/C') clrid 
    ,extractvalue(VALUE(t), 'R/R') ratid ,extractvalue(VALUE(t), 'R/Q') qty 
    FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
    select nvl(max(id),0) into v_id from {0} where masterid={2} and styleid={7}
         and clrid=g.clrid and ratid=g.ratid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,styleid,clrid,ratid,{6})
        values(v_id, {1}, {2}, {7}, g.clrid, g.ratid, g.qty);
        {3}
    else
        update {0} set {6}=g.qty where id=v_id;
        {4}
    end if;
end loop;
delete from {0} a where a.masterid={2} and a.styleid={7} and not exists (select 1 from 
    (select extractvalue(VALUE(t), 'R/C') clrid,extractvalue(VALUE(t), 'R/R') ratid FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) g
    where a.clrid=g.clrid and a.ratid=g.ratid);
{5}
:r_out := v_id;";
        /// <summary>
        /// :p1 is the SKU id, :p2 an XML list of codes, :p3 the quantity and :p4 the master id. {8}
        /// can supply a known detail id, where 0 means look it up. Condition {7} forces a new row.
        /// Every R element then records its C and D codes in the {3}ms table, linked to the detail
        /// row through dtid.
        /// </summary>
        public static string MSSCAN = @"declare
v_xml xmlType;v_userid number(10);
v_skuid number(10);v_masterid number(10);
v_id number(10);v_cid number(10);v_qty number(10);
begin
    v_skuid := :p1;  
    v_xml := xmlType.createXML(:p2);
    v_qty := :p3;
    v_masterid := :p4;
    
    select cid into v_cid from defsku where id=v_skuid;

    v_id := {8};
    if v_id=0 then
        select nvl(max(id),0) into v_id from {0} where masterid=v_masterid and {5}=v_skuid;
    end if;

    if v_id=0 or {7} then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{5},{6})
        values(v_id, v_cid, v_masterid, v_skuid, v_qty);
        {1}
    else
        update {0} set {6}={6}+v_qty where id=v_id;
        {2}
    end if;

    for g in (select extractvalue(VALUE(t), 'R/C') code,extractvalue(VALUE(t), 'R/D') code2 
        FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
        insert into {3}ms(id,cid,masterid,mastercode,mastercode2,skuid,dtid)
        values(Get_Seq('{3}ms'),v_cid,v_masterid,g.code,g.code2,v_skuid,v_id);
    end loop;
    {4}
    :r_out := v_id;
end;";
        /// <summary>
        /// When the code is not a SKU but GetStyle finds a style, no error is raised, v_skuid stays
        /// null and nothing is written. In that case the cursor returns the style. For tables other
        /// than TMPRETAILDT, a SKU not flagged as unique whose style has isms=1 and whose {0}MS
        /// table is listed in systable sets msscan to 1 and also writes nothing. The lookup uses
        /// min(id) narrowed by {8}, and {9} runs before an update.
        /// </summary>
        public static string SCANSKU = @"declare
v_sku varchar2(50);v_style varchar2(50);v_userid number(10);
v_qty number(13,3);v_skuid number(10);v_isms number(1);v_msscan number(1);
v_masterid number(10);v_id number(10);v_id2 number(10);v_cid number(10);v_cnt number(10);
begin
v_sku:= :p1; v_qty:= :p2; v_userid := :p3; v_masterid := :p4;
begin    
    v_skuid := getskuid(v_sku,v_userid,v_isms);    
exception
    WHEN OTHERS THEN
    v_style := GetStyle(v_sku,v_userid);
    if v_style is null then
        geterr(substr(sqlerrm,12,500));          
    end if;
end;
v_msscan := 0;
if nvl(v_skuid,0)>0 then
    if '{0}'!='TMPRETAILDT' and nvl(v_isms,0)!=1 then
        select count(1) into v_cnt from defstyle a, defsku b where a.isms=1 and a.id=b.styleid and b.id=v_skuid;
        if v_cnt>0 then
           select count(1) into v_cnt from systable where realtable='{0}MS';
            if v_cnt>0 then
                v_msscan := 1;
            end if;
        end if;
    end if;
    if v_msscan = 0 then
        select cid into v_cid from sysuser where id=v_userid;
        select nvl(min(id),0) into v_id from {0} where masterid=v_masterid and {5}=v_skuid {8};
        
        if v_id=0 or {7} then
            v_id := Get_Seq('{0}');
            insert into {0}(id,cid,masterid,{5},{6})
            values(v_id, v_cid, v_masterid, v_skuid, v_qty);
            {1}
        else
            {9}
            update {0} set {6}={6}+v_qty where id=v_id;
            {2}
        end if;
        {3}
        {4}
    end if;
end if;
open :r_out1 for select v_id id, v_sku sku, v_style style, v_skuid skuid, v_msscan msscan from dual;
end;";
        /// <summary>
        /// Returns the style of a resolved SKU through defskuv. When either step raises, it falls
        /// back to GetStyle and raises an error if that also finds nothing.
        /// </summary>
        public const string SCANSTYLE = @"declare
v_sku varchar2(50);v_style varchar2(50);v_userid number(10);v_skuid number(10);v_isms number(1);
begin
v_sku:= :p1;  v_userid := :p2;
begin    
    v_skuid := getskuid(v_sku,v_userid,v_isms);    
    select style into v_style from defskuv where id=v_skuid;
exception
    WHEN OTHERS THEN
    v_style := GetStyle(v_sku,v_userid);
    if v_style is null then
        geterr(substr(sqlerrm,12,500));          
    end if;
end;
:r_out := v_style;
end;";
        /// <summary>
        /// {7} is passed as the third argument of getmatid. A null or 0 material id skips all
        /// writes, and the cursor then returns a null id.
        /// </summary>
        public static string SCANMAT = @"declare
v_mat varchar2(50);v_userid number(10);
v_qty number(14,2);v_matid number(10);
v_masterid number(10);v_id number(10);v_cid number(10);v_cnt number(10);
begin
v_mat:= :p1; v_qty:= :p2; v_userid := :p3; v_masterid := :p4;
  
v_matid := getmatid(v_mat,v_userid,{7});    

if nvl(v_matid,0)>0 then
    select cid into v_cid from sysuser where id=v_userid;
    select nvl(max(id),0) into v_id from {0} where masterid=v_masterid and {5}=v_matid;    
    if v_id=0  or {8} then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{5},{6})
        values(v_id, v_cid, v_masterid, v_matid, v_qty);
        {1}
    else
        update {0} set {6}={6}+v_qty where id=v_id;
        {2}
    end if;
    {3}
    {4}
end if;
open :r_out1 for select v_id id, v_mat mat from dual;

end;";
        /// <summary>
        /// {0} is the select list over t and must yield an id column. Each row is updated in table
        /// {2} with set clause {3} under its own savepoint, with {1} run before the update and {4}
        /// after it. A success adds tmpmsg(id) with no message. A failure rolls back that row and
        /// stores expression {6} read from {7}, followed by the error text. The cursor returns all
        /// tmpmsg rows before {5} runs.
        /// </summary>
        public static string SAVE = @"v_xml:= xmlType.createXML(:p1);
for g in (select {0} FROM TABLE(xmlsequence(extract(v_xml, '/T/R'))) t) loop
v_id := g.id;
BEGIN
    savepoint a;
    {1}
    UPDATE {2} SET {3} WHERE ID=v_id;
    {4}
    insert into tmpmsg(id) values(v_id);
EXCEPTION
	WHEN OTHERS THEN
		rollback to a;
        v_sqlerr := geterrm(SQLERRM,200);
        select to_char({6})||' 修改失败：'||v_sqlerr into v_sqlerr from {7}  WHERE ID=v_id;
        insert into tmpmsg(id,msg) values(v_id, v_sqlerr);   
END; 
end loop;
open :r_out1 for select * from tmpmsg;
{5}";
    }
}
