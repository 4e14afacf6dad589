/*
 * Request and result shapes for S3 multipart uploads. Create returns an UploadId and Key. Sign
 * asks for URLs for a set of part numbers and gets back a string-keyed dictionary. Complete sends
 * each part's number and ETag, and list-parts reports the stored parts with their sizes. S3ETag
 * reduces ETag strings to a bare form.
 */
using System;
using System.Collections.Generic;
using AjaxUploader.Models;

namespace AjaxUploader.Providers {
  public class S3CreateRequest {
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string ContentType { get; set; }
  }

  public class S3CreateResult {
    public string UploadId { get; set; }
    public string Key { get; set; }
  }

  public class S3SignRequest {
    public string UploadId { get; set; }
    public string Key { get; set; }
    public int[] PartNumbers { get; set; }
  }

  public class S3SignResult {
    public Dictionary<string, string> Urls { get; set; }
  }

  public class S3CompleteRequest {
    public string UploadId { get; set; }
    public string Key { get; set; }
    public List<S3Part> Parts { get; set; }
  }

  public class S3CompleteResult {
    public Guid FileGuid { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string Location { get; set; }
  }

  public class S3Part {
    public int PartNumber { get; set; }
    public string ETag { get; set; }
  }

  public class S3AbortRequest {
    public string UploadId { get; set; }
    public string Key { get; set; }
  }

  /// <summary>
  /// Helpers for normalizing S3-reported ETag values. An entity tag may be carried as a
  /// weak tag prefixed with W/ and may be quoted. ETags are returned in their unquoted,
  /// weak-flag-stripped form.
  /// </summary>
  public static class S3ETag {
    public static string Normalize(string eTag) {
      // Null, empty or whitespace-only input gives an empty string, never null.
      if (string.IsNullOrEmpty(eTag)) return string.Empty;
      var trimmed = eTag.Trim();
      if (trimmed.Length == 0) return string.Empty;

      // Requiring a length above 2 keeps a bare W/ from being stripped to nothing. For example,
      // W/"abc" becomes "abc" and then abc, while a value that is just W/ is returned unchanged.
      if (trimmed.Length > 2 && (trimmed[0] == 'W' || trimmed[0] == 'w') && trimmed[1] == '/') {
        trimmed = trimmed.Substring(2).Trim();
      }
      // Trim removes every leading and trailing quote, so ""x"" also becomes x.
      return trimmed.Trim('"');
    }
  }

  public class S3ListPartsRequest {
    public string UploadId { get; set; }
    public string Key { get; set; }
  }

  public class S3ListPartsResult {
    /// <summary>
    /// Parts starts as an empty list, so it is null only if a caller sets it to null.
    /// </summary>
    public S3ListPartsResult() {
      Parts = new List<S3StoredPart>();
    }

    public List<S3StoredPart> Parts { get; set; }
  }

  public class S3StoredPart {
    public int PartNumber { get; set; }
    public long Size { get; set; }
    public string ETag { get; set; }
  }
}
