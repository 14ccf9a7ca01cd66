// Stand-in for Silverlight's Application and Deployment (phone platform): the current
// application, its root visual, resources and lifetime objects, the unhandled-exception event
// raised for UI work that throws, LoadComponent (builds an element tree from the XAML embedded
// by the XAML build step), and the one UI dispatcher.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        static Application _current;
        UIElement _rootVisual;

        public Application()
        {
            _current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public static Application Current
        {
            get { return _current; }
        }

        /// <summary>The shown tree; setting it raises Loaded through that tree.</summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                if (_rootVisual == value)
                {
                    return;
                }
                FrameworkElement old = _rootVisual as FrameworkElement;
                _rootVisual = value;
                if (old != null)
                {
                    old.RaiseUnloadedTree();
                }
                FrameworkElement root = value as FrameworkElement;
                if (root != null)
                {
                    root.RaiseLoadedTree();
                }
            }
        }

        public ResourceDictionary Resources { get; set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        public SilverlightHost Host { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Host: true once the app called Terminate.</summary>
        public bool HasTerminated { get; private set; }

        /// <summary>Ends the app at once, without Closing; the UI loop stops.</summary>
        public void Terminate()
        {
            HasTerminated = true;
            Console.WriteLine("[app] terminated");
            Deployment.Current.Dispatcher.Shutdown();
        }

        /// <summary>Raises UnhandledException; returns whether a handler marked it handled.</summary>
        internal static bool RaiseUnhandledException(Exception exception)
        {
            Application app = _current;
            if (app == null || app.UnhandledException == null)
            {
                return false;
            }
            var e = new ApplicationUnhandledExceptionEventArgs(exception, false);
            app.UnhandledException(app, e);
            return e.Handled;
        }

        /// <summary>
        /// Builds the component's element tree from its XAML ("/Assembly;component/path.xaml"),
        /// embedded in the component's assembly by the XAML build step.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string location = resourceLocator.OriginalString;
            string assemblyName = null;
            string path = location.TrimStart('/');
            int marker = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (marker >= 0)
            {
                assemblyName = path.Substring(0, marker);
                path = path.Substring(marker + ";component/".Length);
            }
            Assembly assembly = component.GetType().Assembly;
            if (assemblyName != null && !string.Equals(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
            {
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase)) ?? assembly;
            }
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            if (resource == null)
            {
                throw new XamlParseException("XAML resource not found: " + location);
            }
            string xaml;
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
            {
                xaml = reader.ReadToEnd();
            }
            XamlLoader.Load(component, xaml, assembly, location);
        }
    }

    /// <summary>The app's deployment; its Dispatcher is the one UI dispatcher.</summary>
    public sealed class Deployment : DependencyObject
    {
        static readonly Deployment _current = new Deployment();

        internal static readonly Dispatcher UiDispatcher = new Dispatcher();

        Deployment()
        {
        }

        public static Deployment Current
        {
            get { return _current; }
        }
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        internal SilverlightHost()
        {
            Settings = new HostSettings();
        }

        public HostSettings Settings { get; private set; }
    }

    /// <summary>The host's settings (Settings on the phone; named apart from the app's own Settings).</summary>
    public sealed class HostSettings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
