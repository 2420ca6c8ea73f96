/*
 * Serves the popup editor page. Its inputs come from the query string, trimmed, and the image
 * width and height are read from the image itself when absent. OnLoad chooses between an
 * invalid-data panel and the editor panel: the editor shows only when the image URL, width, height
 * and XmlValueId are all present and the image can be downloaded from this site, and in that case
 * it gets a URL picker control built on an EPiServer URL property.
 */
using System;
using System.Net;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.SpecializedProperties;
using EPiServer.Web.PropertyControls;

namespace SellaVia.ImageMap.Properties
{
    public class ImageMapEditor : SimplePage
    {
        protected PlaceHolder InvalidDataPlaceHolder;
        protected PlaceHolder SilverlightPlaceHolder;
        protected PlaceHolder UrlPickerPlaceHolder;

        /// <summary>
        /// Backs the single "LinkUrl" property that the URL picker edits.
        /// </summary>
        private PropertyDataCollection _propertyDataCollection = new PropertyDataCollection();
     
        /// <summary>
        /// Hold sizes measured from the image; while empty, the query string value is used instead.
        /// </summary>
        private string _width = string.Empty;
        private string _height = string.Empty;

        /// <summary>
        /// Client ID of the URL picker, or empty before OnLoad has added it.
        /// </summary>
        protected string PickerId
        {
            get
            {
                if (UrlPickerPlaceHolder.Controls.Count > 0)
                {
                    return UrlPickerPlaceHolder.Controls[0].ClientID;
                }
                return string.Empty;
            }
        }

        protected string ImageUrl
        {
            get
            {
                var result = GetQueryStringValue("ImageUrl");
                if (!string.IsNullOrEmpty(result) && !result.StartsWith("http://") && !result.StartsWith("https://"))
                {
                    var url = Request.Url.Scheme + "://" + Request.Url.Host;
                    if (Request.Url.Port != 80 && Request.Url.Port != 443)
                    {
                        url = url + ":" + Request.Url.Port;
                    }
                    if (!result.StartsWith("/"))
                    {
                        url += "/";
                    }
                    result = url + result;
                }
                return result;
            }
        }
        
        // The server downloads the image only from this site, never from a host that the query string names.
        private string SiteImageUrl
        {
            get
            {
                // An empty ImageUrl makes new Uri throw; both uses in OnLoad sit inside a try.
                var uri = new Uri(ImageUrl);
                // A URL without an explicit port gets its scheme's default port from Uri, and that
                // port is what gets compared.
                if (uri.Host != Request.Url.Host || uri.Port != Request.Url.Port)
                {
                    throw new WebException("The image is not on this site.");
                }
                return ImageUrl;
            }
        }

        /// <summary>
        /// The getter prefers a measured value set in OnLoad over the query string.
        /// </summary>
        protected string Width
        {
            get { return string.IsNullOrEmpty(_width) ? GetQueryStringValue("Width") : _width; }
            set { _width = value; }
        }

        protected string Height
        {
            get { return string.IsNullOrEmpty(_height) ? GetQueryStringValue("Height") : _height; }
            set { _height = value; }
        }

        protected string AltText
        {
            get { return GetQueryStringValue("alt"); }
        }

        protected string XmlValueId
        {
            get { return GetQueryStringValue("XmlValueId"); }
        }

        protected string InfoBoxId
        {
            get { return GetQueryStringValue("infoBoxId"); }
        }

        protected string Mode
        {
            get { return GetQueryStringValue("mode"); }
        }

        protected string DefaultLinkUrl
        {
            get { return GetQueryStringValue("DefaultLinkUrl"); }
        }

        /// <summary>
        /// A missing or empty key gives an empty string; otherwise the value is trimmed, so a
        /// whitespace-only value also ends up empty.
        /// </summary>
        private string GetQueryStringValue(string keyName)
        {
            if (string.IsNullOrEmpty(Request.QueryString[keyName]))
            {
                return string.Empty;
            }
            return Request.QueryString[keyName].Trim();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
          
            // Downloads the image only when a size is missing, and fills in just the missing
            // dimension. Any failure is swallowed and leaves that value empty, which sends the
            // page to the invalid-data panel below.
            if (Width.Length == 0 || Height.Length == 0)
            {
                try
                {
                    using (var webClient = new WebClient())
                    {
                        using (var stream = webClient.OpenRead(SiteImageUrl))
                        {
                            using (var image = System.Drawing.Image.FromStream(stream))
                            {
                                if (Width.Length == 0)
                                {
                                    Width = image.Width.ToString();
                                }
                                if (Height.Length == 0)
                                {
                                    Height = image.Height.ToString();
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            // Invalid when any required value is empty.
            InvalidDataPlaceHolder.Visible = ImageUrl.Length == 0 || Width.Length == 0 || Height.Length == 0 || XmlValueId.Length == 0;
            SilverlightPlaceHolder.Visible = !InvalidDataPlaceHolder.Visible;
          
            if (SilverlightPlaceHolder.Visible)
            {
                try
                {
                    using (var webClient = new WebClient())
                    {
                        // Fetches the image once more to confirm it can be reached; a failure
                        // here, or while building the picker, switches the page back to the
                        // invalid-data panel.
                        webClient.DownloadData(SiteImageUrl);
                    }

                    // The picker needs a PropertyData with an empty value inside a collection, and
                    // that collection also becomes its Properties.
                    _propertyDataCollection.Add("LinkUrl", new PropertyUrl());
                    var propertyData = _propertyDataCollection["LinkUrl"];
                    propertyData.Value = string.Empty;

                    var propertyControl = PropertyControlClassFactory.Instance.CreatePropertyControl(_propertyDataCollection["LinkUrl"]);

                    var linkControl = propertyControl as PropertyUrlControl;
                    linkControl.ID = "UrlPicker";
                    linkControl.PropertyData = propertyData;
                    linkControl.Properties = _propertyDataCollection;
                    linkControl.RenderType = RenderType.Edit;
                    // The control is added to the placeholder before SetupControl runs, so it is
                    // already in the page's control tree at that point, and PickerId later finds
                    // it as the placeholder's first child.
                    UrlPickerPlaceHolder.Controls.Add(linkControl);
                    linkControl.SetupControl();
                }
                catch (Exception)
                {
                    SilverlightPlaceHolder.Visible = false;
                    InvalidDataPlaceHolder.Visible = true;
                }
            }
        }
    }
}
