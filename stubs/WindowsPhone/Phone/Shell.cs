// Stand-in for Microsoft.Phone.Shell (phone platform): PhoneApplicationService, whose lifetime
// events the host raises (RaiseLaunching/Activated/Deactivated/Closing; the app's settings are
// saved after Deactivated and Closing, as the phone does), and the app bar with its buttons and
// menu items, which the host reads and clicks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    public sealed class ObscuredEventArgs : EventArgs
    {
    }

    /// <summary>The app's lifetime service, declared in App.xaml's ApplicationLifetimeObjects.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>Host: the app is started from its tile.</summary>
        public void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        /// <summary>Host: the app comes back; instancePreserved false after tombstoning.</summary>
        public void RaiseActivated(bool instancePreserved)
        {
            System.Windows.Threading.DispatcherTimer.Dormant = false;
            if (Activated != null)
            {
                Activated(this, new ActivatedEventArgs(instancePreserved));
            }
        }

        /// <summary>Host: the app goes to the background (dormant: its DispatcherTimers stop ticking until Activated); the settings are saved afterwards.</summary>
        public void RaiseDeactivated()
        {
            if (Deactivated != null)
            {
                Deactivated(this, new DeactivatedEventArgs());
            }
            System.Windows.Threading.DispatcherTimer.Dormant = true;
            IsolatedStorageSettings.SaveIfLoaded();
        }

        /// <summary>Host: the app closes; the settings are saved afterwards.</summary>
        public void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }
            IsolatedStorageSettings.SaveIfLoaded();
        }
    }

    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public sealed class ApplicationBarStateChangedEventArgs : EventArgs
    {
        public ApplicationBarStateChangedEventArgs(bool isMenuVisible)
        {
            IsMenuVisible = isMenuVisible;
        }

        public bool IsMenuVisible { get; private set; }
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        double Opacity { get; set; }
        ApplicationBarMode Mode { get; set; }
        event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    /// <summary>
    /// The page's app bar: at most 4 buttons and 50 menu items, as on the phone. Host: read
    /// Buttons, MenuItems, IsVisible and Mode; OpenMenu/CloseMenu raise StateChanged.
    /// </summary>
    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new LimitedList(4);
            MenuItems = new LimitedList(50);
            IsVisible = true;
            IsMenuEnabled = true;
            Opacity = 1;
        }

        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public double Opacity { get; set; }
        public ApplicationBarMode Mode { get; set; }

        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;

        /// <summary>Host: true while the menu is open.</summary>
        public bool IsMenuOpen { get; private set; }

        /// <summary>Host: the user opens the bar's menu ("...").</summary>
        public void OpenMenu()
        {
            SetMenuOpen(true);
        }

        /// <summary>Host: the menu closes (after a menu item was chosen, or the user closed it).</summary>
        public void CloseMenu()
        {
            SetMenuOpen(false);
        }

        void SetMenuOpen(bool open)
        {
            if (IsMenuOpen == open)
            {
                return;
            }
            IsMenuOpen = open;
            if (StateChanged != null)
            {
                StateChanged(this, new ApplicationBarStateChangedEventArgs(open));
            }
        }

        sealed class LimitedList : Collection<object>
        {
            readonly int _limit;

            public LimitedList(int limit)
            {
                _limit = limit;
            }

            protected override void InsertItem(int index, object item)
            {
                if (Count >= _limit)
                {
                    throw new InvalidOperationException("Too many items in the application bar");
                }
                base.InsertItem(index, item);
            }
        }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public ApplicationBarMenuItem(string text)
            : this()
        {
            Text = text;
        }

        public bool IsEnabled { get; set; }
        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>Host: the item is chosen; nothing happens while it is disabled.</summary>
        public void PerformClick()
        {
            if (IsEnabled && Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
        }

        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }
}
