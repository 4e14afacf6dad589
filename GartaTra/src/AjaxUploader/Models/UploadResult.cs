using System;

namespace AjaxUploader.Models {
  /// <summary>
  /// Outcome of an upload; a chunk that does not complete its file has no FileGuid yet.
  /// </summary>
  public class UploadResult {
    /// <summary>
    /// The handler maps Success to status 200 or 400.
    /// </summary>
    public bool Success { get; set; }
    public Guid? FileGuid { get; set; }
    public string FileName { get; set; }
    public long FileSize { get; set; }
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Leaves FileGuid null and FileSize zero.
    /// </summary>
    internal static UploadResult Failed(string errorMessage) {
      return new UploadResult { Success = false, ErrorMessage = errorMessage };
    }
  }
}
