using System.CodeDom.Compiler;

namespace Normetro.Frame.WinUI.KC
{
    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void getcompanynameCompletedEventHandler(object sender, getcompanynameCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void getversionCompletedEventHandler(object sender, getversionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void postdailysalesestimatecreateCompletedEventHandler(object sender, postdailysalesestimatecreateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void postdailysalessummary2CompletedEventHandler(object sender, postdailysalessummary2CompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void postdailysalessummaryCompletedEventHandler(object sender, postdailysalessummaryCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void postesalescreateCompletedEventHandler(object sender, postesalescreateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void postmalldailysalessummaryCompletedEventHandler(object sender, postmalldailysalessummaryCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void postsalescreateCompletedEventHandler(object sender, postsalescreateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3056.0")]
    public delegate void test_a_plus_bCompletedEventHandler(object sender, test_a_plus_bCompletedEventArgs e);
}
