/*
 * Request and result shapes for creating, completing and aborting Azure blob uploads, plus a
 * static slot holding the signer. Create yields an UploadId and a block-ID prefix, complete
 * returns that UploadId with the count of blocks sent, and abort needs only the UploadId.
 */
using System;
using AjaxUploader.Models;

namespace AjaxUploader.Providers {
  public class AzureCreateRequest {
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string ContentType { get; set; }
  }

  public class AzureCreateResult {
    public string UploadId { get; set; }
    public string BlobUrl { get; set; }
    public string BlockIdPrefix { get; set; }
  }

  public class AzureCompleteRequest {
    public string UploadId { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string ContentType { get; set; }
    public int BlockCount { get; set; }
  }

  public class AzureCompleteResult {
    public Guid FileGuid { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string Location { get; set; }
  }

  public class AzureAbortRequest {
    public string UploadId { get; set; }
  }

  public static class Azure {
    /// <summary>
    /// Static, so one signer is shared by every caller in the process and stays null until
    /// assigned.
    /// </summary>
    public static IAzureSigner Signer { get; set; }
  }
}
