// Stand-in for the CheckBoxComboBox control (PresentationControls, CodeProject sample; no package):
// a ComboBox whose drop-down lists the items with check boxes. The Text is the comma-joined list of
// checked item texts (no spaces, as Status.GetValue in the callers splits on ',' only); assigning
// Text checks the items named in it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PresentationControls
{
    public class CheckBoxComboBox : ComboBox
    {
        private readonly CheckedListBox _list;
        private readonly ToolStripDropDown _popup;
        private bool _syncing;

        public CheckBoxComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDown;
            _list = new CheckedListBox();
            _list.CheckOnClick = true;
            _list.BorderStyle = BorderStyle.None;
            _list.ItemCheck += List_ItemCheck;
            ToolStripControlHost host = new ToolStripControlHost(_list);
            host.Margin = Padding.Empty;
            host.Padding = Padding.Empty;
            host.AutoSize = false;
            _popup = new ToolStripDropDown();
            _popup.Padding = Padding.Empty;
            _popup.Items.Add(host);
            _popup.Closed += (s, e) => SelectAll();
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
            int rows = Math.Max(1, Math.Min(Items.Count, MaxDropDownItems));
            _list.Width = Math.Max(Width, DropDownWidth);
            _list.Height = rows * _list.ItemHeight + 4;
            _popup.Items[0].Size = _list.Size;
            _popup.Show(this, 0, Height);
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
            if (disposing) _popup.Dispose();
            base.Dispose(disposing);
        }
    }
}
