// The phone: the program's start. Reads the options into the PHONE_* settings the stand-ins read,
// makes the app's folder the current directory (as the phone runs an app from its install
// folder), starts the time server stand-in and writes its address into the app's settings, then
// hands over to Phone, which runs the app on this thread (the UI thread) and plays the user from
// the commands on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using TimeServer;

namespace PhoneHost
{
    public static class Program
    {
        const string Usage =
            "usage: PhoneHost [--renderers FILE] [--media DIR] [--local DIR] [--onedrive DIR] [--wifi NAME] [--ip ADDR] [--activated]\n" +
            "  --renderers FILE  renderers on the Wi-Fi, one a line \"udn|friendly name|protocolInfo,...\" (PHONE_RENDERERS)\n" +
            "  --media DIR       the phone's media library: Pictures/, Music/<artist>/<album>/, Playlists/, Videos/ (PHONE_MEDIA)\n" +
            "  --local DIR       the app's local folder (PHONE_LOCAL; default: local/ in the app's folder)\n" +
            "  --onedrive DIR    the user's OneDrive (PHONE_ONEDRIVE)\n" +
            "  --wifi NAME       the Wi-Fi the phone is on (PHONE_WIFI; default HomeNet; \"\" = no Wi-Fi)\n" +
            "  --ip ADDR         the phone's address for its media server (PHONE_IP; default 127.0.0.1)\n" +
            "  --activated       start as the relaunch of an app that was tombstoned\n" +
            "Commands are read from standard input, one a line; \"help\" lists them.";

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            bool activated = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--renderers":
                    case "--media":
                    case "--local":
                    case "--onedrive":
                    case "--wifi":
                    case "--ip":
                        if (i + 1 >= args.Length)
                        {
                            Console.Error.WriteLine(args[i] + " needs a value\n" + Usage);
                            return 2;
                        }
                        options[args[i]] = args[++i];
                        break;
                    case "--activated":
                        activated = true;
                        break;
                    case "-h":
                    case "--help":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i] + "\n" + Usage);
                        return 2;
                }
            }

            // Paths are taken relative to the folder the host was started from, before the app's
            // folder becomes the current directory.
            SetPath("PHONE_RENDERERS", options, "--renderers", null);
            SetPath("PHONE_MEDIA", options, "--media", null);
            SetPath("PHONE_LOCAL", options, "--local", Path.Combine(AppContext.BaseDirectory, "local"));
            SetPath("PHONE_ONEDRIVE", options, "--onedrive", null);
            Set("PHONE_WIFI", options, "--wifi", "HomeNet");
            Set("PHONE_IP", options, "--ip", null);
            string local = Environment.GetEnvironmentVariable("PHONE_LOCAL");
            Directory.CreateDirectory(local);
            Warn("PHONE_RENDERERS", File.Exists);
            Warn("PHONE_MEDIA", Directory.Exists);
            Warn("PHONE_ONEDRIVE", Directory.Exists);

            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            string startPage;
            string protocolFragment;
            try
            {
                ReadManifest(Path.Combine("Properties", "WMAppManifest.xml"), out startPage, out protocolFragment);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[phone] cannot read the app's manifest: " + e.Message);
                return 2;
            }

            var timeServer = new SntpServer();
            string ntp = "127.0.0.1:" + timeServer.Port;
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // Unlike a phone, the host writes into the app's own settings before the app starts,
            // so the app finds its time server already set.
            settings["ntpServer"] = ntp;
            settings.Save();

            string wifi = Environment.GetEnvironmentVariable("PHONE_WIFI");
            if (string.IsNullOrEmpty(wifi))
            {
                PlayToRT.UPnpClientRT.SetWifi(false);
            }
            Console.WriteLine("[phone] app folder " + AppContext.BaseDirectory + ", local folder " + local
                + ", Wi-Fi " + (string.IsNullOrEmpty(wifi) ? "off" : "\"" + wifi + "\"") + ", time server " + ntp);

            var phone = new Phone(startPage, protocolFragment, Path.Combine(local, Phone.JournalFileName), string.IsNullOrEmpty(wifi) ? "HomeNet" : wifi);
            int code = phone.Run(activated, Console.In);
            timeServer.Dispose();
            Console.Out.Flush();
            // Threads the app left behind (the media server, timers) end with the process.
            Environment.Exit(code);
            return code;
        }

        static void Set(string name, Dictionary<string, string> options, string option, string fallback)
        {
            string value;
            if (options.TryGetValue(option, out value))
            {
                Environment.SetEnvironmentVariable(name, value);
            }
            else if (Environment.GetEnvironmentVariable(name) == null && fallback != null)
            {
                Environment.SetEnvironmentVariable(name, fallback);
            }
        }

        static void SetPath(string name, Dictionary<string, string> options, string option, string fallback)
        {
            Set(name, options, option, fallback);
            string value = Environment.GetEnvironmentVariable(name);
            if (!string.IsNullOrEmpty(value))
            {
                Environment.SetEnvironmentVariable(name, Path.GetFullPath(value));
            }
        }

        static void Warn(string name, Func<string, bool> exists)
        {
            string value = Environment.GetEnvironmentVariable(name);
            if (!string.IsNullOrEmpty(value) && !exists(value))
            {
                Console.WriteLine("[phone] warning: " + name + " " + value + " does not exist");
            }
        }

        /// <summary>
        /// The start page (DefaultTask NavigationPage, as a frame URI) and the protocol's
        /// NavUriFragment ("encodedLaunchUri=%s"), from the app's manifest.
        /// </summary>
        static void ReadManifest(string path, out string startPage, out string protocolFragment)
        {
            XDocument manifest = XDocument.Load(path);
            startPage = null;
            protocolFragment = null;
            foreach (XElement element in manifest.Descendants())
            {
                if (element.Name.LocalName == "DefaultTask" && startPage == null)
                {
                    startPage = (string)element.Attribute("NavigationPage");
                }
                else if (element.Name.LocalName == "Protocol" && protocolFragment == null)
                {
                    protocolFragment = (string)element.Attribute("NavUriFragment");
                }
            }
            if (string.IsNullOrEmpty(startPage))
            {
                throw new InvalidDataException("no DefaultTask NavigationPage in " + path);
            }
            if (!startPage.StartsWith("/"))
            {
                startPage = "/" + startPage;
            }
        }
    }
}
