// Stand-in for EPiServer CMS 6: plug-in attributes and the site start that calls Start() of each plug-in class.
using System;
using System.Reflection;
using System.Web;
using System.Web.Compilation;

namespace EPiServer.PlugIn
{
    public class PlugInAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PageDefinitionTypePlugInAttribute : PlugInAttribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    public class PlugInModule : IHttpModule
    {
        private static readonly object _lock = new object();
        private static bool _started;

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) => StartPlugIns();
        }

        private static void StartPlugIns()
        {
            lock (_lock)
            {
                if (_started)
                {
                    return;
                }
                _started = true;
                foreach (Assembly assembly in BuildManager.GetReferencedAssemblies())
                {
                    foreach (var type in assembly.GetTypes())
                    {
                        var start = type.IsSubclassOf(typeof(PlugInAttribute)) && !type.IsAbstract
                            ? type.GetMethod("Start", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null)
                            : null;
                        if (start != null)
                        {
                            start.Invoke(null, null);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
