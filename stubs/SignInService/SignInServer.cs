// Stand-in for the sign-in service (login.asmx and logout.asmx under the subscription API address),
// which can't be had. It serves those two calls over HTTP on this machine and always answers unpaid:
// every account signed in here gets subscription type "free" with status "inactive".
// Start: SignInService.exe [prefix], the prefix defaulting to http://127.0.0.1:8731/api/, the address
// that the SubscriptionApiUrl setting of the program points at.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace SignInService
{
    public class SignInServer : IDisposable
    {
        public const string DefaultPrefix = "http://127.0.0.1:8731/api/";

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> userIds = new Dictionary<string, string>();
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public SignInServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            using (new SignInServer(prefix))
            {
                Console.WriteLine("Sign-in service stand-in serving {0}; press Enter to stop.", prefix);
                Console.ReadLine();
            }
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            string body = new StreamReader(context.Request.InputStream, Encoding.ASCII).ReadToEnd();
            XElement answer = Answer(Path.GetFileName(context.Request.Url.AbsolutePath), HttpUtility.ParseQueryString(body));
            if (answer == null)
                context.Response.StatusCode = 404;
            else
            {
                byte[] data = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            context.Response.Close();
        }

        private XElement Answer(string call, NameValueCollection form)
        {
            lock (sessions)
            {
                if (call == "login.asmx")
                    return Login(form["username"], form["password"], form["token"]);
                if (call == "logout.asmx")
                    return sessions.Remove(form["token"] ?? "") ? Result(0, null) : Result(2, "Unknown token");
                return null;
            }
        }

        private XElement Login(string userName, string hashedPassword, string token)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(hashedPassword))
                return Result(1, "Username and password are required");

            string id;
            if (!userIds.TryGetValue(userName, out id))
                userIds[userName] = id = (userIds.Count + 1).ToString();
            string user;
            if (token == null || !sessions.TryGetValue(token, out user) || user != userName)
                token = Guid.NewGuid().ToString("N");
            sessions[token] = userName;

            XElement result = Result(0, null);
            result.Add(new XElement("token", token),
                       new XElement("username", userName),
                       new XElement("myuser-id", id),
                       new XElement("subscription-type", "free"),
                       new XElement("subscription-active-status", "inactive"),
                       new XElement("server-time", DateTime.Now.ToString("s")));
            return result;
        }

        private static XElement Result(int errorNumber, string errorMessage)
        {
            var result = new XElement("result", new XElement("err-no", errorNumber));
            if (errorMessage != null)
                result.Add(new XElement("err-message", errorMessage));
            return result;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
