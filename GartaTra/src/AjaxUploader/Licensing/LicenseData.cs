/*
 * Holds the fields of one decoded license; LicenseReader fills it from a verified, decrypted
 * license string and sets IsValid to true.
 */
using System;

namespace AjaxUploader.Licensing {
  internal class LicenseData {
    public string Country { get; set; }
    public string Locale { get; set; }
    public string Organization { get; set; }
    public string OrderId { get; set; }
    public string ProductId { get; set; }
    public string ProductVersion { get; set; }
    public string LicenseType { get; set; }
    public string RemoteHost { get; set; }
    public string RemoteAddress { get; set; }
    public DateTime ExpiresDate { get; set; }
    public bool IsValid { get; set; }
    public string InvalidReason { get; set; }

    /// <summary>
    /// Every string property starts empty rather than null. ExpiresDate, IsValid and InvalidReason
    /// keep their type defaults of minimum DateTime, false and null.
    /// </summary>
    public LicenseData() {
      Country = "";
      Locale = "";
      Organization = "";
      OrderId = "";
      ProductId = "";
      ProductVersion = "";
      LicenseType = "";
      RemoteHost = "";
      RemoteAddress = "";
    }
  }
}
