/*
 * Web control for an image-map property. In view mode it writes the stored ImageMap's own HTML. In
 * edit mode it builds text boxes for image URL, size, alt text and default link, plus a target
 * list, a hidden field holding the areas as HTML-encoded XML, and a button that opens the editor
 * page in a popup with those values in its query string. ApplyEditChanges builds a new ImageMap
 * from the same fields, so it relies on CreateEditControls having run first in the same request.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.Core.PropertySettings;
using EPiServer.Web.PropertyControls;

namespace SellaVia.ImageMap.Properties
{
    [PropertySettings(typeof(ImageMapPropertySettings), true)]
    public class ImageMapPropertyControl : PropertyDataControl
    {
        private TextBox _imageUrl;
        private TextBox _imageWidth;
        private TextBox _imageHeight;
        private TextBox _altText;
        private TextBox _defaultLinkUrl;
        private DropDownList _target;
        private HiddenField _xmlValue;

        private ImageMapPropertySettings GetSettings()
        {
            // Falls back to a new settings object, carrying the default popup sizes, when the
            // property has no settings container or the container has no ImageMapPropertySettings.
            var wrapper = PropertyData.SettingsContainer != null ? PropertyData.SettingsContainer.GetSetting(typeof(ImageMapPropertySettings)) : null;
            var settings = wrapper != null ? wrapper.PropertySettings as ImageMapPropertySettings : null;
            return settings ?? new ImageMapPropertySettings();
        }

        private TextBox AddTextBox(string id, string text)
        {
            var textBox = new TextBox { ID = id, Text = text };
            // The label text comes from the id with its first letter lowered; for example,
            // "AltText" looks up "/sellaViaImageMap/altText".
            var key = "/sellaViaImageMap/" + char.ToLower(id[0]) + id.Substring(1);
            Controls.Add(new Label { Text = LanguageHelper.Translate(key), AssociatedControlID = id });
            Controls.Add(textBox);
            Controls.Add(new Literal { Text = "<br />" });
            return textBox;
        }

        private static string GetValueScript(Control control)
        {
            // Produces a JavaScript expression that reads the box's current value in the browser
            // and escapes it for the query string. The popup therefore gets what the editor typed,
            // not the value that was rendered.
            return string.Format("escape(document.getElementById('{0}').value)", control.ClientID);
        }

        private static int ParseSize(string text)
        {
            // A blank box means 0; any other text must parse as an int, or this throws.
            // CreateEditControls shows 0 as blank, so an unset size stays 0 across edits.
            return text.Trim().Length == 0 ? 0 : int.Parse(text.Trim());
        }

        public override void CreateDefaultControls()
        {
            // Anything that is not an ImageMap, including null, renders nothing.
            var map = PropertyData.Value as ImageMap;
            if (map != null)
            {
                Controls.Add(new Literal { Text = map.GetHtml(CssClass) });
            }
        }

        public override void CreateEditControls()
        {
            // With no stored map, the boxes start from an empty ImageMap.
            var map = PropertyData.Value as ImageMap ?? new ImageMap();

            _imageUrl = AddTextBox("ImageUrl", map.ImageUrl);
            _imageWidth = AddTextBox("ImageWidth", map.ImageWidth == 0 ? string.Empty : map.ImageWidth.ToString());
            _imageHeight = AddTextBox("ImageHeight", map.ImageHeight == 0 ? string.Empty : map.ImageHeight.ToString());
            _altText = AddTextBox("AltText", map.ImageAltText);
            _defaultLinkUrl = AddTextBox("DefaultLinkUrl", map.DefaultLinkUrl);

            _target = new DropDownList { ID = "Target" };
            _target.Items.Add(new ListItem(LanguageHelper.Translate("/sellaViaImageMap/sameWindow"), "_self"));
            _target.Items.Add(new ListItem(LanguageHelper.Translate("/sellaViaImageMap/newWindow"), "_blank"));
            // Any stored target other than "_blank" is shown as the same-window choice.
            _target.SelectedValue = map.Target == "_blank" ? "_blank" : "_self";
            Controls.Add(new Label { Text = LanguageHelper.Translate("/sellaViaImageMap/target"), AssociatedControlID = _target.ID });
            Controls.Add(_target);

            // The areas XML is HTML-encoded here and decoded again in ApplyEditChanges. The popup
            // is given this field's client ID as XmlValueId.
            _xmlValue = new HiddenField
            {
                ID = "XmlValue",
                Value = HttpUtility.HtmlEncode(ImageMapHelper.SerializeObject(map.Areas))
            };
            Controls.Add(_xmlValue);

            var settings = GetSettings();
            // The popup URL carries ImageUrl, Width, Height, alt and DefaultLinkUrl, read live
            // from the boxes, plus XmlValueId as the hidden field's client ID and id as the start
            // page ID. The window size comes from the settings, or from the HotSpotPropertyControl
            // defaults when a size is null.
            var result = string.Format("<input type=\"button\" class=\"epismallbutton\" value=\"...\" onclick=\"javascript:window.open('{0}?ImageUrl=' + {1} + '&Width=' + {2} + '&Height=' + {3} + '&alt=' + {4} + '&DefaultLinkUrl=' + {5} + '&XmlValueId={6}&id={7}', 'ImageMapEditor', 'menubar=no,resizable=yes,scrollbars=no,status=no,toolbar=no,location=no,height={8},width={9}');\" />",
                "/Util/SellaVia.ImageMapEditor.aspx",
                GetValueScript(_imageUrl),
                GetValueScript(_imageWidth),
                GetValueScript(_imageHeight),
                GetValueScript(_altText),
                GetValueScript(_defaultLinkUrl),
                _xmlValue.ClientID,
                PageReference.StartPage.ID,
                settings.PopupHeight ?? HotSpotPropertyControl.DEFAULT_POPUP_HEIGHT,
                settings.PopupWidth ?? HotSpotPropertyControl.DEFAULT_POPUP_WIDTH);
            Controls.Add(new Literal { Text = result });
        }

        public override void ApplyEditChanges()
        {
            var xml = HttpUtility.HtmlDecode(_xmlValue.Value).Trim();
            var map = new ImageMap
            {
                ImageUrl = _imageUrl.Text.Trim(),
                ImageWidth = ParseSize(_imageWidth.Text),
                ImageHeight = ParseSize(_imageHeight.Text),
                ImageAltText = _altText.Text.Trim(),
                DefaultLinkUrl = _defaultLinkUrl.Text.Trim(),
                Target = _target.SelectedValue,
                Areas = xml.Length == 0 ? new Areas() : ImageMapHelper.DeserializeObject<Areas>(xml)
            };
            SetValue(map);
        }
    }
}
