/*
 * Handles the edit side of Builder: entering barcodes, serial numbers and box codes into detail
 * rows, setting up an edit form's toolbar and panels, and running the custom buttons defined on
 * columns. A scan takes its text from the toolbar's text box at index 1 (quantity at index 2). It
 * is run as a server-side block, and the returned row decides whether a form, a matrix dialog or a
 * plain refresh follows. GetEditInit works out every button flag from the table's actions, the
 * record's ISDEL and status values and the parent builder, then builds the panels. item_Click
 * splits a column's Process on '|' and sends each part to a reflected method or to DoOther.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using System.Threading;
using Normetro.Frame.WinUI;
using System.Diagnostics;
using Microsoft.Reporting.WinForms;
using System.Drawing;
using FlexCell;
using LitJson;
using System.Net.Sockets;
using System.Speech;
using System.Runtime.Serialization.Formatters.Binary;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        /// <summary>
        /// Scans one barcode into table T. It builds a PL/SQL block from TSQL.SCANSKU and the
        /// fragments below, runs it with the typed barcode and quantity, and acts on the MsScan,
        /// SkuId and Style values of the returned row.
        /// </summary>
        void DoSkuAddOne()
        {
            // These casts fix the toolbar layout this method needs: item 1 is the barcode box,
            // item 2 the quantity box and item 3 a button.
            ToolStripTextBox txSku = (ToolStripTextBox)_Tool.Items[1];
            ToolStripTextBox txQty = (ToolStripTextBox)_Tool.Items[2];
            ToolStripButton btSku = (ToolStripButton)_Tool.Items[3];
            // DoSkuAddOneBox gets the text first; when it returns true, the scan is finished and
            // nothing below runs.
            if (DoSkuAddOneBox(txSku.Text)) return;

            // Only the temporary retail detail table gets a status condition. For example,
            // StatusDt 8 gives " AND STATUS=8", which is added to the merge query and into
            // SCANSKU.
            string sStatus = T.ID == TSQL.TMPRETAILDT ? " AND STATUS=" + Normetro.Frame.WinUI.PosMain.Instance.StatusDt : "";
            //判断表T是否含有多个索引，若无，则执行合并条码数量动作
            string sMyIf = T.ShowTypes(ShowType.MultiIndex) || T.ColQty.Equals("QTY") || !T.ContainsName("QTY") ? "" :
                string.Format(@"
                select min(id) into v_id2 from {0} where masterid=v_masterid and {1}+v_qty<=qty and {2}=v_skuid {3};
                if v_id2 is not null and v_id2!=v_id then
                    v_id:=v_id2;
                end if;", T.RealTable, T.ColQty, T.ColSkuId, sStatus);
            // Copied into a local so the red-slip replacement below changes only this scan's
            // statement.
            string sInsertMS = T.InsertMS;
            decimal qty = Func.ConvertMoney(txQty.Text, 1);
            //如果上下文是红单，需要把数量变为负数，并对语句作相应的替换
            if (sStatus == " AND STATUS=8")
            {
                // Math.Abs before negating means a quantity typed as either 3 or -3 becomes -3.
                qty = -Math.Abs(qty);
                // The inserted block tests v_qty against 1. With negative quantities the test has
                // to compare with -1 instead.
                sInsertMS = sInsertMS.Replace("if v_qty=1 then", "if v_qty=-1 then");
            }
            //执行TSQL.SCANSKU动作
            string sql = string.Format(TSQL.SCANSKU, T.RealTable
                , T.ExecSaved(1), T.ExecSaved(0), sInsertMS, _PB.ExecSaved(), T.ColSkuId, T.ColQty, IsSkuAdd2, sStatus, sMyIf);
            // The block is bound to the barcode text, the signed quantity, the user and the parent
            // record's id, in that order.
            DataRow row = _DB.ExecuteDataRowSql(sql
                , txSku.Text, qty, _UserId, _PB._ItemId);
            // When the block flags MsScan, the MsScan form opens for the returned SkuId. The
            // barcode box is cleared only after that form closes.
            if (Func.ConvertFlg(row["MsScan"]))
            {
                MsScan frm = new MsScan();
                frm.B = this;
                frm.SkuId = Func.ConvertInt(row["SkuId"]);
                OpenChild(frm, delegate
                {
                    txSku.Text = "";
                    txSku.Focus();
                });
            }
            else
            {
                //row['Style']是STYLE编码
                string styleCode = row["Style"].ToString();
                // A non-empty Style means the barcode matched a style rather than a single SKU, so
                // the matrix opens for that style.
                if (!Func.IsNull(styleCode))
                {
                    //矩阵录入弹出框显示style对应的所有数量、颜色项的数据
                    OpenMatrix(styleCode, delegate (object sender, FormClosedEventArgs e)
                    {
                        txSku.Text = "";
                        txSku.Focus();
                    });
                }
                else
                {
                    // A plain SKU was added: signal success, clear the box for the next scan and
                    // reload the rows.
                    Func.Ding();
                    txSku.Text = "";
                    txSku.Focus();
                    DoSearch();
                }
                // Runs after both the matrix and the plain branch, but not after the MsScan form.
                DoSkuAddFocus(row);
            }
        }

        /// <summary>
        /// Turns a barcode into an extra filter on ACCSTOCKSNVIEW, by SKU id or else by style id,
        /// for picking serial numbers. The two scripts differ only in error handling. When T.IsSN
        /// is set, failures leave the filter null. Otherwise geterr is called when no style, no
        /// style with sndays or no filter is found.
        /// </summary>
        void DoSkuAddOneSN()
        {
            ToolStripTextBox txSku = (ToolStripTextBox)_Tool.Items[1];
            string sql = string.Format(T.IsSN ?
@"declare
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
end;" :
@"declare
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
end;");
            // The typed barcode is trimmed here, and the result comes back through the r_out bind.
            // A filter, when present, starts with " AND ".
            string v_filter = _DB.ExecuteScalarSql(sql, txSku.Text.Trim(), _UserId);
            // A filter opens the serial-number selector. Without one, tables that have IsSN fall
            // back to an ordinary scan.
            if (!Func.IsNull(v_filter))
                OpenMatrixSN(v_filter);
            else if (T.IsSN)
                DoSkuAddOne();    //直接扫描
        }

        /// <summary>
        /// True for either of the two retail detail tables, the saved one and the temporary one.
        /// </summary>
        bool IsRetailDt()
        {
            return T.ID == TSQL.BUSRETAILDT || T.ID == TSQL.TMPRETAILDT;
        }

        /// <summary>
        /// Decides the IsSkuAdd2 argument passed into SCANSKU.
        /// </summary>
        public bool IsSkuAdd2
        {
            get {
                if (IsRetailDt())
                {
                    // For the temporary retail table with StatusDt 16, the answer is true whatever
                    // the system flag says.
                    if (T.ID == TSQL.TMPRETAILDT && Normetro.Frame.WinUI.PosMain.Instance.StatusDt == 16) return true;
                    // Otherwise retail tables take the inverse of system flag 3961.
                    return !_UI.FM.GetSysFlg(3961);
                } else if (_PB != null && AddSku2.Contains(_PB.T.ID)) return true; else return false;
            }
        }
        /// <summary>
        /// Loaded on first use into the ADDSKU2 field and reused afterwards. An empty list is
        /// cached too, so the query is not repeated.
        /// </summary>
        List<int> AddSku2
        {
            get
            {
                if (ADDSKU2 == null)
                {
                    ADDSKU2 = new List<int>();
                    string sys3036 = "";
                    try
                    {
                        // Turns a comma list of table names into the inside of a quoted SQL IN
                        // list. Single quotes are doubled first. For example, A,B becomes A','B,
                        // which gives in ('A','B').
                        sys3036 = _UI.FM.GetSysVar(3036).Replace("'", "''").Replace(",", "','");
                    }
                    catch
                    {
                    }

                    // If reading the variable throws or it is empty, no query runs and the list
                    // stays empty.
                    if (!Func.IsNull(sys3036))
                    {
                        string sql = string.Format("select id from systable where tablename in ('{0}')", sys3036);
                        foreach (DataRow dr in _DB.ExecuteDataSetStr(sql).Tables[0].Rows)
                            ADDSKU2.Add(Func.ConvertInt(dr[0]));
                    }
                }
                return ADDSKU2;
            }
        }

        //打开条码录入序列号矩阵
        void OpenMatrixSN(string filter)
        {
            // A multi-select picker over the serial-number stock table. Its rows are narrowed
            // through Cascade below.
            Selector sel = new Selector();
            sel.Multi = true;
            sel.TableId = 1763;//有序列号

            string cascade = "";
            // The store comes from the first column of the parent table whose Memo is 出库. The POS
            // screen uses its own StoreId; other screens read that column from the parent record.
            foreach (Column c in _PB.T.Columns)
                if (c.Memo == "出库")
                {
                    if (_UI is PosMain)
                        cascade = "ACCSTOCKSNVIEW.STOREID=" + ((PosMain)_UI).StoreId;
                    else
                        cascade = "ACCSTOCKSNVIEW.STOREID=" + _PB._ItemData[c.ColumnName];
                    break;
                }
            // Without a store condition, an exception is thrown instead of opening an unfiltered
            // picker.
            if (Func.IsNull(cascade)) Func.ThrowExp("店仓选择有问题！");
            // The filter from DoSkuAddOneSN already starts with " AND ", giving for example
            // STOREID=5 AND ACCSTOCKSNVIEW.SKUID=77.
            sel.Cascade = cascade + filter;
            // System flag 2009 chooses between a matrix dialog and a child window. Both call
            // AddSkuSN when closed.
            if (_UI.FM.GetSysFlg(2009))
                OpenMatrixDialog(sel, delegate(object sender, FormClosedEventArgs e) { AddSkuSN(sender); });
            else
                OpenChild(sel, delegate (object sender, FormClosedEventArgs e) { AddSkuSN(sender); });
        }

        void AddSkuSN(object sender)
        {
            // The picker's SQL after it closes. It is empty when nothing was chosen.
            string sql = ((Selector)sender).SQL;
            if (!Func.IsNull(sql))
            {
                ToolStripTextBox txSku = (ToolStripTextBox)_Tool.Items[1];
                txSku.Text = "";
                txSku.Focus();
                // The chosen serial numbers are passed as SQL to the AddSkuSN procedure together
                // with the parent id and table id.
                _DB.ExecuteNonQuery("AddSkuSN", sql, _PB._ItemId, T.ID);
            }
            else if (T.IsSN)    //不需选择序列号
                DoSkuAddOne();    //直接扫描
        }

        void txBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the box field runs the same path as the add button.
            if (e.KeyCode == Keys.Return) btBoxAdd_Click(sender, e);
        }

        //箱条码录入，回车执行
        void btBoxAdd_Click(object sender, EventArgs e)
        {
            ToolStripTextBox txSku = (ToolStripTextBox)_Tool.Items[1];
            try
            {
                // BusBoxAdd receives the trimmed box code, the user, the parent id and this
                // table's id.
                _DB.ExecuteNonQuery("BusBoxAdd", new object[] { txSku.Text.Trim(), _UserId, _PB._ItemId, T.ID });
                Func.Ding();
                txSku.Text = "";
                txSku.Focus();
                DoSearch();
            }
            catch (Exception ex)
            {
                // On failure the error tone plays and the warning is shown. The text stays
                // selected so the next scan replaces it.
                Func.Ding(false);
                ShowWarning(ex);
                txSku.SelectAll();
                txSku.Focus();
            }
        }


        private void txSku_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Rows counts the header row 0. With exactly 2 rows there is a single match, so
                // Enter focuses it without arrow keys.
                if (gridSku != null && gridSku.Visible && gridSku.Rows == 2) gridSku.Cell(1, 2).SetFocus();
                // When a match row is active, Enter is handed to the grid handler. Otherwise the
                // text is scanned directly.
                if (gridSku != null && gridSku.Visible && gridSku.ActiveCell != null && gridSku.ActiveCell.Row > 0)
                    gridSku_KeyDown(sender, e);
                else
                    DoSkuAdd();
            }
            else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                if (gridSku != null)
                {
                    // Up and Down are marked handled so the text box does not act on them, and
                    // they move through the grid instead.
                    e.Handled = true;
                    if (!gridSku.Visible) gridSku.Visible = true;
                    // Without an active cell the position starts at the header row 0, so Down goes
                    // to row 1.
                    int row = gridSku.ActiveCell == null ? 0 : gridSku.ActiveCell.Row;
                    if (e.KeyCode == Keys.Down)
                        row++;
                    else
                        row--;
                    // Moves past the first or last row are ignored. For example, with Rows 5 and
                    // row 4 active, Down gives 5, which is not below 5, so nothing moves.
                    if (row > 0 && row < gridSku.Rows)
                        gridSku.Cell(row, 1).SetFocus();
                }
            }
        }

        private void txQty_KeyPress(object sender, KeyPressEventArgs e)
        {
            char keyChar = e.KeyChar;
            // Enter in the quantity box scans the barcode with the typed quantity.
            if (keyChar == '\r')
                DoSkuAdd(); 
            else if ((keyChar < '0' || keyChar > '9') && keyChar != '\b' && keyChar != '.' && keyChar != '-')
                e.Handled = true;
        }

        /// <summary>
        /// Used when the header consists only of sub-tables. The header controls are placed in an
        /// auto-sized panel on a scrolling tab page, replacing whatever the page held.
        /// </summary>
        void GetEditOnesInit(TabPage page)
        {
            //表头只有多个子表的情况
            Panel p = new Panel();
            p.AutoSize = true;
            p.Controls.AddRange(GetEditPanel(true));
            page.AutoScroll = true;
            page.Controls.Clear();
            page.Controls.Add(p);
        }

        /// <summary>
        /// Subscribers are stored in the gx delegate, which the save path is expected to invoke.
        /// </summary>
        public event EventHandler AfterSave
        {
            add { gx += value; }
            remove { gx -= value; }
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    int a = new Random().Next(1000) + 1;
                    int b = Func.ConvertInt(_DB.ExecuteScalar("Test_tmp", a));
                    if (b != a) { }
                    System.Threading.Thread.Sleep(a);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        #region 方法
        /// <summary>
        /// 查询界面点击按钮 列表界面第一行点击按钮 修改界面点击按钮 右键点击按钮
        /// </summary>
        public void GetEditInit(int id, bool isAdd, bool isContinue)
        {
            // These fields are read by the rest of the class, so they are set before anything
            // else.
            _ItemId = id;
            _IsAdd = isAdd;
            _IsContinue = isContinue;
            _Tool = (ToolStrip)_UI.GetControl("toolAct");
            // Title suffix: adding with an id above 0 is a copy, adding with id 0 is an insert,
            // and anything else is an update.
            _gbMain.Text = T.DispName + " - " + (isAdd ? _ItemId > 0 ? Const.Copyto : Const.Insert : Const.Update);
            _plTop = (Panel)_UI.GetControl("plTop");
            _plBtm = (Panel)_UI.GetControl("plBtm");
            _tabSubItem = (TabControl)_UI.GetControl("tabSubItem");

            // Called before the flags below are worked out, because those flags read _ItemData.
            GetEditSql(id);

            bool b删除, b恢复, b物删, b提交, b撤回, b导反, b打印, b新增, b更新;
            if (_Tool != null)
            {
                _others = (ToolStripDropDownButton)_Tool.Items["btOthers"];
                // The handler is removed before it is added, so running this method again on the
                // same toolbar does not attach it twice.
                _Tool.ItemClicked -= new ToolStripItemClickedEventHandler(ToolEdit_ItemClicked);
                _Tool.ItemClicked += new ToolStripItemClickedEventHandler(ToolEdit_ItemClicked);
            }

            canSave = isAdd ? T.CanInsert : T.CanUpdate;
            // Tables with an IsDel flag get the soft delete (Recycle) button. Tables without it
            // get the physical Delete button instead.
            b删除 = !isAdd && T.HasAct(ActionType.Delete) && T.HasIsDel;
            b恢复 = !isAdd && T.HasAct(ActionType.Revert) && T.HasIsDel;
            b物删 = !isAdd && T.HasAct(ActionType.Delete) && !T.HasIsDel;
            b提交 = !isAdd && T.HasAct(ActionType.Submit);
            b撤回 = !isAdd && T.HasAct(ActionType.Unsubmit);
            b导反 = !isAdd && T.HasAct(ActionType.ImpAnti);
            b打印 = !isAdd && T.ShowTypes(ShowType.Print);
            b新增 = !isAdd && T.CanInsert;
            b更新 = !isAdd;

            //对特定的编辑框进行处理
            if (!_IsAdd && _ItemData != null)
            {
                //记录表
                if (_ItemData.Table.Columns.Contains("ISDEL"))
                {
                    // A record marked deleted allows only restoring. A live record cannot be
                    // restored.
                    if (Func.ConvertFlg(_ItemData["IsDel"]))
                        b新增 = b物删 = b删除 = b导反 = b撤回 = b提交 = canSave = false;
                    else
                        b恢复 = false;
                }
                else
                {
                    // Without an ISDEL column there is nothing to recycle or restore, but the
                    // physical delete stays.
                    b删除 = b恢复 = false;
                }

                if (T.StatusColumn != null && _ItemData.Table.Columns.Contains(T.StatusColumnName))
                {
                    int status = Func.ConvertInt(_ItemData[T.StatusColumnName]);
                    int last = T.SubmitValue;
                    // Below the submit value the record is still open: it cannot be withdrawn.
                    // With SubmitLimit, it can be submitted only from the SubmitLast status.
                    if (status < last)
                    {//3档时，submit
                        b撤回 = false;
                        if (status != T.SubmitLast && T.SubmitLimit)
                            b提交 = false;
                    }
                    else
                    {//3档时，到审核
                        // At or past the submit value the record is locked. Withdrawal stays only
                        // at exactly the submit value; for example, with submit value 2 and status
                        // 3, withdraw is off.
                        b物删 = b删除 = canSave = b提交 = false;
                        b撤回 &= status == last;
                    }

                    // Anti-import is offered only at the highest status the status column defines.
                    b导反 &= status == T.StatusColumn.Status.GetMax();
                }
            }

            //按钮处理
            bool b提交打印 = b打印 && b提交;
            // A child form follows its parent: if the parent cannot save and is not Always, every
            // change button here is off as well.
            if (_PB != null && !_PB.canSave && !_PB.Always)
                b新增 = b物删 = b删除 = b撤回 = b提交 = b提交打印 = canSave = false;
            // Business print needs an existing record and the BusPrint show type, and it is never
            // shown for table id 734.
            bool b业务打印 = !isAdd && T.ID != 734 && T.ShowTypes(ShowType.BusPrint);
            if (T.IsView) b新增 = false;

            _plTop.SuspendLayout();
            if (_Tool != null)
            {
                _Tool.SuspendLayout();
                //走流程
                if (_UI.FM.GetSysFlg(2014) && T.HasFlow && !_IsAdd && !b恢复)
                {
                    SetButton("Flow", true);
                    b撤回 = b提交打印 = b提交 = false;
                    canSave &= FlowEngine.GetColPers(T, _ItemId);
                }
                // Names and values line up one to one in order. Recycle takes the soft delete
                // flag, Delete the physical one, and CopyTo the insert flag. Print, PrintSet and
                // PrintView share one flag, as do BusPrint and RdlcGrid.
                SetButton("Save,Recycle,Revert,Delete,Submit,Unsubmit,SubmitPrint,Print,CopyTo,ImpAnti,PrintSet,PrintView,BusPrint,RdlcGrid,Refresh"
                    , canSave, b删除, b恢复, b物删, b提交, b撤回, b提交打印, b打印, b新增, b导反, b打印, b打印, b业务打印, b业务打印, b更新);
                if (!canSave) _gbMain.Text = T.DispName + " - 查询";
                // The Continue toggle appears only for a savable new record, and its image and
                // check state mirror _IsContinue.
                if (_IsAdd && canSave)
                {
                    _Tool.Items["spContinue"].Visible
                        = _Tool.Items["btContinue"].Visible
                        = true;
                    _Tool.Items["btContinue"].Image = Func.CheckImage(_IsContinue);
                    ((ToolStripButton)_Tool.Items["btContinue"]).Checked = _IsContinue;
                }

                //自定义按钮
                if (!_IsAdd)
                {
                    // Existing records get a menu entry for each column of input type Others that
                    // is shown on modify and listed in _lsOth. Each entry is tagged with its
                    // column for otherMenu_Click.
                    foreach (Column C in T.Columns)
                        if (C.InputType == InputType.Others && C.IsModifyDisp && _lsOth.Contains(C.ID))
                        {
                            ToolStripSeparator sp = new ToolStripSeparator();
                            _others.DropDownItems.Add(sp);
                            ToolStripMenuItem it = new ToolStripMenuItem();
                            it.Font = new Font("宋体", 12F);
                            it.Text = C.DispName;
                            it.Tag = C;
                            it.Click += new EventHandler(otherMenu_Click);
                            _others.DropDownItems.Add(it);
                            _others.Visible = true;
                            // A column's CustomFormat registers the item in _short. For duplicate
                            // formats the first column keeps it.
                            if (!Func.IsNull(C.CustomFormat) && !_short.ContainsKey(C.CustomFormat))
                                _short.Add(C.CustomFormat, it);
                        }
                }

                //平板时重设字体样式
                if (Func.IsPad)
                {
                    // On a pad the toolbar gets a fixed 45-pixel height, with images above the
                    // text and extra bottom padding in the Others menu.
                    _Tool.Font = Const.ToolFont;
                    _Tool.AutoSize = false;
                    _Tool.Height = 45;
                    foreach (ToolStripItem it in _Tool.Items)
                        if (it is ToolStripButton || it is ToolStripDropDownButton)
                            it.TextImageRelation = TextImageRelation.ImageAboveText;

                    ToolStripDropDownButton db = (ToolStripDropDownButton)_Tool.Items["btOthers"];
                    if (db != null)
                    {
                        foreach (ToolStripItem item in db.DropDownItems)
                            item.Padding = new Padding(0, 0, 0, 10);
                    }
                }

                _Tool.ResumeLayout(false);
            }

            // Header panels are added while _plTop's layout is suspended, and layout resumes only
            // after both the toolbar and the header are built.
            _plTop.Controls.AddRange(GetEditPanel(true));
            _plTop.ResumeLayout(false);

            if (_customs != null)
            {
                foreach (Column c in _customs)
                {
                    // Each custom column's Process names a control type. It is created and docked
                    // at the top of _plTop's parent.
                    UserBase lsur = (UserBase)_UI.CreateInstance(c.Process);
                    lsur.Dock = DockStyle.Top;
                    _plTop.Parent.Controls.Add(lsur);
                }
            }

            //分别指向表的下半部分
            if (_plBtm != null && T.SubItem.SortId < int.MaxValue)
                _plBtm.Controls.AddRange(GetEditPanel(false));

            // Tables with ProcAlways keep the Save button visible even when the record itself
            // cannot be saved.
            if (!canSave && T.ProcAlways) SetButton("Save", true);
        }

        void otherMenu_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = (ToolStripMenuItem)sender;
                // The column was stored in Tag when the menu item was built in GetEditInit.
                Column c = (Column)item.Tag;
                item_Click(item.Text, c);
            }
        }

        public int GetItemId()
        {
            // List screens act on the active row, while edit screens act on the record being
            // edited.
            return _UI is DataList ? ActiveId : _ItemId;
        }

        /// <summary>
        /// Runs the procedure proc once for each target id on a background task, then shows the
        /// wait object's result and reloads.
        /// </summary>
        private void DoOther(Column c, string proc)
        {
            string rst = "";
            List<int> ids = new List<int>();

            if (_UI is DataList)
            {
                // On a list the selected rows are used, or the active row when none is selected.
                // TmpSql columns first ask for confirmation with the count.
                ids = SelIds;
                if (ids.Count == 0) ids.Add(GetItemId());
                if (c.TmpSql && !ShowQuestion("确定要" + c.DispName + " " + ids.Count + " 条？")) return;
            }
            else
                ids.Add(GetItemId());
            _Wait.RunAync(delegate()
            {
                foreach (int id in ids)
                    if (id > 0) rst = _DB.ExecuteScalar(proc, id);
            }
            , delegate()
            {
                ShowMessage(_Wait._rst);
                // The returned text is passed on only for a single id.
                if (ids.Count == 1) DoOther(rst);
                // An edit form reloads its record; lists and sub-table pages search again.
                if (_plTop != null) DoRefresh(); else DoSearch();
            });
        }

        public void Speaking(string id)
        {
            // Only when the SYSVOICE_GET procedure exists. It gets the table, the clicked column,
            // the id and the user, and any text it returns is spoken.
            if (Func.HasProc("SYSVOICE_GET"))
            {
                string text = _DB.ExecuteScalar("SYSVOICE_GET", T.ID, InvokeC.ID, id, _UserId);
                if (!Func.IsNull(text)) Func.Speaking(text);
            }
        }

        //有集合判断时，根据有无集合执行不同的分支，对集合内的id执行查询
        public JsonOut item_DataList(string text, Column C)
        {
            // Returns the result of the last invocation. If TmpSql is set and the confirmation is
            // refused, it returns a new empty JsonOut.
            JsonOut f = new JsonOut();
            string a = C.Process;
            if (C.TmpSql)
            {
                List<int> ids = SelIds;
                //根据条件筛选排序
                if (ids.Count == 0)
                {
                    // With nothing selected, every id matching the list's current filter is used,
                    // in the current sort order.
                    DataSet ds = _DB.ExecuteDataSetSql("SELECT " + T.TableName + ".ID " + SQLF
                        + _SqlSP[0] + sortCol);

                    foreach (DataRow row in ds.Tables[0].Rows)
                        ids.Add(Func.ConvertInt(row[0]));
                }

                // One invocation gets all the ids joined together.
                if (ShowQuestion("确定要" + text + " " + ids.Count + " 条？"))
                    f = Func.InvokeEx(this, a, Func.Join(ids));
            }
            else
            {
                DataRow[] rows = SelectCheck();
                if (rows.Length > 0)
                {
                    foreach (DataRow row in rows)
                    {
                        // Each checked row is invoked separately, and _ItemId is set to its id
                        // first. _ItemId is left at the last row's id afterwards.
                        _ItemId = Func.ConvertInt(row[0]);
                        f = Func.InvokeEx(this, a, _ItemId.ToString());
                    }
                }
                else
                    f = Func.InvokeEx(this, a, "");
            }
            return f;
        }

        public void item_Click(string text, Column C)
        {
            // Kept so Speaking can pass the clicked column's id later.
            InvokeC = C;
            //控件上的信息字符串
            try
            {
                //RightBar中的菜单项 没有text
                if (string.IsNullOrEmpty(text)) return;
                string msg = C.Memo;
                JsonOut myout = new JsonOut();
                // When Process names a type, that form opens with this record's id, the table
                // name, this builder and the column, and no procedure runs.
                Type t = Func.GetTypeX(C.Process);

                //弹出另一个窗口
                if (t != null)
                {
                    FormBase frm = (FormBase)_UI.CreateInstance(t.AssemblyQualifiedName);
                    frm.Query = _ItemId;
                    frm.Query2 = T.TableName;
                    frm.B = this;
                    frm.Tag = C;
                    OpenChild(frm);
                    return;
                }

                // An empty or numeric Memo is replaced by a generic confirmation built from the
                // button text.
                if (Func.IsNull(msg) || Func.IsDigital(msg))
                    msg = string.Format("确定要{0}吗？", text);

                // Only Required columns ask for confirmation. Others run right away.
                if (!C.Required || Func.IsNull(msg) || _UI.ShowQuestion(msg))
                {
                    //需要执行动作的
                    //以 `|` 分隔的一组process，无括号 或 有括号无参数表示运行当前的编辑界面，一个有括号有参数表示正在编辑的id参数，直接运行。
                    EditedHandler ActSave = null;
                    string[] ls = C.Process.Split('|');
                    string _cmd;

                    foreach (string cmd in ls)
                    {
                        _cmd = cmd;
                        // A name ending in () is a method reached through Func.InvokeEx. Any other
                        // name is a procedure run by DoOther.
                        if (_cmd.EndsWith("()"))
                        {
                            if (_UI is DataList)
                            {
                                // On a list a dotted name is invoked with 0. Otherwise
                                // item_DataList handles selection and confirmation.
                                if (_cmd.Contains("."))
                                    myout = Func.InvokeEx(this, _cmd, 0);
                                else
                                    myout = item_DataList(text, C);
                            }
                            else
                            {
                                //id处理
                                string id = Func.ConvertStr(_ItemId);
                                if (_UI is DataEdit)
                                {
                                    if (canSave && C.ProcSave)
                                    {//保存后再执行Procedure
                                        // The record is saved first, and the id is read again
                                        // inside the callback, because a new record has its id
                                        // only after saving.
                                        DoSave(delegate()
                                        {
                                            id = Func.ConvertStr(GetItemId());//重新获得id
                                            myout = Func.InvokeEx(this, _cmd, id);
                                        });
                                    }
                                    else
                                        myout = Func.InvokeEx(this, _cmd, id);
                                }
                                else
                                    myout = Func.InvokeEx(this, _cmd, id);
                            }
                            // On success the scale value is handed to ButtonClicked. That path
                            // opens a returned record.
                            if (myout != null && myout.success)
                            {
                                ButtonClicked(myout.scale, C);

                                //新增有返回ID是打开新的对话框，在ButtonClicked中实现
                                if (C.Required) _UI.ShowMessage(C.DispName + "成功");
                            }
                        }
                        else if (!string.IsNullOrEmpty(_cmd))
                        {
                            if (canSave && C.ProcSave)
                            {//保存后再执行Procedure
                                // Each chained step saves, then runs its own procedure.
                                ActSave = delegate() { DoOther(C, cmd); };
                                DoSave(ActSave);
                            }
                            else
                                DoOther(C, _cmd);
                        }
                    }

                    //依次打开子编辑框
                    if (!string.IsNullOrEmpty(C.CascadeFilter))
                    {
                        // CascadeFilter lists field names. Each value is read from the current
                        // record, either directly or through the _sqlls mapping of T's column.
                        string[] c = C.CascadeFilter.Split(',');

                        if (_ItemData != null)
                        {
                            DataRow row = _ItemData;
                            List<int> ids = new List<int>();
                            foreach (string s in c)
                                if (row.Table.Columns.Contains(s))
                                    ids.Add(Func.ConvertInt(row[s]));
                                else
                                {
                                    ids.Add(Func.ConvertInt(row[_sqlls[T[s]]]));
                                }
                            //打开目标ID的编辑框
                            if (ids.Count == 2) OpenEdit(ids[0], ids[1], false, null);
                        }
                    }
                }
                else if (C.Required || (!Func.IsNull(msg) && C.IsCheck))
                {
                    //对话框确认
                    Control ct = GetPanel(C.ColumnName).Control;
                    if (ct is CheckBox) ((CheckBox)ct).Checked = !((CheckBox)ct).Checked;
                }
            }
            catch (Exception ex)
            {
                _UI.ShowWarning(ex);
            }
        }

        public void ButtonClicked(string rst, Column c)
        {
            // Passes on the column's ProcClose, SelectType and Precision settings.
            ButtonClicked(rst, c.ProcClose, c.SelectType, c.Precision);
        }

        public bool IsDataEditOrPosMain
        {
            get { return _UI is DataEdit || _UI is PosMain; }
        }

        bool DoOpenEdit(string rst)
        {
            string[] ids;
            // OpenEditNew must be checked first because it also starts with OpenEdit.
            // Substring(12) drops "OpenEditNew(": for OpenEditNew(12,34), the parts 12 and 34 open
            // a new edit form.
            if (rst.StartsWith("OpenEditNew"))
            {
                rst = rst.Substring(12).TrimEnd(')');
                ids = rst.Split(',');
                OpenEdit(Func.ConvertInt(ids[0]), Func.ConvertInt(ids[1]));
                return true;
            }
            else if (rst.StartsWith("OpenEdit"))
            {
                // Substring(9) drops "OpenEdit(". An edit screen reloads itself with the new table
                // and item. Other screens open a new edit form.
                rst = rst.Substring(9).TrimEnd(')');
                ids = rst.Split(',');
                if (_UI is DataEdit)
                {
                    ((DataEdit)_UI).TableId = Func.ConvertInt(ids[0]);
                    ((DataEdit)_UI).ItemId = Func.ConvertInt(ids[1]);
                    DoRefresh();
                }
                else
                    OpenEdit(Func.ConvertInt(ids[0]), Func.ConvertInt(ids[1]));
                return true;
            }
            else
                return false;
        }

        #endregion
    }
}
