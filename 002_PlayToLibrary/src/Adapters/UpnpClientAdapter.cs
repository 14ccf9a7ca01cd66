/*
 * Forwards each IUpnpClient call to one UPnpClientRT and passes its integer codes back unchanged.
 * It also relays the runtime's callbacks to handlers that callers register here. Device and Wi-Fi
 * callbacks are hooked when discovery is registered and unhooked when it is unregistered. UPnP
 * event callbacks are hooked only after SubscribeUpnpEvent returns 0. The private events hold the
 * callers' handlers through the Add and Remove methods, and the clientRT_ methods raise them.
 * Handlers added after registration or subscription miss callbacks that fired earlier.
 */
using PlayToLibrary.Interface;
using PlayToRT;
using System.Threading.Tasks;
using System.Security;
using Windows.Foundation;

namespace PlayToLibrary.Adapters
{
    internal class UpnpClientAdapter : IUpnpClient
    {
        /// <summary>
        /// Created with the adapter and shared by every call and hook below.
        /// </summary>
        UPnpClientRT clientRT = new UPnpClientRT();

        [SecuritySafeCritical]
        public int Init(string path)
        {
            return clientRT.Init(path);
        }
        [SecuritySafeCritical]
        public int Close()
        {
            return clientRT.Close();
        }
        [SecuritySafeCritical]
        public int RegisterUpnpConfigChangeAndDeviceDiscovery()
        {
            // Hooked before discovery starts, so devices reported at once still reach DeviceEvent;
            // calling this twice adds each hook twice, and each callback is then relayed twice.
            clientRT.WifiEvent += clientRT_WifiEvent;
            clientRT.DeviceEvent += clientRT_DeviceEvent;
            // Discovery runs on a long-running task, so this returns 0 at once, and the value
            // returned by the runtime call is discarded.
            Task.Factory.StartNew(() =>{ clientRT.RegisterUpnpConfigChangeAndDeviceDiscovery(); }, TaskCreationOptions.LongRunning);
            return 0;
        }

        [SecuritySafeCritical]
        public int UnRegisterDeviceDiscoveryAndUpnpConfigChange()
        {
            // A new delegate for the same instance method compares equal to the method-group hook
            // added above, so this removes it.
            clientRT.WifiEvent -= new WifiEventHandler(clientRT_WifiEvent);
            clientRT.DeviceEvent -= new DeviceEventHandler(clientRT_DeviceEvent);

            return clientRT.UnRegisterDeviceDiscoveryAndUpnpConfigChange();
        }

        [SecuritySafeCritical]
        public int SubscribeUpnpEvent(bool avt)
        {
            int error =  clientRT.SubscribeUpnpEvent(avt);
            if (error == 0)
            {
                // Hooked only when the subscription returns 0; each successful call adds one more
                // hook, so repeated subscribes relay each event once per call.
                clientRT.UpnpEvent += new UpnpEventHandler(clientRT_UpnpEvent);
            }
            return error;
        }

        [SecuritySafeCritical]
        public int UnSubscribeUpnpEvent()
        {
            // Unhooks before unsubscribing; removing a hook that was never added leaves the event
            // unchanged.
            clientRT.UpnpEvent -= new UpnpEventHandler(clientRT_UpnpEvent);
            return clientRT.UnSubscribeUpnpEvent();
        }

        [SecuritySafeCritical]
        public void SetSelectedRenderer(string udn)
        {
            clientRT.SetSelectedRenderer(udn);
        }

        [SecuritySafeCritical]
        public void StopWithoutWait()
        {
            clientRT.StopMediaWithoutWait();
        }

        [SecuritySafeCritical]
        public int ResetRendererToNoMediaPresent()
        {
           return clientRT.ResetRendererToNoMediaPresent(); 
        }

        [SecuritySafeCritical]
        public int SendMediaToRenderer(string mediaUri, string metaData, string httpHeader)
        {
            return clientRT.SetAVTransportUri(mediaUri, metaData, httpHeader);
        }

        [SecuritySafeCritical]
        public int GetConfig(out string port, out string ipAddress)
        {
            // Both strings come straight from the runtime; the method returns 0 whatever those
            // calls produce.
            port = clientRT.GetHTTPServerPort();
            ipAddress = clientRT.GetHTTPServerIP();
            return 0;
        }
        
        [SecuritySafeCritical]
        public int GetDMRSupportedProtocolInfo(out string protocolInfo)
        {
            return clientRT.GetDMRSupportedProtocolInfo(out protocolInfo);
        }

        [SecuritySafeCritical]
        public string GetDllInfo()
        {
            return clientRT.GetDllInfo();
        }

        /// <summary>
        /// Private, so callers reach it only through Add and RemoveUpnpEventHandler; raised from
        /// clientRT_UpnpEvent.
        /// </summary>
        private event OnUpnpEvent UpnpEvent;
        public void AddUpnpEventHandler(OnUpnpEvent handler)
        {
            UpnpEvent += handler;
        }
        public void RemoveUpnpEventHandler(OnUpnpEvent handler)
        {
            UpnpEvent -= handler;
        }

        private event OnDeviceEvent DeviceEvent;
        public void AddDeviceDiscoveryHandler(OnDeviceEvent handler)
        {
            DeviceEvent += handler;
        }
        public void RemoveDeviceDiscoveryHandler(OnDeviceEvent handler)
        {
            DeviceEvent -= handler;
        }

        private event OnWifiEvent WifiEvent;
        public void AddWifiEventHandler(OnWifiEvent handler)
        {
            WifiEvent += handler;
        }
        public void RemoveWifiEventHandler(OnWifiEvent handler)
        {
            WifiEvent -= handler;
        }

        [SecuritySafeCritical]
        public int GetMediaInfo(out string currentMediaUri)
        {
            return clientRT.GetMediaInfo(out currentMediaUri);
        }

        [SecuritySafeCritical]
        public int GetTransportInfo(out PlayToRT.DMRState state, out PlayToRT.DMRStatus status)
        {
            return clientRT.GetTransportInfo(out state, out status);
        }

        [SecuritySafeCritical]
        public int IsVolumeSupported(out bool isSupported)
        {
            return clientRT.IsVolumeSupported(out isSupported);
        }

        [SecuritySafeCritical]
        public int GetVolume(out int volume)
        {
            return clientRT.GetVolume(out volume);
        }

        [SecuritySafeCritical]
        public int GetMute(out bool mute)
        {
            return clientRT.GetMute(out mute);
        }

        [SecuritySafeCritical]
        public int SetVolume(int volume)
        {
            return clientRT.SetVolume(volume);
        }

        [SecuritySafeCritical]
        public int SetMute(bool onoff)
        {
            return clientRT.SetMute(onoff);
        }

        [SecuritySafeCritical]
        public int Seek(int position)
        {
            return clientRT.Seek(position);
        }
        
        [SecuritySafeCritical]
        public int Pause()
        {
            return clientRT.PauseMedia();
        }
        
        [SecuritySafeCritical]
        public int GetMediaPosition(out int seconds)
        {
            return clientRT.GetMediaCurrentTimePosition(out seconds);
        }

        [SecuritySafeCritical]
        public int GetCurrentTransportActions(out string supportedAction)
        {
            return clientRT.GetCurrentTransportActions(out supportedAction);
        }

        [SecuritySafeCritical]
        public int Play()
        {
            return clientRT.Play();
        }

        [SecuritySafeCritical]
        public void SetAppStateToService(bool background)
        {
            clientRT.SetAppStateToService(background);
        }

        [SecuritySafeCritical]
        public bool IsDLNASVCPluginAvailable()
        {
            return clientRT.IsDLNASVCPluginAvailable();
        }

        /// <summary>
        /// Fills path with the runtime's GetSvcPath result; no image work happens here.
        /// </summary>
        [SecurityCritical]
        public void GetScaledImagePath(out string path)
        {
            path = clientRT.GetSvcPath();
        }

        /// <summary>
        /// The null check skips relaying when no caller handler is attached; the Wi-Fi and UPnP
        /// relays below follow the same pattern.
        /// </summary>
        [SecuritySafeCritical]
        private void clientRT_DeviceEvent(DeviceEventType type, string udn, string name)
        {
            if(DeviceEvent != null)
            {
                DeviceEvent(type, udn, name);
            }
        }
        
        [SecuritySafeCritical]
        private void clientRT_WifiEvent(bool onoff)
        {
            if (WifiEvent != null)
            {
                WifiEvent(onoff);
            }
        }

        [SecurityCritical]
        private void clientRT_UpnpEvent(UPnpEventType type, int data)
        {
            if (UpnpEvent != null)
            {
                UpnpEvent(type, data);
            }
        }
    }
}
