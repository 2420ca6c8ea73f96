/*
 * Exposes an ImageMap as an EPiServer page property stored as a long string. Loading, parsing and
 * assigning all go through the Value setter, which accepts null, a serialized string or an
 * ImageMap. The ImageMap setter marks the property modified only when the serialized content
 * changes or the property is null. SaveData writes the serialized map back.
 */
using System;
using EPiServer.Core;
using EPiServer.PlugIn;

namespace SellaVia.ImageMap.Properties
{
    [Serializable]
    [PageDefinitionTypePlugIn(DisplayName = "ImageMap", Description = "Image map property")]
    public class ImageMapProperty : PropertyData
    {
        private ImageMap _imageMap;

        public override Type PropertyValueType
        {
            get { return typeof(ImageMap); }
        }

        public override PropertyDataType Type
        {
            get { return PropertyDataType.LongString; }
        }

        public override object Value
        {
            get { return _imageMap; }
            set
            {
                // A null value becomes an empty map; a value of any type other than string or
                // ImageMap leaves the map unchanged.
                SetPropertyValue(value, 
                    () =>
                        {
                            if (value == null)
                            {
                                ImageMap = new ImageMap();
                            }
                            else if (value is string)
                            {
                                // Goes through the ImageMap setter, so change tracking applies to
                                // parsed values as well.
                                ImageMap = (ImageMap)Parse((string)value).Value;
                            }
                            else if (value is ImageMap)
                            {
                                ImageMap = (ImageMap)value;
                            }
                        });
            }
        }

        public ImageMapProperty()
        {

        }

        public ImageMapProperty(ImageMap imageMap)
        {
            _imageMap = imageMap;
        }

        public override IPropertyControl CreatePropertyControl()
        {
            return new ImageMapPropertyControl();
        }

        /// <summary>
        /// Deserializes a stored string into a new property that holds the map.
        /// </summary>
        public static ImageMapProperty Parse(string value)
        {
            return new ImageMapProperty(ImageMapHelper.DeserializeObject<ImageMap>(value));
        }

        public override PropertyData ParseToObject(string value)
        {
            return Parse(value);
        }

        public override void ParseToSelf(string value)
        {
            Value = Parse(value).Value;
        }

        protected override void SetDefaultValue()
        {
            ThrowIfReadOnly();
            _imageMap = new ImageMap();
        }

        public virtual ImageMap ImageMap
        {
            get
            {
                return _imageMap;
            }
            set
            {
                ThrowIfReadOnly();
                // Compares by serialized form, so two distinct objects with equal content count as
                // unchanged; assigning the same content is still recorded while the property is
                // null.
                if (!EqualTo(_imageMap, value) || IsNull)
                {
                    _imageMap = value;
                    Modified();
                }
            }
        }

        private bool EqualTo(ImageMap entity1, ImageMap entity2)
        {
            // A null on either side never counts as equal, so assigning null, or replacing a null
            // map, always records a change.
            if (entity1 == null || entity2 == null)
            {
                return false;
            }
            return string.Equals(ImageMapHelper.SerializeObject(entity1), ImageMapHelper.SerializeObject(entity2));
        }
        
        public override void LoadData(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Ignores the collection and stores the serialized current value.
        /// </summary>
        public override object SaveData(PropertyDataCollection properties)
        {
            return ImageMapHelper.SerializeObject(Value);
        }
    }
}
