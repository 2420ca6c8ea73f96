// Stand-in for the Silverlight 4 browser plug-in: loads a xap, starts its application with init params, and lets page script call its scriptable objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Browser;
using System.Xml.Linq;

namespace Silverlight.StandIn
{
    /// <summary>
    /// Start points HtmlPage at the window and a fresh scriptable-object table, loads every
    /// AssemblyPart in the xap and creates EntryPointType. It then raises Startup with the parsed
    /// init params and Loaded on the root visual alone. Invoke calls the first [ScriptableMember]
    /// method with that name, converting each argument to its parameter's type.
    /// </summary>
    public class PluginHost
    {
        private Dictionary<string, object> _scriptableObjects;

        public Application Application { get; private set; }
        public UIElement RootVisual => Application.RootVisual;

        public static PluginHost Start(string xapPath, string initParams, HtmlWindow window)
        {
            HtmlPage.Window = window;
            HtmlPage.Document = (HtmlDocument)window.GetProperty("document");
            var host = new PluginHost { _scriptableObjects = HtmlPage.ScriptableObjects = new Dictionary<string, object>() };
            using (var xap = new ZipArchive(File.OpenRead(xapPath)))
            {
                var manifest = XElement.Load(xap.GetEntry("AppManifest.xaml").Open());
                Assembly entry = null;
                foreach (var part in manifest.Descendants().Where(e => e.Name.LocalName == "AssemblyPart"))
                {
                    var bytes = new MemoryStream();
                    xap.GetEntry((string)part.Attribute("Source")).Open().CopyTo(bytes);
                    var assembly = Assembly.Load(bytes.ToArray());
                    if (assembly.GetName().Name == (string)manifest.Attribute("EntryPointAssembly"))
                        entry = assembly;
                }
                host.Application = (Application)Activator.CreateInstance(entry.GetType((string)manifest.Attribute("EntryPointType"), true));
            }
            // As the plug-in does: pairs split on ',', then each on its first '='.
            var args = new StartupEventArgs();
            foreach (var pair in (initParams ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                args.InitParams[i < 0 ? pair : pair.Substring(0, i)] = i < 0 ? string.Empty : pair.Substring(i + 1);
            }
            host.Application.OnStartup(args);
            (host.RootVisual as FrameworkElement)?.RaiseLoaded();
            return host;
        }

        // As page script does with plugin.Content.<scriptableObjectName>.<methodName>(args).
        public object Invoke(string scriptableObjectName, string methodName, params object[] args)
        {
            var target = _scriptableObjects[scriptableObjectName];
            var method = target.GetType().GetMethods().First(m => m.Name == methodName && m.IsDefined(typeof(ScriptableMemberAttribute), false));
            return method.Invoke(target, method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
        }
    }
}
