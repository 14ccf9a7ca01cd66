// Stand-in for Silverlight's System.Windows.Media, .Media.Imaging, .Media.Animation and .Shapes
// (phone platform): brushes, colours, transforms and projections as plain values;
// VisualTreeHelper over the element tree; bitmaps that remember their source; storyboards that
// complete as soon as they begin (the animated properties take their end values).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public sealed class Colors
    {
        public static Color Transparent
        {
            get { return Color.FromArgb(0, 255, 255, 255); }
        }

        public static Color Black
        {
            get { return Color.FromArgb(255, 0, 0, 0); }
        }

        public static Color White
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public abstract class Transform : DependencyObject
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));

        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty =
            DependencyProperty.Register("RotationX", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));

        public double RotationX
        {
            get { return (double)GetValue(RotationXProperty); }
            set { SetValue(RotationXProperty, value); }
        }
    }

    /// <summary>The element tree: panel children, content, items that are elements.</summary>
    public static class VisualTreeHelper
    {
        /// <summary>
        /// Only LogicalChildren are counted, so parts that a control template would add to
        /// Silverlight's visual tree are neither counted here nor returned by GetChild.
        /// </summary>
        public static int GetChildrenCount(DependencyObject reference)
        {
            FrameworkElement element = reference as FrameworkElement;
            if (element == null)
            {
                throw new ArgumentNullException("reference");
            }
            return element.LogicalChildren.Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            FrameworkElement element = reference as FrameworkElement;
            if (element == null)
            {
                throw new ArgumentNullException("reference");
            }
            return element.LogicalChildren.ElementAtOrDefault(childIndex);
        }

        /// <summary>Host: the popups that are open now, in the order they opened.</summary>
        public static IEnumerable<Popup> GetOpenPopups()
        {
            lock (Popup.Open)
            {
                return Popup.Open.ToArray();
            }
        }

        internal static UIElement ParentOf(UIElement element)
        {
            FrameworkElement framework = element as FrameworkElement;
            return framework == null ? null : framework.Parent as UIElement;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        /// <summary>
        /// This only copies the stream's bytes into Data, whereas Silverlight decodes the image
        /// here.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Data = copy.ToArray();
        }

        internal byte[] Data { get; private set; }

        internal bool HasStream
        {
            get { return Data != null; }
        }
    }

    /// <summary>
    /// A bitmap from a URI or a stream. Its file: an absolute file URI or path as it is, a
    /// relative one in the app's folder (the phone's install folder is the current directory).
    /// </summary>
    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        internal string LocalPath
        {
            get
            {
                if (UriSource == null)
                {
                    return null;
                }
                if (UriSource.IsAbsoluteUri)
                {
                    return UriSource.IsFile ? UriSource.LocalPath : null;
                }
                string path = UriSource.OriginalString;
                if (Path.IsPathRooted(path) && File.Exists(path))
                {
                    return path;
                }
                return Path.Combine(Directory.GetCurrentDirectory(), path.TrimStart('/', '\\'));
            }
        }

        public override string ToString()
        {
            return UriSource == null ? "" : UriSource.OriginalString;
        }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(Duration), typeof(Timeline), new PropertyMetadata(Duration.Automatic));

        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>Gives the animated property its end value.</summary>
        internal virtual void Finish(DependencyObject target, PropertyPath path)
        {
        }
    }

    public sealed class TimelineCollection : List<Timeline>
    {
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }

        internal override void Finish(DependencyObject target, PropertyPath path)
        {
            // With only From set, Silverlight animates from From to the property's base value, but
            // here From itself becomes the end value.
            double? end = To ?? From;
            if (target == null || path == null || !end.HasValue)
            {
                return;
            }
            DependencyProperty dp = path.Property;
            if (dp == null && path.Path.Length > 0)
            {
                string name = path.Path.Trim('(', ')');
                name = name.Substring(name.LastIndexOf('.') + 1);
                dp = DependencyProperty.Find(target.GetType(), name);
            }
            if (dp != null)
            {
                target.SetValue(dp, end.Value);
            }
        }
    }

    /// <summary>No frames are drawn: Begin sets each animation's end value and completes at once.</summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), new PropertyMetadata(null));

        public Storyboard()
        {
            Children = new TimelineCollection();
        }

        public TimelineCollection Children { get; private set; }

        /// <summary>The element whose name scope resolves TargetName (set by the XAML loader).</summary>
        internal FrameworkElement NameContext { get; set; }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        /// <summary>
        /// Here Completed is raised for each child and then for the storyboard before Begin
        /// returns, whereas in Silverlight it comes later on the UI thread, once the Duration has
        /// run.
        /// </summary>
        public void Begin()
        {
            foreach (Timeline child in Children.ToList())
            {
                DependencyObject target = (DependencyObject)child.GetValue(TargetProperty) ?? (DependencyObject)GetValue(TargetProperty);
                string name = (string)child.GetValue(TargetNameProperty) ?? (string)GetValue(TargetNameProperty);
                if (target == null && name != null && NameContext != null)
                {
                    target = NameContext.FindName(name) as DependencyObject;
                }
                // A target or property path that cannot be resolved is skipped silently here,
                // whereas Silverlight throws InvalidOperationException when it cannot resolve a
                // TargetName.
                child.Finish(target, (PropertyPath)child.GetValue(TargetPropertyProperty) ?? (PropertyPath)GetValue(TargetPropertyProperty));
                child.RaiseCompleted();
            }
            RaiseCompleted();
        }

        /// <summary>Nothing runs after Begin, so there is nothing to stop.</summary>
        public void Stop()
        {
        }
    }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
    }

    public sealed class Rectangle : Shape
    {
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that takes an element's XAML content.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class XmlLanguage
    {
        XmlLanguage(string tag)
        {
            IetfLanguageTag = tag;
        }

        public string IetfLanguageTag { get; private set; }

        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            if (ietfLanguageTag == null)
            {
                throw new ArgumentNullException("ietfLanguageTag");
            }
            return new XmlLanguage(ietfLanguageTag);
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : base(message)
        {
        }

        public XamlParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace System.Windows.Ink
{
    /// <summary>Ink strokes (namespace imported by the app, nothing of it used).</summary>
    public sealed class Stroke
    {
    }
}

namespace System.Windows.Resources
{
    /// <summary>A resource stream (namespace imported by the app, nothing of it used).</summary>
    public sealed class StreamResourceInfo
    {
    }
}

namespace System.Windows.Documents
{
    /// <summary>Text runs (namespace imported by the app, nothing of it used).</summary>
    public abstract class Inline : DependencyObject
    {
    }
}
