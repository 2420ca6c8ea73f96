/*
 * A Silverlight image-map editor. It loads an image onto canvas1, lets the user draw polygon,
 * circle and rectangle regions over it, drag whole regions or their marker handles, and edit each
 * region's url, alt text and target in a list below. All region data lives in _regionsAndPoints,
 * keyed by a region index that starts at 0. Most handlers change that dictionary, then call
 * DrawRegionsAndShapes, which rebuilds the canvas shapes and list row of every region that is
 * invalid or selected. Mouse handlers act as a small state machine: while _creating, clicks
 * collect points into _points until a shape is complete; DragStart, DragShape and DragStop move
 * existing shapes. Initial data is read from, and the result written back to, an element in the
 * opener window, either as area XML or, in hot-spot mode, as a single "x|y" pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Browser;

namespace SellaVia.ImageMap
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Height in pixels of one row in the region list; the first row also starts one INCREMENT
        /// down, below the heading. The same value is added to LayoutRoot's width. Example: the row
        /// for key 2 starts at 2*30+30 = 90.
        /// </summary>
        private const int INCREMENT = 30;

        /// <summary>
        /// Rubber-band segment from the last clicked polygon point to the mouse while a polygon is
        /// being created; it is replaced on every mouse move.
        /// </summary>
        private Polyline _temporaryPolyline;

        /// <summary>
        /// Signature for the static RedrawContent event, which carries a region index and a new
        /// URL.
        /// </summary>
        public delegate void RedrawContentDelegate(int index, string url);

        /// <summary>
        /// Static so the scriptable UrlChanged can pass a URL chosen on the page back in;
        /// MainPage_RedrawContent is subscribed in UserControl_Loaded.
        /// </summary>
        public static event RedrawContentDelegate RedrawContent;

        /// <summary>
        /// Region index to region data. New regions use the current Count as their key and
        /// DeleteRegion shifts higher keys down by one, so keys stay 0..Count-1; code that treats
        /// Count-1 as the newest region depends on that.
        /// </summary>
        private Dictionary<int, ShapeAndPoints> _regionsAndPoints = new Dictionary<int, ShapeAndPoints>();
        /// <summary>
        /// Points clicked so far while creating a shape; copied into a new region when the shape
        /// completes and cleared on completion or cancel. In hot-spot mode it also holds the single
        /// loaded point.
        /// </summary>
        private List<Point> _points = new List<Point>();
        /// <summary>
        /// Preview shapes drawn during creation by DrawPoints and canvas1_MouseMove;
        /// RemoveTemporaryShapes takes them off the canvas.
        /// </summary>
        private List<Shape> _temporaryShapes = new List<Shape>();
        private Image _image;
        /// <summary>
        /// Kind of shape the next creation produces; the three create buttons set it.
        /// </summary>
        private ShapeType _currentShapeType = ShapeType.Polygon;
        /// <summary>
        /// Key currently held down, tracked by KeyDown/KeyUp; a polygon click made while this is
        /// Shift completes the polygon.
        /// </summary>
        private Key? _currentKey;
        /// <summary>
        /// True between DragStart and a mouse-up; DragShape does nothing while it is false.
        /// </summary>
        private bool _draggingShape = false;
        /// <summary>
        /// True while the user is clicking out a new shape; cleared by CancelShapeCreation and when
        /// a shape completes.
        /// </summary>
        private bool _creating = false;
        /// <summary>
        /// Shape or marker under the mouse when the drag began; its Tag holds the ShapeReference
        /// that decides how the drag behaves.
        /// </summary>
        private Shape _shapeBeingDragged;
        /// <summary>
        /// Mouse position relative to the dragged element at press time; it is subtracted from
        /// later positions so the element keeps its grab point instead of jumping its corner to the
        /// cursor.
        /// </summary>
        private Point _offset;
        /// <summary>
        /// Every region shape and marker currently on canvas1; RemoveExistingShapesForRegion takes
        /// a region's entries out again.
        /// </summary>
        private List<Shape> _shapes = new List<Shape>();
        /// <summary>
        /// Rising z-index handed to each new canvas element so the newest lies on top; the image
        /// takes 100, so every shape drawn later lies above it.
        /// </summary>
        private int _zIndex = 100;
        /// <summary>
        /// Key of the selected region, or -1 for none. The selected region gets visible markers and
        /// a highlighted row, and it is rebuilt on every redraw.
        /// </summary>
        private int _selectedShape = -1;
        /// <summary>
        /// The heading row of the region list is added on the first redraw only.
        /// </summary>
        private bool _headingsAdded;
        /// <summary>
        /// Hot-spot position stored as the top-left of its 20x20 circle, which is 10 pixels above
        /// and left of the loaded point.
        /// </summary>
        private int _hotSpotLeft, _hotSpotTop;
        /// <summary>
        /// Key whose list row the next redraw scrolls into view; the redraw resets it to -1
        /// whatever happens.
        /// </summary>
        private int _regionToScrollIntoView = -1;

        /// <summary>
        /// Shape type used while creating. The create buttons write the backing field directly.
        /// </summary>
        public ShapeType CurrentShapeType
        {
            get { return _currentShapeType; }
            set { _currentShapeType = value; }
        }

        public MainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hot-spot layout: hides the shape-creation buttons, the preview button and the region
        /// list, retitles the page, and moves the OK button and the canvas up by 131 pixels.
        /// </summary>
        private void LayoutForHotSpots()
        {
            HeadingLabel.Content = "Hot Spot Editing";
            RedrawButton.Visibility = Visibility.Collapsed;
            CreateShapeButton.Visibility = Visibility.Collapsed;
            EllipseButton.Visibility = Visibility.Collapsed;
            RectangleButton.Visibility = Visibility.Collapsed;
            RegionsViewer.Visibility = Visibility.Collapsed;
            OKButton.Margin = new Thickness(12, OKButton.Margin.Top - 131, OKButton.Margin.Right, OKButton.Margin.Bottom);
            canvas1.Margin = new Thickness(canvas1.Margin.Left, canvas1.Margin.Top - 131, canvas1.Margin.Right, canvas1.Margin.Bottom);
        }

        /// <summary>
        /// Builds the page once the control loads. It sizes the image and canvas, resizes the host
        /// element, then reads the initial region data from the opener window and draws it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InformationLabel.Visibility = Visibility.Collapsed;

            if (App.HotSpot)
                LayoutForHotSpots();

            // The event is static, so every MainPage that loads adds its own handler.
            MainPage.RedrawContent += MainPage_RedrawContent;

            // The image is stretched to App.ImageWidth x App.ImageHeight at canvas 0,0, so canvas
            // coordinates match image coordinates; drag clamping uses _image.Width and
            // _image.Height as the limits.
            _image = new Image()
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(App.ImageFile))
            };

            _image.Stretch = Stretch.Fill;

            _image.Height = App.ImageHeight;
            _image.Width = App.ImageWidth;

            canvas1.MouseMove += canvas1_MouseMove;
            canvas1.MouseLeave += canvas1_MouseLeave;

            _image.SetValue(Canvas.ZIndexProperty, _zIndex);
            _zIndex++;

            _image.SetValue(Canvas.LeftProperty, 0.0);
            _image.SetValue(Canvas.TopProperty, 0.0);
            canvas1.Children.Add(_image);

            // The canvas is at least 750 wide and 230 taller than the image. Example: a 400x300
            // image gives a 750x530 canvas and a 780x530 LayoutRoot.
            int canvasWidth = App.ImageWidth;
            if (canvasWidth < 750)
                canvasWidth = 750;
            canvas1.Height = App.ImageHeight + 230;
            canvas1.Width = canvasWidth;
            LayoutRoot.Height = canvas1.Height;
            LayoutRoot.Width = canvas1.Width + INCREMENT;

            // The first call adds the heading row; the dictionary is still empty here, so no
            // regions are drawn yet.
            DrawRegionsAndShapes();

            // The host page's "content" element is resized to match the control's layout size.
            var content = HtmlPage.Document.GetElementById("content");
            content.SetStyleAttribute("width", LayoutRoot.Width + "px");
            content.SetStyleAttribute("height", LayoutRoot.Height + "px");

            // Without an opener window or a readable opener document, loading stops here and no
            // regions are loaded.
            var window = HtmlPage.Window.GetProperty("opener") as HtmlWindow;

            if (window == null)
                return;

            var document = window.GetProperty("document") as HtmlDocument;

            if (document == null)
                return;

            // The opener element's value attribute is HTML-decoded, the mirror of the encode in
            // OKButton_Click.
            content = document.GetElementById(App.XmlValueId);
            var xml = HttpUtility.HtmlDecode(content.GetAttribute("value"));
            
            if (App.HotSpot)
            {
                // Hot-spot data is "x|y" with empty parts dropped. Example: "120|80" gives
                // _hotSpotLeft 110 and _hotSpotTop 70, so the 20x20 circle is centred on (120,80).
                // int.Parse throws on a non-numeric part, and fewer than two parts throws on
                // indexing.
                var parts = xml.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                _hotSpotLeft = int.Parse(parts[0]) - 10;
                _hotSpotTop = int.Parse(parts[1]) - 10;

                _points.Add(new Point(_hotSpotLeft, _hotSpotTop));
                // A copy, so the region does not share the _points list, which later creation
                // clears.
                var currentPoints = _points.ToList();
                
                // The key is the current Count, so the hot spot becomes region 0 in a freshly
                // loaded page.
                _regionsAndPoints.Add(_regionsAndPoints.Count, new ShapeAndPoints() { Points = currentPoints, ShapeType = ShapeType.Circle, Height = 20, Width = 20, Target = "Same window" });
                DrawRegionsAndShapes();
            }
            else
            {
                // The parsed areas replace the dictionary as a whole, then all of them are drawn.
                _regionsAndPoints = ImageMapHelper.LoadAreasXml(xml);
                DrawRegionsAndShapes();
            }
        }

        /// <summary>
        /// Stores a URL sent in through UrlChanged. An index outside 0..Count-1 is ignored. The
        /// redraw rebuilds only invalid or selected rows, and PickUrl selects the region before
        /// asking for a URL, so its textbox is recreated with the new value.
        /// </summary>
        private void MainPage_RedrawContent(int index, string url)
        {
            if (index > -1 & index < _regionsAndPoints.Count)
            {
                _regionsAndPoints[index].Url = url;
                DrawRegionsAndShapes();
            }
        }

        /// <summary>
        /// Clears all temporary preview shapes, then for a polygon draws one red segment per pair
        /// of consecutive clicked points. Example: 3 points give 2 segments. For circles and
        /// rectangles it only clears.
        /// </summary>
        private void DrawPoints()
        {
            foreach (var item in _temporaryShapes)
            {
                canvas1.Children.Remove(item);
            }

            if (CurrentShapeType == ShapeType.Polygon)
            {
                // Runs to Count-1 because each segment needs a following point; 0 or 1 point draws
                // nothing.
                for (int i = 0; i < _points.Count - 1; i++)
                {
                    var pl = new Polyline
                    {
                        Stroke = new SolidColorBrush(Colors.Red),
                        StrokeThickness = 1,
                        Points = new PointCollection { _points[i], _points[i + 1] }
                    };

                    pl.SetValue(Canvas.ZIndexProperty, _zIndex);
                    _zIndex++;

                    _temporaryShapes.Add(pl);
                    canvas1.Children.Add(pl);
                }

                return;
            }
        }

        /// <summary>
        /// Draws a polygon region from its stored points, plus a 10x10 marker ellipse centred on
        /// each vertex for dragging that vertex. The markers are transparent and strokeless unless
        /// this region is selected. Every element is recorded in _shapes and in the region's Shapes
        /// list so it can be removed later.
        /// </summary>
        private void DrawPolygon(int region, ShapeAndPoints shapeAndPoints)
        {
            var polygon = new Polygon
            {
                Stroke = new SolidColorBrush(Colors.Red),
                StrokeThickness = 1,
                IsHitTestVisible = true
            };

            polygon.SetValue(Canvas.ZIndexProperty, _zIndex);
            _zIndex++;

            var pointCollection = new PointCollection();

            // Parent reference on the polygon itself: its PointIndexes receives every vertex index
            // and its Ellipses every marker. DragPolygon tells a whole-shape drag from a vertex
            // drag by the count of PointIndexes.
            var shapeReference = new ShapeReference();
            shapeReference.ShapeType = ShapeType.Polygon;
            shapeReference.Shape = polygon;
            shapeReference.ThePolygon = polygon;
            polygon.Tag = shapeReference;

            for (int i = 0; i < shapeAndPoints.Points.Count; i++)
            {
                Point point = shapeAndPoints.Points[i];

                pointCollection.Add(point);
                shapeReference.PointIndexes.Add(i);
                shapeReference.RegionId = region;

                var ellipse = new Ellipse()
                {
                    Stroke = new SolidColorBrush(Colors.Red),
                    StrokeThickness = 1,
                    Width = 10,
                    Height = 10,
                    Tag = String.Empty
                };

                shapeReference.Ellipses.Add(ellipse);

                // Subtracting 5 centres the 10px marker on the vertex. Example: vertex (40,60)
                // puts the marker's left at 35 and its top at 55.
                Canvas.SetLeft(ellipse, point.X - 5);
                Canvas.SetTop(ellipse, point.Y - 5);

                ellipse.SetValue(Canvas.ZIndexProperty, this._zIndex);
                this._zIndex++;

                ellipse.MouseLeftButtonDown += DragStart;
                ellipse.MouseLeftButtonUp += DragStop;

                ellipse.Fill = new SolidColorBrush(Colors.White);
                ellipse.Opacity = 0.7;

                if (_selectedShape != region)
                {
                    ellipse.Opacity = 0;
                    ellipse.StrokeThickness = 0;
                }

                _shapes.Add(ellipse);
                canvas1.Children.Add(ellipse);
                _regionsAndPoints[region].Shapes.Add(ellipse);

                // Each marker gets its own reference with one point index and the same polygon as
                // Shape. DragShape therefore sends it to DragPolygon, which moves only that
                // vertex.
                var shapeReferenceChild = new ShapeReference();
                shapeReferenceChild.ShapeType = ShapeType.EllipseMarker;
                shapeReferenceChild.Shape = polygon;
                shapeReferenceChild.PointIndexes.Add(i);
                shapeReferenceChild.RegionId = region;
                shapeReferenceChild.ThePolygon = polygon;
                ellipse.Tag = shapeReferenceChild;
            }

            // The points are assigned only after the loop, once the collection holds every vertex.
            polygon.Points = pointCollection;
            polygon.MouseLeftButtonDown += DragStart;
            polygon.MouseLeftButtonUp += DragStop;

            polygon.MouseMove += DragShape;

            // The semi-transparent white fill keeps the image visible and gives the interior a
            // brush, so clicks inside the polygon reach it.
            polygon.Fill = new SolidColorBrush(Colors.White);
            polygon.Opacity = 0.4;
            polygon.MouseLeftButtonDown += DragStart;
            polygon.MouseLeftButtonUp += DragStop;

            _shapes.Add(polygon);
            canvas1.Children.Add(polygon);
            _regionsAndPoints[region].Shapes.Add(polygon);
        }

        /// <summary>
        /// Draws a circle region. Points[0] is the top-left of its bounding box and Width/Height
        /// its size. Only when the region is selected and not in hot-spot mode, a resize marker is
        /// added at the bottom-right corner.
        /// </summary>
        private void DrawCircle(int region, ShapeAndPoints shapeAndPoints)
        {
            var ellipse = new Ellipse()
            {
                Stroke = new SolidColorBrush(Colors.Red),
                StrokeThickness = 1
            };

            ellipse.SetValue(Canvas.ZIndexProperty, _zIndex);
            _zIndex++;

            var shapeReference = new ShapeReference();
            shapeReference.ShapeType = ShapeType.Circle;
            shapeReference.Shape = ellipse;
            shapeReference.Height = shapeAndPoints.Height;
            shapeReference.Width = shapeAndPoints.Width;
            ellipse.Tag = shapeReference;
            ellipse.IsHitTestVisible = true;

            Canvas.SetLeft(ellipse, shapeAndPoints.Points[0].X);
            Canvas.SetTop(ellipse, shapeAndPoints.Points[0].Y);

            shapeReference.RegionId = region;
            ellipse.Height = shapeAndPoints.Height;
            ellipse.Width = shapeAndPoints.Width;

            if (_selectedShape == region && App.HotSpot == false)
            {
                var ellipseCent = new Ellipse()
                {
                    Stroke = new SolidColorBrush(Colors.Red),
                    StrokeThickness = 1,
                    Width = 10,
                    Height = 10,
                    Tag = String.Empty
                };

                shapeReference.Ellipses.Add(ellipseCent);

                // The marker is centred on the bottom-right corner. Example: top-left (100,50) at
                // 40x40 puts the marker at (135,85), centred on (140,90).
                Canvas.SetLeft(ellipseCent, shapeAndPoints.Points[0].X + shapeAndPoints.Width - 5);
                Canvas.SetTop(ellipseCent, shapeAndPoints.Points[0].Y + shapeAndPoints.Height - 5);

                ellipseCent.SetValue(Canvas.ZIndexProperty, this._zIndex);
                this._zIndex++;

                ellipseCent.MouseLeftButtonDown += DragStart;
                ellipseCent.MouseLeftButtonUp += DragStop;

                ellipseCent.Fill = new SolidColorBrush(Colors.White);
                ellipseCent.Opacity = 0.7;

                _shapes.Add(ellipseCent);
                canvas1.Children.Add(ellipseCent);
                _regionsAndPoints[region].Shapes.Add(ellipseCent);

                // The marker's reference has the circle as Shape, so DragShape sends it to
                // DragCircle, and ShapeType EllipseMarker makes DragCircle resize instead of move.
                var shapeReferenceChild = new ShapeReference();
                shapeReferenceChild.ShapeType = ShapeType.EllipseMarker;
                shapeReferenceChild.Shape = ellipse;
                shapeReferenceChild.PointIndexes.Add(0);
                shapeReferenceChild.RegionId = region;
                ellipseCent.Tag = shapeReferenceChild;
            }

            ellipse.MouseLeftButtonDown += DragStart;
            ellipse.MouseLeftButtonUp += DragStop;

            ellipse.MouseMove += DragShape;

            ellipse.Fill = new SolidColorBrush(Colors.White);
            ellipse.Opacity = 0.4;
            ellipse.MouseLeftButtonDown += DragStart;
            ellipse.MouseLeftButtonUp += DragStop;

            _shapes.Add(ellipse);
            canvas1.Children.Add(ellipse);
            _regionsAndPoints[region].Shapes.Add(ellipse);
        }

        /// <summary>
        /// Draws a rectangle region with the same layout rules as DrawCircle. Here the corner
        /// resize marker depends only on selection, so it also appears in hot-spot mode when
        /// selected.
        /// </summary>
        private void DrawRectangle(int region, ShapeAndPoints shapeAndPoints)
        {
            var rectangle = new Rectangle()
            {
                Stroke = new SolidColorBrush(Colors.Red),
                StrokeThickness = 1,
            };

            rectangle.SetValue(Canvas.ZIndexProperty, _zIndex);
            _zIndex++;

            var shapeReference = new ShapeReference();
            shapeReference.ShapeType = ShapeType.Rectangle;
            shapeReference.Shape = rectangle;
            shapeReference.Height = shapeAndPoints.Height;
            shapeReference.Width = shapeAndPoints.Width;
            rectangle.Tag = shapeReference;

            Canvas.SetLeft(rectangle, shapeAndPoints.Points[0].X);
            Canvas.SetTop(rectangle, shapeAndPoints.Points[0].Y);

            shapeReference.RegionId = region;
            rectangle.Height = shapeAndPoints.Height;
            rectangle.Width = shapeAndPoints.Width;
            rectangle.IsHitTestVisible = true;

            if (_selectedShape == region)
            {
                var ellipseCent = new Ellipse()
                {
                    Stroke = new SolidColorBrush(Colors.Red),
                    StrokeThickness = 1,
                    Width = 10,
                    Height = 10,
                    Tag = String.Empty
                };

                shapeReference.Ellipses.Add(ellipseCent);

                // The marker is centred on the bottom-right corner, as for the circle.
                Canvas.SetLeft(ellipseCent, shapeAndPoints.Points[0].X + shapeAndPoints.Width - 5);
                Canvas.SetTop(ellipseCent, shapeAndPoints.Points[0].Y + shapeAndPoints.Height - 5);

                ellipseCent.SetValue(Canvas.ZIndexProperty, this._zIndex);
                this._zIndex++;

                ellipseCent.MouseLeftButtonDown += DragStart;
                ellipseCent.MouseLeftButtonUp += DragStop;

                ellipseCent.Fill = new SolidColorBrush(Colors.White);
                ellipseCent.Opacity = 0.7;

                _shapes.Add(ellipseCent);
                canvas1.Children.Add(ellipseCent);
                _regionsAndPoints[region].Shapes.Add(ellipseCent);

                var shapeReferenceChild = new ShapeReference();
                shapeReferenceChild.ShapeType = ShapeType.EllipseMarker;
                shapeReferenceChild.Shape = rectangle;
                shapeReferenceChild.PointIndexes.Add(0);
                shapeReferenceChild.RegionId = region;
                ellipseCent.Tag = shapeReferenceChild;
            }

            rectangle.MouseLeftButtonDown += DragStart;
            rectangle.MouseLeftButtonUp += DragStop;
            rectangle.MouseMove += DragShape;
            rectangle.Fill = new SolidColorBrush(Colors.White);
            rectangle.Opacity = 0.4;
            rectangle.MouseLeftButtonDown += DragStart;
            rectangle.MouseLeftButtonUp += DragStop;

            _shapes.Add(rectangle);
            canvas1.Children.Add(rectangle);
            _regionsAndPoints[region].Shapes.Add(rectangle);
        }

        /// <summary>
        /// Central redraw. It adds the list headings once, then for each region decides whether to
        /// rebuild its canvas shapes and list row. It also scrolls the list when a newly drawn row
        /// was requested by _regionToScrollIntoView.
        /// </summary>
        private void DrawRegionsAndShapes()
        {
            if (_headingsAdded == false)
            {
                var regionHeading = new Label();
                regionHeading.Content = "Region";
                RegionsAndShapesCanvas.Children.Add(regionHeading);
                regionHeading.SetValue(Canvas.TopProperty, 0.0);
                regionHeading.SetValue(Canvas.LeftProperty, 0.0);

                var shapeHeading = new Label();
                shapeHeading.Content = "Shape";
                RegionsAndShapesCanvas.Children.Add(shapeHeading);
                shapeHeading.SetValue(Canvas.TopProperty, 0.0);
                shapeHeading.SetValue(Canvas.LeftProperty, 50.0);

                var urlHeading = new Label();
                urlHeading.Content = "Url";
                RegionsAndShapesCanvas.Children.Add(urlHeading);
                urlHeading.SetValue(Canvas.TopProperty, 0.0);
                urlHeading.SetValue(Canvas.LeftProperty, 110.0);

                var altTextHeading = new Label();
                altTextHeading.Content = "Alt text";
                RegionsAndShapesCanvas.Children.Add(altTextHeading);
                altTextHeading.SetValue(Canvas.TopProperty, 0.0);
                altTextHeading.SetValue(Canvas.LeftProperty, 285.0);

                var targetHeading = new Label();
                targetHeading.Content = "Target";
                RegionsAndShapesCanvas.Children.Add(targetHeading);
                targetHeading.SetValue(Canvas.TopProperty, 0.0);
                targetHeading.SetValue(Canvas.LeftProperty, 450.0);

                // Gray separator under the headings at y = 20, 1000 pixels wide.
                var shape = new Polyline();
                shape.Points.Add(new Point(0, 20));
                shape.Points.Add(new Point(1000, 20));
                shape.Stroke = new SolidColorBrush(Colors.Gray);
                shape.StrokeThickness = 1;
                RegionsAndShapesCanvas.Children.Add(shape);

                _headingsAdded = true;
            }

            // Sentinel -1 means no row to scroll to.
            double verticalPosition = -1;

            foreach (var key in _regionsAndPoints.Keys)
            {
                // Sized for one heading row plus one row per region. Example: 3 regions give
                // (3*30)+30 = 120. With no regions the loop does not run and the heights stay
                // unchanged.
                RegionsAndShapesCanvas.Height = (_regionsAndPoints.Keys.Count * INCREMENT) + INCREMENT;
                RegionsAndShapesGrid.Height = (_regionsAndPoints.Keys.Count * INCREMENT) + INCREMENT;
                // Top of this region's row, one INCREMENT per key below the heading. Key 0 gives
                // 30.
                double plus = (key * INCREMENT) + INCREMENT;

                var shapeAndPoints = _regionsAndPoints[key];

                // A region still flagged Selected that is no longer _selectedShape loses its
                // highlighter and has its labels refreshed. It is then marked invalid so the block
                // below rebuilds it with hidden markers.
                if (shapeAndPoints.Selected && _selectedShape != key)
                {
                    var rects = shapeAndPoints.ListViewObjects.Where(current => current.Tag != null && current.Tag.ToString() == "Highlighter").Cast<Shape>().ToList();

                    foreach (var rect in rects)
                    {
                        RegionsAndShapesCanvas.Children.Remove(rect);
                    }

                    var labels = shapeAndPoints.ListViewObjects.Where(current => current.Tag != null && current.Tag.ToString() == "InfoLabel").Cast<Label>().ToList();

                    foreach (var l in labels)
                    {
                        l.Refresh();
                    }

                    shapeAndPoints.Selected = false;
                    shapeAndPoints.Valid = false;
                }

                // Invalid regions and the selected region are rebuilt from their data: their old
                // canvas shapes and row controls are removed and recreated. Other regions are left
                // as they are. The selected region is therefore rebuilt on every call, which
                // resyncs its markers after a drag.
                if (shapeAndPoints.Valid == false || _selectedShape == key)
                {
                    RemoveExistingShapesForRegion(key);

                    foreach (var item in shapeAndPoints.ListViewObjects)
                    {
                        RegionsAndShapesCanvas.Children.Remove(item);
                    }

                    shapeAndPoints.ListViewObjects.Clear();

                    // A ShapeType other than these three draws no canvas shape, but the list row
                    // is still built.
                    if (shapeAndPoints.ShapeType == ShapeType.Polygon)
                    {
                        DrawPolygon(key, shapeAndPoints);
                    }
                    else if (shapeAndPoints.ShapeType == ShapeType.Circle)
                    {
                        DrawCircle(key, shapeAndPoints);
                    }
                    else if (shapeAndPoints.ShapeType == ShapeType.Rectangle)
                    {
                        DrawRectangle(key, shapeAndPoints);
                    }

                    // The highlighter is tagged "Highlighter" so the deselection pass above can
                    // find and remove it.
                    if (key == _selectedShape)
                    {
                        var rect = new Rectangle();
                        rect.Tag = "Highlighter";
                        rect.Fill = new SolidColorBrush(Colors.LightGray);
                        rect.Width = 1000;
                        rect.Height = INCREMENT;
                        RegionsAndShapesCanvas.Children.Add(rect);
                        rect.SetValue(Canvas.TopProperty, plus);
                        _regionsAndPoints[key].ListViewObjects.Add(rect);
                    }

                    // Row control names are a prefix, "_", and a GUID in "N" format, which has no
                    // separators. DeleteRegion reads the text before the first underscore to
                    // decide which Tag or content to update.
                    var region = new Label();
                    region.Name = "Region_" + Guid.NewGuid().ToString("N");
                    region.Tag = "InfoLabel";
                    region.Content = key.ToString();
                    RegionsAndShapesCanvas.Children.Add(region);
                    region.SetValue(Canvas.TopProperty, plus + 7);
                    region.SetValue(Canvas.LeftProperty, 3.0);
                    _regionsAndPoints[key].ListViewObjects.Add(region);

                    var shape = new Label();
                    shape.Tag = "InfoLabel";
                    shape.Content = shapeAndPoints.ShapeType.ToString();
                    RegionsAndShapesCanvas.Children.Add(shape);
                    shape.SetValue(Canvas.TopProperty, plus + 7);
                    shape.SetValue(Canvas.LeftProperty, 50.0);
                    _regionsAndPoints[key].ListViewObjects.Add(shape);

                    var url = new TextBox();
                    url.Name = "Url_" + Guid.NewGuid().ToString("N");
                    // The tag "key|url" is split by textBox_TextChanged to find the region and the
                    // field to update.
                    url.Tag = key + "|url";
                    url.Text = shapeAndPoints.Url;
                    url.TextChanged += textBox_TextChanged;
                    url.Width = 150;
                    RegionsAndShapesCanvas.Children.Add(url);
                    url.SetValue(Canvas.TopProperty, plus + 3);
                    url.SetValue(Canvas.LeftProperty, 110.0);

                    _regionsAndPoints[key].ListViewObjects.Add(url);

                    var urlPicker = new Button();
                    urlPicker.Name = "UrlPicker_" + Guid.NewGuid().ToString("N");
                    // The key is stored in Tag for PickUrl; DeleteRegion rewrites it when keys
                    // shift.
                    urlPicker.Tag = key;
                    urlPicker.Content = "...";
                    urlPicker.Click += PickUrl;
                    RegionsAndShapesCanvas.Children.Add(urlPicker);
                    urlPicker.SetValue(Canvas.TopProperty, plus + 3);
                    urlPicker.SetValue(Canvas.LeftProperty, 263.0);
                    _regionsAndPoints[key].ListViewObjects.Add(urlPicker);

                    var altText = new TextBox();
                    altText.Name = "Alt_" + Guid.NewGuid().ToString("N");
                    altText.Tag = key + "|alt";
                    altText.Text = shapeAndPoints.AltText;
                    altText.TextChanged += textBox_TextChanged;
                    altText.Width = 150;
                    RegionsAndShapesCanvas.Children.Add(altText);
                    altText.SetValue(Canvas.TopProperty, plus + 3);
                    altText.SetValue(Canvas.LeftProperty, 285.0);

                    _regionsAndPoints[key].ListViewObjects.Add(altText);

                    var comboBox = new ComboBox();
                    comboBox.Name = "Target_" + Guid.NewGuid().ToString("N");
                    comboBox.Tag = key;
                    comboBox.Items.Add("Same window");
                    comboBox.Items.Add("New window");
                    // Any target other than "Same window" is shown as "New window".
                    comboBox.SelectedIndex = shapeAndPoints.Target == "Same window" ? 0 : 1;
                    comboBox.Width = 120;
                    comboBox.SelectionChanged += combo_SelectionChanged;
                    RegionsAndShapesCanvas.Children.Add(comboBox);
                    comboBox.SetValue(Canvas.TopProperty, plus + 4);
                    comboBox.SetValue(Canvas.LeftProperty, 450.0);

                    _regionsAndPoints[key].ListViewObjects.Add(comboBox);

                    var select = new Button();
                    select.Name = "Select_" + Guid.NewGuid().ToString("N");
                    select.Tag = key;
                    select.Content = "Select";
                    select.Click += SelectRegion;
                    RegionsAndShapesCanvas.Children.Add(select);
                    select.SetValue(Canvas.TopProperty, plus + 3);
                    select.SetValue(Canvas.LeftProperty, 575.0);

                    _regionsAndPoints[key].ListViewObjects.Add(select);

                    var delete = new Button();
                    delete.Name = "Delete_" + Guid.NewGuid().ToString("N");
                    delete.Tag = key;
                    delete.Content = "Delete";
                    delete.Click += DeleteRegion;
                    RegionsAndShapesCanvas.Children.Add(delete);
                    delete.SetValue(Canvas.TopProperty, plus + 3);
                    delete.SetValue(Canvas.LeftProperty, 620.0);

                    _regionsAndPoints[key].ListViewObjects.Add(delete);

                    // The scroll offset is the new row's top, so the row lands at the top of the
                    // viewer.
                    if (key == _regionToScrollIntoView)
                    {
                        verticalPosition = plus;
                    }

                    // Marked valid so later redraws leave this row alone unless it is selected or
                    // deselected.
                    _regionsAndPoints[key].Valid = true;
                }
            }

            // UpdateLayout first, so the viewer's extent includes rows just added before the
            // scroll offset is applied.
            if (verticalPosition != -1)
            {
                RegionsViewer.UpdateLayout();
                RegionsViewer.ScrollToVerticalOffset(verticalPosition);
            }

            _regionToScrollIntoView = -1;
        }

        /// <summary>
        /// Selects the clicked row's region, then passes its current URL and index to the host page
        /// through the "CurrentUrl" and "Index" elements and calls the page's PickUrl script
        /// function. The new URL comes back in through UrlChanged and RedrawContent.
        /// </summary>
        private void PickUrl(object sender, RoutedEventArgs e)
        {
            CancelShapeCreation();
            var button = sender as Button;
            _selectedShape = (int)button.Tag;

            _regionsAndPoints[_selectedShape].Selected = true;

            DrawRegionsAndShapes();

            var currentUrl = HtmlPage.Document.GetElementById("CurrentUrl");
            currentUrl.SetProperty("value", _regionsAndPoints[_selectedShape].Url);

            currentUrl = HtmlPage.Document.GetElementById("Index");
            currentUrl.SetProperty("value", _selectedShape.ToString());

            HtmlPage.Window.CreateInstance("PickUrl");
        }

        /// <summary>
        /// Stores "Same window" or "New window" as the region's target, using the key held in the
        /// combo's Tag.
        /// </summary>
        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CancelShapeCreation();
            var comboBox = sender as ComboBox;
            var index = (int)comboBox.Tag;
            _regionsAndPoints[index].Target = comboBox.SelectedItem.ToString();
        }

        /// <summary>
        /// Selects the clicked row's region; the redraw shows its markers and highlights its row.
        /// </summary>
        private void SelectRegion(object sender, RoutedEventArgs e)
        {
            CancelShapeCreation();
            var button = sender as Button;
            _selectedShape = (int)button.Tag;

            _regionsAndPoints[_selectedShape].Selected = true;

            DrawRegionsAndShapes();
        }

        /// <summary>
        /// Removes a region's shapes, row and data, then moves every higher key down by one so keys
        /// stay contiguous. Rows above the gap are moved up in place rather than rebuilt. Example:
        /// with keys 0..3, deleting 1 turns old keys 2 and 3 into 1 and 2.
        /// </summary>
        private void DeleteRegion(object sender, RoutedEventArgs e)
        {
            CancelShapeCreation();
            var button = sender as Button;
            var region = (int)button.Tag;
            RemoveExistingShapesForRegion(region);

            foreach (var item in _regionsAndPoints[region].ListViewObjects)
            {
                RegionsAndShapesCanvas.Children.Remove(item);
            }

            _regionsAndPoints.Remove(region);

            // Higher keys and their values are gathered first, then removed and re-added one
            // lower. Removing first keeps a new key from clashing with an old one still present.
            var currentItems = _regionsAndPoints.Keys.Where(current => current > region).ToList();
            var currentValues = currentItems.Select(key => _regionsAndPoints[key]).ToList();

            foreach (var item in currentItems)
            {
                _regionsAndPoints.Remove(item);
            }

            for (int i = 0; i < currentItems.Count(); i++)
            {
                _regionsAndPoints.Add(currentItems[i] - 1, currentValues[i]);
            }

            // Selection is cleared because the selected key may now point at another region or not
            // exist.
            _selectedShape = -1;

            // Every region now at or above the deleted key has a new key, so its shapes' RegionId
            // and its row controls' tags, labels and positions must follow.
            var regionsToUpdate = _regionsAndPoints.Keys.Where(current => current >= region).ToList();

            foreach (var item in regionsToUpdate)
            {
                var info = _regionsAndPoints[item];
                // Main shapes and markers both carry a ShapeReference in Tag, so later drags write
                // to the region's new key.
                info.Shapes.ForEach(shape => ((ShapeReference)shape.Tag).RegionId = item);

                foreach (var fe in info.ListViewObjects)
                {
                    // Shapes in the row list are highlighters; they move up one row like the
                    // controls.
                    if (fe is Shape)
                    {
                        Canvas.SetTop(fe, Canvas.GetTop(fe) - INCREMENT);
                    }
                    else if (fe is Control)
                    {
                        var control = fe as Control;

                        if (control.Name.Contains("_"))
                        {
                            var name = control.Name.Substring(0, control.Name.IndexOf("_"));

                            switch (name)
                            {
                                case "Region":
                                    ((Label)control).Content = item.ToString();
                                    break;
                                case "Url":
                                    control.Tag = item + "|url";
                                    break;
                                case "Alt":
                                    control.Tag = item + "|alt";
                                    break;
                                case "Target":
                                case "Select":
                                case "Delete":
                                case "UrlPicker":
                                    control.Tag = item;
                                    break;
                            }
                        }

                        // Moves the control up one row to close the gap left by the deleted row.
                        Canvas.SetTop(control, Canvas.GetTop(control) - INCREMENT);

                        if (control is Label)
                        {
                            ((Label)control).Refresh();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the region's shapes and markers off the canvas and out of _shapes, then empties
        /// its Shapes list. The region's data and row controls are left untouched.
        /// </summary>
        private void RemoveExistingShapesForRegion(int region)
        {
            foreach (var item in _regionsAndPoints[region].Shapes)
            {
                canvas1.Children.Remove(item);
                _shapes.Remove(item);
            }

            _regionsAndPoints[region].Shapes.Clear();
        }

        /// <summary>
        /// Copies a row textbox's text into the region. Example: Tag "3|url" updates region 3's
        /// Url, and "3|alt" its AltText.
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            var tag = textBox.Tag.ToString().Split(new char[] { '|' });
            var index = int.Parse(tag[0]);
            var type = tag[1];

            if (type == "url")
            {
                _regionsAndPoints[index].Url = textBox.Text;
            }

            if (type == "alt")
            {
                _regionsAndPoints[index].AltText = textBox.Text;
            }
        }

        /// <summary>
        /// Drags a polygon or one of its vertices. A marker drag (one point index) moves that
        /// vertex; a drag on the polygon moves the whole shape and its markers, then pushes them
        /// back inside the image.
        /// </summary>
        private void DragPolygon(Point newPosition, ShapeReference shapeReference)
        {
            if (shapeReference.PointIndexes.Count == 1)
            {
                var x = newPosition.X - _offset.X;
                var y = newPosition.Y - _offset.Y;

                // The marker's left is its centre minus 5, so clamping x + 5 to 0..image width
                // keeps the vertex on the image. Example: x = -9 becomes -5, putting the vertex at
                // 0.
                if (x + 5 < 0)
                    x = -5;

                if (x + 5 > _image.Width)
                    x = _image.Width - 5;

                if (y + 5 < 0)
                    y = -5;

                if (y + 5 > _image.Height)
                    y = _image.Height - 5;

                // Positions are read back from the canvas around the move, so the delta reflects
                // the clamped position.
                var oldImagePointPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

                Canvas.SetLeft(_shapeBeingDragged, x);
                Canvas.SetTop(_shapeBeingDragged, y);

                var newImagePointPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

                var polygon = shapeReference.ThePolygon;
                var polygonIndex = shapeReference.PointIndexes[0];

                // The data point is computed from polygon.Points before the next line changes it;
                // swapping the two lines would add the delta twice to the stored point. Example:
                // marker left 35 to 45 moves vertex x from 40 to 50.
                _regionsAndPoints[shapeReference.RegionId].Points[polygonIndex] = new Point(polygon.Points[polygonIndex].X + (newImagePointPosition.X - oldImagePointPosition.X), polygon.Points[polygonIndex].Y + (newImagePointPosition.Y - oldImagePointPosition.Y));
                polygon.Points[polygonIndex] = new Point(polygon.Points[polygonIndex].X + (newImagePointPosition.X - oldImagePointPosition.X), polygon.Points[polygonIndex].Y + (newImagePointPosition.Y - oldImagePointPosition.Y));

                return;
            }

            // Whole-polygon drag: the polygon's Canvas.Left/Top moves while its own Points stay in
            // local coordinates. The markers move by the same delta, and the region's points are
            // recomputed from the marker centres.
            var oldPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

            double newX = newPosition.X - _offset.X;
            double newY = newPosition.Y - _offset.Y;

            Canvas.SetLeft(_shapeBeingDragged, newX);
            Canvas.SetTop(_shapeBeingDragged, newY);

            var movedPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

            for (int i = 0; i < shapeReference.Ellipses.Count; i++)
            {
                var ellipse = shapeReference.Ellipses[i];
                var currentPoint = new Point(Canvas.GetLeft(ellipse), Canvas.GetTop(ellipse));
                Canvas.SetLeft(ellipse, currentPoint.X + (movedPosition.X - oldPosition.X));
                Canvas.SetTop(ellipse, currentPoint.Y + (movedPosition.Y - oldPosition.Y));

                _regionsAndPoints[shapeReference.RegionId].Points[i] = new Point(Canvas.GetLeft(ellipse) + 5, Canvas.GetTop(ellipse) + 5);
            }

            // Bounds of the vertices in canvas coordinates, taken from the marker centres.
            double minLeft = shapeReference.Ellipses.Select(current => Canvas.GetLeft(current) + 5).Min(current => current);
            double maxLeft = shapeReference.Ellipses.Select(current => Canvas.GetLeft(current) + 5).Max(current => current);

            double minTop = shapeReference.Ellipses.Select(current => Canvas.GetTop(current) + 5).Min(current => current);
            double maxTop = shapeReference.Ellipses.Select(current => Canvas.GetTop(current) + 5).Max(current => current);

            // Corrections that push the shape back inside the image. Example: minLeft -8 gives
            // deltaX 8; maxLeft 410 on a 400-wide image gives -10. When both sides overflow, the
            // right or bottom check runs second and wins.
            double? deltaX = null;
            double? deltaY = null;

            if (minLeft < 0)
                deltaX = Math.Abs(minLeft);

            if (maxLeft > _image.Width)
                deltaX = Math.Abs(maxLeft - _image.Width) * -1;

            if (minTop < 0)
                deltaY = Math.Abs(minTop);

            if (maxTop > _image.Height)
                deltaY = Math.Abs(maxTop - _image.Height) * -1;

            // The correction is applied to the polygon's own points and to each marker, pairing
            // them by index; DrawPolygon creates one marker per point, so the two lists line up.
            if (deltaX != null)
            {
                var polygon = _shapeBeingDragged as Polygon;

                for (int i = 0; i < polygon.Points.Count; i++)
                {
                    var point = polygon.Points[i];
                    polygon.Points[i] = new Point(point.X + deltaX.Value, point.Y);
                    var ellipse = shapeReference.Ellipses[i];
                    Canvas.SetLeft(ellipse, Canvas.GetLeft(ellipse) + deltaX.Value);

                    _regionsAndPoints[shapeReference.RegionId].Points[i] = new Point(Canvas.GetLeft(ellipse) + 5, Canvas.GetTop(ellipse) + 5);
                }
            }

            if (deltaY != null)
            {
                var polygon = _shapeBeingDragged as Polygon;

                for (int i = 0; i < polygon.Points.Count; i++)
                {
                    var point = polygon.Points[i];
                    polygon.Points[i] = new Point(point.X, point.Y + deltaY.Value);
                    var ellipse = shapeReference.Ellipses[i];
                    Canvas.SetTop(ellipse, Canvas.GetTop(ellipse) + deltaY.Value);

                    _regionsAndPoints[shapeReference.RegionId].Points[i] = new Point(Canvas.GetLeft(ellipse) + 5, Canvas.GetTop(ellipse) + 5);
                }
            }
        }

        /// <summary>
        /// Resizes a circle from its corner marker or moves the whole circle. The region's
        /// Points[0], Width and Height are kept in step with the drawn ellipse.
        /// </summary>
        private void DragCircle(Point newPosition, ShapeReference shapeReference)
        {
            if (shapeReference.ShapeType == ShapeType.EllipseMarker)
            {
                var x = newPosition.X - _offset.X;
                var y = newPosition.Y - _offset.Y;

                Canvas.SetLeft(_shapeBeingDragged, x);
                Canvas.SetTop(_shapeBeingDragged, y);

                var markerPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

                var ellipse = shapeReference.Shape as Ellipse;
                // Size is the distance from the circle's left or top to the marker centre (marker
                // left + 5). Example: circle left 100, marker left 135 gives width 40.
                var width = (markerPosition.X - (Canvas.GetLeft(ellipse) - 5));
                var height = (markerPosition.Y - (Canvas.GetTop(ellipse) - 5));

                // A non-positive size becomes 2 pixels, so dragging the marker above or left of
                // the circle cannot invert it.
                if (width <= 0)
                    width = 2;

                if (height <= 0)
                    height = 2;

                // Both sides take the smaller value so the shape stays a circle. Example: 40x25
                // becomes 25x25.
                if (width < height)
                    height = width;

                if (height < width)
                    width = height;

                // Size is trimmed at the image's right and bottom edges, with 1 pixel of slack
                // before trimming.
                if (Canvas.GetLeft(ellipse) + width > _image.Width + 1)
                    width -= Canvas.GetLeft(ellipse) + width - _image.Width;

                if (Canvas.GetTop(ellipse) + height > _image.Height + 1)
                    height -= Canvas.GetTop(ellipse) + height - _image.Height;

                // Equalised again because the edge trim may have shortened only one side.
                if (width < height)
                    height = width;

                if (height < width)
                    width = height;

                _regionsAndPoints[shapeReference.RegionId].Width = width;
                _regionsAndPoints[shapeReference.RegionId].Height = height;

                shapeReference.Width = width;
                shapeReference.Height = height;

                ellipse.Height = height;
                ellipse.Width = width;

                // The marker snaps back to the bottom-right corner of the final size, so it cannot
                // drift off a clamped circle.
                Canvas.SetLeft(_shapeBeingDragged, _regionsAndPoints[shapeReference.RegionId].Points[0].X + width - 5);
                Canvas.SetTop(_shapeBeingDragged, _regionsAndPoints[shapeReference.RegionId].Points[0].Y + height - 5);

                return;
            }

            // Moving the whole circle: its top-left is clamped to the image, and the corner marker
            // follows by the same delta.
            var oldPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

            double newX = newPosition.X - _offset.X;
            double newY = newPosition.Y - _offset.Y;

            // In hot-spot mode the top-left may sit 10 pixels outside the image, so the 20x20 hot
            // spot's centre can reach the edge. Example: hot-spot newX -15 becomes -10; in normal
            // mode anything below -1 snaps to 0.
            if (newX < -1 - (App.HotSpot ? 10 : 0))
                newX = App.HotSpot ? -10 : 0;

            if (newY < -1 - (App.HotSpot ? 10 : 0))
                newY = App.HotSpot ? -10 : 0;

            var draggedEllipse = _shapeBeingDragged as Ellipse;

            // The far edge is held at image width or height, plus the same 10-pixel allowance in
            // hot-spot mode, with 1 pixel of slack before the top-left is pulled back.
            if (newX + draggedEllipse.Width > _image.Width + 1 + (App.HotSpot ? 10 : 0))
                newX = (_image.Width - draggedEllipse.Width + (App.HotSpot ? 10 : 0));

            if (newY + draggedEllipse.Height > _image.Height + 1 + (App.HotSpot ? 10 : 0))
                newY = (_image.Height - draggedEllipse.Height + (App.HotSpot ? 10 : 0));

            Canvas.SetLeft(_shapeBeingDragged, newX);
            Canvas.SetTop(_shapeBeingDragged, newY);

            var movedPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

            // The clamped top-left becomes the region's stored position.
            _regionsAndPoints[shapeReference.RegionId].Points[0] = new Point(newX, newY);

            // If the shape was created by hot spot editing, there is no center ellipse to reposition
            if (!App.HotSpot)
            {
                for (int i = 0; i < shapeReference.Ellipses.Count; i++)
                {
                    var ellipse = shapeReference.Ellipses[i];
                    var currentPoint = new Point(Canvas.GetLeft(ellipse), Canvas.GetTop(ellipse));
                    Canvas.SetLeft(ellipse, currentPoint.X + (movedPosition.X - oldPosition.X));
                    Canvas.SetTop(ellipse, currentPoint.Y + (movedPosition.Y - oldPosition.Y));
                }
            }
        }

        /// <summary>
        /// Same flow as DragCircle for rectangles, except width and height are not equalised and
        /// there is no hot-spot allowance.
        /// </summary>
        private void DragRectangle(Point newPosition, ShapeReference shapeReference)
        {
            if (shapeReference.ShapeType == ShapeType.EllipseMarker)
            {
                var x = newPosition.X - _offset.X;
                var y = newPosition.Y - _offset.Y;

                Canvas.SetLeft(_shapeBeingDragged, x);
                Canvas.SetTop(_shapeBeingDragged, y);

                var markerPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

                var rectangle = shapeReference.Shape as Rectangle;
                var width = (markerPosition.X - (Canvas.GetLeft(rectangle) - 5));
                var height = (markerPosition.Y - (Canvas.GetTop(rectangle) - 5));

                // A non-positive size becomes 2 pixels, so the rectangle never inverts.
                if (width <= 0)
                    width = 2;

                if (height <= 0)
                    height = 2;

                // Trims the size at the image edges. Example: left 350 and width 80 on a 400-wide
                // image gives width 50.
                if (Canvas.GetLeft(rectangle) + width > _image.Width + 1)
                    width -= Canvas.GetLeft(rectangle) + width - _image.Width;

                if (Canvas.GetTop(rectangle) + height > _image.Height + 1)
                    height -= Canvas.GetTop(rectangle) + height - _image.Height;

                _regionsAndPoints[shapeReference.RegionId].Width = width;
                _regionsAndPoints[shapeReference.RegionId].Height = height;

                shapeReference.Width = width;
                shapeReference.Height = height;

                rectangle.Height = height;
                rectangle.Width = width;

                // The marker snaps back to the rectangle's bottom-right corner after the size has
                // been clamped.
                Canvas.SetLeft(_shapeBeingDragged, _regionsAndPoints[shapeReference.RegionId].Points[0].X + width - 5);
                Canvas.SetTop(_shapeBeingDragged, _regionsAndPoints[shapeReference.RegionId].Points[0].Y + height - 5);

                return;
            }

            var oldPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

            double newX = newPosition.X - _offset.X;
            double newY = newPosition.Y - _offset.Y;

            // Below -1 snaps to 0, leaving 1 pixel of slack before clamping.
            if (newX < -1)
                newX = 0;

            if (newY < -1)
                newY = 0;

            var draggedRectangle = _shapeBeingDragged as Rectangle;

            // The far edge is kept inside the image by pulling the top-left back.
            if (newX + draggedRectangle.Width > _image.Width + 1)
                newX = (_image.Width - draggedRectangle.Width);

            if (newY + draggedRectangle.Height > _image.Height + 1)
                newY = (_image.Height - draggedRectangle.Height);

            Canvas.SetLeft(_shapeBeingDragged, newX);
            Canvas.SetTop(_shapeBeingDragged, newY);

            var movedPosition = new Point(Canvas.GetLeft(_shapeBeingDragged), Canvas.GetTop(_shapeBeingDragged));

            // The clamped top-left becomes the region's stored position.
            _regionsAndPoints[shapeReference.RegionId].Points[0] = new Point(newX, newY);

            // The corner marker, present only when selected, follows the rectangle by the same
            // delta.
            for (int i = 0; i < shapeReference.Ellipses.Count; i++)
            {
                var ellipse = shapeReference.Ellipses[i];
                var currentPoint = new Point(Canvas.GetLeft(ellipse), Canvas.GetTop(ellipse));
                Canvas.SetLeft(ellipse, currentPoint.X + (movedPosition.X - oldPosition.X));
                Canvas.SetTop(ellipse, currentPoint.Y + (movedPosition.Y - oldPosition.Y));
            }
        }

        /// <summary>
        /// Runs from a shape's MouseMove and from canvas1_MouseMove while a drag is active. It
        /// cancels any shape creation in progress, then dispatches on the referenced Shape, so a
        /// marker goes to its parent shape's drag method. Polygon is tested first, then Rectangle,
        /// then Ellipse.
        /// </summary>
        private void DragShape(object sender, MouseEventArgs e)
        {
            if (!_draggingShape)
                return;

            if (_shapeBeingDragged == null)
                return;

            CancelShapeCreation();

            // The position is taken relative to canvas1, the same coordinate space as
            // Canvas.Left/Top.
            Point newPosition = e.GetPosition(canvas1);

            var shapeReference = _shapeBeingDragged.Tag as ShapeReference;

            if (shapeReference.Shape is Polygon)
            {
                DragPolygon(newPosition, shapeReference);
                return;
            }

            if (shapeReference.Shape is Rectangle)
            {
                DragRectangle(newPosition, shapeReference);
                return;
            }

            if (shapeReference.Shape is Ellipse)
            {
                DragCircle(newPosition, shapeReference);
                return;
            }
        }

        /// <summary>
        /// Ends the drag and redraws; the selected region is rebuilt from the data the drag just
        /// wrote.
        /// </summary>
        private void DragStop(object sender, MouseButtonEventArgs e)
        {
            _draggingShape = false;
            _image.ReleaseMouseCapture();
            this._shapeBeingDragged = null;
            DrawRegionsAndShapes();
        }

        /// <summary>
        /// Starts a drag on a region shape or marker. It selects that region, requests its row be
        /// scrolled into view, captures the mouse on the image so moves keep arriving, and records
        /// the grab offset. A sender without a Tag clears the selection and starts no drag.
        /// </summary>
        private void DragStart(object sender, MouseButtonEventArgs e)
        {
            var shape = sender as Shape;

            if (shape== null || shape.Tag == null)
            {
                _selectedShape = -1;
                return;
            }

            var shapeReference = shape.Tag as ShapeReference;
            _selectedShape = shapeReference.RegionId;
            _regionsAndPoints[_selectedShape].Selected = true;
            _regionToScrollIntoView = shapeReference.RegionId;

            _image.CaptureMouse();
            _draggingShape = true;
            _shapeBeingDragged = shape;
            // The offset is relative to the grabbed element, so later positions minus this offset
            // give its new top-left.
            _offset = e.GetPosition(shape);
        }

        private void canvas1_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Forwards active drags, then, while creating with at least one point clicked, draws a
        /// live preview of the shape under construction. Stylus points are taken relative to the
        /// image at canvas 0,0, so they match canvas coordinates.
        /// </summary>
        private void canvas1_MouseMove(object sender, MouseEventArgs e)
        {
            if (_draggingShape)
                DragShape(null, e);

            if (!_creating)
                return;

            if (_points.Count == 0)
                return;

            // The first stylus point serves as the current mouse position.
            var stylusPoints = e.StylusDevice.GetStylusPoints(_image);

            if (CurrentShapeType == ShapeType.Polygon)
            {
                DrawPoints();

                // The previous rubber-band segment is removed before the new one is added.
                if (_temporaryPolyline != null)
                    canvas1.Children.Remove(_temporaryPolyline);

                _temporaryPolyline = new Polyline
                {
                    Stroke = new SolidColorBrush(Colors.Red),
                    StrokeThickness = 1,
                    Points = new PointCollection { _points.Last(), new Point(stylusPoints[0].X, stylusPoints[0].Y) }
                };

                _temporaryPolyline.SetValue(Canvas.ZIndexProperty, _zIndex);
                _zIndex++;

                canvas1.Children.Add(_temporaryPolyline);

                return;
            }

            // Circle preview from the first click to the mouse. DrawPoints first clears the
            // previous preview, so only the latest one remains. Example: start (100,100), mouse
            // (140,120) gives a 20x20 preview.
            if (CurrentShapeType == ShapeType.Circle)
            {
                DrawPoints();

                var ellipse = new Ellipse
                {
                    Stroke = new SolidColorBrush(Colors.Red),
                    StrokeThickness = 1
                };

                ellipse.SetValue(Canvas.ZIndexProperty, _zIndex);
                _zIndex++;

                Canvas.SetLeft(ellipse, _points[0].X);
                Canvas.SetTop(ellipse, _points[0].Y);

                double width = stylusPoints[0].X - _points[0].X;
                double height = stylusPoints[0].Y - _points[0].Y;

                // A negative size, with the mouse above or left of the start, becomes 2 pixels.
                if (height < 0)
                    height = 2;

                if (width < 0)
                    width = 2;

                // Both sides take the smaller value, as DragCircle does.
                if (height < width)
                    width = height;

                if (width < height)
                    height = width;

                ellipse.Height = height;
                ellipse.Width = width;

                _temporaryShapes.Add(ellipse);
                canvas1.Children.Add(ellipse);

                return;
            }

            // Rectangle preview, with negative sizes floored to 2 and no equalising.
            if (CurrentShapeType == ShapeType.Rectangle)
            {
                DrawPoints();

                var rectangle = new Rectangle
                {
                    Stroke = new SolidColorBrush(Colors.Red),
                    StrokeThickness = 1
                };

                rectangle.SetValue(Canvas.ZIndexProperty, _zIndex);
                _zIndex++;

                Canvas.SetLeft(rectangle, _points[0].X);
                Canvas.SetTop(rectangle, _points[0].Y);

                double width = stylusPoints[0].X - _points[0].X;
                double height = stylusPoints[0].Y - _points[0].Y;

                if (height < 0)
                    height = 2;

                if (width < 0)
                    width = 2;

                rectangle.Height = height;
                rectangle.Width = width;

                _temporaryShapes.Add(rectangle);
                canvas1.Children.Add(rectangle);

                return;
            }
        }

        /// <summary>
        /// Handles clicks during creation. Every polygon click adds a point, and a click with Shift
        /// held adds the last point and completes the polygon. A circle or rectangle completes on
        /// the second click, which marks the opposite corner.
        /// </summary>
        private void canvas1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_creating)
                return;

            // Clearing the selection here means the next redraw deselects any region that was
            // selected.
            _selectedShape = -1;

            var stylusPoints = e.StylusDevice.GetStylusPoints(_image);

            if (_currentShapeType == ShapeType.Polygon)
            {
                InformationLabel.Visibility = Visibility.Visible;
                _points.Add(new Point(stylusPoints[0].X, stylusPoints[0].Y));

                if (_currentKey.HasValue && _currentKey.Value == Key.Shift)
                {
                    InformationLabel.Visibility = Visibility.Collapsed;
                    var tempList = _points.ToList();
                    // The new region takes Count as its key, keeping keys contiguous, and gets a
                    // copy of the points since _points is cleared next.
                    _regionsAndPoints.Add(_regionsAndPoints.Count, new ShapeAndPoints() { Points = tempList, ShapeType = CurrentShapeType, Target = "Same window" });
                    _points.Clear();
                    // The new region becomes the selected one, so it shows its markers and its row
                    // is scrolled into view.
                    _selectedShape = _regionsAndPoints.Count - 1;
                    _regionsAndPoints[_selectedShape].Selected = true;
                    _regionToScrollIntoView = _selectedShape;
                    DrawRegionsAndShapes();
                    RemoveTemporaryShapes();
                    _creating = false;
                }
            }
            else if (_currentShapeType == ShapeType.Circle)
            {
                InformationLabel.Visibility = Visibility.Collapsed;

                _points.Add(new Point(stylusPoints[0].X, stylusPoints[0].Y));

                var tempList = _points.ToList();

                if (tempList.Count == 2)
                {
                    double width = tempList[1].X - tempList[0].X;
                    double height = tempList[1].Y - tempList[0].Y;

                    // A second click above or left of the first cancels the whole creation instead
                    // of making a region.
                    if (width < 0 || height < 0)
                    {
                        _points.Clear();
                        _creating = false;
                        RemoveTemporaryShapes();
                        return;
                    }

                    // The size is trimmed to the image, then equalised. Example: clicks (380,10)
                    // and (420,60) on a 400-wide image give width 40 trimmed to 20 and height 50,
                    // so the circle is 20x20.
                    if (_points[0].X + width > _image.Width)
                        width = _image.Width - _points[0].X;

                    if (_points[0].Y + height > _image.Height)
                        height = _image.Height - _points[0].Y;

                    if (width < height)
                        height = width;

                    if (height < width)
                        width = height;

                    // Both clicks are stored, but drawing uses only Points[0] with Width and
                    // Height.
                    _regionsAndPoints.Add(_regionsAndPoints.Count, new ShapeAndPoints() { Points = tempList, ShapeType = CurrentShapeType, Height = height, Width = width, Target = "Same window" });

                    _points.Clear();
                    _selectedShape = _regionsAndPoints.Count - 1;
                    _regionsAndPoints[_selectedShape].Selected = true;
                    _regionToScrollIntoView = _selectedShape;
                    DrawRegionsAndShapes();
                    RemoveTemporaryShapes();
                    _creating = false;
                }
            }
            else if (_currentShapeType == ShapeType.Rectangle)
            {
                InformationLabel.Visibility = Visibility.Collapsed;

                _points.Add(new Point(stylusPoints[0].X, stylusPoints[0].Y));

                var tempList = _points.ToList();

                if (tempList.Count == 2)
                {
                    double width = tempList[1].X - tempList[0].X;
                    double height = tempList[1].Y - tempList[0].Y;

                    if (width < 0 || height < 0)
                    {
                        _points.Clear();
                        _creating = false;
                        RemoveTemporaryShapes();
                        return;
                    }

                    // Rectangles are stored with their size as clicked, without edge trimming.
                    _regionsAndPoints.Add(_regionsAndPoints.Count, new ShapeAndPoints() { Points = tempList, ShapeType = CurrentShapeType, Height = height, Width = width, Target = "Same window" });

                    _points.Clear();
                    _selectedShape = _regionsAndPoints.Count - 1;
                    _regionsAndPoints[_selectedShape].Selected = true;
                    _regionToScrollIntoView = _selectedShape;
                    DrawRegionsAndShapes();
                    RemoveTemporaryShapes();
                    _creating = false;
                }
            }

            // Redraws the segments clicked so far; after a completed shape _points is empty, so
            // nothing is drawn.
            DrawPoints();
        }

        /// <summary>
        /// Takes every preview shape and the rubber-band segment off the canvas.
        /// </summary>
        private void RemoveTemporaryShapes()
        {
            foreach (var item in _temporaryShapes)
            {
                canvas1.Children.Remove(item);
            }

            if (_temporaryPolyline != null)
            {
                canvas1.Children.Remove(_temporaryPolyline);
            }
        }

        /// <summary>
        /// Remembers the key so a canvas click can check for Shift.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            _currentKey = e.Key;
        }

        /// <summary>
        /// Any key released clears the remembered key.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            _currentKey = null;
        }

        /// <summary>
        /// Ends any drag and redraws, so a mouse-up anywhere on the canvas resyncs the selected
        /// region.
        /// </summary>
        private void canvas1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _draggingShape = false;
            DrawRegionsAndShapes();
        }

        /// <summary>
        /// Starts polygon creation, discarding any shape already in progress.
        /// </summary>
        private void CreateShapeButton_Click(object sender, RoutedEventArgs e)
        {
            CancelShapeCreation();
            _creating = true;
            _currentShapeType = ShapeType.Polygon;
        }

        /// <summary>
        /// Starts circle creation, discarding any shape already in progress.
        /// </summary>
        private void EllipseButton_Click(object sender, RoutedEventArgs e)
        {
            CancelShapeCreation();
            _creating = true;
            _currentShapeType = ShapeType.Circle;
        }

        /// <summary>
        /// Starts rectangle creation, discarding any shape already in progress.
        /// </summary>
        private void RectangleButton_Click(object sender, RoutedEventArgs e)
        {
            CancelShapeCreation();
            _creating = true;
            _currentShapeType = ShapeType.Rectangle;
        }

        /// <summary>
        /// Preview: builds an ImageMap from the App settings and the current regions, writes its
        /// HTML into the host page's "imageMapPreview" element and calls the page's ShowInfoBox
        /// script function.
        /// </summary>
        private void RedrawButton_Click(object sender, RoutedEventArgs e)
        {
            CancelShapeCreation();
            var imageMap = new ImageMap();
            imageMap.ImageAltText = App.ImageAltText;
            imageMap.ImageUrl = App.ImageFile;
            imageMap.ImageWidth = App.ImageWidth;
            imageMap.ImageHeight = App.ImageHeight;
            imageMap.DefaultLinkUrl = App.DefaultLinkUrl;

            imageMap.Areas.AddRange(ImageMapHelper.GetAreas(_regionsAndPoints));

            var info = HtmlPage.Document.GetElementById("imageMapPreview");
            info.SetProperty("innerHTML", imageMap.GetHtml(string.Empty, true));

            HtmlPage.Window.CreateInstance("ShowInfoBox");
        }

        /// <summary>
        /// Serialises the regions, as area XML or as the hot spot's "x|y", writes the HTML-encoded
        /// result to the opener's element and asks the page to close. In hot-spot mode 10 is added
        /// back. Example: top-left (110,70) gives "120|80".
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string result = String.Empty;

            if (!App.HotSpot)
                result = ImageMapHelper.GetAreaXml(_regionsAndPoints);
            else
                result = String.Format("{0}|{1}", _regionsAndPoints[0].Points[0].X + 10, _regionsAndPoints[0].Points[0].Y + 10);
            
            // Without an opener or its document, nothing is written and the window is not closed.
            var window = HtmlPage.Window.GetProperty("opener") as HtmlWindow;

            if (window == null)
                return;

            var document = window.GetProperty("document") as HtmlDocument;

            if (document == null)
                return;

            var content = document.GetElementById(App.XmlValueId);
            content.SetAttribute("value", HttpUtility.HtmlEncode(result));

            // We need to set some x and y coordinate values in the info label in the create dialog
            if (App.HotSpot)
            {
                // The label captions are read from this page's "LeftText" and "TopText" inputs.
                // Example result: "{left}: 120px, {top}: 80px".
                var leftText = HtmlPage.Document.GetElementById("LeftText").GetAttribute("value");
                var topText = HtmlPage.Document.GetElementById("TopText").GetAttribute("value");

                content = document.GetElementById(App.InfoBoxId);
                content.SetAttribute("value", string.Format("{0}: {1}px, {2}: {3}px", leftText, _regionsAndPoints[0].Points[0].X + 10, topText, _regionsAndPoints[0].Points[0].Y + 10));
            }

            // Calls the host page's CloseWindow script function.
            HtmlPage.Window.CreateInstance("CloseWindow");
        }

        /// <summary>
        /// Abandons any shape being created. Most handlers call it first, so a half-clicked shape
        /// never survives another action.
        /// </summary>
        private void CancelShapeCreation()
        {
            InformationLabel.Visibility = Visibility.Collapsed;
            _creating = false;
            _points.Clear();
            RemoveTemporaryShapes();
        }

        /// <summary>
        /// Exposed to page script. It parses the string index, which throws on a non-numeric value,
        /// and raises the static event so every subscribed MainPage stores the URL.
        /// </summary>
        [ScriptableMember]
        public void UrlChanged(string index, string url)
        {
            int i = int.Parse(index);

            if (RedrawContent != null)
                RedrawContent(i, url);
        }
    }
}
