// Stand-in for Silverlight's System.Windows.Data (phone platform): Binding with a property path
// read against the DataContext (or Source / ElementName), kept current through
// INotifyPropertyChanged, and written back for Mode=TwoWay.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay,
        OneTime,
        TwoWay
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        public string StringFormat { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public object Source { get; set; }
        /// <summary>
        /// Silverlight's Binding also has members such as RelativeSource, UpdateSourceTrigger and
        /// ValidatesOnExceptions, while this stub's Binding has none of them.
        /// </summary>
        public string ElementName { get; set; }
    }

    /// <summary>A binding in force on one target property.</summary>
    public class BindingExpression
    {
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _subscriptions = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        readonly FrameworkElement _mentor;
        bool _updatingTarget;
        bool _updatingSource;
        object _leafOwner;
        PropertyInfo _leafProperty;
        bool _evaluatedOnce;
        bool _hasLast;
        object _lastRaw;

        internal BindingExpression(Binding binding, DependencyObject target, DependencyProperty dp, PropertyInfo clrProperty, FrameworkElement mentor)
        {
            ParentBinding = binding;
            Target = target;
            TargetProperty = dp;
            TargetClrProperty = clrProperty;
            _mentor = mentor;
        }

        public Binding ParentBinding { get; private set; }
        internal DependencyObject Target { get; private set; }
        internal DependencyProperty TargetProperty { get; private set; }
        internal PropertyInfo TargetClrProperty { get; private set; }

        Type TargetType
        {
            get { return TargetProperty != null ? TargetProperty.PropertyType : TargetClrProperty.PropertyType; }
        }

        object SourceObject()
        {
            if (ParentBinding.Source != null)
            {
                return ParentBinding.Source;
            }
            FrameworkElement element = Target as FrameworkElement ?? _mentor;
            if (ParentBinding.ElementName != null)
            {
                return element == null ? null : element.FindName(ParentBinding.ElementName);
            }
            if (element == null)
            {
                return null;
            }
            if (TargetProperty == FrameworkElement.DataContextProperty && element == Target)
            {
                DependencyObject parent = element.InheritanceParent;
                return parent == null ? null : parent.GetValue(FrameworkElement.DataContextProperty);
            }
            return element.DataContext;
        }

        /// <summary>Re-reads the source and sets the target.</summary>
        internal void Refresh()
        {
            if (ParentBinding.Mode == BindingMode.OneTime && _evaluatedOnce)
            {
                return;
            }
            Unsubscribe();
            object value;
            bool resolved = Resolve(SourceObject(), out value);
            _evaluatedOnce = true;
            if (_hasLast && resolved && Equals(value, _lastRaw))
            {
                return;
            }
            _hasLast = resolved;
            _lastRaw = value;
            if (!resolved)
            {
                value = ParentBinding.FallbackValue;
            }
            else
            {
                if (value == null && ParentBinding.TargetNullValue != null)
                {
                    value = ParentBinding.TargetNullValue;
                }
                if (ParentBinding.Converter != null)
                {
                    value = ParentBinding.Converter.Convert(value, TargetType, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
                }
                if (ParentBinding.StringFormat != null && value != null)
                {
                    string format = ParentBinding.StringFormat.Contains("{") ? ParentBinding.StringFormat : "{0:" + ParentBinding.StringFormat + "}";
                    value = string.Format(CultureInfo.CurrentCulture, format, value);
                }
            }
            SetTarget(value);
        }

        bool Resolve(object source, out object value)
        {
            value = source;
            _leafOwner = null;
            _leafProperty = null;
            string[] parts = ParentBinding.Path == null ? new string[0] : ParentBinding.Path.Parts;
            for (int i = 0; i < parts.Length; i++)
            {
                if (value == null)
                {
                    return false;
                }
                string part = parts[i];
                int bracket = part.IndexOf('[');
                string name = bracket >= 0 ? part.Substring(0, bracket) : part;
                Subscribe(value, name);
                object owner = value;
                if (name.Length > 0)
                {
                    PropertyInfo property = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                    if (property == null)
                    {
                        return false;
                    }
                    if (i == parts.Length - 1 && bracket < 0)
                    {
                        _leafOwner = owner;
                        _leafProperty = property;
                    }
                    value = property.GetValue(owner, null);
                }
                if (bracket >= 0)
                {
                    string index = part.Substring(bracket + 1).TrimEnd(']');
                    IList list = value as IList;
                    int number;
                    if (list != null && int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        value = number >= 0 && number < list.Count ? list[number] : null;
                    }
                    else if (value is IDictionary)
                    {
                        value = ((IDictionary)value)[index];
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Listens for changes of the named property (or of all, reported with no name).</summary>
        void Subscribe(object source, string name)
        {
            INotifyPropertyChanged notifier = source as INotifyPropertyChanged;
            if (notifier == null)
            {
                return;
            }
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || name.Length == 0)
                {
                    SourceChanged();
                }
            };
            notifier.PropertyChanged += handler;
            _subscriptions.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(notifier, handler));
        }

        void Unsubscribe()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Key.PropertyChanged -= subscription.Value;
            }
            _subscriptions.Clear();
        }

        void SourceChanged()
        {
            if (_updatingSource)
            {
                return;
            }
            if (Target.CheckAccess())
            {
                Refresh();
            }
            else
            {
                Target.Dispatcher.BeginInvoke(new Action(Refresh));
            }
        }

        void SetTarget(object value)
        {
            try
            {
                value = XamlValues.ConvertForTarget(value, TargetType);
            }
            catch (Exception e)
            {
                Report("cannot convert " + (value == null ? "null" : value.GetType().Name), e);
                return;
            }
            _updatingTarget = true;
            try
            {
                if (TargetProperty != null)
                {
                    Target.SetValueFromBinding(TargetProperty, value);
                }
                else
                {
                    TargetClrProperty.SetValue(Target, value, null);
                }
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        /// <summary>TwoWay: the target changed, so the source property is written.</summary>
        internal void UpdateSource(object value)
        {
            // Silverlight's BindingExpression has a public UpdateSource() that takes no argument
            // and writes the target's current value; this stub's version is internal and is handed
            // the value to write.
            if (_updatingTarget || ParentBinding.Mode != BindingMode.TwoWay)
            {
                return;
            }
            if (_leafProperty == null)
            {
                object ignored;
                Resolve(SourceObject(), out ignored);
            }
            if (_leafProperty == null || !_leafProperty.CanWrite)
            {
                return;
            }
            try
            {
                if (ParentBinding.Converter != null)
                {
                    value = ParentBinding.Converter.ConvertBack(value, _leafProperty.PropertyType, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
                }
                value = XamlValues.ConvertForTarget(value, _leafProperty.PropertyType);
            }
            catch (Exception e)
            {
                Report("cannot write back", e);
                return;
            }
            _updatingSource = true;
            try
            {
                _leafProperty.SetValue(_leafOwner, value, null);
                if (_leafProperty.CanRead)
                {
                    _lastRaw = _leafProperty.GetValue(_leafOwner, null);
                    _hasLast = true;
                }
            }
            catch (TargetInvocationException e)
            {
                Report("source setter failed", e.InnerException ?? e);
            }
            finally
            {
                _updatingSource = false;
            }
        }

        void Report(string what, Exception e)
        {
            Console.Error.WriteLine("[binding] " + (ParentBinding.Path == null ? "" : ParentBinding.Path.Path) + ": " + what + ": " + e.Message);
        }

        internal void Detach()
        {
            Unsubscribe();
        }
    }

    internal static class BindingOperations
    {
        /// <summary>
        /// Silverlight's BindingOperations is public, and its SetBinding takes only the target, a
        /// DependencyProperty and a BindingBase. This stub's class is internal, its SetBinding also
        /// takes a mentor element, and a second overload binds a plain CLR property.
        /// </summary>
        internal static BindingExpression SetBinding(DependencyObject target, DependencyProperty dp, Binding binding, FrameworkElement mentor)
        {
            var expression = new BindingExpression(binding, target, dp, null, mentor);
            target.AddBinding(expression);
            expression.Refresh();
            return expression;
        }

        internal static BindingExpression SetBinding(DependencyObject target, PropertyInfo property, Binding binding, FrameworkElement mentor)
        {
            var expression = new BindingExpression(binding, target, null, property, mentor);
            target.AddBinding(expression);
            expression.Refresh();
            return expression;
        }
    }
}
