/*
 * Runs the upload controls through test pages with posted form values, checking events, their
 * order, rendered options and stored files. Files are stored beforehand under GUIDs and those
 * GUIDs are posted back in the control's field; a second page given the first page's State acts as
 * the next postback. A dictionary-backed provider stands in for custom attachment storage.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using AjaxUploader.Controls;
using AjaxUploader.Services;
using GartaTra;
using Xunit;

namespace AjaxUploader.Tests
{
    /// <summary>
    /// Shares storage setup and helpers with the other storage tests.
    /// </summary>
    public class ControlTests : StorageTestBase
    {
        [Fact]
        public void UploaderRaisesItsEventsForThePostedGuid()
        {
            // "jpeg bytes" is 10 characters, hence the size 10 in each expected event.
            var guid = Upload("photo.jpg", "jpeg bytes");
            var uploader = new Uploader { ID = "Uploader1" };
            var events = new List<string>();
            uploader.FileValidating += (s, e) => events.Add("validating " + e.FileName + " " + e.FileSize);
            uploader.FileUploaded += (s, e) => events.Add("uploaded " + e.FileGuid + " " + e.FileName + " " + e.FileSize);
            uploader.UploadCompleted += (s, e) => events.Add("completed " + string.Join(",", e.Select(a => a.FileName + " " + a.FileSize)));

            // Both UploadFileBase controls on one page, as on the demo page: their child controls must not clash.
            new TestPage(new NameValueCollection { { "Uploader1", guid.ToString() } }, uploader, new UploadPersistedFile { ID = "Persisted1" }).Run();

            // Order matters: validating, then uploaded for the file, then completed once for the
            // batch.
            Assert.Equal(new[] { "validating photo.jpg 10", "uploaded " + guid + " photo.jpg 10", "completed photo.jpg 10" }, events);
            var copy = NewPath();
            uploader.GetUploadedFile(guid).CopyTo(copy);
            Assert.Equal("jpeg bytes", File.ReadAllText(copy));
        }

        [Fact]
        public void ServerSideUploadStoresTheFileAndRaisesTheEvents()
        {
            var uploader = new Uploader { ID = "Uploader1" };
            UploaderEventArgs uploaded = null;
            UploaderEventArgs[] completed = null;
            uploader.FileUploaded += (s, e) => uploaded = e;
            uploader.UploadCompleted += (s, e) => completed = e;

            // The first argument is the size, 5, matching the 5 bytes of "a,b,c".
            uploader.Upload(5, "data.csv", new MemoryStream(Encoding.UTF8.GetBytes("a,b,c")));

            Assert.Equal(("data.csv", 5), (uploaded.FileName, uploaded.FileSize));
            Assert.Equal(uploaded.FileGuid, Assert.Single(completed).FileGuid);
            Assert.Equal("a,b,c", Read(uploaded.OpenStream()));
            // An empty file name makes a server-side upload throw rather than return a result.
            Assert.Throws<InvalidOperationException>(() => uploader.Upload(1, "", new MemoryStream(new byte[1])));
        }

        [Fact]
        public void PersistedFileFollowsThePostedGuidAndChangeFile()
        {
            var control = new UploadPersistedFile { ID = "Persisted1" };
            var changed = new List<string>();
            control.FileChanged += (s, e) => changed.Add(e.File.FileName);

            var first = Upload("v1.txt", "one").ToString();
            // The GUID is posted in the control's field as it would be after a client upload.
            var page = new TestPage(new NameValueCollection { { "Persisted1", first } }, control);
            var html = page.Run();
            Assert.Equal("v1.txt", control.File.FileName);
            Assert.Contains("\"name\":\"v1.txt\"", html);

            // The next postback posts the shown file's GUID again: no change.
            var next = new UploadPersistedFile { ID = "Persisted1" };
            next.FileChanged += (s, e) => changed.Add(e.File.FileName);
            // Carrying page.State makes this the next postback of the same control.
            new TestPage(new NameValueCollection { { "Persisted1", first } }, next) { State = page.State }.Run();
            Assert.Equal("v1.txt", next.File.FileName);

            control.ChangeFile(3, "v2.txt", new MemoryStream(Encoding.UTF8.GetBytes("two")));
            Assert.Equal(("v2.txt", 3), (control.File.FileName, control.File.FileSize));
            Assert.Equal("two", Read(control.File.OpenStream()));
            // Only the first page and ChangeFile raised FileChanged; reposting the shown GUID
            // raised nothing.
            Assert.Equal(new[] { "v1.txt", "v2.txt" }, changed);

            control.ClearFile();
            Assert.Null(control.File);

            var unpersisted = Guid.NewGuid();
            // Stored under a GUID but never persisted; posting it leaves the control's File null.
            new UploaderProvider().Save(unpersisted, "raw.txt", new MemoryStream(new byte[2]));
            var other = new UploadPersistedFile { ID = "Persisted2" };
            new TestPage(new NameValueCollection { { "Persisted2", unpersisted.ToString() } }, other).Run();
            Assert.Null(other.File);
        }

        [Fact]
        public void AttachmentsTakeThePostedGuidsAndManageTheirItems()
        {
            var first = Upload("a.txt", "aaa");
            var second = Upload("b.txt", "bb");
            var third = Upload("c.txt", "c");
            var control = new UploadAttachments { ID = "Attachments1" };
            var events = new List<string>();
            control.AttachmentAdded += (s, e) => events.Add("added " + e.Item.FileName);
            control.FileUploaded += (s, e) => events.Add("uploaded " + e.FileName);
            control.UploadCompleted += (s, e) => events.Add("completed " + e.Length);

            // Attachments take a comma-separated GUID list; AjaxAttachments below take a JSON
            // array.
            var page = new TestPage(new NameValueCollection { { "Attachments1", first + "," + second + "," + third } }, control);
            var html = page.Run();

            // Each file raises added then uploaded, and the batch ends with one completed event
            // counting 3.
            Assert.Equal(new[] { "added a.txt", "uploaded a.txt", "added b.txt", "uploaded b.txt", "added c.txt", "uploaded c.txt", "completed 3" }, events);
            Assert.Equal(3, control.GetAttachmentCount());
            // "bb" gives b.txt its size of 2.
            Assert.Contains("\"name\":\"b.txt\",\"size\":2", html);

            // The next postback with the field emptied drops them all.
            var emptied = new UploadAttachments { ID = "Attachments1" };
            new TestPage(new NameValueCollection { { "Attachments1", "" } }, emptied) { State = page.State }.Run();
            Assert.Empty(emptied.Items);

            // Index 1 is b.txt; unchecking it then deleting unchecked items also deletes its
            // stored file.
            control.Items[1].Checked = false;
            control.DeleteUncheckedAttachments();
            Assert.Equal(new[] { "a.txt", "c.txt" }, control.Items.Select(item => item.FileName));
            Assert.Null(new UploadService().GetFileInfo(second));

            // After b.txt is gone, index 0 is a.txt.
            control.DeleteAttachment(0);
            Assert.Equal("c.txt", Assert.Single(control.Items).FileName);
            Assert.Null(new UploadService().GetFileInfo(first));
        }

        [Fact]
        public void CustomAttachmentsComeFromAndGoBackToTheirProvider()
        {
            var provider = new NamedFileProvider();
            var guid = Guid.NewGuid();
            provider.Names[guid] = "contract.pdf";
            var control = new UploadAttachments { ID = "Attachments1", CustomProvider = provider };

            // Custom attachments are added during Load, before rendering.
            control.Load += (s, e) => control.AddCustomAttachment(guid);
            var page = new TestPage(null, control);
            page.Run();
            var item = Assert.Single(control.Items);
            // The provider reports the name's length as the size, and "contract.pdf" has 12
            // characters.
            Assert.Equal(("contract.pdf", 12), (item.FileName, item.FileSize));

            // The client posts the listed custom attachment back with an upload: it is kept once.
            var uploaded = Upload("d.txt", "d");
            var next = new UploadAttachments { ID = "Attachments1", CustomProvider = provider };
            // The already listed custom GUID comes back with the new upload and stays a single
            // entry.
            new TestPage(new NameValueCollection { { "Attachments1", guid + "," + uploaded } }, next) { State = page.State }.Run();
            Assert.Equal(new[] { "contract.pdf", "d.txt" }, next.Items.Select(i => i.FileName));

            // A custom item's Delete goes to its provider, which drops the name.
            item.Delete();
            Assert.Empty(control.Items);
            Assert.Empty(provider.Names);
            // A GUID the provider does not know makes AddCustomAttachment throw.
            Assert.Throws<FileNotFoundException>(() => control.AddCustomAttachment(Guid.NewGuid()));
        }

        [Fact]
        public void AjaxAttachmentsRaiseEventsAndListItemsForPostedGuids()
        {
            var guids = new[] { Upload("x.txt", "xx"), Upload("y.txt", "yyy") };
            var control = new AjaxAttachments { ID = "Files1" };
            var events = new List<string>();
            control.FileValidating += (s, e) =>
            {
                events.Add("validating " + e.FileName);
                // Cancelling y.txt suppresses its uploaded event, yet completed still fires and
                // the item is still listed.
                e.Cancel = e.FileName == "y.txt";
            };
            control.FileUploaded += (s, e) => events.Add("uploaded " + e.FileName + " " + e.FileSize);
            control.UploadCompleted += (s, e) => events.Add("completed");

            new TestPage(new NameValueCollection { { "Files1", new JavaScriptSerializer().Serialize(guids) } }, control).Run();

            Assert.Equal(new[] { "validating x.txt", "uploaded x.txt 2", "validating y.txt", "completed" }, events);
            Assert.Equal(new[] { "xx", "yyy" }, control.Items.Select(item => Read(item.OpenStream())));
        }

        [Fact]
        public void RenderedOptionsFollowTheControlsSettings()
        {
            // The message's {0} and {2} come out as {name} and {max} in the rendered strings.
            var uploader = new Uploader { ID = "Uploader1", InsertButtonID = "PickButton", FileTooLargeMsg = "{0} is over {2}" };
            uploader.ValidateOption.MaxSizeKB = 100;
            uploader.ValidateOption.AllowedFileExtensions = "jpg, .png";
            var filtered = new UploadPersistedFile { ID = "Persisted1", DialogFilter = "Images (*.gif;*.JPG)|*.gif;*.JPG", ManualStartUpload = true };
            var attachments = new UploadAttachments { ID = "Attachments1" };
            attachments.ValidateOption.AllowedFileExtensions = "pdf";
            attachments.ValidateOption.MaxSizeKB = 2;

            var html = new TestPage(null, uploader, filtered, attachments).Run();

            // 100 KB renders as 100 * 1024 = 102400 bytes, and "jpg, .png" is trimmed and dotted
            // into ".jpg,.png".
            Assert.Contains("allowedExtensions:'.jpg,.png',maxFileSize:102400,", html);
            Assert.Contains("browseButton:'PickButton',strings:{'fileTooLarge':'{name} is over {max}'}", html);
            // The dialog filter "*.gif;*.JPG" becomes ".gif,.jpg"; ManualStartUpload renders
            // autoUpload:false, and with no size set the configured maximum is used.
            Assert.Contains("autoUpload:false,maxFiles:0,allowedExtensions:'.gif,.jpg',maxFileSize:" + AjaxUploaderConfig.MaxFileSizeBytes + ",", html);
            // At least one of the rendered controls adds the legacy client call.
            Assert.Contains("e.startupload=function(){i.startUpload();}", html);
            // 2 KB renders as 2048 bytes.
            Assert.Contains("allowedExtensions:'.pdf',maxFileSize:2048,", html);
            // The licence check fails in this run, so the notice is rendered.
            Assert.Contains("Unlicensed &mdash;", html);
        }

        /// <summary>
        /// An in-memory provider: the query cookie is the provider itself, the size is the name's
        /// length and the stream is empty.
        /// </summary>
        private class NamedFileProvider : IAttachmentProvider
        {
            public readonly Dictionary<Guid, string> Names = new Dictionary<Guid, string>();

            public object OpenQuery(Guid guid) { return this; }
            public void CloseQuery(object cookie) { }
            public bool FileExists(Guid guid, object cookie) { return Names.ContainsKey(guid); }
            public int GetFileSize(Guid guid, object cookie) { return Names[guid].Length; }
            public string GetFileName(Guid guid, object cookie) { return Names[guid]; }
            public Stream OpenFileStream(Guid guid, object cookie) { return new MemoryStream(); }
            public string HasTempPath(Guid guid, object cookie) { return null; }
            public void DeleteFile(Guid guid, object cookie) { Names.Remove(guid); }
        }
    }
}
