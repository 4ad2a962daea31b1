using System;
using System.Data;
using System.Reflection;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;

namespace WinUI.Tests
{
    /// <summary>
    /// Tests start behind the licence check, which refuses every login: the user is made from the
    /// stand-in application server's seeded sysuser row, as CheckLogin.Login does once the licence
    /// passes, and the shared connection is pointed at that server.
    /// </summary>
    public static class Backstage
    {
        /// <summary>The stand-in server (stubs/AppServer, started by .ci/run); APPSRV_URL overrides.</summary>
        public static string Url
        {
            get { return Environment.GetEnvironmentVariable("APPSRV_URL") ?? "127.0.0.1:18080"; }
        }

        /// <summary>The seeded user's token (stubs/AppServer/seed.sql).</summary>
        public const string Token = "appsrv-token-000001-000";

        public static void SignIn(int userId = 1)
        {
            // Program.Main sets 50 for one run of the client. Mono's PictureBox.LoadAsync keeps its connection when the
            // form closes before the picture arrives, and a test run is one process for every test, so it takes more.
            // The server's ServicePoint keeps the limit it was made with, and tests that log in without this (OfflineTests)
            // make it with the default of 2: once two are kept, every request times out in GetRequestStream.
            System.Net.ServicePointManager.DefaultConnectionLimit = 1000;
            System.Net.ServicePointManager.FindServicePoint(new Uri("http://" + Url + "/")).ConnectionLimit = 1000;
            FormBase ui = new FormBase();
            ui.DB.SetPostUrl(Url);
            ui.DB.TOKEN = Token;
            DataRow row = ui.DB.ExecuteDataRowStr("select * from sysuser where id=:1", userId);
            FormBase.User = new User(row);
            FormBase.User.Url = Url;
            ui.DB.TOKEN = FormBase.User.Token;
            Func.InitTradition(FormBase.User);
            Func.UI = ui;
            // The program has one main window per run: a test gets a new one when the last test closed its own.
            FieldInfo main = typeof(FormMain).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            FormMain old = (FormMain)main.GetValue(null);
            if (old != null && (old.IsDisposed || !old.Visible))
            {
                if (!old.IsDisposed) old.Dispose();
                main.SetValue(null, null);
            }
        }
    }
}
