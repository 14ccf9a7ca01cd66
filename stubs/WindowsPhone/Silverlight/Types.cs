// Stand-in for Silverlight's small System.Windows types (phone platform): enums, layout structs,
// routed event arguments, MessageBox, visual states.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    public struct GridLength
    {
        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
            : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public struct Duration
    {
        readonly TimeSpan? _timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
        }

        public static Duration Automatic
        {
            get { return new Duration(); }
        }
    }

    /// <summary>A property path: a binding path ("A.B.C") or, in code, a DependencyProperty.</summary>
    public sealed class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path ?? "";
        }

        public PropertyPath(object parameter)
        {
            Property = parameter as DependencyProperty;
            Path = Property != null ? Property.Name : Convert.ToString(parameter, CultureInfo.InvariantCulture);
        }

        public string Path { get; private set; }

        internal DependencyProperty Property { get; private set; }

        internal string[] Parts
        {
            get
            {
                string path = Path.Trim();
                if (path.Length == 0 || path == ".")
                {
                    return new string[0];
                }
                return path.Split('.').Select(p => p.Trim()).ToArray();
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs()
        {
        }

        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>No screen: the message is printed and OK is the answer.</summary>
    public static class MessageBox
    {
        /// <summary>
        /// Returns at once, where the Silverlight call blocks until the user closes the dialog.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.WriteLine("[messagebox] " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState NewState { get; internal set; }
    }

    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }

        /// <summary>
        /// Never raised here; Silverlight raises it when VisualStateManager.GoToState changes this
        /// group's state.
        /// </summary>
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;
    }

    /// <summary>No templates are drawn, so an element has only the groups set on it.</summary>
    public class VisualStateManager : DependencyObject
    {
        static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), new PropertyMetadata(null));

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            IList groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }
    }
}
