/*
 * Contracts for an uploader that exposes a temp directory and an UploaderProvider for storage,
 * plus a separate hook for renaming a GUID-identified file.
 */
#region Using Directives

using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;


#endregion

namespace GartaTra
{
    #region uploaderProvider contract
    public interface IAjaxUploader
    {
        string GetTempDirectory();
        UploaderProvider GetUploaderProvider();
    }

    public interface IUploaderRenameProvider
    {
        void Rename(Guid guid, string newname);
    }
    #endregion
}
