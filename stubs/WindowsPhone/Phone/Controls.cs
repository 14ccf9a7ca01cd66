// Stand-in for Microsoft.Phone.Controls and its toolkit controls (phone platform):
// PhoneApplicationFrame, which navigates between the pages the XAML build step registered
// (URI -> page class), with back stack, URI mapping and the Navigating/Navigated events;
// PhoneApplicationPage with its app bar and back key; LongListSelector, Pivot, ListPicker,
// ToggleSwitch and TiltEffect as object models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The app's frame. Navigate and GoBack are queued on the UI dispatcher and carried out in
    /// order: the current page's OnNavigatingFrom and the Navigating event (cancellable), the
    /// UriMapper, the page class the XAML build step registered for the path (new for a New
    /// navigation, the kept instance for Back), the old page's OnNavigatedFrom, the Navigated
    /// event, then the new page's OnNavigatedTo. Host calls: PressBackKey, NavigateToExternal /
    /// ReturnFromExternal (deactivate / activate with the instance kept), ResetNavigation (a
    /// relaunch of the running app) and RestoreJournal (after tombstoning).
    /// </summary>
    public class PhoneApplicationFrame : Frame
    {
        static readonly Uri ExternalUri = new Uri("app://external/");

        readonly List<JournalEntry> _backStack = new List<JournalEntry>();
        readonly NavigationService _service;
        int _navigationCount;

        public PhoneApplicationFrame()
        {
            _service = new NavigationService(this);
        }

        public UriMapperBase UriMapper { get; set; }

        public event NavigatedEventHandler Navigated;

        public event NavigatingCancelEventHandler Navigating;

        public event NavigationFailedEventHandler NavigationFailed;

        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>The URI of the page shown (as navigated to, before mapping).</summary>
        public Uri CurrentSource { get; private set; }

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        /// <summary>The back stack, most recent first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return Enumerable.Reverse(_backStack).ToArray(); }
        }

        /// <summary>Removes and returns the most recent back stack entry, or null.</summary>
        public JournalEntry RemoveBackEntry()
        {
            if (_backStack.Count == 0)
            {
                return null;
            }
            JournalEntry entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        public bool Navigate(Uri source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            int number = ++_navigationCount;
            Dispatcher.BeginInvoke(() =>
            {
                // A later Navigate replaces one still waiting.
                if (number == _navigationCount)
                {
                    NavigateCore(source, NavigationMode.New, null);
                }
            });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("No entries in back stack");
            }
            int number = ++_navigationCount;
            Dispatcher.BeginInvoke(() =>
            {
                if (number == _navigationCount && CanGoBack)
                {
                    NavigateCore(_backStack[_backStack.Count - 1].Source, NavigationMode.Back, _backStack[_backStack.Count - 1]);
                }
            });
        }

        void NavigateCore(Uri uri, NavigationMode mode, JournalEntry entry)
        {
            Page oldPage = Content as Page;
            if (!RaiseNavigating(oldPage, uri, mode, true))
            {
                return;
            }
            Uri mapped = UriMapper == null ? uri : UriMapper.MapUri(uri);
            Page newPage = entry == null ? null : entry.Page;
            if (newPage == null)
            {
                try
                {
                    newPage = CreatePage(mapped);
                }
                catch (Exception e)
                {
                    Exception error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    var failed = new NavigationFailedEventArgs(uri, error);
                    if (NavigationFailed != null)
                    {
                        NavigationFailed(this, failed);
                    }
                    if (!failed.Handled)
                    {
                        throw error;
                    }
                    return;
                }
            }
            if (mode == NavigationMode.New && oldPage != null)
            {
                _backStack.Add(new JournalEntry(CurrentSource, oldPage));
            }
            else if (entry != null)
            {
                _backStack.Remove(entry);
            }
            newPage.NavigationService = _service;
            newPage.NavigationContext = new NavigationContext(mapped);
            var args = new NavigationEventArgs(newPage, uri, mode, true);
            if (oldPage != null)
            {
                oldPage.InternalNavigatedFrom(args);
            }
            CurrentSource = uri;
            Content = newPage;
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            newPage.InternalNavigatedTo(args);
        }

        bool RaiseNavigating(Page page, Uri uri, NavigationMode mode, bool cancelable)
        {
            var navigating = new NavigatingCancelEventArgs(uri, mode, cancelable);
            if (page != null)
            {
                page.InternalNavigatingFrom(navigating);
            }
            if (Navigating != null)
            {
                Navigating(this, navigating);
            }
            return !(cancelable && navigating.Cancel);
        }

        /// <summary>The page class registered (by the XAML build step) for the URI's path.</summary>
        static Page CreatePage(Uri uri)
        {
            Type type = XamlComponentAttribute.FindType(uri.OriginalString);
            if (type == null)
            {
                throw new InvalidOperationException("No XAML page at " + uri.OriginalString);
            }
            return (Page)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Host: the user presses the back key. BackKeyPress, then the page's OnBackKeyPress;
        /// unless cancelled, the frame goes back. Returns false when there was nothing to go back
        /// to, so the app closes (the host then raises Closing).
        /// </summary>
        public bool PressBackKey()
        {
            var e = new CancelEventArgs();
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page != null)
            {
                page.InternalBackKeyPress(e);
            }
            if (e.Cancel)
            {
                return true;
            }
            if (CanGoBack)
            {
                GoBack();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Host, when the app is deactivated: the shown page is left for app://external/
        /// (Navigating, not cancellable, OnNavigatedFrom, Navigated), at once.
        /// </summary>
        public void NavigateToExternal()
        {
            Page page = Content as Page;
            RaiseNavigating(page, ExternalUri, NavigationMode.New, false);
            var args = new NavigationEventArgs(null, ExternalUri, NavigationMode.New, false);
            if (page != null)
            {
                page.InternalNavigatedFrom(args);
            }
            if (Navigated != null)
            {
                Navigated(this, args);
            }
        }

        /// <summary>Host, when the app is activated with its instance kept: the page is shown again (Back).</summary>
        public void ReturnFromExternal()
        {
            Page page = Content as Page;
            if (page == null)
            {
                return;
            }
            var args = new NavigationEventArgs(page, CurrentSource, NavigationMode.Back, false);
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            page.InternalNavigatedTo(args);
        }

        /// <summary>
        /// Host, when the running app is launched again (fast resume): a Reset navigation of the
        /// shown page, at once; the host then navigates to the launch URI.
        /// </summary>
        public void ResetNavigation()
        {
            Page page = Content as Page;
            if (page == null)
            {
                return;
            }
            RaiseNavigating(page, CurrentSource, NavigationMode.Reset, false);
            var args = new NavigationEventArgs(page, CurrentSource, NavigationMode.Reset, false);
            page.InternalNavigatedFrom(args);
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            page.InternalNavigatedTo(args);
        }

        /// <summary>
        /// Host, after a relaunch from tombstoning: the back stack (most recent first, as
        /// BackStack lists it) is restored as URIs, and the page that was shown is navigated to
        /// (queued) in Back mode; earlier pages are created again when the user goes back to them.
        /// </summary>
        public void RestoreJournal(IEnumerable<Uri> backStack, Uri current)
        {
            _backStack.Clear();
            foreach (Uri uri in backStack.Reverse())
            {
                _backStack.Add(new JournalEntry(uri, null));
            }
            int number = ++_navigationCount;
            Dispatcher.BeginInvoke(() =>
            {
                if (number == _navigationCount)
                {
                    NavigateCore(current, NavigationMode.Back, new JournalEntry(current, null));
                }
            });
        }
    }

    /// <summary>The toolkit's frame with page transitions (none are drawn).</summary>
    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class PhoneApplicationPage : Page
    {
        /// <summary>The page's app bar (host: read it to show the buttons and menu).</summary>
        public IApplicationBar ApplicationBar { get; set; }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void InternalBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    /// <summary>
    /// A (grouped) list. Setting SelectedItem raises SelectionChanged at once, also for null.
    /// With IsGroupingEnabled the ItemsSource holds groups (each an IEnumerable of items).
    /// </summary>
    public class LongListSelector : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IList), typeof(LongListSelector), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(LongListSelector), new PropertyMetadata(null));

        public static readonly DependencyProperty IsGroupingEnabledProperty =
            DependencyProperty.Register("IsGroupingEnabled", typeof(bool), typeof(LongListSelector), new PropertyMetadata(false));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(LongListSelector), new PropertyMetadata(null));

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsGroupingEnabled
        {
            get { return (bool)GetValue(IsGroupingEnabledProperty); }
            set { SetValue(IsGroupingEnabledProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>No viewport to scroll; the item is remembered for the host.</summary>
        public void ScrollTo(object item)
        {
            ScrolledTo = item;
        }

        /// <summary>Host: the item last scrolled to.</summary>
        public object ScrolledTo { get; private set; }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedItemProperty && SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(e.OldValue == null ? new object[0] : new[] { e.OldValue }, e.NewValue == null ? new object[0] : new[] { e.NewValue }) { OriginalSource = this });
            }
        }

        internal override bool FillsParent
        {
            get { return true; }
        }
    }

    /// <summary>Pivot pages; the first item is selected (without an event) when it is added.</summary>
    public class Pivot : Selector
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(Pivot), new PropertyMetadata(null));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedItem == null && Items.Count > 0)
            {
                SelectQuietly(Items[0]);
            }
        }
    }

    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), new PropertyMetadata(null));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }

    public enum ListPickerMode
    {
        Normal,
        Expanded,
        Full
    }

    /// <summary>
    /// The toolkit's picker: its selection must be one of its items (null or an unknown item
    /// throws while it has items); with items and no selection or binding on it, the first is
    /// selected.
    /// </summary>
    public class ListPicker : Selector
    {
        public static readonly DependencyProperty ListPickerModeProperty =
            DependencyProperty.Register("ListPickerMode", typeof(ListPickerMode), typeof(ListPicker), new PropertyMetadata(ListPickerMode.Normal));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ListPicker), new PropertyMetadata(null));

        public ListPickerMode ListPickerMode
        {
            get { return (ListPickerMode)GetValue(ListPickerModeProperty); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        internal override bool AcceptsItem(object item)
        {
            if (Items.Count > 0 && (item == null || !Items.Contains(item)))
            {
                throw new InvalidOperationException("SelectedItem must always be set to a valid value.");
            }
            return true;
        }

        internal override void OnItemsChanged()
        {
            if (Items.Count > 0 && SelectedItem == null && GetBinding(SelectedItemProperty) == null && GetBinding(SelectedIndexProperty) == null)
            {
                SelectedIndex = 0;
            }
            else if (SelectedItem != null && Items.Contains(SelectedItem))
            {
                SelectQuietly(SelectedItem);
            }
        }

        internal override bool FillsParent
        {
            get { return false; }
        }
    }

    /// <summary>The toolkit's on/off switch; a tap toggles it and raises Click.</summary>
    public class ToggleSwitch : ContentControl, ITapActivated
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), new PropertyMetadata(null));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public event EventHandler<RoutedEventArgs> Checked;

        public event EventHandler<RoutedEventArgs> Unchecked;

        public event EventHandler<RoutedEventArgs> Click;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsCheckedProperty)
            {
                EventHandler<RoutedEventArgs> handler = (bool?)e.NewValue == true ? Checked : Unchecked;
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }

        void ITapActivated.OnTapActivated()
        {
            if (!IsEnabled)
            {
                return;
            }
            SetCurrentValue(IsCheckedProperty, IsChecked != true);
            if (Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal override bool FillsParent
        {
            get { return false; }
        }
    }

    /// <summary>The toolkit's tilt effect: only the list of tiltable types (nothing tilts).</summary>
    public class TiltEffect : DependencyObject
    {
        static readonly List<Type> _tiltableItems = new List<Type> { typeof(ButtonBase) };

        public static IList<Type> TiltableItems
        {
            get { return _tiltableItems; }
        }
    }
}
