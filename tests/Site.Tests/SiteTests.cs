/*
 * Starts the example web host under mono as a separate process on a free local port and checks the
 * site over HTTP. xUnit creates one Site per test class and passes it to each test, and Dispose
 * kills the process afterwards. Tests compare served files with those on disk and read editor init
 * params from the page's param tags. RoundTrip walks a whole edit: read the form, rebuild the
 * editor URL from the page's script, run the xap, draw and link a rect, press OK, post the form
 * and check the saved map.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Browser;
using System.Windows.Controls;
using Silverlight.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Site.Tests
{
    // The example site (examples/) on the web host, as the README starts it.
    public sealed class Site : IDisposable
    {
        /// <summary>
        /// Five directories up from the test assembly, where the examples and build outputs are
        /// found.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Site).Assembly.Location), "../../../../.."));
        private readonly Process _process;
        public readonly string Url;

        public Site()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the host can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            // Output is redirected so its first line can be read, which needs UseShellExecute
            // false.
            _process = Process.Start(new ProcessStartInfo("mono", "examples/bin/WebHost.exe " + port + " examples") { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the host prints its first line, so no request is sent before it
            // listens.
            Assert.StartsWith("Listening", _process.StandardOutput.ReadLine());
        }

        /// <summary>
        /// A new WebClient per call; error status codes throw.
        /// </summary>
        public byte[] Get(string path) { return new WebClient().DownloadData(Url + path); }
        public string GetText(string path) { return new WebClient().DownloadString(Url + path); }

        public void Dispose() { _process.Kill(); }
    }

    public class SiteTests : IClassFixture<Site>
    {
        private readonly Site _site;

        /// <summary>
        /// The same Site instance is passed to every test of the class.
        /// </summary>
        public SiteTests(Site site) { _site = site; }

        private static string File(string path) { return System.IO.File.ReadAllText(Path.Combine(Site.Root, path)); }

        // The attributes of each tag of a name, HTML-decoded, as a browser's DOM holds them.
        private static NameValueCollection[] Tags(string html, string tag)
        {
            // \b keeps a tag name from matching longer names; only double-quoted attributes are
            // read, and a repeated name keeps its last value.
            return Regex.Matches(html, "<" + tag + "\\b[^>]*>").Cast<Match>().Select(m =>
            {
                var attributes = new NameValueCollection();
                foreach (Match a in Regex.Matches(m.Value, "([\\w-]+)=\"([^\"]*)\""))
                    attributes[a.Groups[1].Value] = WebUtility.HtmlDecode(a.Groups[2].Value);
                return attributes;
            }).ToArray();
        }

        /// <summary>
        /// Single throws unless the page has exactly one initParams param.
        /// </summary>
        private static string InitParams(string html) { return Tags(html, "param").Single(p => p["name"] == "initParams")["value"]; }

        [Fact]
        public void ServeEditorFiles()
        {
            // The served xap must match the build output byte for byte, and the scripts must match
            // the repository's files.
            Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(Site.Root, "SellaVia.ImageMap/bin/Debug/net48/SellaVia.ImageMap.xap")), _site.Get("/Util/SellaVia.ImageMap.xap"));
            Assert.Equal(File("stubs/Silverlight/Silverlight.js"), _site.GetText("/Util/SellaVia.Silverlight.js"));
            Assert.Equal(File("SellaVia.ImageMap.Properties/obj/npm/node_modules/jquery/jquery.min.js"), _site.GetText("/Util/SellaVia.jquery-1.4.4.min.js"));
            Assert.Contains("silverlightControl", _site.GetText("/Util/SellaVia.ImageMapEditor.aspx?ImageUrl=/sample.png&XmlValueId=f"));
        }

        [Fact]
        public void OpenEditorPage()
        {
            // Width and Height are not in the query but come back as 400 and 300; ImageUrl is made
            // absolute with the site's own address.
            var html = _site.GetText("/Util/SellaVia.ImageMapEditor.aspx?ImageUrl=/sample.png&alt=Plan&DefaultLinkUrl=" + Uri.EscapeDataString("/a?b=1,c=2") + "&XmlValueId=f&infoBoxId=i&mode=hotspot");

            Assert.Equal("ImageUrl=" + WebUtility.UrlEncode(_site.Url + "/sample.png") + ",Width=400,Height=300,AltText=Plan,DefaultLinkUrl=" + WebUtility.UrlEncode("/a?b=1,c=2") + ",XmlValueId=f,InfoBoxId=i,Mode=hotspot",
                InitParams(html), StringComparer.OrdinalIgnoreCase);
            Assert.Contains("id=\"UrlPicker_ctl00\"", html);
            Assert.Contains("<input type=\"hidden\" id=\"LeftText\" value=\"Left\" />", html);
            Assert.DoesNotContain("could not be loaded", html);

            // The page downloads images only from its own site, not from another server that the query names.
            using (var other = new Site())
            {
                // A second host on another port gives an image URL of another origin.
                Assert.Contains("could not be loaded", _site.GetText("/Util/SellaVia.ImageMapEditor.aspx?ImageUrl=" + Uri.EscapeDataString(other.Url + "/sample.png") + "&XmlValueId=f"));
            }
        }

        /// <summary>
        /// A missing XmlValueId, a missing image without size and a missing image even with size
        /// all give the error text and no plugin object.
        /// </summary>
        [Theory]
        [InlineData("?ImageUrl=/sample.png&Width=400&Height=300")]
        [InlineData("?ImageUrl=/missing.png&XmlValueId=f")]
        [InlineData("?ImageUrl=/missing.png&Width=400&Height=300&XmlValueId=f")]
        public void EditorPageShowsInvalidData(string query)
        {
            var html = _site.GetText("/Util/SellaVia.ImageMapEditor.aspx" + query);

            Assert.Contains("could not be loaded", html);
            Assert.DoesNotContain("<object", html);
        }

        [Fact]
        public void RoundTrip()
        {
            var page = _site.GetText("/Default.aspx");
            var form = new NameValueCollection();
            // Copies every named non-submit input as a browser would post it; an input without a
            // value posts an empty string.
            foreach (var input in Tags(page, "input").Where(i => i["name"] != null && i["type"] != "submit"))
                form[input["name"]] = input["value"] ?? "";
            form["ImageMap$AltText"] = "Plan";
            form["ImageMap$Target"] = "_self";
            var field = Tags(page, "input").Single(i => i["name"] == "ImageMap$XmlValue")["id"];

            // The "..." button's script, with the text boxes' values as the user left them.
            var script = Regex.Match(page, "window.open\\('(/Util/SellaVia.ImageMapEditor.aspx\\?ImageUrl=.*?)', 'ImageMapEditor'").Groups[1].Value;
            // Each concatenated getElementById(...).value is replaced by that field's escaped form
            // value; the id's underscores become $ to find the name, as ImageMap_AltText becomes
            // ImageMap$AltText.
            var editorUrl = Regex.Replace(script, "' \\+ escape\\(document.getElementById\\('(\\w+)'\\).value\\) \\+ '",
                m => Uri.EscapeDataString(form[m.Groups[1].Value.Replace('_', '$')]));
            // Width and Height are empty because the form left those boxes empty.
            Assert.Equal("/Util/SellaVia.ImageMapEditor.aspx?ImageUrl=%2Fsample.png&Width=&Height=&alt=Plan&DefaultLinkUrl=&XmlValueId=" + field + "&id=1", editorUrl);

            // PluginHost.Start takes a file path, so the downloaded xap goes to a temp file.
            var xap = Path.GetTempFileName();
            System.IO.File.WriteAllBytes(xap, _site.Get("/Util/SellaVia.ImageMap.xap"));
            var opener = new HtmlDocument();
            var fieldElement = opener.CreateElement("input");
            fieldElement.Id = field;
            fieldElement.SetAttribute("value", form["ImageMap$XmlValue"]);
            opener.Body.AppendChild(fieldElement);
            var editor = new HtmlDocument();
            foreach (var id in new[] { "content", "imageMapPreview", "CurrentUrl", "Index", "LeftText", "TopText" })
            {
                var element = editor.CreateElement("input");
                element.Id = id;
                editor.Body.AppendChild(element);
            }
            var window = new HtmlWindow(editor);
            window.SetProperty("opener", new HtmlWindow(opener));
            var closed = false;
            window.DefineFunction("CloseWindow", args => closed = true);
            // The init params come from the editor page that the rebuilt URL returns.
            var host = PluginHost.Start(xap, InitParams(_site.GetText(editorUrl)), window);

            var root = (UserControl)host.RootVisual;
            var canvas = (Canvas)root.FindName("canvas1");
            UserInput.Click((Button)root.FindName("RectangleButton"));
            UserInput.LeftClick(canvas, 10, 20);
            UserInput.LeftClick(canvas, 110, 70);
            // Sets row 0's URL as the picker's page script would.
            host.Invoke("MainPage", "UrlChanged", "0", "/kitchen?a=1&b=2");
            UserInput.Click((Button)root.FindName("OKButton"));
            Assert.True(closed);

            // The editor wrote the areas into the opener's field; that value is posted together
            // with the Save button.
            form["ImageMap$XmlValue"] = fieldElement.GetAttribute("value");
            form["Save"] = "Save";
            // The response is HTML-decoded so the checks can use plain xml and URLs.
            var saved = WebUtility.HtmlDecode(System.Text.Encoding.UTF8.GetString(new WebClient().UploadValues(_site.Url + "/Default.aspx", form)));

            Assert.Contains("<ShapeType>rect</ShapeType>", saved);
            // The rect keeps its clicked corners and the form's target _self.
            Assert.Contains("<area shape=\"rect\" coords=\"10,20,110,70\" alt=\"\" title=\"\" href=\"/kitchen?a=1&b=2\" target=\"_self\">", saved);
        }
    }
}
