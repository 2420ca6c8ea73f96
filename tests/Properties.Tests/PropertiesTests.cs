/*
 * Exercises the EPiServer property classes for image maps and hot spots without a web request.
 * Covered are values stored and reloaded as xml, maps rendered as img, map and area HTML, and edit
 * controls that open the editor popup and take its results back. The settings UIs, translated
 * texts and the resource path provider are tested too. Setup builds each property's control
 * through the property control factory and runs SetupControl inside a bare Page. Render writes a
 * control to a string, All walks the control tree and Validate runs the validators found in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.Core.PropertySettings;
using EPiServer.SpecializedProperties;
using EPiServer.Web.PropertyControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SellaVia.ImageMap.Properties.Tests
{
    public class PropertiesTests
    {
        private static ImageMap NewMap()
        {
            // One rect area with a URL; ImageHeight stays 0, which EditImageMapProperty expects
            // after saving.
            return new ImageMap { ImageUrl = "/a.png", ImageWidth = 300, ImageAltText = "Plan", Areas = { new Area { ShapeType = "rect", Coordinates = { 1, 2, 30, 40 }, Url = "/p1" } } };
        }

        private static Page NewPage()
        {
            return new Page { EnableEventValidation = false };
        }

        private static PropertyDataControl Setup(Page page, PropertyData data, RenderType renderType, string cssClass = null)
        {
            // The factory picks the control registered for the property's type.
            var control = (PropertyDataControl)PropertyControlClassFactory.Instance.CreatePropertyControl(data);
            // The ID prefixes the client ids of the control's children, as in Map_ImageUrl and
            // Spot_XmlValue.
            control.ID = data.Name;
            control.PropertyData = data;
            control.RenderType = renderType;
            control.CssClass = cssClass;
            // Added to the page before SetupControl, so the children it creates sit in the page's
            // tree.
            page.Controls.Add(control);
            control.SetupControl();
            return control;
        }

        private static string Render(Control control)
        {
            var writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        private static IEnumerable<Control> All(Control control)
        {
            // A pre-order walk that includes the control itself, so Find can also match the root.
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(All));
        }

        private static void Validate(Page page)
        {
            // No page life cycle runs here, so validators in the tree are added to Page.Validators
            // by hand; page.Validate checks only that list.
            foreach (var validator in All(page).OfType<IValidator>())
            {
                page.Validators.Add(validator);
            }
            page.Validate();
        }

        private static T Find<T>(Control control, string id) where T : Control
        {
            // First throws when no control has the id; with duplicates, the first in pre-order
            // wins.
            return All(control).OfType<T>().First(c => c.ID == id);
        }

        [Fact]
        public void StoreImageMap()
        {
            // Assigning the xml string of a map parses it into the property's value.
            var property = new ImageMapProperty { Value = NewMap().ToString() };
            var xml = (string)property.SaveData(null);

            var loaded = new ImageMapProperty();
            loaded.LoadData(xml);
            Assert.Equal("/p1", loaded.ImageMap.Areas[0].Url);
            Assert.Equal(new[] { 1, 2, 30, 40 }, loaded.ImageMap.Areas[0].Coordinates);
            // ParseToObject gives a new property whose saved xml equals the original.
            Assert.Equal(xml, property.ParseToObject(xml).SaveData(null));
            Assert.Equal(300, ((ImageMap)property.ParseToObject(xml).Value).ImageWidth);

            property.Value = null;
            // ParseToSelf refills this property after its value was cleared.
            property.ParseToSelf(xml);
            Assert.Equal(xml, property.SaveData(null));
        }

        [Fact]
        public void ShowImageMap()
        {
            var html = Render(Setup(NewPage(), new ImageMapProperty { Value = NewMap() }, RenderType.Default, "map"));

            // Width is written with px; the usemap name is read from the html and must match the
            // map element's name.
            Assert.Contains("<img src=\"/a.png\" width=\"300px\" alt=\"Plan\" title=\"Plan\" usemap=\"#", html);
            Assert.Contains(" class=\"map\" />", html);
            Assert.Contains("<area shape=\"rect\" coords=\"1,2,30,40\" alt=\"\" title=\"\" href=\"/p1\">", html);
            var name = Regex.Match(html, "usemap=\"#(\\w+)\"").Groups[1].Value;
            Assert.Contains("<map name=\"" + name + "\">", html);

            // Quotes, angle brackets and ampersands in alt texts and URLs come out HTML-encoded,
            // and Target is written on the area.
            var quoted = new ImageMap { ImageUrl = "/a.png", ImageAltText = "Room \"A\"", Areas = { new Area { ShapeType = "rect", Url = "/p?a=1&b=2", AltText = "<b>", Target = "_blank" } } }.GetHtml();
            Assert.Contains("alt=\"Room &quot;A&quot;\"", quoted);
            Assert.Contains("alt=\"&lt;b&gt;\" title=\"&lt;b&gt;\" href=\"/p?a=1&amp;b=2\" target=\"_blank\">", quoted);
        }

        [Fact]
        public void EditImageMapProperty()
        {
            var property = new ImageMapProperty { Name = "Map", SettingsContainer = new PropertySettingsContainer() };
            // The settings container supplies the popup size used in the window.open features.
            property.SettingsContainer.AddSettings(new ImageMapPropertySettings { PopupHeight = 500, PopupWidth = 700 });
            var control = Setup(NewPage(), property, RenderType.Edit);
            var html = Render(control);

            Assert.Contains("id=\"Map_ImageUrl\"", html);
            // The script reads the text boxes at click time and passes the hidden field's id,
            // Map_XmlValue, so the editor can write the areas back into it.
            Assert.Contains("window.open('/Util/SellaVia.ImageMapEditor.aspx?ImageUrl=' + escape(document.getElementById('Map_ImageUrl').value) + '&Width=' + escape(document.getElementById('Map_ImageWidth').value) + '&Height=' + escape(document.getElementById('Map_ImageHeight').value) + '&alt=' + escape(document.getElementById('Map_AltText').value) + '&DefaultLinkUrl=' + escape(document.getElementById('Map_DefaultLinkUrl').value) + '&XmlValueId=Map_XmlValue&id=1', 'ImageMapEditor',", html);
            Assert.Contains("height=500,width=700", html);
            var areas = Find<HiddenField>(control, "XmlValue");
            // The hidden field holds HTML-encoded Areas xml; a new property has no areas.
            Assert.Empty(ImageMapHelper.DeserializeObject<Areas>(HttpUtility.HtmlDecode(areas.Value)));

            Find<TextBox>(control, "ImageUrl").Text = "/b.png";
            Find<TextBox>(control, "ImageWidth").Text = "640";
            Find<TextBox>(control, "AltText").Text = "Floor";
            Find<DropDownList>(control, "Target").SelectedValue = "_blank";
            // Fills the hidden field with encoded areas, as the editor's OK does.
            areas.Value = HttpUtility.HtmlEncode(ImageMapHelper.SerializeObject(NewMap().Areas));
            // ApplyEditChanges copies the text boxes, the drop-down and the hidden field into the
            // property; the height box was left empty and saves as 0.
            control.ApplyEditChanges();

            var map = ImageMapProperty.Parse((string)property.SaveData(null)).ImageMap;
            Assert.Equal(new object[] { "/b.png", 640, 0, "Floor", "_blank", "/p1" }, new object[] { map.ImageUrl, map.ImageWidth, map.ImageHeight, map.ImageAltText, map.Target, map.Areas[0].Url });
        }

        [Fact]
        public void EditHotSpotProperty()
        {
            var page = NewPage();
            var properties = new PropertyDataCollection();
            // The hot spot control finds sibling properties named ImageUrl, ImageWidth and
            // ImageHeight in the same collection.
            properties.Add("ImageUrl", new PropertyUrl { Value = "/a.png" });
            properties.Add("ImageWidth", new PropertyLongString());
            properties.Add("ImageHeight", new PropertyLongString());
            properties.Add("Spot", new HotSpotProperty { Value = ImageMapHelper.SerializeObject(new HotSpot { Left = 5, Top = 7 }) });
            // Each sibling gets its own edit control on one page, so the hot spot script can point
            // at their ids.
            var controls = new[] { "ImageUrl", "ImageWidth", "ImageHeight", "Spot" }.Select(name => Setup(page, properties[name], RenderType.Edit)).ToList();
            var html = Render(page);

            Assert.Contains("id=\"ImageUrl_ctl00\"", html);
            Assert.Contains("value=\"Left: 5px, Top: 7px\"", html);
            // Width and height are read with jQuery from the rows' first inputs, and mode and
            // infoBoxId open the editor in hot spot mode.
            Assert.Contains("ImageUrl=' + escape(document.getElementById('ImageUrl_ctl00').value) + '&Width=' + $($('#ImageWidthRow').find('input')[0]).val() + '&Height=' + $($('#ImageHeightRow').find('input')[0]).val() + '&XmlValueId=Spot_XmlValue&id=1&mode=hotspot&infoBoxId=Spot_InfoTextBox', 'HotSpotEditor',", html);
            // Without settings the popup is 600 by 745.
            Assert.Contains("height=600,width=745", html);

            var spot = Find<HiddenField>(controls[3], "XmlValue");
            // The hidden field holds Left|Top, here 5|7.
            Assert.Equal("5|7", spot.Value);
            spot.Value = "12|34";
            controls[3].ApplyEditChanges();
            // ApplyEditChanges turns "12|34" back into a serialized HotSpot.
            var saved = ImageMapHelper.DeserializeObject<HotSpot>((string)properties["Spot"].SaveData(properties));
            Assert.Equal(new[] { 12, 34 }, new[] { saved.Left, saved.Top });

            // A page type without the image properties still shows the edit view.
            Assert.Contains("Left: 0px", Render(Setup(NewPage(), new HotSpotProperty { Name = "Alone" }, RenderType.Edit)));
        }

        [Fact]
        public void SettingsInAdminMode()
        {
            var page = NewPage();
            var ui = new HotSpotPropertySettingsUI();
            page.Controls.Add(ui);
            // Only ImageUrlPropertyName is set, so the other names load empty and the popup sizes
            // load as 600 and 745.
            ui.LoadSettingsUI(new HotSpotPropertySettings { ImageUrlPropertyName = "Picture" });
            Assert.Equal(new[] { "Picture", "", "600", "745" }, new[] { "ImageUrlPropertyName", "ImageWidthPropertyName", "PopupHeight", "PopupWidth" }.Select(id => Find<TextBox>(page, id).Text));

            Find<TextBox>(page, "ImageHeightPropertyName").Text = "Tall";
            Find<TextBox>(page, "PopupWidth").Text = "900";
            // Validation must run before UpdateSettings, whose result depends on it, as
            // InvalidSettingsNotSaved shows.
            Validate(page);
            var settings = new HotSpotPropertySettings();
            ui.UpdateSettings(settings);
            Assert.Equal(new object[] { "Picture", "Tall", 600, 900 }, new object[] { settings.ImageUrlPropertyName, settings.ImageHeightPropertyName, settings.PopupHeight, settings.PopupWidth });
        }

        [Fact]
        public void Texts()
        {
            // A translation added for a key replaces the built-in English label; keys without one
            // keep English.
            LanguageManager.Instance.AddTranslation("/sellaViaImageMap/popupWidth", "Popup-Breite");
            var page = NewPage();
            var ui = new ImageMapPropertySettingsUI();
            page.Controls.Add(ui);
            ui.LoadSettingsUI(new ImageMapPropertySettings());
            var html = Render(page);

            Assert.Contains(">Popup-Breite</label>", html);
            Assert.Contains(">Popup height</label>", html);
        }

        [Fact]
        public void DefaultLinkOnlyWithoutAreas()
        {
            var map = new ImageMap { ImageUrl = "/a.png", DefaultLinkUrl = "/home", Target = "_blank" };
            Assert.Contains("<area shape=\"default\" coords=\"\" alt=\"\" title=\"\" href=\"/home\" target=\"_blank\">", map.GetHtml());

            // Any area makes the default link drop out.
            map.Areas.Add(new Area { Url = "/p1" });
            Assert.DoesNotContain("/home", map.GetHtml());
        }

        [Fact]
        public void NothingForEmptyImageUrl()
        {
            // Without an image URL, neither GetHtml nor the rendered control outputs anything.
            Assert.Equal(string.Empty, new ImageMap { DefaultLinkUrl = "/home", Areas = NewMap().Areas }.GetHtml("map"));
            Assert.Empty(Setup(NewPage(), new ImageMapProperty(), RenderType.Default).Controls);
        }

        [Fact]
        public void EqualValueNotModified()
        {
            var property = new ImageMapProperty { Value = NewMap() };
            // IsModified is cleared so that only the next assignments count.
            property.IsModified = false;
            // An equal map, even given as its xml string, leaves IsModified false.
            property.Value = NewMap().ToString();
            Assert.False(property.IsModified);

            property.Value = new ImageMap { ImageUrl = "/a.png" };
            Assert.True(property.IsModified);
        }

        [Fact]
        public void InvalidSettingsNotSaved()
        {
            // An empty height and a non-number both fail validation. Then nothing is copied, not
            // even the valid width 800, and the defaults 600 and 745 stay.
            foreach (var height in new[] { "", "12a" })
            {
                var page = NewPage();
                var ui = new ImageMapPropertySettingsUI();
                page.Controls.Add(ui);
                ui.LoadSettingsUI(new ImageMapPropertySettings());
                Find<TextBox>(page, "PopupHeight").Text = height;
                Find<TextBox>(page, "PopupWidth").Text = "800";
                Validate(page);
                var settings = new ImageMapPropertySettings();
                ui.UpdateSettings(settings);
                Assert.Equal(new int?[] { 600, 745 }, new[] { settings.PopupHeight, settings.PopupWidth });
            }
        }

        [Fact]
        public void FallbackText()
        {
            // Keys work with or without a leading slash and fall back to English text.
            Assert.Equal("Cancel", LanguageHelper.Translate("/sellaViaImageMap/cancel"));
            Assert.Equal("OK", LanguageHelper.Translate("sellaViaImageMap/ok"));
        }

        /// <summary>
        /// An earlier provider that knows only /Default.aspx, so the resource provider has one to
        /// hand other paths on to.
        /// </summary>
        private class SiteFiles : VirtualPathProvider
        {
            public override bool FileExists(string virtualPath)
            {
                return virtualPath == "/Default.aspx";
            }
        }

        [Fact]
        public void ResourcePathProviderHandsOtherPathsOn()
        {
            // Sets the application's virtual path to / so hosting can resolve ~ paths outside a
            // web server.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HostingEnvironment.RegisterVirtualPathProvider(new SiteFiles());
            var provider = new ResourcePathProvider("/Util/SellaVia.Lang.xml", "SellaVia.ImageMap.Properties.lang.lang_EN.xml", false);
            // Registered after SiteFiles, so SiteFiles becomes its previous provider.
            HostingEnvironment.RegisterVirtualPathProvider(provider);

            // The resource path matches ignoring case and with ~ resolved.
            Assert.True(provider.FileExists("~/util/sellavia.lang.xml"));
            // Other paths go on to SiteFiles; a path neither provider knows is reported missing,
            // even under /Util.
            Assert.True(provider.FileExists("/Default.aspx"));
            Assert.False(provider.FileExists("/Util/Other.xml"));
            // GetFile serves the resource named by the constructor's second argument.
            using (var reader = new StreamReader(provider.GetFile("/UTIL/SellaVia.Lang.xml").Open()))
            {
                Assert.Contains("<sellaViaImageMap>", reader.ReadToEnd());
            }
        }
    }
}
