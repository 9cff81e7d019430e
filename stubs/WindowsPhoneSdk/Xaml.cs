// Stand-in for Silverlight's XAML reader and data binding (Windows Phone 7 SDK): builds a view's
// elements from its markup and moves bound values. Not part of the app.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        private const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows" };
        private static readonly string[] ContentProperties = { "Children", "Items", "Content", "Child" };

        // Events are hooked to root's methods.
        internal static object Create(XElement element, object root)
        {
            if (element.Name.LocalName == "DataTemplate")
                return new DataTemplate { Content = element.Elements().First(), Root = root };
            string ns = element.Name.NamespaceName;
            string[] namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            object created = Activator.CreateInstance(namespaces.Select(n => typeof(Xaml).Assembly.GetType(n + "." + element.Name.LocalName)).First(t => t != null));
            Fill(created, element, root);
            return created;
        }

        internal static void Fill(object target, XElement element, object root)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != XName.Get("Class", X)))
            {
                string name = attribute.Name.LocalName;
                EventInfo e = type.GetEvent(name);
                // Only a bare property name with an optional ", Mode=TwoWay" counts as a binding
                // in this stub. Any other markup extension, such as a StaticResource or a dotted
                // binding path, falls through to Set as literal text, whereas Silverlight resolves
                // these.
                Match binding = Regex.Match(attribute.Value, @"^\{Binding (\w+)(, Mode=TwoWay)?\}$");
                if (e != null)
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, root, attribute.Value));
                else if (binding.Success)
                    ((FrameworkElement)target).Bindings.Add(new Binding((FrameworkElement)target, type.GetProperty(name), binding.Groups[1].Value, binding.Groups[2].Success));
                else
                    Set(target, type.GetProperty(name), attribute.Value);
            }
            foreach (XElement child in element.Elements())
            {
                string[] owner = child.Name.LocalName.Split('.');
                if (owner.Length == 2)
                {
                    foreach (XElement value in child.Elements())
                        Add(target, type.GetProperty(owner[1]), Create(value, root));
                }
                else
                    Add(target, ContentProperties.Select(p => type.GetProperty(p)).First(p => p != null), Create(child, root));
            }
        }

        // A value that does not convert to the property's type is ignored.
        internal static void Set(object target, PropertyInfo property, object value)
        {
            // Silverlight's XAML reader throws a XamlParseException for an attribute value it
            // cannot convert, but this stub drops such a value without error through the catch
            // below.
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object converted;
            try
            {
                converted = value == null || type.IsInstanceOfType(value) ? value
                    : type.IsAssignableFrom(typeof(BitmapImage)) ? new BitmapImage(new Uri((string)value))
                    : type.IsEnum ? Enum.Parse(type, (string)value)
                    : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return;
            }
            property.SetValue(target, converted);
        }

        private static void Add(object target, PropertyInfo property, object value)
        {
            if (property.GetValue(target) is IList list)
                list.Add(value);
            else
                property.SetValue(target, value);
            if (target is FrameworkElement parent && value is FrameworkElement kid)
            {
                parent.Kids.Add(kid);
                kid.Parent = parent;
            }
        }
    }

    internal class Binding
    {
        private readonly FrameworkElement _target;
        private readonly string _path;
        private readonly bool _twoWay;
        private INotifyPropertyChanged _source;
        internal readonly PropertyInfo Property;

        internal Binding(FrameworkElement target, PropertyInfo property, string path, bool twoWay)
        {
            _target = target;
            Property = property;
            _path = path;
            _twoWay = twoWay;
        }

        internal void Refresh()
        {
            if (_source != null)
                _source.PropertyChanged -= SourceChanged;
            _source = _target.DataContext as INotifyPropertyChanged;
            if (_source != null)
                _source.PropertyChanged += SourceChanged;
            SourceChanged(null, new PropertyChangedEventArgs(_path));
        }

        internal void WriteBack()
        {
            if (_twoWay && SourceProperty() is PropertyInfo source)
                Xaml.Set(_target.DataContext, source, Property.GetValue(_target));
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // A PropertyChanged event with a null or empty property name is ignored here, while
            // Silverlight treats it as a change to every property.
            if (e.PropertyName == _path && SourceProperty() is PropertyInfo source)
                Xaml.Set(_target, Property, source.GetValue(_target.DataContext));
        }

        private PropertyInfo SourceProperty() => _target.DataContext?.GetType().GetProperty(_path);
    }
}
