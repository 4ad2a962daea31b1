/*
 * Panel helpers for adding docked children and for setting visibility through an inverted or a
 * plain flag.
 */
using System.Windows.Forms;


namespace Normetro.Frame.WinUI
{
    public class PanelX : Panel
    {
        public void AddControl(Control ctrl)
        {
            AddControl(ctrl, ctrl.Dock);
        }

        public void AddControl(Control ctrl, DockStyle dock)
        {
            var x = ctrl.Width;
            ctrl.Dock = dock;
            Controls.Add(ctrl);
            // Moving the child to index 0 docks it last, so it takes the space left by its docked
            // siblings.
            Controls.SetChildIndex(ctrl, 0);
        }
        public bool Hidden
        {
            get { return !Visible; }
            set { Visible = !value; }
        }

        public bool VisibleBase
        {
            get { return Visible; }
            set { Visible = value; }
        }
    }
}
