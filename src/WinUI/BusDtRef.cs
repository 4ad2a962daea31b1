/*
 * Overrides the BusDtRefRat hooks so the reference window works on plain per-SKU rows. It uses no
 * table suffix and reads stock by SKU id. Each row becomes an <R><S>sku</S><Q>qty</Q></R> element,
 * and B.IsSkuAdd2 chooses between the SKUADD2 and SKUADD scripts.
 */
using System.Data;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 明细引用（按SKU）：与 BusDtRefRat 相同的引用订单明细窗口，但读写普通明细表（无 RAT 配码表、无配码字段）。
    /// 引用的明细表为 GetBusDtRef 返回的 RealTable，库存列按 SKU 取数；确定时按 TSQL.SKUADD 把录入的数量追加到单据明细（B.T.RealTable+"DT"）。
    /// </summary>
    public class BusDtRef : BusDtRefRat
    {
        public BusDtRef()
        {
            Text = "明细引用";
        }

        protected override string RefSuffix
        {
            get { return ""; }
        }

        protected override string StockExpr(int storeId)
        {
            return "GetSkuQty(" + storeId + ",BUSDTREF.SKUID)";
        }

        protected override string XmlRow(DataRow row, object qty)
        {
            return string.Format("<R><S>{0}</S><Q>{1}</Q></R>", row["SKUID"], qty);
        }

        protected override string AddCmd(Table T)
        {
            return string.Format(B.IsSkuAdd2 ? TSQL.SKUADD2 : TSQL.SKUADD, T.RealTable, CID, B._ItemId, T.ExecSaved(1), T.ExecSaved(0), B.ExecSaved(),
                T.ColSkuId, T.ColQty, "", UserId);
        }
    }
}
