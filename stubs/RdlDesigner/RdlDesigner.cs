// Stand-in for the customised fyiReporting RDL designer (a separate host program, not to be had here): a plain form
// that shows the template's RDL text for editing and raises Saved with it when 保存 is clicked.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace fyiReporting.RdlDesign
{
    public class RdlDesigner : Form
    {
        /// <summary>Called with the template id and the edited RDL; returns whether the save succeeded.</summary>
        public delegate bool SavedEventHandler(object sender, int tempid, string rdl);

        public event SavedEventHandler Saved;

        private readonly TextBox _text = new TextBox();
        private readonly Label _title = new Label();
        private int _tempId;

        public RdlDesigner()
        {
            Text = "报表设计器";
            Size = new Size(900, 650);
            StartPosition = FormStartPosition.CenterScreen;
            _text.Multiline = true;
            _text.ScrollBars = ScrollBars.Both;
            _text.WordWrap = false;
            _text.AcceptsTab = true;
            _text.Font = new Font(FontFamily.GenericMonospace, 10f);
            _text.Dock = DockStyle.Fill;
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34, Padding = new Padding(4) };
            Button save = new Button { Text = "保存", Width = 80 };
            Button close = new Button { Text = "关闭", Width = 80 };
            save.Click += (s, e) => OnSave();
            close.Click += (s, e) => Close();
            _title.AutoSize = true;
            _title.Margin = new Padding(12, 8, 0, 0);
            bar.Controls.Add(save);
            bar.Controls.Add(close);
            bar.Controls.Add(_title);
            Controls.Add(_text);
            Controls.Add(bar);
        }

        /// <summary>Opens one template: its id, the table it prints and its RDL text.</summary>
        public void CreateSingle(int tempid, string table, string rdl)
        {
            _tempId = tempid;
            _title.Text = "模板 " + tempid + "  " + table;
            _text.Text = (rdl ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            _text.SelectionStart = 0;
        }

        /// <summary>The RDL text as it is now in the editor.</summary>
        public string Rdl { get { return _text.Text; } }

        private void OnSave()
        {
            if (Saved != null) Saved(this, _tempId, _text.Text);
        }
    }
}
