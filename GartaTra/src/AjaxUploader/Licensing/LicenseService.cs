using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace AjaxUploader.Licensing
{
    /// <summary>
    /// Reads the licence file (AjaxUploader.lic in the site's bin folder, or beside the
    /// application when not hosted) and validates it against the current request.
    /// </summary>
    public static class LicenseService
    {
        private static string LicenseFilePath
        {
            get
            {
                var directory = HostingEnvironment.IsHosted ? HttpRuntime.BinDirectory : AppDomain.CurrentDomain.BaseDirectory;
                return Path.Combine(directory, "AjaxUploader.lic");
            }
        }

        public static bool IsLicensed()
        {
            // The file is read and validated on every call. A null license counts as unlicensed,
            // and the current request is null outside a request.
            var license = LicenseReader.ReadFromFile(LicenseFilePath);
            return license != null && LicenseValidator.Validate(license, HttpContext.Current).IsValid;
        }
    }
}
