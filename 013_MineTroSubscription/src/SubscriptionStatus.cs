using System.Xml;
using System;

namespace MineTro.Subscription
{   
    [Serializable()]
    public class SubscriptionStatus
    {
        public string UserName { get; set; }
        public string Token { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ID { get; set; }
        public SubscriptionType SubscriptionType { get; set; }
        public DateTime CurrentSubscriptionExpireDate { get; set; }
        public DateTime LastPaymentTime { get; set; }
        public DateTime ServerTime { get; set; }
        public SubscriptionActiveStatus ActiveStatus { get; set; }
        public string HashedPassword { get; set; }
        public DateTime UpdateTime { get; set; }

        public SubscriptionStatus()
        {
        }

        public SubscriptionStatus(XmlNode loginResult, string hashedPassword)
        {
            Token = TextOf(loginResult, "token");
            UserName = TextOf(loginResult, "username");
            FirstName = TextOf(loginResult, "first-name");
            LastName = TextOf(loginResult, "last-name");
            ID = TextOf(loginResult, "myuser-id");
            SubscriptionType = (SubscriptionType)Enum.Parse(typeof(SubscriptionType), TextOf(loginResult, "subscription-type", SubscriptionType.free.ToString()));
            ActiveStatus = (SubscriptionActiveStatus)Enum.Parse(typeof(SubscriptionActiveStatus), TextOf(loginResult, "subscription-active-status", SubscriptionActiveStatus.inactive.ToString()));
            LastPaymentTime = DateTime.Parse(TextOf(loginResult, "last-payment-time", new DateTime(2000, 1, 1).ToString()));
            ServerTime = DateTime.Parse(TextOf(loginResult, "server-time", DateTime.Now.ToString("s")));
            HashedPassword = hashedPassword;

            this.UpdateTime = DateTime.Now;
            this.CurrentSubscriptionExpireDate = DateTime.Parse("2001-01-01");
            switch (this.SubscriptionType)
            {
                case SubscriptionType.annual:
                    this.CurrentSubscriptionExpireDate = this.LastPaymentTime.AddYears(1);
                    break;

                case SubscriptionType.monthly:
                    this.CurrentSubscriptionExpireDate = this.LastPaymentTime.AddMonths(1);
                    break;

                case SubscriptionType.perpetual:
                    this.CurrentSubscriptionExpireDate = this.LastPaymentTime.AddYears(100);
                    break;
            }
        }

        private string TextOf(XmlNode node, string xpath, string def = "")
        {
            var r = node.SelectSingleNode(xpath);
            return r != null ? r.InnerText : def;
        }
    }
}
