// Stand-in for Silverlight's XAML reader (phone platform), used by Application.LoadComponent:
// builds an element tree from XAML. Elements are found by namespace (the standard presentation
// URI, clr-namespace:NS[;assembly=...]); x:Name goes into the document's name scope; event
// attributes are wired to the root component's methods (any access level); plain values are
// converted from their text; property elements, attached properties (Owner.Property, through
// the owner's static SetProperty; an unknown owner or property only styles the drawing, so it
// is skipped), content, children and items are set; {Binding ...} binds to the DataContext,
// {StaticResource key} looks in the enclosing and app resources (null when absent, as for the
// phone's theme resources), {x:Null} is null. DataTemplate keeps its XAML until LoadContent.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Emitted by the XAML build step for each page or control: the XAML path in the app
    /// ("/View/X.xaml") and the class it defines, so a frame can find the page for a URI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlComponentAttribute : Attribute
    {
        public XamlComponentAttribute(string path, Type type)
        {
            Path = path;
            Type = type;
        }

        public string Path { get; private set; }
        public Type Type { get; private set; }

        /// <summary>The class for a page URI ("/View/X.xaml?a=b", also "/Asm;component/View/X.xaml").</summary>
        internal static Type FindType(string uri)
        {
            string path = uri;
            int cut = path.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0)
            {
                path = path.Substring(0, cut);
            }
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                path = path.Substring(component + ";component".Length);
            }
            path = "/" + path.TrimStart('/');
            var assemblies = new List<Assembly>();
            if (Application.Current != null)
            {
                assemblies.Add(Application.Current.GetType().Assembly);
            }
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in assemblies.Distinct())
            {
                foreach (XamlComponentAttribute attribute in assembly.GetCustomAttributes<XamlComponentAttribute>())
                {
                    if (string.Equals(attribute.Path, path, StringComparison.OrdinalIgnoreCase))
                    {
                        return attribute.Type;
                    }
                }
            }
            return null;
        }
    }

    internal sealed class XamlLoader
    {
        internal const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string CompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        static readonly string[] PresentationNamespaces =
        {
            "http://schemas.microsoft.com/winfx/2006/xaml/presentation",
            "http://schemas.microsoft.com/client/2007"
        };

        static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Data",
            "System.Windows.Documents", "System.Windows.Input", "System.Windows.Media", "System.Windows.Media.Animation",
            "System.Windows.Media.Imaging", "System.Windows.Shapes", "System.Windows.Navigation"
        };

        static readonly Dictionary<XName, Type> _types = new Dictionary<XName, Type>();

        readonly object _eventTarget;
        readonly NameScope _scope;
        readonly Assembly _localAssembly;
        readonly string _source;
        readonly List<object> _ancestors;
        readonly HashSet<string> _ignorable;

        XamlLoader(object eventTarget, NameScope scope, Assembly localAssembly, string source, IEnumerable<object> ancestors, HashSet<string> ignorable)
        {
            _eventTarget = eventTarget;
            _scope = scope;
            _localAssembly = localAssembly;
            _source = source;
            _ancestors = new List<object>(ancestors);
            _ignorable = ignorable;
        }

        /// <summary>Builds the XAML onto the component, which becomes the root of a new name scope.</summary>
        internal static void Load(object component, string xaml, Assembly localAssembly, string source)
        {
            XDocument document;
            try
            {
                document = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            }
            catch (XmlException e)
            {
                throw new XamlParseException(source + ": " + e.Message, e);
            }
            var ignorable = new HashSet<string> { CompatibilityNamespace };
            XAttribute ignore = document.Root.Attribute(XName.Get("Ignorable", CompatibilityNamespace));
            if (ignore != null)
            {
                foreach (string prefix in ignore.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    XNamespace ns = document.Root.GetNamespaceOfPrefix(prefix);
                    if (ns != null)
                    {
                        ignorable.Add(ns.NamespaceName);
                    }
                }
            }
            var scope = new NameScope();
            NameScope.SetNameScope(component, scope);
            var loader = new XamlLoader(component, scope, localAssembly, source, new object[0], ignorable);
            loader.Build(document.Root, component, null);
        }

        /// <summary>Builds a template's content: a new name scope, handlers wired to the template's page.</summary>
        internal static DependencyObject LoadTemplate(DataTemplate template)
        {
            XElement content = template.Xaml.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
            if (content == null)
            {
                return null;
            }
            XamlLoader owner = template.Loader;
            var scope = new NameScope();
            var loader = new XamlLoader(owner._eventTarget, scope, owner._localAssembly, owner._source, template.Ancestors, owner._ignorable);
            object root = loader.Build(content, null, null);
            NameScope.SetNameScope(root, scope);
            return root as DependencyObject;
        }

        XamlParseException Error(XObject at, string message)
        {
            IXmlLineInfo info = at;
            string where = info != null && info.HasLineInfo() ? string.Format(CultureInfo.InvariantCulture, " (line {0}, position {1})", info.LineNumber, info.LinePosition) : "";
            return new XamlParseException(_source + where + ": " + message);
        }

        Type ResolveType(XName name)
        {
            lock (_types)
            {
                Type cached;
                if (_types.TryGetValue(name, out cached))
                {
                    return cached;
                }
            }
            Type type = null;
            string ns = name.NamespaceName;
            if (PresentationNamespaces.Contains(ns))
            {
                Assembly platform = typeof(XamlLoader).Assembly;
                type = PresentationClrNamespaces.Select(clr => platform.GetType(clr + "." + name.LocalName)).FirstOrDefault(t => t != null && t.IsPublic);
            }
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clr = ns.Substring("clr-namespace:".Length);
                int semicolon = clr.IndexOf(';');
                if (semicolon >= 0)
                {
                    clr = clr.Substring(0, semicolon);
                }
                string fullName = clr + "." + name.LocalName;
                var assemblies = new List<Assembly> { _localAssembly, typeof(XamlLoader).Assembly };
                assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
                type = assemblies.Distinct().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            }
            if (type != null)
            {
                lock (_types)
                {
                    _types[name] = type;
                }
            }
            return type;
        }

        object Build(XElement element, object instance, FrameworkElement mentor)
        {
            Type type = ResolveType(element.Name);
            if (type == null)
            {
                throw Error(element, "unknown element " + element.Name.LocalName + " (" + element.Name.NamespaceName + ")");
            }
            if (instance == null)
            {
                if (type == typeof(DataTemplate))
                {
                    return new DataTemplate(element, this, _ancestors.ToArray());
                }
                try
                {
                    instance = Activator.CreateInstance(type);
                }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    throw new XamlParseException(Error(element, "creating " + type.Name + " failed: " + inner.Message).Message, inner);
                }
                FrameworkElement.SetOwnerScope(instance, _scope);
            }
            else if (!type.IsInstanceOfType(instance))
            {
                throw Error(element, instance.GetType().Name + " is not a " + type.Name);
            }
            FrameworkElement framework = instance as FrameworkElement;
            if (framework != null)
            {
                mentor = framework;
            }
            XAttribute nameAttribute = element.Attribute(XName.Get("Name", XamlNamespace)) ?? (framework != null ? element.Attribute("Name") : null);
            if (nameAttribute != null)
            {
                _scope.Register(nameAttribute.Value, instance);
                if (framework != null)
                {
                    framework.Name = nameAttribute.Value;
                }
            }
            _ancestors.Add(instance);
            try
            {
                foreach (XAttribute attribute in element.Attributes())
                {
                    ApplyAttribute(element, instance, type, attribute, mentor);
                }
                var text = new StringBuilder();
                foreach (XNode node in element.Nodes())
                {
                    XText textNode = node as XText;
                    if (textNode != null)
                    {
                        text.Append(textNode.Value);
                        continue;
                    }
                    XElement child = node as XElement;
                    if (child == null || _ignorable.Contains(child.Name.NamespaceName))
                    {
                        continue;
                    }
                    int dot = child.Name.LocalName.IndexOf('.');
                    if (dot >= 0)
                    {
                        ApplyPropertyElement(child, instance, type, child.Name.LocalName.Substring(0, dot), child.Name.LocalName.Substring(dot + 1), mentor);
                    }
                    else
                    {
                        AddContent(element, instance, type, child, Build(child, null, mentor));
                    }
                }
                string content = string.Join(" ", text.ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                if (content.Length > 0)
                {
                    AddContent(element, instance, type, null, content);
                }
            }
            finally
            {
                _ancestors.RemoveAt(_ancestors.Count - 1);
            }
            Storyboard storyboard = instance as Storyboard;
            if (storyboard != null)
            {
                storyboard.NameContext = mentor;
            }
            return instance;
        }

        void ApplyAttribute(XElement element, object instance, Type type, XAttribute attribute, FrameworkElement mentor)
        {
            if (attribute.IsNamespaceDeclaration)
            {
                return;
            }
            string ns = attribute.Name.NamespaceName;
            string local = attribute.Name.LocalName;
            if (ns == XamlNamespace || _ignorable.Contains(ns) || (ns.Length == 0 && local == "Name" && instance is FrameworkElement))
            {
                return;
            }
            int dot = local.IndexOf('.');
            if (dot >= 0)
            {
                Type owner = ResolveType(XName.Get(local.Substring(0, dot), ns.Length == 0 ? element.GetDefaultNamespace().NamespaceName : ns));
                string property = local.Substring(dot + 1);
                if (owner == null)
                {
                    return;
                }
                if (!owner.IsAssignableFrom(type))
                {
                    SetAttached(attribute, instance, owner, property, attribute.Value, mentor);
                    return;
                }
                local = property;
            }
            EventInfo eventInfo = type.GetEvent(local);
            if (eventInfo != null)
            {
                WireEvent(attribute, instance, eventInfo, attribute.Value);
                return;
            }
            PropertyInfo propertyInfo = FindProperty(type, local);
            string value = attribute.Value;
            if (IsMarkupExtension(value))
            {
                MarkupExtension extension = MarkupExtension.Parse(value, attribute);
                if (extension.Name == "Binding")
                {
                    SetBinding(attribute, instance, type, local, propertyInfo, CreateBinding(extension, attribute), mentor);
                    return;
                }
                // {TemplateBinding} is dropped here, so the property keeps its default value,
                // whereas Silverlight links it to the matching property of the templated control.
                if (extension.Name == "TemplateBinding")
                {
                    return;
                }
                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    SetProperty(attribute, instance, propertyInfo, ProvideValue(extension, attribute));
                }
                return;
            }
            if (value.StartsWith("{}", StringComparison.Ordinal))
            {
                value = value.Substring(2);
            }
            // An attribute that names no writable public property is skipped without error,
            // whereas Silverlight's XAML reader throws a XamlParseException for an unknown
            // property.
            if (propertyInfo == null || !propertyInfo.CanWrite)
            {
                return;
            }
            SetProperty(attribute, instance, propertyInfo, ConvertText(attribute, value, propertyInfo.PropertyType));
        }

        static bool IsMarkupExtension(string value)
        {
            return value.StartsWith("{", StringComparison.Ordinal) && !value.StartsWith("{}", StringComparison.Ordinal);
        }

        object ConvertText(XObject at, string value, Type type)
        {
            try
            {
                return XamlValues.FromString(value, type);
            }
            catch (Exception e)
            {
                throw new XamlParseException(Error(at, "cannot convert \"" + value + "\" to " + type.Name).Message, e);
            }
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        void SetProperty(XObject at, object instance, PropertyInfo property, object value)
        {
            if (value == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
            {
                return;
            }
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
            {
                string text = value as string;
                value = text != null ? ConvertText(at, text, property.PropertyType) : XamlValues.ConvertForTarget(value, property.PropertyType);
            }
            try
            {
                property.SetValue(instance, value, null);
            }
            catch (TargetInvocationException e)
            {
                throw new XamlParseException(Error(at, "setting " + property.Name + " failed").Message, e.InnerException ?? e);
            }
        }

        void WireEvent(XObject at, object instance, EventInfo eventInfo, string methodName)
        {
            MethodInfo method = null;
            for (Type t = _eventTarget.GetType(); t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodName);
            }
            if (method == null)
            {
                throw Error(at, _eventTarget.GetType().Name + " has no method " + methodName + " for " + eventInfo.Name);
            }
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, _eventTarget, method, false);
            if (handler == null)
            {
                throw Error(at, methodName + " does not fit " + eventInfo.Name + " (" + eventInfo.EventHandlerType.Name + ")");
            }
            eventInfo.AddEventHandler(instance, handler);
        }

        void SetAttached(XObject at, object instance, Type owner, string property, object value, FrameworkElement mentor)
        {
            string text = value as string;
            if (text != null && IsMarkupExtension(text))
            {
                MarkupExtension extension = MarkupExtension.Parse(text, at);
                if (extension.Name == "Binding")
                {
                    DependencyProperty dp = DependencyProperty.Find(owner, property);
                    DependencyObject target = instance as DependencyObject;
                    if (dp != null && target != null)
                    {
                        BindTo(target, dp, null, CreateBinding(extension, at), mentor);
                    }
                    return;
                }
                value = ProvideValue(extension, at);
            }
            MethodInfo setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "Set" + property && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(instance));
            if (setter == null)
            {
                return;
            }
            Type valueType = setter.GetParameters()[1].ParameterType;
            if (value is string && valueType != typeof(string) && valueType != typeof(object))
            {
                value = ConvertText(at, (string)value, valueType);
            }
            setter.Invoke(null, new[] { instance, value });
        }

        void SetBinding(XObject at, object instance, Type type, string property, PropertyInfo propertyInfo, Binding binding, FrameworkElement mentor)
        {
            DependencyObject target = instance as DependencyObject;
            DependencyProperty dp = target == null ? null : DependencyProperty.Find(type, property);
            if (dp == null && (propertyInfo == null || !propertyInfo.CanWrite || target == null))
            {
                throw Error(at, "cannot bind " + type.Name + "." + property);
            }
            BindTo(target, dp, propertyInfo, binding, mentor);
        }

        static void BindTo(DependencyObject target, DependencyProperty dp, PropertyInfo property, Binding binding, FrameworkElement mentor)
        {
            BindingExpression expression = dp != null
                ? BindingOperations.SetBinding(target, dp, binding, mentor)
                : BindingOperations.SetBinding(target, property, binding, mentor);
            if (!(target is FrameworkElement) && mentor != null)
            {
                mentor.AddMentoredBinding(expression);
            }
        }

        Binding CreateBinding(MarkupExtension extension, XObject at)
        {
            var binding = new Binding();
            if (extension.Positional.Count > 0)
            {
                binding.Path = new PropertyPath(extension.Positional[0]);
            }
            foreach (KeyValuePair<string, string> pair in extension.Named)
            {
                // Keys other than these nine, such as RelativeSource, ValidatesOnExceptions or
                // NotifyOnValidationError, fall through the switch and are silently dropped,
                // whereas Silverlight applies them to the binding.
                switch (pair.Key)
                {
                    case "Path":
                        binding.Path = new PropertyPath(pair.Value);
                        break;
                    case "Mode":
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), pair.Value, true);
                        break;
                    case "Converter":
                        binding.Converter = ValueOf(pair.Value, at) as IValueConverter;
                        break;
                    case "ConverterParameter":
                        binding.ConverterParameter = ValueOf(pair.Value, at);
                        break;
                    case "ElementName":
                        binding.ElementName = pair.Value;
                        break;
                    case "Source":
                        binding.Source = ValueOf(pair.Value, at);
                        break;
                    case "StringFormat":
                        binding.StringFormat = pair.Value;
                        break;
                    case "FallbackValue":
                        binding.FallbackValue = ValueOf(pair.Value, at);
                        break;
                    case "TargetNullValue":
                        binding.TargetNullValue = ValueOf(pair.Value, at);
                        break;
                }
            }
            return binding;
        }

        object ValueOf(string text, XObject at)
        {
            return IsMarkupExtension(text) ? ProvideValue(MarkupExtension.Parse(text, at), at) : text;
        }

        object ProvideValue(MarkupExtension extension, XObject at)
        {
            switch (extension.Name)
            {
                case "StaticResource":
                    return FindResource(extension.Positional.FirstOrDefault() ?? extension.Named.Where(p => p.Key == "ResourceKey").Select(p => p.Value).FirstOrDefault());
                case "x:Null":
                case "Null":
                    return null;
                default:
                    throw Error(at, "unsupported markup extension {" + extension.Name + "}");
            }
        }

        object FindResource(string key)
        {
            for (int i = _ancestors.Count - 1; i >= 0; i--)
            {
                FrameworkElement element = _ancestors[i] as FrameworkElement;
                ResourceDictionary dictionary = element != null && element.HasResources ? element.Resources : _ancestors[i] as ResourceDictionary;
                if (dictionary == null && _ancestors[i] is Application)
                {
                    dictionary = ((Application)_ancestors[i]).Resources;
                }
                if (dictionary != null && dictionary.Contains(key))
                {
                    return dictionary[key];
                }
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.Contains(key))
            {
                return Application.Current.Resources[key];
            }
            // Silverlight's reader throws a XamlParseException when a StaticResource key is found
            // in no dictionary; the null given here instead reaches SetProperty, which leaves a
            // non-nullable value-type property untouched.
            return null;
        }

        void ApplyPropertyElement(XElement child, object instance, Type type, string ownerName, string property, FrameworkElement mentor)
        {
            Type owner = ResolveType(XName.Get(ownerName, child.Name.NamespaceName));
            if (owner == null)
            {
                throw Error(child, "unknown type " + ownerName);
            }
            var values = new List<KeyValuePair<XElement, object>>();
            foreach (XElement item in child.Elements())
            {
                if (!_ignorable.Contains(item.Name.NamespaceName))
                {
                    values.Add(new KeyValuePair<XElement, object>(item, Build(item, null, mentor)));
                }
            }
            if (values.Count == 0 && child.Value.Trim().Length > 0)
            {
                values.Add(new KeyValuePair<XElement, object>(null, child.Value.Trim()));
            }
            if (!owner.IsAssignableFrom(type))
            {
                MethodInfo getter = owner.GetMethod("Get" + property, BindingFlags.Public | BindingFlags.Static);
                IList list = getter != null && getter.GetParameters().Length == 1 && getter.GetParameters()[0].ParameterType.IsInstanceOfType(instance) ? getter.Invoke(null, new[] { instance }) as IList : null;
                foreach (KeyValuePair<XElement, object> value in values)
                {
                    if (list != null)
                    {
                        list.Add(value.Value);
                    }
                    else
                    {
                        SetAttached(child, instance, owner, property, value.Value, mentor);
                    }
                }
                return;
            }
            PropertyInfo propertyInfo = FindProperty(type, property);
            if (propertyInfo == null)
            {
                // A property element for a property the type lacks is ignored after its children
                // have been built, whereas Silverlight throws a XamlParseException.
                return;
            }
            foreach (KeyValuePair<XElement, object> value in values)
            {
                AddToProperty(child, instance, propertyInfo, value.Key, value.Value, values.Count);
            }
        }

        void AddContent(XElement element, object instance, Type type, XElement child, object value)
        {
            string name = null;
            for (Type t = type; t != null && name == null; t = t.BaseType)
            {
                ContentPropertyAttribute attribute = t.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (attribute != null)
                {
                    name = attribute.Name;
                }
            }
            if (name == null)
            {
                IList list = instance as IList;
                if (list != null)
                {
                    list.Add(value);
                    return;
                }
                ResourceDictionary dictionary = instance as ResourceDictionary;
                if (dictionary != null)
                {
                    dictionary.Add(ResourceKey(child), value);
                    return;
                }
                throw Error(child ?? (XObject)element, type.Name + " takes no content");
            }
            AddToProperty(child ?? (XObject)element, instance, FindProperty(type, name), child, value, 0);
        }

        /// <summary>Adds the value to a collection property, or sets the property to it.</summary>
        void AddToProperty(XObject at, object instance, PropertyInfo property, XElement child, object value, int count)
        {
            object current = property.GetValue(instance, null);
            bool assignable = value == null || property.PropertyType.IsInstanceOfType(value);
            ResourceDictionary dictionary = current as ResourceDictionary;
            if (dictionary != null && !(value is ResourceDictionary))
            {
                dictionary.Add(ResourceKey(child), value);
                return;
            }
            IList list = current as IList;
            if (list != null && !(assignable && count == 1 && property.CanWrite))
            {
                list.Add(value);
                return;
            }
            if (!property.CanWrite)
            {
                throw Error(at, property.Name + " cannot be set");
            }
            SetProperty(at, instance, property, value);
        }

        object ResourceKey(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            XAttribute key = element.Attribute(XName.Get("Key", XamlNamespace)) ?? element.Attribute(XName.Get("Name", XamlNamespace));
            if (key == null)
            {
                throw Error(element, "a resource needs x:Key");
            }
            return key.Value;
        }

        /// <summary>A parsed {Name positional, Key=Value} markup extension.</summary>
        sealed class MarkupExtension
        {
            public string Name;
            public readonly List<string> Positional = new List<string>();
            public readonly List<KeyValuePair<string, string>> Named = new List<KeyValuePair<string, string>>();

            public static MarkupExtension Parse(string text, XObject at)
            {
                text = text.Trim();
                if (!text.EndsWith("}", StringComparison.Ordinal))
                {
                    throw new XamlParseException("bad markup extension " + text);
                }
                string body = text.Substring(1, text.Length - 2).Trim();
                int space = body.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
                var extension = new MarkupExtension { Name = space < 0 ? body : body.Substring(0, space) };
                if (extension.Name.StartsWith("x:", StringComparison.Ordinal))
                {
                    extension.Name = "x:" + extension.Name.Substring(2);
                }
                string rest = space < 0 ? "" : body.Substring(space + 1);
                foreach (string part in SplitArguments(rest))
                {
                    int equals = IndexOfTopLevel(part, '=');
                    if (equals < 0)
                    {
                        extension.Positional.Add(Unquote(part.Trim()));
                    }
                    else
                    {
                        extension.Named.Add(new KeyValuePair<string, string>(part.Substring(0, equals).Trim(), Unquote(part.Substring(equals + 1).Trim())));
                    }
                }
                return extension;
            }

            static string Unquote(string value)
            {
                if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                {
                    return value.Substring(1, value.Length - 2);
                }
                return value;
            }

            static int IndexOfTopLevel(string text, char wanted)
            {
                int depth = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == '{')
                    {
                        depth++;
                    }
                    else if (text[i] == '}')
                    {
                        depth--;
                    }
                    else if (text[i] == wanted && depth == 0)
                    {
                        return i;
                    }
                }
                return -1;
            }

            static IEnumerable<string> SplitArguments(string text)
            {
                int depth = 0;
                char quote = '\0';
                int start = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (quote != '\0')
                    {
                        if (c == quote)
                        {
                            quote = '\0';
                        }
                    }
                    else if (c == '\'' || c == '"')
                    {
                        quote = c;
                    }
                    else if (c == '{')
                    {
                        depth++;
                    }
                    else if (c == '}')
                    {
                        depth--;
                    }
                    else if (c == ',' && depth == 0)
                    {
                        if (text.Substring(start, i - start).Trim().Length > 0)
                        {
                            yield return text.Substring(start, i - start);
                        }
                        start = i + 1;
                    }
                }
                if (text.Substring(start).Trim().Length > 0)
                {
                    yield return text.Substring(start);
                }
            }
        }
    }

    /// <summary>Text and bound values converted to a property's type.</summary>
    internal static class XamlValues
    {
        internal static object FromString(string text, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }
            string value = text.Trim();
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value, true);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(value);
            }
            if (type == typeof(double) || type == typeof(float))
            {
                double number = string.Equals(value, "Auto", StringComparison.OrdinalIgnoreCase) ? double.NaN : double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                return type == typeof(float) ? (object)(float)number : number;
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Thickness))
            {
                double[] parts = Numbers(value);
                switch (parts.Length)
                {
                    case 1:
                        return new Thickness(parts[0]);
                    case 2:
                        return new Thickness(parts[0], parts[1], parts[0], parts[1]);
                    case 4:
                        return new Thickness(parts[0], parts[1], parts[2], parts[3]);
                }
                throw new FormatException("bad Thickness " + value);
            }
            if (type == typeof(GridLength))
            {
                if (string.Equals(value, "Auto", StringComparison.OrdinalIgnoreCase))
                {
                    return GridLength.Auto;
                }
                if (value.EndsWith("*", StringComparison.Ordinal))
                {
                    string factor = value.TrimEnd('*');
                    return new GridLength(factor.Length == 0 ? 1 : double.Parse(factor, CultureInfo.InvariantCulture), GridUnitType.Star);
                }
                return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Color))
            {
                return ParseColor(value);
            }
            if (type == typeof(Brush) || type == typeof(SolidColorBrush))
            {
                return new SolidColorBrush(ParseColor(value));
            }
            if (type == typeof(Uri))
            {
                return new Uri(value, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(ImageSource) || type == typeof(Media.Imaging.BitmapSource) || type == typeof(Media.Imaging.BitmapImage))
            {
                return value.Length == 0 ? null : new Media.Imaging.BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(Duration))
            {
                // Only "Automatic" is treated as a keyword here, so "Forever", which Silverlight's
                // Duration accepts, goes to TimeSpan.Parse, fails, and surfaces as a
                // XamlParseException from ConvertText.
                return string.Equals(value, "Automatic", StringComparison.OrdinalIgnoreCase) ? Duration.Automatic : new Duration(TimeSpan.Parse(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(PropertyPath))
            {
                return new PropertyPath(value);
            }
            if (type == typeof(XmlLanguage))
            {
                return XmlLanguage.GetLanguage(value);
            }
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            if (converter != null && converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromInvariantString(value);
            }
            throw new NotSupportedException("no conversion from text to " + type.Name);
        }

        static double[] Numbers(string value)
        {
            return value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
        }

        static Color ParseColor(string value)
        {
            if (value.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = value.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                }
                if (hex.Length == 6)
                {
                    hex = "FF" + hex;
                }
                uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            PropertyInfo named = typeof(Colors).GetProperty(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
            {
                throw new FormatException("unknown colour " + value);
            }
            return (Color)named.GetValue(null, null);
        }

        /// <summary>A bound value as the target property's type.</summary>
        internal static object ConvertForTarget(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            string text = value as string;
            if (text != null)
            {
                return FromString(text, type);
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return Enum.ToObject(target, value);
            }
            if (value is Uri && typeof(ImageSource).IsAssignableFrom(type))
            {
                return new Media.Imaging.BitmapImage((Uri)value);
            }
            if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
            {
                return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            throw new InvalidCastException(value.GetType().Name + " to " + type.Name);
        }
    }
}

namespace System.Windows
{
    using System.Windows.Markup;
    using System.Xml.Linq;

    public abstract class FrameworkTemplate : DependencyObject
    {
    }

    /// <summary>A data template: its XAML is kept and built anew by each LoadContent.</summary>
    public class DataTemplate : FrameworkTemplate
    {
        internal DataTemplate(XElement xaml, XamlLoader loader, object[] ancestors)
        {
            Xaml = xaml;
            Loader = loader;
            Ancestors = ancestors;
        }

        internal XElement Xaml { get; private set; }
        internal XamlLoader Loader { get; private set; }
        internal object[] Ancestors { get; private set; }

        public DependencyObject LoadContent()
        {
            return XamlLoader.LoadTemplate(this);
        }
    }
}
