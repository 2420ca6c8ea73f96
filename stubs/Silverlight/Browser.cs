// Stand-in for Silverlight 4's HTML bridge (System.Windows.Browser): page, window and elements as a plain object model; page functions are those the host defines.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace System.Windows.Browser
{
    /// <summary>
    /// Keeps the page as plain objects: script objects are property bags whose Invoke calls a
    /// function stored under the name, and elements hold attributes, styles and children, which
    /// GetElementById searches depth first from Body. HtmlPage holds the window, document and
    /// scriptable objects that PluginHost sets.
    /// </summary>
    public class ScriptObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object GetProperty(string name) { return _properties.TryGetValue(name, out var value) ? value : null; }
        public void SetProperty(string name, object value) { _properties[name] = value; }
        public object Invoke(string name, params object[] args) { return ((Func<object[], object>)GetProperty(name))(args); }
    }

    public class HtmlObject : ScriptObject { }

    public class HtmlElement : HtmlObject
    {
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _styles = new Dictionary<string, string>();
        private readonly List<HtmlElement> _children = new List<HtmlElement>();

        internal HtmlElement(string tagName) { TagName = tagName; }
        public string TagName { get; }
        public string Id { get { return GetAttribute("id"); } set { SetAttribute("id", value); } }

        /// <summary>
        /// The browser DOM moves a node that already has a parent; this only adds it, leaving it
        /// under both.
        /// </summary>
        public void AppendChild(HtmlElement element) { _children.Add(element); }

        public string GetAttribute(string name) { return _attributes.TryGetValue(name, out var value) ? value : null; }
        public void SetAttribute(string name, string value) { _attributes[name] = value; }
        public string GetStyleAttribute(string name) { return _styles.TryGetValue(name, out var value) ? value : null; }
        public void SetStyleAttribute(string name, string value) { _styles[name] = value; }

        internal HtmlElement Find(string id)
        {
            return Id == id ? this : _children.Select(child => child.Find(id)).FirstOrDefault(found => found != null);
        }
    }

    public class HtmlDocument : HtmlObject
    {
        public HtmlDocument() { Body = CreateElement("body"); }
        public HtmlElement Body { get; }
        public HtmlElement CreateElement(string tagName) { return new HtmlElement(tagName); }
        public HtmlElement GetElementById(string id) { return Body.Find(id); }
    }

    public class HtmlWindow : HtmlObject
    {
        public HtmlWindow(HtmlDocument document) { SetProperty("document", document); }

        // A page script function, as the host or page registers it: script calls reach it by name.
        public void DefineFunction(string name, Func<object[], object> function) { SetProperty(name, function); }
        public ScriptObject CreateInstance(string typeName, params object[] args) { return Invoke(typeName, args) as ScriptObject; }
    }

    public static class HtmlPage
    {
        internal static Dictionary<string, object> ScriptableObjects = new Dictionary<string, object>();
        public static HtmlDocument Document { get; internal set; }
        public static HtmlWindow Window { get; internal set; }
        public static void RegisterScriptableObject(string scriptKey, object instance) { ScriptableObjects[scriptKey] = instance; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute { }

    public static class HttpUtility
    {
        public static string HtmlEncode(string html) { return WebUtility.HtmlEncode(html); }
        public static string HtmlDecode(string html) { return WebUtility.HtmlDecode(html); }
        public static string UrlEncode(string url) { return WebUtility.UrlEncode(url); }
        public static string UrlDecode(string url) { return WebUtility.UrlDecode(url); }
    }
}
