/*
 * Enumerates area shape kinds, each pinned to an explicit integer value.
 */
namespace SellaVia.ImageMap
{
    public enum ShapeType
    {
        Rectangle = 0,
        Circle = 1,
        Polygon = 2,
        EllipseMarker = 3
    }
}
