// The phone: the app's lifetime and the user's hands. The calling thread becomes the UI thread
// (the platform stand-in's dispatcher loop); the app is created on it, launched (or relaunched
// after tombstoning) and driven by commands read on another thread, one a line, each carried out
// on the UI thread. Work the app queued is let run before the screen is printed. Network events
// (renderers coming and going, Wi-Fi) arrive off the UI thread, as the native runtime sends them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PlayToRT;

namespace PhoneHost
{
    /// <summary>The phone running the app: lifetime events and the commands of the user.</summary>
    public sealed class Phone
    {
        /// <summary>The page stack kept in the local folder by "tombstone" for "--activated".</summary>
        public const string JournalFileName = "__PhoneHostPageStack";

        const string DefaultProtocolInfo = "http-get:*:image/jpeg:*,http-get:*:image/png:*,http-get:*:audio/mpeg:*,http-get:*:audio/wav:*,http-get:*:video/mp4:*";

        const string Help =
            "commands: screen | tap NAME | tap NAME ITEM | select LIST ITEM | set NAME VALUE | back | wait SECONDS | launch URI | navigate URI\n" +
            "          deactivate | activate | tombstone | renderer add UDN NAME | renderer remove UDN | wifi on|off | quit | help";

        readonly string _startPage;
        readonly string _protocolFragment;
        readonly string _journalPath;
        readonly string _wifiName;
        readonly Dispatcher _dispatcher = Deployment.Current.Dispatcher;
        readonly ManualResetEventSlim _started = new ManualResetEventSlim();
        volatile bool _background;
        volatile bool _ending;
        volatile bool _stopped;
        volatile Exception _appException;

        public Phone(string startPage, string protocolFragment, string journalPath, string wifiName)
        {
            _startPage = startPage;
            _protocolFragment = protocolFragment;
            _journalPath = journalPath;
            _wifiName = wifiName;
        }

        static PhoneApplicationFrame Frame
        {
            get { return PriviDor.App.RootFrame; }
        }

        /// <summary>
        /// Starts the app on the calling thread, which stays its UI thread until the app ends;
        /// commands are read from the input meanwhile. Returns the exit code: 0 when the app
        /// closed, was tombstoned or ended itself, 1 when it crashed.
        /// </summary>
        public int Run(bool activated, TextReader input)
        {
            _dispatcher.BeginInvoke(() =>
            {
                Watched(() => Start(activated));
                _started.Set();
            });
            var reader = new Thread(() => ReadCommands(input)) { IsBackground = true, Name = "phone input" };
            reader.Start();
            try
            {
                _dispatcher.Run();
            }
            catch (Exception e)
            {
                _stopped = true;
                Crashed(e);
                return 1;
            }
            _stopped = true;
            if (!_ending && Application.Current != null && Application.Current.HasTerminated)
            {
                Console.WriteLine("[phone] the app ended itself");
            }
            return 0;
        }

        void Crashed(Exception e)
        {
            Console.Out.Flush();
            Console.WriteLine("[phone] the app crashed: " + e.GetType().FullName + ": " + e.Message);
            Console.Error.WriteLine(e.ToString());
            Exception first = _appException;
            if (first != null && first != e)
            {
                // The app's UnhandledException handler threw in turn; this is what it was handling.
                Console.WriteLine("[phone] while handling: " + first.GetType().FullName + ": " + first.Message);
                Console.Error.WriteLine(first.ToString());
            }
        }

        /// <summary>
        /// Runs the host's work on the UI thread; an exception of the app's is remembered and goes
        /// on to the app's UnhandledException, as on the phone.
        /// </summary>
        void Watched(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e) when (!(e is CommandException))
            {
                _appException = e;
                throw;
            }
        }

        /// <summary>On the UI thread: the app is created and launched, or relaunched from its saved page stack.</summary>
        void Start(bool activated)
        {
            Uri current = null;
            List<Uri> backStack = null;
            if (activated)
            {
                if (File.Exists(_journalPath))
                {
                    string[] lines = File.ReadAllLines(_journalPath).Where(l => l.Length > 0).ToArray();
                    File.Delete(_journalPath);
                    if (lines.Length > 0)
                    {
                        current = new Uri(lines[0], UriKind.RelativeOrAbsolute);
                        backStack = lines.Skip(1).Select(l => new Uri(l, UriKind.RelativeOrAbsolute)).ToList();
                    }
                }
                if (current == null)
                {
                    Console.WriteLine("[phone] no tombstoned app to relaunch (" + _journalPath + "); launching it");
                }
            }
            new PriviDor.App();
            if (current != null)
            {
                Console.WriteLine("[phone] relaunching the tombstoned app at " + current.OriginalString);
                PhoneApplicationService.Current.RaiseActivated(false);
                Frame.RestoreJournal(backStack, current);
            }
            else
            {
                Console.WriteLine("[phone] launching the app at " + _startPage);
                PhoneApplicationService.Current.RaiseLaunching();
                Frame.Navigate(new Uri(_startPage, UriKind.Relative));
            }
        }

        void ReadCommands(TextReader input)
        {
            _started.Wait();
            if (!Settle())
            {
                return;
            }
            while (!_stopped)
            {
                string line = input.ReadLine();
                if (line == null)
                {
                    line = "quit";
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (!Execute(line) || _stopped)
                {
                    return;
                }
                if (_ending)
                {
                    Settle();
                    _dispatcher.Shutdown();
                    return;
                }
                PrintScreen();
            }
        }

        /// <summary>Carries out one command line; false when the app is gone.</summary>
        bool Execute(string line)
        {
            string rest;
            string verb = Split(line, out rest).ToLowerInvariant();
            switch (verb)
            {
                case "help":
                    Console.WriteLine(Help);
                    return true;
                case "screen":
                    return true;
                case "wait":
                    double seconds;
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
                    {
                        Console.WriteLine("error: wait SECONDS");
                        return true;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return Settle();
                case "renderer":
                case "wifi":
                    return NetworkEvent(verb, rest);
                case "tap":
                case "select":
                case "set":
                case "back":
                case "launch":
                case "navigate":
                case "deactivate":
                case "activate":
                case "tombstone":
                case "quit":
                    _dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            Watched(() => OnUiThread(verb, rest));
                        }
                        catch (CommandException e)
                        {
                            Console.WriteLine("error: " + e.Message);
                        }
                    });
                    return Settle();
                default:
                    Console.WriteLine("error: unknown command \"" + verb + "\" (help lists them)");
                    return true;
            }
        }

        static string Split(string text, out string rest)
        {
            text = text.Trim();
            int space = text.IndexOfAny(new[] { ' ', '\t' });
            if (space < 0)
            {
                rest = "";
                return text;
            }
            rest = text.Substring(space + 1).Trim();
            return text.Substring(0, space);
        }

        /// <summary>
        /// Lets the UI thread run what is queued, then a short grace for the app's background
        /// work to post its results, and that too. False when the app is gone.
        /// </summary>
        bool Settle()
        {
            try
            {
                foreach (int grace in new[] { 150, 50, 0 })
                {
                    if (_stopped)
                    {
                        return false;
                    }
                    _dispatcher.WaitForIdle();
                    if (grace > 0)
                    {
                        Thread.Sleep(grace);
                    }
                }
                return !_stopped;
            }
            catch (InvalidOperationException)
            {
                // The UI loop stopped while we waited on it.
                return false;
            }
        }

        void PrintScreen()
        {
            if (_stopped)
            {
                return;
            }
            try
            {
                string screen = _dispatcher.Invoke(() => _background ? "== (the app is in the background) ==\n" : Screen.Render(Frame));
                Console.Write(screen);
            }
            catch (InvalidOperationException) when (_stopped)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine("error: the screen cannot be read: " + e.GetType().Name + ": " + e.Message);
            }
        }

        /// <summary>A command of the user, on the UI thread. An exception of the app's goes to the app.</summary>
        void OnUiThread(string verb, string rest)
        {
            if (_background && verb != "activate" && verb != "launch" && verb != "tombstone" && verb != "quit")
            {
                throw new CommandException("the app is in the background (activate, launch, tombstone or quit)");
            }
            switch (verb)
            {
                case "tap":
                    Tap(Require(rest, "tap NAME [ITEM]"));
                    break;
                case "select":
                    {
                        string item;
                        string list = Split(Require(rest, "select LIST ITEM"), out item);
                        Select(list, Require(item, "select LIST ITEM"));
                    }
                    break;
                case "set":
                    {
                        string value;
                        string name = Split(Require(rest, "set NAME VALUE"), out value);
                        Set(name, value);
                    }
                    break;
                case "back":
                    if (!Frame.PressBackKey())
                    {
                        Console.WriteLine("[phone] back from the first page: the app closes");
                        PhoneApplicationService.Current.RaiseClosing();
                        _ending = true;
                    }
                    break;
                case "navigate":
                    Frame.Navigate(new Uri(Require(rest, "navigate URI"), UriKind.RelativeOrAbsolute));
                    break;
                case "launch":
                    Launch(Require(rest, "launch URI"));
                    break;
                case "deactivate":
                    if (_background)
                    {
                        throw new CommandException("the app is already in the background");
                    }
                    Deactivate();
                    break;
                case "activate":
                    if (!_background)
                    {
                        throw new CommandException("the app is not in the background");
                    }
                    _background = false;
                    PhoneApplicationService.Current.RaiseActivated(true);
                    Frame.ReturnFromExternal();
                    break;
                case "tombstone":
                    Tombstone();
                    break;
                case "quit":
                    if (_background)
                    {
                        Console.WriteLine("[phone] the app was in the background: it ends without Closing");
                    }
                    else
                    {
                        PhoneApplicationService.Current.RaiseClosing();
                        Console.WriteLine("[phone] the app closed");
                    }
                    _ending = true;
                    break;
            }
        }

        static string Require(string value, string usage)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new CommandException("usage: " + usage);
            }
            return value;
        }

        void Deactivate()
        {
            _background = true;
            PhoneApplicationService.Current.RaiseDeactivated();
            Frame.NavigateToExternal();
        }

        /// <summary>
        /// A protocol launch (another app opened a playto: URI). The running app is resumed: it
        /// is deactivated if it was in front, activated with its instance kept, its page gets a
        /// Reset navigation, and the frame navigates to the URI the manifest's protocol extension
        /// makes of the launch ("/Protocol?encodedLaunchUri=...").
        /// </summary>
        void Launch(string uri)
        {
            if (string.IsNullOrEmpty(_protocolFragment))
            {
                throw new CommandException("the app's manifest declares no protocol");
            }
            if (!_background)
            {
                Deactivate();
            }
            _background = false;
            PhoneApplicationService.Current.RaiseActivated(true);
            Frame.ResetNavigation();
            Frame.Navigate(new Uri("/Protocol?" + _protocolFragment.Replace("%s", Uri.EscapeDataString(uri)), UriKind.Relative));
        }

        /// <summary>The app is deactivated and its process ends; the page stack is kept for --activated.</summary>
        void Tombstone()
        {
            if (!_background)
            {
                Deactivate();
            }
            var lines = new List<string>();
            if (Frame.CurrentSource != null)
            {
                lines.Add(Frame.CurrentSource.OriginalString);
                lines.AddRange(Frame.BackStack.Select(e => e.Source.OriginalString));
            }
            File.WriteAllLines(_journalPath, lines);
            Console.WriteLine("[phone] the app is tombstoned; start again with --activated to relaunch it");
            _ending = true;
        }

        void Tap(string name)
        {
            var screen = new Screen(Frame);
            FrameworkElement element = screen.Find(name) ?? screen.FindButton(name);
            if (element != null)
            {
                if (!element.PerformTap())
                {
                    throw new CommandException(name + " cannot be tapped now (collapsed, disabled or not hit-testable)");
                }
                return;
            }
            object item = screen.FindAppBarItem(name);
            string itemName;
            string elementName = Split(name, out itemName);
            if (item == null && itemName.Length > 0 && TapInItem(screen, elementName, itemName))
            {
                return;
            }
            if (item == null)
            {
                throw new CommandException("no element, button or app-bar item \"" + name + "\" on the screen");
            }
            var button = item as ApplicationBarIconButton;
            var menuItem = (ApplicationBarMenuItem)item;
            if (!menuItem.IsEnabled)
            {
                throw new CommandException("the app-bar item \"" + name + "\" is disabled");
            }
            var bar = screen.AppBar as ApplicationBar;
            if (button != null || bar == null)
            {
                menuItem.PerformClick();
                return;
            }
            // A menu item is reached by opening the bar's menu; choosing it closes the menu.
            bar.OpenMenu();
            menuItem.PerformClick();
            bar.CloseMenu();
        }

        /// <summary>
        /// "tap NAME ITEM": the element of that x:Name in the item a shown list shows as ITEM (the
        /// item built from the list's template, as the phone shows it) is tapped; a tap that
        /// bubbles up to the item selects it. False when no list has such an item and element.
        /// </summary>
        static bool TapInItem(Screen screen, string name, string itemName)
        {
            foreach (FrameworkElement list in screen.Shown)
            {
                DataTemplate template = list is LongListSelector ? ((LongListSelector)list).ItemTemplate : (list as ItemsControl)?.ItemTemplate;
                object item = Screen.Items(list).FirstOrDefault(i => Screen.Matches(i, itemName));
                var content = template == null || item == null ? null : template.LoadContent() as FrameworkElement;
                var element = content == null ? null : NameScope.GetNameScope(content)?.FindName(name) as UIElement;
                if (element == null)
                {
                    continue;
                }
                CheckUsable(list, name);
                content.DataContext = item;
                bool reached = false;
                content.Tap += (sender, e) => reached = true;
                if (!element.PerformTap())
                {
                    throw new CommandException(name + " cannot be tapped now (collapsed, disabled or not hit-testable)");
                }
                if (reached)
                {
                    SelectIn(list, item);
                }
                return true;
            }
            return false;
        }

        void Select(string listName, string itemName)
        {
            var screen = new Screen(Frame);
            FrameworkElement list = screen.Find(listName);
            if (list == null)
            {
                throw new CommandException("no element \"" + listName + "\" on the screen");
            }
            var selector = list as Selector;
            var longList = list as LongListSelector;
            if (selector == null && longList == null)
            {
                throw new CommandException(listName + " is a " + list.GetType().Name + ", not a list one selects in");
            }
            CheckUsable(list, listName);
            object item = Screen.Items(list).FirstOrDefault(i => Screen.Matches(i, itemName));
            if (item == null)
            {
                throw new CommandException("no item \"" + itemName + "\" in " + listName);
            }
            SelectIn(list, item);
        }

        static void SelectIn(FrameworkElement list, object item)
        {
            if (list is Selector)
            {
                ((Selector)list).SelectedItem = item;
            }
            else
            {
                ((LongListSelector)list).SelectedItem = item;
            }
        }

        void Set(string name, string value)
        {
            var screen = new Screen(Frame);
            FrameworkElement element = screen.Find(name);
            if (element == null)
            {
                throw new CommandException("no element \"" + name + "\" on the screen");
            }
            CheckUsable(element, name);
            var range = element as RangeBase;
            var text = element as TextBox;
            var toggle = element as ToggleSwitch;
            var toggleButton = element as ToggleButton;
            var selector = element as Selector;
            if (range != null)
            {
                double number;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    throw new CommandException("set " + name + " takes a number");
                }
                range.Value = number;
            }
            else if (text != null)
            {
                text.Text = value;
            }
            else if (toggle != null || toggleButton != null)
            {
                bool on = ParseSwitch(value, name);
                bool? isChecked = toggle != null ? toggle.IsChecked : toggleButton.IsChecked;
                // The user flips the switch by tapping it, so its Click is raised as well.
                if ((isChecked == true) != on)
                {
                    element.PerformTap();
                }
            }
            else if (selector != null)
            {
                object item = Screen.Items(selector).FirstOrDefault(i => Screen.Matches(i, value));
                int index;
                if (item == null && int.TryParse(value, out index) && index >= 0 && index < selector.Items.Count)
                {
                    item = selector.Items[index];
                }
                if (item == null)
                {
                    throw new CommandException("no item \"" + value + "\" in " + name);
                }
                selector.SelectedItem = item;
            }
            else
            {
                throw new CommandException(name + " is a " + element.GetType().Name + ": set takes a slider, text box, switch or picker");
            }
        }

        static bool ParseSwitch(string value, string name)
        {
            switch (value.ToLowerInvariant())
            {
                case "on":
                case "true":
                case "1":
                    return true;
                case "off":
                case "false":
                case "0":
                    return false;
                default:
                    throw new CommandException("set " + name + " takes on or off");
            }
        }

        /// <summary>The user reaches only what is shown and enabled, as a tap would.</summary>
        static void CheckUsable(FrameworkElement element, string name)
        {
            for (FrameworkElement e = element; e != null; e = e.Parent as FrameworkElement)
            {
                if (e.Visibility != Visibility.Visible || !e.IsHitTestVisible || (e is Control && !((Control)e).IsEnabled))
                {
                    throw new CommandException(name + " cannot be used now (collapsed, disabled or not hit-testable)");
                }
            }
        }

        /// <summary>A renderer or the Wi-Fi changes: the native runtime reports it off the UI thread.</summary>
        bool NetworkEvent(string verb, string rest)
        {
            string argument;
            string what = Split(rest, out argument).ToLowerInvariant();
            try
            {
                if (verb == "wifi" && (what == "on" || what == "off"))
                {
                    Environment.SetEnvironmentVariable("PHONE_WIFI", what == "on" ? _wifiName : "");
                    UPnpClientRT.SetWifi(what == "on");
                }
                else if (verb == "renderer" && what == "add" && argument.Length > 0)
                {
                    string name;
                    string udn = Split(argument, out name);
                    if (name.Length == 0)
                    {
                        Console.WriteLine("error: renderer add UDN NAME");
                        return true;
                    }
                    UPnpClientRT.AddRenderer(udn, name, ProtocolInfoOf(udn));
                }
                else if (verb == "renderer" && what == "remove" && argument.Length > 0)
                {
                    UPnpClientRT.RemoveRenderer(argument);
                }
                else
                {
                    Console.WriteLine(verb == "wifi" ? "error: wifi on|off" : "error: renderer add UDN NAME | renderer remove UDN");
                    return true;
                }
            }
            catch (Exception e)
            {
                // An exception on the runtime's thread ends the app, as on the phone.
                _stopped = true;
                Crashed(e);
                Console.Out.Flush();
                Environment.Exit(1);
            }
            return Settle();
        }

        /// <summary>The protocols of the renderers file's line for that UDN, else jpeg, png, mp3, wav and mp4.</summary>
        static string ProtocolInfoOf(string udn)
        {
            string file = Environment.GetEnvironmentVariable("PHONE_RENDERERS");
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] parts = line.Split('|');
                    if (parts.Length > 2 && parts[0].Trim() == udn && parts[2].Trim().Length > 0)
                    {
                        return parts[2].Trim();
                    }
                }
            }
            return DefaultProtocolInfo;
        }
    }

    /// <summary>A command that cannot be carried out (unknown name, bad value): one line, no crash.</summary>
    sealed class CommandException : Exception
    {
        public CommandException(string message)
            : base(message)
        {
        }
    }
}
