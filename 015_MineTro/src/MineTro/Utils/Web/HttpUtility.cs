using System.Net;

namespace MineTro.Utils.Web
{
    /// <summary>
    /// URL encoding of form and query values.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }

        public static string UrlDecode(string value)
        {
            return WebUtility.UrlDecode(value);
        }
    }
}
