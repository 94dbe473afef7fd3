using System;
using System.Net;
using System.Net.Sockets;

namespace MineTro.Utils.Net
{
    /// <summary>
    /// Asks a time server for the current time over SNTP (RFC 4330).
    /// </summary>
    public class NTPClient
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly string _server;

        public NTPClient(string server)
        {
            _server = server;
        }

        /// <summary>
        /// The server's time when it sent its answer, in local time.
        /// </summary>
        public DateTime TransmitTimestamp { get; private set; }

        /// <param name="updateSystemTime">Setting the clock of this machine is not supported; only false is accepted.</param>
        public void Connect(bool updateSystemTime)
        {
            if (updateSystemTime)
                throw new NotSupportedException("updateSystemTime");
            var request = new byte[48];
            // Leap indicator 0, version 3, mode 3 (client).
            request[0] = 0x1B;
            using (var client = new UdpClient(_server, 123))
            {
                client.Client.ReceiveTimeout = 5000;
                client.Send(request, request.Length);
                var remote = new IPEndPoint(IPAddress.Any, 0);
                var answer = client.Receive(ref remote);
                if (answer.Length < 48)
                    throw new InvalidOperationException("Invalid NTP answer.");
                ulong seconds = (ulong)answer[40] << 24 | (ulong)answer[41] << 16 | (ulong)answer[42] << 8 | answer[43];
                ulong fraction = (ulong)answer[44] << 24 | (ulong)answer[45] << 16 | (ulong)answer[46] << 8 | answer[47];
                TransmitTimestamp = Epoch.AddMilliseconds(seconds * 1000 + fraction * 1000 / 0x100000000UL).ToLocalTime();
            }
        }
    }
}
