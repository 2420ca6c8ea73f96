/*
 * Represents one virtual file whose content comes from an embedded manifest resource or, when the
 * flag is set, from a file on disk.
 */
using System.IO;
using System.Reflection;
using System.Web.Hosting;

namespace SellaVia.ImageMap.Properties
{
    internal class ResourceVirtualFile : VirtualFile
    {
        private readonly string _resourceName;
        private readonly bool _physicalResource;

        public ResourceVirtualFile(string virtualPath, string resourceName, bool physicalResource)
            : base(virtualPath)
        {
            _resourceName = resourceName;
            _physicalResource = physicalResource;
        }

        public override Stream Open()
        {
            // With the flag set, the resource name is used as a file path; otherwise a name with
            // no matching embedded resource makes GetManifestResourceStream return null.
            if (_physicalResource)
                return File.OpenRead(_resourceName);
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(_resourceName);
        }
    }
}
