<%@ Page Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="SellaVia" Namespace="SellaVia.ImageMap.Properties" Assembly="SellaVia.ImageMap.Properties" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="EPiServer.Core" %>
<%@ Import Namespace="EPiServer.Core.PropertySettings" %>
<%@ Import Namespace="EPiServer.SpecializedProperties" %>
<%@ Import Namespace="EPiServer.Web.PropertyControls" %>
<%@ Import Namespace="SellaVia.ImageMap.Properties" %>
<script runat="server">
    // The CMS's part for one page in edit mode: its properties (kept in memory while the site runs),
    // each edited by the control its CreatePropertyControl gives, in rows as the CMS's edit page lays them out.
    static readonly ImageMapPropertySettings MapSettings = new ImageMapPropertySettings();
    static readonly HotSpotPropertySettings SpotSettings = new HotSpotPropertySettings();
    static readonly PropertyDataCollection Stored = CreateProperties();

    static PropertyDataCollection CreateProperties()
    {
        var properties = new PropertyDataCollection();
        properties.Add("ImageUrl", new PropertyUrl { Value = "/sample.png" });
        properties.Add("ImageWidth", new PropertyLongString { Value = "400" });
        properties.Add("ImageHeight", new PropertyLongString { Value = "300" });
        properties.Add("ImageMap", new ImageMapProperty(new SellaVia.ImageMap.Properties.ImageMap { ImageUrl = "/sample.png" }) { SettingsContainer = new PropertySettingsContainer() });
        properties.Add("HotSpot", new HotSpotProperty { SettingsContainer = new PropertySettingsContainer() });
        properties["ImageMap"].SettingsContainer.AddSettings(MapSettings);
        properties["HotSpot"].SettingsContainer.AddSettings(SpotSettings);
        return properties;
    }

    readonly List<PropertyDataControl> _controls = new List<PropertyDataControl>();

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        foreach (var name in new[] { "ImageUrl", "ImageWidth", "ImageHeight", "ImageMap", "HotSpot" })
        {
            var control = (PropertyDataControl)PropertyControlClassFactory.Instance.CreatePropertyControl(Stored[name]);
            control.ID = name;
            control.PropertyData = Stored[name];
            control.Properties = Stored;
            control.RenderType = RenderType.Edit;
            Rows.Controls.Add(new LiteralControl("<tr id=\"" + name + "Row\"><th>" + name + "</th><td>"));
            Rows.Controls.Add(control);
            Rows.Controls.Add(new LiteralControl("</td></tr>"));
            _controls.Add(control);
        }
        _controls.ForEach(control => control.SetupControl());
        MapSettingsUI.LoadSettingsUI(MapSettings);
        SpotSettingsUI.LoadSettingsUI(SpotSettings);
    }

    protected void Save_Click(object sender, EventArgs e)
    {
        _controls.ForEach(control => control.ApplyEditChanges());
        MapSettingsUI.UpdateSettings(MapSettings);
        SpotSettingsUI.UpdateSettings(SpotSettings);
        foreach (var control in _controls)
        {
            Result.Controls.Add(new LiteralControl("<dt>" + control.ID + "</dt><dd>" + HttpUtility.HtmlEncode(control.PropertyData.SaveData(Stored)) + "</dd>"));
        }
        var view = (PropertyDataControl)Stored["ImageMap"].CreatePropertyControl();
        view.PropertyData = Stored["ImageMap"];
        view.CssClass = "imageMap";
        Preview.Controls.Add(view);
        view.SetupControl();
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>SellaVia ImageMap example</title>
    <script type="text/javascript" src="/Util/SellaVia.jquery-1.4.4.min.js"></script>
</head>
<body>
    <form id="EditForm" runat="server">
        <table><asp:PlaceHolder ID="Rows" runat="server" /></table>
        <SellaVia:ImageMapPropertySettingsUI ID="MapSettingsUI" runat="server" />
        <SellaVia:HotSpotPropertySettingsUI ID="SpotSettingsUI" runat="server" />
        <asp:Button ID="Save" runat="server" Text="Save" OnClick="Save_Click" />
        <dl id="Stored"><asp:PlaceHolder ID="Result" runat="server" /></dl>
        <asp:PlaceHolder ID="Preview" runat="server" />
    </form>
</body>
</html>
