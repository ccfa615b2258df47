// Stand-in for the legacy account service that 001's LegacyService calls, answering from the
// accounts in data.json with Basic credentials: GET GetAccountID gives the signed-in account's
// GUID; GET GetAccountOptions?accountId=… gives that account's "accountOptions" (the signed-in
// account's own only: 403 for another, 404 when it has none).
using System;
using System.Net;

namespace ServiceStub
{
    public static class LegacyStub
    {
        public static void Handle(HttpListenerContext context, string path)
        {
            var credentials = Program.BasicCredentials(context.Request);
            var account = Program.CheckCredentials(credentials.Item1, credentials.Item2);
            if (account == null)
            {
                Program.Reply(context, 401, "text/plain", "Wrong user name or password");
                return;
            }
            switch (path)
            {
                case "GetAccountID":
                    Program.Reply(context, 200, "application/json", "\"" + (string)account["userGuid"] + "\"");
                    break;
                case "GetAccountOptions":
                    Guid accountId;
                    if (!Guid.TryParse(context.Request.QueryString["accountId"], out accountId) || accountId != Guid.Parse((string)account["userGuid"]))
                        Program.Reply(context, 403, "text/plain", "Not this user's account");
                    else if (account["accountOptions"] == null)
                        Program.Reply(context, 404, "text/plain", "The account has no options");
                    else
                        Program.Reply(context, 200, "application/json", account["accountOptions"].ToString());
                    break;
                default:
                    Program.Reply(context, 404, "text/plain", "No such method: " + path);
                    break;
            }
        }
    }
}
