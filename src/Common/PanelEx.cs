/*
 * Builds and reads one labelled field of a Builder-driven form, used either as an edit field
 * (GetEdit) or as a search field (GetSearch) for the Column C. Both builders add the input first,
 * the optional icon panel second and the caption label last, so Controls[0] is always the input or
 * the container holding it, and Controls[1] is the icon panel when one exists. The read side
 * (GetEditVal, GetEditReplace, GetSearchVal, the GetSearchSql family, GetSearchCube) turns that
 * control's text back into values, PL/SQL statements or WHERE clauses paired with a readable
 * summary. Selector, calendar and upload popups write results back into the same controls, and the
 * panel's Tag holds the selected SQL or the remote file path. B and C must be set before any
 * builder or reader runs.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Normetro.Frame.WinUI.Transfer;
using Normetro.Frame.WinUI;
using PresentationControls;
using Properties = Normetro.Frame.WinUI.Properties;

namespace Normetro.Frame.Common
{
	/// <summary>
	/// Width is fixed at Const.WIDTH; the height starts at 30 and callers may raise it for
	/// multi-row fields, which AddLabel and the multi-line text box both read back.
	/// </summary>
	public class PanelEx : Panel
	{
		/// <summary>
		/// Owning builder: it supplies the UI kind (_UI), database access (_DB), the sibling edit
		/// panels and the search actions. Most members read it directly, so it must be assigned.
		/// </summary>
		public Builder B;
		/// <summary>
		/// Column described by this panel; nearly every member branches on its flags (IsForeign,
		/// IsStatus, DataType, Multi, Memo).
		/// </summary>
		public Column C;
		/// <summary>
		/// When false, edit controls are built read-only (mostly through AddText and SetBorder),
		/// Enter-key navigation skips this panel, and required captions are not shown in red. The
		/// default branch of GetEdit can raise it to true when C.ProcAlways is set.
		/// </summary>
		public bool CanSave = true;

		/// <summary>
		/// Leaves B and C null; any member that reads C throws until both are assigned.
		/// </summary>
		public PanelEx()
		{
		}
		/// <summary>
		/// The right padding of 3 keeps the docked icon panel off the panel edge.
		/// </summary>
		public PanelEx(Builder b, Column c)
		{
			B = b;
			C = c;
			this.Width = Const.WIDTH;
			this.Height = 30;
			this.Padding = new Padding(0, 0, 3, 0);
		}
		/// <summary>
		/// Created by AddLabel; the Label property returns null until GetEdit or GetSearch has run.
		/// </summary>
		Label _lb = null;
		/// <summary>
		/// Called last by both builders. WinForms docks children starting from the end of the
		/// collection, so this left-docked label takes its strip before the input's Fill dock takes
		/// the rest.
		/// </summary>
		private void AddLabel()
		{
			_lb = new Label();
			_lb.AutoSize = false;
			// && binds tighter than ||, so list, cube and web-report UIs always show the caption;
			// on other UIs it shows only for LabelShow columns that are not buttons, since a
			// button shows DispName itself.
			if (C.LabelShow && C.ControlType != ControlType.Button ||
				B._UI is DataList || B._UI is DataCube || B._UI is DataWebRpt)
				_lb.Text = C.DispName + (C.LabelColon ? "：" : "");
			// The 3-pixel top padding lines the caption up with the bordered text box of an
			// editable field.
			if (CanSave) _lb.Padding = new Padding(0, 3, 0, 0);
			// Taller panels hold multi-row inputs, so their caption is centred vertically;
			// single-row panels keep it at the top.
			if (this.Height > 30)
				_lb.TextAlign = ContentAlignment.MiddleRight;
			else _lb.TextAlign = ContentAlignment.TopRight;
			_lb.Dock = DockStyle.Left;
			_lb.Font = new Font("宋体", 9);
			// Red marks a required column only on editable forms of the listed UI kinds; read-only
			// panels never show it.
			if (C.Required && CanSave &&
				(B._UI is DataEdit || B._UI is DataCube || B._UI is DataWebRpt || B._UI is PosMain)
				) _lb.ForeColor = Color.Red;

			if (C.LabelShow)
			{
				// LabelWidth is a percentage of Const.WIDTH with a floor of 66 pixels; for
				// example, with a width of 300 and 20 percent the result is 60, which is raised to
				// 66.
				_lb.Width = (Const.WIDTH * C.LabelWidth) / 100;
				if (_lb.Width < 66) _lb.Width = 66;
			}
			else _lb.Width = 0;

			// The tooltip handler is attached only when Memo has text, because lb_MouseEnter shows
			// Memo as the tip.
			_lb.DoubleClick += new EventHandler(lb_DoubleClick);
			_lb.MouseClick += new MouseEventHandler(lb_MouseClick);
			if (!Func.IsNull(C.Memo)) _lb.MouseEnter += new EventHandler(lb_MouseEnter);
			this.Controls.Add(_lb);
		}

		/// <summary>
		/// Only the right button acts. The first matching branch runs: a STYLE column asks for a
		/// scanned barcode, a store or user foreign key is filled with the current user's value,
		/// and a date range on the search panel shows the preset menu. The super-user check after
		/// them runs in every case.
		/// </summary>
		private void lb_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				if (C.ColumnName.StartsWith("STYLE"))
				{
					InputBox box = new InputBox();
					box.Label = "扫入条码获取款号";
					if(box.Open())
					{
						// The scanned value and the current user id are passed to the database
						// routine getstylebysku2. Its scalar result is written into the field, and
						// then the search runs, through _PB when that is set.
						string styleid = B._DB.ExecuteScalar("getstylebysku2", box.Value, Func.UI.UserId);
						SetEdit(styleid);
						if (B._PB != null) B._PB.DoSearch();
						else B.DoSearch();
					}
				}
				else if (C.IsForeign)
				{
					if (C.ForeignTable.RealTable == "DEFSTORE")
					{
						Control ctrl = this.Controls[0];
						// An editable text box gets a leading "=" so GetCodeSql turns the value
						// into an exact-equality match; a ComboList takes the plain name.
						if (ctrl is TextBox && !((TextBox)ctrl).ReadOnly)
							ctrl.Text = "=" + FormBase.User.StoreName;
						else if (ctrl is ComboList) ctrl.Text = FormBase.User.StoreName;
					}
					else if (C.ForeignTable.RealTable == "SYSUSER")
					{
						Control ctrl = this.Controls[0];
						if (ctrl is TextBox && !((TextBox)ctrl).ReadOnly)
							ctrl.Text = "=" + FormBase.User.UserName;
						else if (ctrl is ComboList) ctrl.Text = FormBase.User.UserName;
					}
				}
				else if (this.Parent != null && this.Parent.Name.Equals("plSearch"))
				{
					// The preset menu is only offered for range (Multi) date fields whose format
					// has 8 characters, because lb_DateClick always writes yyyyMMdd text.
					if (C.DataType == DataType.DateTime && C.Multi && DTFMT.Length == 8)
					{
						ContextMenuStrip menu = new ContextMenuStrip();
						string[] items = new string[] { "今天", "昨天", "本周", "上周", "本月", "上月", "今年", "去年" };
						foreach (string item in items)
						{
							ToolStripMenuItem mi = new ToolStripMenuItem();
							mi.Text = item;
							mi.Click += new EventHandler(lb_DateClick);
							menu.Items.Add(mi);
						}
						// The menu opens just below the label that was clicked, at the panel's
						// height.
						menu.Show((Control)sender, 0, this.Height);
					}
				}

				// Super users can open the status definition behind C.StatusId in a DataEdit for
				// table 548, in addition to any branch above.
				if (Func.IsSuper() && C.StatusId > 0)
				{
					DataEdit edit = new DataEdit();
					edit.TableId = 548;
					edit.ItemId = C.StatusId;
					edit.IsAdd = false;
					FormMain.Instance.OpenMdi(edit);
				}
			}
		}

		/// <summary>
		/// Turns the clicked preset's text into yyyyMMdd begin and end strings and writes them into
		/// the range boxes that GetSearch built. Any other item text leaves both strings empty,
		/// which clears the range.
		/// </summary>
		private void lb_DateClick(object sender, EventArgs e)
		{
			string beg = "";
			string end = "";

			DateTime today = DateTime.Today;
			switch (((ToolStripMenuItem)sender).Text)
			{
				case "今天":
					beg = end = today.ToString("yyyyMMdd");
					break;
				case "昨天":
					beg = end = today.AddDays(-1).ToString("yyyyMMdd");
					break;
				case "本周":
					// DayOfWeek counts Sunday as 0; the two steps remap it so Monday is 0 and
					// Sunday is 6. On a Wednesday w is 2, so the week runs from today-2 (Monday)
					// to today+4 (Sunday).
					int w = Convert.ToInt32(today.DayOfWeek);
					if (w == 0) w = 6; else w--;
					beg = today.AddDays(-w).ToString("yyyyMMdd");
					end = today.AddDays(6 - w).ToString("yyyyMMdd");
					break;
				case "上周":
					int w2 = Convert.ToInt32(today.DayOfWeek);
					if (w2 == 0) w2 = 6; else w2--;
					// Last week is the same Monday-to-Sunday window moved back 7 days: on a
					// Wednesday it runs from today-9 to today-3.
					beg = today.AddDays(-7 - w2).ToString("yyyyMMdd");
					end = today.AddDays(-1 - w2).ToString("yyyyMMdd");
					break;
				case "本月":
					beg = today.ToString("yyyyMM") + "01";
					// DaysInMonth supplies the last day, so a 30-day month ends on 30 and a
					// leap-year February ends on 29.
					end = today.ToString("yyyyMM") + DateTime.DaysInMonth(today.Year, today.Month);
					break;
				case "上月":
					// AddMonths(-1) carries the year back, so in January the range covers December
					// of the previous year.
					today = today.AddMonths(-1);
					beg = today.ToString("yyyyMM") + "01";
					end = today.ToString("yyyyMM") + DateTime.DaysInMonth(today.Year, today.Month);
					break;
				case "今年":
					beg = today.ToString("yyyy") + "0101";
					end = today.ToString("yyyy") + "1231";
					break;
				case "去年":
					beg = today.AddYears(-1).ToString("yyyy") + "0101";
					end = today.AddYears(-1).ToString("yyyy") + "1231";
					break;
			}
			// In the range container Controls[2] is the begin box and Controls[0] the end box,
			// because GetSearch adds the end box first and the begin box last.
			Control ctrl = this.Controls[0];
			ctrl.Controls[2].Text = beg;
			ctrl.Controls[0].Text = end;
		}
		/// <summary>
		/// A super-user double-click opens the definition of this column (table 524, row C.ID)
		/// through the builder.
		/// </summary>
		private void lb_DoubleClick(object sender, EventArgs e)
		{
			if (Func.IsSuper())
			{
				DataEdit sub = B.OpenEdit(524, C.ID);
				if (sub != null) sub.FormClosed += new FormClosedEventHandler(edit_FormClosed);
			}
		}

		private void edit_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Drops this column's table from B.TS when that editor closes.
			B.TS.Remove(C.TableId);
		}

		/// <summary>
		/// Set only by AddSearchIcon. True means the icon manages a filter: the text box becomes
		/// read-only and Tag holds the selector's SQL. False means the icon fills a ComboList with
		/// a single choice. It stays false when the icon is suppressed.
		/// </summary>
		public bool _multi;

		/// <summary>
		/// Nothing is added when Memo is "NOSEARCH", and _multi is then left unchanged. Otherwise
		/// the 26-pixel icon panel becomes Controls[1], which pic_Click, SetSearchXml and
		/// selector_FormClosing index directly.
		/// </summary>
		private void AddSearchIcon(bool multi)
		{
			if (!"NOSEARCH".Equals(C.Memo))
			{
				_multi = multi;
				Panel padding = new Panel();
				padding.Width = 26;
				padding.Dock = DockStyle.Right;
				PictureBox pic = new PictureBox();
				pic.SizeMode = PictureBoxSizeMode.AutoSize;
				pic.Location = new Point(3, 3);
				// A filter icon picks the plain or the highlighted image depending on whether Tag
				// already holds a selection; a single-choice icon always shows the search image.
				pic.Image = multi ? (Func.IsNull(this.Tag) ? Properties.Resources.filter : Properties.Resources.filterb) : Properties.Resources.searchor;
				pic.MouseEnter += new EventHandler(pic_MouseEnter);
				pic.MouseLeave += new EventHandler(pic_MouseLeave);
				pic.Click += new EventHandler(pic_Click);
				padding.Controls.Add(pic);
				this.Controls.Add(padding);
			}
		}

		public string GetEditTag()
		{
			return Func.ConvertStr(this.Tag);
		}

		public void SetEditTag(object tag)
		{
			this.Tag = tag;
		}

		/// <summary>
		/// Cache of the GetEditReplace template and the parameter index it was built for. GetEditID
		/// declares its own local of the same name and never touches this field.
		/// </summary>
		private string erSql;
		private int erP = -1;

		/// <summary>
		/// Only single foreign keys get an id; every other column returns 0. The anonymous PL/SQL
		/// block takes the lowest ID in the foreign table whose display key equals bind :1, within
		/// CIDFilter and the resolved cascade filter. It raises GETERR when nothing matches and the
		/// text is non-empty, and returns v_id through :r_out.
		/// </summary>
		public int GetEditID()
		{
			if (C.IsFKSingle)
			{
				Table tbl = C.ForeignTable;
				// The cascade filter is resolved only when something was typed. With empty text
				// the LENGTH test in the block fails, so no error is raised and NULL comes back.
				string str = Control.Text != "" ? C.GetReplaceVal(C.AllCascadeFilter, B) : "";
				string erSql = "SELECT MIN(ID) INTO v_id FROM {0} WHERE {1} {2} AND {3}=:1;\r\nIF v_id IS NULL AND LENGTH(:1)>0 THEN\r\nGETERR('{4}({5})不存在或已作废');\r\nEND IF;\r\n:r_out := v_id;";

				// The typed text goes into the GETERR message literal, so single quotes are
				// doubled; the actual match uses the bind value.
				erSql = string.Format(erSql, tbl.AliasName, tbl.CIDFilter, str, tbl.DispKeyName, C.DispName, Control.Text.Replace("'", "''"));
				// GetEditVal supplies the bind value, so its normalising and its required-field
				// check also run here.
				return Func.ConvertInt(B._DB.ExecuteScalarSql(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", "v_id number(10);", erSql), GetEditVal()));
			}
			else return 0;
		}

		/// <summary>
		/// Reads Controls[0] and normalises its text for saving, based on the column kind. The
		/// upper-case branch is tested first, so a text box that SetLetter switched to upper case
		/// is always upper-cased and passed through ToDBC. Every path ends with the required check.
		/// </summary>
		public string GetEditVal()
		{
			Control ctrl = this.Controls[0];
			string val = ctrl.Text;
			if (ctrl is TextBox && ((TextBox)ctrl).CharacterCasing == CharacterCasing.Upper)
				val = Func.ToDBC(val.ToUpper());
			else if (C.IsStatus)
			{
				// A status combo holds display names, so the name is mapped back to its numeric
				// value; an empty selection stays "".
				if (ctrl is ComboBoxFlat && val != "")
					val = C.Status.GetValue(val).ToString();
				else if (ctrl.Tag is CheckList)
				{
					// The CheckList is reached through the added control's Tag. A value of "0"
					// means nothing is ticked, which fails a required column.
					val = ((CheckList)ctrl.Tag).GetValue().ToString();
					if (C.Required && val == "0")
						Func.ThrowExp(C.DispName + "不能为空！");
				}
			}
			else if (C.IsListView)
			{
				// For file fields, AddListView stores the file name in the container's Tag; the
				// container itself has no text.
				val = Func.ConvertStr(Control.Tag);
			}
			else
			{
				switch (C.DataType)
				{
					case DataType.Boolean:
						// A read-only Boolean field is a text box showing the converted yes or no
						// text, while an editable one is a CheckBox; both become "1" or "0".
						if (ctrl is TextBox)
							val = ((TextBox)ctrl).Text == Func.StrConv("是") ? "1" : "0";
						else val = ((CheckBox)ctrl).Checked ? "1" : "0";
						break;
					case DataType.DateTime:
						// A non-empty date must parse in DTFMT; the error message quotes DTFMTStr
						// as the expected shape.
						if (val != "" && !Func.IsDate(val, DTFMT))
							Func.ThrowExp(C.DispName + " 请输入 " + DTFMTStr + " 格式的日期！");
						break;
					default:
						// Only the table's display-key column is trimmed; other text is saved
						// exactly as typed.
						if (B != null && C.ID == B.T.DispKey) val = val.Trim();
						break;
				}
			}
			if (C.Required && string.IsNullOrEmpty(val))
				Func.ThrowExp(C.DispName + "不能为空！");
			return val;
		}

		/// <summary>
		/// Returns one PL/SQL statement that assigns v_&lt;column&gt; from bind :p&lt;p&gt;;
		/// semicolons in the column name become underscores so it is a valid identifier. The
		/// template is cached per p, and only the foreign-key form is completed on every call.
		/// </summary>
		public string GetEditReplace(int p)
		{
			if (erSql == null || erP != p)
			{
				erP = p;
				string colName = C.ColumnName.Replace(";", "_");
				if (C.IsFKSingle)
				{
					Table tbl = C.ForeignTable;
					string[] join = tbl.InnerJoinFilter;
					// The doubled braces {{0}} and {{1}} survive this Format as placeholders. The
					// cascade filter and the display text change with the current input, so they
					// are filled later on each call while the rest stays cached. For example, with
					// p = 3 the bind is :p3 and the variable is v_<column>.
					erSql = string.Format("SELECT MIN({5}.ID) INTO v_{3} FROM {0} WHERE {1} {{0}} AND {5}.{2}=:p{6};\r\nIF v_{3} IS NULL AND LENGTH(:p{6})>0 THEN\r\nGETERR('{4}({{1}})不存在或已作废');\r\nEND IF;",
						tbl.AliasName + join[0], tbl.CIDFilter + join[1], tbl.DispKeyName, colName, C.DispName, tbl.TableName, p);
				}
				else if (C.IsDocNo)
				{
					// For document numbers the bind value is assigned first and then overwritten
					// by GET_SEQNO for this document type and company id.
					erSql = string.Format("v_{0} := :p{3};\r\nv_{0} := GET_SEQNO('{1}',{2});",
						colName, C.DocNo, Func.UI.CID, p);
				}
				else if (C.DateTimeFormat == DateTimeFormat.Custom && C.CustomFormat.Length > 10)
					erSql = string.Format("v_{0} := to_date(:p{2},'{1}');", colName, C.CustomFormat.Replace("mm", "mi").Replace("HH", "hh24"), p);
				else
					erSql = string.Format("v_{0} := :p{1};", colName, p);
			}
			if (C.IsFKSingle)
			{
				string str = Control.Text != "" ? C.GetReplaceVal(C.AllCascadeFilter, B) : "";
				// Fills the cached template's placeholders with the cascade filter (only when text
				// was typed) and the quote-doubled text used in the error message.
				return string.Format(erSql, str, Control.Text.Replace("'", "''"));
			}
			else return erSql;
		}

		/// <summary>
		/// Builds the read-only display box and returns it, so status callers can keep the raw
		/// value in its Tag for GetReplaceVal.
		/// </summary>
		private TextBox AddText(string val)
		{
			TextBox ctrl = new TextBox();
			ctrl.BorderStyle = BorderStyle.None;
			ctrl.BackColor = Const.WHITE;
			ctrl.ReadOnly = true;
			// SetBorder runs after the white colour is set, so on a panel that cannot save it
			// replaces that colour with Const.BGLABEL and a single border.
			SetBorder(ctrl);
			ctrl.Dock = DockStyle.Fill;
			ctrl.Text = val;
			Controls.Add(ctrl);
			return ctrl;
		}

		private void SetBorder(TextBox tx)
		{
			if (!CanSave)
			{
				tx.BorderStyle = BorderStyle.FixedSingle;
				tx.BackColor = Const.BGLABEL;
			}
		}
		
		/// <summary>
		/// Pushes a value into the control that already exists, and only for the kinds listed;
		/// other controls are left unchanged.
		/// </summary>
		public void SetEdit(object val)
		{
			if (Control is TextBox)
			{
				if (C.IsStatus)
					(Control as TextBox).Text = C.Status.GetText(Func.ConvertInt(val));
				else (Control as TextBox).Text = Func.ConvertStr(val);
			}
			else if (C.IsStatus)
			{
				if (Control is ComboBoxFlat)
				{
					int i = 0;
					(Control as ComboBoxFlat).SelectedIndex = -1;
					foreach(StatusDt dt in C.Status.Children)
					{
						i++;
						if(dt.StatusValue == Func.ConvertInt(val))
						{
							(Control as ComboBoxFlat).SelectedIndex = (Control as ComboBoxFlat).Items.IndexOf(dt.StatusName);
							break;
						}
					}
				}
			}
			else if (C.DataType == DataType.Boolean)
			{
				// The search combo built by GetSearch lists all, yes and no in that order, so the
				// text maps to index 0, 1 or 2; any other text selects no.
				if (Control is ComboBoxFlat)
				{
					(Control as ComboBoxFlat).SelectedIndex =
						(val.ToString() == Func.StrConv("全部")) ? 0 : (val.ToString() == Func.StrConv("是")) ? 1 : 2;
				}
			}
			else if (C.IsForeign)
			{
				if (Control is ComboList)
				{
					(Control as ComboList).Text =
						Func.ConvertStr(val);
				}
			}
		}

		/// <summary>
		/// Builds the edit control for C from the stored value val, chooses an editable or
		/// read-only form from CanSave, and then adds the label. The first matching branch wins:
		/// foreign key, status, button, file list, then the column's data type.
		/// </summary>
		public void GetEdit(string val = "")
		{
			if (C.IsForeign)
			{
				if (C.Multi)
				{
					// A multi-value foreign key is shown read-only. It spans several lines when
					// RowSpan is above 1, and values change only through the icon.
					TextBox tx = new TextBox();
					tx.Text = val;
					tx.Dock = DockStyle.Fill;
					tx.BorderStyle = BorderStyle.FixedSingle;
					tx.ReadOnly = true;
					tx.BackColor = Const.CONTROL;
					tx.Multiline = C.RowSpan > 1;
					Controls.Add(tx);
				}
				else
				{
					if (CanSave)
					{
						ComboList cb = new ComboList();
						cb.B = B;
						cb.C = C;
						// The ComboList both shows and returns the foreign table's display key, so
						// its Text is what GetEditID and GetEditReplace look up.
						cb.ValueMember = cb.DisplayMember = C.ForeignTable.DispKeyName;
						cb.Text = val;
						cb.Dock = DockStyle.Fill;
						Controls.Add(cb);
						cb.GoNext += new KeyEventHandler(tx_KeyDown);
					}
					else AddText(val);
				}
				// The icon is added after the input so it becomes Controls[1]. Its _multi follows
				// C.Multi, which selects filter or single-choice behaviour in pic_Click.
				if (CanSave) AddSearchIcon(C.Multi);
			}
			else if (C.IsStatus)
			{
				if (C.ControlType == ControlType.CheckBox)
				{
					if (CanSave)
					{
						CheckList cb = new CheckList();
						cb.MultiSel = C.Multi;
						cb.Cols = C.Rows;
						cb.DVS = C.Status.DVS;
						cb.SetValue(val);
						cb.OnRender();
						// The CheckList's panel, not the CheckList itself, is what is placed in
						// the field.
						Controls.Add(cb.panel);
					}
					else AddText(C.Status.GetText(Func.ConvertInt(val))).Tag = val;
				}
				else if (C.ControlType == ControlType.ComboBox)
				{
					if (CanSave)
					{
						// CascadeFilter is resolved against the current user as an integer bit
						// mask. When it is positive, only statuses sharing a bit with it are
						// offered: a mask of 6 keeps values 2 and 4 and skips 1.
						int user = Func.ConvertInt(FormBase.User.Replace(C.CascadeFilter));
						ComboBoxFlat dp = new ComboBoxFlat();
						dp.Dock = DockStyle.Fill;
						dp.Items.Add("");
						foreach (StatusDt dt in C.Status.Children)
						{
							if (user > 0 && (user & dt.StatusValue) == 0) continue;
							dp.Items.Add(dt.StatusName);
							if (dt.StatusValue.ToString() == val) dp.SelectedIndex = dp.Items.Count - 1;
						}
						// The leading empty item is selected when val matches no offered status,
						// including one removed by the mask.
						if (dp.SelectedIndex == -1) dp.SelectedIndex = 0;
						Controls.Add(dp);
						dp.KeyDown += new KeyEventHandler(tx_KeyDown);
					}
					else AddText(C.Status.GetText(Func.ConvertInt(val))).Tag = val;
				}
				else AddText(C.Status.GetText(Func.ConvertInt(val))).Tag = val;
			}
			else if (C.ControlType == ControlType.Button)
			{
				Button bt = new Button();
				// A button stays usable on read-only forms when the column has ProcAlways.
				bt.Enabled = CanSave || C.ProcAlways;
				bt.FlatStyle = FlatStyle.Flat;
				bt.Width = C.ControlWidth;
				bt.Height = Height - 2;
				bt.Text = C.DispName;
				// The button starts where the label ends, using the same percentage of
				// Const.WIDTH.
				bt.Left = (Const.WIDTH * C.LabelWidth) / 100;
				bt.Click += new EventHandler(item_Click);
				Controls.Add(bt);
			}
			else if (C.ControlType == ControlType.ListView)
			{
				// The empty container becomes Controls[0]; AddListView puts a picture or a link
				// into it.
				Panel bg = new Panel();
				bg.Dock = DockStyle.Fill;
				bg.Padding = new Padding(0, 0, 0, 5);
				bg.BorderStyle = BorderStyle.None;
				bg.BackColor = Color.White;
				Controls.Add(bg);

				AddListView(val, GetEditTag());
				
				if (CanSave)
				{
					Panel padding = new Panel();
					padding.Width = 26;
					padding.Dock = DockStyle.Right;
					PictureBox pic = new PictureBox();
					pic.SizeMode = PictureBoxSizeMode.AutoSize;
					pic.Location = new Point(3, 3);
					// An empty field shows the search image, meaning upload; a filled one shows
					// the void image, meaning remove. pic_Click uses the same distinction.
					pic.Image = string.IsNullOrEmpty(val) ? Properties.Resources.searchor
						: Properties.Resources._void;
					pic.MouseEnter += new EventHandler(pic_MouseEnter);
					pic.MouseLeave += new EventHandler(pic_MouseLeave);
					pic.Click += new EventHandler(pic_Click);
					padding.Controls.Add(pic);
					this.Controls.Add(padding);
				}
			}
			else
			{
				switch (C.DataType)
				{
					case DataType.Boolean:
						if (CanSave || C.ProcAlways)
						{
							CheckBox cb = new CheckBox();
							cb.Left = (Const.WIDTH * C.LabelWidth) / 100;
							cb.Checked = Func.ConvertFlg(val);
							Controls.Add(cb);
							// The click action is wired only when the column has a Process and the
							// record already exists (_ItemId above 0); UIFunc.GetButtonText then
							// derives the action text from this Tag.
							if (C.Process != "" && B._ItemId > 0)
							{
								cb.Tag = string.IsNullOrEmpty(C.Memo) ? C.DispName : C.Memo;
								cb.Click += new EventHandler(item_Click);
							}
						}
						else AddText(val == "1" ? Func.StrConv("是") : val == "0" ? Func.StrConv("否") : "");
						break;
					case DataType.DateTime:
						TextBox tx = new TextBox();
						tx.ImeMode = ImeMode.Disable;
						tx.BorderStyle = CanSave ? BorderStyle.FixedSingle : BorderStyle.None;
						tx.ReadOnly = !CanSave;
						tx.Dock = DockStyle.Fill;
						// Custom-format values longer than DTFMT are cut to its length, so a
						// stored value with a time part shows only the date part when DTFMT has no
						// time.
						if(C.DateTimeFormat == DateTimeFormat.Custom && val.Length>DTFMT.Length)
							val = val.Substring(0, DTFMT.Length);
						tx.Text = val;
						SetRequired(tx);
						if (!tx.ReadOnly)
						{
							tx.Click += new EventHandler(date_Click);
							tx.LostFocus += new EventHandler(tx_LostFocus);
						}
						SetBorder(tx);
						Controls.Add(tx);
						if (CanSave) tx.KeyDown += new KeyEventHandler(tx_KeyDown);
						break;
					default:
						TextBox tx2 = new TextBox();
						// This assignment persists: once ProcAlways raises CanSave, the rest of
						// the panel, including Enter navigation, treats the field as editable.
						CanSave = CanSave || C.ProcAlways;
						tx2.BorderStyle = CanSave ? BorderStyle.FixedSingle : BorderStyle.None;
						tx2.ReadOnly = !(CanSave);
						tx2.Dock = DockStyle.Fill;
						// A new record shows a placeholder in document-number fields, because the
						// number is generated by GET_SEQNO when the record is saved.
						if (B._IsAdd && C.IsDocNo) val = "【自动生成】";
						// A negative Precision removes the text length limit.
						if (C.Precision < 0) tx2.MaxLength = int.MaxValue;
						tx2.Text = val;
						tx2.Multiline = C.RowSpan > 1;
						if (tx2.Multiline) tx2.ScrollBars = ScrollBars.Vertical;
						// Under Mono a text box takes its own height back when its handle is made: the panel's height keeps its rows.
						if (tx2.Multiline) tx2.Height = Height;
						SetRequired(tx2);
						SetLetter(tx2);
						Controls.Add(tx2);
						if (C.DataType == DataType.Decimal) tx2.LostFocus += new EventHandler(tx_LostFocus);
						if (CanSave) tx2.KeyDown += new KeyEventHandler(tx_KeyDown);
						if (C.SelectType == SelectType.SysColor)
						{
							tx2.MouseDoubleClick += new MouseEventHandler(tx_MouseDoubleClick);
							// Colour fields show their colour as the background: decimal columns
							// hold an ARGB integer and the others an HTML colour string.
							if (!Func.IsNull(tx2.Text))
							{
								if (C.DataType == DataType.Decimal)
									tx2.BackColor = Color.FromArgb(Func.ConvertInt(tx2.Text));
								else tx2.BackColor = ColorTranslator.FromHtml(tx2.Text);
							}
						}
						SetBorder(tx2);
						break;
				}
			}
			AddLabel();
		}

		/// <summary>
		/// Opens a colour dialog starting from the current background, and writes the choice back
		/// in the same form the field was read in: an ARGB integer for decimal columns, HTML text
		/// otherwise.
		/// </summary>
		private void tx_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			TextBox tx = (TextBox)sender;
			System.Windows.Forms.ColorDialog dlg = new ColorDialog();
			dlg.Color = tx.BackColor;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				tx.BackColor = dlg.Color;
				if (C.DataType == DataType.Decimal) tx.Text = dlg.Color.ToArgb().ToString();
				else tx.Text = ColorTranslator.ToHtml(dlg.Color);
			}
		}

		/// <summary>
		/// Enter either runs the column's Process or, on a DataEdit form, moves focus to the next
		/// panel. B.InvokeC is set first so the invoked process can tell which column fired it.
		/// </summary>
		private void tx_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				if (!string.IsNullOrEmpty(C.Process))
				{
					B.InvokeC = C;
					Func.InvokeEx(B, C.Process, C.DispName);
				}
				else if (B._UI is DataEdit)
				{
					bool isGoNext = false;
					if (sender is TextBox)
					{
						TextBox tx = (TextBox)sender;
						// Multi-line text boxes keep Enter for new lines, so they do not move
						// focus.
						if (!tx.Multiline) isGoNext = true;
					}
					else if (sender is ComboBox) isGoNext = true;
					if (isGoNext && B._editPanels != null)
					{
						List<PanelEx> col = B._editPanels;
						int i = col.IndexOf(this);
						// Scans forward through the builder's edit panels for the next one that
						// can save and has a text box, combo box or button. On the last panel, or
						// when this panel is not in the list (IndexOf gives -1), focus stays where
						// it is.
						while (i >= 0 && i < col.Count - 1)
						{
							PanelEx p = col[++i];
							if (p.CanSave && (p.Control is TextBox || p.Control is ComboBox || p.Control is Button))
							{
								p.Control.Focus();
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows a stored file in the ListView container. The file name goes into the container's
		/// Tag, read by GetEditVal and down_Click, and the path into this panel's Tag. Empty values
		/// leave the container empty, which is how pic_Click removes a file.
		/// </summary>
		private void AddListView(string val, string path)
		{
			// With the "NOPATH" marker the value itself is the path and a .jpg name is
			// substituted, so the entry is always shown as a picture.
			if (C.Memo== "NOPATH") {
				path = val;
				val = "web.jpg";
			}
			Control.Controls.Clear();
			Control.Tag = val;
			this.Tag = path;
			if (string.IsNullOrEmpty(val) || string.IsNullOrEmpty(path)) return;
			// Only the last four characters, lower-cased, are checked against the image list; any
			// other ending, ".jpeg" included, is shown as a download link.
			if (".jpg.gif.png.bmp".Contains(val.ToLower().Substring(val.Length - 4)))
			{
				PictureBox pic = new PictureBox();
				pic.Margin = new Padding(3);
				pic.Cursor = Cursors.Hand;
				pic.Dock = DockStyle.Fill;
				pic.SizeMode = PictureBoxSizeMode.Zoom;
				Func.LoadAsync(pic, path);
				pic.Click += new EventHandler(down_Click);
				pic.MouseEnter += new EventHandler(bt_MouseEnter);
				Control.Controls.Add(pic);
			}
			else
			{
				LinkLabel bt = new LinkLabel();
				bt.Dock = DockStyle.Fill;
				bt.TextAlign = ContentAlignment.MiddleLeft;
				bt.Padding = new Padding(3, 0, 0, 0);
				bt.Text = val;
				bt.LinkClicked += new LinkLabelLinkClickedEventHandler(down_Clicked);
				bt.MouseEnter += new EventHandler(bt_MouseEnter);
				Control.Controls.Add(bt);
			}
		}

		/// <summary>
		/// _Tip is shared with bt_MouseEnter: whichever handler creates it first sets it up, and
		/// the other then does nothing.
		/// </summary>
		private void lb_MouseEnter(object sender, EventArgs e)
		{
			if (_Tip == null)
			{
				_Tip = new System.Windows.Forms.ToolTip();
				_Tip.SetToolTip((Control)sender, C.Memo);
			}
		}

		/// <summary>
		/// Sets the tooltip to file details once. The first delegate runs in the background through
		/// B._Wait, and the second applies the tip afterwards. http paths report the size read from
		/// the URL; other paths ask the server's GetFileInfo.
		/// </summary>
		private void bt_MouseEnter(object sender, EventArgs e)
		{
			if (_Tip == null)
			{
				_Tip = new System.Windows.Forms.ToolTip();

				if (B._Wait != null)
				{
					string info = "";
					B._Wait.RunAync(delegate
					{
						string url = Func.ConvertStr(Tag);
						if(url.StartsWith("http")) info = "文件大小：" + Func.FormatSize(Func.LengthUrl(url));
						else info = B._DB.PostHttp("GetFileInfo", url).scale;
					}, delegate
					{
						_Tip.SetToolTip((Control)sender, info);
					});
				}
			}
		}

		private void down_Clicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			down_Click(sender, new EventArgs());
		}

		/// <summary>
		/// An http path opens directly. Any other path is downloaded through a TransBox into a
		/// folder under ..\Local\ named after the stored file name, and opens when the transfer
		/// finishes.
		/// </summary>
		private void down_Click(object sender, EventArgs e)
		{
			string localSaveFolder = Func.ConvertStr(this.Control.Tag);
			string remoteImgPath = Func.ConvertStr(this.Tag);
			
			if (remoteImgPath.StartsWith("http"))
			{
				B._UI.ProcessStart(remoteImgPath);
			}
			else
			{
				if (string.IsNullOrEmpty(localSaveFolder)) return;

				TransBox box = new TransBox();
				box.LocalSaveFolder = "..\\Local\\" + localSaveFolder;
				box.AddFile(remoteImgPath);
				box.Completed += new System.ComponentModel.RunWorkerCompletedEventHandler(box_Completed);
				Form form = this.FindForm();
				// The transfer is shown only when the panel sits on a FormBase; on any other form
				// nothing starts.
				if (form is FormBase) ((FormBase)form).OpenChild(box);
			}
		}

		/// <summary>
		/// A failed transfer is ignored here; only a successful one opens the local file.
		/// </summary>
		private void box_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				string path = ((FileTransferBase)sender).LocalFilePath;
				Func.UI.ProcessStart(path);
			}
		}

		/// <summary>
		/// Forwards the clicked control's text and this column to the builder's common action
		/// handler; Boolean process checkboxes use it too.
		/// </summary>
		public void item_Click(object sender, EventArgs e)
		{
			B.item_Click(UIFunc.GetButtonText(sender), C);
		}

		/// <summary>
		/// Only a read-only text box is recoloured white; an editable one keeps its colour.
		/// </summary>
		private void SetRequired(Control ctrl)
		{
			if (ctrl is TextBox && ((TextBox)ctrl).ReadOnly)
				ctrl.BackColor = Color.White;
		}

		/// <summary>
		/// Returns this field's current value in a form that can be substituted into SQL. A foreign
		/// key becomes a parenthesised subquery of matching IDs, a status becomes its numeric
		/// value, and anything else is the raw text. On a DataEdit form an empty foreign key or
		/// status combo throws.
		/// </summary>
		public string GetReplaceVal()
		{
			string reVal = "";
			if (C.IsForeign)
			{
				List<string> lsVal = GetSearchVal();
				reVal = lsVal[0].Trim();
				if (string.IsNullOrEmpty(reVal) && B._UI is DataEdit)
					Func.ThrowExp("请先选择 " + C.DispName);
				Table tbl = C.ForeignTable;
				string sb = string.Format("SELECT ID FROM {0} WHERE {1} {2}", tbl.AliasName, tbl.CIDFilter, C.AllCascadeFilter);
				// Two entries from GetSearchVal mean a selector filter, whose first entry is " IN
				// (...)", so it is appended to "AND ID". Typed text matches the display key with
				// quotes doubled, for example "(SELECT ID FROM ... AND key='A01')". Empty text
				// keeps every row within the company and cascade filters.
				if (lsVal.Count == 2) reVal = sb + " AND ID " + reVal;
				else if (reVal.Length > 0)
					reVal = sb + string.Format(" AND {0}='{1}'", tbl.DispKeyName, reVal.Replace("'", "''"));
				else reVal = sb;
				reVal = "(" + reVal + ")";
			}
			else if (C.IsStatus)
			{
				if (Control is ComboBoxFlat)
				{
					reVal = Control.Text;
					if (string.IsNullOrEmpty(reVal) && B._UI is DataEdit)
						Func.ThrowExp("请先选择 " + C.DispName);
					reVal = C.Status.GetValue(reVal).ToString();
				}
				else if (Control.Tag is CheckList)
				{
					reVal = ((CheckList)Control.Tag).GetValue().ToString();
				}
				else if(Control.Tag != null)
				{
					// Read-only status fields built by AddText keep the raw stored value in the
					// text box Tag.
					reVal = Func.ConvertStr(Control.Tag);
				}
			}
			else reVal = Control.Text;
			return reVal;
		}
		
		private void SetLetter(Control ctrl)
		{
			// For a foreign key the Letter permission is read from the foreign table's display-key
			// column, since that is what the user types.
			Column col = C.IsForeign ? C.ForeignTable.DispKeyCol : C;
			bool isLetter = col.HasPermis(PermisType.Letter);
			if (isLetter
				&& ctrl is TextBox)
			{
				((TextBox)ctrl).CharacterCasing = CharacterCasing.Upper;
				((TextBox)ctrl).ImeMode = ImeMode.Disable;
			}
		}

		/// <summary>
		/// Builds the search control for C, attaches the caller's key handler to every input, and
		/// adds the label. For status and Boolean columns the default from CustomFormat is applied
		/// only when the column does not appear in B._cascadeSql.
		/// </summary>
		public void GetSearch(KeyEventHandler keyDown)
		{
			if (C.IsForeign)
			{
				TextBox tx = new TextBox();
				tx.BorderStyle = BorderStyle.FixedSingle;
				tx.Dock = DockStyle.Fill;
				tx.KeyDown += keyDown;
				SetLetter(tx);
				Controls.Add(tx);
				// Foreign keys always get the filter-style icon, so _multi becomes true unless
				// Memo is "NOSEARCH".
				AddSearchIcon(true);
			}
			else
			{
				if (C.IsStatus)
				{
					if (C.Status.IsMulti())
					{
						CheckBoxComboBox dp = new CheckBoxComboBox();
						dp.Dock = DockStyle.Fill;
						dp.KeyDown += keyDown;
						foreach (string val in C.Status.DVS.Values) dp.Items.Add(val);
						if (!B._cascadeSql.ToUpper().Contains(C.FullName))
						{
							// The first comma-separated part of CustomFormat is the default status
							// value; 0 or a non-number leaves the combo blank.
							int n = Func.ConvertInt(C.CustomFormat.Split(',')[0]);
							if (n > 0) dp.Text = C.Status.GetText(n, true); 
						}
						Controls.Add(dp);
					}
					else 
					{
						ComboBoxFlat dp = new ComboBoxFlat();
						dp.Dock = DockStyle.Fill;
						dp.KeyDown += keyDown;
						dp.Items.Add("");
						foreach (string val in C.Status.DVS.Values) dp.Items.Add(val);
						if (!B._cascadeSql.ToUpper().Contains(C.FullName))
						{
							int n = Func.ConvertInt(C.CustomFormat.Split(',')[0]);
							if (n > 0) dp.Text = C.Status.GetText(n);
						}
						Controls.Add(dp);
					}
				}
				else
				{
					switch (C.DataType)
					{
						case DataType.Boolean:
							ComboBoxFlat flat = new ComboBoxFlat();
							flat.Dock = DockStyle.Fill;
							flat.KeyDown += keyDown;
							flat.Items.Add(Func.StrConv("全部"));
							flat.Items.Add(Func.StrConv("是"));
							flat.Items.Add(Func.StrConv("否"));
							// The default is read from CustomFormat (2 when missing): 2 selects
							// all, 1 selects yes, anything else selects no. An ISDEL column
							// without a CustomFormat defaults to 0, which selects no.
							int n = 2;
							if (!B._cascadeSql.ToUpper().Contains(C.FullName))
							{
								n = Func.ConvertInt(C.CustomFormat, 2);
								if (C.ColumnName == "ISDEL" && string.IsNullOrEmpty(C.CustomFormat)) n = 0;
							}
							flat.SelectedIndex = n == 2 ? 0 : n == 1 ? 1 : 2;
							Controls.Add(flat);
							break;
						case DataType.DateTime:
							Panel bg = new Panel();
							TextBox tx1 = new TextBox();
							tx1.ImeMode = ImeMode.Disable;
							tx1.BorderStyle = BorderStyle.FixedSingle;
							tx1.Dock = DockStyle.Left;
							tx1.Width = 66;
							tx1.Click += new EventHandler(date_Click);
							tx1.LostFocus += new EventHandler(tx_LostFocus);
							tx1.KeyDown += keyDown;
							TextBox tx2 = new TextBox();
							tx2.ImeMode = ImeMode.Disable;
							tx2.BorderStyle = BorderStyle.FixedSingle;
							tx2.Dock = DockStyle.Left;
							tx2.Width = 66;
							tx2.Click += new EventHandler(date_Click);
							tx2.LostFocus += new EventHandler(tx_LostFocus);
							tx2.KeyDown += keyDown;
							Label lb = new Label();
							lb.Dock = DockStyle.Left;
							lb.AutoSize = true;
							lb.Text = Func.StrConv("到");
							lb.Padding = new Padding(0, 3, 0, 0);
							// The end box is added first and the begin box last. Left docking
							// starts from the end of the collection, so the boxes read begin,
							// "to", end from left to right, and Controls[2]/Controls[0] are
							// begin/end for every reader.
							bg.Controls.Add(tx2);
							bg.Controls.Add(lb);
							bg.Controls.Add(tx1);
							tx1.TabIndex = 1;
							tx2.TabIndex = 2;
							// With ProcCheck the range defaults to the last 7 days ending today.
							// ControlText "a,b" overrides both ends through Func.GetPreDate; the
							// end box gets text only when a second part exists.
							if (C.ProcCheck)
							{
								DateTime beg = DateTime.Today.AddDays(-7);
								DateTime end = DateTime.Today;
								string fmt = DTFMT;
								if (!Func.IsNull(C.ControlText))
								{
									string[] ss = C.ControlText.Split(',');
									if (ss.Length > 0) beg = Func.GetPreDate(ss[0]);
									if (ss.Length > 1)
									{
										end = Func.GetPreDate(ss[1]);
										tx2.Text = end.ToString(fmt);
									}
								}
								tx1.Text = beg.ToString(fmt);
							}
							// A single-date search hides the "to" label and the end box, and lets
							// the begin box fill the panel; readers still see an empty end value.
							if (!C.Multi)
							{
								lb.Visible = tx2.Visible = false;
								tx1.Dock = DockStyle.Fill;
							}
							bg.Dock = DockStyle.Fill;
							Controls.Add(bg);
							break;
						case DataType.Decimal:
							Panel bg2 = new Panel();
							TextBox tx3 = new TextBox();
							tx3.ImeMode = ImeMode.Disable;
							tx3.BorderStyle = BorderStyle.FixedSingle;
							tx3.Dock = DockStyle.Left;
							tx3.Width = 66;
							tx3.KeyDown += keyDown;
							TextBox tx4 = new TextBox();
							tx4.ImeMode = ImeMode.Disable;
							tx4.BorderStyle = BorderStyle.FixedSingle;
							tx4.Dock = DockStyle.Left;
							tx4.Width = 66;
							tx4.KeyDown += keyDown;
							Label lb2 = new Label();
							lb2.Dock = DockStyle.Left;
							lb2.AutoSize = true;
							lb2.Text = Func.StrConv("到");
							lb2.Padding = new Padding(0, 3, 0, 0);
							bg2.Controls.Add(tx4);
							bg2.Controls.Add(lb2);
							bg2.Controls.Add(tx3);
							tx3.TabIndex = 1;
							tx4.TabIndex = 2;
							bg2.Dock = DockStyle.Fill;
							Controls.Add(bg2);
							break;
						default:
							TextBox tx5 = new TextBox();
							tx5.BorderStyle = BorderStyle.FixedSingle;
							tx5.Dock = DockStyle.Fill;
							tx5.KeyDown += keyDown;
							SetLetter(tx5);
							Controls.Add(tx5);
							if(C.DataType == DataType.Decimal) tx5.LostFocus += new EventHandler(tx_LostFocus);
							break;
					}
				}
			}
			AddLabel();
			// AddLabel gives a hidden-label column a width of 0; search panels restore the
			// percentage width with the 66-pixel floor so the inputs line up.
			if (!C.LabelShow)
			{
				_lb.Width = (Const.WIDTH * C.LabelWidth) / 100;
				if (_lb.Width < 66) _lb.Width = 66;
			}
		}

		/// <summary>
		/// Date format used to parse and write this field: the custom format, except that list
		/// screens fall back to yyyyMMdd when the custom format is longer than 10 characters (has a
		/// time part).
		/// </summary>
		private string DTFMT
		{
			get
			{
				if (C.DateTimeFormat == DateTimeFormat.Custom)
				{
					if(B!=null && B._UI is DataList && C.CustomFormat.Length > 10) return "yyyyMMdd";
					return C.CustomFormat;
				}	
				return "yyyyMMdd";
			}
		}

		/// <summary>
		/// Renders a fixed sample date in DTFMT so error messages show the expected shape of the
		/// input.
		/// </summary>
		private string DTFMTStr
		{
			get
			{
				return Func.ConvertDate("2016-12-31").ToString(DTFMT);
			}
		}

		/// <summary>
		/// Shows a shared MonthCalendar under the clicked date box. The calendar is hosted in the
		/// panel's grandparent when that is a TabPage or GroupBox, otherwise in the
		/// great-grandparent when that is a GroupBox; in any other layout nothing is shown. It sits
		/// 24 pixels below the panel.
		/// </summary>
		private void date_Click(object sender, EventArgs e)
		{
			try
			{
				Control ct = Parent.Parent;
				System.Drawing.Point pt = new Point(Parent.Left + this.Left, Parent.Top + this.Top + 24);
				if (!(ct is TabPage))
				{
					if (!(ct is GroupBox))
					{
						ct = Parent.Parent.Parent;
						pt = new Point(Parent.Parent.Left + Parent.Left + this.Left, Parent.Parent.Top + Parent.Top + this.Top + 24);
					}
					if (!(ct is GroupBox)) return;
				}
				// The calendar is created once per panel and keeps its first location; later
				// clicks reuse it and only retarget txDate.
				if (selDate == null)
				{
					selDate = new MonthCalendar();
					if (Func.IsPad) selDate.Font = new Font("宋体", 21.75F);
					selDate.DateSelected += new DateRangeEventHandler(selDate_DateSelected);
					selDate.Location = pt;
					ct.Controls.Add(selDate);
				}
				selDate.TodayDate = DateTime.Today;
				txDate = (TextBox)sender;
				try
				{
					// Text that does not parse leaves the previous selection; parse errors are
					// swallowed so the calendar still opens.
					if (Func.IsDate(txDate.Text, DTFMT))
						selDate.SelectionStart =
							selDate.SelectionEnd = DateTime.ParseExact(txDate.Text, DTFMT, Const.Culture);
				}
				catch { }
				selDate.Visible = true;
				selDate.BringToFront();
				CheckSelDate();
			}
			catch (Exception ex)
			{
				B.ShowWarning(ex);
			}
		}

		/// <summary>
		/// Box that the next calendar selection writes into; set on every date_Click.
		/// </summary>
		private TextBox txDate;
		private MonthCalendar selDate;
		private ToolTip _Tip;
		private Selector selector;

		/// <summary>
		/// Writes the picked date in DTFMT, hides the calendar and selects the text so typing
		/// replaces it.
		/// </summary>
		private void selDate_DateSelected(object sender, DateRangeEventArgs e)
		{
			selDate.Visible = false;
			txDate.Text = selDate.SelectionStart.ToString(DTFMT);
			txDate.Focus();
			txDate.SelectAll();
		}

		/// <summary>
		/// Builds an XML-like fragment &lt;COL&gt;value&lt;/COL&gt; for cube queries from
		/// GetSearchVal. A required field fails when it is empty, and a required date also fails
		/// when both range ends are empty (",").
		/// </summary>
		public string GetSearchCube(Dictionary<Column, string> _sqlfk)
		{
			List<string> kv = GetSearchVal();
			string txt = kv[0];
			string val = "";

			List<string> strs = new List<string>() { "", "" };
			if (C.Required && string.IsNullOrEmpty(txt)) Func.ThrowExp(C.DispName + "不能为空！");
			else if (C.Required && C.DataType == DataType.DateTime && txt == ",")
				Func.ThrowExp(C.DispName + "不能为空！");

			if (C.IsForeign)
			{
				Table tbl = C.ForeignTable;
				// Foreign keys yield SQL selecting IDs within CIDFilter and DataFilter. Typed text
				// adds a display-key match from GetCodeSql. A selector filter, where the entry is
				// " IN (X)", is cut to its inner SQL X by Substring(5, length-6) and replaces the
				// query.
				val = "SELECT ID FROM " + tbl.AliasName + " WHERE " + tbl.CIDFilter;
				if (tbl.DataFilter != "") val += " AND " + tbl.DataFilter;
				if (txt != "")
				{
					if (kv.Count == 1) val += " AND " + GetCodeSql(tbl.DispKeyCol.FullName, C.DispName, txt)[0];
					else val = txt.Substring(5, txt.Length-6);
				}
			}
			else if (C.IsStatus)
			{
				if (txt != "") val = C.Status.GetValue(txt).ToString();
				else val = C.Status.GetAll().ToString();
			}
			else
			{
				switch (C.DataType)
				{
					case DataType.DateTime:
						if (txt == "") txt = ",";
						string[] ss = txt.Split(',');
						// Missing or malformed ends are replaced by fixed low and high literals
						// cut to the format length. With "yyyyMM" (n = 6) the ends become "200001"
						// and "210001". Formats longer than 8 characters are left as typed.
						int n = C.DateTimeFormat == DateTimeFormat.Custom ? C.CustomFormat.Length : 8;
						if (ss[0].Length != n && n < 9) ss[0] = "20000101".Substring(0, n);
						if (ss[1].Length != n && n < 9) ss[1] = "21000101".Substring(0, n);
						val = string.Format("<{0}>{1}</{0}><{0}END>{2}</{0}END>",
							C.ColumnName.Replace(";", "_"), ss[0], ss[1]);
						break;
					case DataType.Boolean:
						val = (txt == Func.StrConv("是")) ? "1" : (txt == Func.StrConv("否")) ? "0" : "2";
						break;
					default:
						val = txt;
						break;
				}
			}
			// The date branch already wrapped its value, and values that start with "<" are kept
			// as they are; everything else gets the column tag.
			if (C.DataType != DataType.DateTime && !val.StartsWith("<"))
				val = string.Format("<{0}>{1}</{0}>", C.ColumnName.Replace(";", "_"), val);
			return val;
		}

		/// <summary>
		/// Only the SQL condition is returned; the second element, the readable summary, is
		/// dropped.
		/// </summary>
		public string GetSearchSqlText()
		{
			return GetSearchSql(B._sqlfk)[0];
		}

		public string GetSearchSqlText(Dictionary<Column, string> _sqlfk)
		{
			return GetSearchSql(_sqlfk)[0];
		}

		/// <summary>
		/// Tag search through an exists subquery. The first three characters of the main table's
		/// real name are dropped to build the DEF...TAG table and the ...ID column names. Typed
		/// text is matched against TAGNAME, and a selector filter matches tagid directly.
		/// </summary>
		public List<string> GetSearchSqlTag(Table main)
		{
			List<string> kv = GetSearchVal();
			List<string> strs = new List<string>() { "", "" };
			string realTable = main.RealTable;
			string tablename = realTable.Substring(3);
			if (kv.Count == 1)
			{
				strs = GetCodeSql("", C.DispName, kv[0]);
				// GetCodeSql is called with an empty column name, so its condition (outer
				// parentheses trimmed) is appended right after b.TAGNAME.
				strs[0] = string.Format("exists (select 1 from {0}TS a, DEF{3}TAG b" +
					" where a.{3}ID={1}.ID and a.tagid=b.id and b.TAGNAME {2})",
				realTable, main.TableName, strs[0].TrimEnd(')').TrimStart('('), tablename);
			}
			else
			{
				strs[0] = string.Format("exists (select 1 from {0}TS a where a.{3}ID={1}.ID and a.tagid {2})",
					realTable, main.TableName, kv[0], tablename);
				strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[1]);
			}
			return strs;
		}

		/// <summary>
		/// Searches master rows through their detail lines (&lt;real&gt;DT) joined to SKU data.
		/// When column 4035 of table 297 has the Unique permission, typed text may match either
		/// style or serialno; a selector filter matches styleid.
		/// </summary>
		public List<string> GetSearchSql(Table main)
		{
			List<string> kv = GetSearchVal();
			List<string> strs = new List<string>() { "", "" };
			if (kv.Count == 1)
			{
				Column col = Func.UI.FM.Tables[297][4035];
				string sty = col.HasPermis(PermisType.Unique) ? " (b.style {2} or b.serialno {2}))" : " b.style {2})";
				strs = GetCodeSql("", C.DispName, kv[0]);
				strs[0] = string.Format("exists (select 1 from {0}DT a, defskuv b" +
					" where a.masterid={1}.ID and a.skuid=b.id and " + sty,
					main.RealTable, main.TableName, strs[0].TrimEnd(')').TrimStart('('));
			}
			else
			{
				strs[0] = string.Format("exists (select 1 from {0}DT a, defsku b where" +
					" a.masterid={1}.ID and a.skuid=b.id and b.styleid {2})",
					main.RealTable, main.TableName, kv[0]);
				strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[1]);
			}
			return strs;
		}

		/// <summary>
		/// Same detail-line pattern as the style search, but typed text matches sku or skuout, and
		/// a selector filter matches the detail's skuid.
		/// </summary>
		public List<string> GetSearchSqlSku(Table main)
		{
			List<string> kv = GetSearchVal();
			List<string> strs = new List<string>() { "", "" };
			if (kv.Count == 1)
			{
				string sku = " (b.sku {2} or b.skuout {2}))";
				strs = GetCodeSql("", C.DispName, kv[0]);
				strs[0] = string.Format("exists (select 1 from {0}DT a, defsku b" +
					" where a.masterid={1}.ID and a.skuid=b.id and " + sku,
					main.RealTable, main.TableName, strs[0].TrimEnd(')').TrimStart('('));
			}
			else
			{
				strs[0] = string.Format("exists (select 1 from {0}DT a where a.masterid={1}.ID and a.skuid {2})",
					main.RealTable, main.TableName, kv[0]);
				strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[1]);
			}
			return strs;
		}

		/// <summary>
		/// Uses the first column of C.Table whose FkId is the main table's ID as the link back to
		/// the master. When there is none, both strings stay empty and no condition is added.
		/// </summary>
		public List<string> GetSearchSqlStore(Table main)
		{
			List<string> kv = GetSearchVal();
			List<string> strs = new List<string>() { "", "" };
			string mastercolumn = "";
			foreach (Column col in C.Table.Columns)
			{
				if (col.FkId == main.ID)
				{
					mastercolumn = col.ColumnName;
					break;
				}
			}
			if (mastercolumn != "")
			{
				if (kv.Count == 1)
				{
					string store = "exists (select 1 from" +
						" {0} a, defstore b where a.{1}={2}.ID and a.storeid=b.id and" +
						"  (b.store {3} or b.storename {3}))";
					strs = GetCodeSql("", C.DispName, kv[0]);
					strs[0] = string.Format(store, C.Table.RealTable, mastercolumn,
						main.TableName, strs[0].TrimEnd(')').TrimStart('('));
				}
				else
				{
					strs[0] = string.Format("exists (select 1 from {0} a where a.{1}={2}.ID and a.storeid {3})",
						C.Table.RealTable, mastercolumn, main.TableName, kv[0]);
					strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[1]);
				}
			}
			return strs;
		}

		/// <summary>
		/// Retail searches through busretaildt. The ONEID column goes through defposone; other
		/// names are used as the detail column joined to defposdis. Selector filters are applied
		/// directly to the detail column.
		/// </summary>
		public List<string> GetSearchSqlx(string name)
		{
			List<string> kv = GetSearchVal();
			List<string> strs = new List<string>() { "", "" };
			if (kv.Count == 1)
			{
				if (name == "ONEID")
				{
					strs = GetCodeSql("", C.DispName, kv[0]);
					strs[0] = string.Format("exists (select 1 from" +
						" busretaildt a, defposone b where a.masterid=busretail.ID and a.oneid=b.id and b.masterid {0})",
						strs[0].TrimEnd(')').TrimStart('('));
				}
				else
				{
					strs = GetCodeSql("", C.DispName, kv[0]);
					strs[0] = string.Format("exists (select 1 from" +
						" busretaildt a, defposdis b where a.masterid=busretail.ID and a.{0}=b.id and b.masterid {1})",
						name, strs[0].TrimEnd(')').TrimStart('('));
				}
			}
			else
			{
				if (name == "ONEID")
				{
					strs[0] = string.Format("exists (select 1 from busretaildt a where" +
						" a.masterid=busretail.ID and a.oneid {0})", kv[0]);
					strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[1]);
				}
				else
				{
					strs[0] = string.Format("exists (select 1 from busretaildt a where a.masterid=busretail.ID" +
						" and a.{0} {1})", name, kv[0]);
					strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[1]);
				}
			}
			return strs;
		}

		/// <summary>
		/// Returns [SQL condition, readable summary]; both are empty when no value was entered. The
		/// panel's Name picks the special store, style, SKU and tag searches, which use the table
		/// of the first key in _sqlfk; with an empty dictionary they return empty strings.
		/// </summary>
		public List<string> GetSearchSql(Dictionary<Column, string> _sqlfk)
		{
			List<string> kv = GetSearchVal();
			List<string> strs = new List<string>() { "", "" };
			if (kv[0] != "")
			{
				if (this.Name == "STOREID")
				{
					foreach (Column col in _sqlfk.Keys)
					{
						return GetSearchSqlStore(col.Table);
					}
					return strs;
				}
				else if (this.Name == "STYLEID")
				{
					foreach (Column col in _sqlfk.Keys)
					{
						return GetSearchSql(col.Table);
					}
					return strs;
				}
				else if (this.Name == "SKUID")
				{
					foreach (Column col in _sqlfk.Keys)
					{
						return GetSearchSqlSku(col.Table);
					}
					return strs;
				}
				else if (this.Name == "TAGID")
				{
					foreach (Column col in _sqlfk.Keys)
					{
						return GetSearchSqlTag(col.Table);
					}
					return strs;
				}
				else if (!Func.IsNull(this.Name))
				{
					int tableId = 0;
					foreach (Column col in _sqlfk.Keys)
					{
						tableId = col.TableId;
						break;
					}
					// The DISID, DISONEID and ONEID panels use the retail searches only when the
					// first key's table is 129; otherwise they fall through to the generic
					// handling.
					if (tableId == 129)
						foreach (string two in new string[] { "DISID", "DISONEID", "ONEID" })
							if (this.Name == two) return GetSearchSqlx(two);
				}
				string real = C.GetFullName(_sqlfk);
				if (C.IsForeign)
				{
					if (C.Multi)
					{
						Table sub = C.ForeignTable;
						if (kv.Count == 1)
						{
							strs = GetCodeSql("", C.DispName, kv[0]);
							// Multi-value foreign keys are tested by the database function
							// getMulti against the column's _SQL companion. The inner query is
							// placed in a string literal, so its quotes are doubled.
							strs[0] = string.Format("getMulti({2}, {0}_SQL, 'select id from {1} where cid={2} and {3} ', '{4}')=1",
								C.FullName, sub.RealTable, Func.UI.CID, sub.DispKeyName, strs[0].Replace("'", "''"));
						}
						else
						{
							strs[0] = string.Format("getMulti({2}, {0}_SQL, '{1}')=1",
								C.FullName, kv[0].Replace("'", "''"), Func.UI.CID);
							strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[1]);
						}
					}
					else
					{
						if (kv.Count == 1)
						{
							strs = GetCodeSql(real, C.DispName, kv[0]);
						}
						else
						{
							strs[0] = string.Format("{0} {1}", C.GetFullId(_sqlfk), kv[0]);
							strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[1]);
						}
					}
				}
				else if (C.IsStatus)
				{
					int n = C.Status.GetValue(kv[0]);
					// Multi-flag statuses match any shared bit: value 4 gives BITAND(col,4)>0.
					// Single statuses use equality.
					strs[0] = string.Format(C.Status.IsMulti() ? "BITAND({0},{1})>0" : "{0}={1}", real, n);
					strs[1] = string.Format("( {0} 满足 ({1}) )", C.DispName, kv[0]);
				}
				else
				{
					switch (C.DataType)
					{
						case DataType.DateTime:
							strs = GetDateSql(kv[0], real);
							break;
						case DataType.Decimal:
							strs = GetDecSql(kv[0], real);
							break;
						case DataType.Boolean:
							strs[0] = string.Format("{0} = {1}", real, kv[0] == Func.StrConv("是") ? 1 : 0);
							strs[1] = string.Format("({0} = {1})", C.DispName, kv[0]);
							break;
						default:
							strs = GetCodeSql(real, C.DispName, kv[0]);
							break;
					}
				}
			}
			return strs;
		}

		/// <summary>
		/// val is "min,max" from GetSearchVal, so both parts exist. "10,20" gives BETWEEN, "10,"
		/// gives &gt;= 10, ",20" gives &lt;= 20, and two non-numbers give empty strings.
		/// </summary>
		private List<string> GetDecSql(string val, string real)
		{
			List<string> strs = new List<string>() { "", "" };
			string[] ss = val.Split(',');
			if (Func.IsDecimal(ss[0]) && Func.IsDecimal(ss[1]))
			{
				strs[0] = string.Format("{0} BETWEEN {1} AND {2}", real, ss[0], ss[1]);
				strs[1] = string.Format("({0}: {1}～{2})", C.DispName, ss[0], ss[1]);
			}
			else if (Func.IsDecimal(ss[0]))
			{
				strs[0] = string.Format("{0} >= {1}", real, ss[0]);
				strs[1] = string.Format("({0} >= {1})", C.DispName, ss[0]);
			}
			else if (Func.IsDecimal(ss[1]))
			{
				strs[0] = string.Format("{0} <= {1}", real, ss[1]);
				strs[1] = string.Format("({0} <= {1})", C.DispName, ss[1]);
			}
			return strs;
		}

		/// <summary>
		/// Long dates and dash formats are stored as dates: 8-character ends go through to_date,
		/// and 0.99999 of a day is added to the upper end so the whole last day, up to 23:59:59, is
		/// included. Other formats compare unquoted values whose length must equal the format
		/// length, 8 for Short.
		/// </summary>
		private List<string> GetDateSql(string val, string real)
		{
			List<string> strs = new List<string>() { "", "" };
			string[] ss = val.Split(',');
			int n;
			if(C.DateTimeFormat == DateTimeFormat.Long || C.CustomFormat.Contains("-"))
			{
				if (ss[0].Length == 8 && ss[1].Length == 8)
				{
					strs[0] = string.Format("{0} BETWEEN trunc(to_date('{1}','yyyyMMdd')) AND trunc(to_date('{2}','yyyyMMdd'))+0.99999",
						real, ss[0], ss[1]);
					strs[1] = string.Format("({0}: {1}～{2})", C.DispName, ss[0], ss[1]);
				}
				else if (ss[0].Length == 8)
				{
					strs[0] = string.Format("{0} >= trunc(to_date('{1}','yyyyMMdd'))", real, ss[0]);
					strs[1] = string.Format("({0} >= {1})", C.DispName, ss[0]);
				}
				else if (ss[1].Length == 8)
				{
					strs[0] = string.Format("{0} <= trunc(to_date('{1}','yyyyMMdd'))+0.99999", real, ss[1]);
					strs[1] = string.Format("({0} <= {1})", C.DispName, ss[1]);
				} 
			}
			else
			{
				n = C.DateTimeFormat == DateTimeFormat.Short ? 8 : C.CustomFormat.Length;
				if (ss[0].Length == n && ss[1].Length == n)
				{
					strs[0] = string.Format("{0} BETWEEN {1} AND {2}", real, ss[0], ss[1]);
					strs[1] = string.Format("({0}: {1}～{2})", C.DispName, ss[0], ss[1]);
				}
				else if (ss[0].Length == n)
				{
					strs[0] = string.Format("{0} >= {1}", real, ss[0]);
					strs[1] = string.Format("({0} >= {1})", C.DispName, ss[0]);
				}
				else if (ss[1].Length == n)
				{
					strs[0] = string.Format("{0} <= {1}", real, ss[1]);
					strs[1] = string.Format("({0} <= {1})", C.DispName, ss[1]);
				}
			}
			return strs;
		}

		/// <summary>
		/// Turns one search entry into [SQL, summary]. An operator marker is read first: a trailing
		/// % wins over any leading marker, then the two-character !=, &gt;= and &lt;=, then a
		/// single %, =, &gt; or &lt;. The remaining text is split on spaces and commas, and
		/// Func.GetCodeSqlX builds each condition from the operator label. Callers in this class
		/// pass non-empty text only.
		/// </summary>
		public List<string> GetCodeSql(string real, string dis, string val)
		{
			List<string> real_Disp = new List<string>();
			List<string> v_real = new List<string>();
			List<string> c_real = new List<string>();
			string fuhaoo = "匹配";
			if (val.Substring(val.Length - 1) == "%")
			{
				fuhaoo = "左匹配";
				val = val.Substring(0, val.Length - 1);
			}
			else if (val.Length >= 2)
			{
				switch (val.Substring(0, 2))
				{
					case "!=":
						fuhaoo = "不等于";
						val = val.Substring(2);
						break;
					case ">=":
						fuhaoo = "大于等于";
						val = val.Substring(2);
						break;
					case "<=":
						fuhaoo = "小于等于";
						val = val.Substring(2);
						break;
					default:
						switch (val[0])
						{
							case '%':
								fuhaoo = "右匹配";
								val = val.Substring(1);
								break;
							case '=':
								fuhaoo = "等于"; val = val.Substring(1);
								break;
							case '>':
								fuhaoo = "大于"; val = val.Substring(1);
								break;
							case '<':
								fuhaoo = "小于"; val = val.Substring(1);
								break;
						}
						break;
				}
			}
			string[] strss = Func.Split(val, " ,");
			// More than 100 values become IN lists of at most 1000 items each, joined with OR;
			// 2500 values give lists of 1000, 1000 and 500. The operator is ignored on this path,
			// and a line break is added roughly every 900 characters.
			if (strss.Length > 100)
			{
				int p = 0;
				int p2 = 1;
				StringBuilder sb = new StringBuilder();
				foreach (string str in strss)
				{
					p++;
					if (sb.Length >= 900 * p2)
					{
						sb.Append("\r\n");
						p2++;
					}
					sb.Append("'" + str.Replace("'", "''") + "',");
					// Oracle accepts at most 1000 expressions in one IN list, so each full batch
					// is closed and a new one is started.
					if (p % 1000 == 0)
					{
						sb.Remove(sb.Length - 1, 1);
						real_Disp.Add("\r\n" + real + " IN (" + sb + ")");
						c_real.Add(dis + " IN (" + sb + ")");
						sb.Remove(0, sb.Length);
					}
				}
				if (sb.Length > 0)
				{
					sb.Remove(sb.Length - 1, 1);
					real_Disp.Add("\r\n" + real + " IN (" + sb + ")");
					c_real.Add(dis + " IN (" + sb + ")");
				}
			}
			else
			{
				int p = 1;
				foreach (string str in strss)
				{

					if (C != null && C.IsFKSingle && real != "")
					{
						int r = real.LastIndexOf(" ");
						// A plain alias.column also tests the foreign table's unique display
						// column, when that is a different column. When text precedes the last
						// space, that prefix is kept and both tests are grouped in parentheses
						// after it.
						if (r <= 0)
						{
							real_Disp.Add(Func.GetCodeSqlX(fuhaoo, real, str));
							string[] ss = Func.Split(real, ".");
							Column col = C.ForeignTable.DispUniqueCol;
							if (col != null && !col.ColumnName.Equals(ss[1]))
								real_Disp.Add(Func.GetCodeSqlX(fuhaoo, ss[0] + "." + col.ColumnName, str));
						}
						else
						{
							string beg = real.Substring(0, r);
							string sub = real.Substring(r + 1);
							string tmp = Func.GetCodeSqlX(fuhaoo, sub, str);
							string[] ss = Func.Split(sub, ".");
							Column col = C.ForeignTable.DispUniqueCol;
							if (col != null && !col.ColumnName.Equals(ss[1]))
								tmp += " OR " + Func.GetCodeSqlX(fuhaoo, ss[0] + "." + col.ColumnName, str);
							real_Disp.Add(beg + " (" + tmp + ")");
						}
					}
					else real_Disp.Add(Func.GetCodeSqlX(fuhaoo, real, str));

					string TTT = String.Join(" OR ", real_Disp.ToArray());
					// Adds a line break each time the joined SQL grows past another 900
					// characters, which keeps the statement's lines short.
					if (TTT.Length >= 900 * p)
					{
						real_Disp[real_Disp.Count - 1] = real_Disp[real_Disp.Count - 1] + "\r\n";
						p++;
					}

					c_real.Add(string.Format("{0} {2} {1}", dis, str, fuhaoo));
				}
			}
			List<string> reVal = new List<string>();
			// Index 0 is the OR-joined SQL and index 1 the summary joined with the readable "or"
			// word.
			reVal.Add("(\r\n" + String.Join(" OR ", real_Disp.ToArray()) + ")");
			reVal.Add("(" + String.Join(" 或者 ", c_real.ToArray()) + ")");
			return reVal;
		}

		/// <summary>
		/// Restores a search field from the tab-separated text that GetSearchXml produced. Any
		/// failure, such as a foreign-key panel without its icon, is rethrown with the column name
		/// and the value.
		/// </summary>
		public void SetSearchXml(string val)
		{
			try
			{
				string[] vals = val.Split('\t');
				Control com = Controls[0];

				if (C.IsForeign)
				{
					TextBox tx = (TextBox)com;
					tx.Text = "";
					Tag = "";
					tx.ReadOnly = false;
					tx.BackColor = Const.WHITE;
					((PictureBox)Controls[1].Controls[0]).Image = Properties.Resources.filter;
					// Two parts mean a saved selector filter. " IN (...)" is unwrapped back to its
					// SQL in Tag, the summary is shown, and the box is locked with the highlighted
					// icon, matching selector_FormClosing.
					if (vals.Length > 1)
					{
						if (vals[0].StartsWith(" IN (")) vals[0] = vals[0].Substring(5, vals[0].Length - 6);
						SetEditTag(vals[0]);
						com.Text = vals[1];
						tx.ReadOnly = true;
						tx.BackColor = Const.CONTROL;
						((PictureBox)Controls[1].Controls[0]).Image = Properties.Resources.filterb;
					}
					else com.Text = vals[0];
				}
				else
				{
					switch (C.DataType)
					{
						case DataType.DateTime:
							// The variable names are swapped relative to GetSearch: Controls[2] is
							// the begin box and receives the first value, and Controls[0] receives
							// the end.
							TextBox tx2 = (TextBox)com.Controls[2];
							TextBox tx1 = (TextBox)com.Controls[0];
							tx1.Text = tx2.Text = "";
							if (vals[0].Length > 0)
							{
								vals = vals[0].Split(',');
								tx2.Text = vals[0];
								if (vals.Length > 1) tx1.Text = vals[1];
							}
							break;
						case DataType.Boolean:
							com.Text = "全部";
							if (vals[0].Length > 0) com.Text = vals[0];
							break;
						case DataType.Decimal:
							TextBox tx4 = (TextBox)com.Controls[2];
							TextBox tx3 = (TextBox)com.Controls[0];
							tx3.Text = tx4.Text = "";
							if (vals[0].Length > 0)
							{
								vals = vals[0].Split(',');
								tx4.Text = vals[0];
								if (vals.Length > 1) tx3.Text = vals[1];
							}
							break;
						default:
							com.Text = vals[0];
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Func.ThrowExp(C.ColumnName + "字段值 " + val + " 异常：" + ex.Message);
			}
		}

		/// <summary>
		/// Entries are joined with tabs, so a selector filter is saved as its " IN (...)" SQL
		/// followed by its summary.
		/// </summary>
		public string GetSearchXml()
		{
			return Func.Join(GetSearchVal(), "\t");
		}

		/// <summary>
		/// For range fields this reads the container's own text, not the boxes inside it.
		/// </summary>
		public string GetSearchText()
		{
			return Controls[0].Text.Trim();
		}

		/// <summary>
		/// Limits how far back the calendar can go for ProcCheck columns, using the column's own
		/// DTFMT. For months, with RptMon 3 on the 15th, AddDays(-14) reaches the 1st and three
		/// months are then subtracted. Daily limits use RptDay for report tables and ListDay for
		/// tables with a MASTERID column.
		/// </summary>
		private void CheckSelDate()
		{
			if (!C.HasProp(PropType.ProcCheck)) return;

			if (C.DTFMT == "yyyyMM")
			{
				if (FormBase.User.RptMon > 0) selDate.MinDate = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(-FormBase.User.RptMon);
			}
			else if (C.DTFMT == "yyyyMMdd")
			{
				if (B.T.IsRpt)
				{
					if (FormBase.User.RptDay > 0) selDate.MinDate = DateTime.Today.AddDays(-FormBase.User.RptDay);
				}
				else if (B.T.Columns.Contains("MASTERID"))
				{
					if (FormBase.User.ListDay > 0) selDate.MinDate = DateTime.Today.AddDays(-FormBase.User.ListDay);
				}
			}
		}

		/// <summary>
		/// Enforces the same look-back limits on typed ranges. Empty ends become far-off sentinels:
		/// the low begin sentinel is below any limit, so once a limit applies an empty begin fails,
		/// and both ends must fall on or after the limit.
		/// </summary>
		private void CheckSelDateVal(string beg, string end)
		{
			if (!C.HasProp(PropType.ProcCheck)) return;

			int n, m, l;
			if (C.DTFMT == "yyyyMM")
			{
				n = beg == "" ? 190001 : Func.ConvertInt(beg);
				m = end == "" ? 220001 : Func.ConvertInt(end);
				if (FormBase.User.RptMon > 0)
				{
					l = Func.ConvertInt(DateTime.Today.AddMonths(-FormBase.User.RptMon).ToString("yyyyMM"));
					if (n < l || m < l)
						Func.ThrowExp(C.DispName + " 不可超过可查询月数 " + FormBase.User.RptMon + " 个月");
				}
			}
			else if (C.DTFMT == "yyyyMMdd")
			{
				n = beg == "" ? 19000101 : Func.ConvertInt(beg);
				m = end == "" ? 22000101 : Func.ConvertInt(end);
				if (B.T.IsRpt)
				{
					if (FormBase.User.RptDay > 0)
					{
						l = Func.ConvertInt(DateTime.Today.AddDays(-FormBase.User.RptDay).ToString("yyyyMMdd"));
						if (n < l || m < l)
							Func.ThrowExp(C.DispName + " 不可超过报表可查询天数 " + FormBase.User.RptDay + " 天");
					}
				}
				else if (B.T.Columns.Contains("MASTERID"))
				{
					if (FormBase.User.ListDay > 0)
					{
						l = Func.ConvertInt(DateTime.Today.AddDays(-FormBase.User.ListDay).ToString("yyyyMMdd"));
						if (n < l || m < l)
							Func.ThrowExp(C.DispName + " 不可超过单据可查询天数 " + FormBase.User.ListDay + " 天");
					}
				}
			}
		}

		/// <summary>
		/// Returns one entry, or two for a foreign-key selector filter (" IN (Tag SQL)" plus the
		/// shown text). Dates and decimals come back as "begin,end"; dates are validated and
		/// checked against the look-back limits. The all choice on a Boolean adds nothing, so the
		/// list is padded to one empty entry and callers can always read index 0.
		/// </summary>
		public List<string> GetSearchVal()
		{
			List<string> reVal = new List<string>();
			Control ctrl = Controls[0];
			string val = ctrl.Text.Trim();
			if (ctrl is TextBox && ((TextBox)ctrl).CharacterCasing == CharacterCasing.Upper)
				val = Func.ToDBC(val.ToUpper());
			if (C.IsForeign)
			{
				// Only a read-only box holds a selector result; an editable box is plain typed
				// text.
				if (_multi && ((TextBox)ctrl).ReadOnly)
				{
					reVal.Add(" IN (" + GetEditTag() + ")");
					reVal.Add(val);
				}
				else reVal.Add(val);
			}
			else
			{
				switch (C.DataType)
				{
					case DataType.DateTime:
						string d1 = ((TextBox)ctrl.Controls[2]).Text;
						string d2 = ((TextBox)ctrl.Controls[0]).Text;
						string fmt = DTFMT;

						if (d1 != "" && !Func.IsDate(d1, fmt)) Func.ThrowExp(C.DispName + " 请输入 " + DTFMTStr + " 格式的日期！");
						if (d2 != "" && !Func.IsDate(d2, fmt)) Func.ThrowExp(C.DispName + " 请输入 " + DTFMTStr + " 格式的日期！");
						reVal.Add(d1 + "," + d2);
						CheckSelDateVal(d1, d2);
						break;
					case DataType.Boolean:
						if (val != Func.StrConv("全部")) reVal.Add(val);
						break;
					case DataType.Decimal:
						string n1 = ((TextBox)ctrl.Controls[2]).Text;
						string n2 = ((TextBox)ctrl.Controls[0]).Text;
						if (n1 != "" && !Func.IsDecimal(n1)) Func.ThrowExp(C.DispName + " 请输入数字格式！");
						if (n2 != "" && !Func.IsDecimal(n2)) Func.ThrowExp(C.DispName + " 请输入数字格式！");
						reVal.Add(n1 + "," + n2);
						break;
					default:
						reVal.Add(val);
						break;
				}
			}
			if (reVal.Count < 1) reVal.Add("");
			return reVal;
		}

		/// <summary>
		/// Checks a box when it loses focus. The column is taken from the parent panel, or from the
		/// grandparent for range boxes inside their container. Number warnings are skipped on the
		/// panel named plSearch.
		/// </summary>
		private void tx_LostFocus(object sender, EventArgs e)
		{
			if (sender is TextBox)
			{
				TextBox tx = (TextBox)sender;
				string tips = "";
				Column col = (tx.Parent is PanelEx) ? ((PanelEx)tx.Parent).C : ((PanelEx)tx.Parent.Parent).C;
				if (col.DataType == DataType.Decimal && tx.Text != "" && !Func.IsDecimal(tx.Text))
				{
					if (this.Parent != null && !this.Parent.Name.Equals("plSearch"))
						tips = col.DispName + " 请输入数字！";
				}
				else if (col.DataType == DataType.DateTime)
				{
					if (tx.Text != "" && !Func.IsDate(tx.Text, DTFMT))
						tips = col.DispName + " 请输入 " + DTFMTStr + " 格式的日期！";
					// The calendar is hidden unless the focus moved into it, so clicking a date
					// still works.
					if (selDate != null && !selDate.Focused) selDate.Visible = false;
				}
				// No warning is raised while the whole text is selected. After a warning selects
				// all, the next focus loss is not warned again, so focus is never trapped in a
				// loop.
				if (tips != "" && tx.SelectedText != tx.Text)
				{
					B.ShowWarning(tips);
					tx.SelectAll();
					tx.Focus();
				}
			}
		}

		private void pic_MouseEnter(object sender, EventArgs e)
		{
			((PictureBox)sender).BorderStyle = BorderStyle.FixedSingle;
		}

		private void pic_MouseLeave(object sender, EventArgs e)
		{
			((PictureBox)sender).BorderStyle = BorderStyle.None;
		}

		/// <summary>
		/// Handles the icon. A filter box toggles between opening the selector and clearing the
		/// filter; a ComboList opens the selector; a file field toggles between removing the file
		/// and uploading a new one. Errors are shown as warnings rather than thrown.
		/// </summary>
		private void pic_Click(object sender, EventArgs e)
		{
			try
			{
				if (_multi && this.Controls[0] is TextBox)
				{
					TextBox tx = (TextBox)this.Controls[0];
					if (C.Multi)
					{
						if (Func.IsNull(this.Tag)) OpenSelector();
						else
						{
							tx.Text = "";
							Tag = "";
							((PictureBox)this.Controls[1].Controls[0]).Image = Properties.Resources.filter;
							// After a multi-value filter is cleared, the box is reopened for
							// typing only on list screens.
							if (B._UI is DataList)
							{
								tx.ReadOnly = false;
								tx.BackColor = Const.WHITE;

							}
						}
					}
					else
					{
						if (!tx.ReadOnly) OpenSelector();
						else
						{
							tx.Text = "";
							Tag = "";
							tx.ReadOnly = false;
							tx.BackColor = Const.WHITE;
							((PictureBox)Controls[1].Controls[0]).Image = Properties.Resources.filter;
						}
					}
				}
				else if (!_multi && this.Controls[0] is ComboList)
				{
					OpenSelector();
				}
				else if (C.IsListView)
				{
					if (Control.Controls.Count > 0)
					{
						AddListView("", "");
						((PictureBox)this.Controls[1].Controls[0]).Image = Properties.Resources.searchor;
					}
					else
					{
						// The dialog filter comes from CascadeFilter, or all files when that is
						// empty.
						OpenFileDialog dlg = new OpenFileDialog();
						dlg.Multiselect = false;
						string filter = "所有文件(*.*)|*.*";
						dlg.Filter = string.IsNullOrEmpty(C.CascadeFilter) ? filter : C.CascadeFilter;
						if (dlg.ShowDialog() == DialogResult.OK)
						{
							string localFile = dlg.FileName, miniFile = "";
							FileInfo upload = new FileInfo(localFile);
							int kb = Func.ConvertInt(upload.Length / 1024.0);
							int maxsize = Func.UI.FM.GetSysInt(3201);
							int minsize = C.Precision;
							// Image uploads are shrunk into a copy under Func.Local when they
							// exceed the size limit (setting 3201, or CustomFormat when positive).
							// A positive Precision also produces a thumbnail file named with
							// "_mini" in Func.Local.
							if (dlg.Filter.StartsWith("图片文件"))
							{
								if (".jpg.gif.png.bmp".Contains(upload.Extension.ToLower()))
								{
									if (Func.ConvertInt(C.CustomFormat) > 0) maxsize = Func.ConvertInt(C.CustomFormat);
									if (kb > maxsize)
									{
										string newfile = Func.Local + upload.Name;
										Func.ImageZoom(localFile, newfile, maxsize);
										localFile = newfile;
										upload = new FileInfo(localFile);
									}
									if (minsize > 0)
									{
										miniFile = Func.Local + "_mini" + upload.Extension;
										Func.ImageZoom(localFile, miniFile, 0,minsize, true); 
									}
								}
							}
							else if (C.Precision > 0 && kb > C.Precision)
								Func.ThrowExp("文件大小不能超过 {0} K", C.Precision);

							string remoteFilePath = "";
							DataEdit edit = (DataEdit)this.FindForm();
							string localFileName = upload.Name.Substring(0, upload.Name.Length - upload.Extension.Length);
							// The remote name comes from Process. Without one it is Const.NOWEXT
							// plus the extension and the original name is shown. "ID(a)" splits
							// into "ID" and "a)", so photo.png on item 12 becomes
							// "12-photo(a).png". Any other prefix names a panel whose value starts
							// the name, and that name is also shown.
							if (Func.IsNull(C.Process))
							{
								remoteFilePath = Const.NOWEXT + upload.Extension;
								UpFile = upload.Name;
							}
							else
							{
								string[] prc = C.Process.Split('(');
								string app = prc.Length > 1 ? "(" + prc[1] : "";
								if (prc[0] == "ID")
								{
									remoteFilePath = edit.ItemId + "-" + localFileName + app + upload.Extension;
									UpFile = upload.Name;
								}
								else
								{
									remoteFilePath = edit.B.GetPanel(prc[0]).GetEditVal() + app + upload.Extension;
									UpFile = remoteFilePath;
								}
							}

							// Files go under \Company\RealTable\; the thumbnail goes into a 0
							// subfolder there, which DoCompleted recognises and skips.
							string path = string.Format("\\{0}\\{1}\\", FormBase.User.Company, C.Table.RealTable);
							string fullRemoteFile = path + remoteFilePath;
							TransBox box = new TransBox();
							box.Completed += new System.ComponentModel.RunWorkerCompletedEventHandler(boxUp_Completed);
							box.IsUpload = true;
							box.Files.Add(fullRemoteFile, new SysFile(localFile));


							if (!Func.IsNull(miniFile))
								box.Files.Add(path + "0\\" + remoteFilePath, new SysFile(miniFile));
							edit.OpenChild(box);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.UI.ShowWarning(ex);
			}
		}

		private string UpFile;

		private void boxUp_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Invoke runs DoCompleted on this control's UI thread.
			Invoke(new EventCompleted(DoCompleted), sender, e);
		}

		/// <summary>
		/// Runs per transferred file. Paths containing \0\ are thumbnails and are ignored, so only
		/// the main file updates the view and switches the icon to remove.
		/// </summary>
		private void DoCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				string path = ((FileTransferUpload)sender).Guid;
				if (!path.Contains(@"\0\"))
				{
					AddListView(UpFile, path);
					((PictureBox)this.Controls[1].Controls[0]).Image = Properties.Resources._void;
				}
			}
			else Func.UI.ShowWarning(e.Error);
		}

		/// <summary>
		/// Opens the record selector for this field. Cascade filters with "$" placeholders are
		/// applied only on DataEdit or PosMain forms. For the stock-display Memo marker, the ids of
		/// the panels marked 出库 and 入库 are resolved through GetEditID; the scan stops at the 入库
		/// panel.
		/// </summary>
		private void OpenSelector()
		{
			string cascade = C.GetReplaceVal(C.CascadeFilter, B);
			if (C.CascadeFilter.Contains("$") && !B.IsDataEditOrPosMain)
				cascade = "";

			int orig = 0, dest = 0;
			if (B._UI is DataEdit && C.Memo == "显示库存")
			{
				foreach (PanelEx p in B._editPanels)
				{
					if (p.C.Memo == "出库" && !p._multi) orig = p.GetEditID();
					else if (p.C.Memo == "入库" && !p._multi) { dest = p.GetEditID(); break; }
				}
			}

			// One selector is kept per panel. It is closed and rebuilt only when the cascade or
			// the stock ids change, so reopening with the same context reuses the earlier window.
			if (selector == null)
			{
				selector = new Selector();
				selector.IsAync = true;
				selector.FormClosing += new FormClosingEventHandler(selector_FormClosing);
			}
			else if (cascade != selector.Cascade || orig != selector.Orig || dest != selector.Dest)
			{
				if (selector != null) selector.Close();
				selector = new Selector();
				selector.FormClosing += new FormClosingEventHandler(selector_FormClosing);
			}

			selector.ImpFile = "";
			selector.Multi = _multi;
			selector.TableId = C.FkId;
			selector.Cascade = cascade;
            selector.Orig = orig;
            selector.Dest = dest;
			// A modal host form cannot own a child window, so the selector is shown as a maximised
			// dialog; otherwise it opens through the builder.
			if (FindForm().Modal)
			{
				selector.WindowState = FormWindowState.Maximized;
				selector.ShowDialog();
			}
			else B.OpenChild(selector);
		}

		/// <summary>
		/// Only an OK result changes anything. A filter takes the selector's summary as text and
		/// its SQL in Tag, and locks the box. An imported file on a single-value column becomes "="
		/// followed by the file's lines joined with commas, so GetCodeSql reads an exact-match
		/// list.
		/// </summary>
		private void selector_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (selector.DialogResult == DialogResult.OK)
			{
				if (_multi)
				{
					TextBox tx = (TextBox)this.Controls[0];
					if (Func.IsNull(selector.ImpFile))
					{
						tx.Text = selector.SQLX;
						this.Tag = selector.SQL;
						tx.ReadOnly = true;
						tx.BackColor = Const.CONTROL;
						((PictureBox)this.Controls[1].Controls[0]).Image = Properties.Resources.filterb;
					}
					else if (!C.Multi)
					{
						tx.Text = "=" + Func.ReadFile(selector.ImpFile).Replace("\r", "").Replace("\n", ",");
					}
				}
				else
				{
					((ComboList)this.Controls[0]).Text = selector.SQLX;
					// After a single choice, dependent fields are reset or the matrix search is
					// rerun.
					ClearCascade(this);
				}
			}
		}

		/// <summary>
		/// On DataEdit forms, ComboLists whose CascadeFilter references ".&lt;this column&gt;$" are
		/// cleared so they are chosen again against the new value. Matrix views swap the combo text
		/// for its selected value and search again.
		/// </summary>
		public void ClearCascade(object sender)
		{
			if (B != null)
			{
				if (B._UI is DataEdit && B._editPanels != null)
				{
					foreach (PanelEx px in B._editPanels)
					{
						if (px.C.CascadeFilter.Contains("." + C.ColumnName + "$"))
							if (px.Control is ComboList) ((ComboList)px.Control).Clear();
					}
				}
				else if (B._UI is MatrixGrid)
				{
					if (sender is ComboList)
						((ComboList)this.Controls[0]).Text = Func.ConvertStr(((ComboList)this.Controls[0]).SelectedValue);
					((MatrixGrid)B._UI).DoSearch();
				}
				else if (B._UI is MatrixRat)
				{
					if (sender is ComboList)
						((ComboList)this.Controls[0]).Text = Func.ConvertStr(((ComboList)this.Controls[0]).SelectedValue);
					((MatrixRat)B._UI).DoSearch();
				}
			}
		}

		/// <summary>
		/// The input, or the container for range, file and check-list fields, because it is always
		/// the first child added.
		/// </summary>
		public Control Control
		{
			get { return Controls[0]; }
		}

		public Label Label
		{
			get { return _lb; }
		}

		/// <summary>
		/// Range containers focus their last child, which is the begin box, since GetSearch adds it
		/// last.
		/// </summary>
		public void Focus()
		{
			if (Control is Panel) Control.Controls[Control.Controls.Count - 1].Focus();
			else Control.Focus();
		}

		public bool Focused
		{
			get
			{
				if (Control is Panel) return Control.Controls[Control.Controls.Count - 1].Focused;
				else return Control.Focused;
			}
		}
	}
}
