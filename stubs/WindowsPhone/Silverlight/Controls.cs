// Stand-in for Silverlight's System.Windows.Controls (phone platform): the controls the app and
// its XAML use, as an object model without drawing. Content and children get their Parent;
// buttons raise Click; setting SelectedItem raises SelectionChanged at once.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(null));

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty)
            {
                ReplaceChild(e.OldValue as FrameworkElement, e.NewValue as FrameworkElement, this);
            }
        }

        internal static void ReplaceChild(FrameworkElement old, FrameworkElement now, FrameworkElement parent)
        {
            if (old != null)
            {
                old.SetParent(null);
            }
            if (now != null)
            {
                now.SetParent(parent);
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get
            {
                UIElement content = Content as UIElement;
                return content == null ? Enumerable.Empty<UIElement>() : new[] { content };
            }
        }

        internal override bool FillsParent
        {
            get { return true; }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty)
            {
                ContentControl.ReplaceChild(e.OldValue as FrameworkElement, e.NewValue as FrameworkElement, this);
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Content == null ? Enumerable.Empty<UIElement>() : new[] { Content }; }
        }

        internal override bool FillsParent
        {
            get { return true; }
        }
    }

    /// <summary>A page hosted by a frame, which sets its NavigationService and NavigationContext.</summary>
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        internal void InternalNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void InternalNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void InternalNavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }
    }

    /// <summary>The frame's content host; PhoneApplicationFrame does the navigating.</summary>
    public class Frame : ContentControl
    {
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), new PropertyMetadata(null));

        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Children; }
        }

        internal override bool FillsParent
        {
            get { return true; }
        }
    }

    /// <summary>A panel's children; each added element gets the panel as Parent.</summary>
    public sealed class UIElementCollection : IList<UIElement>, IList
    {
        readonly List<UIElement> _items = new List<UIElement>();
        readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public UIElement this[int index]
        {
            get { return _items[index]; }
            set
            {
                Detach(_items[index]);
                Attach(value);
                _items[index] = value;
            }
        }

        void Attach(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            FrameworkElement child = element as FrameworkElement;
            if (child != null)
            {
                child.SetParent(_owner);
            }
        }

        void Detach(UIElement element)
        {
            FrameworkElement child = element as FrameworkElement;
            if (child != null)
            {
                child.SetParent(null);
            }
        }

        public void Add(UIElement item)
        {
            Attach(item);
            _items.Add(item);
        }

        public void Insert(int index, UIElement item)
        {
            Attach(item);
            _items.Insert(index, item);
        }

        public bool Remove(UIElement item)
        {
            if (!_items.Remove(item))
            {
                return false;
            }
            Detach(item);
            return true;
        }

        public void RemoveAt(int index)
        {
            UIElement item = _items[index];
            _items.RemoveAt(index);
            Detach(item);
        }

        public void Clear()
        {
            UIElement[] items = _items.ToArray();
            _items.Clear();
            foreach (UIElement item in items)
            {
                Detach(item);
            }
        }

        public bool Contains(UIElement item)
        {
            return _items.Contains(item);
        }

        public int IndexOf(UIElement item)
        {
            return _items.IndexOf(item);
        }

        public void CopyTo(UIElement[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<UIElement> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        int IList.Add(object value)
        {
            Add((UIElement)value);
            return _items.Count - 1;
        }

        bool IList.Contains(object value)
        {
            return _items.Contains(value as UIElement);
        }

        int IList.IndexOf(object value)
        {
            return _items.IndexOf(value as UIElement);
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (UIElement)value);
        }

        void IList.Remove(object value)
        {
            Remove(value as UIElement);
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (UIElement)value; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return _items; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public static readonly DependencyProperty RowSpanProperty =
            DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public static readonly DependencyProperty ColumnSpanProperty =
            DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public IList<RowDefinition> RowDefinitions { get; private set; }

        public IList<ColumnDefinition> ColumnDefinitions { get; private set; }

        /// <summary>
        /// This stub offers only the setters for the row, column and span values. Silverlight's
        /// Grid also has GetRow, GetColumn, GetRowSpan and GetColumnSpan, and it lays the children
        /// out in rows and columns, which nothing here does.
        /// </summary>
        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }

        public static void SetRowSpan(FrameworkElement element, int value)
        {
            element.SetValue(RowSpanProperty, value);
        }

        public static void SetColumnSpan(FrameworkElement element, int value)
        {
            element.SetValue(ColumnSpanProperty, value);
        }
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null));

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ChildProperty)
            {
                ContentControl.ReplaceChild(e.OldValue as FrameworkElement, e.NewValue as FrameworkElement, this);
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Child == null ? Enumerable.Empty<UIElement>() : new[] { Child }; }
        }

        internal override bool FillsParent
        {
            get { return true; }
        }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }
    }

    public class Button : ButtonBase
    {
    }

    /// <summary>Clicking it navigates the root frame to NavigateUri when one is set.</summary>
    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }

        internal override void OnClick()
        {
            base.OnClick();
            Microsoft.Phone.Controls.PhoneApplicationFrame frame = Application.Current == null ? null : Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
            if (NavigateUri != null && frame != null)
            {
                frame.Navigate(NavigateUri);
            }
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class Slider : RangeBase
    {
        public Slider()
        {
            SetCurrentValue(MaximumProperty, 10.0);
        }
    }

    public class ProgressBar : RangeBase
    {
        public ProgressBar()
        {
            SetCurrentValue(MaximumProperty, 100.0);
        }

        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), new PropertyMetadata(false));

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
    }

    /// <summary>
    /// Shows an ImageSource. A bitmap whose file cannot be found raises ImageFailed (from the UI
    /// queue); a relative path is looked up in the app's folder, as the phone looks in its package.
    /// </summary>
    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            BitmapImage bitmap = e.NewValue as BitmapImage;
            if (e.Property != SourceProperty || bitmap == null || bitmap.UriSource == null || bitmap.HasStream)
            {
                return;
            }
            string path = bitmap.LocalPath;
            if (path != null && File.Exists(path))
            {
                return;
            }
            Dispatcher.BeginInvoke(() =>
            {
                if (Source == bitmap && ImageFailed != null)
                {
                    ImageFailed(this, new ExceptionRoutedEventArgs(new FileNotFoundException("AG_E_NETWORK_ERROR", bitmap.UriSource.OriginalString)) { OriginalSource = this });
                }
            });
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// Items of an ItemsControl: its own items, or a view of ItemsSource (read-only then).
    /// Element items get the control as Parent.
    /// </summary>
    public sealed class ItemCollection : IList
    {
        readonly List<object> _own = new List<object>();
        readonly ItemsControl _owner;
        IEnumerable _source;

        internal ItemCollection(ItemsControl owner)
        {
            _owner = owner;
        }

        internal void SetSource(IEnumerable source)
        {
            if (source != null && _own.Count > 0)
            {
                throw new InvalidOperationException("Items collection must be empty before using ItemsSource.");
            }
            _source = source;
        }

        IList View
        {
            get
            {
                if (_source == null)
                {
                    return _own;
                }
                return _source as IList ?? _source.Cast<object>().ToList();
            }
        }

        void CheckWritable()
        {
            if (_source != null)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is in use.");
            }
        }

        public int Count
        {
            get { return View.Count; }
        }

        public object this[int index]
        {
            get { return View[index]; }
            set
            {
                CheckWritable();
                Detach(_own[index]);
                Attach(value);
                _own[index] = value;
                _owner.ItemsChanged();
            }
        }

        void Attach(object item)
        {
            FrameworkElement element = item as FrameworkElement;
            if (element != null)
            {
                element.SetParent(_owner);
            }
        }

        void Detach(object item)
        {
            FrameworkElement element = item as FrameworkElement;
            if (element != null)
            {
                element.SetParent(null);
            }
        }

        public int Add(object value)
        {
            CheckWritable();
            Attach(value);
            _own.Add(value);
            _owner.ItemsChanged();
            return _own.Count - 1;
        }

        public void Insert(int index, object value)
        {
            CheckWritable();
            Attach(value);
            _own.Insert(index, value);
            _owner.ItemsChanged();
        }

        public void Remove(object value)
        {
            int index = IndexOf(value);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        public void RemoveAt(int index)
        {
            CheckWritable();
            object item = _own[index];
            _own.RemoveAt(index);
            Detach(item);
            _owner.ItemsChanged();
        }

        public void Clear()
        {
            CheckWritable();
            object[] items = _own.ToArray();
            _own.Clear();
            foreach (object item in items)
            {
                Detach(item);
            }
            _owner.ItemsChanged();
        }

        public bool Contains(object value)
        {
            return View.Contains(value);
        }

        public int IndexOf(object value)
        {
            return View.IndexOf(value);
        }

        internal IEnumerable<UIElement> OwnElements
        {
            get { return _source == null ? _own.OfType<UIElement>().ToList() : Enumerable.Empty<UIElement>(); }
        }

        public bool IsReadOnly
        {
            get { return _source != null; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public void CopyTo(Array array, int index)
        {
            View.CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return _own; }
        }

        public IEnumerator GetEnumerator()
        {
            return View.GetEnumerator();
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null));

        INotifyCollectionChanged _observed;

        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// In this stub the template is only stored, and no element is built from it. Silverlight
        /// creates a container element for each item and fills it from this template, so here the
        /// items never appear as elements in the tree.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
            {
                if (_observed != null)
                {
                    _observed.CollectionChanged -= SourceCollectionChanged;
                }
                Items.SetSource((IEnumerable)e.NewValue);
                _observed = e.NewValue as INotifyCollectionChanged;
                if (_observed != null)
                {
                    _observed.CollectionChanged += SourceCollectionChanged;
                }
                ItemsChanged();
            }
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A change raised off the UI thread is queued to the dispatcher here. Silverlight
            // fails with an invalid cross-thread access error when a bound collection changes off
            // the UI thread, so code that passes here can still throw on the phone.
            if (CheckAccess())
            {
                ItemsChanged();
            }
            else
            {
                Dispatcher.BeginInvoke(ItemsChanged);
            }
        }

        internal void ItemsChanged()
        {
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged()
        {
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Items.OwnElements; }
        }

        internal override bool FillsParent
        {
            get { return true; }
        }
    }

    public class ListBox : Selector
    {
        /// <summary>No viewport to scroll; the item is remembered for the host.</summary>
        public void ScrollIntoView(object item)
        {
            ScrolledTo = item;
        }

        /// <summary>Host: the item last scrolled into view.</summary>
        public object ScrolledTo { get; private set; }
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public double ViewportHeight
        {
            get { return ActualHeight; }
        }

        double ExtentHeight
        {
            get
            {
                FrameworkElement content = Content as FrameworkElement;
                return content == null ? 0 : content.ActualHeight + content.Margin.Top + content.Margin.Bottom;
            }
        }

        double ScrollableHeight
        {
            get { return Math.Max(0, ExtentHeight - ViewportHeight); }
        }

        public double VerticalOffset { get; private set; }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = Math.Max(0, Math.Min(offset, ScrollableHeight));
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>An element the tap of which does something beyond Tap (a click, a toggle).</summary>
    internal interface ITapActivated
    {
        void OnTapActivated();
    }

    public abstract class ButtonBase : ContentControl, ITapActivated
    {
        public event RoutedEventHandler Click;

        /// <summary>Host: clicks the button (raises Click).</summary>
        public void PerformClick()
        {
            if (IsEnabled)
            {
                OnClick();
            }
        }

        internal virtual void OnClick()
        {
            RoutedEventHandler click = Click;
            if (click != null)
            {
                click(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        void ITapActivated.OnTapActivated()
        {
            PerformClick();
        }

        internal override bool FillsParent
        {
            get { return false; }
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        internal override void OnClick()
        {
            // This stub has no IsThreeState, so a click always gives a plain true or false, and an
            // IsChecked of null becomes true. A three-state Silverlight ToggleButton instead
            // cycles through null.
            SetCurrentValue(IsCheckedProperty, IsChecked != true);
            base.OnClick();
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsCheckedProperty)
            {
                // A null IsChecked raises Unchecked here. Silverlight raises its Indeterminate
                // event for null, and this stub has no such event.
                RoutedEventHandler handler = (bool?)e.NewValue == true ? Checked : Unchecked;
                if (handler != null)
                {
                    handler(this, new RoutedEventArgs { OriginalSource = this });
                }
            }
        }
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>Kept between Minimum and Maximum; a value outside is taken up to the bound.</summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        double _requested;
        bool _coercing;

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ValueProperty)
            {
                double value = (double)e.NewValue;
                if (!_coercing)
                {
                    _requested = value;
                }
                double clamped = Math.Max(Minimum, Math.Min(Maximum, value));
                if (clamped != value)
                {
                    _coercing = true;
                    SetCurrentValue(ValueProperty, clamped);
                    _coercing = false;
                    return;
                }
                if (ValueChanged != null)
                {
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, value) { OriginalSource = this });
                }
            }
            else if (e.Property == MinimumProperty || e.Property == MaximumProperty)
            {
                // The value asked for is taken again as far as the new range allows.
                double clamped = Math.Max(Minimum, Math.Min(Maximum, _requested));
                if (clamped != Value)
                {
                    _coercing = true;
                    SetCurrentValue(ValueProperty, clamped);
                    _coercing = false;
                }
            }
        }
    }

    /// <summary>
    /// An items control with one selected item. Setting SelectedItem or SelectedIndex raises
    /// SelectionChanged at once (also for null); an item that is not in Items is not taken.
    /// </summary>
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1));

        bool _syncing;

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>Whether the item may be selected: null, an item of Items, or any while Items is empty.</summary>
        internal virtual bool AcceptsItem(object item)
        {
            return item == null || Items.Count == 0 || Items.Contains(item);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_syncing)
            {
                return;
            }
            if (e.Property == SelectedItemProperty)
            {
                bool accepted = false;
                try
                {
                    accepted = AcceptsItem(e.NewValue);
                }
                finally
                {
                    if (!accepted)
                    {
                        _syncing = true;
                        SetCurrentValue(SelectedItemProperty, e.OldValue);
                        _syncing = false;
                    }
                }
                if (!accepted)
                {
                    return;
                }
                _syncing = true;
                SetCurrentValue(SelectedIndexProperty, e.NewValue == null ? -1 : Items.IndexOf(e.NewValue));
                _syncing = false;
                RaiseSelectionChanged(e.OldValue, e.NewValue);
            }
            else if (e.Property == SelectedIndexProperty)
            {
                int index = (int)e.NewValue;
                if (index < -1 || index >= Items.Count)
                {
                    _syncing = true;
                    SetCurrentValue(SelectedIndexProperty, e.OldValue);
                    _syncing = false;
                    throw new ArgumentOutOfRangeException("SelectedIndex");
                }
                object old = SelectedItem;
                object now = index < 0 ? null : Items[index];
                _syncing = true;
                SetCurrentValue(SelectedItemProperty, now);
                _syncing = false;
                if (!Equals(old, now))
                {
                    RaiseSelectionChanged(old, now);
                }
            }
        }

        /// <summary>Selects without raising SelectionChanged (a control's own first selection).</summary>
        internal void SelectQuietly(object item)
        {
            _syncing = true;
            SetCurrentValue(SelectedItemProperty, item);
            SetCurrentValue(SelectedIndexProperty, item == null ? -1 : Items.IndexOf(item));
            _syncing = false;
        }

        void RaiseSelectionChanged(object old, object now)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, now == null ? new object[0] : new[] { now }) { OriginalSource = this });
            }
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            object selected = SelectedItem;
            if (selected != null && !Items.Contains(selected))
            {
                SetCurrentValue(SelectedItemProperty, null);
            }
            else if (selected != null)
            {
                _syncing = true;
                SetCurrentValue(SelectedIndexProperty, Items.IndexOf(selected));
                _syncing = false;
            }
        }
    }

    /// <summary>An overlay outside the page tree; host: VisualTreeHelper.GetOpenPopups lists the open ones.</summary>
    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        internal static readonly List<Popup> Open = new List<Popup>();

        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false));

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ChildProperty)
            {
                ContentControl.ReplaceChild(e.OldValue as FrameworkElement, e.NewValue as FrameworkElement, this);
            }
            else if (e.Property == IsOpenProperty)
            {
                if ((bool)e.NewValue)
                {
                    lock (Open)
                    {
                        Open.Add(this);
                    }
                    if (Parent == null)
                    {
                        RaiseLoadedTree();
                    }
                }
                else
                {
                    lock (Open)
                    {
                        Open.Remove(this);
                    }
                    if (Parent == null)
                    {
                        RaiseUnloadedTree();
                    }
                }
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Child == null ? Enumerable.Empty<UIElement>() : new[] { Child }; }
        }
    }
}
