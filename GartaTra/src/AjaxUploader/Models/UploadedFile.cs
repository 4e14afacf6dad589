using System;
using System.IO;

namespace AjaxUploader.Models {
  /// <summary>
  /// Thin view over an UploadedFileInfo. Each operation creates a new UploadService and addresses
  /// the temp file only by its Guid.
  /// </summary>
  public class UploadedFile {
    internal UploadedFile(UploadedFileInfo info) {
      _info = info;
    }

    private readonly UploadedFileInfo _info;

    public Guid FileGuid { get { return _info.Guid; } }
    public string FileName { get { return _info.FileName; } }
    public long FileSize { get { return _info.FileSize; } }
    public string ContentType { get { return _info.ContentType; } }
    public string RelativePath { get { return _info.RelativePath; } }

    public Stream OpenStream() {
      return new Services.UploadService().OpenFile(_info.Guid);
    }

    /// <summary>
    /// Copies the temp file to a destination path.
    /// </summary>
    public void CopyTo(string destinationPath) {
      new Services.UploadService().CopyFile(_info.Guid, destinationPath);
    }

    /// <summary>
    /// Moves the temp file to a destination path.
    /// </summary>
    public void MoveTo(string destinationPath) {
      new Services.UploadService().MoveFile(_info.Guid, destinationPath);
    }

    /// <summary>
    /// Gets the path of the temporary file on disk.
    /// Useful for third-party libraries that require a file path.
    /// </summary>
    public string GetTempFilePath() {
      return new Services.UploadService().GetFilePath(_info.Guid);
    }
  }
}
