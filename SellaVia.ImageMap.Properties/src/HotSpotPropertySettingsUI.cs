/*
 * Admin form for hot-spot property settings. CreateChildControls builds, through AddTextBoxRow, a
 * fieldset of five labelled text boxes: three optional property names and two required popup
 * sizes. LoadSettingsUI fills the boxes from a HotSpotPropertySettings, and UpdateSettings writes
 * them back once page validation passes. Both call EnsureChildControls first, because the text box
 * fields are only assigned when the child controls are built.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core.PropertySettings;

namespace SellaVia.ImageMap.Properties
{
    public class HotSpotPropertySettingsUI : ImageMapPropertySettingsUI
    {
        private TextBox _imageUrlPropertyName;
        private TextBox _imageWidthPropertyName;
        private TextBox _imageHeightPropertyName;
        private TextBox _popupHeight;
        private TextBox _popupWidth;

        /// <summary>
        /// Label and error texts use translation keys built from the control name with its first
        /// letter lowered; for example, "PopupHeight" gives "/sellaViaImageMap/popupHeight",
        /// "/sellaViaImageMap/popupHeightRequired" and "/sellaViaImageMap/popupHeightValidation".
        /// </summary>
        private TextBox AddTextBoxRow(string controlName, bool required)
        {
            var key = "/sellaViaImageMap/" + char.ToLower(controlName[0]) + controlName.Substring(1);
            var textBox = new TextBox { ID = controlName };
            var label = new Label { Text = LanguageHelper.Translate(key), AssociatedControlID = controlName };
            var validators = new List<Control>();
            if (required)
            {
                validators.Add(new RequiredFieldValidator { ControlToValidate = controlName, ErrorMessage = LanguageHelper.Translate(key + "Required"), Text = "*", Display = ValidatorDisplay.Dynamic });
                // Only required boxes are validated. They must hold one to nine digits, so the
                // int.Parse calls in UpdateSettings get a non-negative number of at most
                // 999,999,999, which always fits an int.
                validators.Add(new RegularExpressionValidator { ControlToValidate = controlName, ErrorMessage = LanguageHelper.Translate(key + "Validation"), Text = "*", Display = ValidatorDisplay.Dynamic, ValidationExpression = "^[0-9]{1,9}$" });
            }
            AddNewRow(label, textBox, false, validators);
            return textBox;
        }

        protected override void CreateChildControls()
        {
            Controls.Add(new Literal { Text = string.Format("<div class=\"epi-size10\"><fieldset><legend>{0}</legend><div class=\"epi-size10\">", LanguageHelper.Translate("/sellaViaImageMap/hotSpotPropertySettings")) });

            _imageUrlPropertyName = AddTextBoxRow("ImageUrlPropertyName", false);
            _imageWidthPropertyName = AddTextBoxRow("ImageWidthPropertyName", false);
            _imageHeightPropertyName = AddTextBoxRow("ImageHeightPropertyName", false);
            _popupHeight = AddTextBoxRow("PopupHeight", true);
            _popupWidth = AddTextBoxRow("PopupWidth", true);

            Controls.Add(new Literal { Text = "</div></fieldset></div>" });
        }

        public override void LoadSettingsUI(IPropertySettings propertySettings)
        {
            EnsureChildControls();
            // A settings object of any other type leaves the boxes unchanged.
            var settings = propertySettings as HotSpotPropertySettings;
            if (settings != null)
            {
                _imageUrlPropertyName.Text = settings.ImageUrlPropertyName;
                _imageWidthPropertyName.Text = settings.ImageWidthPropertyName;
                _imageHeightPropertyName.Text = settings.ImageHeightPropertyName;
                // A null size shows the HotSpotPropertyControl default rather than an empty box,
                // which the required validator would reject.
                _popupHeight.Text = (settings.PopupHeight ?? HotSpotPropertyControl.DEFAULT_POPUP_HEIGHT).ToString();
                _popupWidth.Text = (settings.PopupWidth ?? HotSpotPropertyControl.DEFAULT_POPUP_WIDTH).ToString();
            }
        }

        public override void UpdateSettings(IPropertySettings propertySettings)
        {
            EnsureChildControls();
            // The hard cast throws InvalidCastException for any other settings type, unlike the
            // soft cast in LoadSettingsUI.
            var settings = (HotSpotPropertySettings)propertySettings;
            // When validation fails, no setting changes. Otherwise the optional property names are
            // stored trimmed, and a blank box is stored as an empty string.
            if (Page.IsValid)
            {
                settings.ImageUrlPropertyName = _imageUrlPropertyName.Text.Trim();
                settings.ImageWidthPropertyName = _imageWidthPropertyName.Text.Trim();
                settings.ImageHeightPropertyName = _imageHeightPropertyName.Text.Trim();
                settings.PopupHeight = int.Parse(_popupHeight.Text);
                settings.PopupWidth = int.Parse(_popupWidth.Text);
            }
        }
    }
}
