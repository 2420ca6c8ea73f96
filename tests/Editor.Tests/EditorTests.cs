/*
 * Drives the image map editor end to end in an in-process plugin host. Each test first calls
 * Start, which launches the packed xap with init params, an editor page and an opener window. The
 * test then presses buttons, clicks and drags on canvas1 and types into the region rows. All
 * helpers read _host, _page, _opener or _calls, so Start must run before any of them. Saved
 * presses OK and turns the xml the editor wrote back into the one-line area strings that Areas
 * takes, so a test can compare its input and output directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using Silverlight.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Editor.Tests
{
    // Each test starts the packed xap as the editor page does, acts as the user on the editor's elements and
    // reads what the user sees: the opener's field and info box, the page, the region rows and the canvas.
    // Areas are written "shape coords url alt target"; the image is 200 x 100.
    public class EditorTests
    {
        /// <summary>
        /// XML namespace of Areas, Area and their children, used both when Areas builds the field's
        /// xml and when Saved reads it back; xml in another namespace would make Elements(Ns +
        /// "Area") find nothing and Saved return an empty array.
        /// </summary>
        private static readonly XNamespace Ns = "http://schemas.datacontract.org/2004/07/SellaVia.ImageMap.Properties";
        /// <summary>
        /// The comma and ampersand in the query matter: Start must URL-encode this URL so the comma
        /// does not split the init params, and Preview expects the ampersand as &amp;amp; in the
        /// img src.
        /// </summary>
        private const string ImageUrl = "http://site/image.ashx?size=200,100&v=1";
        /// <summary>
        /// Names of the page script functions the editor called, in call order; tests compare the
        /// whole list, so any extra call fails them. xUnit makes a new instance per test, so the
        /// list starts empty each time.
        /// </summary>
        private readonly List<string> _calls = new List<string>();
        /// <summary>
        /// _page is the editor's own page; _opener is the window that opened it and holds the field
        /// the editor reads on start and writes on OK.
        /// </summary>
        private HtmlDocument _page, _opener;
        private PluginHost _host;

        /// <summary>
        /// Builds the opener with the field and an info box, and the page with the ids the editor
        /// looks up. It exposes the opener and three recorded script functions on the window, then
        /// starts the xap with comma-separated init params. hotSpot adds Mode=hotspot.
        /// </summary>
        private void Start(string field, bool hotSpot = false)
        {
            _opener = new HtmlDocument();
            // The value is encoded here and decoded in Saved to match the editor's own encoding,
            // which the Save test sees as &lt;Areas; an empty string or "110|60" passes through
            // unchanged.
            Add(_opener, "field").SetAttribute("value", WebUtility.HtmlEncode(field));
            Add(_opener, "info");
            _page = new HtmlDocument();
            foreach (var id in new[] { "content", "imageMapPreview", "CurrentUrl", "Index", "LeftText", "TopText" })
                Add(_page, id);
            // These are the words the hot spot info text is built from, as in "Left: 150px, Top:
            // 80px" in HotSpot.
            _page.GetElementById("LeftText").SetAttribute("value", "Left");
            _page.GetElementById("TopText").SetAttribute("value", "Top");
            var window = new HtmlWindow(_page);
            window.SetProperty("opener", new HtmlWindow(_opener));
            // Each call only appends the function's name to _calls and returns null; the foreach
            // variable is fresh per iteration, so each delegate records its own name.
            foreach (var name in new[] { "PickUrl", "ShowInfoBox", "CloseWindow" })
                window.DefineFunction(name, args => { _calls.Add(name); return null; });
            var initParams = "ImageUrl=" + WebUtility.UrlEncode(ImageUrl) + ",Width=200,Height=100,AltText=Map,DefaultLinkUrl="
                + WebUtility.UrlEncode("http://site/?a=1,b=2") + ",XmlValueId=field,InfoBoxId=info" + (hotSpot ? ",Mode=hotspot" : "");
            // The xap is read from the test assembly's output directory.
            _host = PluginHost.Start(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "SellaVia.ImageMap.xap"), initParams, window);
        }

        private static HtmlElement Add(HtmlDocument document, string id)
        {
            // Creates an input with this id in the document's body and returns it, so callers can
            // set further attributes.
            var element = document.CreateElement("input");
            element.Id = id;
            document.Body.AppendChild(element);
            return element;
        }

        private static string Areas(params string[] areas)
        {
            // Serialized int arrays put each item in this namespace, so coordinates are written as
            // int elements of it.
            XNamespace arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
            return new XElement(Ns + "Areas", areas.Select(a => a.Split(' ')).Select(p => new XElement(Ns + "Area",
                new XElement(Ns + "AltText", p[3]), new XElement(Ns + "Coordinates", p[1].Split(',').Select(c => new XElement(arrays + "int", c))),
                new XElement(Ns + "ShapeType", p[0]), new XElement(Ns + "Target", p[4]), new XElement(Ns + "Url", p[2])))).ToString();
        }

        // Presses OK and reads the areas back from the opener's field.
        private string[] Saved()
        {
            Press("OKButton");
            // The field holds HTML-encoded xml, so it is decoded before parsing.
            var xml = XElement.Parse(WebUtility.HtmlDecode(_opener.GetElementById("field").GetAttribute("value")));
            // Rebuilds the Areas format in the same field order, so a missing or empty Url and
            // AltText give blank parts: a new polygon reads "poly 10,10,50,10,30,50   _self" with
            // three spaces.
            return xml.Elements(Ns + "Area").Select(a => string.Join(" ", (string)a.Element(Ns + "ShapeType"), string.Join(",", a.Element(Ns + "Coordinates").Elements().Select(c => c.Value)),
                (string)a.Element(Ns + "Url"), (string)a.Element(Ns + "AltText"), (string)a.Element(Ns + "Target"))).ToArray();
        }

        /// <summary>
        /// Looks names up from the editor's root element; the cast throws if the named element has
        /// another type.
        /// </summary>
        private T Find<T>(string name) { return (T)((FrameworkElement)_host.RootVisual).FindName(name); }
        private Canvas Canvas1 => Find<Canvas>("canvas1");
        private void Press(string button) { UserInput.Click(Find<Button>(button)); }
        /// <summary>
        /// x and y are canvas coordinates.
        /// </summary>
        private void ClickAt(double x, double y) { UserInput.LeftClick(Canvas1, x, y); }
        /// <summary>
        /// Width 10 belongs to the selection markers, so filtering it out leaves the region shapes;
        /// Single throws unless exactly one shape starts at left.
        /// </summary>
        private T Shape<T>(double left) where T : Shape { return Canvas1.Children.OfType<T>().Single(s => s.Width != 10 && Canvas.GetLeft(s) == left); }
        /// <summary>
        /// Markers are 10 wide and sit 5 up and left of the point they drag: the rect 120,0,140,20
        /// in SelectRegion has its marker at 135,15, on its bottom right corner.
        /// </summary>
        private Ellipse Marker(double left, double top) { return Canvas1.Children.OfType<Ellipse>().Single(e => e.Width == 10 && Canvas.GetLeft(e) == left && Canvas.GetTop(e) == top); }

        private void Drag(UIElement element, double x, double y, double toX, double toY)
        {
            // The press is in the element's own coordinates, while move and release are on the
            // canvas. In MoveAndResize the rect at 10,10 is pressed at 5,5, which is canvas 15,15,
            // and released at 35,25, so it moves by 20,10.
            UserInput.LeftButtonDown(element, x, y);
            UserInput.MouseMove(Canvas1, toX, toY);
            UserInput.LeftButtonUp(Canvas1, toX, toY);
        }

        // A row's control as shown: rows are 30 high below the header, and the last one drawn is on top.
        private T Row<T>(int row, string prefix) where T : FrameworkElement
        {
            // The prefix plus "_" keeps "Url" from matching UrlPicker_ controls. Row 0 spans tops
            // 30 to 59: a top of 45 gives (int)(45 / 30) = 1 = 0 + 1.
            return Find<Canvas>("RegionsAndShapesCanvas").Children.OfType<T>().Last(c => c.Name.StartsWith(prefix + "_") && (int)(Canvas.GetTop(c) / 30) == row + 1);
        }

        /// <summary>
        /// Rectangles tagged "Highlighter" mark the selected row; the cast applies before the
        /// integer division, so top 150 gives 150 / 30 - 1 = 4.
        /// </summary>
        private int[] HighlightedRows => Find<Canvas>("RegionsAndShapesCanvas").Children.OfType<Rectangle>().Where(r => "Highlighter".Equals(r.Tag)).Select(r => (int)Canvas.GetTop(r) / 30 - 1).Distinct().ToArray();

        /// <summary>
        /// Counts distinct tops of Delete_ buttons, so controls drawn again at the same row count
        /// once.
        /// </summary>
        private int RowCount => Find<Canvas>("RegionsAndShapesCanvas").Children.OfType<Button>().Where(b => b.Name.StartsWith("Delete_")).Select(Canvas.GetTop).Distinct().Count();

        [Fact]
        public void Start_ShowsTheOpenersRegions()
        {
            // The first URL's commas must survive both the Areas xml and the row's text box.
            Start(Areas("rect 10,20,60,50 http://a/?x=1,y=2 Door _self", "poly 5,5,40,5,20,30 http://b Roof _blank"));

            Assert.Equal("780px", _page.GetElementById("content").GetStyleAttribute("width"));
            Assert.Equal("330px", _page.GetElementById("content").GetStyleAttribute("height"));
            var image = Canvas1.Children.OfType<Image>().Single();
            Assert.Equal(ImageUrl, ((BitmapImage)image.Source).UriSource.OriginalString);
            Assert.Equal(new[] { 200.0, 100.0 }, new[] { image.Width, image.Height });
            Assert.Equal(2, RowCount);
            Assert.Equal("http://a/?x=1,y=2", Row<TextBox>(0, "Url").Text);
            // Target _blank shows as "New window".
            Assert.Equal("New window", Row<ComboBox>(1, "Target").SelectedItem);
        }

        [Fact]
        public void DrawPolygon()
        {
            Start("");
            // In polygon mode each click adds a point, and moving the pointer draws lines toward
            // it.
            Press("CreateShapeButton");
            ClickAt(10, 10);
            ClickAt(50, 10);
            UserInput.MouseMove(Canvas1, 60, 40);
            Assert.Equal(2, Canvas1.Children.OfType<Polyline>().Count());

            // A click with Shift held adds the last point and closes the polygon, which removes
            // the drawing lines.
            UserInput.KeyDown(Canvas1, Key.Shift);
            ClickAt(30, 50);
            UserInput.KeyUp(Canvas1, Key.Shift);

            Assert.Empty(Canvas1.Children.OfType<Polyline>());
            Assert.Equal(new[] { "poly 10,10,50,10,30,50   _self" }, Saved());
        }

        [Fact]
        public void DrawCircle()
        {
            Start("");
            Press("EllipseButton");
            ClickAt(20, 20);
            ClickAt(60, 50);

            // The second click is 40 right and 30 down, so the circle is squared to the smaller
            // side: radius 30 / 2 = 15, centre 20 + 15, 20 + 15 = 35,35.
            Assert.Equal(new[] { "circle 35,35,15   _self" }, Saved());
        }

        [Fact]
        public void DrawRectangle()
        {
            Start("");
            Press("RectangleButton");
            ClickAt(10, 20);
            ClickAt(60, 50);

            // Rectangle coordinates are the two clicked corners.
            Assert.Equal(new[] { "rect 10,20,60,50   _self" }, Saved());
        }

        [Fact]
        public void EditRow()
        {
            Start(Areas("rect 10,20,60,50 http://a Door _self"));
            UserInput.Type(Row<TextBox>(0, "Url"), "http://b/?q=1&r=2");
            UserInput.Type(Row<TextBox>(0, "Alt"), "Gate");
            // Choosing "New window" saves target _blank.
            UserInput.Choose(Row<ComboBox>(0, "Target"), "New window");

            // The ampersand survives as typed in the saved URL.
            Assert.Equal(new[] { "rect 10,20,60,50 http://b/?q=1&r=2 Gate _blank" }, Saved());
        }

        [Fact]
        public void SelectRegion()
        {
            // Five 20 by 20 rects at left 0, 30, 60, 90 and 120, one row each.
            Start(Areas(Enumerable.Range(0, 5).Select(i => "rect " + i * 30 + ",0," + (i * 30 + 20) + ",20 http://" + i + " A _self").ToArray()));
            UserInput.LeftClick(Shape<Rectangle>(120), 5, 5);

            // Clicking the last shape selects row 4 and its marker; the list scrolls to that row's
            // top, (4 + 1) * 30 = 150.
            Assert.Equal(new[] { 4 }, HighlightedRows);
            Assert.Equal(0.7, Marker(135, 15).Opacity);
            Assert.Equal(150, Find<ScrollViewer>("RegionsViewer").VerticalOffset);

            UserInput.Click(Row<Button>(1, "Select"));
            // Row 1's Select button selects rect 30,0,50,20, whose marker is at 50 - 5, 20 - 5.
            Assert.Equal(new[] { 1 }, HighlightedRows);
            Assert.Equal(0.7, Marker(45, 15).Opacity);
            UserInput.Click(Row<Button>(1, "Select"));
            // Selecting the same row again keeps one Url and one Alt box per row, 5 * 2 = 10.
            Assert.Equal(10, Find<Canvas>("RegionsAndShapesCanvas").Children.OfType<TextBox>().Count());
        }

        [Fact]
        public void DeleteRegion()
        {
            Start(Areas("rect 0,0,20,20 http://0 A _self", "rect 30,0,50,20 http://1 B _self", "rect 60,0,80,20 http://2 C _self"));
            // Deleting row 0 moves the later rows up and numbers them again from 0.
            UserInput.Click(Row<Button>(0, "Delete"));

            Assert.Equal(2, RowCount);
            Assert.Equal("0", Row<Label>(0, "Region").Content);
            Assert.Equal("http://1", Row<TextBox>(0, "Url").Text);
            Assert.Equal("http://2", Row<TextBox>(1, "Url").Text);
            Assert.Equal(2, Canvas1.Children.OfType<Rectangle>().Count());
            Assert.Equal(new[] { "rect 30,0,50,20 http://1 B _self", "rect 60,0,80,20 http://2 C _self" }, Saved());
        }

        [Fact]
        public void MoveAndResize()
        {
            Start(Areas("rect 10,10,50,40 http://a A _self"));
            // Moves the rect by 20,10 to 30,20,70,50. Its corner marker, now at 70 - 5, 50 - 5, is
            // then pressed at its centre and released at 100,80, which becomes the new bottom
            // right corner.
            Drag(Shape<Rectangle>(10), 5, 5, 35, 25);
            Drag(Marker(65, 45), 5, 5, 100, 80);

            Assert.Equal(new[] { "rect 30,20,100,80 http://a A _self" }, Saved());
        }

        [Fact]
        public void PickLink()
        {
            Start(Areas("rect 10,20,60,50 http://a A _self"));
            // The picker writes the row's URL and index into the page's fields and calls PickUrl.
            UserInput.Click(Row<Button>(0, "UrlPicker"));

            Assert.Equal("http://a", _page.GetElementById("CurrentUrl").GetProperty("value"));
            Assert.Equal("0", _page.GetElementById("Index").GetProperty("value"));
            Assert.Equal(new[] { "PickUrl" }, _calls);

            // Page script reports the picked URL back through the editor's scriptable UrlChanged,
            // with the row index as a string.
            _host.Invoke("MainPage", "UrlChanged", "0", "http://b/?x=1,y=2");
            Assert.Equal("http://b/?x=1,y=2", Row<TextBox>(0, "Url").Text);
            Assert.Equal(new[] { "rect 10,20,60,50 http://b/?x=1,y=2 A _self" }, Saved());
        }

        [Fact]
        public void Preview()
        {
            Start("");
            // Without areas the preview holds one default area with the init params' alt text and
            // default link.
            Press("RedrawButton");
            var html = (string)_page.GetElementById("imageMapPreview").GetProperty("innerHTML");
            Assert.Contains("src=\"http://site/image.ashx?size=200,100&amp;v=1\" width=\"200\" height=\"100\" alt=\"Map\"", html);
            Assert.Contains("<area shape=\"default\" coords=\"\" alt=\"Map\" title=\"Map\" href=\"http://site/?a=1,b=2\" target=\"_blank\">", html);

            Press("RectangleButton");
            ClickAt(10, 20);
            ClickAt(60, 50);
            UserInput.Type(Row<TextBox>(0, "Url"), "http://a");
            Press("RedrawButton");
            html = (string)_page.GetElementById("imageMapPreview").GetProperty("innerHTML");
            // Once an area exists, the default area is left out.
            Assert.Contains("<area shape=\"rect\" coords=\"10,20,60,50\" alt=\"\" title=\"\" href=\"http://a\" target=\"_blank\">", html);
            Assert.DoesNotContain("default", html);
            // Each redraw calls ShowInfoBox once.
            Assert.Equal(new[] { "ShowInfoBox", "ShowInfoBox" }, _calls);
        }

        [Fact]
        public void Save()
        {
            Start("");
            Press("RectangleButton");
            ClickAt(10, 20);
            ClickAt(60, 50);
            Press("OKButton");

            var field = _opener.GetElementById("field").GetAttribute("value");
            // The field holds HTML-encoded xml, and OK closes the window through CloseWindow.
            Assert.StartsWith("&lt;Areas ", field);
            Assert.Contains("&lt;ShapeType&gt;rect&lt;/ShapeType&gt;", field);
            Assert.Equal(new[] { "CloseWindow" }, _calls);
        }

        [Fact]
        public void HotSpot()
        {
            // The field "110|60" is the spot's centre: the 20-wide ellipse is drawn at 110 - 10,
            // 60 - 10.
            Start("110|60", true);

            Assert.Equal("Hot Spot Editing", Find<Label>("HeadingLabel").Content);
            Assert.All(new[] { "CreateShapeButton", "EllipseButton", "RectangleButton", "RedrawButton", "RegionsViewer" }, n => Assert.Equal(Visibility.Collapsed, Find<UIElement>(n).Visibility));
            var spot = Canvas1.Children.OfType<Ellipse>().Single();
            Assert.Equal(new[] { 100.0, 50.0, 20, 20 }, new[] { Canvas.GetLeft(spot), Canvas.GetTop(spot), spot.Width, spot.Height });

            // Pressing at the ellipse's own 10,10 grabs its centre, so releasing at 150,80 saves
            // 150|80; the info box uses the page's Left and Top words.
            Drag(spot, 10, 10, 150, 80);
            Press("OKButton");
            Assert.Equal("150|80", _opener.GetElementById("field").GetAttribute("value"));
            Assert.Equal("Left: 150px, Top: 80px", _opener.GetElementById("info").GetAttribute("value"));
            Assert.Equal(new[] { "CloseWindow" }, _calls);
        }

        [Fact]
        public void Circle_IsClippedToTheImageAndSquared()
        {
            Start("");
            Press("EllipseButton");
            // The second click at 230 is past the 200-wide image and is cut to 200, giving width
            // 20 and height 40, so radius 10 and centre 180 + 10, 50 + 10.
            ClickAt(180, 50);
            ClickAt(230, 90);

            Assert.Equal(new[] { "circle 190,60,10   _self" }, Saved());
        }

        [Fact]
        public void SecondClickAboveOrLeft_Cancels()
        {
            Start("");
            Press("EllipseButton");
            ClickAt(50, 50);
            // A second point left of the first cancels the circle.
            ClickAt(40, 80);
            Press("RectangleButton");
            ClickAt(50, 50);
            // A second point above the first cancels the rectangle, and the next click at 90,90
            // does not complete one from 50,50.
            ClickAt(80, 40);
            ClickAt(90, 90);

            Assert.Empty(Saved());
        }

        [Fact]
        public void Delete_RenumbersTheLaterRegionsShapesAndRows()
        {
            Start(Areas("rect 0,0,20,20 http://0 A _self", "rect 30,0,50,20 http://1 B _self"));
            // After the first region is deleted, the row 0 edits and the shape at 30 both belong
            // to the former second region.
            UserInput.Click(Row<Button>(0, "Delete"));
            UserInput.Type(Row<TextBox>(0, "Alt"), "Moved");
            // Moves the rect 10 right and 10 down: 30,0,50,20 becomes 40,10,60,30.
            Drag(Shape<Rectangle>(30), 5, 5, 45, 15);

            Assert.Equal(new[] { "rect 40,10,60,30 http://1 Moved _self" }, Saved());
        }

        [Fact]
        public void Drag_KeepsShapesInsideTheImage()
        {
            Start(Areas("circle 170,50,10 http://c C _self", "poly 10,10,50,10,30,50 http://p P _self"));
            // Clicking a shape selects it and shows its marker at 180 - 5, 60 - 5.
            UserInput.LeftClick(Shape<Ellipse>(160), 10, 10);
            // The corner, grabbed at canvas 180,60, is released at 260,90 and cut at the image's
            // right edge 200. That leaves 40 wide by 50 high from 160,40; squared to 40, this is
            // radius 20 and centre 180,60.
            Drag(Marker(175, 55), 5, 5, 260, 90);
            UserInput.LeftClick(Canvas1.Children.OfType<Polygon>().Single(), 30, 20);
            // The point 30,50 is dragged to y 104 and stopped at the image height, 100.
            Drag(Marker(25, 45), 5, 5, 30, 104);
            // Moving the polygon left stops when its leftmost point reaches 0, so every x drops by
            // 10 and y stays.
            Drag(Canvas1.Children.OfType<Polygon>().Single(), 30, 20, 10, 20);

            Assert.Equal(new[] { "circle 180,60,20 http://c C _self", "poly 0,10,40,10,20,100 http://p P _self" }, Saved());
        }

        [Fact]
        public void Xml_RoundTripsThroughTheOpenerField()
        {
            // Includes a URL with & and a comma, and an empty URL marked by two spaces.
            var areas = new[] { "rect 10,20,60,50 http://a/?x=1&y=2,3 Door _self", "circle 100,50,20 http://b Ball _blank", "poly 5,5,40,5,20,30  Roof _blank" };
            Start(Areas(areas));

            Assert.Equal(areas, Saved());
        }
    }
}
