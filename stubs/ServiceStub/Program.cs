// Stand-in for the product's web services (account info API, player access and legacy account
// services, media web service, logging service), for runs and tests on this machine. It listens
// on 127.0.0.1 at the port given as its argument and answers from data.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ServiceStub
{
    public static class Program
    {
        /// <summary>
        /// The stub's data: "accounts" is shared by every service; each service may keep more.
        /// </summary>
        public static JObject Data;

        /// <summary>
        /// First path segment of the request (the service's base URL) → its handler, which gets
        /// the context and the rest of the path.
        /// </summary>
        static readonly Dictionary<string, Action<HttpListenerContext, string>> Services =
            new Dictionary<string, Action<HttpListenerContext, string>>
            {
                { "media", MediaService.Handle },
                { "accountinfo", AccountInfoApi.Handle },
                { "playeraccess", PlayerAccessStub.Handle },
                { "legacy", LegacyStub.Handle },
                { "logging", LoggingService.Handle },
            };

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"ServiceStub listening on http://127.0.0.1:{port}/");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                var slash = path.IndexOf('/');
                var service = slash < 0 ? path : path.Substring(0, slash);
                Action<HttpListenerContext, string> handler;
                if (Services.TryGetValue(service, out handler))
                {
                    handler(context, slash < 0 ? "" : path.Substring(slash + 1));
                }
                else
                {
                    Reply(context, 404, "text/plain", "No such service: " + service);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try { Reply(context, 500, "text/plain", ex.Message); } catch { }
            }
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public static IEnumerable<JObject> Accounts => Data["accounts"].Children<JObject>();

        public static JObject FindAccountByName(string userName) =>
            Accounts.FirstOrDefault(a => string.Equals((string)a["userName"], userName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The account whose user name and password these are, or null. The password may come
        /// plain, encrypted as AccountInfo.EncryptPassword does, or as the staff login's MD5
        /// (SolnelorEyeLogin.Md5Encode).
        /// </summary>
        public static JObject CheckCredentials(string userName, string password)
        {
            var account = FindAccountByName(userName);
            if (account == null)
                return null;
            var plain = (string)account["password"];
            return password == plain || password == AccountInfoLibrary.AccountInfo.EncryptPassword(plain)
                || password == SolnelorEyeLoginSDK.SolnelorEyeLogin.Md5Encode(plain) ? account : null;
        }

        /// <summary>
        /// The user name and password of a Basic Authorization header, or nulls.
        /// </summary>
        public static Tuple<string, string> BasicCredentials(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return Tuple.Create<string, string>(null, null);
            var text = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            var colon = text.IndexOf(':');
            return colon < 0 ? Tuple.Create(text, (string)null) : Tuple.Create(text.Substring(0, colon), text.Substring(colon + 1));
        }
    }
}
