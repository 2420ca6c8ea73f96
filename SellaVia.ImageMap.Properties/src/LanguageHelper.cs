/*
 * Translates language keys through EPiServer's LanguageManager, with English fallback text taken
 * from an XML file embedded in this assembly. The file is read and parsed on first use and kept in
 * a static field for later calls.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using EPiServer.Core;

namespace SellaVia.ImageMap.Properties
{
    public static class LanguageHelper
    {
        private static XmlDocument _document;

        public static string Translate(string xpath)
        {
            // The fallback text is looked up on every call, before the manager is asked, so each
            // key passed here must exist in the embedded file.
            return LanguageManager.Instance.TranslateFallback(xpath, GetFallbackText(xpath));
        }

        private static string GetFallbackText(string xpath)
        {
            if (_document == null)
            {
                var langXml = string.Empty;
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SellaVia.ImageMap.Properties.lang.lang_EN.xml"))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        langXml = reader.ReadToEnd();
                    }
                }
                var document = new XmlDocument();
                document.LoadXml(langXml);
                _document = document;
            }
            // Keys are accepted with or without a leading slash: "sellaViaImageMap/left" becomes
            // the XPath "/languages/language/sellaViaImageMap/left".
            if (!xpath.StartsWith("/"))
            {
                xpath = '/' + xpath;
            }
            return _document.SelectSingleNode("/languages/language" + xpath).InnerText.Trim();
        }
    }
}
