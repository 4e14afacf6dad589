/*
 * Decides whether loaded license data applies to the running site. It first checks the product
 * version against a constant or a leading "5", then branches on the license type code to check
 * expiry, the request host or the server's local address. Without an HttpContext the site is taken
 * to be localhost, which passes the host checks of the domain and IP types. Every outcome is a
 * LicenseValidationResult that carries either an edition or a message.
 */
using System;
using System.Web;

namespace AjaxUploader.Licensing
{
    internal static class LicenseValidator
    {
        private const string ProductVersionV5 = "510652";

        public static LicenseValidationResult Validate(LicenseData license, HttpContext httpContext)
        {
            // The version check comes first, so a wrong version is reported whatever the type
            // code.
            if (!IsCompatibleProductVersion(license.ProductVersion))
            {
                return LicenseValidationResult.Invalid(
                    string.Format("License file is for a different product version. License version: {0}. Expected: AjaxUploader 5.x.", license.ProductVersion));
            }

            var runningHost = GetRunningHost(httpContext);
            var runningIp = GetRunningIp(httpContext);

            switch (license.LicenseType)
            {
                case "0": // Trial
                    // A trial must be both unexpired and served from a localhost host.
                    if (license.ExpiresDate <= DateTime.Now)
                        return LicenseValidationResult.Invalid("Trial license has expired.");
                    if (!IsLocalhost(runningHost))
                        return LicenseValidationResult.Invalid("Trial license is valid for localhost only.");
                    return LicenseValidationResult.Valid(LicenseEdition.Trial);

                case "1": // Domain
                    // Matches when the request's base domain appears anywhere in RemoteHost, so
                    // for "shop.example.com" a RemoteHost of "example.com;other.org" passes.
                    if (IsLocalhost(runningHost) || license.RemoteHost.Contains(GetHostBase(runningHost)))
                        return LicenseValidationResult.Valid(LicenseEdition.Domain);
                    return LicenseValidationResult.Invalid(
                        string.Format("Domain license does not match the current domain ({0}).", runningHost));

                case "2": // IP
                    // Compares against the server's own LOCAL_ADDR, not the client's address, by
                    // substring within RemoteAddress.
                    if (IsLocalhost(runningHost) || license.RemoteAddress.Contains(runningIp))
                        return LicenseValidationResult.Valid(LicenseEdition.Ip);
                    return LicenseValidationResult.Invalid(
                        string.Format("IP license does not match the current server IP ({0}).", runningIp));

                case "3": // Domain, exact match
                    // Requires the base domain to equal the trimmed RemoteHost ignoring case, so
                    // only one domain fits.
                    if (IsLocalhost(runningHost) || string.Equals(GetHostBase(runningHost), license.RemoteHost.Trim(), StringComparison.OrdinalIgnoreCase))
                        return LicenseValidationResult.Valid(LicenseEdition.Domain);
                    return LicenseValidationResult.Invalid(
                        string.Format("License does not match the current domain ({0}).", runningHost));

                case "4": // Developer
                    // Expiry is enforced only when its year is 2000 or later; an earlier date,
                    // such as an unset DateTime, means the license never expires.
                    if (license.ExpiresDate.Year >= 2000 && license.ExpiresDate <= DateTime.Now)
                        return LicenseValidationResult.Invalid("Developer license has expired.");
                    return LicenseValidationResult.Valid(LicenseEdition.Developer);

                case "5": // Enterprise
                    return LicenseValidationResult.Valid(LicenseEdition.Enterprise);

                default:
                    return LicenseValidationResult.Invalid(
                        string.Format("Unknown license type: {0}", license.LicenseType));
            }
        }

        private static string GetRunningHost(HttpContext httpContext)
        {
            if (httpContext == null) return "localhost";
            // Uri.Host carries no port, and it is lower-cased so later comparisons are
            // case-insensitive.
            return httpContext.Request.Url.Host.ToLowerInvariant();
        }

        private static string GetRunningIp(HttpContext httpContext)
        {
            if (httpContext == null) return "127.0.0.1";
            return httpContext.Request.ServerVariables["LOCAL_ADDR"] ?? "127.0.0.1";
        }

        private static bool IsLocalhost(string host)
        {
            // Only these three literal forms count as local.
            return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || host == "127.0.0.1"
                || host == "::1";
        }

        private static bool IsCompatibleProductVersion(string productVersion)
        {
            if (string.IsNullOrWhiteSpace(productVersion))
                return false;

            productVersion = productVersion.Trim();
            if (string.Equals(productVersion, ProductVersionV5, StringComparison.OrdinalIgnoreCase))
                return true;

            // For example "5.2" is accepted and "4.9" is rejected.
            return productVersion.StartsWith("5", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Extract the registrable domain (eTLD+1 equivalent).
        /// Handles multi-level TLDs like .com.au.
        /// </summary>
        internal static string GetHostBase(string host)
        {
            host = host.ToLowerInvariant();
            var parts = host.Split('.');
            if (parts.Length < 3)
                return host;

            // Common two-level TLDs
            string[] twoLevelTlds = { "com", "net", "gov", "edu", "org", "biz", "name", "info", "cc", "tv" };
            foreach (var tld in twoLevelTlds)
            {
                if (host.EndsWith("." + tld))
                    return parts[parts.Length - 2] + "." + tld;
                if (parts[parts.Length - 2] == tld)
                    return parts[parts.Length - 3] + "." + tld + "." + parts[parts.Length - 1];
            }

            // www prefix
            if (host.StartsWith("www."))
                return host.Substring(4);

            return host;
        }
    }
}
