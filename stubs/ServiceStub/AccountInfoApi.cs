// Stand-in for the account info API (008 PlayerAccountAuthorizationSDK): answers
// GET <base>GetAccountInfo?user=…&includeFeatureHistory=…&callerApplication=…&callerPurpose=…
// from the accounts in data.json.
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace ServiceStub
{
    public static class AccountInfoApi
    {
        public static void Handle(HttpListenerContext context, string path)
        {
            if (path != "GetAccountInfo")
            {
                Program.Reply(context, 404, "text/plain", "No such method: " + path);
                return;
            }
            var credentials = Program.BasicCredentials(context.Request);
            if (Program.FindAccountByName(credentials.Item1) == null)
            {
                Program.Reply(context, 404, "application/json", Error("ValidationError", $"User {credentials.Item1} not found"));
                return;
            }
            var caller = Program.CheckCredentials(credentials.Item1, credentials.Item2);
            if (caller == null)
            {
                Program.Reply(context, 401, "application/json", Error("ValidationError", "Wrong user name or password"));
                return;
            }
            // "Nothing" names the caller; anything else is a user name or a user GUID.
            var user = context.Request.QueryString["user"];
            var account = user == "Nothing" ? caller : Program.FindAccountByName(user)
                ?? Program.Accounts.FirstOrDefault(a => string.Equals((string)a["userGuid"], user, StringComparison.OrdinalIgnoreCase));
            if (account == null)
            {
                Program.Reply(context, 404, "application/json", Error("ValidationError", $"User {user} not found"));
                return;
            }
            var reply = (JObject)account.DeepClone();
            reply.Remove("password");
            Program.Reply(context, 200, "application/json", reply.ToString());
        }

        static string Error(string errorId, string message) =>
            new JObject { ["errorId"] = errorId, ["errorMessage"] = message }.ToString(Newtonsoft.Json.Formatting.None);
    }
}
