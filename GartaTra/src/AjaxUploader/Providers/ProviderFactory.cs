namespace AjaxUploader.Providers
{
    /// <summary>
    /// Gives the storage backend that the upload service and the legacy provider use.
    /// </summary>
    public static class ProviderFactory
    {
        /// <summary>
        /// Returns a new FileSystemProvider on every call, so callers never share a provider
        /// instance.
        /// </summary>
        public static IUploaderProvider GetProvider()
        {
            return new FileSystemProvider();
        }
    }
}
