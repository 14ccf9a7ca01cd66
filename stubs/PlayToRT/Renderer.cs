// Stand-in for the DLNA renderers (TVs) on the Wi-Fi: each keeps its transport state, URI, volume,
// mute and play position, fetches what it is told to play over HTTP, and prints every action as
// "[renderer NAME] ...". The renderers are read from the file named by PHONE_RENDERERS, one per
// line "udn|friendly name|protocolInfo,protocolInfo,...", and the host adds or removes them and
// switches the Wi-Fi with the static calls of UPnpClientRT.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PlayToRT
{
    internal sealed class Renderer
    {
        static readonly HttpClient _http = new HttpClient();
        readonly object _lock = new object();
        readonly Stopwatch _clock = new Stopwatch();
        double _positionBase;
        int _fetch;

        public Renderer(string udn, string name, string protocolInfo)
        {
            Udn = udn;
            Name = name;
            ProtocolInfo = protocolInfo;
            Volume = 50;
        }

        public string Udn { get; private set; }
        public string Name { get; private set; }
        public string ProtocolInfo { get; private set; }
        public string Uri { get; private set; }
        public int Volume { get; set; }
        public bool Mute { get; set; }

        /// <summary>Length of the current item in seconds (DIDL duration), 0 when unknown.</summary>
        public double Duration { get; private set; }

        DMRState _state = DMRState.NoMediaPresent;

        public DMRState State
        {
            get
            {
                lock (_lock)
                {
                    Advance();
                    return _state;
                }
            }
        }

        public int Position
        {
            get
            {
                lock (_lock)
                {
                    Advance();
                    return (int)(_positionBase + _clock.Elapsed.TotalSeconds);
                }
            }
        }

        public void Print(string text)
        {
            Console.WriteLine("[renderer " + Name + "] " + text);
        }

        /// <summary>An item whose known duration has run out ends in Stopped.</summary>
        void Advance()
        {
            if (_state == DMRState.Playing && Duration > 0 && _positionBase + _clock.Elapsed.TotalSeconds >= Duration)
            {
                _clock.Reset();
                _positionBase = 0;
                _state = DMRState.Stopped;
                Print("ended " + Uri);
            }
        }

        public void SetUri(string uri, string metaData)
        {
            lock (_lock)
            {
                Uri = uri;
                Duration = 0;
                Match m = Regex.Match(metaData ?? "", "duration=\"(\\d+):(\\d+):(\\d+(\\.\\d+)?)\"");
                if (m.Success)
                {
                    Duration = int.Parse(m.Groups[1].Value) * 3600 + int.Parse(m.Groups[2].Value) * 60
                        + double.Parse(m.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                Match title = Regex.Match(metaData ?? "", "<dc:title>([^<]*)</dc:title>");
                _clock.Reset();
                _positionBase = 0;
                _state = DMRState.Stopped;
                Print("SetAVTransportURI " + uri + (title.Success ? " title \"" + System.Net.WebUtility.HtmlDecode(title.Groups[1].Value) + "\"" : ""));
            }
        }

        public int Play()
        {
            string fetchUri = null;
            int fetch;
            lock (_lock)
            {
                Advance();
                if (Uri == null)
                {
                    return Codes.ActionFailed;
                }
                if (_state == DMRState.Paused)
                {
                    Print("Play (continue at " + (int)_positionBase + " s)");
                }
                else if (_state != DMRState.Playing)
                {
                    fetchUri = Uri;
                    Print("Play " + Uri);
                }
                _state = DMRState.Playing;
                _clock.Start();
                fetch = ++_fetch;
            }
            if (fetchUri != null)
            {
                Task.Run(() => Fetch(fetchUri, fetch));
            }
            return 0;
        }

        async Task Fetch(string uri, int fetch)
        {
            try
            {
                using (HttpResponseMessage response = await _http.GetAsync(uri))
                {
                    response.EnsureSuccessStatusCode();
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    Print("fetched " + uri + " (" + body.Length + " bytes, " + response.Content.Headers.ContentType + ")");
                }
            }
            catch (Exception ex)
            {
                lock (_lock)
                {
                    if (fetch == _fetch)
                    {
                        _clock.Reset();
                        _positionBase = 0;
                        _state = DMRState.Stopped;
                    }
                }
                Print("cannot fetch " + uri + ": " + ex.Message);
            }
        }

        public int Pause()
        {
            lock (_lock)
            {
                Advance();
                if (_state != DMRState.Playing)
                {
                    return Codes.ActionFailed;
                }
                _positionBase += _clock.Elapsed.TotalSeconds;
                _clock.Reset();
                _state = DMRState.Paused;
                Print("Pause at " + (int)_positionBase + " s");
                return 0;
            }
        }

        public void Stop(bool clear)
        {
            lock (_lock)
            {
                _clock.Reset();
                _positionBase = 0;
                _fetch++;
                _state = clear ? DMRState.NoMediaPresent : DMRState.Stopped;
                if (clear)
                {
                    Uri = null;
                }
                Print(clear ? "Stop (no media)" : "Stop");
            }
        }

        public int Seek(int seconds)
        {
            lock (_lock)
            {
                if (Uri == null)
                {
                    return Codes.ActionFailed;
                }
                _positionBase = seconds;
                if (_clock.IsRunning)
                {
                    _clock.Restart();
                }
                Print("Seek " + seconds + " s");
                return 0;
            }
        }

        public string Actions
        {
            get
            {
                switch (State)
                {
                    case DMRState.Playing:
                        return "Pause,Stop,Seek";
                    case DMRState.Paused:
                        return "Play,Stop,Seek";
                    case DMRState.Stopped:
                        return "Play,Seek";
                    default:
                        return "";
                }
            }
        }

        /// <summary>Reads the renderers file named by PHONE_RENDERERS.</summary>
        public static List<Renderer> ReadFile()
        {
            var list = new List<Renderer>();
            string file = Environment.GetEnvironmentVariable("PHONE_RENDERERS");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return list;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('|');
                if (parts.Length >= 2 && parts[0].Trim().Length > 0)
                {
                    list.Add(new Renderer(parts[0].Trim(), parts[1].Trim(), parts.Length > 2 ? parts[2].Trim() : ""));
                }
            }
            return list;
        }
    }

    internal static class Codes
    {
        public const int Disconnected = -2147220975;
        public const int ActionFailed = -2147220992;
    }
}
