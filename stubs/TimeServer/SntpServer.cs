// Stand-in for the public time server the app asks for network time: an SNTP responder (RFC 4330)
// on 127.0.0.1 that answers every request with this machine's clock.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TimeServer
{
    /// <summary>
    /// Answers SNTP requests on 127.0.0.1 (UDP) with server replies stamped from DateTime.UtcNow.
    /// </summary>
    public sealed class SntpServer : IDisposable
    {
        static readonly DateTime Era0 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        readonly UdpClient _udp;

        /// <summary>Binds 127.0.0.1:port (0 = any free port) and starts answering.</summary>
        public SntpServer(int port = 0)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            EndPoint = (IPEndPoint)_udp.Client.LocalEndPoint;
            Task.Run(Serve);
        }

        /// <summary>The bound address and port.</summary>
        public IPEndPoint EndPoint { get; private set; }

        /// <summary>The bound UDP port.</summary>
        public int Port
        {
            get { return EndPoint.Port; }
        }

        /// <summary>
        /// Added to this machine's clock in the replies (default zero), so a caller can play a time
        /// server whose clock differs from the phone's.
        /// </summary>
        public TimeSpan Skew { get; set; }

        async Task Serve()
        {
            while (true)
            {
                UdpReceiveResult request;
                try
                {
                    request = await _udp.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                DateTime received = DateTime.UtcNow + Skew;
                byte[] q = request.Buffer;
                int mode = q.Length > 0 ? q[0] & 7 : 0;
                if (q.Length < 48 || mode != 3)
                {
                    continue;
                }
                byte[] reply = new byte[48];
                reply[0] = (byte)((q[0] & 0x38) | 4);  // no leap warning, the client's version, mode 4
                reply[1] = 1;                          // stratum 1: a primary server
                reply[2] = q[2];                       // poll, as asked
                reply[3] = unchecked((byte)-20);       // precision about 1 microsecond
                reply[9] = 1;                          // root dispersion: 1/65536 s
                reply[12] = (byte)'L';                 // reference id "LOCL"
                reply[13] = (byte)'O';
                reply[14] = (byte)'C';
                reply[15] = (byte)'L';
                Write(reply, 16, received);            // reference timestamp
                Array.Copy(q, 40, reply, 24, 8);       // originate = the client's transmit
                Write(reply, 32, received);            // receive timestamp
                Write(reply, 40, DateTime.UtcNow + Skew); // transmit timestamp
                try
                {
                    await _udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>Writes an NTP timestamp: seconds since 1900 (modulo 2^32) and a 32-bit fraction.</summary>
        static void Write(byte[] packet, int offset, DateTime utc)
        {
            long ticks = (utc - Era0).Ticks;
            ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            ulong fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
            ulong value = (seconds << 32) | fraction;
            for (int i = 7; i >= 0; i--)
            {
                packet[offset + i] = (byte)value;
                value >>= 8;
            }
        }

        public void Dispose()
        {
            _udp.Dispose();
        }
    }
}
