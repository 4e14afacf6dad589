/*
 * Drives the upload handler in-process through TestRequest, then checks the status code, the
 * content type and the JSON body, which it deserializes into UploadResult. Stored files are read
 * back through a fresh UploadService. This works because StorageTestBase points the handler and
 * the service at the same temp folder.
 */
using System;
using System.Web.Script.Serialization;
using AjaxUploader.Models;
using AjaxUploader.Services;
using Xunit;

namespace AjaxUploader.Tests
{
    public class HandlerTests : StorageTestBase
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        [Fact]
        public void UploadRouteStoresThePostedFileAndAnswersItsGuid()
        {
            var request = TestRequest.Post("report.txt", "quarterly numbers").Run();

            Assert.Equal(200, request.Status);
            var result = Json.Deserialize<UploadResult>(request.Body);
            Assert.True(result.Success);
            // 17L is the byte count of "quarterly numbers". All its characters are ASCII, so its
            // UTF-8 length equals its character count.
            Assert.Equal(("report.txt", 17L), (result.FileName, result.FileSize));
            Assert.Equal("quarterly numbers", Read(new UploadService().OpenFile(result.FileGuid.Value)));
        }

        [Fact]
        public void UploadRouteSendsChunkFieldsToTheChunkedUpload()
        {
            var uploadId = "c" + Guid.NewGuid().ToString("N");
            // Both posts share one uploadId. The declared totalFileSize of 4 equals the two 2-byte
            // chunks, so the second post completes the file.
            var first = Json.Deserialize<UploadResult>(TestRequest.Post("a.txt", "ab", "uploadId", uploadId, "chunkIndex", "0", "totalChunks", "2", "totalFileSize", "4").Run().Body);
            var last = Json.Deserialize<UploadResult>(TestRequest.Post("a.txt", "cd", "uploadId", uploadId, "chunkIndex", "1", "totalChunks", "2", "totalFileSize", "4").Run().Body);

            // Until every chunk is in, the answer carries no guid.
            Assert.Null(first.FileGuid);
            Assert.Equal("abcd", Read(new UploadService().OpenFile(last.FileGuid.Value)));
        }

        [Fact]
        public void RefusedUploadsAnswerTheErrorWithA4xxStatus()
        {
            var refusedChunk = TestRequest.Post("a.txt", "ab", "uploadId", "../etc", "chunkIndex", "0", "totalChunks", "1", "totalFileSize", "2").Run();
            Assert.Equal(400, refusedChunk.Status);
            Assert.Equal("Invalid upload id.", Json.Deserialize<UploadResult>(refusedChunk.Body).ErrorMessage);

            // An uploadId sent without chunkIndex, totalChunks and totalFileSize must still be
            // refused with 400.
            var missingFields = TestRequest.Post("a.txt", "ab", "uploadId", "abc").Run();
            Assert.Equal(400, missingFields.Status);

            // The constructor with no body makes this a GET. It still expects a 400 and a result
            // whose Success is false.
            var noFile = new TestRequest("/upload").Run();
            Assert.Equal(400, noFile.Status);
            Assert.False(Json.Deserialize<UploadResult>(noFile.Body).Success);
        }

        [Fact]
        public void ResourceRoutesServeTheScriptAndStylesheet()
        {
            var script = new TestRequest("/js").Run();
            Assert.Equal(200, script.Status);
            Assert.StartsWith("application/javascript", script.ContentType);
            Assert.Contains("window.AjaxUploader", script.Body);

            var styles = new TestRequest("/css").Run();
            Assert.StartsWith("text/css", styles.ContentType);
            Assert.Contains(".au-progress-fill", styles.Body);

            Assert.Equal(404, new TestRequest("/other").Run().Status);
        }
    }
}
