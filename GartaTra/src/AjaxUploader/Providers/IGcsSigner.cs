namespace AjaxUploader.Providers
{
    /// <summary>
    /// Contract for producing signed GCS upload URLs.
    /// </summary>
    public interface IGcsSigner
    {
        GcsCreateResult CreateUpload(GcsCreateRequest request);
        /// <summary>
        /// GCS adds a per-chunk signing step that the Azure contract lacks.
        /// </summary>
        GcsSignResult SignChunk(GcsSignRequest request);
        GcsCompleteResult CompleteUpload(GcsCompleteRequest request);
        void AbortUpload(GcsAbortRequest request);
    }
}
