// Stand-in for the native DLNA client of the phone (PlayToRT.UPnpClientRT): discovery of the
// renderers of Renderer.cs, the commands sent to the selected renderer, and the phone's HTTP media
// server (a real HttpListener on PHONE_IP, default 127.0.0.1) that serves the file each shared URI
// stands for. A call to a renderer that is gone returns -2147220975.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PlayToRT
{
    public sealed class UPnpClientRT
    {
        static readonly object _registryLock = new object();
        static List<Renderer> _renderers;
        static readonly List<UPnpClientRT> _discovering = new List<UPnpClientRT>();
        static bool _wifiOn = true;

        /// <summary>How long (ms) the renderers take to answer a discovery search.</summary>
        const int DiscoveryAnswerDelay = 500;

        readonly object _lock = new object();
        readonly Dictionary<string, string> _served = new Dictionary<string, string>();
        HttpListener _listener;
        string _ip;
        int _port;
        string _selected;
        bool _subscribed;

        public event WifiEventHandler WifiEvent;
        public event DeviceEventHandler DeviceEvent;
        public event UpnpEventHandler UpnpEvent;

        static List<Renderer> Renderers
        {
            get
            {
                lock (_registryLock)
                {
                    if (_renderers == null)
                    {
                        _renderers = Renderer.ReadFile();
                    }
                    return _renderers;
                }
            }
        }

        /// <summary>The host adds a renderer to the network; listening clients hear of it.</summary>
        public static void AddRenderer(string udn, string name, string protocolInfo)
        {
            var renderer = new Renderer(udn, name, protocolInfo);
            lock (_registryLock)
            {
                Renderers.RemoveAll(r => r.Udn == udn);
                Renderers.Add(renderer);
            }
            Announce(new List<Renderer> { renderer });
        }

        /// <summary>The host takes a renderer off the network.</summary>
        public static void RemoveRenderer(string udn)
        {
            int removed;
            lock (_registryLock)
            {
                removed = Renderers.RemoveAll(r => r.Udn == udn);
            }
            if (removed > 0 && _wifiOn)
            {
                foreach (UPnpClientRT client in Listeners())
                {
                    client.DeviceEvent?.Invoke(DeviceEventType.DeviceRemoved, udn, "");
                }
            }
        }

        /// <summary>The host switches the phone's Wi-Fi; when it returns the renderers announce themselves.</summary>
        public static void SetWifi(bool on)
        {
            if (_wifiOn == on)
            {
                return;
            }
            _wifiOn = on;
            foreach (UPnpClientRT client in Listeners())
            {
                client.WifiEvent?.Invoke(on);
            }
            if (on)
            {
                Announce(Snapshot());
            }
        }

        static List<UPnpClientRT> Listeners()
        {
            lock (_registryLock)
            {
                return _discovering.ToList();
            }
        }

        static List<Renderer> Snapshot()
        {
            lock (_registryLock)
            {
                return Renderers.ToList();
            }
        }

        static void Announce(List<Renderer> renderers)
        {
            if (!_wifiOn || renderers.Count == 0)
            {
                return;
            }
            foreach (UPnpClientRT client in Listeners())
            {
                client.Hear(renderers);
            }
        }

        /// <summary>The renderers' answers reach this client as one DeviceAdded.</summary>
        void Hear(List<Renderer> renderers)
        {
            DeviceEvent?.Invoke(DeviceEventType.DeviceAdded,
                string.Join("|", renderers.Select(r => r.Udn)), string.Join("|", renderers.Select(r => r.Name)));
        }

        /// <summary>The selected renderer, or null when it is gone or the Wi-Fi is off.</summary>
        Renderer Selected
        {
            get
            {
                if (!_wifiOn)
                {
                    return null;
                }
                lock (_registryLock)
                {
                    return Renderers.FirstOrDefault(r => r.Udn == _selected);
                }
            }
        }

        int OnSelected(Func<Renderer, int> action)
        {
            Renderer renderer = Selected;
            return renderer == null ? Codes.Disconnected : action(renderer);
        }

        public int Init(string path)
        {
            lock (_lock)
            {
                if (_listener != null)
                {
                    return 0;
                }
                _ip = Environment.GetEnvironmentVariable("PHONE_IP");
                if (string.IsNullOrEmpty(_ip))
                {
                    _ip = "127.0.0.1";
                }
                var probe = new TcpListener(IPAddress.Parse(_ip), 0);
                probe.Start();
                _port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://" + _ip + ":" + _port + "/");
                _listener.Start();
                HttpListener listener = _listener;
                Task.Run(() => Serve(listener));
                return 0;
            }
        }

        async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string file;
                lock (_lock)
                {
                    _served.TryGetValue(context.Request.Url.PathAndQuery, out file);
                }
                try
                {
                    if (file == null || !File.Exists(file))
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        byte[] body = File.ReadAllBytes(file);
                        context.Response.ContentType = ContentType(file);
                        context.Response.ContentLength64 = body.Length;
                        await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".mp3":
                    return "audio/mpeg";
                case ".wav":
                    return "audio/wav";
                case ".wma":
                    return "audio/x-ms-wma";
                case ".mp4":
                    return "video/mp4";
                case ".wmv":
                    return "video/x-ms-wmv";
                default:
                    return "application/octet-stream";
            }
        }

        public int Close()
        {
            lock (_lock)
            {
                if (_listener != null)
                {
                    _listener.Close();
                    _listener = null;
                }
                return 0;
            }
        }

        /// <summary>
        /// Runs discovery: the renderers on the network answer later, from another thread, as
        /// answers from the network do; a client that stopped listening by then hears nothing.
        /// </summary>
        public int RegisterUpnpConfigChangeAndDeviceDiscovery()
        {
            lock (_registryLock)
            {
                if (!_discovering.Contains(this))
                {
                    _discovering.Add(this);
                }
            }
            Task.Delay(DiscoveryAnswerDelay).ContinueWith(_ =>
            {
                List<Renderer> renderers = Snapshot();
                if (_wifiOn && renderers.Count > 0 && Listeners().Contains(this))
                {
                    Hear(renderers);
                }
            });
            return 0;
        }

        public int UnRegisterDeviceDiscoveryAndUpnpConfigChange()
        {
            lock (_registryLock)
            {
                _discovering.Remove(this);
            }
            return 0;
        }

        public int SubscribeUpnpEvent(bool avt)
        {
            return OnSelected(r => { _subscribed = true; r.Print("Subscribe"); return 0; });
        }

        public int UnSubscribeUpnpEvent()
        {
            _subscribed = false;
            return 0;
        }

        public void SetSelectedRenderer(string udn)
        {
            _selected = udn;
        }

        public void StopMediaWithoutWait()
        {
            OnSelected(r => { r.Stop(false); return 0; });
        }

        public int ResetRendererToNoMediaPresent()
        {
            return OnSelected(r => { r.Stop(true); return 0; });
        }

        /// <summary>
        /// Gives the renderer the URI to play; the header's MEDIAFILE= names the file the phone's
        /// server sends for that URI ("empty" for an item the renderer fetches elsewhere).
        /// </summary>
        public int SetAVTransportUri(string mediaUri, string metaData, string httpHeader)
        {
            return OnSelected(r =>
            {
                string file = (httpHeader ?? "").Split('|').Where(p => p.StartsWith("MEDIAFILE=")).Select(p => p.Substring(10)).FirstOrDefault();
                if (file != null && System.Uri.TryCreate(mediaUri, UriKind.Absolute, out Uri uri))
                {
                    lock (_lock)
                    {
                        _served[uri.PathAndQuery] = file;
                    }
                }
                r.SetUri(mediaUri, metaData);
                return 0;
            });
        }

        public string GetHTTPServerPort()
        {
            return _port.ToString();
        }

        public string GetHTTPServerIP()
        {
            return _ip;
        }

        public int GetDMRSupportedProtocolInfo(out string protocolInfo)
        {
            Renderer renderer = Selected;
            protocolInfo = renderer == null ? "" : renderer.ProtocolInfo;
            return renderer == null ? Codes.Disconnected : 0;
        }

        public string GetDllInfo()
        {
            return "PlayToRT " + typeof(UPnpClientRT).Assembly.GetName().Version + ";DLNA renderer stand-in";
        }

        public int GetMediaInfo(out string currentMediaUri)
        {
            Renderer renderer = Selected;
            currentMediaUri = renderer == null ? "" : renderer.Uri ?? "";
            return renderer == null ? Codes.Disconnected : 0;
        }

        public int GetTransportInfo(out DMRState state, out DMRStatus status)
        {
            Renderer renderer = Selected;
            state = renderer == null ? DMRState.Unknown : renderer.State;
            status = DMRStatus.OK;
            return renderer == null ? Codes.Disconnected : 0;
        }

        public int IsVolumeSupported(out bool isSupported)
        {
            Renderer renderer = Selected;
            isSupported = renderer != null;
            return renderer == null ? Codes.Disconnected : 0;
        }

        public int GetVolume(out int volume)
        {
            Renderer renderer = Selected;
            volume = renderer == null ? 0 : renderer.Volume;
            return renderer == null ? Codes.Disconnected : 0;
        }

        public int GetMute(out bool mute)
        {
            Renderer renderer = Selected;
            mute = renderer != null && renderer.Mute;
            return renderer == null ? Codes.Disconnected : 0;
        }

        public int SetVolume(int volume)
        {
            return OnSelected(r =>
            {
                r.Volume = volume;
                r.Print("Volume " + volume);
                Notify(UPnpEventType.UpnpEventDmrVolume, volume);
                return 0;
            });
        }

        public int SetMute(bool onoff)
        {
            return OnSelected(r =>
            {
                r.Mute = onoff;
                r.Print("Mute " + onoff);
                Notify(UPnpEventType.UpnpEventDmrMute, onoff ? 1 : 0);
                return 0;
            });
        }

        /// <summary>A subscribed client hears the renderer's change events.</summary>
        void Notify(UPnpEventType type, int data)
        {
            if (_subscribed)
            {
                Task.Run(() => UpnpEvent?.Invoke(type, data));
            }
        }

        public int Seek(int position)
        {
            return OnSelected(r => r.Seek(position));
        }

        public int PauseMedia()
        {
            return OnSelected(r => r.Pause());
        }

        public int GetMediaCurrentTimePosition(out int seconds)
        {
            Renderer renderer = Selected;
            seconds = renderer == null ? 0 : renderer.Position;
            return renderer == null ? Codes.Disconnected : 0;
        }

        public int GetCurrentTransportActions(out string supportedAction)
        {
            Renderer renderer = Selected;
            supportedAction = renderer == null ? "" : renderer.Actions;
            return renderer == null ? Codes.Disconnected : 0;
        }

        public int Play()
        {
            return OnSelected(r => r.Play());
        }

        public void SetAppStateToService(bool background)
        {
        }

        public bool IsDLNASVCPluginAvailable()
        {
            return true;
        }

        /// <summary>The folder in the phone's local folder where scaled pictures are kept.</summary>
        public string GetSvcPath()
        {
            string local = Environment.GetEnvironmentVariable("PHONE_LOCAL");
            string path = Path.Combine(string.IsNullOrEmpty(local) ? Directory.GetCurrentDirectory() : local, "PlayToSvc");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
