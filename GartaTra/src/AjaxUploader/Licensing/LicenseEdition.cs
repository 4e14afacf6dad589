namespace AjaxUploader.Licensing
{
    /// <summary>
    /// Represents the license edition derived from a license key.
    /// </summary>
    public enum LicenseEdition
    {
        /// <summary>No license key provided.</summary>
        Unlicensed = 0,

        /// <summary>Trial edition.</summary>
        Trial = 1,

        /// <summary>Domain-licensed edition.</summary>
        Domain = 2,

        /// <summary>IP-licensed edition.</summary>
        Ip = 3,

        /// <summary>Developer edition.</summary>
        Developer = 4,

        /// <summary>Enterprise edition.</summary>
        Enterprise = 5,
    }
}
