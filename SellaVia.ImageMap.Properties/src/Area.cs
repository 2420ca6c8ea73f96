/*
 * Holds one clickable region of an image map as a data contract: its shape, an integer coordinate
 * list, a link, a target and alternate text, which ImageMap.GetHtml turns into an area element.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SellaVia.ImageMap.Properties
{
    [DataContract]
    [KnownType(typeof(Area))]
    public class Area
    {
        [DataMember]
        public string ShapeType { get; set; }

        [DataMember]
        public List<int> Coordinates { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Target { get; set; }

        [DataMember]
        public string AltText { get; set; }

        /// <summary>
        /// A fresh area gets a polygon shape with no points and empty strings rather than nulls, so
        /// ImageMap.AppendArea can join its coordinates without a null check.
        /// </summary>
        public Area()
        {
            ShapeType = "poly";
            Coordinates = new List<int>();
            Url = string.Empty;
            Target = string.Empty;
            AltText = string.Empty;
        }
    }
}
