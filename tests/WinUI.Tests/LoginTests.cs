/*
 * Runs the login window through a scripted sequence of clicks and typed values against an
 * ApiListener. The listener's Reply chooses the answer for each posted request, and it records the
 * requests so Find can return one afterwards. The script alternates actions with ThenMessage
 * steps, one per expected message box. After Run returns, the test checks the collected messages,
 * the dialog result, and the fields of the recorded CheckLogin request.
 */
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using Xunit;

namespace WinUI.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// The login window as Program.RunPC opens it: the required fields are checked in order, then
        /// 登录 posts CheckLogin to &lt;Url&gt;/API.ashx and shows the server's refusal.
        /// </summary>
        [Fact]
        public void LoginChecksFieldsThenPostsCheckLoginAndShowsRefusal()
        {
            using (ApiListener api = new ApiListener())
            {
                // Only CheckLogin is refused, with the text expected as the third message. Every
                // other query gets a success, so requests made before the login click do not fail.
                api.Reply = r => (string)r["query"] == "CheckLogin"
                    ? (object)new { success = false, error = "用户名或密码错误！", scale = "", data = new { } }
                    : new { success = true, error = "", scale = "1", data = new { } };
                // Url and Company are blanked so the first click stops at the server-and-company
                // check, whatever earlier settings were stored.
                FormBase.SetAppSet("Url", "");
                FormBase.SetAppSet("Company", "");
                CheckLogin login = new CheckLogin();
                login.Tag = new string[0];
                UiScript ui = new UiScript();
                Button btLogin = null, btSys = null;
                ui.Then(() => login.Visible)
                  .Then(() => { btLogin = UiScript.Find<Button>(login, "btLogin"); btSys = UiScript.Find<Button>(login, "btSys"); btLogin.PerformClick(); })
                  .ThenMessage()
                  .Then(() =>
                  {
                      UiScript.Find<TextBox>(login, "txUrl").Text = api.Url;
                      UiScript.Find<TextBox>(login, "txCompany").Text = "160101";
                      // btSys is clicked once server and company are filled in. The user box is
                      // then emptied so the next login click stops at the user check instead of
                      // posting.
                      btSys.PerformClick();
                      UiScript.Find<TextBox>(login, "txUser").Text = "";
                      btLogin.PerformClick();
                  })
                  .ThenMessage()
                  .Then(() =>
                  {
                      UiScript.Find<TextBox>(login, "txUser").Text = "000";
                      UiScript.Find<TextBox>(login, "txPass").Text = "abc";
                      // This third click passes both field checks and is the only one that posts
                      // CheckLogin.
                      btLogin.PerformClick();
                  })
                  .ThenMessage()
                  .Then(() => login.Close());
                ui.Run(() => login.Open());

                // The order of this array follows the order of the three ThenMessage steps in the
                // script.
                Assert.Equal(new[] { "请先填写服务器和公司！", "请先填写用户！", "用户名或密码错误！" }, ui.Messages.ToArray());
                // Because the server refused, the window must not close with OK.
                Assert.NotEqual(DialogResult.OK, login.DialogResult);
                JObject req = api.Find("CheckLogin");
                Assert.Equal("/app/API.ashx", (string)req["path"]);
                Assert.Equal("ExecuteDataSet", (string)req["type"]);
                // args[0] is the company and args[1] is the user, exactly as typed. args[3] is not
                // checked.
                Assert.Equal("160101", (string)req["args"][0]);
                Assert.Equal("000", (string)req["args"][1]);
                // The password is sent as Func.Encrypt of the typed text, never as the text
                // itself.
                Assert.Equal(Func.Encrypt("abc"), (string)req["args"][2]);
                Assert.NotEqual("abc", (string)req["args"][2]);
                Assert.Equal("WIN", (string)req["args"][4]);
            }
        }
    }
}
