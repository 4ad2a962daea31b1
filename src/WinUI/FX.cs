/*
 * Holds nine public string fields and no behavior; all values, numbers included, are kept as text.
 */
namespace Normetro.Frame.WinUI
{
    public class FX
    {
        public string Qty;
        public string RPrice;
        public string RAmount;
        public string FAmount;
        public string Status;
        public string OrgMId;
        public string Discount;
        public string DisId;
        public string NoPrice;
    }
}
