/*
 * Flat button used as a check toggle: setting Checked swaps the checked or unchecked resource
 * image, which is shown to the left of the text.
 */
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.WinUI.Properties;


namespace Normetro.Frame.WinUI
{
    public class ButtonEx : Button
    {
        private bool check;

        public ButtonEx()
        {
            FlatStyle = FlatStyle.Flat;
            ImageAlign = ContentAlignment.MiddleLeft;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            // Runs the setter so a new button starts out showing the unchecked image.
            Checked = false;
        }

        public bool Checked
        {
            get { return check; }
            set
            {
                Image = value ? Resources._checked : Resources._unchecked;
                check = value;
            }
        }
    }
}
