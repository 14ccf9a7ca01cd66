// Stand-in for Microsoft.Phone.Tasks and Microsoft.Phone.Info (phone platform): launchers that
// open a system screen are printed, as no system screens exist here.
using System;

namespace Microsoft.Phone.Tasks
{
    public enum ConnectionSettingsType
    {
        WiFi,
        Bluetooth,
        Cellular,
        AirplaneMode
    }

    /// <summary>Opens the phone's connection settings: prints "[task] connection settings TYPE".</summary>
    public sealed class ConnectionSettingsTask
    {
        public ConnectionSettingsType ConnectionSettingsType { get; set; }

        public void Show()
        {
            Console.WriteLine("[task] connection settings " + ConnectionSettingsType);
        }
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>Device facts (namespace imported by the app, nothing of it used).</summary>
    public static class DeviceStatus
    {
    }
}
