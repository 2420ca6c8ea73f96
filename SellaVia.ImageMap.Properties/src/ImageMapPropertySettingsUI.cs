/*
 * Builds the admin form for the image map property's popup size and moves the values between the
 * form and an ImageMapPropertySettings object. CreateChildControls lays out two text box rows,
 * each with a required validator and a digits-only validator. LoadSettingsUI fills the boxes from
 * the settings, and UpdateSettings writes them back once the page has validated. Both call
 * EnsureChildControls first, because the text boxes are created only in CreateChildControls.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core.PropertySettings;

namespace SellaVia.ImageMap.Properties
{
    public class ImageMapPropertySettingsUI : PropertySettingsControlBase
    {
        private TextBox _popupHeight;
        private TextBox _popupWidth;

        /// <summary>
        /// Shortcut for a row without scrolling or validators.
        /// </summary>
        protected void AddNewRow(Label label, Control control)
        {
            AddNewRow(label, control, false, null);
        }

        /// <summary>
        /// Emits one row as floating divs: a 210-pixel label column, then a 420-pixel column with
        /// the control, optionally inside a bordered scrolling box, followed by any validators.
        /// Controls are added in document order, so each opening literal must stay paired with its
        /// closing one.
        /// </summary>
        protected void AddNewRow(Label label, Control control, bool scroll, List<Control> validationControls)
        {
            Controls.Add(new Literal { Text = "<div style=\"clear:both;margin-bottom:5px;padding-bottom:5px;float:left;width:100%\">" });
            Controls.Add(new Literal { Text = "<div style=\"width:210px;float:left\">" });
            label.Attributes["style"] = "width:210px!important";
            Controls.Add(label);
            Controls.Add(new Literal { Text = "</div>" });
            Controls.Add(new Literal { Text = "<div style=\"margin-left:15px;float:left;width:420px;float:left\">" });
            if (scroll)
            {
                Controls.Add(new Literal { Text = "<div style=\"width:100%;overflow:auto;padding:3px;border:solid 1px #B4B4B4\">" });
            }
            Controls.Add(control);
            if (validationControls != null)
            {
                foreach (var item in validationControls)
                {
                    Controls.Add(item);
                }
            }
            if (scroll)
            {
                Controls.Add(new Literal { Text = "</div>" });
            }
            Controls.Add(new Literal { Text = "</div>" });
            Controls.Add(new Literal { Text = "</div>" });
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Controls.Add(new Literal { Text = "<div class=\"epi-size10\">" });

            Controls.Add(new Literal { Text = string.Format("<fieldset><legend>{0}</legend><div class=\"epi-size10\">", LanguageHelper.Translate("/sellaViaImageMap/imageMapPropertySettings")) });

            var controlName = "PopupHeight";
            _popupHeight = new TextBox { ID = controlName };
            var label = new Label { Text = LanguageHelper.Translate("/sellaViaImageMap/popupHeight"), AssociatedControlID = controlName };
            var requiredValidator = new RequiredFieldValidator { ControlToValidate = controlName, ErrorMessage = LanguageHelper.Translate("/sellaViaImageMap/popupHeightRequired"), Text = "*", Display = ValidatorDisplay.Dynamic };
            // Allows one to nine digits, so the largest value, 999999999, stays under int.MaxValue
            // (2147483647) and int.Parse in UpdateSettings cannot overflow; signs and blank text
            // are rejected.
            var validator = new RegularExpressionValidator { ControlToValidate = controlName, ErrorMessage = LanguageHelper.Translate("/sellaViaImageMap/popupHeightValidation"), Text = "*", Display = ValidatorDisplay.Dynamic, ValidationExpression = "^[0-9]{1,9}$" };
            AddNewRow(label, _popupHeight, false, new List<Control> { requiredValidator, validator });

            controlName = "PopupWidth";
            _popupWidth = new TextBox { ID = controlName  };
            label = new Label { Text = LanguageHelper.Translate("/sellaViaImageMap/popupWidth"), AssociatedControlID = controlName };
            requiredValidator = new RequiredFieldValidator { ControlToValidate = controlName, ErrorMessage = LanguageHelper.Translate("/sellaViaImageMap/popupWidthRequired"), Text = "*", Display = ValidatorDisplay.Dynamic };
            validator = new RegularExpressionValidator { ControlToValidate = controlName, ErrorMessage = LanguageHelper.Translate("/sellaViaImageMap/popupWidthValidation"), Text = "*", Display = ValidatorDisplay.Dynamic, ValidationExpression = "^[0-9]{1,9}$" };
            AddNewRow(label, _popupWidth, false, new List<Control> { requiredValidator, validator });

            Controls.Add(new Literal { Text = "</div></fieldset>" });

            Controls.Add(new Literal { Text = "</div>" });
        }

        public override void LoadSettingsUI(IPropertySettings propertySettings)
        {
            EnsureChildControls();

            // Settings of another type leave both boxes empty.
            var settings = propertySettings as ImageMapPropertySettings;
            if (settings == null)
            {
                return;
            }

            // A null size shows the default, 600 high and 745 wide.
            _popupHeight.Text = (settings.PopupHeight ?? HotSpotPropertyControl.DEFAULT_POPUP_HEIGHT).ToString();
            _popupWidth.Text = (settings.PopupWidth ?? HotSpotPropertyControl.DEFAULT_POPUP_WIDTH).ToString();
        }

        public override void UpdateSettings(IPropertySettings propertySettings)
        {
            EnsureChildControls();

            // Invalid input leaves the settings untouched.
            if (!Page.IsValid)
            {
                return;
            }

            var settings = propertySettings as ImageMapPropertySettings;
            // The validators have already limited both boxes to one to nine digits by this point.
            settings.PopupHeight = int.Parse(_popupHeight.Text);
            settings.PopupWidth = int.Parse(_popupWidth.Text);
        }
    }
}
