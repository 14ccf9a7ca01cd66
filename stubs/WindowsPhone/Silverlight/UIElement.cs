// Stand-in for Silverlight's UIElement and FrameworkElement (phone platform). Nothing is drawn:
// elements keep their properties, their Parent, an inherited DataContext, name scopes from XAML,
// Loaded/Unloaded when they join or leave the shown tree, and Tap, which bubbles up the Parent
// chain from the element tapped (PerformTap, for the host).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public static readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public static readonly DependencyProperty RenderTransformProperty =
            DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), new PropertyMetadata(null));

        public static readonly DependencyProperty ProjectionProperty =
            DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), new PropertyMetadata(null));

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public Projection Projection
        {
            get { return (Projection)GetValue(ProjectionProperty); }
            set { SetValue(ProjectionProperty, value); }
        }

        /// <summary>
        /// Raised only by PerformTap below, not by touch input as on the phone.
        /// </summary>
        public event EventHandler<GestureEventArgs> Tap;

        /// <summary>No layout pass to run.</summary>
        public void UpdateLayout()
        {
        }

        /// <summary>
        /// Empty body, where Silverlight releases any mouse capture the element holds.
        /// </summary>
        public void ReleaseMouseCapture()
        {
        }

        /// <summary>
        /// Host: the user taps this element. Nothing happens when the element or one above it is
        /// collapsed, not hit-test visible or disabled; otherwise the nearest button or toggle on
        /// the way up is clicked, then Tap bubbles from here up the Parent chain until handled.
        /// Returns whether the tap got through.
        /// </summary>
        public bool PerformTap()
        {
            for (UIElement element = this; element != null; element = VisualTreeHelper.ParentOf(element))
            {
                if (element.Visibility != Visibility.Visible || !element.IsHitTestVisible || (element is Control && !((Control)element).IsEnabled))
                {
                    return false;
                }
            }
            for (UIElement element = this; element != null; element = VisualTreeHelper.ParentOf(element))
            {
                ITapActivated activated = element as ITapActivated;
                if (activated != null)
                {
                    activated.OnTapActivated();
                    break;
                }
            }
            var e = new GestureEventArgs { OriginalSource = this };
            for (UIElement element = this; element != null && !e.Handled; element = VisualTreeHelper.ParentOf(element))
            {
                EventHandler<GestureEventArgs> tap = element.Tap;
                if (tap != null)
                {
                    tap(element, e);
                }
            }
            return true;
        }
    }

    public abstract class FrameworkElement : UIElement
    {
        static readonly ConditionalWeakTable<object, NameScope> _ownerScopes = new ConditionalWeakTable<object, NameScope>();

        public static readonly DependencyProperty DataContextProperty = RegisterDataContext();

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

        public static readonly DependencyProperty FlowDirectionProperty =
            DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), new PropertyMetadata(FlowDirection.LeftToRight));

        public static readonly DependencyProperty LanguageProperty =
            DependencyProperty.Register("Language", typeof(XmlLanguage), typeof(FrameworkElement), new PropertyMetadata(null));

        FrameworkElement _parent;
        ResourceDictionary _resources;
        List<BindingExpression> _mentored;

        static DependencyProperty RegisterDataContext()
        {
            DependencyProperty dp = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
            dp.Inherits = true;
            return dp;
        }

        protected FrameworkElement()
        {
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public FlowDirection FlowDirection
        {
            get { return (FlowDirection)GetValue(FlowDirectionProperty); }
            set { SetValue(FlowDirectionProperty, value); }
        }

        public XmlLanguage Language
        {
            get { return (XmlLanguage)GetValue(LanguageProperty); }
            set { SetValue(LanguageProperty, value); }
        }

        /// <summary>
        /// No layout: the set Width, else the parent's width for an element that fills its
        /// parent (panels, pages, content hosts), else 0. The screen is 480 x 800.
        /// </summary>
        public double ActualWidth
        {
            get { return ActualSize(e => e.Width, e => e.ActualWidth, 480); }
        }

        public double ActualHeight
        {
            get { return ActualSize(e => e.Height, e => e.ActualHeight, 800); }
        }

        double ActualSize(Func<FrameworkElement, double> set, Func<FrameworkElement, double> actual, double screen)
        {
            double value = set(this);
            if (!double.IsNaN(value))
            {
                return value;
            }
            if (!FillsParent)
            {
                return 0;
            }
            if (_parent == null || _parent is Popup)
            {
                return screen;
            }
            return actual(_parent);
        }

        /// <summary>Whether the element takes its parent's size when none is set.</summary>
        internal virtual bool FillsParent
        {
            get { return false; }
        }

        public DependencyObject Parent
        {
            get { return _parent; }
        }

        internal override DependencyObject InheritanceParent
        {
            get { return _parent; }
        }

        /// <summary>Links the element under its new parent (null to unlink).</summary>
        internal void SetParent(FrameworkElement parent)
        {
            if (parent != null && _parent != null && _parent != parent)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            if (_parent == parent)
            {
                return;
            }
            bool wasLoaded = IsLoaded;
            _parent = parent;
            OnInheritedValueChanged();
            if (parent != null && parent.IsLoaded)
            {
                RaiseLoadedTree();
            }
            else if (parent == null && wasLoaded)
            {
                RaiseUnloadedTree();
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new ResourceDictionary();
                }
                return _resources;
            }
            set { _resources = value; }
        }

        internal bool HasResources
        {
            get { return _resources != null; }
        }

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        /// <summary>True while the element is in the shown tree (RootVisual or an open popup).</summary>
        internal bool IsLoaded { get; private set; }

        /// <summary>Marks the subtree loaded and raises Loaded on each element, from the UI queue.</summary>
        internal void RaiseLoadedTree()
        {
            foreach (FrameworkElement element in SelfAndDescendants())
            {
                if (!element.IsLoaded)
                {
                    element.IsLoaded = true;
                    FrameworkElement loaded = element;
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (loaded.IsLoaded && loaded.Loaded != null)
                        {
                            loaded.Loaded(loaded, new RoutedEventArgs { OriginalSource = loaded });
                        }
                    });
                }
            }
        }

        internal void RaiseUnloadedTree()
        {
            foreach (FrameworkElement element in SelfAndDescendants())
            {
                if (element.IsLoaded)
                {
                    element.IsLoaded = false;
                    FrameworkElement unloaded = element;
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (!unloaded.IsLoaded && unloaded.Unloaded != null)
                        {
                            unloaded.Unloaded(unloaded, new RoutedEventArgs { OriginalSource = unloaded });
                        }
                    });
                }
            }
        }

        IEnumerable<FrameworkElement> SelfAndDescendants()
        {
            yield return this;
            foreach (FrameworkElement child in LogicalChildren.OfType<FrameworkElement>().ToList())
            {
                foreach (FrameworkElement element in child.SelfAndDescendants())
                {
                    yield return element;
                }
            }
        }

        /// <summary>The elements this one holds (children, content, items that are elements).</summary>
        internal virtual IEnumerable<UIElement> LogicalChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        internal override void OnInheritedValueChanged()
        {
            base.OnInheritedValueChanged();
            if (_mentored != null)
            {
                foreach (BindingExpression binding in _mentored.ToArray())
                {
                    binding.Refresh();
                }
            }
            foreach (FrameworkElement child in LogicalChildren.OfType<FrameworkElement>().ToList())
            {
                BindingExpression bound = child.GetBinding(DataContextProperty);
                if (bound != null)
                {
                    bound.Refresh();
                }
                else if (!child.HasLocalValue(DataContextProperty))
                {
                    child.OnInheritedValueChanged();
                }
            }
        }

        /// <summary>A binding on an object without its own DataContext (a transform, a run) reads this element's.</summary>
        internal void AddMentoredBinding(BindingExpression binding)
        {
            if (_mentored == null)
            {
                _mentored = new List<BindingExpression>();
            }
            _mentored.Add(binding);
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingOperations.SetBinding(this, dp, binding, null);
        }

        /// <summary>Finds a named element in the XAML name scope this element belongs to.</summary>
        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element._parent)
            {
                NameScope scope = NameScope.GetNameScope(element);
                if (scope == null)
                {
                    _ownerScopes.TryGetValue(element, out scope);
                }
                if (scope != null)
                {
                    return scope.FindName(name);
                }
            }
            return null;
        }

        /// <summary>Records the scope of the XAML document that created the object.</summary>
        internal static void SetOwnerScope(object element, NameScope scope)
        {
            _ownerScopes.AddOrUpdate(element, scope);
        }
    }

    /// <summary>
    /// The names (x:Name) of one XAML document, in document order. Host: GetNameScope(page) gives
    /// the page's named elements; a user control built from its own XAML has its own scope.
    /// </summary>
    public sealed class NameScope
    {
        static readonly ConditionalWeakTable<object, NameScope> _scopes = new ConditionalWeakTable<object, NameScope>();
        readonly List<string> _names = new List<string>();
        readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        internal NameScope()
        {
        }

        /// <summary>The names in document order.</summary>
        public IEnumerable<string> Names
        {
            get { return _names.ToArray(); }
        }

        public object FindName(string name)
        {
            object value;
            return name != null && _objects.TryGetValue(name, out value) ? value : null;
        }

        internal void Register(string name, object value)
        {
            if (_objects.ContainsKey(name))
            {
                throw new ArgumentException("The name already exists in the tree: " + name);
            }
            _names.Add(name);
            _objects[name] = value;
        }

        /// <summary>The scope of which the object is the XAML root, or null.</summary>
        public static NameScope GetNameScope(object root)
        {
            NameScope scope;
            return root != null && _scopes.TryGetValue(root, out scope) ? scope : null;
        }

        internal static void SetNameScope(object root, NameScope scope)
        {
            _scopes.AddOrUpdate(root, scope);
        }
    }

    /// <summary>Keyed resources; an unknown key gives null.</summary>
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>
    {
        readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        public object this[object key]
        {
            get
            {
                object value;
                return _items.TryGetValue(key, out value) ? value : null;
            }
            set { _items[key] = value; }
        }

        public ICollection<object> Keys
        {
            get { return _items.Keys; }
        }

        public ICollection<object> Values
        {
            get { return _items.Values; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(object key, object value)
        {
            _items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return _items.ContainsKey(key);
        }

        public bool ContainsKey(object key)
        {
            return _items.ContainsKey(key);
        }

        public bool Remove(object key)
        {
            return _items.Remove(key);
        }

        public bool TryGetValue(object key, out object value)
        {
            return _items.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<object, object> item)
        {
            _items.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(KeyValuePair<object, object> item)
        {
            return ((ICollection<KeyValuePair<object, object>>)_items).Contains(item);
        }

        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<object, object>>)_items).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<object, object> item)
        {
            return ((ICollection<KeyValuePair<object, object>>)_items).Remove(item);
        }

        public IEnumerator<KeyValuePair<object, object>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
