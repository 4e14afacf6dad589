using System.IO;
using AjaxUploader.Models;

namespace AjaxUploader.Services
{
    /// <summary>
    /// High-level upload business logic.
    /// </summary>
    public interface IUploadService
    {
        /// <summary>
        /// Upload a single file delivered as one stream (non-chunked).
        /// </summary>
        /// <param name="fileStream">Source stream.</param>
        /// <param name="fileName">Requested filename.</param>
        /// <param name="fileSize">Declared byte count.</param>
        /// <param name="contentType">MIME type.</param>
        UploadResult UploadFile(Stream fileStream, string fileName, long fileSize, string contentType = null);

        /// <summary>
        /// Append one numbered chunk of a resumable upload.
        /// </summary>
        /// <param name="uploadId">Client-generated stable identity for this upload.</param>
        /// <param name="chunkIndex">Zero-based index of this chunk.</param>
        /// <param name="totalChunks">Total number of chunks in the upload.</param>
        /// <param name="fileName">Logical filename (same on every chunk).</param>
        /// <param name="totalFileSize">Declared total byte count.</param>
        /// <param name="chunkStream">Bytes for this chunk.</param>
        UploadResult UploadChunk(string uploadId, int chunkIndex, int totalChunks,
                                 string fileName, long totalFileSize, Stream chunkStream);

        /// <summary>
        /// Finalize a chunked upload by merging every staged chunk into a single
        /// file and returning an <see cref="UploadResult"/>.
        /// </summary>
        UploadResult CompleteChunkedUpload(string uploadId, string fileName, int totalChunks);

        /// <summary>Retrieve metadata for a file by its GUID.</summary>
        UploadedFileInfo GetFileInfo(System.Guid fileGuid);

        /// <summary>Open a readable stream to a stored file.</summary>
        Stream OpenFile(System.Guid fileGuid);

        /// <summary>Delete a stored file and its metadata.</summary>
        void DeleteFile(System.Guid fileGuid);

        /// <summary>Move a file to a new location.</summary>
        void MoveFile(System.Guid fileGuid, string destinationPath);

        /// <summary>Copy a file to a new location.</summary>
        void CopyFile(System.Guid fileGuid, string destinationPath);

        /// <summary>
        /// Validate without saving.
        /// </summary>
        string ValidateFile(string fileName, long fileSize, string contentType = null);
    }
}
