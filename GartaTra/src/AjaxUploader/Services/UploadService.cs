/*
 * Validates uploads, stores them through the provider from ProviderFactory and marks them
 * persisted. Whole files are checked once and saved under a new GUID. Chunks are checked before
 * and after staging: the declared total first, then the bytes staged so far under a process-wide
 * lock, and the chunk that brings the staged count to totalChunks triggers assembly. Earlier
 * chunks return success with no FileGuid, and every other method passes straight through to the
 * provider.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using AjaxUploader.Models;
using AjaxUploader.Providers;

namespace AjaxUploader.Services
{
    /// <summary>
    /// Upload logic over the storage backend that <see cref="ProviderFactory"/> gives.
    /// A file that passes <see cref="ValidateFile"/> and is stored whole is persisted.
    /// </summary>
    public class UploadService : IUploadService
    {
        /// <summary>
        /// Only letters, digits, underscore and hyphen, so an uploadId cannot add separators or
        /// ".." to the staging path.
        /// </summary>
        private static readonly Regex PlainName = new Regex("^[A-Za-z0-9_-]+$");
        /// <summary>Lets one request at a time store a chunk, count the chunks and assemble them.</summary>
        private static readonly object ChunkLock = new object();
        /// <summary>
        /// Each service instance gets its own provider from the factory.
        /// </summary>
        private readonly IUploaderProvider _provider = ProviderFactory.GetProvider();

        public UploadResult UploadFile(Stream fileStream, string fileName, long fileSize, string contentType = null)
        {
            var error = ValidateFile(fileName, fileSize, contentType);
            if (error != null)
                return UploadResult.Failed(error);

            var guid = Guid.NewGuid();
            _provider.Save(guid, fileName, fileStream, contentType);
            // Marking it persisted keeps the file from Maintain's removal of unpersisted entries.
            return Persisted(guid);
        }

        public UploadResult UploadChunk(string uploadId, int chunkIndex, int totalChunks,
                                        string fileName, long totalFileSize, Stream chunkStream)
        {
            if (!IsPlainName(uploadId))
                return UploadResult.Failed("Invalid upload id.");
            // With totalChunks 3 only indexes 0 to 2 pass; totalChunks 0 or less rejects every
            // index.
            if (chunkIndex < 0 || chunkIndex >= totalChunks)
                return UploadResult.Failed("Invalid chunk index.");
            // The declared total is checked first, before anything is staged.
            var error = ValidateFile(fileName, totalFileSize);
            if (error != null)
                return UploadResult.Failed(error);

            // The lock is static, so it orders chunk handling across all instances in this
            // process.
            lock (ChunkLock)
            {
                _provider.SaveChunk(uploadId, chunkIndex, chunkStream);
                var uploadedLength = _provider.GetUploadedLength(uploadId);
                // Rechecks against bytes actually staged, since chunks can exceed the declared
                // size; a failing upload keeps its staged chunks until Maintain removes them.
                error = ValidateFile(fileName, uploadedLength);
                if (error != null)
                    return UploadResult.Failed(error);
                if (_provider.GetCompletedChunks(uploadId) < totalChunks)
                    return new UploadResult { Success = true, FileName = fileName, FileSize = uploadedLength };
                // Chunks may arrive in any order: with 3 chunks sent as 2, 0, 1, the arrival of 1
                // brings the count to 3 and assembles.
                return CompleteChunkedUpload(uploadId, fileName, totalChunks);
            }
        }

        public UploadResult CompleteChunkedUpload(string uploadId, string fileName, int totalChunks)
        {
            if (!IsPlainName(uploadId))
                return UploadResult.Failed("Invalid upload id.");
            return Persisted(_provider.AssembleChunks(uploadId, fileName, totalChunks));
        }

        public UploadedFileInfo GetFileInfo(Guid fileGuid)
        {
            return _provider.GetInfo(fileGuid);
        }

        public Stream OpenFile(Guid fileGuid)
        {
            return _provider.OpenRead(fileGuid);
        }

        public void DeleteFile(Guid fileGuid)
        {
            _provider.Delete(fileGuid);
        }

        public void MoveFile(Guid fileGuid, string destinationPath)
        {
            _provider.MoveTo(fileGuid, destinationPath);
        }

        public void CopyFile(Guid fileGuid, string destinationPath)
        {
            _provider.CopyTo(fileGuid, destinationPath);
        }

        public string GetFilePath(Guid fileGuid)
        {
            return _provider.GetFilePath(fileGuid);
        }

        public string ValidateFile(string fileName, long fileSize, string contentType = null)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return "A file name is required.";
            // A file exactly at the limit passes: with the 50 MB default, 52428800 bytes passes
            // and 52428801 fails.
            if (fileSize > AjaxUploaderConfig.MaxFileSizeBytes)
                return string.Format("{0} exceeds the maximum file size of {1} bytes.", fileName, AjaxUploaderConfig.MaxFileSizeBytes);
            return null;
        }

        private static bool IsPlainName(string uploadId)
        {
            return uploadId != null && PlainName.IsMatch(uploadId);
        }

        private UploadResult Persisted(Guid guid)
        {
            _provider.Persist(guid);
            var info = _provider.GetInfo(guid);
            return new UploadResult { Success = true, FileGuid = guid, FileName = info.FileName, FileSize = info.FileSize };
        }
    }
}
