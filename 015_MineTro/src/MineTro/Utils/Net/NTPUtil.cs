/*
 * Connects an NTP client to the given server once, then returns its transmit timestamp as the
 * current time.
 */
using System;


namespace MineTro.Utils.Net
{
    public static class NTPUtil
    {
        public static System.DateTime GetCurrentTime( string server)
        {
            NTPClient client = new NTPClient(server);
            client.Connect(false);
            return client.TransmitTimestamp;
        }
    }
}
