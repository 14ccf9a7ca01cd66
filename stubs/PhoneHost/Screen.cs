// The phone: what the user sees. The shown page's named elements (x:Name, in tree order; those of
// a user control built from its own XAML indented under it) with their text, visibility and list
// items, the page's app bar, and the open popups; and the lookup of what a command names. Read
// on the UI thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    /// <summary>The screen as it is now: the named elements of the open popups and of the page.</summary>
    public sealed class Screen
    {
        const int MaxItems = 40;

        readonly PhoneApplicationFrame _frame;
        readonly List<Popup> _popups;
        readonly Dictionary<Popup, List<Node>> _popupNodes = new Dictionary<Popup, List<Node>>();
        readonly List<Node> _pageNodes = new List<Node>();

        /// <summary>A named element, how deep in user controls it is, and whether it is shown.</summary>
        sealed class Node
        {
            public FrameworkElement Element;
            public int Depth;
            public bool Collapsed;
            public bool Hidden;
        }

        public Screen(PhoneApplicationFrame frame)
        {
            _frame = frame;
            _popups = VisualTreeHelper.GetOpenPopups().ToList();
            foreach (Popup popup in _popups)
            {
                var nodes = new List<Node>();
                FrameworkElement child = popup.Child as FrameworkElement;
                if (child != null)
                {
                    Visit(child, 0, false, nodes, true, false);
                }
                _popupNodes[popup] = nodes;
            }
            if (Page != null)
            {
                Visit(Page, 0, false, _pageNodes, false, false);
            }
        }

        PhoneApplicationPage Page
        {
            get { return _frame == null ? null : _frame.Content as PhoneApplicationPage; }
        }

        public IApplicationBar AppBar
        {
            get { return Page == null ? null : Page.ApplicationBar; }
        }

        /// <summary>The open popups first (the last opened on top), then the page.</summary>
        IEnumerable<Node> AllNodes
        {
            get { return Enumerable.Reverse(_popups).SelectMany(p => _popupNodes[p]).Concat(_pageNodes); }
        }

        /// <summary>
        /// Collects the named elements from here down. The page itself is not listed; the root
        /// of the page or of a popup does not indent what it holds.
        /// </summary>
        static void Visit(FrameworkElement element, int depth, bool hidden, List<Node> into, bool list = true, bool nest = true)
        {
            bool collapsed = element.Visibility != Visibility.Visible;
            if (list && !string.IsNullOrEmpty(element.Name))
            {
                into.Add(new Node { Element = element, Depth = depth, Collapsed = collapsed, Hidden = hidden });
            }
            bool childrenHidden = hidden || collapsed || (element is Popup && !((Popup)element).IsOpen);
            // A user control built from its own XAML has its own names; they are shown under it.
            int childDepth = nest && element is UserControl && NameScope.GetNameScope(element) != null ? depth + 1 : depth;
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child != null)
                {
                    Visit(child, childDepth, childrenHidden, into);
                }
            }
        }

        /// <summary>The named elements that are shown, in open popups first, then on the page.</summary>
        public IEnumerable<FrameworkElement> Shown
        {
            get { return AllNodes.Where(n => !n.Collapsed && !n.Hidden).Select(n => n.Element); }
        }

        /// <summary>The element of that x:Name, in an open popup or on the page.</summary>
        public FrameworkElement Find(string name)
        {
            Node node = AllNodes.FirstOrDefault(n => n.Element.Name == name);
            return node == null ? null : node.Element;
        }

        /// <summary>A named or unnamed button whose content is that text.</summary>
        public FrameworkElement FindButton(string text)
        {
            var roots = Enumerable.Reverse(_popups).Select(p => p.Child).OfType<FrameworkElement>().ToList();
            if (Page != null)
            {
                roots.Add(Page);
            }
            foreach (FrameworkElement root in roots)
            {
                ButtonBase button = Descendants(root).OfType<ButtonBase>().FirstOrDefault(b => b.Content is string && string.Equals((string)b.Content, text, StringComparison.OrdinalIgnoreCase));
                if (button != null)
                {
                    return button;
                }
            }
            return null;
        }

        static IEnumerable<FrameworkElement> Descendants(FrameworkElement element)
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child != null)
                {
                    yield return child;
                    foreach (FrameworkElement below in Descendants(child))
                    {
                        yield return below;
                    }
                }
            }
        }

        /// <summary>The app-bar button or menu item of that text, while the bar is shown.</summary>
        public object FindAppBarItem(string text)
        {
            IApplicationBar bar = AppBar;
            if (bar == null || !bar.IsVisible)
            {
                return null;
            }
            return bar.Buttons.Cast<object>().Concat(bar.MenuItems.Cast<object>())
                .OfType<ApplicationBarMenuItem>()
                .FirstOrDefault(i => string.Equals(i.Text, text, StringComparison.OrdinalIgnoreCase) || string.Equals(ItemText(i), text, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The screen as text.</summary>
        public static string Render(PhoneApplicationFrame frame)
        {
            var screen = new Screen(frame);
            var text = new StringBuilder();
            screen.RenderPage(text);
            foreach (Popup popup in screen._popups)
            {
                object child = popup.Child;
                text.Append("popup: ").Append(child == null ? "(empty)" : child.GetType().Name).Append('\n');
                foreach (Node node in screen._popupNodes[popup])
                {
                    RenderNode(text, node, "  ");
                }
            }
            return text.ToString();
        }

        void RenderPage(StringBuilder text)
        {
            PhoneApplicationPage page = Page;
            if (page == null)
            {
                text.Append("== (no page) ==\n");
                return;
            }
            string source = _frame.CurrentSource == null ? "" : _frame.CurrentSource.OriginalString;
            string pageName = page.GetType().Name;
            string path = source.Split('?')[0];
            text.Append("== ").Append(source);
            if (!path.EndsWith("/" + pageName + ".xaml", StringComparison.OrdinalIgnoreCase))
            {
                text.Append(" (").Append(pageName).Append(')');
            }
            text.Append(" ==\n");
            foreach (Node node in _pageNodes)
            {
                RenderNode(text, node, "");
            }
            RenderAppBar(text, page.ApplicationBar);
        }

        static void RenderNode(StringBuilder text, Node node, string indent)
        {
            FrameworkElement element = node.Element;
            indent += new string(' ', 2 * node.Depth);
            text.Append(indent).Append(element.Name).Append(" [").Append(element.GetType().Name).Append(']');
            string value = Value(element);
            if (value.Length > 0)
            {
                text.Append(' ').Append(value);
            }
            var flags = new List<string>();
            if (node.Collapsed)
            {
                flags.Add("collapsed");
            }
            else if (node.Hidden)
            {
                flags.Add("hidden");
            }
            Control control = element as Control;
            if (control != null && !control.IsEnabled)
            {
                flags.Add("disabled");
            }
            if (!element.IsHitTestVisible)
            {
                flags.Add("no hit-test");
            }
            if (element.Opacity == 0)
            {
                flags.Add("transparent");
            }
            List<object> items = IsList(element) ? Entries(element).ToList() : null;
            if (items != null)
            {
                int count = items.Count(i => !(i is GroupHeader));
                flags.Add(count + (count == 1 ? " item" : " items"));
            }
            if (flags.Count > 0)
            {
                text.Append(" (").Append(string.Join(", ", flags)).Append(')');
            }
            text.Append('\n');
            if (items == null || node.Collapsed || node.Hidden)
            {
                return;
            }
            object selected = Selected(element);
            bool grouped = items.Any(i => i is GroupHeader);
            int shown = 0;
            foreach (object item in items)
            {
                if (shown == MaxItems)
                {
                    text.Append(indent).Append("    ... ").Append(items.Count - shown).Append(" more\n");
                    break;
                }
                GroupHeader group = item as GroupHeader;
                if (group != null)
                {
                    text.Append(indent).Append("    ").Append(group.Key).Append(":\n");
                }
                else
                {
                    text.Append(indent).Append(grouped ? "      - " : "    - ").Append(Label(item));
                    if (selected != null && ReferenceEquals(item, selected))
                    {
                        text.Append(" *");
                    }
                    text.Append('\n');
                }
                shown++;
            }
        }

        static void RenderAppBar(StringBuilder text, IApplicationBar bar)
        {
            if (bar == null)
            {
                return;
            }
            text.Append("appbar:");
            if (!bar.IsVisible)
            {
                text.Append(" (hidden)\n");
                return;
            }
            foreach (object button in bar.Buttons)
            {
                text.Append(" [").Append(ItemText(button)).Append(EnabledMark(button)).Append(']');
            }
            if (bar.MenuItems.Count > 0)
            {
                text.Append(bar.Buttons.Count > 0 ? " |" : "").Append(" menu:");
                foreach (object item in bar.MenuItems)
                {
                    text.Append(" [").Append(ItemText(item)).Append(EnabledMark(item)).Append(']');
                }
            }
            if (bar.Mode == ApplicationBarMode.Minimized)
            {
                text.Append(" (minimized)");
            }
            text.Append('\n');
        }

        static string ItemText(object item)
        {
            var menuItem = item as IApplicationBarMenuItem;
            if (menuItem != null && !string.IsNullOrEmpty(menuItem.Text))
            {
                return menuItem.Text;
            }
            var button = item as IApplicationBarIconButton;
            if (button != null && button.IconUri != null)
            {
                return System.IO.Path.GetFileNameWithoutExtension(button.IconUri.OriginalString);
            }
            return item == null ? "" : item.GetType().Name;
        }

        static string EnabledMark(object item)
        {
            var menuItem = item as IApplicationBarMenuItem;
            return menuItem != null && !menuItem.IsEnabled ? " (disabled)" : "";
        }

        /// <summary>The element's text or value as the user reads it.</summary>
        static string Value(FrameworkElement element)
        {
            TextBlock textBlock = element as TextBlock;
            if (textBlock != null)
            {
                return Quote(textBlock.Text);
            }
            TextBox textBox = element as TextBox;
            if (textBox != null)
            {
                return Quote(textBox.Text);
            }
            ToggleSwitch toggle = element as ToggleSwitch;
            if (toggle != null)
            {
                return Join(Plain(toggle.Header), toggle.IsChecked == true ? "on" : "off");
            }
            ToggleButton toggleButton = element as ToggleButton;
            if (toggleButton != null)
            {
                return Join(Plain(toggleButton.Content), toggleButton.IsChecked == true ? "on" : "off");
            }
            ListPicker picker = element as ListPicker;
            if (picker != null)
            {
                return Join(Plain(picker.Header), "= " + Label(picker.SelectedItem));
            }
            Pivot pivot = element as Pivot;
            if (pivot != null)
            {
                return Join(Plain(pivot.Title), "at " + Label(pivot.SelectedItem));
            }
            PivotItem pivotItem = element as PivotItem;
            if (pivotItem != null)
            {
                return Plain(pivotItem.Header);
            }
            ProgressBar progress = element as ProgressBar;
            if (progress != null)
            {
                return progress.IsIndeterminate ? "busy" : Number(progress.Value) + " of " + Number(progress.Minimum) + ".." + Number(progress.Maximum);
            }
            RangeBase range = element as RangeBase;
            if (range != null)
            {
                return "= " + Number(range.Value) + " of " + Number(range.Minimum) + ".." + Number(range.Maximum);
            }
            ContentControl content = element as ContentControl;
            if (content != null)
            {
                return Plain(content.Content);
            }
            Image image = element as Image;
            if (image != null)
            {
                BitmapImage bitmap = image.Source as BitmapImage;
                return bitmap != null && bitmap.UriSource != null ? "<" + bitmap.UriSource.OriginalString + ">" : image.Source != null ? "<image>" : "";
            }
            return "";
        }

        static string Join(string first, string second)
        {
            return first.Length == 0 ? second : first + " " + second;
        }

        /// <summary>A quoted text for a string or number; nothing for an element or empty content.</summary>
        static string Plain(object value)
        {
            if (value == null || value is DependencyObject)
            {
                return "";
            }
            return Quote(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"";
        }

        static string Number(double value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        static bool IsList(FrameworkElement element)
        {
            return element is ItemsControl || element is LongListSelector;
        }

        static object Selected(FrameworkElement element)
        {
            Selector selector = element as Selector;
            if (selector != null)
            {
                return selector.SelectedItem;
            }
            LongListSelector longList = element as LongListSelector;
            return longList == null ? null : longList.SelectedItem;
        }

        /// <summary>A group of a grouped LongListSelector, as a heading among the items.</summary>
        sealed class GroupHeader
        {
            public string Key;
        }

        /// <summary>The items of a list; those of a grouped LongListSelector from within its groups.</summary>
        public static IEnumerable<object> Items(FrameworkElement element)
        {
            return Entries(element).Where(i => !(i is GroupHeader));
        }

        /// <summary>The items, with a heading before each group of a grouped LongListSelector.</summary>
        static IEnumerable<object> Entries(FrameworkElement element)
        {
            ItemsControl itemsControl = element as ItemsControl;
            if (itemsControl != null)
            {
                return itemsControl.Items.Cast<object>().ToList();
            }
            LongListSelector longList = element as LongListSelector;
            if (longList == null || longList.ItemsSource == null)
            {
                return Enumerable.Empty<object>();
            }
            if (!longList.IsGroupingEnabled)
            {
                return longList.ItemsSource.Cast<object>().ToList();
            }
            var items = new List<object>();
            foreach (object group in longList.ItemsSource)
            {
                IEnumerable members = group as IEnumerable;
                List<object> list = members == null || group is string ? new List<object>() : members.Cast<object>().ToList();
                if (list.Count == 0)
                {
                    continue;
                }
                items.Add(new GroupHeader { Key = Property(group, "Key") ?? Convert.ToString(group, CultureInfo.InvariantCulture) });
                items.AddRange(list);
            }
            return items;
        }

        /// <summary>Whether the item shows that name (its Name, header, content or text).</summary>
        public static bool Matches(object item, string name)
        {
            return string.Equals(Label(item), name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>An item as a list shows it: its Name property; a pivot item its header.</summary>
        public static string Label(object item)
        {
            if (item == null)
            {
                return "(none)";
            }
            string text = item as string;
            if (text != null)
            {
                return text;
            }
            PivotItem pivotItem = item as PivotItem;
            if (pivotItem != null && pivotItem.Header != null && !(pivotItem.Header is DependencyObject))
            {
                return Convert.ToString(pivotItem.Header, CultureInfo.InvariantCulture);
            }
            ContentControl content = item as ContentControl;
            if (content != null && content.Content != null && !(content.Content is DependencyObject))
            {
                return Convert.ToString(content.Content, CultureInfo.InvariantCulture);
            }
            FrameworkElement element = item as FrameworkElement;
            if (element != null)
            {
                return string.IsNullOrEmpty(element.Name) ? element.GetType().Name : element.Name;
            }
            return Property(item, "Name") ?? Convert.ToString(item, CultureInfo.InvariantCulture);
        }

        /// <summary>A public property's value as text, also one an interface declares explicitly; null when there is none.</summary>
        static string Property(object item, string name)
        {
            Type type = item.GetType();
            // The most derived declaration (a "new" one hides its base's).
            PropertyInfo property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderByDescending(p => Depth(p.DeclaringType))
                .FirstOrDefault()
                ?? type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null && p.GetIndexParameters().Length == 0);
            if (property == null)
            {
                return null;
            }
            object value = property.GetValue(item);
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static int Depth(Type type)
        {
            int depth = 0;
            for (Type t = type; t != null; t = t.BaseType)
            {
                depth++;
            }
            return depth;
        }
    }
}
