// Stand-in for the phone's native DLNA runtime (namespace PlayToRT): the enums, delegates, the
// service loader and the debug log that the renderer-control library calls.
using System;

namespace PlayToRT
{
    public enum DMRState
    {
        Stopped,
        Inactive = Stopped,
        Playing,
        Active = Playing,
        Paused,
        MError = Paused,
        Transitioning,
        NoMediaPresent,
        Unknown
    }

    public enum DMRStatus { OK, Error }

    public enum DeviceEventType { DeviceAdded, DeviceRemoved }

    public enum UPnpEventType { UpnpEventDmrMute, UpnpEventDmrVolume }

    public delegate void WifiEventHandler(bool onoff);

    public delegate void DeviceEventHandler(DeviceEventType type, string udn, string name);

    public delegate void UpnpEventHandler(UPnpEventType type, int data);

    /// <summary>
    /// Loads the DLNA service; here there is no separate service to load.
    /// </summary>
    public sealed class UpnpLoaderRT
    {
        public int LoadSvc(string path)
        {
            return 0;
        }

        public int UnLoadSvc()
        {
            return 0;
        }
    }

    public static class Logs
    {
        public static void DebugPrint(string s)
        {
            Console.Error.Write(s);
        }
    }
}
