/*
 * Stores uploads on the local disk under the configured temp folder. Save and Append stream into
 * the data file and then rewrite the metadata, so the stored size always matches the file length
 * on disk; Persist sets a flag in that metadata, which Maintain reads when deciding what to
 * remove. Chunks are staged one file per index, and AssembleChunks appends them in index order
 * into a new GUID, then deletes the staging folder. Every path is recomputed from
 * ResolvedTempDirectory, which creates the folder on each access.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using AjaxUploader.Models;

namespace AjaxUploader.Providers
{
    /// <summary>
    /// Keeps uploads in the temp folder: the data as "{guid}.dat", its metadata as JSON in
    /// "{guid}.meta", and the staged chunks of an upload in "chunks/{uploadId}/{index}".
    /// </summary>
    public class FileSystemProvider : IUploaderProvider
    {
        /// <summary>Age after which unpersisted files and chunk staging are removed.</summary>
        private static readonly TimeSpan Expiry = TimeSpan.FromHours(1);
        /// <summary>
        /// One serializer for all metadata reads and writes.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        private static string ChunkRoot
        {
            get { return Path.Combine(AjaxUploaderConfig.ResolvedTempDirectory, "chunks"); }
        }

        public void Save(Guid guid, string fileName, Stream stream, string contentType = null)
        {
            // Create truncates any existing data and starts fresh metadata with IsPersisted false.
            Write(guid, fileName, stream, contentType, FileMode.Create);
        }

        public void Append(Guid guid, string fileName, Stream stream, string contentType = null)
        {
            // Append creates the data file if it is missing and keeps the existing metadata when
            // there is some.
            Write(guid, fileName, stream, contentType, FileMode.Append);
        }

        public UploadedFileInfo GetInfo(Guid guid)
        {
            var metaPath = GetMetaPath(guid);
            // Both files must exist, so an entry with only one of its two files reads as absent.
            if (!File.Exists(metaPath) || !File.Exists(GetFilePath(guid)))
                return null;
            return Json.Deserialize<UploadedFileInfo>(File.ReadAllText(metaPath));
        }

        public Stream OpenRead(Guid guid)
        {
            // Opens with FileShare.Read so several readers can share the file; the caller disposes
            // the stream.
            return new FileStream(GetFilePath(guid), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public void Delete(Guid guid)
        {
            // File.Delete does not throw on a missing file, so deleting an absent or half-removed
            // entry succeeds.
            File.Delete(GetFilePath(guid));
            File.Delete(GetMetaPath(guid));
        }

        public void Persist(Guid guid)
        {
            // Unknown GUIDs are ignored; rewriting the metadata also refreshes its write time.
            var info = GetInfo(guid);
            if (info == null)
                return;
            info.IsPersisted = true;
            SaveInfo(info);
        }

        public void Maintain()
        {
            // At 12:00 UTC the cutoff is 11:00, so metadata last written at 10:59 is old enough
            // and at 11:01 is not.
            var cutoff = DateTime.UtcNow - Expiry;
            foreach (var metaPath in Directory.GetFiles(AjaxUploaderConfig.ResolvedTempDirectory, "*.meta"))
            {
                Guid guid;
                // File names that are not GUIDs and metadata newer than the cutoff are skipped.
                if (!Guid.TryParse(Path.GetFileNameWithoutExtension(metaPath), out guid) || File.GetLastWriteTimeUtc(metaPath) > cutoff)
                    continue;
                var info = GetInfo(guid);
                // Persisted entries are kept at any age; unpersisted ones, and entries missing
                // their data file, are removed.
                if (info == null || !info.IsPersisted)
                    Delete(guid);
            }

            if (!Directory.Exists(ChunkRoot))
                return;
            foreach (var directory in Directory.GetDirectories(ChunkRoot))
            {
                // A staging folder whose write time, which moves when a chunk file is added, is an
                // hour or more old is removed with its contents.
                if (Directory.GetLastWriteTimeUtc(directory) <= cutoff)
                    Directory.Delete(directory, true);
            }
        }

        public string GetFilePath(Guid guid)
        {
            return Path.Combine(AjaxUploaderConfig.ResolvedTempDirectory, guid.ToString() + ".dat");
        }

        public void MoveTo(Guid guid, string destinationPath)
        {
            // Copy first, then delete, so the stored file is removed only once the copy has
            // succeeded.
            CopyTo(guid, destinationPath);
            Delete(guid);
        }

        public void CopyTo(Guid guid, string destinationPath)
        {
            // An existing file at the destination is overwritten.
            File.Copy(GetFilePath(guid), destinationPath, true);
        }

        public void SaveChunk(string uploadId, int chunkIndex, Stream stream)
        {
            // CreateDirectory does nothing if the folder exists, and File.Create overwrites a
            // re-sent index, so a repeated chunk leaves one file.
            Directory.CreateDirectory(Path.Combine(ChunkRoot, uploadId));
            using (var file = File.Create(GetChunkPath(uploadId, chunkIndex)))
            {
                stream.CopyTo(file);
            }
        }

        public Guid AssembleChunks(string uploadId, string fileName, int totalChunks)
        {
            // Each assembly gets a fresh GUID, so assembling the same upload twice would make two
            // entries.
            var guid = Guid.NewGuid();
            for (var chunkIndex = 0; chunkIndex < totalChunks; chunkIndex++)
            {
                // Indexes are read 0 to totalChunks - 1; a missing index throws here, before the
                // staging folder is deleted.
                using (var chunk = File.OpenRead(GetChunkPath(uploadId, chunkIndex)))
                {
                    // Chunks are appended without a content type, so the metadata keeps none.
                    Append(guid, fileName, chunk);
                }
            }
            Directory.Delete(Path.Combine(ChunkRoot, uploadId), true);
            return guid;
        }

        public long GetUploadedLength(string uploadId)
        {
            var directory = new DirectoryInfo(Path.Combine(ChunkRoot, uploadId));
            // Sums the staged chunk sizes, e.g. chunks of 4 and 3 bytes give 7; no folder gives 0.
            return directory.Exists ? directory.GetFiles().Sum(file => file.Length) : 0;
        }

        public int GetCompletedChunks(string uploadId)
        {
            var directory = Path.Combine(ChunkRoot, uploadId);
            // Counts staged files, so a re-sent index is counted once.
            return Directory.Exists(directory) ? Directory.GetFiles(directory).Length : 0;
        }

        private void Write(Guid guid, string fileName, Stream stream, string contentType, FileMode mode)
        {
            var path = GetFilePath(guid);
            using (var file = new FileStream(path, mode, FileAccess.Write))
            {
                stream.CopyTo(file);
            }
            // Reusing the metadata on append keeps ContentType and IsPersisted from earlier
            // writes.
            var info = (mode == FileMode.Append ? GetInfo(guid) : null)
                ?? new UploadedFileInfo { Guid = guid, RelativePath = Path.GetFileName(path) };
            info.FileName = fileName;
            info.FileSize = new FileInfo(path).Length;
            // A null content type keeps the stored one.
            info.ContentType = contentType ?? info.ContentType;
            SaveInfo(info);
        }

        private void SaveInfo(UploadedFileInfo info)
        {
            File.WriteAllText(GetMetaPath(info.Guid), Json.Serialize(info));
        }

        private string GetMetaPath(Guid guid)
        {
            // Swaps ".dat" for ".meta" on the same GUID path.
            return Path.ChangeExtension(GetFilePath(guid), ".meta");
        }

        private static string GetChunkPath(string uploadId, int chunkIndex)
        {
            // Invariant culture keeps index names plain digits such as "0", "1" and "2".
            return Path.Combine(ChunkRoot, uploadId, chunkIndex.ToString(CultureInfo.InvariantCulture));
        }
    }
}
