using System;
using System.Net;

namespace MineTro.Utils
{
    /// <summary>
    /// Runs network work with the proxy credentials of the user. The program sets the helper that
    /// asks for them at its start; until then the work runs without credentials.
    /// </summary>
    public static class NetworkUtility
    {
        public static Func<Func<NetworkCredential, object>, Uri, object> _performNetworkAccessWithProxyAuthentication;

        public static object PerformNetworkAccessWithProxyAuthentication(Func<NetworkCredential, object> worker, Uri uri)
        {
            var perform = _performNetworkAccessWithProxyAuthentication;
            return perform != null ? perform(worker, uri) : worker(null);
        }
    }
}
