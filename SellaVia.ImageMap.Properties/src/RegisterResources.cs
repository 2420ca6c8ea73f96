/*
 * Registers virtual path providers that serve the editor page, the Silverlight package and two
 * scripts under /Util from resources embedded in this assembly; Start is the entry point.
 */
using System.Web;
using System.Web.Hosting;
using EPiServer.PlugIn;

namespace SellaVia.ImageMap.Properties
{
    internal class RegisterResources : PlugInAttribute
    {
        public static void Start()
        {
            RegisterVppResources();
        }

        private static void RegisterVppResources()
        {
            // Registration is skipped when there is no current HTTP context.
            if (HttpContext.Current == null)
                return;
            // This path is the editor URL that HotSpotPropertyControl opens in its popup.
            HostingEnvironment.RegisterVirtualPathProvider(new ResourcePathProvider("/Util/SellaVia.ImageMapEditor.aspx", "SellaVia.ImageMap.Properties.ImageMapEditor.aspx", false));
            HostingEnvironment.RegisterVirtualPathProvider(new ResourcePathProvider("/Util/SellaVia.ImageMap.xap", "SellaVia.ImageMap.Properties.Xap.SellaVia.ImageMap.xap", false));
            HostingEnvironment.RegisterVirtualPathProvider(new ResourcePathProvider("/Util/SellaVia.Silverlight.js", "SellaVia.ImageMap.Properties.javascript.Silverlight.js", false));
            HostingEnvironment.RegisterVirtualPathProvider(new ResourcePathProvider("/Util/SellaVia.jquery-1.4.4.min.js", "SellaVia.ImageMap.Properties.javascript.jquery_1.4.4.min.js", false));
        }
    }
}
