<%@ Page Language="C#" AutoEventWireup="false" Inherits="SellaVia.ImageMap.Properties.ImageMapEditor" LinePragmas="false" %>
<%@ Import Namespace="SellaVia.ImageMap.Properties" %>
<!DOCTYPE html>
<html>
<head>
    <title><%= LanguageHelper.Translate("/sellaViaImageMap/imageMapEditor") %></title>
    <script type="text/javascript" src="/Util/SellaVia.jquery-1.4.4.min.js"></script>
    <script type="text/javascript" src="/Util/SellaVia.Silverlight.js"></script>
    <script type="text/javascript">
        function PickUrl() {
            $('#<%= PickerId %>_ctl00').val($('#CurrentUrl').val());
            $('#urlPicker').show();
        }
        function UrlPicked() {
            document.getElementById('silverlightControl').Content.MainPage.UrlChanged($('#Index').val(), $('#<%= PickerId %>_ctl00').val());
            $('#urlPicker').hide();
        }
        function ShowInfoBox() {
            $('#imageMapPreview').show();
        }
        function CloseWindow() {
            window.close();
        }
        $(function () {
            if (!Silverlight.isInstalled('4.0')) {
                $('#silverlightMissing').show();
            }
        });
    </script>
</head>
<body>
    <form id="EditorForm" runat="server">
        <asp:PlaceHolder ID="InvalidDataPlaceHolder" runat="server">
            <p><%= LanguageHelper.Translate("/sellaViaImageMap/invalidData") %></p>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="SilverlightPlaceHolder" runat="server">
            <div id="content">
                <object id="silverlightControl" data="data:application/x-silverlight-2," type="application/x-silverlight-2" width="100%" height="100%">
                    <param name="source" value="/Util/SellaVia.ImageMap.xap" />
                    <param name="initParams" value="ImageUrl=<%= HttpUtility.UrlEncode(ImageUrl) %>,Width=<%= HttpUtility.UrlEncode(Width) %>,Height=<%= HttpUtility.UrlEncode(Height) %>,AltText=<%= HttpUtility.UrlEncode(AltText) %>,DefaultLinkUrl=<%= HttpUtility.UrlEncode(DefaultLinkUrl) %>,XmlValueId=<%= HttpUtility.UrlEncode(XmlValueId) %>,InfoBoxId=<%= HttpUtility.UrlEncode(InfoBoxId) %>,Mode=<%= HttpUtility.UrlEncode(Mode) %>" />
                    <param name="minRuntimeVersion" value="4.0.50826.0" />
                </object>
            </div>
            <p id="silverlightMissing" style="display:none"><%= LanguageHelper.Translate("/sellaViaImageMap/silverlightMissing") %></p>
            <input type="hidden" id="CurrentUrl" />
            <input type="hidden" id="Index" />
            <input type="hidden" id="LeftText" value="<%= LanguageHelper.Translate("/sellaViaImageMap/left") %>" />
            <input type="hidden" id="TopText" value="<%= LanguageHelper.Translate("/sellaViaImageMap/top") %>" />
            <div id="urlPicker" style="display:none">
                <p><%= LanguageHelper.Translate("/sellaViaImageMap/pickUrl") %></p>
                <asp:PlaceHolder ID="UrlPickerPlaceHolder" runat="server" />
                <input type="button" value="<%= LanguageHelper.Translate("/sellaViaImageMap/ok") %>" onclick="UrlPicked()" />
                <input type="button" value="<%= LanguageHelper.Translate("/sellaViaImageMap/cancel") %>" onclick="$('#urlPicker').hide()" />
            </div>
            <div id="imageMapPreview" style="display:none"></div>
        </asp:PlaceHolder>
    </form>
</body>
</html>
