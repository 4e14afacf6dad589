namespace AjaxUploader.Providers
{
    /// <summary>
    /// Contract for producing S3 multipart upload URLs.
    /// </summary>
    public interface IS3Signer
    {
        /// <summary>
        /// All four members use multipart names, where the other signer contracts say upload.
        /// </summary>
        S3CreateResult CreateMultipartUpload(S3CreateRequest request);
        S3SignResult SignParts(S3SignRequest request);
        S3CompleteResult CompleteMultipartUpload(S3CompleteRequest request);
        void AbortMultipartUpload(S3AbortRequest request);
    }
}
