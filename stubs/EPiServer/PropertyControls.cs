// Stand-in for EPiServer CMS 6: property web controls (view and edit mode), their factory and SimplePage.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;

namespace EPiServer.Web.PropertyControls
{
    public enum RenderType
    {
        Default,
        Edit
    }

    public class PropertyDataControl : WebControl, INamingContainer, IPropertyControl
    {
        private TextBox _editBox;

        public PropertyData PropertyData { get; set; }
        public PropertyDataCollection Properties { get; set; }
        public RenderType RenderType { get; set; }

        public virtual void SetupControl()
        {
            if (RenderType == RenderType.Edit)
            {
                CreateEditControls();
            }
            else
            {
                CreateDefaultControls();
            }
        }

        public virtual void CreateEditControls()
        {
            _editBox = new TextBox { ID = "ctl00", Text = Convert.ToString(PropertyData.Value) };
            Controls.Add(_editBox);
        }

        public virtual void CreateDefaultControls()
        {
            Controls.Add(new Literal { Text = HttpUtility.HtmlEncode(Convert.ToString(PropertyData.Value)) });
        }

        public virtual void ApplyEditChanges()
        {
            SetValue(_editBox.Text);
        }

        public void SetValue(object value)
        {
            PropertyData.Value = value;
        }
    }

    public class PropertyLongStringControl : PropertyDataControl
    {
    }

    public class PropertyUrlControl : PropertyDataControl
    {
    }

    public class PropertyControlClassFactory
    {
        public static PropertyControlClassFactory Instance { get; } = new PropertyControlClassFactory();

        /// <summary>
        /// This stub always asks the property itself, unlike EPiServer, whose factory can return a
        /// control registered for the property type instead.
        /// </summary>
        public IPropertyControl CreatePropertyControl(PropertyData propertyData)
        {
            return propertyData.CreatePropertyControl();
        }
    }
}

namespace EPiServer
{
    public class SimplePage : Page
    {
    }
}
