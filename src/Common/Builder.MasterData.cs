/*
 * Runs master-data toolbar actions. Each action takes a JSON string it never reads and returns a
 * JsonOut; errors are caught and shown as warnings instead of reaching the caller. The box action
 * can first run a server-side check for the open record through _Wait.RunAync, then prompts for a
 * box code and opens or reloads an edit screen on the matching defbox row. The other actions
 * either hand a prompted value to a stored procedure or refresh each active currency's two
 * exchange rates from RateApi.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Normetro.Frame;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        /// <summary>
        /// The first delegate given to _Wait.RunAync only works on an edit screen holding a saved
        /// item (_ItemId &gt; 0); the second delegate prompts for the code. jout is returned
        /// untouched, so success keeps its default.
        /// </summary>
        public JsonOut DEFBOX_SCAN(string jin)
        {
            JsonOut jout = new JsonOut();
            try
            {
                _Wait.RunAync(() =>
                {
                    if (_UI is DataEdit && _ItemId > 0)
                    {
                        // The call text fills the {0} slot of the PL/SQL block below; with _ItemId
                        // 42 it reads DEFBOX_CHECK(42,v_emit);.
                        string strV = string.Format("DEFBOX_CHECK({0},v_emit);", _ItemId);
                        // The block binds :p1 and :p2 to v_id and v_emit. On any error whose
                        // SQLCODE does not end in 999 it rolls back to savepoint a. It returns
                        // SQLERRM followed by the last three SQLCODE digits through :r_out, which
                        // stays null when nothing fails.
                        strV = string.Format(@"declare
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
end;", strV);

                        DoWhile(strV, "");
                    }
                }, () =>
                {
                    InputBox ib = new InputBox();
                    ib.Label = "请扫入箱码";
                    if (ib.Open())
                    {
                        // max(id) picks the newest defbox row of this company whose masterid
                        // equals the trimmed scan; the check below treats 0 as not found.
                        int v_id = Func.ConvertInt(_DB.ExecuteScalarStr("select max(id) from defbox where cid=:1 and masterid=:2",_UI.CID, ib.Value.Trim()));
                        if (v_id == 0)
                        {
                            ShowWarning("找不到箱码 " + ib.Value);
                            return;
                        }
                        // A list screen opens a new edit window on the found box, while an edit
                        // screen is retargeted in place and reloaded by DoRefresh.
                        if (_UI is DataList)
                        {
                            OpenEdit(T.ID, v_id);
                        }
                        else if (_UI is DataEdit)
                        {
                            (_UI as DataEdit).TableId = T.ID;
                            (_UI as DataEdit).ItemId = v_id;
                            DoRefresh();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return jout;
        }

        public JsonOut SYSROLE_COPY(string jin)
        {
            JsonOut jout = new JsonOut();
            try
            {
                InputBox ib = new InputBox();
                ib.Label = "请输入来源账套编号";
                if (ib.Open())
                {
                    // The procedure gets the current user id and the typed value untrimmed; a
                    // cancelled dialog runs nothing.
                    _DB.ExecuteNonQuery("SYSROLE_COPY", _UserId, ib.Value);
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return jout;
        }

        public JsonOut DEFCURRENCY_GET(string jin)
        {
            JsonOut jout = new JsonOut();
            try
            {
                // Only non-deleted currencies of this company are refreshed; column 1 (ccode) is
                // sent to RateApi and column 0 (id) keys the update.
                DataSet ds = _DB.ExecuteDataSetStr("select id, ccode from defcurrency where isdel=0 and cid=:1", _UI.CID);
                foreach(DataRow dr in ds.Tables[0].Rows)
                {
                    RateResult res = RateApi.GetRate(dr[1].ToString());
                    // A failed lookup warns with the currency code followed by the reason and
                    // moves on, so one bad code does not stop the others.
                    if (res.error_code != 0)
                    {
                        ShowWarning(dr[1] + res.reason);
                        continue;
                    }
                    
                    // EXCHANGE and EXCHANGE2 come from the first and second entries of res.result,
                    // so a reply with fewer than two entries throws and ends the loop in the catch
                    // below.
                    _DB.ExecuteNonQueryStr("update defcurrency set EXCHANGE=:1, EXCHANGE2=:2, modifytime=sysdate where id=:3",
                        res.result[0].exchange, res.result[1].exchange, dr[0]);
                }
                // success is set only after the loop finishes; an exception skips this line and
                // leaves success at its default.
                jout.success = true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return jout;
        }
    }
}
