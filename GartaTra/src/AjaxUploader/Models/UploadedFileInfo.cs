using System;

namespace AjaxUploader.Models {
  /// <summary>
  /// Metadata of a stored upload, kept beside the file as JSON.
  /// </summary>
  public class UploadedFileInfo {
    public Guid Guid { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string ContentType { get; set; }
    /// <summary>
    /// Name of the data file in the temp folder, e.g. "{guid}.dat".
    /// </summary>
    public string RelativePath { get; set; }
    /// <summary>
    /// Set by Persist. Once expired, Maintain deletes files where this is false.
    /// </summary>
    public bool IsPersisted { get; set; }
  }
}
