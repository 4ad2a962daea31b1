/*
 * A workflow panel, hosted in a DataEdit form, loads the run behind the form's current item and
 * shows the actions that fit the current step. OnLoad calls LoadData and then LoadCtrl. LoadCtrl
 * builds one toggle button per outgoing link, plus a performer panel for each enabled one, and
 * fills the back-type and back-node lists. chk_Click keeps the selected next steps consistent. The
 * submit, fetch and back handlers each gather stored-procedure calls into a list and run them as
 * one PL/SQL anonymous block on a background wait helper. On success the handler closes or
 * refreshes the host form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public partial class FlowConsole : UserBase,ISubItem
    {
        /// <summary>
        /// Loaded by LoadData; every handler reads the current run, step and node from it, so
        /// LoadData must run before LoadCtrl or any click.
        /// </summary>
        private FlowEngine _flow;
        /// <summary>
        /// Performer editors for each next step, keyed "Top" or "All" followed by the step button's
        /// Tag, for example "Top15" and "All15".
        /// </summary>
        private Dictionary<string, PanelEx> _eUser ;
        /// <summary>
        /// Top-type combo per next step, keyed by the button's boxed Tag; object keys compare with
        /// Equals, so a boxed 15 finds a boxed 15.
        /// </summary>
        private Dictionary<object, ComboBox> _eBox;
        /// <summary>
        /// Item id taken from the host form; it is passed as the first argument to the node's
        /// custom procedures.
        /// </summary>
        private int _query;
        /// <summary>
        /// Next-step toggle buttons in creation order; a Tag of 0 marks the end-flow button.
        /// </summary>
        private List<ButtonEx> _chks;
        private Table _table;
        /// <summary>
        /// InitializeComponent runs first so the designer controls exist before any collection that
        /// refers to them.
        /// </summary>
        public FlowConsole()
        {
            InitializeComponent();
            _flow = new FlowEngine();
            _eUser = new Dictionary<string, PanelEx>();
            _eBox = new Dictionary<object, ComboBox>();
            _chks = new List<ButtonEx>();
        }
        public override void OnLoad()
        {
            // LoadCtrl catches its own errors, so this catch only sees failures from LoadData,
            // such as a missing run or table.
            try
            {
                LoadData();
                LoadCtrl();
            }
            catch (Exception ex)
            {
                ShowMsgOnly(ex.Message);
            }
        }
        public void LoadData()
        {
            // DataEdit casts ParentForm, so this throws unless the control sits on a DataEdit
            // form.
            _query = DataEdit.ItemId;
            _flow.LoadFlowData(_query);
            _table = Common.Func.UI.FM.Tables[_flow.FlowRun.TableId];
        }
        public void LoadCtrl()
        {
            try
            {
                // Status 2 is the value the finish path writes to the document table; an ended run
                // only offers viewing the document and, for admins, unsubmitting.
                if (_flow.FlowRun.Status == 2)
                {
                    ShowMsgOnly("流程已结束！");
                    btConti.Visible = true;
                    if (FormBase.User.IsAdmin) btUnsubmit.Visible = true;
                    return;
                }
                // Func.ThrowExp throws, so the lines below never see a null step or node.
                if (_flow.CurRunStep == null) Func.ThrowExp("流程正在办理！");
                if (_flow.CurNode == null)
                    Func.ThrowExp("找不到当前流程节点，可能已作废！");
                lbCur.Text = "当前步骤为第" + _flow.CurRunStep.StepNo + "步 " + _flow.CurNode.NodeName;
                lbCur.Visible = true;
                switch (_flow.StepType)
                {
                    case StepType.Todo:
                        Form.DB.ExecuteNonQuery("FlowRun_Load", _flow.StepId);
                        // A step that is not IsTop only gets the Done button; next steps, back
                        // options and preselection are all skipped.
                        if (!_flow.CurRunStep.IsTop)
                        {
                            btDone.Visible = true; 
                            break;
                        }
                        // A link with CondFlag 0 still gets a button, but it is disabled, so it
                        // can't be chosen and gets no performer panel.
                        foreach (FlowLink fl in _flow.CurNode.Nexts)
                            AddButtonEx(fl.NextId, fl.Next + fl.CondStr).Enabled = fl.CondFlag != 0;
                        // Tag 0 means "finish": LoadUser skips it and btNext_Click turns it into
                        // FlowRun_Finish.
                        if (_flow.CurNode.CanEnd) AddButtonEx(0, "结束流程");
                        foreach (var chk in _chks)
                        {
                            plNext.AddControl(chk);
                            if (chk.Enabled) LoadUser(chk);
                        }
                        if (_chks.Count > 0) 
                        {
                            btNext.Visible = plNext.Visible = plUser.Visible = true;
                        }
                        else
                            ShowMsg("没有可选下一步节点！");
                        // Back is not offered when the node allows no back type (value 0) or is
                        // node 1.
                        if ((int)_flow.CurNode.BackType == 0 || _flow.CurNode.NodeNo == 1)
                            btBack.Visible = false;
                        else
                        {
                            btBack.Visible = true;
                            DVS ds = new DVS();
                            foreach (BackType bt in Enum.GetValues(typeof(BackType)))
                                if (_flow.CurNode.ContainBack(bt)) ds.Add(Enums.GetString(bt), (int)bt);
                            ds.DataBind(cbBack);
                            var every = _flow.CurNode.ContainBack(BackType.Every);
                            if (every)
                            {
                                DVS ds2 = new DVS();
                                // Lists each earlier node once, skipping the current node. With
                                // steps on nodes 3, 5, 3, 7 while the current node is 7, the list
                                // holds 3 and 5.
                                foreach (FlowRunStep r in _flow.FlowRun.Steps)
                                {
                                    if (!ds2.Values.Contains(r.NodeId) && r.NodeId != _flow.CurNode.ID)
                                        ds2.Add(_flow.FlowDef[r.NodeId].NodeName, r.NodeId);
                                }
                                ds2.DataBind(cbNode);
                            }
                            if (cbBack.Items.Count > 0)
                            {
                                cbBack.SelectedIndex = 0;
                                // Called directly because setting SelectedIndex to 0 may not raise
                                // the event if the index was already 0; the handler ignores its
                                // sender.
                                cbBack_SelectedIndexChanged(every, null);
                            }
                        }
                        // Clicks the first enabled button so one next step starts selected and its
                        // performer panel is shown.
                        foreach (var chk in _chks)
                            if (chk.Enabled) { chk_Click(chk, null); break; }
                        break;
                    case StepType.Back:
                    case StepType.Next:
                        ShowMsgOnly("流程已提交或退回！");
                        // After a submit or return the step can only be fetched, and only when the
                        // run step allows it.
                        plAct.VisibleBase = true;
                        btFetch.Visible = _flow.CurRunStep.CanFetch;
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowMsgOnly(ex.Message);
                btConti.Visible = true;
            }
        }

        /// <summary>
        /// Creates a flat, auto-sized toggle for a next step; the caller adds it to plNext later,
        /// after all buttons exist.
        /// </summary>
        private ButtonEx AddButtonEx(int tag, string text)
        {
            ButtonEx btStep = new ButtonEx();
            btStep.Dock = DockStyle.Left;
            btStep.FlatAppearance.BorderSize = 0;
            btStep.AutoSize = true;
            btStep.Text = text;
            btStep.Tag = tag;
            btStep.Click += new EventHandler(chk_Click);
            _chks.Add(btStep);
            return btStep;
        }
        /// <summary>
        /// Builds the performer panel for one next step: a top-type combo, a required single "Top"
        /// picker and a multi-select "All" picker.
        /// </summary>
        private void LoadUser(ButtonEx chk)
        {
            if (chk.Tag.Equals(0)) return;
            PanelX plStep = LoadUserPanel(chk);
            FlowNode nodeNext = _flow.FlowDef[Func.ConvertInt(chk.Tag)];
            ComboBox cbStepType = new ComboBox();
            cbStepType.Tag = chk.Tag;
            cbStepType.Dock = DockStyle.Left;
            cbStepType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbStepType.Enabled = nodeNext.CanEditTop;
            cbStepType.Width = 100;
            plStep.AddControl(cbStepType);
            DVS ds = new DVS();
            // If the top type can't be edited, the combo lists only the node's own type; otherwise
            // it lists every TopType.
            foreach (TopType tt in Enum.GetValues(typeof(TopType)))
                if (nodeNext.TopType == tt || nodeNext.CanEditTop)
                    ds.Add(Enums.GetString(tt), ((int)tt).ToString());
            ds.DataBind(cbStepType);
            cbStepType.SelectedValue = ((int)nodeNext.TopType).ToString();
            // Subscribed after SelectedValue is set so the handler can't run before the "Top"
            // editor is in _eUser; it is called by hand once that editor is added.
            cbStepType.SelectedIndexChanged += new EventHandler(box_SelectedIndexChanged);
            // Hidden when the type is fixed at 0, since the user has nothing to choose.
            cbStepType.Visible = (int)nodeNext.TopType != 0 || nodeNext.CanEditTop;
            _eBox.Add(chk.Tag, cbStepType);

            Builder b = new Builder(Form, 371);
            var c = new Column()
            {
                DispName = "主办人",
                FkId = 537,
                DataType = DataType.Guid,
                InputType = InputType.ForeignKey,
                JoinType = JoinType.INNER_JOIN,
                RefType = RefType.Cascade,
                Required = true,
                LabelShow = true,
                CascadeFilter = nodeNext.DataFilter,
            };
            PanelEx pe1 = new PanelEx(b, c);
            pe1.Width = 180;
            pe1.GetEdit(nodeNext.TopName);
            plStep.AddControl(pe1, DockStyle.Left);
            _eUser.Add("Top" + chk.Tag, pe1);
            box_SelectedIndexChanged(cbStepType, null);

            var c2 = new Column()
            {
                DispName = "经办人",
                FkId = 537,
                DataType = DataType.Guid,
                InputType = InputType.ForeignKey,
                JoinType = JoinType.INNER_JOIN,
                RefType = RefType.Cascade,
                LabelShow = true,
                Multi = true,
                CascadeFilter = nodeNext.DataFilter,
            };
            PanelEx pe2 = new PanelEx(b, c2);
            pe2.Width = 300;
            pe2.Tag = nodeNext.All;
            pe2.GetEdit(nodeNext.AllName);
            plStep.AddControl(pe2, DockStyle.Left);
            _eUser.Add("All" + chk.Tag, pe2);
        }
        /// <summary>
        /// Toggles a next-step button and keeps at least one step selected. Turning a step off only
        /// sticks when the node's SyncType is Enabled and another step is still checked; otherwise
        /// it is checked again.
        /// </summary>
        private void chk_Click(object sender, EventArgs e)
        {
            lbMsg.Visible = false;
            ButtonEx btn = (ButtonEx)sender;
            if (!btn.Enabled) return;
            btn.Checked = !btn.Checked;
            // True when no button other than the clicked one is checked, using the states from
            // before this click.
            bool others = true;
            foreach (ButtonEx chk in _chks)
                if (chk != btn) others &= !chk.Checked;
            if (btn.Checked)
            {
                // When a step is turned on, each other enabled step's state comes from
                // _flow.SetCheck, which decides which steps may be picked together.
                foreach (ButtonEx chk in _chks)
                    if (chk != btn && chk.Enabled)
                        chk.Checked = _flow.SetCheck(btn.Tag, chk.Tag, chk.Checked);
            }
            else if (_flow.CurNode.SyncType != SyncType.Enabled || others) btn.Checked = true;
            // Tags are compared by reference; this matches because LoadUserPanel copied the same
            // boxed Tag object onto each panel.
            foreach (Control p in plUser.Controls)
                foreach (ButtonEx chk in _chks)
                    if (p.Tag == chk.Tag) p.Visible = chk.Checked;
            
            // Panels for steps where FlowRun_IsMerg returns true are hidden, and the back button
            // is hidden along with them.
            foreach (Control p in plUser.Controls)
            {
                var merged = Form.DB.ExecuteScalar("FlowRun_IsMerg", _flow.StepId, p.Tag);
                if (Func.ConvertFlg(merged)) p.Visible = btBack.Visible = false;
            }
        }
        private DataEdit DataEdit
        {
            get { return (DataEdit)ParentForm; }
        }
        private void ShowMsg(string msg)
        {
            lbMsg.Text = Func.GetErrMsg(msg);
            lbMsg.Visible = true;
        }
        /// <summary>
        /// Single quotes become double quotes so the memo can sit inside a quoted literal in the
        /// generated SQL.
        /// </summary>
        private string MemoText
        {
            get { return txMemo.Text.Replace("'", "\""); }
        }
        /// <summary>
        /// Doubles single quotes so the value can be placed between quotes in a SQL literal; null
        /// becomes an empty string.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
        private void btDone_Click(object sender, EventArgs e)
        {
            try
            {
                // Runs FlowRun_Done with the memo in the background and closes the host form when
                // it finishes.
                DataEdit.userWait1.RunAync(
                    () => Form.DB.ExecuteNonQuery("FlowRun_Done", _flow.StepId, MemoText),
                    () => DataEdit.Close());
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }
        /// <summary>
        /// Also wired to the unsubmit button; when the run status is 2 it reopens the ended run,
        /// otherwise it fetches back the last submit.
        /// </summary>
        private void btFetch_Click(object sender, EventArgs e)
        {
            try
            {
                if (!Form.ShowQuestion("确定要撤销上次提交？")) return;
                var cmds = new List<string>();
                var procType = _flow.CurNode != null ? _flow.CurNode.ProcFetch : "";
                var isback = false;
                // A ":2" suffix moves the node's procedure after the built-in calls. "P:2" runs P
                // last, while a plain "P" runs first.
                if (procType.EndsWith(":2"))
                {
                    procType = procType.Substring(0, procType.Length - 2);
                    isback = true;
                }
                if (!Func.IsNull(procType) && !isback)
                    cmds.Add(string.Format("{0}({1},{2},{3});", procType, _query, User.ID, _flow.StepId));
                if (_flow.FlowRun.Status == 2)
                {
                    cmds.Add(string.Format("FlowRun_Unsubmit({0});", _flow.FlowRun.ID));
                    // Reopening uses the table's own Unsubmit procedure when one is set; otherwise
                    // it sets the document's status back to 1.
                    if (!Func.IsNull(_table.Unsubmit))
                    {
                        cmds.Add(string.Format("{0}({1}, null);", _table.Unsubmit, _flow.FlowRun.DocId));
                    }
                    else
                    {
                        cmds.Add(string.Format("update {0} set status=1 where ID={1};",
                            _flow.FlowRun.RealTable, _flow.FlowRun.DocId));
                    }
                }
                else
                {
                    cmds.Add(string.Format("FlowRun_Fetch({0});", _flow.StepId));
                }
                if (!Func.IsNull(procType) && isback)
                    cmds.Add(string.Format("{0}({1},{2},{3});", procType, _query, User.ID, _flow.StepId));
                // All commands run in one PL/SQL block, so an error in any call raises from the
                // block and skips the refresh.
                DataEdit.userWait1.RunAync(() => {
                    Form.DB.ExecuteNonQueryStr(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;",
                        "v_cnt number(10);", Func.JoinX(cmds)));
                }, () => {
                    DataEdit.DoRefresh();
                });
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }
        /// <summary>
        /// Builds a FlowRun_Next call for each checked step. If the end button is checked, it emits
        /// FlowRun_Finish instead and stops. It then marks the step done and, on finish, submits
        /// the document.
        /// </summary>
        private void btNext_Click(object sender, EventArgs e)
        {
            try
            {
                if (!Form.ShowQuestion("确定要提交本流程？")) return;
                var fin = false;
                var cmds = new List<string>();
                var procType = _flow.CurNode.ProcNext;
                var isback = false;
                if (procType.EndsWith(":2"))
                {
                    procType = procType.Substring(0, procType.Length - 2);
                    isback = true;
                }
                if (!Func.IsNull(procType) && !isback)
                    cmds.Add(string.Format("{0}({1},{2},{3});", procType, _query, User.ID, _flow.StepId));
                foreach (ButtonEx btn in _chks)
                {
                    if (!btn.Checked) continue;
                    if (btn.Tag.Equals(0))
                    {
                        fin = true;
                        cmds.Add(string.Format("FlowRun_Finish({0});", _flow.StepId));
                        // Buttons after the end button are not read, so finishing ignores any next
                        // steps checked after it.
                        break;
                    }
                    PanelEx plStep = _eUser["Top" + btn.Tag];
                    PanelEx pnlUser = _eUser["All" + btn.Tag];
                    ComboBox cbType = _eBox[btn.Tag];
                    // A hidden "Top" editor, meaning a top type other than 0, sends an empty top.
                    string top = plStep.Visible ? plStep.GetEditVal() : "";
                    cmds.Add(string.Format("FlowRun_Next({0},{1},'{2}','{3}','{4}');",
                         _flow.StepId, btn.Tag, SqlLiteral(cbType.SelectedValue), SqlLiteral(top),
                         SqlLiteral(pnlUser.GetEditTag())));
                }
                cmds.Add(string.Format("FlowRun_Done({0},'{1}');", _flow.StepId, MemoText));
                cmds.Add(string.Format("FlowRun_Skip({0}, 0);", _flow.StepId));
                // The finish path runs the table's Submit procedure if one is set and always
                // writes status 2 to the document.
                if (fin)
                {
                    if (!Func.IsNull(_table.Submit))
                    {
                        cmds.Add(string.Format("{0}({1}, null);", _table.Submit, _flow.FlowRun.DocId));
                    }
                    cmds.Add(string.Format("update {0} set status=2 where ID={1};",
                        _flow.FlowRun.RealTable, _flow.FlowRun.DocId));
                }
                if (!Func.IsNull(procType) && isback)
                    cmds.Add(string.Format("{0}({1},{2},{3});", procType, _query, User.ID, _flow.StepId));

                DataEdit.userWait1.RunAync(()=> {
                    Form.DB.ExecuteNonQueryStr(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;",
                        "v_cnt number(10);", Func.JoinX(cmds)));
                }, () => {
                    DataEdit.Close();
                });
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }
        /// <summary>
        /// Clears the memo and shows or hides the back panel; the back itself happens in
        /// btGoBack_Click.
        /// </summary>
        private void btBack_Click(object sender, EventArgs e)
        {
            txMemo.Text = "";
            plBack.Hidden = !plBack.Hidden;
        }
        /// <summary>
        /// Points the host form at the run's table and document and reloads it; the view-document
        /// button also uses this handler.
        /// </summary>
        private void btContinue_Click(object sender, EventArgs e)
        {
            DataEdit.TableId = _flow.FlowRun.TableId;
            DataEdit.ItemId = _flow.FlowRun.DocId;
            DataEdit.DoRefresh();
        }
        private void btGoBack_Click(object sender, EventArgs e)
        {
            try
            {
                var cmds = new List<string>();
                var procType = _flow.CurNode.ProcBack;
                var isback = false;
                if (procType.EndsWith(":2"))
                {
                    procType = procType.Substring(0, procType.Length - 2);
                    isback = true;
                }
                if (!Func.IsNull(procType) && !isback)
                    cmds.Add(string.Format("{0}({1},{2},{3});", procType, _query, User.ID, _flow.StepId));
                // The back type is sent as its position in cbBack; the target node is read from
                // cbNode whatever back type is chosen.
                cmds.Add(string.Format("FlowRun_Back({0},{1},{2},'{3}');",
                    _flow.StepId, cbBack.SelectedIndex, Func.ConvertInt(cbNode.SelectedValue), MemoText));
                if (!Func.IsNull(procType) && isback)
                    cmds.Add(string.Format("{0}({1},{2},{3});", procType, _query, User.ID, _flow.StepId));
                DataEdit.userWait1.RunAync(()=> {
                    Form.DB.ExecuteNonQueryStr(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;",
                        "v_cnt number(10);", Func.JoinX(cmds)));
                }, () => {
                    DataEdit.Close();
                });
            }
            catch (Exception ex)
            {
                ShowMsg(ex.Message);
            }
        }
        /// <summary>
        /// Hides every child control first; ShowMsg then makes only the message label visible.
        /// </summary>
        private void ShowMsgOnly(string msg)
        {
            foreach (Control c in Controls) c.Visible = false;
            ShowMsg(msg);
        }
        /// <summary>
        /// Creates a white step panel with a title and a 4-pixel spacer and adds it to plUser. Its
        /// Tag is the button's Tag, which chk_Click uses to find it.
        /// </summary>
        private PanelX LoadUserPanel(ButtonEx chk)
        {
            PanelX plStep = new PanelX();
            plStep.Tag = chk.Tag;
            plStep.Visible = chk.Checked;
            plStep.Padding = new Padding(4);
            plStep.BackColor = Color.White;
            plStep.Dock = DockStyle.Top;
            plStep.Height = 60;
            Label txTitle = new Label();
            txTitle.Text = chk.Text;
            txTitle.TextAlign = ContentAlignment.MiddleLeft;
            txTitle.Dock = DockStyle.Top;
            txTitle.BackColor = Common.Const.CONTROL;
            plStep.AddControl(txTitle);
            Panel sp1 = new Panel();
            sp1.Dock = DockStyle.Top;
            sp1.Height = 4;
            plStep.AddControl(sp1);
            plUser.AddControl(plStep);
            return plStep;
        }
        private void box_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            // The single "Top" picker is shown only when the top type's value is "0".
            _eUser["Top" + cb.Tag].Visible = (cb.SelectedValue.ToString() == "0" );
        }
        private void cbBack_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The back-node list only matters when the chosen back type's text is BackType.Every's
            // display string.
            lbNode.Visible = cbNode.Visible = (cbBack.Text == Enums.GetString(BackType.Every));
        }
        /// <summary>
        /// Always returns true; the panel has nothing to save through this call.
        /// </summary>
        public bool OnSave()
        {
            return true;
        }
    }
}
