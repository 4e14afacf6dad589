/*
 * Carries one uploaded file's GUID, name and size to event handlers and lets them act on the file
 * through the uploader's provider. The shorter constructors funnel into the four-argument one.
 * That constructor fetches the provider from the uploader and, if the name or size was not
 * supplied, fills both from UploaderProvider.GetInfo. The remaining members mirror MvcUploadFile
 * and PersistedFile by forwarding FileGuid to that provider. There is also a freely settable
 * ClientData string and an obsolete Persist that still reaches the provider.
 */
using System;
using System.IO;
using AjaxUploader;

namespace GartaTra
{
    /// <summary>
    /// 上传进度事件参数。
    /// </summary>
    public class UploaderEventArgs
    {
        /// <summary>
        /// Fetched once from the uploader and used by every file operation below.
        /// </summary>
        private readonly UploaderProvider _provider;
        private readonly string _fileName;
        private readonly int _fileSize;

        /// <summary>
        /// 构造事件参数对象。
        /// </summary>
        public UploaderEventArgs(UploaderBase uploader, Guid guid)
            : this(uploader, guid, null, -1)
        {
        }

        /// <summary>
        /// 构造事件参数对象。
        /// </summary>
        public UploaderEventArgs(UploaderBase uploader, Guid guid, string filename)
            : this(uploader, guid, filename, -1)
        {
        }

        /// <summary>
        /// 构造事件参数对象。
        /// </summary>
        public UploaderEventArgs(UploaderBase uploader, Guid guid, string filename, int fileSize)
        {
            // The uploader is required because it is the only source of the provider.
            if (uploader == null)
                throw new ArgumentNullException("uploader");

            _provider = uploader.GetUploaderProvider();
            FileGuid = guid;

            // A null name or a negative size means the value is unknown; the shorter constructors
            // pass -1. In that case both values are replaced from the provider even if one was
            // given. For example, called with ("a.txt", -1) for a GUID the provider knows,
            // FileName becomes the stored name, not "a.txt".
            if (filename == null || fileSize < 0)
            {
                string sFilename;
                int iFileSize;
                bool isPersisted;
                if (_provider.GetInfo(guid, out sFilename, out iFileSize, out isPersisted))
                {
                    _fileName = sFilename;
                    _fileSize = iFileSize;
                }
                else
                {
                    // The lookup failed, so the given values are kept but normalized: a null name
                    // becomes an empty string and -1 becomes 0, which means FileName is never null
                    // on this path.
                    _fileName = filename ?? string.Empty;
                    _fileSize = Math.Max(0, fileSize);
                }
            }
            else
            {
                _fileName = filename;
                _fileSize = fileSize;
            }
        }

        /// <summary>
        /// 获取或设置 ClientData 属性。
        /// </summary>
        public string ClientData { get; set; }

        /// <summary>
        /// 获取文件名。
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// 获取 GUID。
        /// </summary>
        public Guid FileGuid { get; private set; }

        /// <summary>
        /// 获取文件尺寸。
        /// </summary>
        public int FileSize
        {
            get { return _fileSize; }
        }

        /// <summary>
        /// 向服务器指明保留文件。
        /// </summary>
        [Obsolete("This property is not used any more. A file should be marked as persisted after validation.")]
        public void Persist()
        {
            // Unlike PersistedFile.Persist, which is empty, this still marks the file as persisted
            // in the provider.
            _provider.Persist(this.FileGuid);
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
