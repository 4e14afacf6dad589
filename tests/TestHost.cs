/*
 * Supplies the in-process hosting the tests need. StorageTestBase points AjaxUploaderConfig at one
 * temp folder and offers upload and read helpers. TestPage runs the real Page lifecycle and keeps
 * view state in a string, so a test can run once, take State, and run again as a postback.
 * TestRequest is an HttpWorkerRequest that hands a preloaded body to the upload handler and
 * captures its status, content type and output.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using AjaxUploader.Services;

namespace AjaxUploader.Tests
{
    /// <summary>
    /// Base of the tests that store files: points AjaxUploaderConfig at one temp folder for the
    /// whole run and stores files through the real upload service.
    /// </summary>
    public abstract class StorageTestBase
    {
        /// <summary>
        /// The field is static, so every derived test class shares this one folder for the run. The
        /// GUID keeps separate runs apart.
        /// </summary>
        protected static readonly string TempDirectory = Path.Combine(Path.GetTempPath(), "AjaxUploader.Tests", Guid.NewGuid().ToString("N"));

        protected StorageTestBase()
        {
            // xUnit builds a new instance for each test, so every test sets the static config
            // value before it runs.
            AjaxUploaderConfig.TempDirectory = TempDirectory;
        }

        protected static Guid Upload(string fileName, string content)
        {
            var bytes = Encoding.UTF8.GetBytes(content);
            // FileGuid.Value throws when the service refuses the upload, so a failed setup stops
            // the test at once.
            return new UploadService().UploadFile(new MemoryStream(bytes), fileName, bytes.Length, "text/plain").FileGuid.Value;
        }

        protected static string Read(Stream stream)
        {
            // Disposing the reader also disposes the stream, so callers cannot use it after Read.
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        protected static string NewPath()
        {
            return Path.Combine(TempDirectory, Guid.NewGuid().ToString("N") + ".out");
        }
    }

    /// <summary>
    /// Runs the real Page lifecycle over the given controls; a non-null post makes it a postback
    /// whose fields reach the controls as the page's posted data, with the view state in State.
    /// </summary>
    public class TestPage : Page
    {
        private readonly NameValueCollection _post;
        private readonly Control[] _controls;

        public TestPage(NameValueCollection post, params Control[] controls)
        {
            _post = post;
            _controls = controls;
        }

        /// <summary>The view state that a postback loads, and after a run the one that the page saved.</summary>
        public string State { get; set; }

        protected override object LoadPageStateFromPersistenceMedium()
        {
            // A null State means a first visit with nothing to load. Otherwise State holds the
            // string that SavePageStateToPersistenceMedium produced.
            return State == null ? null : new ObjectStateFormatter().Deserialize(State);
        }

        protected override void SavePageStateToPersistenceMedium(object state)
        {
            State = new ObjectStateFormatter().Serialize(state);
        }

        protected override NameValueCollection DeterminePostBackMode()
        {
            // The base call takes a postback's state as this page's own, so that the page loads it.
            return base.DeterminePostBackMode() == null ? null : _post;
        }

        protected override void FrameworkInitialize()
        {
            base.FrameworkInitialize();
            // RegisterViewStateHandler makes the page save view state even without a server form,
            // so State is filled after each run.
            RegisterViewStateHandler();
            foreach (var control in _controls)
                Controls.Add(control);
        }

        public string Run()
        {
            var writer = new StringWriter();
            // The query string "__VIEWSTATE=" is what the base DeterminePostBackMode detects as a
            // postback. Without a post, the empty query string keeps it a first visit.
            var request = new HttpRequest("Default.aspx", "http://localhost/Default.aspx", _post == null ? "" : "__VIEWSTATE=");
            ((IHttpHandler)this).ProcessRequest(new HttpContext(request, new HttpResponse(writer)));
            return writer.ToString();
        }
    }

    /// <summary>
    /// A request as the web server hands it to ASP.NET, for running the upload handler.
    /// </summary>
    public class TestRequest : HttpWorkerRequest
    {
        private readonly string _pathInfo;
        private readonly string _contentType;
        private readonly byte[] _body;
        /// <summary>
        /// Collects every response byte the handler sends. Body decodes these as UTF-8.
        /// </summary>
        private readonly MemoryStream _output = new MemoryStream();

        public TestRequest(string pathInfo, string contentType = null, byte[] body = null)
        {
            _pathInfo = pathInfo;
            _contentType = contentType;
            _body = body;
        }

        /// <summary>
        /// The server name seen by host checks, which RequestTo sets for the licence tests.
        /// </summary>
        public string Host { get; set; } = "localhost";

        public int Status { get; private set; }

        public string ContentType { get; private set; }

        public string Body
        {
            get { return Encoding.UTF8.GetString(_output.ToArray()); }
        }

        /// <summary>Posts the fields and one file as multipart/form-data.</summary>
        public static TestRequest Post(string fileName, string content, params string[] fields)
        {
            var text = new StringBuilder();
            // Fields are name/value pairs, so an odd count runs past the array end. Each part uses
            // the boundary B, the file part comes last, and --B-- closes the body.
            for (var i = 0; i < fields.Length; i += 2)
                text.Append("--B\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n");
            text.Append("--B\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: text/plain\r\n\r\n" + content + "\r\n--B--\r\n");
            return new TestRequest("/upload", "multipart/form-data; boundary=B", Encoding.UTF8.GetBytes(text.ToString()));
        }

        public TestRequest Run()
        {
            var context = new HttpContext(this);
            new Handlers.UploadHandler().ProcessRequest(context);
            // Flushing sends the buffered status, headers and body through the Send overrides.
            // Status, ContentType and Body are set only after this.
            context.Response.Flush();
            return this;
        }

        /// <summary>
        /// Every request goes to /ajaxuploader.axd, and the route each test passes, such as /upload
        /// or /js, becomes the path info.
        /// </summary>
        public override string GetUriPath() { return "/ajaxuploader.axd" + _pathInfo; }
        public override string GetFilePath() { return "/ajaxuploader.axd"; }
        public override string GetPathInfo() { return _pathInfo; }
        public override string GetQueryString() { return string.Empty; }
        public override string GetRawUrl() { return GetUriPath(); }
        /// <summary>
        /// A body makes the request a POST; without one it is a GET.
        /// </summary>
        public override string GetHttpVerbName() { return _body == null ? "GET" : "POST"; }
        public override string GetHttpVersion() { return "HTTP/1.0"; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override int GetRemotePort() { return 40000; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override string GetServerName() { return Host; }
        public override int GetLocalPort() { return 80; }
        public override byte[] GetPreloadedEntityBody() { return _body; }
        /// <summary>
        /// The whole body counts as preloaded, so the form parser reads it all from
        /// GetPreloadedEntityBody.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        public override void SendUnknownResponseHeader(string name, string value) { }
        public override void SendResponseFromMemory(byte[] data, int length) { _output.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length) { }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { }

        public override string GetKnownRequestHeader(int index)
        {
            // Only the content type and the length are answered, and the length is taken from the
            // body.
            if (index == HeaderContentType) return _contentType;
            if (index == HeaderContentLength && _body != null) return _body.Length.ToString();
            return null;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Only the content type response header is kept.
            if (index == HeaderContentType) ContentType = value;
        }
    }
}
