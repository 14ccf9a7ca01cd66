/*
 * Holds one renderer event: the device UDN, the device name and an untyped data payload, all set
 * by the constructor and exposed only through getters. The public string constants are shared
 * names for callers to pass or compare. Nothing in this class reads them or checks Data against
 * them.
 */
using System;

namespace PlayToLibrary.Interface
{
    public class DMREvent
    {
        public const string connectionProperty = "DMRConnection";
        public const string connectionErrorProperty = "DMRConnectionError";
        public const string connectionLostProperty = "DMRConnectionLost";
        public const string mediaErrorProperty = "DMRMediaError";
        public const string mediaNotSupportedProperty = "DMRMediaNotSupported";
        public const string stateProperty = "DMRState";
        public const string volumeProperty = "Volume";
        public const string muteProperty = "Mute";
        public const string mediaPositionProperty = "MediaPositionInSecs";
        public const string supportedActionsProperty = "SupportedActions";
        public const string wifiOff = "wifiOff";
        public const string wifiOn = "wifiOn";
        public const string serviceCrashed = "serviceCrashed";

        public DMREvent(string deviceUdn, string deviceName, Object data)
        {
            _deviceUdn = deviceUdn;
            _deviceName = deviceName;
            this.data = data;
        }

        private string _deviceUdn;
        public string DeviceUdn { get { return _deviceUdn; } }
        private string _deviceName;
        public string DeviceName { get { return _deviceName; } }
        /// <summary>
        /// Typed as Object, so receivers must cast it; no type is enforced here.
        /// </summary>
        private Object data;
        public Object Data { get { return data; } }
    }
}
