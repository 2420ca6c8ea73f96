/*
 * Global settings for image-map properties, holding the editor popup's height and width, both
 * starting at the HotSpotPropertyControl defaults. Copy carries both sizes over, and
 * GetDefaultValues returns a fresh default instance. The explicit Id member throws
 * NotSupportedException on both get and set.
 */
using System;
using EPiServer.Core.PropertySettings;
using EPiServer.Data.Dynamic;

namespace SellaVia.ImageMap.Properties
{
    [EPiServerDataContract]
    [PropertySettingsUI(AdminControl = typeof(ImageMapPropertySettingsUI))]
    public class ImageMapPropertySettings : IPropertySettings
    {
        public ImageMapPropertySettings()
        {
            PopupHeight = HotSpotPropertyControl.DEFAULT_POPUP_HEIGHT;
            PopupWidth = HotSpotPropertyControl.DEFAULT_POPUP_WIDTH;
        }

        [EPiServerDataMember]
        public int? PopupHeight { get; set; }

        [EPiServerDataMember]
        public int? PopupWidth { get; set; }

        Guid IPropertySettings.Id
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        IPropertySettings IPropertySettings.Copy()
        {
            return new ImageMapPropertySettings { PopupHeight = PopupHeight, PopupWidth = PopupWidth };
        }

        IPropertySettings IPropertySettings.GetDefaultValues()
        {
            return new ImageMapPropertySettings();
        }
    }
}
