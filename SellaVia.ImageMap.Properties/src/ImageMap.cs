/*
 * Models a whole image map, with its image, size, alt text, default link and areas, as a data
 * contract whose serialized form is also its string form. GetHtml renders an img element tied by a
 * generated name to a map element with one area per Area, or a single default area when there are
 * none.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Web;

namespace SellaVia.ImageMap.Properties
{
    [DataContract]
    [KnownType(typeof(ImageMap))]
    public class ImageMap
    {
        [DataMember]
        public string ImageUrl { get; set; }

        [DataMember]
        public int ImageWidth { get; set; }

        [DataMember]
        public int ImageHeight { get; set; }

        [DataMember]
        public string ImageAltText { get; set; }

        [DataMember]
        public string DefaultLinkUrl { get; set; }

        [DataMember]
        public string Target { get; set; }

        [DataMember]
        public Areas Areas { get; set; }

        /// <summary>
        /// Target defaults to "_self" and Areas to an empty list, so a fresh map renders without
        /// meeting a null collection.
        /// </summary>
        public ImageMap()
        {
            ImageUrl = string.Empty;
            ImageWidth = 0;
            ImageHeight = 0;
            ImageAltText = string.Empty;
            DefaultLinkUrl = string.Empty;
            Target = "_self";
            Areas = new Areas();
        }

        public string GetHtml()
        {
            return GetHtml(string.Empty);
        }

        public string GetHtml(string cssClass)
        {
            // Without an image nothing is rendered, even when areas exist.
            if (string.IsNullOrEmpty(ImageUrl))
            {
                return string.Empty;
            }

            var html = new StringBuilder();
            // A new 32-hex-digit name on each call keeps two maps rendered on one page from
            // sharing a usemap target.
            var mapName = Guid.NewGuid().ToString("N");
            // A width or height of 0 leaves that attribute out; the alt text also fills the title.
            html.AppendLine(string.Format("<img src=\"{0}\"{1}{2} alt=\"{3}\" title=\"{3}\" usemap=\"#{4}\"{5} />",
                HttpUtility.HtmlEncode(ImageUrl),
                ImageWidth == 0 ? string.Empty : " width=\"" + ImageWidth + "px\"",
                ImageHeight == 0 ? string.Empty : " height=\"" + ImageHeight + "px\"",
                HttpUtility.HtmlEncode(ImageAltText),
                mapName,
                string.IsNullOrEmpty(cssClass) ? string.Empty : string.Format(" class=\"{0}\"", cssClass)));
            html.AppendLine(string.Format("<map name=\"{0}\">", mapName));
         
            // A map with no areas but a default link gets one area of shape "default" with no
            // coordinates, which covers the whole image and uses the image's alt text and target.
            if (Areas.Count == 0 && !string.IsNullOrEmpty(DefaultLinkUrl))
            {
                var area = new Area
                {
                    AltText = ImageAltText,
                    Coordinates = new System.Collections.Generic.List<int>(),
                    ShapeType = "default",
                    Target = Target,
                    Url = DefaultLinkUrl
                };
                AppendArea(html, area);
            }

            foreach (var item in Areas)
            {
                AppendArea(html, item);
            }
            
            html.AppendLine("</map>");

            return html.ToString();
        }

        private void AppendArea(StringBuilder html, Area area)
        {
            // Joins the coordinates with commas and trims the trailing one: [10, 20, 30, 40]
            // becomes "10,20,30,40," and then "10,20,30,40"; an empty list gives an empty string.
            var coords = area.Coordinates.Aggregate(string.Empty, (current, coordinate) => current + coordinate + ",").TrimEnd(',');

            // The target attribute is written only when the area has a non-empty target.
            html.AppendLine(string.Format("<area shape=\"{0}\" coords=\"{1}\" alt=\"{2}\" title=\"{2}\" href=\"{3}\"{4}>",
                    HttpUtility.HtmlEncode(area.ShapeType),
                    coords,
                    HttpUtility.HtmlEncode(area.AltText),
                    HttpUtility.HtmlEncode(area.Url),
                    string.IsNullOrEmpty(area.Target) ? string.Empty : string.Format(" target=\"{0}\"", HttpUtility.HtmlEncode(area.Target))));
        }

        /// <summary>
        /// Returns the serialized form, made by the same helper that ImageMapProperty.SaveData
        /// uses.
        /// </summary>
        public override string ToString()
        {
            return ImageMapHelper.SerializeObject(this);
        }
    }
}
