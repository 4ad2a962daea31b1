/*
 * Configures the BusRation base view for the 铺货 mode by overriding its GetString and ShowFour
 * hooks, which set sort order, captions and flags.
 */
using System.Windows.Forms;
using Normetro.Frame.WinUI.Properties;
using Normetro.Frame.Common;
namespace Normetro.Frame.WinUI
{
    public class BusRation0 : BusRation, ISubItem//铺货
    {
        public BusRation0()
        {
        }

        protected override void GetString()
        {
            sorts = "FeeCanTake Desc,Store";
            // Index 3 goes first so index 2 still names the original third item; SORTINDEX0 must
            // fall within the remaining items.
            cbSort.Items.RemoveAt(3);
            cbSort.Items.RemoveAt(2);
            theme = "铺货";
            qtyPre = "库存";
            qtyLeft = "销售";
            chkQtyPre.Text = "显示库存";
            chkQtyLeft.Text = "显示销售";
            rationType = false;
            docWidth = 0;
            tabPage2.Text = "店仓模式";
            cbSort.SelectedIndex = SORTINDEX0;
        }

        protected override void ShowFour(bool showFour)
        {
            if (showFour)
            {
                qtyPre = "销售/库存";
                qtyLeft = "在单/在途";
            }
            else
            {
                qtyPre = "库存";
                qtyLeft = "销售";
            }
        }

        public static int SORTINDEX0 = 1;
        
    }
}
