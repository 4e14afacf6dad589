/*
 * Delegate signatures for uploader events, each taking the sender and its event data; the batch
 * handler receives an array of per-file arguments.
 */
namespace GartaTra
{
    public delegate void AttachmentItemEventHandler(object sender, AttachmentItemEventArgs args);

    public delegate void PersistedFileEventHandler(object sender, PersistedFileEventArgs args);

    public delegate void UploaderBatchEventHandler(object sender, UploaderEventArgs[] args);

    public delegate void UploaderEventHandler(object sender, UploaderEventArgs args);
}
