using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.IO;
using System.Xml;
using MineTro.Common;
using MineTro.Utils.Web;

namespace MineTro.Subscription
{
    public class LoginException : Exception
    {
        public LoginException(string msg)
            : base(msg)
        {
        }
    }

    public class APIs
    {
        private const string BaseURL = "https://www.vendor.example/api/";
        private const string CLIENT_OS_IDENTIFIER = "win-desktop";

        private static string ParamsToPostContent(IEnumerable<APIParam> pars)
        {
            StringBuilder sb = new StringBuilder();
            foreach (APIParam p in pars)
            {
                if (p == null)
                    continue;
                sb.AppendFormat("{0}={1}&", p.Key, HttpUtility.UrlEncode(p.Value));
            }
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        static string GetBytesHexString(byte[] bs)
        {
            return BitConverter.ToString(bs).Replace("-", "");
        }

        private static string MakeRequest(string path, params APIParam[] pars)
        {
            return SendRequest(path, pars);
        }

        private static string SendRequest(string path, APIParam[] pars)
        {
            var fullURL = string.Format("{0}{1}", ConfigurationManager.AppSettings["SubscriptionApiUrl"] ?? BaseURL, path);
            var content = ParamsToPostContent(pars);

            var data = Encoding.ASCII.GetBytes(content);

            var resp = NetworkHelper.PerformNetworkAccessWithProxyAuthentication
            (
                cred =>
                {
                    var req = WebRequest.Create(new Uri(fullURL)) as HttpWebRequest;
                    if (req == null)
                        throw new Exception("Failed to create HTTP request");

                    if (cred != null)
                    {
                        req.Proxy.Credentials = cred;
                    }
                    else
                    {
                        req.UseDefaultCredentials = true;
                    }
                    req.Method = "POST";
                    req.Timeout = 15000;
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = data.Length;

                    var stream = req.GetRequestStream();
                    stream.Write(data, 0, data.Length);
                    stream.Close();

                    return new StreamReader(req.GetResponse().GetResponseStream()).ReadToEnd();
                }, new Uri(fullURL)
            ) as string;

            return resp.Trim(); 
        }

        public static SubscriptionStatus login(string userName, string hashedPassword, string token=null)
        {
            var pars = new List<APIParam>();
            pars.Add(new APIParam("username", userName));
            pars.Add(new APIParam("password", hashedPassword));
            pars.Add(new APIParam("os", CLIENT_OS_IDENTIFIER));
            if (!string.IsNullOrEmpty(token))
                pars.Add(new APIParam("token", token));

            var resp = SendRequest("login.asmx", pars.ToArray());

            var dom = new XmlDocument();
            try
            {
                dom.LoadXml(resp);

                var errNo = int.Parse(dom.DocumentElement.SelectSingleNode("err-no").InnerText);
                if (errNo != 0)
                {
                    throw new LoginException(dom.DocumentElement.SelectSingleNode("err-message").InnerText);
                }
                else
                {
                    return new SubscriptionStatus(dom.DocumentElement, hashedPassword);
                }
            }
            catch (LoginException)
            {
                throw;
            }
            catch(Exception e)
            {
                throw new ApplicationException("Failed to parse xml received from server", e);
            }
        }

        internal static void NotifyLogout(string token)
        {
            var path = "logout.asmx";
            MakeRequest(path, new APIParam("token", token));
        }
    }

    public class APIParam
    {
        private string _key;
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        private string _val;
        public string Value
        {
            get { return _val; }
            set { _val = value; }
        }

        public APIParam(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        public override string ToString()
        {
            return string.Format("{0}={1}", Key, Value);
        }
    }
}
