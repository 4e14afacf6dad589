using System;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using AjaxUploader.Models;
using AjaxUploader.Providers;
using AjaxUploader.Services;

namespace GartaTra
{
    /// <summary>
    /// Combines UploadService, used for lookups, streams, moves and deletes, with the storage
    /// provider from ProviderFactory, used for saving, persisting, file paths and maintenance.
    /// </summary>
    public class UploaderProvider : IDisposable
    {
        private readonly UploadService _service = new UploadService();
        private readonly IUploaderProvider _provider = ProviderFactory.GetProvider();
        private IAjaxUploader _uploader;
        private HttpContext _context;
        private bool _disposed;

        public virtual bool IsDisposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// 提供程序是否支持文件系统。
        /// </summary>
        public virtual bool SupportFS
        {
            // True only when the factory's provider is a FileSystemProvider or derives from it;
            // the wrappers' GetTempFilePath depends on this.
            get { return _provider is FileSystemProvider; }
        }

        /// <summary>
        /// 初始化一个长传实例。
        /// </summary>
        /// <param name="uploader">长传实例。</param>
        /// <param name="context">HTTP上下文。</param>
        public virtual void Init(IAjaxUploader uploader, HttpContext context)
        {
            // Context and Uploader stay null until this is called; nothing here checks that it
            // was.
            _uploader = uploader;
            _context = context;
        }

        /// <summary>
        /// 判断指定 GUID 的文件是否存在。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        public virtual bool Exists(Guid guid)
        {
            return _service.GetFileInfo(guid) != null;
        }

        /// <summary>
        /// 返回指定 GUID 的文件的信息。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        /// <param name="fileName">返回文件名。</param>
        /// <param name="fileSize">返回文件尺寸。</param>
        /// <param name="persist">是否已经被 Persist。</param>
        public virtual bool GetInfo(Guid guid, out string fileName, out int fileSize, out bool persist)
        {
            var info = _service.GetFileInfo(guid);
            // A missing record returns false with null, 0 and false in the outputs.
            if (info == null)
            {
                fileName = null;
                fileSize = 0;
                persist = false;
                return false;
            }
            fileName = info.FileName;
            // Stored sizes are long; clamp before the cast, e.g. 5,000,000,000 bytes becomes
            // 2,147,483,647.
            fileSize = (int)Math.Min(info.FileSize, int.MaxValue);
            persist = info.IsPersisted;
            return true;
        }

        /// <summary>
        /// 返回指定 GUID 的文件的大小。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        public virtual int GetSize(Guid guid)
        {
            var info = _service.GetFileInfo(guid);
            if (info != null)
                return (int)Math.Min(info.FileSize, int.MaxValue);
            // Returns 0 both for an unknown GUID and for an empty file; use Exists to tell them
            // apart.
            return 0;
        }

        /// <summary>
        /// 返回指定 GUID 的文件的名称。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        public virtual string GetName(Guid guid)
        {
            var info = _service.GetFileInfo(guid);
            if (info != null)
                return info.FileName;
            return null;
        }

        /// <summary>
        /// 返回指定 GUID 的文件的流。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        public virtual Stream OpenStream(Guid guid)
        {
            return _service.OpenFile(guid);
        }

        /// <summary>
        /// 删除指定 GUID 的文件。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        public virtual void Delete(Guid guid)
        {
            _service.DeleteFile(guid);
        }

        /// <summary>
        /// 保存指定 GUID 的文件。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        /// <param name="filename">文件名。</param>
        /// <param name="stream">流。可以遍历整个文件。</param>
        public virtual void Save(Guid guid, string filename, Stream stream)
        {
            _provider.Save(guid, filename, stream, null);
        }

        /// <summary>
        /// 保存指定 GUID 的文件。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        /// <param name="filename">文件名。</param>
        /// <param name="temppath">长传时缓存的文件路径。</param>
        public virtual void Save(Guid guid, string filename, string temppath)
        {
            // The temp file is opened read-only and closed as soon as Save returns, so the stream
            // must be fully consumed inside Save.
            using (var stream = File.OpenRead(temppath))
            {
                this.Save(guid, filename, stream);
            }
        }

        /// <summary>
        /// 追加数据到指定 GUID 的文件的末尾。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        /// <param name="filename">文件名。</param>
        /// <param name="stream">流。可以遍历整个文件。</param>
        public virtual void AppendData(Guid guid, string filename, Stream stream)
        {
            _provider.Append(guid, filename, stream, null);
        }

        /// <summary>
        /// 移动文件到指定路径。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        /// <param name="newpath">可以是相对路径。</param>
        public virtual void MoveTo(Guid guid, string newpath)
        {
            // GetFullPath resolves a relative path against the process's current directory, not
            // the application root.
            _service.MoveFile(guid, Path.GetFullPath(newpath));
        }

        /// <summary>
        /// 复制文件到指定路径。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        /// <param name="newpath">可以是相对路径。</param>
        public virtual void CopyTo(Guid guid, string newpath)
        {
            _service.CopyFile(guid, Path.GetFullPath(newpath));
        }

        /// <summary>
        /// 永久保存指定 GUID 的文件。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        public virtual void Persist(Guid guid)
        {
            _provider.Persist(guid);
        }

        /// <summary>
        /// 撤销对指定 GUID 的文件的永久保存。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        public virtual void UnPersist(Guid guid)
        {
            var info = _service.GetFileInfo(guid);
            // An unknown GUID is ignored; only the persisted flag in the metadata is cleared.
            if (info == null) return;
            info.IsPersisted = false;
            this.SaveInfo(info);
        }

        /// <summary>
        /// 返回指定 GUID 的文件的文件系统路径名。Provider 不提供文件系统则此方法无效。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        public virtual string GetFSPath(Guid guid)
        {
            return _provider.GetFilePath(guid);
        }

        /// <summary>
        /// 将文件裁剪至指定的尺寸。
        /// </summary>
        /// <param name="guid">文件对应唯一标识。</param>
        /// <param name="length">截断尺寸。</param>
        public virtual void TrimToLength(Guid guid, long length)
        {
            var filename = _provider.GetFilePath(guid);
            // No path or no file on disk: do nothing, and leave the metadata untouched.
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return;
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Write))
            {
                // A length larger than the file extends it instead of cutting it.
                fs.SetLength(length);
            }
            // The data is resized first; if the record is missing, only the file changes.
            var info = _service.GetFileInfo(guid);
            if (info != null)
            {
                info.FileSize = length;
                this.SaveInfo(info);
            }
        }

        /// <summary>
        /// 执行维护任务。
        /// </summary>
        public virtual void Maintain()
        {
            _provider.Maintain();
        }

        /// <summary>
        /// 释放资源。
        /// </summary>
        public virtual void Dispose()
        {
            // Only sets the flag; no resource is released.
            _disposed = true;
        }

        /// <summary>
        /// 获取HTTP上下文。
        /// </summary>
        protected HttpContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// 长传实例。
        /// </summary>
        protected IAjaxUploader Uploader
        {
            get { return _uploader; }
        }

        /// <summary>
        /// Writes the record as JSON next to the data file, replacing its extension: a data path
        /// ending in "abc.dat" gets "abc.meta". An existing .meta file is overwritten; with no data
        /// path nothing is written.
        /// </summary>
        protected void SaveInfo(UploadedFileInfo info)
        {
            var filename = _provider.GetFilePath(info.Guid);
            if (string.IsNullOrEmpty(filename))
                return;
            var infofile = Path.ChangeExtension(filename, ".meta");
            var serializer = new JavaScriptSerializer();
            var json = serializer.Serialize(info);
            File.WriteAllText(infofile, json);
        }
    }
}
