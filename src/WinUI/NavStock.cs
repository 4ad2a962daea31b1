/*
 * Constructs the form and builds its layout through the designer partial.
 */
namespace Normetro.Frame.WinUI
{
    public partial class NavStock : FormBase
    {
        public NavStock()
        {
            // Creates the picture-box fields, so they are null until this runs.
            InitializeComponent();
        }
    }
}
