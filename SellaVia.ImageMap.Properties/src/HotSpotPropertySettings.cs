/*
 * Stores the per-property settings of HotSpotPropertyControl: the names of the sibling properties
 * that hold the image URL, width and height, and the popup size. New instances start with the
 * popup defaults and null names, and the control replaces null names with its default names.
 */
using System;
using EPiServer.Core.PropertySettings;
using EPiServer.Data.Dynamic;

namespace SellaVia.ImageMap.Properties
{
    [EPiServerDataContract]
    [PropertySettingsUI(AdminControl = typeof(HotSpotPropertySettingsUI))]
    public class HotSpotPropertySettings : IPropertySettings
    {
        public HotSpotPropertySettings()
        {
            PopupHeight = HotSpotPropertyControl.DEFAULT_POPUP_HEIGHT;
            PopupWidth = HotSpotPropertyControl.DEFAULT_POPUP_WIDTH;
        }
        
        /// <summary>
        /// Copies all five settings into a new instance.
        /// </summary>
        IPropertySettings IPropertySettings.Copy()
        {
            return new HotSpotPropertySettings
            {
                ImageUrlPropertyName = ImageUrlPropertyName,
                ImageHeightPropertyName = ImageHeightPropertyName,
                ImageWidthPropertyName = ImageWidthPropertyName,
                PopupHeight = PopupHeight,
                PopupWidth = PopupWidth
            };
        }

        IPropertySettings IPropertySettings.GetDefaultValues()
        {
            return new HotSpotPropertySettings();
        }

        /// <summary>
        /// No identifier is kept; reading or setting Id throws NotSupportedException.
        /// </summary>
        Guid IPropertySettings.Id
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        [EPiServerDataMember]
        public string ImageUrlPropertyName { get; set; }

        [EPiServerDataMember]
        public string ImageWidthPropertyName { get; set; }

        [EPiServerDataMember]
        public string ImageHeightPropertyName { get; set; }

        /// <summary>
        /// Nullable; the control falls back to its default size when a value is missing.
        /// </summary>
        [EPiServerDataMember]
        public int? PopupWidth { get; set; }

        [EPiServerDataMember]
        public int? PopupHeight { get; set; }
    }
}
