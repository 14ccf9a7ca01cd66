// Stand-in for Microsoft.Phone.Net.NetworkInformation (phone platform): one Wi-Fi interface named
// by PHONE_WIFI, connected; none when it is empty.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Wireless80211, MobileBroadbandGsm, Ethernet }

    public enum ConnectState { Disconnected, Connected }

    public sealed class NetworkInterfaceInfo
    {
        public NetworkInterfaceType InterfaceType { get; internal set; }
        public ConnectState InterfaceState { get; internal set; }
        public string InterfaceName { get; internal set; }
    }

    public sealed class NetworkInterfaceList : IEnumerable<NetworkInterfaceInfo>
    {
        readonly List<NetworkInterfaceInfo> _interfaces = new List<NetworkInterfaceInfo>();

        public NetworkInterfaceList()
        {
            // The list is fixed when it is constructed. Unlike the phone, which reports the
            // device's actual interfaces, it reflects only PHONE_WIFI as read here.
            string wifi = Environment.GetEnvironmentVariable("PHONE_WIFI");
            if (!string.IsNullOrEmpty(wifi))
            {
                _interfaces.Add(new NetworkInterfaceInfo { InterfaceType = NetworkInterfaceType.Wireless80211, InterfaceState = ConnectState.Connected, InterfaceName = wifi });
            }
        }

        public IEnumerator<NetworkInterfaceInfo> GetEnumerator()
        {
            return _interfaces.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
