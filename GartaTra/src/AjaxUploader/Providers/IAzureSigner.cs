namespace AjaxUploader.Providers
{
    /// <summary>
    /// Contract for producing Azure upload URLs.
    /// </summary>
    public interface IAzureSigner
    {
        AzureCreateResult CreateUpload(AzureCreateRequest request);
        AzureCompleteResult CompleteUpload(AzureCompleteRequest request);
        /// <summary>
        /// Unlike create and complete, abort returns no result to inspect.
        /// </summary>
        void AbortUpload(AzureAbortRequest request);
    }
}
