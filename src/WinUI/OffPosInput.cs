/*
 * Adapts the POS input dialog to the offline till. Nothing is preloaded, and typed staff numbers
 * join the list as they are entered. VIP numbers and chosen staff go straight to OffPosMain's
 * current sale.
 */
using System;
using System.Collections.Generic;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 单机 POS 输入框：本地库没有 VIP 和营业员资料，VIP 直接记卡号，营业员输入编号后加入列表再选择。
    /// 结果写入 OffPosMain 的本地零售单。
    /// </summary>
    public class OffPosInput : PosInput
    {
        public OffPosInput(POSInputType type) : base(type)
        {
            Name = "OffPosInput";
        }

        /// <summary>没有本地营业员表：列表只保留本次输入过的编号</summary>
        protected override void LoadList()
        {
        }

        /// <summary>输入的编号不在列表中时加入列表，并选中</summary>
        protected override void FindItem(string text)
        {
            for (int i = 0; i < dtInput.Rows.Count; i++)
            {
                // Matching ignores case, so a01 selects an existing A01.
                if (text.Equals(Func.ConvertStr(dtInput.Rows[i]["ID"]), StringComparison.OrdinalIgnoreCase))
                {
                    lsInput.SetSelected(i, true);
                    return;
                }
            }
            // The typed text fills both values of the new row.
            dtInput.Rows.Add(text, text);
            lsInput.SetSelected(dtInput.Rows.Count - 1, true);
        }

        protected override bool AcceptVip(string vipno)
        {
            // No lookup is made, so every VIP number is accepted.
            OffPosMain.Instance.ShowVip(vipno);
            return true;
        }

        protected override void ShowEmps(Dictionary<string, decimal> emps, string name)
        {
            OffPosMain.Instance.ShowEmp(emps, name);
        }
    }
}
