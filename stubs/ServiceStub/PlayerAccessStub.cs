// Stand-in for the player access service that 001's PlayerAccessClient calls (the account's
// users and time zone come from the account info API). GET GetPassword?user=… with Basic
// credentials (the user and the password as saved) answers the account's password encrypted as
// AccountInfo.EncryptPassword does.
using System.Net;
using AccountInfoLibrary;

namespace ServiceStub
{
    public static class PlayerAccessStub
    {
        public static void Handle(HttpListenerContext context, string path)
        {
            if (path != "GetPassword")
            {
                Program.Reply(context, 404, "text/plain", "No such method: " + path);
                return;
            }
            var credentials = Program.BasicCredentials(context.Request);
            var account = Program.CheckCredentials(credentials.Item1, credentials.Item2);
            if (account == null)
            {
                Program.Reply(context, 401, "text/plain", "Wrong user name or password");
                return;
            }
            Program.Reply(context, 200, "text/plain", AccountInfo.EncryptPassword((string)account["password"]));
        }
    }
}
