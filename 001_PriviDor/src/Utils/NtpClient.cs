using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PriviDor.Utils
{
    /// <summary>
    /// Asks a network time server (SNTP) for the time, to tell how far the phone's clock is off.
    /// </summary>
    public class NtpClient : IDisposable
    {
        private const string NTPSERVER_KEY = "ntpServer";
        private const string DEFAULT_SERVER = "time.windows.com";
        private const int NTP_PORT = 123;
        private const int TIMEOUT_MS = 5000;
        private static readonly DateTime _ntpEra0 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime _ntpEra1 = _ntpEra0.AddSeconds(4294967296.0);

        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        /// <summary>
        /// Queries the server named by the setting "ntpServer" ("host" or "host:port"; the public
        /// server when absent) and calls back, on a worker thread, with the clock offset in whole
        /// seconds and whether the server answered. The offset is network time minus the phone's
        /// time, so it is positive when the phone's clock is behind. With no answer within 5
        /// seconds the callback gets (0, false). Nothing is called back after Dispose.
        /// </summary>
        public void GetTimeDelta(Action<long, bool> callback)
        {
            string server = DEFAULT_SERVER;
            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains(NTPSERVER_KEY))
                server = settings[NTPSERVER_KEY] as string ?? DEFAULT_SERVER;

            CancellationToken token = _cancel.Token;
            Task.Run(async () =>
            {
                long delta = 0;
                bool answered = false;
                try
                {
                    double offset = await QueryAsync(server, token);
                    delta = (long)Math.Round(offset);
                    answered = true;
                }
                catch (Exception) { /* no answer */ }

                if (!token.IsCancellationRequested)
                    callback(delta, answered);
            });
        }

        /// <summary>
        /// One SNTP exchange; returns ((T2 - T1) + (T3 - T4)) / 2 in seconds (RFC 4330).
        /// </summary>
        private static async Task<double> QueryAsync(string server, CancellationToken token)
        {
            string host = server;
            int port = NTP_PORT;
            int colon = server.LastIndexOf(':');
            if (colon > 0 && server.IndexOf(':') == colon)
            {
                host = server.Substring(0, colon);
                port = int.Parse(server.Substring(colon + 1));
            }

            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(TIMEOUT_MS);
                IPAddress[] addresses = await Dns.GetHostAddressesAsync(host, timeout.Token);
                IPAddress address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];

                using (var udp = new UdpClient(address.AddressFamily))
                {
                    udp.Connect(address, port);

                    byte[] request = new byte[48];
                    request[0] = 0x1B; // no leap warning, version 3, mode 3 (client)
                    DateTime t1 = DateTime.UtcNow;
                    WriteTimestamp(request, 40, t1);
                    await udp.SendAsync(request, timeout.Token);

                    while (true)
                    {
                        UdpReceiveResult received = await udp.ReceiveAsync(timeout.Token);
                        DateTime t4 = DateTime.UtcNow;
                        byte[] reply = received.Buffer;

                        // Only a server reply to this very request counts.
                        if (reply.Length < 48 || (reply[0] & 7) != 4 || reply[1] == 0 ||
                            !reply.Skip(24).Take(8).SequenceEqual(request.Skip(40).Take(8)))
                            continue;

                        DateTime t2 = ReadTimestamp(reply, 32);
                        DateTime t3 = ReadTimestamp(reply, 40);
                        return ((t2 - t1).TotalSeconds + (t3 - t4).TotalSeconds) / 2;
                    }
                }
            }
        }

        private static void WriteTimestamp(byte[] packet, int offset, DateTime utc)
        {
            ulong ticks = (ulong)(utc - (utc >= _ntpEra1 ? _ntpEra1 : _ntpEra0)).Ticks;
            ulong perSecond = (ulong)TimeSpan.TicksPerSecond;
            ulong value = (ticks / perSecond << 32) | (ticks % perSecond << 32) / perSecond;
            for (int i = 7; i >= 0; i--)
            {
                packet[offset + i] = (byte)value;
                value >>= 8;
            }
        }

        /// <summary>
        /// Seconds with the top bit clear are read as the era that starts in 2036 (RFC 4330 §3).
        /// </summary>
        private static DateTime ReadTimestamp(byte[] packet, int offset)
        {
            ulong value = 0;
            for (int i = 0; i < 8; i++)
                value = (value << 8) | packet[offset + i];

            ulong seconds = value >> 32;
            ulong fraction = value & 0xFFFFFFFFUL;
            DateTime era = (seconds & 0x80000000UL) != 0 ? _ntpEra0 : _ntpEra1;
            return era.AddTicks((long)seconds * TimeSpan.TicksPerSecond +
                (long)(fraction * (ulong)TimeSpan.TicksPerSecond >> 32));
        }

        public void Dispose()
        {
            _cancel.Cancel();
        }
    }
}
