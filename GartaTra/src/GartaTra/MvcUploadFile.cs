/*
 * Wraps one uploaded file as a handle whose operations all forward to the UploaderProvider it was
 * built with. The constructor copies the GUID, name and size once from an UploadedFileInfo, so
 * these properties stay fixed even if the stored file is later renamed or trimmed. Delete, MoveTo,
 * CopyTo, OpenStream and GetTempFilePath each pass FileGuid to that provider.
 */
using System;
using System.IO;

namespace GartaTra
{
    /// <summary>
    /// 封装了一个上传文件的信息。
    /// </summary>
    public class MvcUploadFile
    {
        /// <summary>
        /// Used by every operation; only internal code can supply it, through the constructor.
        /// </summary>
        private readonly UploaderProvider _provider;

        internal MvcUploadFile(UploaderProvider provider, AjaxUploader.Models.UploadedFileInfo info)
        {
            _provider = provider;

            this.FileGuid = info.Guid;
            this.FileName = info.FileName;
            // The stored size is a long, so larger values are capped: 3,000,000,000 bytes becomes
            // 2,147,483,647.
            this.FileSize = (int)Math.Min(info.FileSize, int.MaxValue);
        }

        /// <summary>
        /// 获取文件 GUID。
        /// 万一你想记录到数据库里，是个非常好的唯一标识。
        /// </summary>
        public Guid FileGuid { get; private set; }

        /// <summary>
        /// 获取客户想要上传的文件名。
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// 获取文件尺寸。
        /// </summary>
        public int FileSize { get; private set; }

        /// <summary>
        /// 当前 Provider 是否支持文件系统。可以优化大文件操作避免 Memory Stream。
        /// </summary>
        public bool ProviderSupportFS
        {
            get { return _provider.SupportFS; }
        }

        /// <summary>
        /// 删除该文件。
        /// </summary>
        public void Delete()
        {
            _provider.Delete(this.FileGuid);
        }

        /// <summary>
        /// 移动文件到指定路径。
        /// </summary>
        /// <param name="newpath">可以是相对路径。</param>
        public void MoveTo(string newpath)
        {
            _provider.MoveTo(this.FileGuid, newpath);
        }

        /// <summary>
        /// 复制文件到指定路径。
        /// </summary>
        /// <param name="newpath">可以是相对路径。</param>
        public void CopyTo(string newpath)
        {
            _provider.CopyTo(this.FileGuid, newpath);
        }

        /// <summary>
        /// 获取上传时缓存的文件的本地路径。
        /// </summary>
        /// <returns>返回文件系统中的路径。</returns>
        public string GetTempFilePath()
        {
            // SupportFS is checked before GetFSPath, so a provider without file storage fails here
            // with a plain Exception instead of returning a path.
            if (!this.ProviderSupportFS)
                throw new Exception("UploaderProvider does not support file system.");
            return _provider.GetFSPath(this.FileGuid);
        }

        /// <summary>
        /// 打开该文件的数据流并返回。
        /// </summary>
        /// <returns>返回一个只读流。</returns>
        public Stream OpenStream()
        {
            return _provider.OpenStream(this.FileGuid);
        }
    }
}
