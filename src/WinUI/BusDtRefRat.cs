/*
 * Lets the user enter quantities against the lines of the order the current document references,
 * then adds the entered lines to the document's own detail table. OnLoad reads the reference
 * settings, rebuilds the input and stock columns on the shared table definition and builds B2,
 * which lists the referenced lines in grid1. The user types into the QTYINPUT column by hand,
 * through btQty or through BatchEdit. OK turns the changed rows into XML and runs a PL/SQL block
 * in the background. The Continue toggle keeps the form open for more entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Normetro.Frame.Common;
using FlexCell;
using Column = Normetro.Frame.Common.Column;
using Normetro.Frame.WinUI.Properties;
using System.Text;
using System.Drawing;

namespace Normetro.Frame.WinUI
    {
    public partial class BusDtRefRat : FormBase
        {
        public Column C;
        /// <summary>
        /// Created in OnLoad; OK, the search button and the quantity buttons all rely on it, so
        /// none of them work if OnLoad failed.
        /// </summary>
        public Builder B2;
        public DataTable _dtSel;
        public string SQLX, SQL;
        /// <summary>
        /// Panels of the calling document whose edit IDs pick the sending and receiving stores;
        /// when either is null, its stock column is not added.
        /// </summary>
        public PanelEx Orig, Dest;
        public int OrigId, DestId;
        public string _cascadeSql;
        /// <summary>
        /// System settings loaded by ShowNull(true) and reused by ShowNull(false), so the true call
        /// must run first.
        /// </summary>
        int P4080, P4081;
        bool OrigUpper, OrigVisit, DestUpper, DestVisit;
        /// <summary>
        /// Key of the QTYINPUT field in B2.DataTable, taken from B2 after GetListInit.
        /// </summary>
        string fxQty;
        public int ActiveIndex;
        public BusDtRefRat()
            {
            InitializeComponent();
            }

        public override void OnLoad()
            {
            try
                {
                // Any exception here or below shows a warning and closes the form, including the
                // one raised when the document has no REFID.
                DataRow dr = DB.ExecuteDataRow("GetBusDtRef", B.InvokeC.ID, B._ItemId);
                // Set before DelColQty and AddColQty, which both look up the table definition by
                // this ID.
                TableId = 2255;
                _cascadeSql = Func.JoinCondNoAnd(Func.ConvertStr(dr["Cascade"]), Cascade);
                if (Func.IsNull(dr["REFID"])) Func.ThrowExp("本单没有引用订单");
                // For example, a RealTable of "X" makes the builder read "XRAT".
                Func.UI.FM.Tables[TableId].RealTable = dr["RealTable"] + RefSuffix;
                // Deleting first matters because AddColumn returns an existing column untouched,
                // so a stock expression built for an earlier store ID would otherwise remain.
                DelColQty();
                AddColQty();
                B2 = new Builder(this, TableId, _cascadeSql);

                // The stored SQL fragments name BUSDTREF, so they are pointed at the actual table
                // name.
                string t = B2.T.TableName;
                B2.SQLF = B2.SQLF.Replace("BUSDTREF.", t + ".");
                B2.SQLFS = B2.SQLFS.Replace("BUSDTREF.", t + ".");
                B2.GetListInit();
                // QTYINPUT has no database column, so the list query yields NULL for it and the
                // user fills it in.
                B2.SQLP = B2.SQLP.Replace(t + ".QTYINPUT", "NULL");
                fxQty = B2.GetFx("QTYINPUT");
                grid1.Column(10).Locked = false;
                grid1.Cell(0, 10).ForeColor = Color.Blue;
                B2.DoSearchToSelect();
                toolAct.ItemClicked += new ToolStripItemClickedEventHandler(toolAct_ItemClicked);
                toolAct.Items.Add(btContinue);
                // The handler is attached first, so this click goes through toolAct_ItemClicked,
                // which checks the button and sets its image.
                if (Const.CONTINUE && !btContinue.Checked) btContinue.PerformClick();
                // KeyPreview lets Selector_KeyDown see Escape and Enter before the grid handles
                // them.
                KeyPreview = true;
                this.KeyDown += new KeyEventHandler(Selector_KeyDown);
                }
            catch (Exception ex)
                {
                ShowWarning(ex);
                Close();
                }
            }



        /// <summary>Suffix of the referenced detail table: the ratio lines (RAT); the plain BusDtRef has none.</summary>
        protected virtual string RefSuffix { get { return "RAT"; } }

        /// <summary>Stock of a store for a line (summary expression of the ORIGQTY/DESTQTY columns).</summary>
        protected virtual string StockExpr(int storeId)
            {
            return "GetRatQty(" + storeId + ",BUSDTREFRAT.STYLEID,BUSDTREFRAT.CLRID,BUSDTREFRAT.RATID)";
            }

        /// <summary>One entered line of the save XML.</summary>
        protected virtual string XmlRow(DataRow row, object qty)
            {
            // For STYLEID 5, CLRID 2, RATID 7 and quantity 3 this gives
            // <R><S>5</S><C>2</C><R>7</R><Q>3</Q></R>.
            return string.Format("<R><S>{0}</S><C>{1}</C><R>{2}</R><Q>{3}</Q></R>", row["STYLEID"], row["CLRID"], row["RATID"], qty);
            }

        /// <summary>The PL/SQL that adds the XML lines to the document's detail table T.</summary>
        protected virtual string AddCmd(Table T)
            {
            return string.Format(TSQL.RATADD, T.RealTable, CID, B._ItemId, T.ExecSaved(1), T.ExecSaved(0), B.ExecSaved(), T.ColQty);
            }

        /// <summary>
        /// Ids -3, -2 and -1 place the columns just before DPRICE: if DPRICE has SortId 50, they
        /// get 47, 48 and 49.
        /// </summary>
        private void AddColQty()
            {
            Table t = Func.UI.FM.Tables[TableId];
            Column c = AddColumn(t, -3, "QTYINPUT", "数量");
            c.PermisType = (int)PermisType.Edit;
            // A stock column is added only when ShowNull allows it and the panel holds a store
            // with an ID above zero.
            if (!ShowNull(true) && Orig != null)
                {
                OrigId = Orig.GetEditID();
                if (OrigId > 0)
                    {
                    c = AddColumn(t, -2, "ORIGQTY", "发货方");
                    c.PropType |= (int)PropType.Summary;
                    c.SummaryExpr = StockExpr(OrigId);
                    }
                }
            if (Dest != null && !ShowNull(false))
                {
                DestId = Dest.GetEditID();
                if (DestId > 0)
                    {
                    c = AddColumn(t, -1, "DESTQTY", "收货方");
                    c.PropType |= (int)PropType.Summary;
                    c.SummaryExpr = StockExpr(DestId);
                    }

                }
            }


        private void DelColQty()
            {
            Table t = Func.UI.FM.Tables[TableId];
            if (t.ContainsName("QTYINPUT")) t.Columns.Remove(t["QTYINPUT"]);
            if (t.ContainsName("ORIGQTY")) t.Columns.Remove(t["ORIGQTY"]);
            if (t.ContainsName("DESTQTY")) t.Columns.Remove(t["DESTQTY"]);
            }


        /// <summary>
        /// Requires a DPRICE column on the table; new columns default to the Inv permission, and
        /// only QTYINPUT is switched to Edit.
        /// </summary>
        Column AddColumn(Table t, int id, string columnName, string dispName)
            {
            if (t.ContainsName(columnName)) return t[columnName];
            int sortId = t["DPRICE"].SortId;
            Column c = new Column();
            c.ID = id;
            c.ColumnName = columnName;
            c.DispName = dispName;
            c.FullName = t.TableName + "." + columnName;
            c.PermisType = (int)PermisType.Inv;
            c.InputType = InputType.Input;
            c.DataType = DataType.Decimal;
            c.ColWidth = 60;
            c.SortId = sortId + id;
            t.Columns.Insert(c);
            return c;
            }

        private void Selector_KeyDown(object sender, KeyEventArgs e)
            {
            if (e.KeyCode == Keys.Escape) btClose.PerformClick();
            else if (e.KeyCode == Keys.Return && grid1.Focused) btOK.PerformClick();
            }

        void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
            {
            // Substring(2) drops the "bt" prefix, so btContinue becomes "Continue"; separator
            // names match no case and are ignored.
            switch (e.ClickedItem.Name.Substring(2))
                {
                case "Continue":
                    btContinue.Checked = !btContinue.Checked;
                    btContinue.Image = btContinue.Checked ? Resources._checked : Resources._unchecked;
                    // Stored globally so the next OnLoad restores the toggle.
                    Const.CONTINUE = btContinue.Checked;
                    break;
                case "Grid":
                    Const.SKUFIRST = false;
                    B.OpenMatrix();
                    break;
                case "Close":
                    Close();
                    break;
                case "OK":
                    OK();
                    break;
                case "Search":
                    B2.DoSearch();
                    break;
                }
            }
        void OK()
            {
            // GetChanges returns only rows the user edited, and rows whose quantity is zero are
            // left out of the XML.
            DataTable t = B2.DataTable.GetChanges();
            if (t == null || t.Rows.Count == 0)
                ShowWarning("请输入数量！");
            else
                {
                StringBuilder strXml = new StringBuilder();
                foreach (DataRow row in t.Rows)
                    {
                    if (Func.ConvertMoney(row[fxQty]) != 0)
                        strXml.Append(XmlRow(row, row[fxQty]));
                    }
                string xml = "<T>" + strXml + "</T>";
                DataSet ds = Func.XML2DS(xml);
                // The detail table key is the document's real table plus "DT" plus the suffix, for
                // example "XDTRAT".
                Table T = FM.Tables[B.T.RealTable + "DT" + RefSuffix];
                userWait1.RunAync(()   =>
                    {
                    // Declares the variables the command template uses; the XML goes to the
                    // database as a parameter, not inside the SQL text.
                    string def = @"v_xml xmltype;v_id number(10);", cmd =
                        AddCmd(T);

                    DB.ExecuteScalarSql(
                        string.Format(@"DECLARE
{0}
BEGIN
{1}
END;", def, cmd), xml);
                    }, () =>
                        {
                        Func.Ding(true);
                        if (btContinue.Checked)
                            {
                            // Rejecting the changes clears the entered quantities, so the same
                            // lines are not sent again on the next OK.
                            B2.DataTable.RejectChanges();
                            B2.Grid.Refresh();
                            if (Modal)
                                B.ButtonClicked("", false, SelectType.SubItem, 0);//刷新子页
                            }
                        else
                            {
                            DialogResult = DialogResult.OK;
                            Close();
                            }
                        });
                }

            }

        private void btQty_Click(object sender, EventArgs e)
            {
            if (B2.DataTable != null)
                {
                // Marks every row as changed, so the next OK sends each listed line with this
                // quantity unless the quantity is zero.
                foreach (DataRow dr in B2.DataTable.Rows) dr[fxQty] = txQty.Text.ConvertInt();
                B2.Grid.Refresh();
                }
            }

        private void btBatch_Click(object sender, EventArgs e)
            {
            new BatchEdit { B = B2 }.ShowDialog();
            }
        /// <summary>
        /// Returns true when the store column should be hidden: a negative ORIGONLY setting with an
        /// upper store table, or a negative DESTONLY setting with a store table not named
        /// DEFSTOREMY…; for example, P4080 = -1 with DEFSTOREUPPER gives true.
        /// </summary>
        bool ShowNull(bool orig)
            {
            if (orig)
                {
                P4080 = FM.GetSysInt((int)CS.ORIGONLY);
                P4081 = FM.GetSysInt((int)CS.DESTONLY);
                if (Orig != null)
                    {
                    string tableName = Orig.C.ForeignTable.TableName;
                    OrigUpper = tableName == "DEFSTOREUPPER";
                    OrigVisit = !tableName.StartsWith("DEFSTOREMY");
                    }
                if (Dest != null)
                    {
                    string tableName = Dest.C.ForeignTable.TableName;
                    DestUpper = tableName == "DEFSTOREUPPER";
                    DestVisit = !tableName.StartsWith("DEFSTOREMY");
                    }
                return (P4080 < 0 && OrigUpper) || (P4081 < 0 && OrigVisit);
                }
            else
                return (P4080 < 0 && DestUpper) || (P4081 < 0 && DestVisit);

            }
        }
    }
