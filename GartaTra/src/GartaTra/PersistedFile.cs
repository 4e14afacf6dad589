/*
 * Represents a file that the provider has already marked as persisted, looked up by GUID when the
 * object is built. The constructor asks UploaderProvider.GetInfo for the name, size and persisted
 * flag. It refuses to create the object unless the file exists and is persisted, so holding an
 * instance means the check passed at that moment. After that, the properties are fixed snapshots,
 * and every file operation forwards FileGuid to the same provider.
 */
using System;
using System.IO;

namespace GartaTra
{
    /// <summary>
    /// 封装一个持久化文件的信息。
    /// </summary>
    public class PersistedFile
    {
        private readonly UploaderProvider _provider;

        internal PersistedFile(UploaderProvider provider, Guid guid)
        {
            _provider = provider;
            this.FileGuid = guid;

            string filename;
            int fileSize;
            bool isPersisted;
            // GetInfo returns false for an unknown GUID, and a known file that is not yet
            // persisted is rejected the same way; both cases throw InvalidOperationException.
            if (!_provider.GetInfo(guid, out filename, out fileSize, out isPersisted) || !isPersisted)
                throw new InvalidOperationException("The persisted file does not exist.");
            this.FileName = filename;
            // GetInfo has already capped this at int.MaxValue.
            this.FileSize = fileSize;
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
        /// 向服务器指明保留文件。
        /// </summary>
        /// <remarks>现在文件一旦成功上传就不会被删除了，这个方法已无用处。</remarks>
        [Obsolete("This property is not used any more. A file should be marked as persisted after validation.")]
        public void Persist()
        {
        }

        /// <summary>
        /// 提供程序是否支持文件系统。
        /// </summary>
        public bool ProviderSupportFS
        {
            get { return _provider.SupportFS; }
        }

        /// <summary>
        /// 返回上传时缓存的文件的路径。Provider 不提供文件系统则此方法无效。
        /// </summary>
        public string GetTempFilePath()
        {
            // This check comes before GetFSPath, so callers get an explicit error when SupportFS
            // is false.
            if (!this.ProviderSupportFS)
                throw new Exception("UploaderProvider does not support file system.");
            return _provider.GetFSPath(this.FileGuid);
        }

        /// <summary>
        /// 删除指定 GUID 的文件。
        /// </summary>
        public void Delete()
        {
            _provider.Delete(this.FileGuid);
        }

        /// <summary>
        /// 移动指定 GUID 的文件到指定的位置。
        /// </summary>
        /// <param name="newpath">可以是相对路径。</param>
        public void MoveTo(string newpath)
        {
            // The base UploaderProvider turns newpath into a full path with Path.GetFullPath, so a
            // relative path is resolved against the process's current directory.
            _provider.MoveTo(this.FileGuid, newpath);
        }

        /// <summary>
        /// 复制指定 GUID 的文件到指定的位置。
        /// </summary>
        /// <param name="newpath">可以是相对路径。</param>
        public void CopyTo(string newpath)
        {
            _provider.CopyTo(this.FileGuid, newpath);
        }

        /// <summary>
        /// 返回一个只读流以允许在服务器检查完整的文件数据。
        /// </summary>
        /// <returns>返回的流是只读的，必须释放掉。</returns>
        public Stream OpenStream()
        {
            return _provider.OpenStream(this.FileGuid);
        }
    }
}
