/*
 * Adds RFID support to the partial Builder class. It keeps the user's COM port setting for new
 * RFID devices in the user parameter table, asking for it once if it is missing. It gathers
 * scanned tag codes either straight from the reader or through a dialog preloaded with the codes
 * already stored for the current item. The codes go to the database as JSON converted to XML,
 * first to the RFID_Check procedure and then to RFID_Scan.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using FlexCell;
using Normetro.Frame.WinUI;
using Newtonsoft.Json;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 专用方法类
    /// </summary>
    public partial class Builder
    {
        /// <summary>
        /// 设备新设备配置的端口号
        /// </summary>
        public string RFID_IP_new()
        {
            // The value is cached in p6033, so once it is set no query or prompt runs again on
            // later calls.
            if (p6033.IsNull())
            {
                // Taking max collapses several user rows for this parameter into one value.
                p6033 = _DB.ExecuteScalarStr("select max(a.parmvalue) pv from sysparmuser a, sysparm b where a.parmid=b.id and b.parmcode=6033 and a.userid=:1", _UserId);
                if (p6033.IsNull())
                {
                    // This parameter definition id for the current company becomes the parmid of
                    // the saved user row.
                    string id = _DB.ExecuteScalarStr("select max(id) from sysparm b where parmcode=6033 and cid=:1", _UI.CID);
                    if (id.IsNull())
                        "请先添加参数6033".ThrowExp();
                    InputBox box = new Normetro.Frame.WinUI.InputBox();
                    box.Label = "请设置RFID新设备COM端口";
                    box.Value = "COM";
                    if (box.Open())
                    {
                        if (!box.Value.IsNull())
                        {
                            // Deleting before inserting leaves the user with exactly one row for
                            // this parameter.
                            _DB.ExecuteNonQueryStr("delete from sysparmuser where userid=:1 and parmid=:2", _UserId, id);
                            _DB.ExecuteNonQueryStr("insert into sysparmuser(id,cid, userid, parmid, parmvalue) values(get_seq('sysparmuser'),:1,:2,:3,:4)", _UI.CID, _UserId, id, box.Value);
                            // If the dialog is cancelled or left empty, p6033 stays unset, so the
                            // next call prompts again.
                            p6033 = box.Value;
                        }
                    }
                }
            }
            return p6033;
        }

        /// <summary>
        /// 射频扫描
        /// </summary>
        /// <param name="jin"></param>
        /// <param name="isws"></param>
        /// <returns></returns>
        public JsonOut RfidScan(string jin, bool isws)
        {
            string com = RFID_IP();
            // When p6030 is unset, no scan happens and the method still reports success.
            if (!p6030.IsNull())
            {
                try
                {
                    if (!InvokeC.Multi)
                        RfidScan(RFID_Get(com));
                    else
                    {
                        FormBase f = null;
                        if (isws)
                            f = new RfidBoxWS();
                        else
                            f = new RfidBox();
                        f.B = this;
                        f.Query2 = com;
                        try
                        {
                            // Codes already recorded for the item come from the table named after
                            // T with "DTMS" appended, and any failure here is ignored.
                            DataTable dt = _DB.ExecuteDataTableStr("select mastercode from " + T.TableName + "DTMS where masterid=:1", _ItemId);
                            List<string> ls = new List<string>();
                            foreach (DataRow dr in dt.Rows)
                                ls.Add(dr[0].ToString());
                            f.Tag = ls;
                        }
                        catch
                        {
                        }
                        if (f.Open())
                        {
                            List<string> ls = (List<string>)f.Tag;
                            // The dialog's list becomes a JSON array, for example ["A1","B2"].
                            string js = JsonConvert.SerializeObject(ls);
                            RfidScan(js);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are shown to the user, and the method still returns success.
                    ShowMsgBox(e);
                }
            }
            return new JsonOut(true);
        }
        /// <summary>
        /// 验证和执行RFID扫描结果
        /// </summary>
        /// <param name="js"></param>
        private void RfidScan(string js)
        {
            // An array such as ["A1"] is wrapped as {"data":["A1"]} before XML conversion.
            js = "{\"data\":" + js + "}";
            string msg = _DB.ExecuteScalar("RFID_Check", T.ID, _ItemId, _UserId, js.JSON2XML());
            // An empty message from RFID_Check lets the scan run at once; any other message is
            // asked as a question and needs confirmation.
            if (msg.IsNull() || ShowQuestion(msg))
            {
                _DB.ExecuteNonQuery("RFID_Scan", T.ID, _ItemId, _UserId, js.JSON2XML());
                FocusScan();
                Speaking(_ItemId.ToString());
            }
        }

        /// <summary>
        /// 酒类定制的POS提交的发送消息动作
        /// </summary>
        public void PosSubmit()
        {
            try
            {
            }
            catch (Exception e)
            {
                Func.WriteErr(e.Message);
            }
        }
    }
}
