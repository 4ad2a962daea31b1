/*
 * Draws a round navigation button: a skin-coloured circle with the nav image centred on it, large
 * or small depending on BIG. A click opens the module whose ID follows the first character of the
 * control's Name, reporting any failure through the main form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI.Properties;
using System.Drawing.Drawing2D;

namespace Normetro.Frame.WinUI
{
    class PictureBoxEx : PictureBox
    {

        bool _BIG = false;
        /// <summary>
        /// Diameters of the two sizes; painting fills 69 and 41 so the circle stays inside the
        /// control.
        /// </summary>
        public const int X1 = 70;
        public const int X2 = 42;

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            Brush b = new SolidBrush(Const.SKIN);
            if (_BIG)
                g.FillEllipse(b, 0, 0, 69, 69);
            else
                g.FillEllipse(b, 0, 0, 41, 41);

            if (_BIG)
                g.DrawImage(Resources.nav, 20, 20, 30, 30);
            else
                g.DrawImage(Resources.nav, 11, 11, 20, 20);

        }

        public bool BIG
        {
            get { return _BIG; }
            set { _BIG = value; }
        }

        public override Cursor Cursor
        {
            get
            {
                // Always reports the hand cursor; the setter still stores the value on the base
                // control.
                return Cursors.Hand;
            }
            set
            {
                base.Cursor = value;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            try
            {
                // A Name of "m105" gives module ID 105; an empty Name makes Substring throw, which
                // the catch reports.
                int moduleId = Func.ConvertInt(this.Name.Substring(1));
                Normetro.Frame.WinUI.FormMain.Instance.OpenModule(moduleId);
            }
            catch (Exception ex)
            {
                Normetro.Frame.WinUI.FormMain.Instance.ShowWarning(ex);
            }
        }


    }
}
