/*
 * Edits a hot spot position, a Left and Top pair, in the EPiServer edit view. CreateEditControls
 * shows the current position read-only, keeps it as "Left|Top" in a hidden field and renders a
 * button that opens the image map editor page in a popup, passing the image, its size and the
 * hidden field's client ID. ApplyEditChanges then reads the hidden field back, puts the numbers
 * into the stored hot spot and saves it serialized. Property names and popup size come from
 * HotSpotPropertySettings when present, else from the constants here.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.Core.PropertySettings;
using EPiServer.Web.PropertyControls;

namespace SellaVia.ImageMap.Properties
{
    [PropertySettings(typeof(HotSpotPropertySettings), true)]
    public class HotSpotPropertyControl : PropertyDataControl
    {
        /// <summary>
        /// Fallback names of the sibling properties that hold the image URL, height and width, used
        /// when the settings give none.
        /// </summary>
        private const string DEFAULT_IMAGE_URL_PROPERTY_NAME = "ImageUrl";
        private const string DEFAULT_IMAGE_HEIGHT_PROPERTY_NAME = "ImageHeight";
        private const string DEFAULT_IMAGE_WIDTH_PROPERTY_NAME = "ImageWidth";

        /// <summary>
        /// Popup size in pixels when the settings give none; HotSpotPropertySettings and
        /// ImageMapPropertySettingsUI use these values too.
        /// </summary>
        public const int DEFAULT_POPUP_WIDTH = 745;
        public const int DEFAULT_POPUP_HEIGHT = 600;

        private TextBox _infoTextBox;
        private HiddenField _xmlValue;

        /// <summary>
        /// Returns the configured name, or "ImageUrl" when there are no settings or the configured
        /// name is null or empty; the width and height names below follow the same rule.
        /// </summary>
        public string ImageUrlPropertyName
        {
            get
            {
                var result = string.Empty;
                var settings = this.GetSettings();
                if (settings != null)
                {
                    result = settings.ImageUrlPropertyName;
                }
                return string.IsNullOrEmpty(result) ? DEFAULT_IMAGE_URL_PROPERTY_NAME : result;
            }
        }

        public string ImageWidthPropertyName
        {
            get
            {
                var result = string.Empty;
                var settings = this.GetSettings();
                if (settings != null)
                {
                    result = settings.ImageWidthPropertyName;
                }
                return string.IsNullOrEmpty(result) ? DEFAULT_IMAGE_WIDTH_PROPERTY_NAME : result;
            }
        }

        public string ImageHeightPropertyName
        {
            get
            {
                var result = string.Empty;
                var settings = this.GetSettings();
                if (settings != null)
                {
                    result = settings.ImageHeightPropertyName;
                }
                return string.IsNullOrEmpty(result) ? DEFAULT_IMAGE_HEIGHT_PROPERTY_NAME : result;
            }
        }

        /// <summary>
        /// Searches the control tree below parent depth first for the first property control bound
        /// to the named property; a match ends the search at once, and null comes back if none is
        /// found.
        /// </summary>
        private Control FindControlBoundToProperty(Control parent, string propertyName)
        {
            Control childControl = null;
            foreach (Control control in parent.Controls)
            {
                if (control is IPropertyControl && ((IPropertyControl)control).PropertyData.Name == propertyName)
                {
                    childControl = control;
                    break;
                }

                // Descends into each child before moving on to its next sibling, so a match deep
                // in an earlier branch wins over a later sibling.
                childControl = FindControlBoundToProperty(control, propertyName);

                if (childControl != null)
                {
                    break;
                }
            }
            return childControl;
        }

        /// <summary>
        /// Returns this property's HotSpotPropertySettings, or null when there is no settings
        /// container, no setting of that type, or the stored setting is of another type.
        /// </summary>
        private HotSpotPropertySettings GetSettings()
        {
            if (PropertyData.SettingsContainer != null)
            {
                var wrapper = PropertyData.SettingsContainer.GetSetting(typeof(HotSpotPropertySettings));
                if (wrapper != null)
                {
                    var setting = wrapper.PropertySettings as HotSpotPropertySettings;
                    if (setting != null)
                    {
                        return setting;
                    }
                }
            }
            return null;
        }

        public override void CreateEditControls()
        {
            // A missing or unreadable stored value gives a new hot spot, so the edit controls
            // render from its default position.
            var entity = GetEntityData();
            
            _infoTextBox = new TextBox
            {
                Text = string.Format("{0}: {1}px, {2}: {3}px", LanguageHelper.Translate("/sellaViaImageMap/left"), entity.Left, LanguageHelper.Translate("/sellaViaImageMap/top"), entity.Top),
                ID = "InfoTextBox",
                ReadOnly = true
            };
            Controls.Add(_infoTextBox);
          
            // Carries the position as "Left|Top": Left 120 and Top 45 give "120|45".
            // ApplyEditChanges parses the same format on postback.
            _xmlValue = new HiddenField
            {
                ID = "XmlValue",
                Value = entity.Left + "|" + entity.Top
            };
            Controls.Add(_xmlValue);

            // Looks up the sibling property controls anywhere on the page so that the popup script
            // can read their current values in the browser.
            var imageUrl = FindControlBoundToProperty(Page, ImageUrlPropertyName);
            var imageHeight = FindControlBoundToProperty(Page, ImageHeightPropertyName);
            var imageWidth = FindControlBoundToProperty(Page, ImageWidthPropertyName);

            var settings = this.GetSettings();
            var popupHeight = settings != null && settings.PopupHeight.HasValue ? settings.PopupHeight.Value : DEFAULT_POPUP_HEIGHT;
            var popupWidth = settings != null && settings.PopupWidth.HasValue ? settings.PopupWidth.Value : DEFAULT_POPUP_WIDTH;

            // The script reads the image URL from the element whose ID is the image control's
            // client ID plus "_ctl00", and width and height from the first input inside the
            // element whose ID is the control's ID plus "Row". When a control is not found, the
            // property name itself is used in place of its ID. The start page ID, hidden field ID
            // and info box ID go along as query values, and the popup size sets the window's
            // height and width.
            var result = string.Format("<input type=\"button\" class=\"epismallbutton\" value=\"...\" onclick=\"javascript:window.open('{0}?ImageUrl=' + escape(document.getElementById('{1}_ctl00').value) + '&Width=' + $($('#{2}Row').find('input')[0]).val() + '&Height=' + $($('#{3}Row').find('input')[0]).val() + '&XmlValueId={4}&id={5}&mode=hotspot&infoBoxId={6}', 'HotSpotEditor', 'menubar=no,resizable=yes,scrollbars=no,status=no,toolbar=no,location=no,height={7},width={8}');\" />",
                "/Util/SellaVia.ImageMapEditor.aspx",
                imageUrl == null ? ImageUrlPropertyName : imageUrl.ClientID,
                imageWidth == null ? ImageWidthPropertyName : imageWidth.ID,
                imageHeight == null ? ImageHeightPropertyName : imageHeight.ID,
                _xmlValue.ClientID,
                PageReference.StartPage.ID,
                _infoTextBox.ClientID,
                popupHeight,
                popupWidth);
            Controls.Add(new Literal { Text = result });
        }

        public override void ApplyEditChanges()
        {
            var hotSpot = this.GetEntityData();

            // Empty pieces are dropped, so "120||45" still yields 120 and 45; the field must hold
            // two integer parts, or the index or int.Parse throws.
            var xmlPair = _xmlValue.Value.Trim().Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
            hotSpot.Left = int.Parse(xmlPair[0]);
            hotSpot.Top = int.Parse(xmlPair[1]);

            // The updated hot spot is stored as its serialized string, the same form GetEntityData
            // reads back.
            var xml = ImageMapHelper.SerializeObject(hotSpot);

            SetValue(xml);
        }

        private string GetRawValue()
        {
            if (PropertyData.Value != null)
            {
                return PropertyData.Value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a new hot spot both for an empty stored value and for one that fails to
        /// deserialize.
        /// </summary>
        private HotSpot GetEntityData()
        {
            var xml = GetRawValue();
            if (string.IsNullOrEmpty(xml))
            {
                return new HotSpot();
            }
            try
            {
                return ImageMapHelper.DeserializeObject<HotSpot>(xml);
            }
            catch (Exception)
            {
                return new HotSpot();
            }
        }
    }
}
