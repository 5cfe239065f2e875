// Stand-in of Silverlight's XAML reader and bindings: builds the element tree of an embedded XAML
// file on the component passed in, with its names, events, resources and one-way bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Imaging" };

        /// <summary>Reads the XAML embedded in the assembly under its path.</summary>
        internal static XElement Read(Assembly assembly, string path)
        {
            using (var stream = assembly.GetManifestResourceStream(path) ?? throw new FileNotFoundException("no XAML " + path + " in " + assembly.GetName().Name))
            {
                return XElement.Load(stream);
            }
        }

        /// <summary>Loads "/Assembly;component/path.xaml" onto the component, its root.</summary>
        internal static void Load(object component, Uri uri)
        {
            var parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            var scope = new Dictionary<string, object>();
            var root = component as FrameworkElement;
            if (root != null)
            {
                root.NameScope = scope;
            }
            new Builder(component, scope).Fill(component, Read(assembly, parts[1]), root);
            root?.RefreshBindings();
        }

        private sealed class Builder
        {
            private readonly object root;
            private readonly Dictionary<string, object> scope;

            internal Builder(object root, Dictionary<string, object> scope)
            {
                this.root = root;
                this.scope = scope;
            }

            internal void Fill(object target, XElement element, FrameworkElement context)
            {
                foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    if (attribute.Name == X + "Name")
                    {
                        this.scope[attribute.Value] = target;
                        if (target is FrameworkElement named)
                        {
                            named.Name = attribute.Value;
                        }
                    }
                    else if (attribute.Name.Namespace == XNamespace.None && !attribute.Name.LocalName.Contains('.'))
                    {
                        this.SetMember(target, attribute.Name.LocalName, attribute.Value, context);
                    }
                }
                foreach (var child in element.Elements())
                {
                    int dot = child.Name.LocalName.IndexOf('.');
                    if (dot < 0)
                    {
                        AddContent(target, this.Create(child, context));
                        continue;
                    }
                    var property = target.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                    if (property == null)
                    {
                        continue;
                    }
                    foreach (var item in child.Elements())
                    {
                        var value = this.Create(item, context);
                        var current = property.GetValue(target);
                        if (current is IDictionary dictionary)
                        {
                            dictionary[(string)item.Attribute(X + "Key")] = value;
                        }
                        else if (current is IList list && !property.PropertyType.IsInstanceOfType(value))
                        {
                            list.Add(value);
                        }
                        else
                        {
                            property.SetValue(target, value);
                        }
                    }
                }
            }

            private object Create(XElement element, FrameworkElement context)
            {
                var value = Activator.CreateInstance(ResolveType(element.Name));
                var fe = value as FrameworkElement;
                if (fe != null)
                {
                    fe.VisualParent = context;
                }
                this.Fill(value, element, fe ?? context);
                return value;
            }

            private void SetMember(object target, string name, string text, FrameworkElement context)
            {
                var type = target.GetType();
                var evt = type.GetEvent(name);
                if (evt != null)
                {
                    var method = this.root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new MissingMethodException(this.root.GetType().FullName, text);
                    evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, this.root, method));
                    return;
                }
                var property = type.GetProperty(name);
                // An unknown property is skipped silently, where Silverlight's XAML parser fails
                // on it.
                if (property == null)
                {
                    return;
                }
                if (text.StartsWith("{Binding", StringComparison.Ordinal))
                {
                    // Only a path is read, and after the first comma only a
                    // Converter=StaticResource. Silverlight's Binding also reads Mode,
                    // ElementName, ConverterParameter and other settings.
                    var parts = text.Substring(8, text.Length - 9).Split(new[] { ',' }, 2);
                    var converter = parts.Length > 1 ? (IValueConverter)this.Resolve(parts[1].Trim().Substring("Converter=".Length), context) : null;
                    ((FrameworkElement)target).Bindings.Add(new BindingExpression((FrameworkElement)target, property, parts[0].Trim(), converter));
                    return;
                }
                property.SetValue(target, text.StartsWith("{", StringComparison.Ordinal) ? this.Resolve(text, context) : Convert(text, property.PropertyType));
            }

            /// <summary>{StaticResource key}: the element's resources and its ancestors', then the application's.</summary>
            private object Resolve(string markup, FrameworkElement context)
            {
                var key = markup.Trim('{', '}').Substring("StaticResource".Length).Trim();
                for (UIElement e = context; e != null; e = e.VisualParent)
                {
                    if (e is FrameworkElement fe && fe.Resources.TryGetValue(key, out var found))
                    {
                        return found;
                    }
                }
                return Application.Current.Resources.TryGetValue(key, out var resource) ? resource : throw new KeyNotFoundException("no resource " + key);
            }
        }

        private static Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var full = ns.Substring(14).Split(';')[0] + "." + name.LocalName;
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null)
                    ?? throw new TypeLoadException("no type " + full);
            }
            return PresentationNamespaces.Select(n => typeof(XamlLoader).Assembly.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("no element " + name.LocalName);
        }

        private static void AddContent(object target, object child)
        {
            switch (target)
            {
                case Panel panel: panel.Children.Add((UIElement)child); break;
                case Border border: border.Child = (UIElement)child; break;
                case ItemsControl items: items.Items.Add(child); break;
                case ContentControl content: content.Content = child; break;
                case Microsoft.Phone.Shell.ApplicationBar bar:
                    (child is Microsoft.Phone.Shell.ApplicationBarIconButton ? bar.Buttons : bar.MenuItems).Add(child);
                    break;
                default: throw new NotSupportedException(target.GetType().Name + " holds no content");
            }
        }

        private static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Brush)) return new SolidColorBrush(ParseColor(text));
            if (type == typeof(Color)) return ParseColor(text);
            if (type == typeof(ImageSource)) return new ImageSourceConverter().ConvertFromString(text);
            if (type == typeof(FontFamily)) return new FontFamily(text);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>A colour name of Colors, or #AARRGGBB / #RRGGBB.</summary>
        private static Color ParseColor(string text)
        {
            if (!text.StartsWith("#", StringComparison.Ordinal))
            {
                return (Color)(typeof(Colors).GetProperty(text) ?? throw new FormatException("no colour " + text)).GetValue(null);
            }
            var argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
            if (text.Length == 7)
            {
                argb |= 0xFF000000;
            }
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }

    /// <summary>
    /// A one-way {Binding Path}: from the inherited DataContext, refreshed when a DataContext is set
    /// and on the source's PropertyChanged; a getter that throws leaves the target as it was.
    /// </summary>
    internal sealed class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly string path;
        private readonly IValueConverter converter;
        private object source;

        internal BindingExpression(FrameworkElement target, PropertyInfo property, string path, IValueConverter converter)
        {
            this.target = target;
            this.property = property;
            this.path = path;
            this.converter = converter;
        }

        internal void Attach()
        {
            var context = this.target.InheritedDataContext;
            if (context != this.source)
            {
                if (this.source is INotifyPropertyChanged old)
                {
                    old.PropertyChanged -= this.SourceChanged;
                }
                this.source = context;
                if (context is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged += this.SourceChanged;
                }
            }
            this.Update();
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == this.path)
            {
                this.Update();
            }
        }

        private void Update()
        {
            if (this.source == null)
            {
                return;
            }
            object value;
            try
            {
                value = this.source.GetType().GetProperty(this.path).GetValue(this.source);
            }
            catch (TargetInvocationException)
            {
                return;
            }
            if (this.converter != null)
            {
                value = this.converter.Convert(value, this.property.PropertyType, null, CultureInfo.CurrentCulture);
            }
            if (this.property.PropertyType == typeof(string) && value != null)
            {
                value = value.ToString();
            }
            this.property.SetValue(this.target, value);
        }
    }
}
