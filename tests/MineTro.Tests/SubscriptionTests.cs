using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;
using MineTro.Subscription;
using SignInService;
using Xunit;

namespace MineTro.Tests
{
    // SubscriptionMgr.Login(user, password) runs APIs.login inside a WPF progress window, which Mono
    // can't load; these tests take the steps around it: APIs.login, then SaveStatus with its result.
    // Each step runs in a fresh AppDomain, as a new start of the program does: its config points the
    // SubscriptionApiUrl setting at this machine, and SubscriptionMgr reads the cached status anew.
    public class SubscriptionTests
    {
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string ApiUrl()
        {
            return string.Format("http://127.0.0.1:{0}/api/", FreePort());
        }

        // Runs the step in a new domain whose setting points at apiUrl; returns what it left under key.
        static object RunProgram(string apiUrl, CrossAppDomainDelegate step, string key)
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration><appSettings><add key=\"SubscriptionApiUrl\" value=\"" + apiUrl + "\"/></appSettings></configuration>");
            var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(SubscriptionTests).Assembly.Location), ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("MineTro", null, setup);
            try
            {
                domain.DoCallBack(step);
                return domain.GetData(key);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        static void Save(SubscriptionStatus status)
        {
            typeof(SubscriptionMgr).GetMethod("SaveStatus", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { status });
        }

        static void SignIn()
        {
            Save(APIs.login("user@example.com", "0123456789abcdef"));
            AppDomain.CurrentDomain.SetData("signedIn", SubscriptionMgr.LatestSubscriptionStatus.SubscriptionType + " " +
                SubscriptionMgr.IsLiteUser() + " " + SubscriptionMgr.LatestSubscriptionStatus.Token);
        }

        static void StartOffline()
        {
            string answer = SubscriptionMgr.LatestSubscriptionStatus.Token;
            try
            {
                APIs.login("user@example.com", "0123456789abcdef");
            }
            catch (WebException)
            {
                answer += " WebException";
            }
            AppDomain.CurrentDomain.SetData("offline", answer);
        }

        static void Forget()
        {
            Save(null);
        }

        [Fact]
        public void LoginAgainstStandInLeavesUserLiteAndCachesStatus()
        {
            string url = ApiUrl();
            try
            {
                string[] signedIn;
                using (new SignInServer(url))
                    signedIn = ((string)RunProgram(url, SignIn, "signedIn")).Split(' ');
                Assert.Equal("free", signedIn[0]);
                Assert.Equal("True", signedIn[1]);

                // A network failure at the next start still finds the cached status, which Login passes.
                Assert.Equal(signedIn[2] + " WebException", RunProgram(url, StartOffline, "offline"));
            }
            finally
            {
                RunProgram(url, Forget, "");
            }
        }

        static void CheckPaidRules()
        {
            var doc = new XmlDocument();
            string answer = "";
            foreach (int monthsAgo in new[] { 1, 24 })
            {
                doc.LoadXml("<result><subscription-type>annual</subscription-type><subscription-active-status>active</subscription-active-status><last-payment-time>" +
                    DateTime.Now.AddMonths(-monthsAgo).ToString("s") + "</last-payment-time></result>");
                Save(new SubscriptionStatus(doc.DocumentElement, "0123456789abcdef"));
                answer += SubscriptionMgr.IsLiteUser() + " " + SubscriptionMgr.IsExpired() + " ";
            }
            Save(null);
            AppDomain.CurrentDomain.SetData("paid", answer);
        }

        [Fact]
        public void PaidSubscriptionIsFullUntilItExpires()
        {
            Assert.Equal("False False True True ", RunProgram(ApiUrl(), CheckPaidRules, "paid"));
        }
    }
}
