/*
 * Material picker that reuses the SKU picker's list, quantity box and confirm path unchanged. It
 * hides the matrix button and its separator, and appends the picked rows through TSQL.MATADD
 * instead of the SKU templates.
 */
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 物料选择录入：与 MatrixSku 相同的选择列表，列出明细表物料列(MATID)的外联表，
    /// 确定时按 TSQL.MATADD 把勾选的物料和数量追加到单据明细。没有按款式的矩阵。
    /// </summary>
    public class MatrixMat : MatrixSku
    {
        public MatrixMat()
        {
            Name = "MatrixMat";
            Text = "物料录入";
            System.Windows.Forms.ToolStrip tool = (System.Windows.Forms.ToolStrip)Controls.Find("toolAct", true)[0];
            tool.Items["btGrid"].Visible = false;
            tool.Items["spGrid"].Visible = false;
        }

        protected override string AddTemplate
        {
            get { return TSQL.MATADD; }
        }
    }
}
