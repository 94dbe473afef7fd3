using System;
using System.Text;
using System.Diagnostics;
using System.Web;

namespace MineTro.Utils
{
  public static class EMail
  {
    #region Methods
    /// <summary>
    /// Creates a new email message using the registered mail client
    /// </summary>
    /// <param name="target">The recipient of the message</param>
    /// <param name="subject">The email subject</param>
    /// <param name="body">The email body</param>
    public static void CreateNewEMailMessage(string target, string subject, string body)
    {
      string commandText = CreateMailCommandText(target, subject, body);
      ProcessStartInfo commandInfo = new ProcessStartInfo();
      commandInfo.UseShellExecute = true;
      commandInfo.FileName = commandText;
      using (Process.Start(commandInfo))
      {
      }
    }

    private static string CreateMailCommandText(string target, string subject, string body)
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("mailto:");
      if (target != null && target.Length > 0)
      {
        stringBuilder.Append(target);
      }

      if (subject != null && subject.Length > 0)
      {
        stringBuilder.AppendFormat("?subject={0}", MailEncode(subject));
      }

      if (body != null && body.Length > 0)
      {
        stringBuilder.AppendFormat("{0}body={1}", (subject != null && subject.Length > 0) ? "&" : "?", MailEncode(body));
      }
      
      return stringBuilder.ToString();
    }

    private static string MailEncode(string str)
    {
      string pattern = "YOUSHOULDNEVERSEETHISTEXT";
      str = str.Replace("+", pattern);  // replace all + with an unknown pattern
      str = HttpUtility.UrlEncode(str);  // encode everything we got
      return str.Replace("+", "%20").Replace(pattern, "+"); // make spaces a 'space'
    }
    #endregion
  }
}
