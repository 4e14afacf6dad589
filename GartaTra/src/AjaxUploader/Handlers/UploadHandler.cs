/*
 * Dispatches on the lower-cased path info after the handler URL: "upload" validates the form and
 * passes either a whole file or one chunk to a new UploadService, then writes the result as JSON;
 * "js" and "css" stream embedded resources; anything else gets 404. No per-request state is held,
 * which is why the instance can be reused.
 */
using System.Web;
using System.Web.Script.Serialization;
using AjaxUploader.Models;
using AjaxUploader.Services;

namespace AjaxUploader.Handlers
{
    /// <summary>
    /// Answers at <see cref="AjaxUploaderConfig.ResolvedHandlerUrl"/> by path info:
    /// POST /upload stores the posted file (or one chunk of it) and answers the
    /// <see cref="UploadResult"/> as JSON; GET /js and /css serve the client script and stylesheet.
    /// </summary>
    public class UploadHandler : IHttpHandler
    {
        /// <summary>
        /// One serializer is shared by every request the handler serves.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // Path info "/Upload" becomes "upload", so matching ignores case; a missing path info
            // becomes empty and falls to 404.
            switch ((context.Request.PathInfo ?? string.Empty).TrimStart('/').ToLowerInvariant())
            {
                case "upload":
                    var result = Upload(context.Request);
                    // A failed result still gets its JSON body, with status 400.
                    context.Response.StatusCode = result.Success ? 200 : 400;
                    context.Response.ContentType = "application/json";
                    context.Response.Write(Json.Serialize(result));
                    break;
                case "js":
                    WriteResource(context.Response, "ajaxuploader.js", "application/javascript");
                    break;
                case "css":
                    WriteResource(context.Response, "ajaxuploader.css", "text/css");
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        private static UploadResult Upload(HttpRequest request)
        {
            // Only the first posted file is used; any further files are ignored.
            var file = request.Files.Count > 0 ? request.Files[0] : null;
            if (request.HttpMethod != "POST" || file == null)
                return UploadResult.Failed("Post one file as multipart/form-data.");

            var service = new UploadService();
            // Without an uploadId the post is one whole file; with one it is a chunk.
            var uploadId = request.Form["uploadId"];
            if (string.IsNullOrEmpty(uploadId))
                return service.UploadFile(file.InputStream, file.FileName, file.ContentLength, file.ContentType);

            int chunkIndex, totalChunks;
            long totalFileSize;
            // Any missing or unparseable chunk field fails the request before anything is stored.
            if (!int.TryParse(request.Form["chunkIndex"], out chunkIndex)
                || !int.TryParse(request.Form["totalChunks"], out totalChunks)
                || !long.TryParse(request.Form["totalFileSize"], out totalFileSize))
                return UploadResult.Failed("A chunk needs chunkIndex, totalChunks and totalFileSize.");
            return service.UploadChunk(uploadId, chunkIndex, totalChunks, file.FileName, totalFileSize, file.InputStream);
        }

        private static void WriteResource(HttpResponse response, string name, string contentType)
        {
            response.ContentType = contentType;
            // The manifest name is "AjaxUploader.Resources." plus the file name, e.g.
            // "AjaxUploader.Resources.ajaxuploader.js".
            using (var stream = typeof(UploadHandler).Assembly.GetManifestResourceStream("AjaxUploader.Resources." + name))
            {
                stream.CopyTo(response.OutputStream);
            }
        }
    }
}
