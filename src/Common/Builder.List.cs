/*
 * Builds and runs the paged list view of a table-driven form. GetListSQL turns the table's
 * list-visible columns into aliased SELECT templates for the summary row, the current page and
 * export, and ToolInit fills the toolbar from the table's allowed actions and options. DoSearch
 * fills those templates with the search condition, sort order and page bounds, runs the summary
 * and page queries through _Wait.RunAync, then adds client-side column expressions, computes
 * off-page totals and rebuilds the grid. GetListSQL must run before DoSearch and SetExpr, because
 * the alias map _sqlls and the SQLS, SQLP and SQLE templates come from it. Saved quick searches
 * are stored per table and user in SysShortcut as XML and are replayed into the search panels
 * before a new search.
 */
namespace Normetro.Frame.Common
{
    using Normetro.Frame.WinUI;
    using LitJson;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml;

    public partial class Builder
    {
        /// <summary>
        /// Raised by DoSearch after the page is loaded, the grid is rebuilt and the optional
        /// Searched callback has not yet run; the handlers are kept in the gu delegate.
        /// </summary>
        public event EventHandler AfterSearch
        {
            add
            {
                this.gu += value;
            }
            remove
            {
                this.gu -= value;
            }
        }

        /// <summary>
        /// Raised at the very start of DoSearch(bool, EditedHandler), before the search SQL is
        /// rebuilt, so handlers can still change search state; the handlers are kept in the gv
        /// delegate.
        /// </summary>
        public event EventHandler BeforeSearch
        {
            add
            {
                this.gv += value;
            }
            remove
            {
                this.gv -= value;
            }
        }

        /// <summary>
        /// Fills _sqlls (Column to alias), _sqlMp (column name to alias), SQLS, SQLP, SQLE and
        /// _FieldInfo from the table's columns. Aliases are numbered F1, F2 and so on in column
        /// order, so the user column order loaded first decides which alias each column gets.
        /// </summary>
        private void GetListSQL()
        {
            this._sqlls = new Dictionary<Column, string>();
            this._sqlMp = new Dictionary<string, string>();
            // Next alias number; after the loop it is one past the last alias used.
            int num = 1;
            List<string> list = new List<string>();
            List<string> list2 = new List<string>();
            List<string> list3 = new List<string>();
            List<string> list4 = new List<string>();
            // Export field codes; the leading 1 stands for the ID column that SQLE selects first.
            List<int> list5 = new List<int>();
            list5.Add(1);
            // User column settings are applied only when the SYSUSERCOL_GET procedure exists; they
            // override sort position and list and search visibility for this user and table, and
            // the columns are re-sorted before aliases are handed out.
            if (Func.HasProc("SYSUSERCOL_GET"))
            {
                DataTable table = this._DB.ExecuteDataTable("sysusercol_get", new object[] { this._UserId, this.T.ID });
                if (table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        int colId = Func.ConvertInt(row["colid"]);
                        // Rows whose colid is not a column of this table give null here and are
                        // skipped.
                        Column column = this.T.Columns[colId];
                        if (column != null)
                        {
                            column.SortId = Func.ConvertInt(row["SortId"]);
                            bool flag = Func.ConvertFlg(row["IsList"]);
                            if (column.IsListDisp != flag)
                            {
                                column.SetPermis(PermisType.ListDisp, flag);
                            }
                            flag = Func.ConvertFlg(row["IsSearch"]);
                            if (column.IsSearchDisp != flag)
                            {
                                column.SetPermis(PermisType.SearchDisp, flag);
                            }
                        }
                    }
                    this.T.Columns.Sort();
                }
            }
            foreach (Column column2 in this.T.Columns)
            {
                string columnName = column2.ColumnName;
                try
                {
                    // Each list-visible real column gets an alias, a "fullName alias" select item
                    // and a summary expression: an aggregate for decimal group columns, otherwise
                    // a null placeholder, so the summary row keeps one slot per aliased column.
                    if (column2.IsListDisp && column2.IsReal)
                    {
                        string item = "F" + num++;
                        list.Add(item);
                        string fullName = column2.GetFullName(this._sqlfk);
                        list2.Add(fullName + " " + item);
                        if (column2.IsGroup && (column2.DataType == DataType.Decimal))
                        {
                            list3.Add(column2.AggrTypeName + "(" + fullName + ")");
                        }
                        else
                        {
                            list3.Add("null");
                        }
                        // Dictionary.Add throws on a duplicate key, so a column added twice ends
                        // in the catch below with its column name appended to the message.
                        this._sqlls.Add(column2, item);
                        this._sqlMp.Add(columnName, item);
                        if (this.T.StatusColId == column2.ID)
                        {
                            // Holds the counter after the increment, so a status column aliased F3
                            // gives clrPos 4.
                            this.clrPos = num;
                        }
                        // Columns without NoExport go into the export query under their display
                        // name; multi-value foreign keys add a second "_SQL" column with field
                        // code 2.
                        if (!column2.HasPermis(new PermisType[] { PermisType.NoExport }))
                        {
                            list4.Add(column2.Decode(fullName, "\"" + column2.DispName + "\""));
                            list5.Add(column2.FieldInfo);
                            if (column2.IsFKMulti)
                            {
                                list4.Add(fullName + "_SQL " + column2.DispName + "_SQL");
                                list5.Add(2);
                            }
                        }
                    }
                    else if (column2.IsListDisp && (column2.ControlType == ControlType.Button))
                    {
                        list.Add(column2.ColumnName);
                        list2.Add(string.Format("'{0}' {1}", column2.DispName, column2.ColumnName));
                        this._sqlls.Add(column2, column2.ColumnName);
                    }
                }
                catch (Exception exception)
                {
                    Func.ThrowExp(exception.Message + columnName, new object[0]);
                }
            }
            // A second pass appends raw helper columns after all aliased ones: the plain value of
            // single foreign keys and the "_PATH" value of ListView columns. Column names
            // containing ";" are left out.
            foreach (Column column3 in this.T.Columns)
            {
                if (column3.IsListDisp && column3.IsReal && !column3.ColumnName.Contains(";"))
                {
                    if (column3.IsFKSingle)
                    {
                        list.Add(column3.ColumnName);
                        list2.Add(column3.FullName);
                    }
                    else if (column3.ControlType == ControlType.ListView)
                    {
                        list.Add(column3.ColumnName + "_PATH");
                        list2.Add(column3.FullName + "_PATH");
                    }
                }
            }
            // SQLFS plus " {0}" is passed as a format argument, so its "{0}" is copied literally
            // and stays as the slot for the search condition filled in DoSearch. In the result,
            // column 0 is a null ID, column 1 the row count and the aggregates follow.
            this.SQLS = string.Format("SELECT null ID, COUNT(1) Row_Num, {0} {1}", Func.Join(list3), this.SQLFS + " {0}");
            // Paged query built on ROWNUM: the inner select is ordered, the middle one numbers
            // rows and cuts at the upper bound, the outer one drops rows below the lower bound.
            // The tail is appended after Format, so {0} condition, {1} order, {2} upper and {3}
            // lower bound remain as slots for DoSearch.
            this.SQLP = string.Format("SELECT ID, Row_Num, {0} FROM (\r\nSELECT ROWNUM Row_Num, ID, {0} FROM (\r\nSELECT  {1}.ID, {2}", string.Join(",", list.ToArray()), this.T.TableName, Func.Join(list2)) + this.SQLF + " {0} {1}\r\n) WHERE ROWNUM<={2} ) WHERE Row_Num>={3}";
            // Export query with display-name headers; {0} is the search condition and {1} the
            // order clause, filled in DoSearch.
            this.SQLE = string.Format("SELECT {0}.ID, {1}", this.T.TableName, Func.Join(list4, ",\r\n")) + this.SQLF + " {0} {1}";
            this._FieldInfo = Func.Join(list5);
        }

        /// <summary>
        /// Builds the main toolbar: one button and separator per allowed action, then optional
        /// flow, import and print buttons, the "others" dropdown, the hide button, the quick-search
        /// dropdown and the close button. Item names ("bt" or "sp" plus a key) are what later
        /// lookups by key rely on.
        /// </summary>
        private void ToolInit()
        {
            this._Tool.AutoSize = false;
            this._Tool.BackColor = SystemColors.Window;
            this._Tool.Font = new Font("宋体", 10f);
            this._Tool.GripStyle = ToolStripGripStyle.Hidden;
            foreach (ActionType type in Enums.ActionTypes)
            {
                // ImpAnti is not given its own button; it is added to the "others" dropdown
                // further down.
                if (this.T.HasAct(type) && (type != ActionType.ImpAnti))
                {
                    ToolStripButton button = new ToolStripButton();
                    button.Name = "bt" + type;
                    button.Text = this._UI.GetActionName(type);
                    button.Image = this._UI.GetImage(type + ".ico");
                    button.Size = new Size(0x37, 0x1b);
                    // With a logical-delete flag on the table, the delete button shows as a
                    // recycle action with a different image.
                    if ((type == ActionType.Delete) && this.T.HasIsDel)
                    {
                        button.Text = Const.Recycle;
                        button.Image = Normetro.Frame.WinUI.Properties.Resources._void;
                    }
                    else if (((type == ActionType.Submit) || (type == ActionType.Unsubmit)) && ((!string.IsNullOrEmpty(this.T.SubmitText) && (this.T.SubmitText != "提交"))))
                    {
                        button.Text = Func.StrConv(button.Text.Replace("提交", this.T.SubmitText));
                    }
                    this._Tool.Items.Add(button);
                    ToolStripSeparator separator = new ToolStripSeparator();
                    separator.Name = "sp" + type;
                    this._Tool.Items.Add(separator);
                }
            }
            // When system flag 0x7de is set and the table has a flow, the submit and unsubmit
            // buttons and their separators are replaced by a single flow button.
            if (this._UI.FM.GetSysFlg(0x7de) && this.T.HasFlow)
            {
                this._Tool.Items.RemoveByKey("btSubmit");
                this._Tool.Items.RemoveByKey("btUnsubmit");
                this._Tool.Items.RemoveByKey("spSubmit");
                this._Tool.Items.RemoveByKey("spUnsubmit");
                ToolStripButton button2 = new ToolStripButton();
                button2.Image = Normetro.Frame.WinUI.Properties.Resources.flow;
                button2.Name = "btFlow";
                button2.Size = new Size(0x37, 0x1b);
                button2.Text = Func.StrConv("流程办理");
                // The flow button goes before btRevert, or before btExport if there is no revert
                // button, or at the end if neither exists.
                int index = this._Tool.Items.IndexOfKey("btRevert");
                if (index == -1)
                {
                    index = this._Tool.Items.IndexOfKey("btExport");
                }
                if (index > -1)
                {
                    // Both inserts use the same index, so the button inserted second ends up in
                    // front of its separator.
                    this._Tool.Items.Insert(index, new ToolStripSeparator());
                    this._Tool.Items.Insert(index, button2);
                }
                else
                {
                    this._Tool.Items.Add(button2);
                    this._Tool.Items.Add(new ToolStripSeparator());
                }
            }
            if ((this.T.CanInsert || this.T.CanUpdate) && !this.T.ShowTypes(ShowType.NoImport))
            {
                ToolStripButton button3 = new ToolStripButton();
                button3.Image = Normetro.Frame.WinUI.Properties.Resources.import;
                button3.Name = "btImport";
                button3.Size = new Size(0x37, 0x1b);
                button3.Text = Const.Import;
                this._Tool.Items.Add(button3);
                this._Tool.Items.Add(new ToolStripSeparator());
            }
            if (this.T.ShowTypes(ShowType.Print))
            {
                ToolStripButton button4 = new ToolStripButton();
                button4.Image = Normetro.Frame.WinUI.Properties.Resources.print;
                button4.Name = "btPrint";
                button4.Size = new Size(0x37, 0x1b);
                button4.Text = Const.Print;
                this._Tool.Items.Add(button4);
                this._Tool.Items.Add(new ToolStripSeparator());
            }
            // Dropdown items all route through Tool_DropClicked, except the per-column items
            // further down, which use otherMenu_Click.
            this._others = new ToolStripDropDownButton();
            if (this.T.CanInsert && !this.T.IsView)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Font = new Font("宋体", 12f);
                item.Image = Normetro.Frame.WinUI.Properties.Resources.imcopy;
                item.Name = "btCopyTo";
                item.Size = new Size(0x8b, 0x16);
                item.Text = Const.Copyto;
                item.Click += new EventHandler(this.Tool_DropClicked);
                this._others.DropDownItems.Add(item);
                this._others.DropDownItems.Add(new ToolStripSeparator());
            }
            if (this.T.HasAct(ActionType.ImpAnti))
            {
                ToolStripMenuItem item2 = new ToolStripMenuItem();
                item2.Font = new Font("宋体", 12f);
                item2.Image = this._UI.GetImage("ImpAnti.ico");
                item2.Name = "btImpAnti";
                item2.Size = new Size(0x8b, 0x16);
                item2.Text = Const.ImpAnti;
                item2.Click += new EventHandler(this.Tool_DropClicked);
                this._others.DropDownItems.Add(item2);
                this._others.DropDownItems.Add(new ToolStripSeparator());
            }
            if (this.T.ShowTypes(ShowType.Print))
            {
                ToolStripMenuItem item3 = new ToolStripMenuItem();
                item3.Font = new Font("宋体", 12f);
                item3.Image = Normetro.Frame.WinUI.Properties.Resources.pagesetup;
                item3.Name = "btPrintSet";
                item3.Size = new Size(0x8b, 0x16);
                item3.Text = Const.PrintSet;
                item3.Click += new EventHandler(this.Tool_DropClicked);
                this._others.DropDownItems.Add(item3);
                this._others.DropDownItems.Add(new ToolStripSeparator());
                ToolStripMenuItem item4 = new ToolStripMenuItem();
                item4.Font = new Font("宋体", 12f);
                item4.Image = Normetro.Frame.WinUI.Properties.Resources.printpreview;
                item4.Name = "btPrintView";
                item4.Size = new Size(0x8b, 0x16);
                item4.Text = Const.PrintView;
                item4.Click += new EventHandler(this.Tool_DropClicked);
                this._others.DropDownItems.Add(item4);
                this._others.DropDownItems.Add(new ToolStripSeparator());
            }
            // Table 0x2de never gets the BusPrint and RdlcGrid entries, even with the BusPrint
            // option.
            if ((this.T.ID != 0x2de) && this.T.ShowTypes(ShowType.BusPrint))
            {
                ToolStripMenuItem item5 = new ToolStripMenuItem();
                item5.Font = new Font("宋体", 12f);
                item5.Image = Normetro.Frame.WinUI.Properties.Resources.equalizer;
                item5.Name = "btBusPrint";
                item5.Size = new Size(0x8b, 0x16);
                item5.Text = Const.BusPrint;
                item5.Click += new EventHandler(this.Tool_DropClicked);
                this._others.DropDownItems.Add(item5);
                this._others.DropDownItems.Add(new ToolStripSeparator());
                ToolStripMenuItem item6 = new ToolStripMenuItem();
                item6.Font = new Font("宋体", 12f);
                item6.Image = Normetro.Frame.WinUI.Properties.Resources.module;
                item6.Name = "btRdlcGrid";
                item6.Size = new Size(0x8b, 0x16);
                item6.Text = Const.RdlcGrid;
                item6.Click += new EventHandler(this.Tool_DropClicked);
                this._others.DropDownItems.Add(item6);
                this._others.DropDownItems.Add(new ToolStripSeparator());
            }
            // Favs and UserCol are added without any condition, so the dropdown is never empty and
            // is always placed on the toolbar.
            ToolStripMenuItem item7 = new ToolStripMenuItem();
            item7.Font = new Font("宋体", 12f);
            item7.Image = Normetro.Frame.WinUI.Properties.Resources.favs;
            item7.Name = "btFavs";
            item7.Size = new Size(0x8b, 0x16);
            item7.Text = Const.Favs;
            item7.Click += new EventHandler(this.Tool_DropClicked);
            this._others.DropDownItems.Add(item7);
            this._others.DropDownItems.Add(new ToolStripSeparator());
            ToolStripMenuItem item8 = new ToolStripMenuItem();
            item8.Font = new Font("宋体", 12f);
            item8.Image = Normetro.Frame.WinUI.Properties.Resources.table;
            item8.Name = "btUserCol";
            item8.Size = new Size(0x8b, 0x16);
            item8.Text = Const.UserCol;
            item8.Click += new EventHandler(this.Tool_DropClicked);
            this._others.DropDownItems.Add(item8);
            this._others.DropDownItems.Add(new ToolStripSeparator());
            // Each list-visible column with input type Others gets its own menu entry, with the
            // column kept in Tag for the click handler.
            foreach (Column column in this.T.Columns)
            {
                if ((column.InputType == InputType.Others) && column.IsListDisp)
                {
                    ToolStripMenuItem item9 = new ToolStripMenuItem();
                    item9.Font = new Font("宋体", 12f);
                    item9.Text = column.DispName;
                    item9.Tag = column;
                    item9.Click += new EventHandler(this.otherMenu_Click);
                    this._others.DropDownItems.Add(item9);
                    this._others.DropDownItems.Add(new ToolStripSeparator());
                }
            }
            if (this._others.DropDownItems.Count > 0)
            {
                // Every entry is followed by a separator, so the last one is dropped to avoid a
                // trailing line.
                if (this._others.DropDownItems[this._others.DropDownItems.Count - 1] is ToolStripSeparator)
                {
                    this._others.DropDownItems.RemoveAt(this._others.DropDownItems.Count - 1);
                }
                this._others.Image = Normetro.Frame.WinUI.Properties.Resources.others;
                this._others.ImageTransparentColor = Color.Magenta;
                this._others.Name = "btOthers";
                this._others.Size = new Size(0x40, 0x1b);
                this._others.Text = Const.Others;
                this._Tool.Items.Add(this._others);
                this._Tool.Items.Add(new ToolStripSeparator());
            }
            this.AddBtMax(true);
            ToolStripDropDownButton button5 = new ToolStripDropDownButton();
            button5.Image = Normetro.Frame.WinUI.Properties.Resources.equalizer;
            button5.Name = "btShortcut";
            button5.Size = new Size(0x37, 0x1b);
            button5.Text = Const.Shortcut;
            button5.Click += new EventHandler(this.shortcut_Click);
            this._Tool.Items.Add(button5);
            ToolStripButton button6 = new ToolStripButton();
            button6.Image = Normetro.Frame.WinUI.Properties.Resources.close;
            button6.Name = "btClose";
            button6.Size = new Size(0x37, 0x1b);
            button6.Text = Const.Close;
            this._Tool.Items.Add(button6);
        }

        /// <summary>
        /// Builds the quick-search dropdown on the first click only: Tag is null until then and is
        /// set to true before the query, so later clicks leave the list as it is and a failed load
        /// is not tried again. Entries are named "bt" plus the SysShortcut id, which the select and
        /// delete handlers read back.
        /// </summary>
        private void shortcut_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripDropDownButton button = (ToolStripDropDownButton)sender;
                if (button.Tag == null)
                {
                    button.Tag = true;
                    DataTable table = this._DB.ExecuteDataTable("SysShortcut_get", new object[] { this.T.ID, this._UserId });
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Font = new Font("宋体", 12f);
                    item.Image = Normetro.Frame.WinUI.Properties.Resources.insert;
                    item.Name = "btShortcutAdd";
                    item.Size = new Size(0x8b, 0x16);
                    item.Text = Const.Insert;
                    // The "add" entry comes first, followed by a separator and one entry per saved
                    // quick search returned for this table and user.
                    item.Click += new EventHandler(this.btShortcutAdd_Click);
                    button.DropDownItems.Add(item);
                    button.DropDownItems.Add(new ToolStripSeparator());
                    foreach (DataRow row in table.Rows)
                    {
                        ToolStripMenuItem item2 = new ToolStripMenuItem();
                        item2.Font = new Font("宋体", 12f);
                        item2.Name = "bt" + row["id"];
                        item2.Size = new Size(0x8b, 0x16);
                        item2.Text = row["name"].ToString();
                        item2.Click += new EventHandler(this.btShortcutSel_Click);
                        item2.MouseDown += new MouseEventHandler(this.bt_MouseDown);
                        button.DropDownItems.Add(item2);
                    }
                    button.ShowDropDown();
                }
            }
            catch
            {
                // Any failure, such as the shortcut procedure not existing, ends in this fixed
                // warning text.
                this.ShowWarning("请联系供应商升级系统", new object[0]);
            }
        }

        /// <summary>
        /// A right-click on a saved quick search asks for confirmation, deletes its SysShortcut row
        /// and removes the entry from the btShortcut dropdown.
        /// </summary>
        private void bt_MouseDown(object sender, MouseEventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            if ((e.Button == MouseButtons.Right) && this.ShowQuestion("是否删除快捷查询：" + item.Text + "？", new object[0]))
            {
                // Strips the "bt" prefix to get the id back: "bt15" gives "15".
                string id = item.Name.Substring(2);
                this._DB.ExecuteScalarStr("delete SysShortcut where id=:1", new object[] { id });
                ((ToolStripDropDownButton)this._Tool.Items["btShortcut"]).DropDownItems.Remove(item);
            }
        }

        /// <summary>
        /// Replays a saved quick search: reads its XML, writes each stored value into the matching
        /// search panel, then runs a full search.
        /// </summary>
        private void btShortcutSel_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem item = (ToolStripMenuItem)sender;
                string id = item.Name.Substring(2);
                string s = this._DB.ExecuteScalarStr("select xmls from SysShortcut where id=:1", new object[] { id });
                XmlDocument document = new XmlDocument();
                document.LoadXml(s);
                // Each child of the document's last node is named after a column, with "__"
                // standing for ";", and holds that panel's saved search value; nodes with no
                // matching panel are skipped.
                foreach (XmlNode node in document.LastChild.ChildNodes)
                {
                    PanelEx panel = this.GetPanel(node.Name.Replace("__", ";"));
                    if (panel != null)
                    {
                        panel.SetSearchXml(node.InnerText);
                    }
                }
                this.DoSearch();
            }
            catch (Exception exception)
            {
                this.ShowWarning(exception);
            }
        }

        /// <summary>
        /// Saves the current search: asks for a name, collects every search panel's value keyed by
        /// column name, stores it as XML through SysShortcut_add and adds an entry named "bt" plus
        /// the returned id.
        /// </summary>
        private void btShortcutAdd_Click(object sender, EventArgs e)
        {
            try
            {
                InputBox box = new InputBox();
                box.Label = "输入快捷查询的名称";
                if (box.Open())
                {
                    string text = box.Value;
                    JsonData data = new JsonData();
                    foreach (PanelEx panel in this._SearchPanels)
                    {
                        // ";" is not allowed in an XML element name, so it is written as "__" here
                        // and turned back in btShortcutSel_Click.
                        data[panel.C.ColumnName.Replace(";", "__")] = (JsonData)panel.GetSearchXml();
                    }
                    string id = this._DB.ExecuteScalar("SysShortcut_add", new object[] { this.T.ID, this._UserId, text, Func.JSON2XML(data) });
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Font = new Font("宋体", 12f);
                    item.Name = "bt" + id;
                    item.Size = new Size(0x8b, 0x16);
                    item.Text = text;
                    item.Click += new EventHandler(this.btShortcutSel_Click);
                    item.MouseDown += new MouseEventHandler(this.bt_MouseDown);
                    ((ToolStripDropDownButton)this._Tool.Items["btShortcut"]).DropDownItems.Add(item);
                }
            }
            catch (Exception exception)
            {
                this.ShowWarning(exception);
            }
        }

        /// <summary>
        /// Touch layout, applied only when Func.IsPad is true: a taller toolbar, images above text
        /// on buttons and dropdowns, and extra bottom padding on the "others" entries.
        /// </summary>
        private void Tool2Pad()
        {
            if ((this._Tool != null) && Func.IsPad)
            {
                this._Tool.Font = Const.ToolFont;
                this._Tool.AutoSize = false;
                this._Tool.Height = 0x2d;
                foreach (ToolStripItem item in this._Tool.Items)
                {
                    if ((item is ToolStripButton) || (item is ToolStripDropDownButton))
                    {
                        item.TextImageRelation = TextImageRelation.ImageAboveText;
                    }
                }
                // Items["btOthers"] gives null when there is no such item, and the cast keeps
                // null, so the padding step is skipped.
                ToolStripDropDownButton button = (ToolStripDropDownButton)this._Tool.Items["btOthers"];
                if (button != null)
                {
                    foreach (ToolStripItem item2 in button.DropDownItems)
                    {
                        item2.Padding = new Padding(0, 0, 0, 10);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the hide button with a separator before it (after false) or after it (after true).
        /// A Selector in multi-select mode also gets an import button.
        /// </summary>
        private void AddBtMax(bool after)
        {
            if (!after)
            {
                this._Tool.Items.Add(new ToolStripSeparator());
            }
            ToolStripButton button = new ToolStripButton();
            button.Image = Normetro.Frame.WinUI.Properties.Resources.max;
            button.Name = "btMax";
            button.Size = new Size(0x1b, 0x1b);
            button.Text = Func.StrConv("隐藏");
            this._Tool.Items.Add(button);
            if (after)
            {
                this._Tool.Items.Add(new ToolStripSeparator());
            }
            if ((this._UI is Selector) && this.multiSel)
            {
                this._Tool.Items.Add(new ToolStripSeparator());
                ToolStripButton button2 = new ToolStripButton();
                button2.Image = Normetro.Frame.WinUI.Properties.Resources.import;
                button2.Name = "btImpFile";
                button2.Size = new Size(0x1b, 0x1b);
                button2.Text = Func.StrConv("导入");
                this._Tool.Items.Add(button2);
            }
        }

        /// <summary>
        /// Rebuilds the grid only if one exists; it is hidden during the rebuild, and the creation
        /// order is grid, then its events, then its columns.
        /// </summary>
        private void GridInit()
        {
            if (this.grid != null)
            {
                this.grid.Visible = false;
                this.CreateGrid();
                this.CreateGridEvent();
                this.CreateGridCol();
                this.grid.Visible = true;
            }
        }

        /// <summary>
        /// Full search including the summary row; if the report view is shown, it is refreshed
        /// afterwards.
        /// </summary>
        public void DoSearch()
        {
            this.DoSearch(true);
            if ((this._Rdlc != null) && this._Rdlc.Parent.Visible)
            {
                this.RdlcSearch_Click(null, null);
            }
        }

        public void DoSearch(bool calSum)
        {
            this.DoSearch(calSum, null);
        }

        /// <summary>
        /// Runs a search. With calSum true the search condition is rebuilt and the count and totals
        /// are queried again; with false the cached condition and the last summary row are reused
        /// and only the page is fetched. Searched runs last, after the grid is refreshed.
        /// </summary>
        public void DoSearch(bool calSum, EditedHandler Searched)
        {
            try
            {
                if (this.gv != null)
                {
                    this.gv(this, null);
                }
                if (calSum || (this._SqlSP == null))
                {
                    // GetSearchSql returns the SQL condition in [0] and readable text for the
                    // condition label in [1].
                    this._SqlSP = this.GetSearchSql();
                }
                if (string.IsNullOrEmpty(this.sortCol))
                {
                    this.sortCol = this.T.GetOrderBy(this._sqlfk);
                }
                if (this.PageIndex < 0)
                {
                    this.PageIndex = 0;
                }
                this._SqlS = string.Format(this.SQLS, this._SqlSP[0]);
                // Page bounds are 1-based: PageSize 20 and PageIndex 2 give ROWNUM up to 60 and
                // Row_Num from 41.
                this._SqlP = string.Format(this.SQLP, new object[] { this._SqlSP[0], this.sortCol, (this.PageSize * this.PageIndex) + this.PageSize, (this.PageSize * this.PageIndex) + 1 });
                this._SqlE = string.Format(this.SQLE, this._SqlSP[0], this.sortCol);
                if (this._txSqlx != null)
                {
                    this._txSqlx.Text = "查询条件：" + this._SqlSP[1] + ((this.T.DataFilter == "") ? "" : " 含表过滤") + ((this._cascadeSql == "") ? "" : " 含字段过滤");
                    // 0x7fff is the TextBox default MaxLength; longer condition text switches the
                    // box to no practical limit and multiline.
                    if (this._txSqlx.Text.Length >= 0x7fff)
                    {
                        this._txSqlx.MaxLength = 0x7fffffff;
                        this._txSqlx.Multiline = true;
                    }
                }
                // The first delegate only runs the queries; all UI work waits for the second one.
                this._Wait.RunAync(delegate
                {
                    if (calSum)
                    {
                        this._dataSum = this._DB.ExecuteDataTable(this._SqlS, new object[0]).Rows[0];
                    }
                    this._dataTable = this._DB.ExecuteDataTable(this._SqlP, new object[0]);
                }, delegate
                {
                    if (calSum && (this._dataSum != null))
                    {
                        int num = Func.ConvertInt(this._dataSum[1]);
                        // Row count from the summary row, rounded up to whole pages: 45 rows at
                        // PageSize 20 give 3 pages.
                        this.PageCount = (int)Math.Ceiling((num * 1.0) / ((double)this.PageSize));
                        // An empty page while rows exist means the index is past the end, for
                        // example after rows were deleted; the search is run again for the last
                        // page without the summary query, and this pass stops so only the nested
                        // pass fills the grid.
                        if ((this._dataTable.Rows.Count == 0) && (num > 0))
                        {
                            this.PageIndex = this.PageCount - 1;
                            this.DoSearch(false, Searched);
                            return;
                        }
                    }
                    if ((this._Navi != null) && (this._dataSum != null))
                    {
                        this.SetCount(Func.ConvertInt(this._dataSum[1]));
                    }
                    // Expressions and off-page totals are computed before the grid is rebuilt, so
                    // the new rows already carry them.
                    this.SetExpr();
                    this.SetOthers();
                    // QXXG is added on the client after loading. It is not part of the SQL column
                    // list. A search run while this one was going (an action that refreshes the list
                    // and then reports success) may have added it to the same table already.
                    if (!this._dataTable.Columns.Contains("QXXG")) this._dataTable.Columns.Add("QXXG");
                    this.GridInit();
                    // The grid reads its cells from _rows (GetCellText); RefreshGrid sizes it to them.
                    this._rows = this._dataTable.Select();
                    this.RefreshGrid();
                    if (this.gu != null)
                    {
                        this.gu(this, null);
                    }
                    if (Searched != null)
                    {
                        Searched();
                    }
                });
            }
            catch (Exception exception)
            {
                this.ShowWarning(exception);
            }
        }

        /// <summary>
        /// When saveAll and showSummary are both set, htOthers maps each non-null summary column
        /// index to the total of the rows not on the current page; otherwise it is null.
        /// </summary>
        private void SetOthers()
        {
            if (this.saveAll && this.showSummary)
            {
                this.htOthers = new Dictionary<int, decimal>();
                for (int i = 0; i < this._dataSum.Table.Columns.Count; i++)
                {
                    if (!Func.IsNull(this._dataSum[i]))
                    {
                        if (this.PageCount > 1)
                        {
                            // The search total minus the sum on this page, read from the page
                            // table at the same column index: a total of 1000 with 300 on this
                            // page gives 700.
                            this.htOthers.Add(i, Func.ConvertMoney(this._dataSum[i].ToString()) - this.GetDtSum(i));
                        }
                        else
                        {
                            // With a single page everything is shown, so nothing is left over.
                            this.htOthers.Add(i, 0M);
                        }
                    }
                }
            }
            else
            {
                this.htOthers = null;
            }
        }

        /// <summary>
        /// Sums one column of the loaded page with DataTable.Compute; any failure, such as a column
        /// that cannot be summed, counts as 0.
        /// </summary>
        private decimal GetDtSum(int i)
        {
            try
            {
                return Func.ConvertMoney(this._dataTable.Compute("SUM(" + this._dataTable.Columns[i].ColumnName + ")", ""));
            }
            catch
            {
                return 0M;
            }
        }

        /// <summary>
        /// Turns each decimal column's SummaryExpr into a DataColumn.Expression over the page's
        /// alias columns, so the value is computed on the client. Selector views are skipped, as
        /// are expressions containing "$".
        /// </summary>
        private void SetExpr()
        {
            if (!(this._UI is Selector))
            {
                this._dataTable.TableName = this.T.RealTable;
                foreach (Column column in this.T.Columns)
                {
                    try
                    {
                        string s = Func.ConvertStr(column.SummaryExpr).ToUpper();
                        if ((s.Length > 0) && (column.DataType == DataType.Decimal))
                        {
                            if ((s.Length > 0) && !s.Contains("$"))
                            {
                                char[] separator = "(),+-*/".ToCharArray();
                                // The expression is split on brackets and operators, and every
                                // token that names a table column is replaced by its alias from
                                // _sqlls: with aliases F3 and F4, "AMT/QTY" becomes "F3/F4".
                                // Tokens are ordered by Func.SortByLen before replacing.
                                foreach (string str2 in Func.SortByLen(new ArrayList(s.Split(separator))))
                                {
                                    if (this.T.ContainsName(str2))
                                    {
                                        s = s.Replace(str2, this._sqlls[this.T[str2]]);
                                    }
                                }
                                // For percentage and QTYZIP columns, the SQL DECODE form is
                                // rewritten as the DataColumn IIF form by changing the first comma
                                // to "=": "DECODE(F4,0,0,F3/F4)" becomes "IIF(F4=0,0,F3/F4)".
                                if (s.Contains("DECODE") && (column.DispName.Contains("%") || column.ColumnName.Contains("QTYZIP")))
                                {
                                    s = s.Replace("DECODE(", "IIF(");
                                    s = Func.ReplaceFirst(s, ",", "=");
                                }
                                this._dataTable.Columns[this._sqlls[column]].Expression = s;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // An error in one column, such as a column missing from _sqlls, leaves
                        // that column without an expression and goes on with the next one.
                        exception.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Handles keys in the search fields. In a DataCube, Enter moves focus to the next search
        /// panel and wraps around to the first; elsewhere it searches from the first page. Ctrl
        /// combinations prepare the clipboard and the target box for large or multi-line pastes.
        /// </summary>
        private void Search_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Return)
                {
                    if ((this._UI is DataCube) && (this._SearchPanels != null))
                    {
                        bool prevFocused = false;
                        bool moved = false;
                        foreach (PanelEx panel in this._SearchPanels)
                        {
                            // The panel after the one that had focus gets it; if the last panel or
                            // none had focus, focus goes back to the first panel.
                            if (prevFocused)
                            {
                                panel.Focus();
                                moved = true;
                                break;
                            }
                            prevFocused = panel.Focused;
                        }
                        if (!moved)
                        {
                            this._SearchPanels[0].Focus();
                        }
                    }
                    else
                    {
                        this.PageIndex = 0;
                        // Enter in the master search field opens the record directly when the
                        // search returns exactly that one match.
                        if ((this._SearchMaster != null) && (this._SearchMaster.Control == sender))
                        {
                            this.DoSearch(true, delegate
                            {
                                this.OpenEditOne(this._SearchMaster);
                            });
                        }
                        else
                        {
                            this.DoSearch();
                        }
                    }
                }
                if (e.Control)
                {
                    // Widens a TextBox before a paste longer than its 32767-character default
                    // limit.
                    if ((Clipboard.GetText().Length >= 0x7fff) && (sender is TextBox))
                    {
                        ((TextBox)sender).MaxLength = 0x7fffffff;
                        ((TextBox)sender).Multiline = true;
                        ((TextBox)sender).Refresh();
                    }
                    if (e.KeyCode == Keys.V)
                    {
                        // This runs before the paste takes place, so line breaks in the clipboard
                        // turn into commas: "A\r\nB" is pasted as "A,B". The new text stays in the
                        // system clipboard.
                        string text = Clipboard.GetText().Replace("\r\n", ",").Trim();
                        if (!Func.IsNull(text))
                        {
                            Clipboard.SetText(text);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.ShowWarning(exception);
            }
        }

        /// <summary>
        /// Opens the single row found only when its value in the master column (alias from GetFx)
        /// equals the panel's value; column 0 of the page table is the record ID.
        /// </summary>
        private void OpenEditOne(PanelEx pl)
        {
            if ((this._dataTable.Rows.Count == 1) && this._dataTable.Rows[0][this.GetFx(pl.C.ColumnName)].Equals(pl.GetEditVal()))
            {
                int entityId = Func.ConvertInt(this._dataTable.Rows[0][0]);
                if (this._UI is Selector)
                {
                    ((Selector)this._UI).GridDblClick(1);
                }
                else
                {
                    this.OpenEdit(this.T.ID, entityId);
                }
            }
        }

        /// <summary>
        /// Sends dropdown entries through the same handler as the toolbar buttons, passing the
        /// clicked entry as the clicked item.
        /// </summary>
        private void Tool_DropClicked(object sender, EventArgs e)
        {
            this.Tool_ItemClicked(sender, new ToolStripItemClickedEventArgs((ToolStripItem)sender));
        }
    }
}
