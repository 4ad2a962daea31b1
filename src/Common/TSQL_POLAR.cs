/*
 * Holds SQL block templates with numbered placeholders such as {0} for the detail table, {2} for
 * the master id and {6}/{7} for key and quantity columns. Init copies them once into the matching
 * TSQL static fields. Most templates read rows of an XML parameter :p1 of the form /T/R. For each
 * row they find an existing detail row through nvl(max(id),0), where 0 means no row was found.
 * They then insert with a new Get_Seq id or update the existing row, run the extra statements {3}
 * or {4}, and return the last id in :r_out. The scan templates are spliced into existing TSQL text
 * rather than replacing it.
 */
using System;

namespace Normetro.Frame.Common
{
    public class TSQL_POLAR
    {
        #region 携带对象
        /// <summary>
        /// S holds SKU text that getskuid turns into an id, and Q holds the quantity; a matching
        /// row gets the quantity added, so 3 existing plus 2 scanned gives 5.
        /// </summary>
        public const string BATCHSCAN = 
@"v_xml:= :p1;
for g in (select unnest(xpath('/R/S/text()',t))::text sku, to_number(unnest(xpath('/R/Q/text()',t))::text) qty 
    FROM  unnest(xpath('/T/R',v_xml)) t) loop
    v_skuid := getskuid(g.sku,{9},v_isms);    
    checkbrand('',v_skuid,{9});
    select nvl(max(id),0) into v_id from {0} where masterid={2} and {6}=v_skuid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{6},{7})
        values(v_id, {1}, {2}, v_skuid, g.qty);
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
        /// Same as BATCHSCAN, but S already holds a numeric SKU id. SKUADD2 below skips the lookup
        /// and inserts a new row for every XML row, so repeated SKUs give separate rows.
        /// </summary>
        public const string SKUADD =
@"v_xml:= :p1;
for g in (select to_number(unnest(xpath('/R/S/text()',t))::text) skuid,to_number(unnest(xpath('/R/Q/text()',t))::text) qty 
    FROM unnest(xpath('/T/R',v_xml)) t) loop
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

        ///多选的，数量总是新增
        public const string SKUADD2 =
@"v_xml:= :p1;
for g in (select to_number(unnest(xpath('/R/S/text()',t))::text) skuid,to_number(unnest(xpath('/R/Q/text()',t))::text) qty 
    FROM unnest(xpath('/T/R',v_xml)) t) loop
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
        /// Overwrites the quantity instead of adding, so 3 existing plus 2 sent gives 2. It then
        /// deletes rows of style '{8}' whose SKU id is missing from the XML, which leaves the
        /// style's rows equal to the posted set.
        /// </summary>
        public const string STYLEADD =
@"v_xml:= (:p1);
for g in (select to_number(unnest(xpath('/R/S/text()',t))::text) skuid,to_number(unnest(xpath('/R/Q/text()',t))::text) qty 
    FROM unnest(xpath('/T/R',v_xml)) t) loop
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
delete from {0} where masterid={2} and {6} in (select id from defsku where styleId='{8}' and id not in (select to_number(unnest(xpath('/R/S/text()',t))::text) id FROM unnest(xpath('/T/R',v_xml)) t));
{5}
:r_out := v_id;";

        /// <summary>
        /// Keys rows on style {7}, colour C and ratio A, and adds to quantity column {6}.
        /// </summary>
        public const string RATADD =
@"v_xml:= (:p1);
for g in (select to_number(unnest(xpath('/R/C/text()',t))::text) clrid 
    ,to_number(unnest(xpath('/R/A/text()',t))::text) ratid ,to_number(unnest(xpath('/R/Q/text()',t))::text) qty 
    FROM unnest(xpath('/T/R',v_xml)) t) loop
    select nvl(max(id),0) into v_id from {0} where masterid={2} and styleid={7}
         and clrid=g.clrid and ratid=g.ratid;
    if v_id=0 then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,styleid,clrid,ratid,{6})
        values(v_id, {1}, {2}, {7}, g.clrid, g.ratid, g.qty);
        {3}
    else
        update {0} set {6}={6}+g.qty where id=v_id;
        {4}
    end if;
end loop;
{5}
:r_out := v_id;";

        /// <summary>
        /// Reads the ratio from element R, not A. It sets the quantity instead of adding it, then
        /// deletes rows of style {7} whose colour and ratio pair is not in the XML.
        /// </summary>
        public const string RATSTYLEADD =
@"v_xml:= (:p1);
for g in (select to_number(unnest(xpath('/R/C/text()',t))::text) clrid 
    ,to_number(unnest(xpath('/R/R/text()',t))::text) ratid ,to_number(unnest(xpath('/R/Q/text()',t))::text) qty 
    FROM unnest(xpath('/T/R',v_xml)) t) loop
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
    (select to_number(unnest(xpath('/R/C/text()',t))::text) clrid,to_number(unnest(xpath('/R/R/text()',t))::text) ratid FROM unnest(xpath('/T/R',v_xml)) t) g
    where a.clrid=g.clrid and a.ratid=g.ratid);
{5}
:r_out := v_id;";

        /// <summary>
        /// A full block with its own declarations: p1 SKU id, p2 XML of codes, p3 quantity, p4
        /// master id. It writes one {3}ms row per C/D code pair, and when condition {7} is true it
        /// always inserts instead of adding to an existing row.
        /// </summary>
        public const string MSSCAN =
@"declare
v_xml xmlType;v_userid number(10);
v_skuid number(10);v_masterid number(10);
v_id number(10);v_cid number(10);v_qty number(10);
begin
    v_skuid := :p1;  
    v_xml := (:p2);
    v_qty := :p3;
    v_masterid := :p4;
    
    select cid into v_cid from defsku where id=v_skuid;
    for g in (select unnest(xpath('/R/C/text()',t))::text code,unnest(xpath('/R/D/text()',t))::text code2 
        FROM unnest(xpath('/T/R',v_xml)) t) loop
        insert into {3}ms(id,cid,masterid,mastercode,mastercode2,skuid)
        values(Get_Seq('{3}ms'),v_cid,v_masterid,g.code,g.code2,v_skuid);
    end loop;
    select nvl(max(id),0) into v_id from {0} where masterid=v_masterid and {5}=v_skuid;

    if v_id=0 or {7} then
        v_id := Get_Seq('{0}');
        insert into {0}(id,cid,masterid,{5},{6})
        values(v_id, v_cid, v_masterid, v_skuid, v_qty);
        {1}
    else
        update {0} set {6}={6}+v_qty where id=v_id;
        {2}
    end if;
    {4}
    :r_out := v_id;
end;";
        #endregion

        #region 携带资料
        /// <summary>
        /// Spliced by Init ahead of TSQL.SCANSKU's own cursor line, so this insert into tmpscan
        /// runs first and its cursor is returned instead.
        /// </summary>
        public const string SCANSKU = 
@"
insert into tmpscan(id,sku,style,skuid,msscan)
select v_id, v_sku, v_style, v_skuid, v_msscan from dual;
open :r_out1 for select * from tmpscan;
";
        public const string SCANMAT =
@"
insert into tmpscan(id,sku)
select v_id, v_mat from dual;
open :r_out1 for select id,sku mat from tmpscan;
";
        /// <summary>
        /// Each XML row runs in its own savepoint. A failing row is rolled back alone and its
        /// message is stored in tmpmsg. Successful rows store only their id, and the cursor returns
        /// every row's outcome.
        /// </summary>
        public const string SAVE =
@"v_xml:= :p1;
for g in (select {0} FROM unnest(xpath('/T/R',v_xml)) t) loop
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
        #endregion

        /// <summary>
        /// Guards Init so the splicing below happens once; a second splice would insert the
        /// fragments again.
        /// </summary>
        private static bool isInit;
        public static void Init()
        {
            if (!isInit)
            {
                TSQL.BATCHSCAN = BATCHSCAN;

                TSQL.SKUADD = SKUADD;
                TSQL.SKUADD2 = SKUADD2;
                TSQL.STYLEADD = STYLEADD;
                TSQL.RATADD = RATADD;
                TSQL.RATSTYLEADD = RATSTYLEADD;

                TSQL.MSSCAN = MSSCAN;
                
                TSQL.SAVE = SAVE;

                // IndexOf returns -1 when the text has no "open :r_out1", and Insert then throws.
                int i = TSQL.SCANSKU.IndexOf("open :r_out1");
                // "--" goes in first so the fragment is then placed before it, which turns the
                // original cursor line into a comment. In the reverse order the original cursor
                // would stay active.
                TSQL.SCANSKU = TSQL.SCANSKU.Insert(i, "--");
                TSQL.SCANSKU = TSQL.SCANSKU.Insert(i, SCANSKU);

                i = TSQL.SCANMAT.IndexOf("open :r_out1");
                TSQL.SCANMAT = TSQL.SCANMAT.Insert(i, "--");
                TSQL.SCANMAT = TSQL.SCANMAT.Insert(i, SCANMAT);

                isInit = true;
            }
        }
    }
}
