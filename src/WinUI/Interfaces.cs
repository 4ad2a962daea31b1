/*
 * Declares completion delegates that pass RunWorkerCompletedEventArgs to a handler. It also
 * declares interfaces IPosBack, IPosCard, ISubItem and ISubTable, and the POSInputType enum with
 * values 1 and 2.
 */
using System.ComponentModel;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// Same shape as EventCompleted, plus a FormBase argument, so the handler also receives a form.
    /// </summary>
    public delegate void DoEventCompleted(object sender, RunWorkerCompletedEventArgs args, FormBase frm);

    public delegate void EventCompleted(object sender, RunWorkerCompletedEventArgs args);

    public interface IPosBack
    {
        string Invoke(string id, string type);
    }

    public interface IPosCard
    {
        void SetPrice(decimal amt);

        void SetPosPay(PosPay pay);

        void SetPassword(bool isPass);

        decimal GetPrice();

        string GetDocNo();

        bool GetSubmit();

        bool GetVerify(decimal amt, string docNo);

        bool GetVerifyRefund(decimal amt, string docNo);
    }

    public interface ISubItem
    {
        bool OnSave();
    }

    public interface ISubTable
    {
        void OnLoadSub(SubTable sub);
    }

    public enum POSInputType
    {
        VIP = 1,
        Emp = 2
    }
}
