using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;

namespace SellaVia.ImageMap
{
    /// <summary>
    /// One region: its points (a polygon's vertices, or the top-left corner of a circle's or
    /// rectangle's box), its link, and the shapes and list-row controls drawn for it.
    /// </summary>
    public class ShapeAndPoints
    {
        public List<Point> Points { get; set; }
        public ShapeType ShapeType { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Url { get; set; }
        public string AltText { get; set; }
        public string Target { get; set; }
        public bool Selected { get; set; }
        public bool Valid { get; set; }
        public List<Shape> Shapes { get; private set; }
        public List<FrameworkElement> ListViewObjects { get; private set; }

        public ShapeAndPoints()
        {
            Points = new List<Point>();
            Url = string.Empty;
            AltText = string.Empty;
            Target = "Same window";
            Shapes = new List<Shape>();
            ListViewObjects = new List<FrameworkElement>();
        }
    }
}
