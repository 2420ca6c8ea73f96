/*
 * Renders an image and its clickable regions as an HTML img tag followed by a map element, and
 * carries data contract attributes for serialization. The public GetHtml overloads fall through to
 * the internal one, which writes the img, ties it to a map named by a fresh GUID, then emits one
 * area per entry in Areas through AppendArea. A catch-all area pointing at DefaultLinkUrl is
 * written only when Areas is empty. Text values go through EncodeAttribute before being placed
 * inside quoted attributes.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;

namespace SellaVia.ImageMap
{
    [DataContract]
    [KnownType(typeof(ImageMap))]
    public class ImageMap
    {
        #region properties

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
        public Areas Areas { get; set; }
        #endregion


        public ImageMap()
        {
            ImageUrl = string.Empty;
            ImageWidth = 0;
            ImageHeight = 0;
            ImageAltText = string.Empty;
            DefaultLinkUrl = string.Empty;
            Areas = new Areas();
        }

        public string GetHtml()
        {
            return GetHtml(string.Empty);
        }

        public string GetHtml(string cssClass)
        {
            return GetHtml(cssClass, false);
        }

        internal string GetHtml(string cssClass, bool preview)
        {
            var html = new StringBuilder();
            // A new name on each call keeps two maps on one page from clashing; the N format gives
            // 32 hex digits with no hyphens, which the usemap reference then repeats after a hash.
            var guid = System.Guid.NewGuid().ToString("N");

            html.AppendLine(string.Format("<img src=\"{0}\" width=\"{1}\" height=\"{2}\" alt=\"{3}\" title=\"{3}\" usemap=\"#{4}\"{5} />", 
                EncodeAttribute(ImageUrl), 
                ImageWidth, 
                ImageHeight,
                EncodeAttribute(ImageAltText), 
                guid,
                string.IsNullOrEmpty(cssClass) ? string.Empty : string.Format(" class=\"{0}\"", EncodeAttribute(cssClass))));

            html.AppendLine(string.Format("<map name=\"{0}\">", guid));

            // The default shape needs no coordinates, so the list is left empty.
            if (Areas.Count == 0 && !string.IsNullOrEmpty(DefaultLinkUrl))
            {
                var area = new Area()
                {
                    AltText = ImageAltText,
                    Coordinates = new List<int>(),
                    ShapeType = "default",
                    Target = "_blank",
                    Url = DefaultLinkUrl
                };

                AppendArea(html, area, preview);
            }

            foreach (var area in Areas)
            {
                AppendArea(html, area, preview);
            }

            html.AppendLine("</map>");
            return html.ToString();
        }

        private void AppendArea(StringBuilder html, Area area, bool preview)
        {
            // Preview forces a new window, but only for areas that already have a target.
            var targetOverride = preview ? "_blank" : area.Target;
            // For coordinates 10, 20, 30 this builds "10,20,30," and trims it to "10,20,30"; an
            // empty list yields an empty string.
            var coordString = area.Coordinates.Aggregate(string.Empty, (current, coordinate) => current + coordinate + ",").TrimEnd(',');
            html.AppendLine(string.Format("<area shape=\"{0}\" coords=\"{1}\" alt=\"{2}\" title=\"{2}\" href=\"{3}\"{4}>", 
                EncodeAttribute(area.ShapeType), 
                coordString,
                EncodeAttribute(area.AltText),
                EncodeAttribute(area.Url),
                string.IsNullOrEmpty(area.Target) ? string.Empty : string.Format(" target=\"{0}\"", EncodeAttribute(targetOverride))));
        }

        private static string EncodeAttribute(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // Ampersands are escaped first so the entities added afterwards are not escaped again;
            // "a<b" becomes "a&lt;b" rather than "a&amp;lt;b".
            return value.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&#39;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}
