/*
 * Carries a stored upload's GUID, name, size, content type and relative path to event handlers.
 */
using System;

namespace AjaxUploader.Events
{
    public class FileUploadedEventArgs : EventArgs
    {
        public Guid FileGuid { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string ContentType { get; set; }
        public string RelativePath { get; set; }
    }
}
