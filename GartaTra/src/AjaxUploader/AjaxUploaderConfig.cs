using System.IO;
using System.Web;
using System.Web.Hosting;

namespace AjaxUploader
{
    /// <summary>
    /// Settings shared by the controls, the upload handler and the file storage.
    /// </summary>
    public static class AjaxUploaderConfig
    {
        private const string HandlerUrl = "~/ajaxuploader.axd";
        private static readonly string Version = typeof(AjaxUploaderConfig).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Folder of the uploaded files; "~/" paths are mapped when hosted. Empty means the default.
        /// </summary>
        public static string TempDirectory { get; set; } = string.Empty;

        /// <summary>
        /// Largest file the upload service accepts, in bytes.
        /// </summary>
        public static long MaxFileSizeBytes { get; set; } = 50L * 1024 * 1024;

        /// <summary>
        /// The physical temp folder, created if missing.
        /// </summary>
        public static string ResolvedTempDirectory
        {
            get
            {
                var directory = TempDirectory;
                if (string.IsNullOrEmpty(directory))
                {
                    // With no folder set, a hosted site uses App_Data under its root; outside
                    // hosting a subfolder of the system temp path is used.
                    directory = HostingEnvironment.IsHosted ? "~/App_Data/AjaxUploaderTemp" : Path.Combine(Path.GetTempPath(), "AjaxUploaderTemp");
                }
                // Only "~/" paths are mapped, and only when hosted. Substring(2) drops the "~/" so
                // the rest is joined under the application root; other paths are used as given.
                if (directory.StartsWith("~/") && HostingEnvironment.IsHosted)
                {
                    directory = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, directory.Substring(2));
                }
                // CreateDirectory does nothing when the folder already exists, so every read of
                // this property can create it again if it has been removed.
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>
        /// The upload handler's URL, absolute for the running site.
        /// </summary>
        public static string ResolvedHandlerUrl
        {
            // Outside hosting the tilde is dropped, so "~/ajaxuploader.axd" becomes
            // "/ajaxuploader.axd".
            get { return HostingEnvironment.IsHosted ? VirtualPathUtility.ToAbsolute(HandlerUrl) : HandlerUrl.Substring(1); }
        }

        /// <summary>
        /// URL of a resource that the handler serves ("css" or "js"), versioned against stale caches.
        /// </summary>
        public static string VersionedResourceUrl(string handlerUrl, string resource)
        {
            // For example "/ajaxuploader.axd" and "js" give "/ajaxuploader.axd/js?v=" plus the
            // assembly version, so a new build gets a new URL.
            return handlerUrl + "/" + resource + "?v=" + Version;
        }
    }
}
