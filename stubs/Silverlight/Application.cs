// Stand-in for the Silverlight 4 runtime (System.Windows.Application): startup, root visual and XAML read at run time onto the given root.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Reads a XAML resource embedded under its file name onto the given root: event attributes
    /// bind to the root's methods, other attributes set same-named properties, and child elements
    /// are created by type and added to a panel or set as Content. Constructing an Application
    /// makes it Current, and Startup fires when the host calls OnStartup.
    /// </summary>
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; } = new Dictionary<string, string>();
    }

    public class Application
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public event StartupEventHandler Startup;
        internal void OnStartup(StartupEventArgs e) { Startup?.Invoke(this, e); }

        // "/Assembly;component/File.xaml": the build embeds each XAML file under its file name.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString;
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(path.Substring(path.IndexOf(";component/") + 11)))
                Build(XElement.Load(stream), component, component);
        }

        private static void Build(XElement xaml, object target, object root)
        {
            var type = target.GetType();
            foreach (var attribute in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration && (a.Name.NamespaceName != XamlNamespace || a.Name.LocalName == "Name")))
            {
                var name = attribute.Name.LocalName;
                var ev = type.GetEvent(name);
                if (ev != null)
                {
                    var handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
                    continue;
                }
                // Layout and text styling that the stand-in has no member for is passed over.
                var property = type.GetProperty(name);
                // An attribute with no matching property is dropped here, whereas Silverlight's
                // XAML parser throws.
                property?.SetValue(target, Convert(attribute.Value, property.PropertyType));
            }
            foreach (var element in xaml.Elements().Where(e => !e.Name.LocalName.Contains(".")))
            {
                var child = Activator.CreateInstance(Resolve(element.Name, root));
                Build(element, child, root);
                if (target is Panel panel)
                    panel.Children.Add((UIElement)child);
                else
                    type.GetProperty("Content").SetValue(target, child);
            }
        }

        private static Type Resolve(XName name, object root)
        {
            var runtime = typeof(Application).Assembly;
            var ns = name.NamespaceName;
            if (!ns.StartsWith("clr-namespace:"))
                return runtime.GetExportedTypes().First(t => t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            var parts = ns.Substring(14).Split(';');
            var fullName = parts[0] + "." + name.LocalName;
            return runtime.GetType(fullName) ?? root.GetType().Assembly.GetType(fullName) ?? Type.GetType(fullName + ", " + parts[1].Substring(9), true);
        }

        private static object Convert(string value, Type type)
        {
            if (type == typeof(object) || type == typeof(string))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(Thickness))
            {
                var v = value.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return new Thickness(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Brush))
                return new SolidColorBrush((Color)typeof(Colors).GetProperty(value).GetValue(null));
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
