using System;

namespace AjaxUploader.Events
{
    /// <summary>
    /// Raised before FileUploaded for each stored file; Cancel skips only that file.
    /// </summary>
    public class FileValidatingEventArgs : EventArgs
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string ContentType { get; set; }

        /// <summary>Set to true to skip the file.</summary>
        public bool Cancel { get; set; }
    }
}
