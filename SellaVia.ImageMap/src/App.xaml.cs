/*
 * Silverlight startup. It reads the host page's init parameters into static properties that the
 * rest of the editor reads, then creates MainPage, exposes it to page script and makes it the root
 * visual. The properties are set only in Application_Startup, and all of them are filled before
 * MainPage is constructed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;

namespace SellaVia.ImageMap
{
    /// <summary>
    /// Reads the editor page's init params (each value URL-encoded, so links with '=' or ',' come
    /// through whole) and shows MainPage, which the page calls back as "MainPage".
    /// </summary>
    public partial class App : Application
    {
        public static bool HotSpot { get; private set; }
        public static string ImageFile { get; private set; }
        public static int ImageWidth { get; private set; }
        public static int ImageHeight { get; private set; }
        public static string ImageAltText { get; private set; }
        public static string DefaultLinkUrl { get; private set; }
        public static string XmlValueId { get; private set; }
        public static string InfoBoxId { get; private set; }

        public App()
        {
            Startup += Application_Startup;
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var initParams = e.InitParams;
            int width, height;
            // A missing or non-numeric size leaves 0, because TryParse sets its out value to 0
            // when it fails.
            int.TryParse(GetParam(initParams, "Width"), out width);
            int.TryParse(GetParam(initParams, "Height"), out height);

            // HotSpot is true only for the exact, case-sensitive value "hotspot"; any other or
            // missing Mode gives false.
            HotSpot = GetParam(initParams, "Mode") == "hotspot";
            ImageFile = GetParam(initParams, "ImageUrl");
            ImageWidth = width;
            ImageHeight = height;
            ImageAltText = GetParam(initParams, "AltText");
            DefaultLinkUrl = GetParam(initParams, "DefaultLinkUrl");
            XmlValueId = GetParam(initParams, "XmlValueId");
            InfoBoxId = GetParam(initParams, "InfoBoxId");

            var page = new MainPage();
            HtmlPage.RegisterScriptableObject("MainPage", page);
            RootVisual = page;
        }

        private static string GetParam(IDictionary<string, string> initParams, string key)
        {
            string value;
            // A missing key gives an empty string, never null.
            return initParams.TryGetValue(key, out value) ? HttpUtility.UrlDecode(value) : string.Empty;
        }
    }
}
