/*
 * Keeps one persisted upload per control, stored as a GUID string in view state under
 * "PersistedFileGuid". File parses that GUID and builds a PersistedFile through the uploader
 * provider, caching it in _file until the stored GUID changes. On postback, LoadPostData drops the
 * already-stored GUID so only new uploads count as a change. RaisePostDataChangedEvent and
 * ChangeFile then adopt the last new GUID and raise FileChanged. Render pushes the current file to
 * the client-side AjaxUploader instance as its completed-files list.
 */
namespace GartaTra
{
    using System;
    using System.Web.UI;
    using System.ComponentModel;

    /// <summary>
    /// Specifies the single uploaded PersistedFile for Uploader control.
    /// </summary>
    [Designer(typeof(Design.UploadPersistedFileDesigner))]
    public class UploadPersistedFile : UploadFileBase
    {
        public UploadPersistedFile()
        {
            // Single-file mode; if several GUIDs still arrive in one postback,
            // UpdatePersistedFileFromUploads keeps only the last.
            this.MultipleFilesUpload = false;
        }

        /// <summary>
        /// Cache for File; reused only while its FileGuid equals the GUID in view state, otherwise
        /// rebuilt.
        /// </summary>
        private PersistedFile _file = null;
        /// <summary>
        /// Get the uploaded file.return null if no file uploaded.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PersistedFile File
        {
            get
            {
                string fileIdStr = this.ViewState["PersistedFileGuid"] as string;
                Guid fileId;
                // A missing or malformed GUID returns null and leaves the cache untouched.
                if (string.IsNullOrEmpty(fileIdStr) || !Guid.TryParse(fileIdStr, out fileId))
                {
                    return null;
                }
                if (this._file != null && this._file.FileGuid == fileId)
                {
                    return this._file;
                }
                try
                {
                    // Any exception from the constructor yields null, but the GUID stays in view
                    // state, so the next read tries again.
                    this._file = new PersistedFile(this.GetUploaderProvider(), fileId);
                }
                catch
                {
                    this._file = null;
                }
                return this._file;
            }
        }

        /// <summary>
        /// Use the specified data to replace existing uploaded file.
        /// </summary>
        public void ChangeFile(int filesize, string filename, System.IO.Stream stream)
        {
            this.Upload(filesize, filename, stream);
            // Takes the last entry of UploadedFileGuids; if that list is empty, the stored file is
            // kept and FileChanged is not raised.
            this.UpdatePersistedFileFromUploads();
        }

        /// <summary>
        /// Clear uploaded file. 
        /// </summary>
        public void ClearFile()
        {
            // File returns null from now on; FileChanged is not raised by clearing.
            this.ViewState["PersistedFileGuid"] = null;
            this._file = null;
        }

        /// <summary>
        /// The posted GUID of the file that is already persisted here is no change.
        /// </summary>
        public override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            base.LoadPostData(postDataKey, postCollection);
            // Re-posting the stored file is not a change: stored A, posted {A} leaves an empty
            // list and returns false. Returning true is what makes ASP.NET call
            // RaisePostDataChangedEvent.
            this.UploadedFileGuids.RemoveAll(guid => guid.ToString() == this.ViewState["PersistedFileGuid"] as string);
            return this.UploadedFileGuids.Count > 0;
        }

        /// <summary>
        /// Invoked upon post back.
        /// </summary>
        public override void RaisePostDataChangedEvent()
        {
            base.RaisePostDataChangedEvent();
            // Runs after the base handling, then adopts the new GUID and raises FileChanged.
            this.UpdatePersistedFileFromUploads();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (this.DesignMode || this.File == null) return;
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // File is read three times here; after a successful load the cached instance serves
            // each read.
            var completedFiles = serializer.Serialize(new[] { new { guid = this.File.FileGuid, name = this.File.FileName, size = this.File.FileSize } });
            writer.Write("<script>(function(){function sync(){var i=AjaxUploader.getInstance('");
            writer.Write(this.ClientID);
            writer.Write("');if(!i)return;i.completedFiles=");
            writer.Write(completedFiles);
            // Waits for AjaxUploader: it runs at once if the script is already defined, otherwise
            // on DOMContentLoaded or window load. Each optional render or sync method is called
            // only if present.
            writer.Write(";if(i._renderQueue)i._renderQueue();if(i._renderPreviews)i._renderPreviews();if(i._syncHiddenField)i._syncHiddenField();}if(typeof AjaxUploader!=='undefined'){sync();}else if(document.readyState==='loading'){document.addEventListener('DOMContentLoaded',sync);}else{window.addEventListener('load',sync);}})();</script>");
        }

        private void UpdatePersistedFileFromUploads()
        {
            if (this.UploadedFileGuids.Count == 0)
            {
                return;
            }
            // The last GUID wins: uploads [A, B] store B.
            Guid newGuid = this.UploadedFileGuids[this.UploadedFileGuids.Count - 1];
            this.ViewState["PersistedFileGuid"] = newGuid.ToString();
            // Dropping the cache forces File to load the new GUID through the provider.
            this._file = null;

            PersistedFile file = this.File;
            PersistedFileEventHandler handler = this.FileChanged;
            // No event is raised if loading the new file failed and File returned null.
            if (file != null && handler != null)
            {
                handler(this, new PersistedFileEventArgs(this, file));
            }
        }

        /// <summary>
        /// Specifies the method that should handle the FileChanged event.
        /// </summary>
        public event PersistedFileEventHandler FileChanged;
    }
}
