// Stand-in for the CheckBoxComboBox control (PresentationControls, CodeProject sample; no package):
// a ComboBox whose drop-down lists the items with check boxes. The Text is the comma-joined list of
// checked item texts (no spaces, as Status.GetValue in the callers splits on ',' only); assigning
// Text checks the items named in it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PresentationControls
{
    public class CheckBoxComboBox : ComboBox, IMessageFilter
    {
        private readonly CheckedListBox _list;
        // A borderless window under the box holds the check list (Mono's ToolStripDropDown shows a hosted
        // control empty and passes it no mouse); it closes as a drop-down does: when it loses the focus,
        // when the user clicks outside it, and when the box goes away with its window.
        private readonly Form _popup;
        private bool _syncing;

        public CheckBoxComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDown;
            _list = new CheckedListBox();
            _list.CheckOnClick = true;
            _list.BorderStyle = BorderStyle.FixedSingle;
            _list.Dock = DockStyle.Fill;
            _list.ItemCheck += List_ItemCheck;
            _popup = new Form();
            _popup.FormBorderStyle = FormBorderStyle.None;
            _popup.ShowInTaskbar = false;
            _popup.StartPosition = FormStartPosition.Manual;
            _popup.Controls.Add(_list);
            _popup.Deactivate += (s, e) => ClosePopup();
        }

        private void ClosePopup()
        {
            Application.RemoveMessageFilter(this);
            if (!_popup.Visible) return;
            _popup.Hide();
            if (IsHandleCreated) SelectAll();
        }

        /// <summary>A mouse button pressed on any window but the check list closes it (Deactivate does not fire under Mono).</summary>
        public bool PreFilterMessage(ref Message m)
        {
            const int WM_LBUTTONDOWN = 0x201, WM_RBUTTONDOWN = 0x204, WM_MBUTTONDOWN = 0x207, WM_NCLBUTTONDOWN = 0xA1, WM_NCRBUTTONDOWN = 0xA4;
            if (m.Msg != WM_LBUTTONDOWN && m.Msg != WM_RBUTTONDOWN && m.Msg != WM_MBUTTONDOWN && m.Msg != WM_NCLBUTTONDOWN && m.Msg != WM_NCRBUTTONDOWN)
                return false;
            Control at = Control.FromHandle(m.HWnd);
            if (at != _popup && (at == null || !_popup.Contains(at))) ClosePopup();
            return false;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            ClosePopup();
            base.OnHandleDestroyed(e);
        }

        /// <summary>Texts of the checked items, read from Text.</summary>
        private List<string> CheckedTexts
        {
            get
            {
                List<string> names = new List<string>();
                foreach (string t in Text.Split(','))
                    if (t.Length > 0) names.Add(t);
                return names;
            }
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            // The native list is closed again and the check list is shown in its place.
            BeginInvoke(new MethodInvoker(ShowChecks));
        }

        private void ShowChecks()
        {
            DroppedDown = false;
            _syncing = true;
            try
            {
                List<string> names = CheckedTexts;
                _list.Items.Clear();
                foreach (object item in Items)
                    _list.Items.Add(item, names.Contains(GetItemText(item)));
            }
            finally { _syncing = false; }
            int rows = Math.Max(1, Math.Min(Items.Count, MaxDropDownItems)), width = Math.Max(Width, DropDownWidth);
            foreach (object item in Items) width = Math.Max(width, TextRenderer.MeasureText(GetItemText(item), _list.Font).Width + 24);
            _popup.Bounds = new System.Drawing.Rectangle(PointToScreen(new System.Drawing.Point(0, Height)),
                new System.Drawing.Size(width, rows * _list.ItemHeight + 6));
            _popup.Show(FindForm());
            Application.RemoveMessageFilter(this);
            Application.AddMessageFilter(this);
            _list.Focus();
        }

        private void List_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_syncing) return;
            // ItemCheck fires before the state changes, so the new state of e.Index is taken from e.
            List<string> names = new List<string>();
            for (int i = 0; i < _list.Items.Count; i++)
            {
                bool on = i == e.Index ? e.NewValue == CheckState.Checked : _list.GetItemChecked(i);
                if (on) names.Add(GetItemText(_list.Items[i]));
            }
            Text = string.Join(",", names.ToArray());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { ClosePopup(); _popup.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
