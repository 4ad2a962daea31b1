/*
 * A multi-column, owner-drawn combo box that fills itself from a database query, first when the
 * list opens and again shortly after each edit of its text. Column names and widths come from the
 * ColumnNames and ColumnWidths strings or, when no names are given, from the bound data's
 * properties. AdjustWidth resets the widths to fit the loaded rows, and OnDrawItem paints each row
 * as cells with dividers between them. OnKeyDown records the key, caret and text; OnTextUpdate
 * restarts a 250 ms timer, whose handler moves back to the UI thread to run LoadData and reopen
 * the list. The fields _Loaded, _Press2Drop, selIndex and selText carry state between these
 * handlers.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Diagnostics;
using System.Media;

namespace Normetro.Frame.Common
{
    public class ComboList : ComboBox
    {
        /// <summary>
        /// Lets OnTextUpdateImp be passed to Invoke, so the timer thread can run it on the
        /// control's thread.
        /// </summary>
        delegate void LoadDataHandler();  
        /// <summary>
        /// Raised from OnKeyDown on Enter, after the selection has been settled and the list
        /// closed.
        /// </summary>
        public event KeyEventHandler GoNext;
        /// <summary>
        /// Set by LoadFirst after the first unfiltered load and cleared only by Clear, so opening
        /// the list runs that load once.
        /// </summary>
        public bool _Loaded = false;
        bool _AutoComplete = false;
        bool _AutoDropdown = true;
        Color _BackColorEven = Color.LightGray;
        Color _BackColorOdd = Color.White;
        string _ColumnNameString = "";
        int _ColumnWidthDefault = 75;
        string _ColumnWidthString = "";
        /// <summary>
        /// Set by every key press. Once true, LoadFirst stops loading, because typed text loads its
        /// own rows through the timer.
        /// </summary>
        bool _Press2Drop = false;
        /// <summary>
        /// Sum of the column widths, computed by InitializeColumns or AdjustWidth.
        /// </summary>
        int _TotalWidth = 0;
        /// <summary>
        /// Index of the ValueMember column within _ColumnNames. It keeps its last value when no
        /// name matches.
        /// </summary>
        int _ValueMemberColumnIndex = 0;
        Collection<string> _ColumnNames = new Collection<string>();
        Collection<int> _ColumnWidths = new Collection<int>();
        /// <summary>
        /// Text passed to LoadData after the timer fires. It is upper-cased and run through
        /// Func.ToDBC when OnTextUpdate's permission check passes.
        /// </summary>
        string _text = ""; 
        /// <summary>
        /// Query format string from the last LoadData call; {0} in it receives the escaped typed
        /// text.
        /// </summary>
        string sqlc;


        /// <summary>
        /// A new timer is made for each text update and the previous one is disabled, so only the
        /// latest edit leads to a load.
        /// </summary>
        System.Timers.Timer timer1;
        /// <summary>
        /// Row remembered when the list opens or on Enter, and restored on mouse up or list close.
        /// Only values above 0 are restored, because OnSelectionChangeCommitted and
        /// OnDropDownClosed reset it to 0.
        /// </summary>
        int selIndex;
        /// <summary>
        /// Text set by OnTextUpdateImp after a search load; OnDropDownClosed puts it back after a
        /// Delete.
        /// </summary>
        string selText;
        /// <summary>
        /// Last key handled by OnKeyDown's general branch, or Keys.None after Backspace.
        /// OnTextUpdate, OnTextUpdateImp and OnDropDownClosed branch on it.
        /// </summary>
        Keys selChar;
        /// <summary>
        /// For Delete, the text as it reads after the deletion; for other keys, the text before the
        /// key.
        /// </summary>
        string selBack;
        /// <summary>
        /// Caret position saved at key down; OnTextUpdate and OnTextUpdateImp restore it after a
        /// Delete.
        /// </summary>
        int selStart;

        /// <summary>
        /// OwnerDrawVariable hands all item painting to OnDrawItem. The font keeps its family but
        /// is set to 11 points.
        /// </summary>
        public ComboList() : base()
        {
            this.MaxDropDownItems = 10;
            this.Font = new System.Drawing.Font(this.Font.Name, (float)11);
            this.DrawMode = DrawMode.OwnerDrawVariable;
            this.FormattingEnabled = true;
        } 

        public bool AutoComplete
        {
            get
            {
                return _AutoComplete;
            }
            set
            {
                _AutoComplete = value;
            }
        }

        public bool AutoDropdown
        {
            get
            {
                return _AutoDropdown;
            }
            set
            {
                _AutoDropdown = value;
            }
        }

        public Color BackColorEven
        {
            get
            {
                return _BackColorEven;
            }
            set
            {
                _BackColorEven = value;
            }
        }

        [Editor("System.Windows.Forms.Design.ColorEditor", typeof(UITypeEditor)), RefreshProperties(RefreshProperties.Repaint)]
        public Color BackColorOdd
        {
            get
            {
                return _BackColorOdd;
            }
            set
            {
                _BackColorOdd = value;
            }
        }

        public Builder B;
        public Column C;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Collection<string> ColumnNameCollection
        {
            get
            {
                return _ColumnNames;
            }
        }

        [Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor)), RefreshProperties(RefreshProperties.Repaint)]
        public string ColumnNames
        {
            get
            {
                return _ColumnNameString;
            }
            set
            {
                // Whitespace-only input resets the stored string but leaves the existing names in
                // _ColumnNames as they were.
                if (!(Convert.ToBoolean(value.Trim().Length))) {
                    _ColumnNameString = "";
                } else if ((value != null)) {
                    char[] delimiters = new char[] {
				',',
				';',
				':'
			};
                    // "Code, Name;Price" gives three trimmed names. An empty piece, as in "A,,B"
                    // or the trailing piece of "A,B,", throws NotSupportedException.
                    string[] cols = value.Split(delimiters);
                    // At design time only the string is kept; the runtime collection is filled
                    // when the form loads outside the designer.
                    if ((!(this.DesignMode))) {
                        _ColumnNames.Clear();
                    }
                    string col;
                    foreach (string col_loopVariable in cols) {
                        col = col_loopVariable;
                        if (Convert.ToBoolean(col.Trim().Length)) {
                            if ((!(this.DesignMode))) {
                                _ColumnNames.Add(col.Trim());
                            }
                        } else {
                            throw new NotSupportedException("Column names can not be blank.");
                        }
                    }
                    _ColumnNameString = value;
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Collection<int> ColumnWidthCollection
        {
            get
            {
                return _ColumnWidths;
            }
        }

        public int ColumnWidthDefault
        {
            get
            {
                return _ColumnWidthDefault;
            }
            set
            {
                _ColumnWidthDefault = value;
            }
        }

        [Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor)), RefreshProperties(RefreshProperties.Repaint)]
        public string ColumnWidths
        {
            get
            {
                return _ColumnWidthString;
            }
            set
            {
                if (!(Convert.ToBoolean(value.Trim().Length))) {
                    _ColumnWidthString = "";
                } else if ((value != null)) {
                    char[] delimiters = new char[] {
				',',
				';',
				':'
			};
                    // The first pass only validates. Blank pieces are allowed and mean the default
                    // width. For "50,x,80" the counter reaches 2 at "x", so the message reports
                    // 'x' at column 2.
                    string[] widths = value.Split(delimiters);
                    string invalidWidth = "";
                    int errorCol = -1; 
                    int counter = 1;
                    int parsedWidth;
                    string width;
                    foreach (string width_loopVariable in widths) {
                        width = width_loopVariable;
                        if (Convert.ToBoolean(width.Trim().Length)) {
                            if (!int.TryParse(width, out parsedWidth)) {
                                errorCol = counter;
                                invalidWidth = width;
                            } else {
                                counter = (counter + 1);
                            }
                        } else {
                            counter = (counter + 1);
                        }
                    }
                    if ((errorCol > -1)) {
                        string msg = ("Invalid column width '" + (invalidWidth + ("' located at column " + errorCol.ToString())));
                        throw new ArgumentOutOfRangeException(msg);
                    }
                    _ColumnWidthString = value;

                    // Outside the designer the collection is rebuilt: "50,,80" with the default 75
                    // gives 50, 75, 80. If a DataManager exists (data is bound), the columns and
                    // total are recomputed.
                    if ((!(this.DesignMode))) {
                        _ColumnWidths.Clear();
                        foreach (string width_loopVariable in widths) {
                            width = width_loopVariable;
                            if (Convert.ToBoolean(width.Trim().Length)) {
                                _ColumnWidths.Add(Convert.ToInt32(width));
                            } else {
                                _ColumnWidths.Add(_ColumnWidthDefault);
                            }
                        }
                        if (((this.DataManager != null))) {
                            InitializeColumns();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only OwnerDrawVariable is accepted, because OnDrawItem does all the painting.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), DefaultValue(DrawMode.OwnerDrawVariable)]
        public new DrawMode DrawMode
        {
            get
            {
                return base.DrawMode;
            }
            set
            {
                if ((!(value == DrawMode.OwnerDrawVariable))) {
                    throw new NotSupportedException("Needs to be DrawMode.OwnerDrawVariable");
                }
                base.DrawMode = value;
            }
        }

        /// <summary>
        /// Only DropDown is accepted, because the search relies on an editable text box.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), DefaultValue(ComboBoxStyle.DropDown)]
        public new ComboBoxStyle DropDownStyle
        {
            get
            {
                return base.DropDownStyle;
            }
            set
            {
                if ((!(value == ComboBoxStyle.DropDown))) {
                    throw new NotSupportedException("ComboBoxStyle.DropDown is the only supported style");
                }
                base.DropDownStyle = value;
            }
        }

        [Browsable(false)]
        public int TotalWidth
        {
            get
            {
                return _TotalWidth;
            }
        }

        /// <summary>
        /// Each rebinding recomputes column names, padded widths and the total width.
        /// </summary>
        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            InitializeColumns();
        }

        /// <summary>
        /// Zeroing selIndex stops OnMouseUp and OnDropDownClosed from overriding the user's pick
        /// with the row remembered when the list opened.
        /// </summary>
        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            this.selIndex = 0;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Rectangle rectangle;
            base.OnDrawItem(e);
            // Index -1 is the edit portion with no item, so nothing is drawn for it.
            if (this.DesignMode | e.Index < 0) {
                return;
            }
            e.DrawBackground();
            rectangle = e.Bounds;
            int OffSetX = 0;
            Color foreColor;
            // Unselected rows 0, 2, 4 and so on are filled with BackColorEven, while the others
            // keep the background from DrawBackground. Selected rows keep the highlight and get
            // white text.
            if ((e.State & DrawItemState.Selected) == 0) {
                if (!Convert.ToBoolean(e.Index % 2)) {
                    using (SolidBrush b = new SolidBrush(_BackColorEven)) {
                        e.Graphics.FillRectangle(b, e.Bounds);
                    }
                }
                foreColor = Color.Black;
            } else {
                foreColor = Color.White;
            }
            using (Pen DivLinePen = new Pen(SystemColors.GrayText)) {
                using (SolidBrush foreBrush = new SolidBrush(foreColor)) {
                    // With no column names, the whole item is drawn as one string.
                    if ((!(Convert.ToBoolean(_ColumnNames.Count)))) {
                        e.Graphics.DrawString(Convert.ToString(Items[e.Index]), this.Font, foreBrush, rectangle);
                    } else {
                        int i;
                        string text;
                        if (this.RightToLeft.Equals(RightToLeft.Yes)) {
                            // if right to left, work the collection right to left (per MSDN)
                            StringFormat format = new StringFormat();

                            format.Alignment = StringAlignment.Near;
                            format.FormatFlags = StringFormatFlags.DirectionRightToLeft;
                            // In right-to-left mode the columns are taken from last to first,
                            // still placed from X 0, and each has a divider except column 0.
                            for (i = (_ColumnNames.Count - 1); (!(i < 0)); i--) {
                                // A width of 0 hides the column; a negative width uses the full
                                // control width. With widths 60, 0, 80, the cells span 0–60 and
                                // 60–140.
                                if (Convert.ToBoolean(_ColumnWidths[i])) {
                                    text = Convert.ToString(this.FilterItemOnProperty(Items[e.Index], _ColumnNames[i]));
                                    rectangle.X = OffSetX;
                                    rectangle.Width = (_ColumnWidths[i] < 0 ? this.Width : _ColumnWidths[i]);
                                    OffSetX = rectangle.Right;
                                    e.Graphics.DrawString(text, this.Font, foreBrush, rectangle, format);
                                    if ((i > 0)) {
                                        e.Graphics.DrawLine(DivLinePen, rectangle.Right, rectangle.Top, rectangle.Right, rectangle.Bottom);
                                    }
                                }
                            }
                        } else {
                            // if left to right, work the collection left to right
                            for (i = 0; (i < _ColumnNames.Count); i++) {
                                // Same rules as the right-to-left loop. A divider follows every
                                // drawn column except the last name.
                                if (Convert.ToBoolean(_ColumnWidths[i])) {
                                    text = Convert.ToString(this.FilterItemOnProperty(Items[e.Index], _ColumnNames[i]));
                                    rectangle.X = OffSetX;
                                    rectangle.Width = (_ColumnWidths[i] < 0 ? this.Width : _ColumnWidths[i]);
                                    OffSetX = rectangle.Right;
                                    e.Graphics.DrawString(text, this.Font, foreBrush, rectangle);
                                    if ((i < (_ColumnNames.Count - 1))) {
                                        e.Graphics.DrawLine(DivLinePen, rectangle.Right, rectangle.Top, rectangle.Right, rectangle.Bottom);
                                    }
                                }
                            }
                        }
                    }
                }
            } 
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Both flags are reset so the next opening of the list loads again. DisplayMember is saved
        /// and restored because setting DataSource to null clears it.
        /// </summary>
        public void Clear()
        {
            this._Loaded = this._Press2Drop = false;
            string disp = this.DisplayMember;
            this.DataSource = null;
            this.DisplayMember = disp;
            this.Text = "";
        }

         
        /// <summary>
        /// The current row is remembered before LoadFirst may rebind, so OnMouseUp or
        /// OnDropDownClosed can restore it.
        /// </summary>
        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            selIndex = this.SelectedIndex;
            LoadFirst();
        }

        /// <summary>The rows, once, when the list first opens (not after typing, which loads its own).</summary>
        void LoadFirst()
        {
            // Loads only if it has never loaded, nothing is bound, and no key has been pressed.
            if (!this._Loaded && this.DataSource == null && !this._Press2Drop)
            {
                // Binding replaces the text with the first row's display value, so the typed text
                // is put back afterwards.
                string oldText = this.Text;
                LoadData(""); 
                this.SelectedIndex = -1; // binding selected row 0, which a click on it would then not change
                this.Text = oldText;
                 
                this._Loaded = true;
            }
        }

        /// <summary>
        /// Calls C.Reset, assigns the cascade filter, then empties the bound table's rows in place
        /// before reloading with an empty filter.
        /// </summary>
        public void Reset(string cascade)
        {
            C.Reset();
            C.CascadeFilter = cascade;
            if (DataSource is System.Data.DataTable)
                ((DataTable)DataSource).Rows.Clear();
            LoadData("");
        }

        /// <summary>
        /// Does nothing when C is null or C.NoDrop is set. Errors go to Func.UI.ShowWarning and are
        /// not thrown.
        /// </summary>
        public void LoadData(string txt)
        {
            try
            {
                if (C != null)
                {
                    if (C.NoDrop)
                        return;
                    sqlc = C.GetReplaceVal(C.GetForeignSql(), B);  
                    // The typed text is trimmed, upper-cased and has its single quotes doubled
                    // before it goes into {0}: "o'neil " becomes "O''NEIL".
                    DataSet DsM = Func.UI.DB.ExecuteDataSetStr(string.Format(sqlc, txt.Trim().ToUpper().Replace("'", "''")));
                    // Rows rebind the list and resize the dropdown. No rows empty the current
                    // table, so earlier matches do not stay listed.
                    if (DsM.Tables[0].Rows.Count > 0)
                    {
                        this.DataSource = DsM.Tables[0];
                        AdjustWidth();
                    }
                    else
                        if (this.DataSource is System.Data.DataTable)
                            ((DataTable)DataSource).Clear();
                }
            }
            catch (System.Exception ex)
            {
                Func.UI.ShowWarning(ex);
            }
        }

        /// <summary>
        /// Resets every column width to 0, then raises each to its widest cell text plus 16 px
        /// across all rows. Cells measuring 40 and 95 px give 111.
        /// </summary>
        private void AdjustWidth()
        {
            Graphics g = null;
            Font font = null;
            try
            { 
                g = this.CreateGraphics();
                font = this.Font;
                // A scroll bar appears only when the rows exceed MaxDropDownItems (10), so its
                // width is added only then.
                int VertScrollBarWidth = (this.Items.Count > this.MaxDropDownItems) ? SystemInformation.VerticalScrollBarWidth : 0;

                for (int i = _ColumnWidths.Count - 1; i >= 0; i--)
                    _ColumnWidths[i] = 0;
                int width;

                foreach (object item in Items)
                {
                    if (item is System.Data.DataRowView)
                    {
                        int col = 0, w = 0;
                        foreach (object obj in ((System.Data.DataRowView)item).Row.ItemArray)
                        {
                            w = (int)g.MeasureString(obj.ToString(), font).Width + 16; //16 is gap 
                            if (_ColumnWidths[col] < w)
                                _ColumnWidths[col] = w;
                            col++;
                        }
                    }
                }

                width = 0;
                for (int i = _ColumnWidths.Count - 1; i >= 0; i--)
                    width += _ColumnWidths[i];

                _TotalWidth = width;

                // With widths 111 and 76 and 12 rows, the dropdown is 187 px plus the scroll bar
                // width.
                DropDownWidth = width + VertScrollBarWidth;
            }
            catch (Exception ex)
            {
                // Any failure is swallowed, and DropDownWidth keeps its previous value.
                ex.ToString();
            }
        }

        public void SetValue(object value)
        {
            this.SelectedValue = value;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Mono's arrow opens the list only when it has rows, sized to them before OnDropDown: a press on it loads them first.
            if (e.X >= this.Width - SystemInformation.VerticalScrollBarWidth - 4)
                LoadFirst();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Puts back the row remembered at open or on Enter, if it is above 0 and still within
        /// Items.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.selIndex > 0 && this.selIndex < this.Items.Count)
                this.SelectedIndex = this.selIndex;

        }


        /// <summary>
        /// Only the Backspace branch calls base.OnKeyDown, so KeyDown handlers attached to the
        /// control receive only that key.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.IsDisposed) return;
            if (e.KeyCode == Keys.Enter)
            {
                // With rows present, Enter picks row 0 if none is selected. If row 0 is already
                // selected, it is set to -1 and back to 0 so the selection-changed events fire
                // again.
                if (this.Items != null && this.Items.Count > 0)
                    if (this.SelectedIndex == -1)
                        this.SelectedIndex = 0;
                    else if (this.SelectedIndex == 0)
                    {
                        this.SelectedIndex = -1;
                        this.SelectedIndex = 0;
                    }
                if (GoNext != null)
                {
                    selIndex = this.SelectedIndex; //bug fixed, avoid reset the value.
                    this.DroppedDown = false;
                    GoNext(this, e);
                }
                e.SuppressKeyPress = true; // its '\r' would open the list again (OnKeyPress)
            }
            else if (e.KeyCode == Keys.Back)
            {
                // Clearing selChar makes OnTextUpdate and OnDropDownClosed treat Backspace as
                // ordinary typing, so the text box's own edit stands.
                selChar = Keys.None;
                base.OnKeyDown(e);
            }
            else
            {
                // Key, caret and text are recorded for OnTextUpdate before the edit is applied.
                selChar = e.KeyCode;
                selStart = this.SelectionStart;
                selBack = this.Text; 
                if (e.KeyCode == Keys.Escape)
                {
                    // Escape clears both the selection and the text.
                    this.SelectedIndex = -1;
                    this.Text = ""; 
                }
                else if ((e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete))
                {
                    if (this.Text.Length > 0)
                    {
                        int startIndex = SelectionStart;
                        int length = SelectionLength;
                        // Delete with no selection removes one character at the caret: "ABCD" with
                        // the caret at 1 gives "ACD" in selBack.
                        if (e.KeyCode == Keys.Delete && startIndex < this.Text.Length)
                        {
                            if (length == 0)
                                length = 1;
                            selBack = this.Text.Remove(startIndex, length);
                        }
                        else if (e.KeyCode == Keys.Back && startIndex > 0)
                        {
                            if (length == 0)
                            {
                                length = 1;
                            }
                            if (length == 1)
                            {
                                startIndex -= 1;
                                selStart -= 1;
                            }
                            selBack = this.Text.Remove(startIndex, length);
                        }
                    }
                }
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
        } 

        /// <summary>
        /// Acts only when a DataTable is bound. A failure clears the selection.
        /// </summary>
        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            try
            { 
                if (DataSource is System.Data.DataTable)
                {
                    DataTable dt = (DataTable)DataSource;

                    // After a deletion the search text is restored and the method returns early,
                    // so closing the list does not pick a row. With no rows, the selection is also
                    // cleared.
                    if (this.selChar == Keys.Delete || this.selChar == Keys.Back)
                    {
                        if (this.Items.Count == 0)
                            this.SelectedIndex = -1; 
                        this.Text = selText; 
                        return;
                    }

                    if (this.selChar == Keys.Enter)
                    {
                        if (this.Items.Count > 0)
                            this.SelectedIndex = 0;

                    }
                    // Restores the row remembered at open or on Enter, then zeroes selIndex so it
                    // is used only once.
                    if (selIndex > 0 && selIndex < this.Items.Count)
                    {
                        this.SelectedIndex = selIndex;
                        selIndex = 0;
                    }

                    // The selected value is reassigned, the text is selected, and Tag receives the
                    // matching DataRow when the index is within the table's rows.
                    object value = this.SelectedValue;
                    if (value != null  )
                    {   
                        this.SelectedValue = value;
                        SelectAll();
                        if (this.SelectedIndex >=0 && this.SelectedIndex < dt.Rows.Count)
                            this.Tag = dt.Rows[this.SelectedIndex];
                    }

                    // A PanelEx parent is notified through ClearCascade whenever the list closes
                    // on a bound table.
                    if (this.Parent is Normetro.Frame.Common.PanelEx)
                        ((PanelEx)this.Parent).ClearCascade(this);
                }



            }
            catch (Exception ex)
            {
                this.SelectedIndex = -1;
                ex.ToString();
            }
        }


        protected override void OnTextUpdate(EventArgs e)
        {
            base.OnTextUpdate(e);
            // For Delete, the text box's edit is replaced by selBack and the caret by selStart.
            if (selChar == Keys.Back || selChar == Keys.Delete)
            {
                this.Text = selBack;
                this.SelectionStart = selStart;
            }
            // When C.ForeignTable.DispKeyCol has the Letter permission, the query text is
            // upper-cased and passed through Func.ToDBC; otherwise it is used as typed.
            if (C.ForeignTable.DispKeyCol != null && C.ForeignTable.DispKeyCol.HasPermis(PermisType.Letter))
                this._text = Func.ToDBC(this.Text.ToUpper());
            else
                this._text = this.Text;

            // restart timer
            if (this.timer1 != null)
                this.timer1.Enabled = false;
            // Typing "abc" quickly creates three timers. The first two are disabled, so only the
            // last fires, 250 ms after "c". Timers repeat by default, which is why the handler
            // disables its timer on the first tick.
            timer1 = new System.Timers.Timer();
            this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(timer1_Elapsed);
            this.timer1.Interval = 250; // <- wait 250ms while user maybe types more characters before processing starts
            this.timer1.Enabled = true;

        }
        /// <summary>
        /// Updates the dropdown list to contain the current textbox contents.
        /// list may well be empty.
        /// </summary>
        void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a pool thread. The Enabled check skips timers that a newer keystroke
            // has disabled, and Invoke runs the load on the UI thread because it touches the
            // control.
            if (!this.IsDisposed)
                if (System.Threading.Thread.CurrentThread.IsBackground)
                {
                    System.Timers.Timer t = (System.Timers.Timer)sender;
                    if (t.Enabled)
                    {
                        t.Enabled = false;
                        LoadDataHandler handler = new LoadDataHandler(OnTextUpdateImp);
                        this.Invoke(handler);
                    }
                }
        }

        /// <summary>
        /// After the load, the selection is cleared and the list opened, then the typed text is
        /// restored because binding replaced it. The caret goes to the end of the text, or back to
        /// selStart after a Delete.
        /// </summary>
        void OnTextUpdateImp()
        {
            try
            {
                System.Diagnostics.Debug.WriteLine("OnTextUpdateImp");
                LoadData(this._text);
                this.SelectedIndex = -1; // as in LoadFirst: a click on the first row is then a change
                if (!DroppedDown)
                    DroppedDown = true;
                // selText keeps the text that OnDropDownClosed puts back after a Delete.
                this.Text = this.selText = _text;
                if (selChar == Keys.Back || selChar == Keys.Delete)
                {
                    this.Text = selBack;
                    this.SelectionStart = selStart;
                }
                else
                    this.SelectionStart = _text.Length;
            }
            catch (System.Exception ex)
            {
                Func.UI.ShowWarning(ex);
            }
        }

        /// <summary>
        /// base is not called, so KeyPress handlers attached to the control are not raised. Any key
        /// marks the box as typed-into and opens the list when AutoDropdown is set.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            this._Press2Drop = true;
            this.DroppedDown = this._AutoDropdown;
        }

        protected override void OnSelectedValueChanged(EventArgs e)
        {
            base.OnSelectedValueChanged(e);
        }

        /// <summary>
        /// Finds the ValueMember column again whenever ValueMember changes.
        /// </summary>
        protected override void OnValueMemberChanged(EventArgs e)
        {
            base.OnValueMemberChanged(e);
            InitializeValueMemberColumn();
        }

        /// <summary>
        /// With no explicit names, it takes every property of the bound items in order, such as the
        /// DataTable's columns. Missing widths are padded with the default and the total is summed.
        /// For three columns and ColumnWidths "100", the widths become 100, 75, 75 and the total
        /// 250.
        /// </summary>
        private void InitializeColumns()
        {
            if (this.DataSource == null) return;
            if (!(Convert.ToBoolean(_ColumnNameString.Length))) {
                System.ComponentModel.PropertyDescriptorCollection pdc = this.DataManager.GetItemProperties();
                _TotalWidth = 0;
                _ColumnNames.Clear();
                for (int i = 0; (i < pdc.Count); i++) {
                    _ColumnNames.Add(pdc[i].Name);
                    if ((!(i < _ColumnWidths.Count))) {
                        _ColumnWidths.Add(_ColumnWidthDefault);
                    }
                    _TotalWidth = (_TotalWidth + _ColumnWidths[i]);
                }
            } else {
                _TotalWidth = 0;
                for (int i = 0; (i < _ColumnNames.Count); i++) {
                    if ((!(i < _ColumnWidths.Count))) {
                        _ColumnWidths.Add(_ColumnWidthDefault);
                    }
                    _TotalWidth = (_TotalWidth + _ColumnWidths[i]);
                }
            }
        }

        /// <summary>
        /// The comparison ignores case and uses the current UI culture.
        /// </summary>
        private void InitializeValueMemberColumn()
        {
            int i = 0;
            foreach (string col in _ColumnNames) {
                if ((string.Compare(col, this.ValueMember, true, CultureInfo.CurrentUICulture) == 0)) {
                    _ValueMemberColumnIndex = i;
                    break;
                }
                i = (i + 1);
            }
        }

    }

    /// <summary>
    /// A non-editable drop-down list combo box with a 13-point font.
    /// </summary>
    public class ComboBoxFlat : ComboBox
    {
        public ComboBoxFlat()
        {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Font = new System.Drawing.Font(this.Font.Name, 13);
        }
    }
}
