/*
 * Static helpers that log in through U8Login and UfDbKit and move data between that system and the
 * application database. UFLogin creates one shared m_login on first use and, before that, asks
 * once for the project table name, which it keeps in an app setting. AddMap reads five code and
 * name lists through that login and sends each list, tagged with a bit flag, to ufmap_set.
 * AddVouch stores its Builder in _edit, and the m_objPz_Save handlers use it to report the saved
 * voucher's period and number through UFVouch_OutOK. Because all state is static, every caller
 * shares one login and one _edit.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;
using U8Login;
using ADODB;
using UfDbKit;
namespace Normetro.Frame.WinUI
{
    public partial class UF
    {
        /// <summary>
        /// Created once and reused by every later call; it is reset to null after a failed non-isU8
        /// login so the next call tries again.
        /// </summary>
        static U8Login.clsLogin m_login;
        static Builder _edit;   //AddVouch功能使用
        static short _ino_id,_iperiod;  //AddVouch功能使用
        static string UFCItem;  //AddMap8功能使用
        /// UFLogin
        public static void UFLogin(bool isU8)
        {
            // Once a session exists, the isU8 argument of later calls is ignored.
            if (m_login == null)
            {
                //AddMap8功能使用,询问工程项目表名称
                if (Func.IsNull(UFCItem))
                {
                    // The app setting is checked first; the input box appears only if that setting
                    // is empty too, and nothing is saved if the box is cancelled.
                    UFCItem = FormBase.GetAppSet("UFCItem");
                    if (Func.IsNull(UFCItem))
                    {
                        InputBox IBox = new InputBox();
                        IBox.Label = "请输入项目表名";
                        IBox.Value = "fitemss00";
                        if (IBox.Open())
                        {
                            UFCItem = IBox.Value;
                            FormBase.SetAppSet("UFCItem", UFCItem);
                        }
                    }
                }

                // With isU8 true, the framework login UI produces a userToken that is passed to
                // ConstructLogin. Otherwise clsLogin.Login is called directly.
                if (isU8)
                {
                    UFSoft.U8.Framework.Login.UI.clsLogin cls = new UFSoft.U8.Framework.Login.UI.clsLogin();

                    if (!cls.login("DP")) Func.ThrowExp("U8 登录失败");
                    m_login = new U8Login.clsLogin();
                    m_login.ConstructLogin(cls.userToken);
                }
                else
                {
                    m_login = new clsLogin();
                    if (!m_login.Login("DP", null, null, null, null, null, null, null))
                    {
                        m_login = null;
                        Func.ThrowExp("U8 登录失败");
                    }
                }
            }
        }
        /// <summary>
        /// The 6 variant logs in with isU8 false and the 8 variant with isU8 true.
        /// </summary>
        public static JsonOut AddVouch6(Builder b) { return AddVouch(b, false); }
        public static JsonOut AddVouch8(Builder b) { return AddVouch(b, true); }
        /// 登录U8后由U8的凭证界面保存凭证（保存时回调 m_objPz_Save 回写凭证号）；U8 的凭证界面不在本程序内
        private static JsonOut AddVouch(Builder b, bool isU8)
        {
            JsonOut output = new JsonOut();
            try
            {
                _edit = b;
                UFLogin(isU8);
                // An empty UfDbName counts as a failed login.
                if (Func.IsNull(m_login.UfDbName)) Func.ThrowExp("U8 登录失败，不能生成凭证");
                Func.ThrowExp("找不到 U8 凭证界面");
            }
            catch (Exception exp)
            {
                // The exception message is returned in scale so callers get the error text.
                output.scale = exp.Message;
                b.ShowWarning(exp);
            }
            return output;
        }

        /// <summary>
        /// Needs _edit to be set by AddVouch first. Both fields are converted to Int16, and any
        /// failure sets IsSuccess to false after a warning.
        /// </summary>
        private static void m_objPz_Save(ref ADODB.Recordset rstCurrentVouch, ref bool IsSuccess)
        {
            try
            {
                _ino_id = Convert.ToInt16(rstCurrentVouch.Fields["ino_id"].Value);
                _iperiod = Convert.ToInt16(rstCurrentVouch.Fields["iperiod"].Value);
                Func.UI.DB.ExecuteScalar("UFVouch_OutOK", _edit._ItemId, _iperiod, _ino_id);
                IsSuccess = true;
            }
            catch (Exception ex)
            {
                _edit.ShowWarning(ex);
                IsSuccess = false;
            }
        }
        private static void m_objPz_Save(ref UfDbKit.UfRecordset rstCurrentVouch, ref bool IsSuccess)
        {
            try
            {
                _ino_id = Convert.ToInt16(rstCurrentVouch.Fields["ino_id"].Value);
                _iperiod = Convert.ToInt16(rstCurrentVouch.Fields["iperiod"].Value);
                Func.UI.DB.ExecuteScalar("UFVouch_OutOK", _edit._ItemId, _iperiod, _ino_id);
                IsSuccess = true;
            }
            catch (Exception ex)
            {
                _edit.ShowWarning(ex);
                IsSuccess = false;
            }
        }
        //一次性取出所有静态对应关系
        public static JsonOut AddMap6(Builder b) { return AddMap(b, false); }
        public static JsonOut AddMap8(Builder b) { return AddMap(b, true); }
        public static JsonOut AddMap(Builder b, bool isU8)
        {
            JsonOut output = new JsonOut();
            try
            {
                UFLogin(isU8);
                UfDatabase db = (UfDatabase)new UfDatabase();
                db.OpenDatabase(m_login.UfDbName, null, null, null);

                string[] sqls = {
                    "select ccode,ccode_name from code",
                    "SELECT citemcode,citemname FROM "+UFCItem,
                    "select  cDepCode,cDepName from Department where bDepEnd=1 ",
                    "select cvencode,cvenname from Vendor",
                    "select cCusCode,cCusName from Customer"};
                int mtype = 0;
                foreach (string sql in sqls)
                {
                    try
                    {
                        // mtype goes up before the query runs, so each list keeps its position bit
                        // even if an earlier list fails: 1, 2, 4, 8 and 16 for the five queries,
                        // for example 4 for departments.
                        int mask = (int)Math.Pow(2, mtype++);
                        UfRecordset rs = (UfRecordset)db.OpenRecordset(sql);
                        StringBuilder sb = new StringBuilder();
                        while (!rs.EOF)
                        {
                            // Code and name are XML-escaped so that characters such as '<' or '&'
                            // cannot break the <T> document.
                            sb.AppendFormat("<R><S>{0}</S><C>{1}</C><N>{2}</N></R>"
                                , mask, System.Security.SecurityElement.Escape(Convert.ToString(rs.Fields[0].Value)), System.Security.SecurityElement.Escape(Convert.ToString(rs.Fields[1].Value)));
                            rs.MoveNext();
                        }
                        // One ufmap_set call is made per list, for the current company CID.
                        Func.UI.DB.ExecuteNonQuery("ufmap_set", Func.UI.CID, "<T>" + sb + "</T>");
                    }
                    catch (Exception exp)
                    {
                        b.ShowWarning(exp);
                    }
                }
                // Reports success even when some lists failed, because each failure is only shown
                // as a warning inside the loop.
                output.success = true;
            }
            catch (Exception exp)
            {
                output.scale = exp.Message;
                b.ShowWarning(exp);
            }
            return output;
        }
    }
}
