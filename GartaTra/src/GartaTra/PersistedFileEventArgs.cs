/*
 * Event data for a PersistedFile; passing its name and size lets the base constructor skip the
 * provider lookup when both are valid.
 */
namespace GartaTra
{
    public class PersistedFileEventArgs : UploaderEventArgs
    {
        internal PersistedFileEventArgs(UploadPersistedFile uploader, PersistedFile file)
            : base(uploader, file.FileGuid, file.FileName, file.FileSize)
        {
            this.File = file;
        }

        public PersistedFile File { get; private set; }
    }
}
