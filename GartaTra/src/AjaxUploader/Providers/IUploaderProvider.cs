using System;
using System.IO;
using AjaxUploader.Models;

namespace AjaxUploader.Providers
{
    /// <summary>
    /// Unified storage backend abstraction.
    /// </summary>
    public interface IUploaderProvider
    {
        /// <summary>Store a complete file under the given GUID.</summary>
        void Save(Guid guid, string fileName, Stream stream, string contentType = null);

        /// <summary>
        /// Append bytes to an existing or new file. Used during chunked uploads.
        /// </summary>
        void Append(Guid guid, string fileName, Stream stream, string contentType = null);

        /// <summary>Retrieve metadata for a file by GUID.</summary>
        UploadedFileInfo GetInfo(Guid guid);

        /// <summary>Open a readable stream to the file content.</summary>
        Stream OpenRead(Guid guid);

        /// <summary>Permanently delete the file and its metadata.</summary>
        void Delete(Guid guid);

        /// <summary>
        /// Move a file from its temporary storage into permanent storage.
        /// </summary>
        void Persist(Guid guid);

        /// <summary>
        /// Garbage-collect expired temporary files and their metadata.
        /// </summary>
        void Maintain();

        /// <summary>Return the path to the file on the local filesystem, if available.</summary>
        string GetFilePath(Guid guid);

        /// <summary>Move the file to an arbitrary destination path.</summary>
        void MoveTo(Guid guid, string destinationPath);

        /// <summary>Copy the file to an arbitrary destination path.</summary>
        void CopyTo(Guid guid, string destinationPath);

        // ── Chunk staging ─────────────────────────────────────────
        /// <summary>
        /// Write a numbered chunk into the upload's staging area.
        /// </summary>
        void SaveChunk(string uploadId, int chunkIndex, Stream stream);

        /// <summary>
        /// Merge all staged chunks for <paramref name="uploadId"/> into a single
        /// file and return the <see cref="Guid"/> for the assembled file.
        /// </summary>
        Guid AssembleChunks(string uploadId, string fileName, int totalChunks);

        /// <summary>Total bytes received for <paramref name="uploadId"/> so far.</summary>
        long GetUploadedLength(string uploadId);

        /// <summary>
        /// Number of chunks staged so far for uploadId through SaveChunk. GetUploadedLength reports
        /// bytes and this reports chunks, so a caller can compare it with the totalChunks it will
        /// pass to AssembleChunks before merging. Like the other staging members, it is keyed by
        /// the client's uploadId string, not by the Guid that AssembleChunks later returns.
        /// </summary>
        int GetCompletedChunks(string uploadId);
    }
}
