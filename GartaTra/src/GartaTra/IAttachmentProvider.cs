/*
 * Attachment storage contract keyed by GUID: callers open a query to get an opaque cookie, pass
 * that cookie to each existence, size, name, stream or delete call, then return it through
 * CloseQuery.
 */
#region Using Directives

using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;

#endregion



namespace GartaTra
{
    #region Provider Interface
    public interface IAttachmentProvider
    {
        object OpenQuery(System.Guid guid);
        void CloseQuery(object cookie);

        bool FileExists(Guid guid, object cookie);
        int GetFileSize(Guid guid, object cookie);
        string GetFileName(Guid guid, object cookie);
        Stream OpenFileStream(Guid guid, object cookie);

        string HasTempPath(System.Guid guid, object cookie);

        void DeleteFile(Guid guid, object cookie);
    }
    #endregion
}
