// Stand-in for Silverlight's dependency property system (phone platform): values per object,
// defaults from metadata, a change callback that fires when the value changes, DataContext
// inherited down the Parent chain, and the data bindings set on a property.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public struct DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
            : this()
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> _registry = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        public static readonly object UnsetValue = new object();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
            IsAttached = attached;
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        static DependencyProperty Add(DependencyProperty dp)
        {
            lock (_registry)
            {
                Dictionary<string, DependencyProperty> byName;
                if (!_registry.TryGetValue(dp.OwnerType, out byName))
                {
                    byName = new Dictionary<string, DependencyProperty>();
                    _registry[dp.OwnerType] = byName;
                }
                byName[dp.Name] = dp;
            }
            return dp;
        }

        /// <summary>The property of that name registered by the type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (_registry)
                {
                    Dictionary<string, DependencyProperty> byName;
                    DependencyProperty dp;
                    if (_registry.TryGetValue(t, out byName) && byName.TryGetValue(name, out dp))
                    {
                        return dp;
                    }
                }
            }
            return null;
        }

        internal object DefaultValue
        {
            get
            {
                object value = Metadata.DefaultValue;
                if (value == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
                {
                    return Activator.CreateInstance(PropertyType);
                }
                return value;
            }
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        List<BindingExpression> _bindings;

        protected DependencyObject()
        {
        }

        /// <summary>The UI thread's dispatcher (one for the whole app).</summary>
        public Dispatcher Dispatcher
        {
            get { return Deployment.UiDispatcher; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        /// <summary>The element DataContext is inherited from; FrameworkElement gives its Parent.</summary>
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        public object GetValue(DependencyProperty dp)
        {
            // No thread check is made here, unlike Silverlight, which throws
            // UnauthorizedAccessException when a DependencyObject's values are read off the UI
            // thread.
            object value;
            if (_values.TryGetValue(dp, out value))
            {
                return value;
            }
            if (dp.Inherits)
            {
                DependencyObject parent = InheritanceParent;
                if (parent != null)
                {
                    return parent.GetValue(dp);
                }
            }
            return dp.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return _values.ContainsKey(dp);
        }

        /// <summary>
        /// Sets the local value. A one-way binding on the property is replaced by it; a two-way
        /// binding stays and gets the value written to its source.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            // No thread check is made here either, unlike Silverlight, which throws
            // UnauthorizedAccessException when SetValue is called from a thread other than the UI
            // thread.
            BindingExpression binding = GetBinding(dp);
            if (binding != null && binding.ParentBinding.Mode != BindingMode.TwoWay)
            {
                RemoveBinding(binding);
                binding = null;
            }
            SetValueCore(dp, value, binding);
        }

        /// <summary>Sets the value as the control's own state change: bindings stay.</summary>
        internal void SetCurrentValue(DependencyProperty dp, object value)
        {
            SetValueCore(dp, value, GetBinding(dp));
        }

        /// <summary>Sets the value that a binding produced.</summary>
        internal void SetValueFromBinding(DependencyProperty dp, object value)
        {
            SetValueCore(dp, value, null);
        }

        void SetValueCore(DependencyProperty dp, object value, BindingExpression pushTo)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                ClearValue(dp);
                return;
            }
            object old = GetValue(dp);
            _values[dp] = value;
            if (!Equals(old, value))
            {
                OnValueChanged(dp, old, value);
            }
            if (pushTo != null)
            {
                pushTo.UpdateSource(value);
            }
        }

        public void ClearValue(DependencyProperty dp)
        {
            if (!_values.ContainsKey(dp))
            {
                return;
            }
            object old = GetValue(dp);
            _values.Remove(dp);
            object now = GetValue(dp);
            if (!Equals(old, now))
            {
                OnValueChanged(dp, old, now);
            }
        }

        void OnValueChanged(DependencyProperty dp, object old, object value)
        {
            OnPropertyChanged(new DependencyPropertyChangedEventArgs(dp, old, value));
            if (dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
            }
            if (dp.Inherits)
            {
                OnInheritedValueChanged();
            }
        }

        /// <summary>Called on every value change, before the metadata callback.</summary>
        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>The inherited DataContext may have changed: bindings re-read their source.</summary>
        internal virtual void OnInheritedValueChanged()
        {
            RefreshBindings();
        }

        internal void RefreshBindings()
        {
            if (_bindings == null)
            {
                return;
            }
            foreach (BindingExpression binding in _bindings.ToArray())
            {
                binding.Refresh();
            }
        }

        internal BindingExpression GetBinding(DependencyProperty dp)
        {
            if (_bindings == null)
            {
                return null;
            }
            return _bindings.Find(b => b.TargetProperty == dp);
        }

        internal void AddBinding(BindingExpression binding)
        {
            if (_bindings == null)
            {
                _bindings = new List<BindingExpression>();
            }
            if (binding.TargetProperty != null)
            {
                BindingExpression old = GetBinding(binding.TargetProperty);
                if (old != null)
                {
                    RemoveBinding(old);
                }
            }
            _bindings.Add(binding);
        }

        internal void RemoveBinding(BindingExpression binding)
        {
            binding.Detach();
            _bindings.Remove(binding);
        }
    }
}
