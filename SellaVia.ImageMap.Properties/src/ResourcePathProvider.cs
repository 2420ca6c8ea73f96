/*
 * Virtual path provider that answers one configured virtual path with a ResourceVirtualFile built
 * from the given resource name and flag. Every other path goes to the previous provider in the
 * chain.
 */
using System;
using System.Web;
using System.Web.Hosting;

namespace SellaVia.ImageMap.Properties
{
    public class ResourcePathProvider : VirtualPathProvider
    {
        private readonly string _virtualPath;
        private readonly string _resourceName;
        private readonly bool _physicalResource;

        public ResourcePathProvider(string virtualPath, string resourceName, bool physicalResource)
        {
            _virtualPath = virtualPath;
            _resourceName = resourceName;
            _physicalResource = physicalResource;
        }

        private bool IsResourcePath(string virtualPath)
        {
            // Paths match after conversion to app-relative form, ignoring case, so in an
            // application at the site root "/Util/Editor.aspx" and "~/util/editor.aspx" count as
            // the same path.
            return string.Equals(VirtualPathUtility.ToAppRelative(virtualPath), VirtualPathUtility.ToAppRelative(_virtualPath), StringComparison.OrdinalIgnoreCase);
        }

        public override bool FileExists(string virtualPath)
        {
            return IsResourcePath(virtualPath) || Previous.FileExists(virtualPath);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            return IsResourcePath(virtualPath) ? new ResourceVirtualFile(virtualPath, _resourceName, _physicalResource) : Previous.GetFile(virtualPath);
        }
    }
}
