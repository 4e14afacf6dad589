/*
 * Data shapes for a Google Cloud Storage resumable upload. Create returns an UploadId, session URI
 * and object name. Each sign request asks for a URL covering one byte range of that session.
 * Complete and abort refer back to the same UploadId and session URI. GcsSignerOptions collects
 * the bucket, service account and key settings, and Gcs.Signer is the static slot that holds a
 * signer.
 */
using System;
using AjaxUploader.Models;

namespace AjaxUploader.Providers {
  public class GcsCreateRequest {
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string ContentType { get; set; }
  }

  public class GcsCreateResult {
    public string UploadId { get; set; }
    public string SessionUri { get; set; }
    public string ObjectName { get; set; }
  }

  public class GcsSignRequest {
    public string UploadId { get; set; }
    public string SessionUri { get; set; }
    public string ObjectName { get; set; }
    /// <summary>
    /// Offset and Length describe the byte range that the requested URL covers.
    /// </summary>
    public long Offset { get; set; }
    public long Length { get; set; }
  }

  public class GcsSignResult {
    public string Url { get; set; }
  }

  public class GcsCompleteRequest {
    public string UploadId { get; set; }
    public string SessionUri { get; set; }
    public string ObjectName { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string ContentType { get; set; }
  }

  public class GcsCompleteResult {
    public Guid FileGuid { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string Location { get; set; }
  }

  public class GcsAbortRequest {
    public string UploadId { get; set; }
    public string SessionUri { get; set; }
  }

  public class GcsSignerOptions {
    public string BucketName { get; set; }
    /// <summary>
    /// The key can be given as a file path or inline PEM text, which are the two properties below.
    /// </summary>
    public string ServiceAccountEmail { get; set; }
    /// <summary>Path to the PEM private key for the service account.</summary>
    public string ServiceAccountKeyPemPath { get; set; }
    /// <summary>Inline PEM private key content (alternative to path).</summary>
    public string ServiceAccountKeyPem { get; set; }
    /// <summary>Optional object-key prefix.</summary>
    public string ObjectPrefix { get; set; }
    /// <summary>Validity window for each signed URL. Default 15 minutes.</summary>
    public int SignedUrlMinutes { get; set; } = 15;
  }

  /// <summary>
  /// Static, so one signer is shared by every request in the process; it stays null until assigned.
  /// </summary>
  public static class Gcs {
    /// <summary>
    /// Developer-supplied signer for Google Cloud Storage resumable-upload signing.
    /// </summary>
    public static IGcsSigner Signer { get; set; }
  }
}
