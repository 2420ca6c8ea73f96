/*
 * Editor-side bridge to the stored XML. LoadAreasXml turns Areas XML into regions keyed 0, 1, 2
 * and so on, in document order. GetAreas and GetAreaXml turn regions back, in key order, into Area
 * objects and then XML through the property library's serializer. Rectangles and circles are held
 * as a top-left corner plus width and height, polygons as their vertex list, and all coordinates
 * are rounded to whole numbers on the way back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SellaVia.ImageMap
{
    /// <summary>
    /// Converts between the editor's regions and the Areas XML that the property stores. Coordinates
    /// are those of an HTML area: rect x1,y1,x2,y2; circle centre x, centre y, radius; poly
    /// x1,y1,x2,y2,...
    /// </summary>
    public static class ImageMapHelper
    {
        public static Dictionary<int, ShapeAndPoints> LoadAreasXml(string xml)
        {
            var result = new Dictionary<int, ShapeAndPoints>();
            // Null or empty XML gives an empty dictionary without calling the deserializer.
            if (string.IsNullOrEmpty(xml))
                return result;

            foreach (var area in Properties.ImageMapHelper.DeserializeObject<Areas>(xml))
            {
                var c = area.Coordinates;
                // Only "_blank" maps to "New window"; every other target, including none, becomes
                // "Same window".
                var region = new ShapeAndPoints { Url = area.Url, AltText = area.AltText, Target = area.Target == "_blank" ? "New window" : "Same window" };

                switch (area.ShapeType)
                {
                    case "rect":
                        region.ShapeType = ShapeType.Rectangle;
                        region.Points.Add(new Point(c[0], c[1]));
                        // For example, coordinates 10,20,50,80 give corner (10,20), width 40 and
                        // height 60.
                        region.Width = c[2] - c[0];
                        region.Height = c[3] - c[1];
                        break;
                    case "circle":
                        // Points[0] is the top-left corner of the circle's box.
                        region.ShapeType = ShapeType.Circle;
                        // For example, 100,100,25 gives corner (75,75) and a 50 by 50 box.
                        region.Points.Add(new Point(c[0] - c[2], c[1] - c[2]));
                        region.Width = c[2] * 2;
                        region.Height = c[2] * 2;
                        break;
                    case "poly":
                        region.ShapeType = ShapeType.Polygon;
                        // Coordinates are read in pairs, so an odd trailing value is dropped.
                        for (var i = 0; i + 1 < c.Count; i += 2)
                        {
                            region.Points.Add(new Point(c[i], c[i + 1]));
                        }
                        break;
                    default:
                        // An unknown shape is skipped before Add, so it takes no key and the keys
                        // stay consecutive.
                        continue;
                }

                // Keys come from the running count, so they run from 0 to n-1 in the order the
                // areas appear.
                result.Add(result.Count, region);
            }

            return result;
        }

        public static List<Area> GetAreas(Dictionary<int, ShapeAndPoints> regions)
        {
            var areas = new List<Area>();
            // Areas are written in key order, whatever order the dictionary enumerates them in.
            foreach (var region in regions.OrderBy(current => current.Key).Select(current => current.Value))
            {
                // Only the exact text "New window" becomes "_blank"; anything else is written as
                // "_self".
                var area = new Area { Url = region.Url, AltText = region.AltText, Target = region.Target == "New window" ? "_blank" : "_self" };
                // Every region needs at least one point; an empty Points list throws
                // ArgumentOutOfRangeException here.
                var corner = region.Points[0];

                if (region.ShapeType == ShapeType.Rectangle)
                {
                    area.ShapeType = "rect";
                    area.Coordinates.AddRange(new[] { corner.X, corner.Y, corner.X + region.Width, corner.Y + region.Height }.Select(Round));
                }
                else if (region.ShapeType == ShapeType.Circle)
                {
                    // The radius comes from Width alone, and Height is not read. For example,
                    // corner (75,75) and width 50 give 100,100,25.
                    var radius = region.Width / 2;
                    area.ShapeType = "circle";
                    area.Coordinates.AddRange(new[] { corner.X + radius, corner.Y + radius, radius }.Select(Round));
                }
                else
                {
                    area.ShapeType = "poly";
                    // Vertices are written flat as x1,y1,x2,y2 and so on, in list order.
                    area.Coordinates.AddRange(region.Points.SelectMany(point => new[] { point.X, point.Y }).Select(Round));
                }

                areas.Add(area);
            }
            return areas;
        }

        /// <summary>
        /// Written by the property's own serializer, so both sides share one XML contract.
        /// </summary>
        public static string GetAreaXml(Dictionary<int, ShapeAndPoints> regions)
        {
            var areas = new Areas();
            areas.AddRange(GetAreas(regions));
            return Properties.ImageMapHelper.SerializeObject(areas);
        }

        private static int Round(double value)
        {
            // Math.Round rounds halves to the nearest even number, so 2.5 becomes 2 and 3.5
            // becomes 4.
            return (int)Math.Round(value);
        }
    }
}
