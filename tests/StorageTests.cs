/*
 * Exercises file storage end to end in the shared temp folder. UploadService stores files,
 * assembles chunks and validates input. UploaderProvider and UploaderFileSystemProvider must read
 * and change those same files and their .meta sidecars. Maintain and TempFileCleanupService must
 * remove aged unpersisted files and stale chunk folders, and Age fakes that age by backdating the
 * sidecars. S3ETagTests checks entity-tag normalization separately.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AjaxUploader.Models;
using AjaxUploader.Providers;
using AjaxUploader.Services;
using GartaTra;
using Xunit;

namespace AjaxUploader.Tests
{
    public class StorageTests : StorageTestBase
    {
        private readonly UploadService _service = new UploadService();

        [Fact]
        public void UploadedFileReadsBackThroughTheLegacyProvider()
        {
            var guid = Upload("notes.txt", "hello world");
            var provider = new UploaderProvider();

            // A file uploaded through UploadService comes back persisted. The 11 is the byte
            // length of "hello world".
            Assert.True(provider.GetInfo(guid, out var name, out var size, out var persisted));
            Assert.Equal(("notes.txt", 11, true), (name, size, persisted));
            Assert.Equal("hello world", Read(provider.OpenStream(guid)));

            var copy = NewPath();
            provider.CopyTo(guid, copy);
            Assert.Equal("hello world", File.ReadAllText(copy));

            var moved = NewPath();
            provider.MoveTo(guid, moved);
            Assert.Equal("hello world", File.ReadAllText(moved));
            // After MoveTo no stored file remains for the guid.
            Assert.False(provider.Exists(guid));

            var deleted = Upload("gone.txt", "x");
            provider.Delete(deleted);
            Assert.Null(_service.GetFileInfo(deleted));
        }

        [Fact]
        public void MetadataWrittenByTheLegacyProviderIsWhatGetInfoReads()
        {
            var guid = Upload("draft.txt", "0123456789");
            var provider = new UploaderFileSystemProvider();

            // Provider changes must show up through GetFileInfo and OpenFile. After UnPersist,
            // TrimToLength 4 and Rename, the record reads final.txt, 4 bytes, not persisted, with
            // content "0123".
            provider.UnPersist(guid);
            provider.TrimToLength(guid, 4);
            provider.Rename(guid, "final.txt");

            var info = _service.GetFileInfo(guid);
            Assert.Equal(("final.txt", 4L, false), (info.FileName, info.FileSize, info.IsPersisted));
            Assert.Equal("0123", Read(_service.OpenFile(guid)));
        }

        [Fact]
        public void ChunksAreAssembledInOrderOnceAllAreIn()
        {
            var uploadId = "up" + Guid.NewGuid().ToString("N");
            // Chunk 1 is sent first. The declared size of 11 is "hello " (6 bytes) plus "world" (5
            // bytes). No guid comes back until the last missing chunk lands.
            var second = _service.UploadChunk(uploadId, 1, 2, "greeting.txt", 11, new MemoryStream(Encoding.UTF8.GetBytes("world")));
            Assert.True(second.Success);
            Assert.Null(second.FileGuid);

            var first = _service.UploadChunk(uploadId, 0, 2, "greeting.txt", 11, new MemoryStream(Encoding.UTF8.GetBytes("hello ")));
            Assert.Equal(("greeting.txt", 11L), (first.FileName, first.FileSize));
            Assert.Equal("hello world", Read(_service.OpenFile(first.FileGuid.Value)));
            // Assembly must leave the file persisted and remove its chunks/uploadId folder.
            Assert.True(_service.GetFileInfo(first.FileGuid.Value).IsPersisted);
            Assert.False(Directory.Exists(Path.Combine(TempDirectory, "chunks", uploadId)));

            // The last two chunks arriving together are assembled once, whole.
            for (var attempt = 0; attempt < 10; attempt++)
            {
                var pairId = "pair" + Guid.NewGuid().ToString("N");
                var together = new Barrier(2);
                // Both tasks meet at the barrier and send their 1 MiB chunks (1 << 20) of a 2 MiB
                // file (2 << 20) at once. Exactly one answer may carry a guid, and its file must
                // be full size. Ten rounds make an overlap likely.
                var results = Task.WhenAll(Enumerable.Range(0, 2).Select(i => Task.Run(() =>
                {
                    together.SignalAndWait();
                    return new UploadService().UploadChunk(pairId, i, 2, "pair.bin", 2 << 20, new MemoryStream(new byte[1 << 20]));
                }))).Result;
                Assert.Equal(2L << 20, _service.GetFileInfo(Assert.Single(results, r => r.FileGuid != null).FileGuid.Value).FileSize);
            }
        }

        [Fact]
        public void RefusesWhatTheRulesDoNotAllow()
        {
            // ValidateFile returns null when a file passes and an error text otherwise. Exactly
            // the limit passes, one byte more fails with the file name in the message, and an
            // empty name fails.
            var limit = AjaxUploaderConfig.MaxFileSizeBytes;
            Assert.Null(_service.ValidateFile("ok.txt", limit));
            Assert.NotNull(_service.ValidateFile("", 10));
            Assert.Contains("big.bin", _service.ValidateFile("big.bin", limit + 1));

            var tooBig = _service.UploadFile(new MemoryStream(new byte[1]), "big.bin", limit + 1);
            Assert.False(tooBig.Success);
            Assert.Null(tooBig.FileGuid);

            // Ids that could leave the chunks folder are refused, and so is an empty id.
            foreach (var uploadId in new[] { "../escape", "a/b", "" })
            {
                var result = _service.UploadChunk(uploadId, 0, 1, "a.txt", 1, new MemoryStream(new byte[1]));
                Assert.False(result.Success);
            }
            // chunkIndex must be below totalChunks, so index 2 of 2 fails.
            Assert.False(_service.UploadChunk("id1", 2, 2, "a.txt", 1, new MemoryStream(new byte[1])).Success);
            // The chunk's actual size is checked against the limit, not only the declared total of
            // 1.
            var undeclared = _service.UploadChunk("under" + Guid.NewGuid().ToString("N"), 0, 1, "big.bin", 1, new MemoryStream(new byte[limit + 1]));
            Assert.Contains("big.bin", undeclared.ErrorMessage);
        }

        [Fact]
        public void MaintainRemovesOnlyExpiredUnpersistedFilesAndStaleChunks()
        {
            var provider = new UploaderProvider();
            var expired = Guid.NewGuid();
            var fresh = Guid.NewGuid();
            provider.Save(expired, "expired.txt", new MemoryStream(new byte[3]));
            provider.Save(fresh, "fresh.txt", new MemoryStream(new byte[3]));
            var persisted = Upload("kept.txt", "abc");
            // This upload sends one chunk of two and never finishes. Its folder is backdated two
            // hours below.
            var staleUpload = "stale" + Guid.NewGuid().ToString("N");
            _service.UploadChunk(staleUpload, 0, 2, "part.txt", 2, new MemoryStream(new byte[1]));
            // Backdating the persisted file as well shows that age alone does not get a persisted
            // file removed.
            Age(expired, persisted);
            Directory.SetLastWriteTimeUtc(Path.Combine(TempDirectory, "chunks", staleUpload), DateTime.UtcNow.AddHours(-2));

            provider.Maintain();

            Assert.False(provider.Exists(expired));
            Assert.True(provider.Exists(fresh));
            Assert.True(provider.Exists(persisted));
            Assert.False(Directory.Exists(Path.Combine(TempDirectory, "chunks", staleUpload)));
        }

        [Fact]
        public void CleanupServiceRunsMaintainUntilStopped()
        {
            var provider = new UploaderProvider();
            var expired = Guid.NewGuid();
            provider.Save(expired, "expired.txt", new MemoryStream(new byte[3]));
            Age(expired);

            TempFileCleanupService.Start();
            try
            {
                // Polls up to 50 times at 100 ms intervals, which gives the service about five
                // seconds. Stop sits in finally, so it runs even if a check throws.
                for (var i = 0; i < 50 && provider.Exists(expired); i++)
                    Thread.Sleep(100);
            }
            finally
            {
                TempFileCleanupService.Stop();
            }
            Assert.False(provider.Exists(expired));
        }

        /// <summary>
        /// Sets each file's .meta sidecar to two hours ago, the write time these tests treat as the
        /// file's age.
        /// </summary>
        private static void Age(params Guid[] guids)
        {
            foreach (var guid in guids)
                File.SetLastWriteTimeUtc(Path.ChangeExtension(new UploadService().GetFilePath(guid), ".meta"), DateTime.UtcNow.AddHours(-2));
        }
    }

    public class S3ETagTests
    {
        [Theory]
        [InlineData("\"abc123\"", "abc123")]
        [InlineData("W/\"abc123\"", "abc123")]
        [InlineData(" w/\"abc123\" ", "abc123")]
        [InlineData("abc123", "abc123")]
        [InlineData("  ", "")]
        [InlineData(null, "")]
        public void NormalizeStripsWeakFlagAndQuotes(string eTag, string expected)
        {
            // Cases: surrounding spaces, a W/ prefix in either case and the quotes are all
            // stripped; null or blank gives "".
            Assert.Equal(expected, S3ETag.Normalize(eTag));
        }
    }
}
