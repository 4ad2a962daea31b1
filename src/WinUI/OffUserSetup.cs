/*
 * Shows the profile 1 system parameters in a grid and lets the user mark any of them as a local
 * override kept in the application settings. OnLoad builds the five-column grid and calls
 * DoSearch, which reads the database rows and the current settings in the background and hands
 * them to LoadGrid. The checkbox column decides whether a row's value cell can be edited. Saving
 * writes the checked rows as settings and reloads the grid.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Configuration;
using FlexCell;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public partial class OffUserSetup : FormBase
    {
        private static OffUserSetup _instance = null;

        public OffUserSetup()
        {
            InitializeComponent();
        }

        public override void OnLoad()
        {
            this.Icon = GetIcon("others.ico");
            this.grid.DefaultRowHeight = 32;
            this.grid.DisplayFocusRect = false;
            this.grid.BackColor = Color.White;
            this.grid.SelectionBorderColor = Color.White;
            this.grid.BackColorBkg = Color.White;
            this.grid.BackColorSel = Const.READONLY;
            this.grid.BackColorActiveCellSel = Const.READONLY;
            this.grid.Locked = true;
            this.grid.ExtendLastCol = false;
            this.grid.MultiSelect = false;
            this.grid.PageSetup.PrintFixedRow = true;
            this.grid.AllowUserResizing = ResizeEnum.Both;
            this.grid.Font = new Font("宋体", 11F);
            this.grid.DefaultFont = new Font("宋体", 11F);
            this.grid.CheckedImage = Properties.Resources._checked;
            this.grid.UncheckedImage = Properties.Resources._unchecked;
            this.grid.AllowUserSort = false;

            // Row 0 is the header. Column 0 is hidden, 1 holds the code, 2 the name, 3 the value
            // and 4 the override checkbox.
            this.grid.Rows = 1;
            this.grid.Cols = 5;
            this.grid.Column(0).Visible = false;
            this.grid.Column(1).Width = 70;
            this.grid.Column(2).Width = 250;
            this.grid.Column(3).Width = 250;
            this.grid.Column(4).Width = 80;
            this.grid.Locked = false;
            this.grid.SelectionMode = SelectionModeEnum.Default;

            this.grid.Column(1).Locked = this.grid.Column(2).Locked = true;
            this.grid.Column(4).CellType = CellTypeEnum.CheckBox;

            grid.Cell(0, 1).Text = "编号";
            grid.Cell(0, 2).Text = "名称";
            grid.Cell(0, 3).Text = "参数值";
            grid.Cell(0, 4).Text = "个性化";

            this.grid.MouseDown += new Grid.MouseDownEventHandler(grid_MouseDown);
            this.grid.ComboDropDown += new Grid.ComboDropDownEventHandler(grid_ComboDropDown);
            DoSearch();
        }


        void grid_MouseDown(object Sender, System.Windows.Forms.MouseEventArgs e)
        {
            FlexCell.Cell current = grid.Cell(grid.MouseRow, grid.MouseCol);
            if (current == null) return;

            // Clicking the override checkbox re-applies the row state from the flag the cell text
            // converts to. True locks the value cell and greys the code, name and value; false
            // unlocks the cell and draws them in black.
            if (grid.MouseCol == 4)
            {
                var b = Func.ConvertFlg(current.Text);
                grid.Cell(current.Row, 3).Locked = b;
                grid.Cell(current.Row, 3).WrapText = true;
                grid.Range(current.Row, 1, current.Row, 3).ForeColor = b ? Const.READONLY : Color.Black;
                
            }
        }

        void grid_ComboDropDown(object Sender, Grid.ComboDropDownEventArgs e)
        {
            // All combo cells share the grid's single combo box, so its items are cleared and
            // refilled for the row that opened it.
            FlexCell.ComboBox cb = grid.ComboBox(0);
            cb.DropDownFont = new Font("宋体", 21.75F);
            cb.Items.Clear();
            if ("3100,3101,3102,3103,3900".Contains(grid.Cell(e.Row, 1).Text))
            {
                foreach (string str in Func.Printers)
                    cb.Items.Add(str);
            }
            else
            {
                // The preset id comes from the Tag that LoadGrid stored on the value cell.
                foreach (string str in this.FM.ParmPres.GetOff(Func.ConvertInt(grid.Cell(e.Row, e.Col).Tag)))
                    cb.Items.Add(str);
            }
        }

        /// <summary>
        /// The query and config read run through userWait1, and the grid is filled only in the
        /// completion delegate. Table 0 holds the profile 1 parameters. Table 1 holds the
        /// local overrides of those codes: the non-empty settings under the same keys.
        /// </summary>
        private void DoSearch()
        {
            DataSet ds = null;
            // Both delegates share ds through the closure: the work delegate assigns it and the
            // completion delegate reads it.
            userWait1.RunAync(delegate { ds = Search(); }, delegate { LoadGrid(ds); });
        }

        private DataSet Search()
        {
            DataSet ds = OffPosMain.Instance.SDB.ExecuteDataSet("select parmcode,parmname,parmvalue,parmpreid from sysparm where profile=1");
            // The added table becomes Tables[1], which LoadGrid turns into a code-to-value lookup.
            DataTable dt = ds.Tables.Add();
            dt.Columns.Add("PARMCODE");
            dt.Columns.Add("PARMVALUE");
            // Read through FormBase's settings, as GetSysVar does (an empty value is no override).
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string key = Func.ConvertStr(dr["ParmCode"]);
                // Only numeric codes are looked up in the settings.
                if (Func.IsDigital(key) && GetAppSet(key) != "")
                    dt.Rows.Add(key, GetAppSet(key));
            }
            return ds;
        }

        private void LoadGrid(DataSet ds)
        {
            this.grid.AutoRedraw = false;
            // Dropping to the header row first clears the previous rows. The new count is one
            // header, plus one row per parameter, plus one spare.
            this.grid.Rows = 1;
            this.grid.Rows = ds.Tables[0].Rows.Count + 2;
            // iMax is the next row to fill, so after the loop it equals the header plus the rows
            // filled. With three parameters, Rows is set to 5 and ends at 4.
            int iMax = 1;

            Dictionary<string, string> ht = new Dictionary<string, string>();
            foreach (DataRow dr in ds.Tables[1].Rows)
                ht.Add(Func.ConvertStr(dr[0]), Func.ConvertStr(dr[1]));

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                try
                {
                    string code = dr["ParmCode"].ToString();
                    string value = dr["ParmValue"].ToString();
                    grid.Cell(iMax, 1).Text = code;
                    grid.Cell(iMax, 2).Text = dr["ParmName"].ToString();
                    // A code found in the settings is an active override: its stored value
                    // replaces the database value and the row stays black, while other rows are
                    // greyed.
                    bool ip = ht.ContainsKey(code);
                    if (ip) value = ht[code];
                    else grid.Range(iMax, 1, iMax, 3).ForeColor = Const.READONLY;

                    var c = grid.Cell(iMax, 3);
                    int parmPreId = Func.ConvertInt(dr["ParmPreId"]);
                    c.Tag = parmPreId.ToString();
                    // Preset-backed parameters and the listed printer codes are edited through the
                    // combo box.
                    if (parmPreId > 0 || "3100,3101,3102,3103,3900".Contains(code))
                        c.CellType = CellTypeEnum.ComboBox;

                    // A preset value is shown by its display name, and saving maps it back to its
                    // key.
                    if (parmPreId > 0)
                        c.Text = FM.ParmPres.GetOff(parmPreId).GetDispName(value);
                    else
                        c.Text = value;
                    c.Locked = !ip;
                    if (ip) 
                    {
                        c.WrapText = true;
                    }

                    // The checkbox text comes from the override flag; saving treats the text "1"
                    // as checked.
                    this.grid.Cell(iMax, 4).Text = Func.ConvertAny(ip);
                    iMax += 1;
                }
                catch (Exception ex)
                {
                    // A row that throws does not advance iMax, so the next parameter is written
                    // over it and the final Rows assignment drops the unused row.
                    ex.ToString();
                }
            }
            this.grid.Rows = iMax;
            this.grid.AutoRedraw = true;
            this.grid.Refresh();
        }

        public static OffUserSetup Instance
        {
            get
            {
                // A disposed form cannot be shown again, so a new one is built; otherwise the same
                // form is returned.
                if (_instance == null || _instance.IsDisposed)
                    _instance = new OffUserSetup();
                return _instance;
            }
        }

        private void toolParm_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == btCancel)
            {
                this.Close();
            }
            else if (e.ClickedItem == btOK)
            {
                Dictionary<string, string> list = new Dictionary<string, string>();
                // Row 0 is the header, so the scan starts at 1 and saves only the checked rows.
                for (int i = 1; i < grid.Rows; i++)
                {
                    if (grid.Cell(i, 4).Text == "1")
                    {
                        var c = grid.Cell(i, 3);
                        string code = grid.Cell(i, 1).Text;
                        string value = c.Text;
                        // A preset parameter's combo value is mapped from its display name back to
                        // the key whose Subs entry equals it, and text that matches no entry is
                        // saved as shown. The printer codes store the printer name directly.
                        if (c.CellType == CellTypeEnum.ComboBox && !"3100,3101,3102,3103,3900".Contains(code))
                        {
                            var pre = FM.ParmPres.GetOff(Func.ConvertInt(grid.Cell(i, 3).Tag));
                            foreach (string str in pre.Subs.Keys)
                                if (pre.Subs[str].Equals(value)) value = str;
                        }
                        // Parameter 3951 is written in encrypted form.
                        if (code == "3951")
                            value = Func.Encrypt(value);
                        list.Add(code, value);
                    }
                }
                DataSet ds = null;
                userWait1.RunAync(delegate
                {
                    // Saved through FormBase's settings, which GetSysVar reads (a second Configuration
                    // object would not be seen there). Keys 3900 to 4100 that are not checked are
                    // emptied, so an override unchecked in that range no longer applies.
                    for (int i = 3900; i <= 4100; i++)
                        if (!list.ContainsKey(i.ToString()) && GetAppSet(i.ToString()) != "")
                            SetAppSet(i.ToString(), "");
                    foreach (string str in list.Keys)
                    {
                        SetAppSet(str, list[str]);
                    }

                    FM.Parms.Clear();

                    this.userWait1.ShowMessage("个性化参数保存成功。", 0.5);
                    // Reloads from the database and config so the grid shows what was actually
                    // saved. Within this run: DoSearch would start a second run, which aborts this one.
                    ds = Search();
                }, delegate { LoadGrid(ds); });
            }
        }
    }
}
