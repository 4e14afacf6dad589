/*
 * Adds renaming to UploaderProvider by rewriting the file's stored name in its metadata.
 */
using System;
using AjaxUploader.Providers;
using AjaxUploader.Services;

namespace GartaTra
{
    public class UploaderFileSystemProvider : UploaderProvider, IUploaderRenameProvider
    {
        public const string UPLOAD_PREFIX = "uploading.";
        public const string PERSIST_PREFIX = "persisted.";
        /// <summary>
        /// Both prefixes above are exactly 10 characters long.
        /// </summary>
        public const int PREFIXLENGTH = 10;

        /// <summary>
        /// 重命名指定 GUID 的文件。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        /// <param name="newname">文件的新名称。</param>
        public void Rename(Guid guid, string newname)
        {
            var service = new UploadService();
            var info = service.GetFileInfo(guid);
            // An unknown GUID is ignored silently; SaveInfo also writes nothing if the provider
            // has no path for the file.
            if (info == null)
                return;
            info.FileName = newname;
            this.SaveInfo(info);
        }
    }
}
