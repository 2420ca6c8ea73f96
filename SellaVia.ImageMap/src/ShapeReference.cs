using System.Collections.Generic;
using System.Windows.Shapes;

namespace SellaVia.ImageMap
{
    /// <summary>
    /// The Tag of a drawn shape or marker: which region and which points it moves.
    /// </summary>
    public class ShapeReference
    {
        public ShapeType ShapeType { get; set; }
        public Shape Shape { get; set; }
        public Polygon ThePolygon { get; set; }
        public List<int> PointIndexes { get; private set; }
        public List<Ellipse> Ellipses { get; private set; }
        public int RegionId { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public ShapeReference()
        {
            PointIndexes = new List<int>();
            Ellipses = new List<Ellipse>();
        }
    }
}
