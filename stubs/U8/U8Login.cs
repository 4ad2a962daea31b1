// Stand-in for Yonyou U8's COM login libraries (UFSoft.U8.Framework.Login.UI and U8Login, installed only with U8):
// the members UF.cs uses. No U8 is installed here, so every login is refused, as on a machine without U8.
using System;

namespace UFSoft.U8.Framework.Login.UI
{
    /// <summary>U8's login dialog: login(subId) shows it and sets userToken when the user logs in.</summary>
    public class clsLogin
    {
        public string userToken { get; private set; }

        public bool login(string subId)
        {
            userToken = null;
            return false;
        }
    }
}

namespace U8Login
{
    /// <summary>U8's login object for a subsystem; UfDbName is the connection of the logged-in account.</summary>
    public class clsLogin
    {
        public string UfDbName { get; private set; }

        public bool ConstructLogin(string userToken)
        {
            if (string.IsNullOrEmpty(userToken)) throw new InvalidOperationException("U8 未登录");
            UfDbName = null;
            return false;
        }

        public bool Login(string subId, object accId, object year, object user, object password, object date, object server, object serial)
        {
            UfDbName = null;
            return false;
        }
    }
}
