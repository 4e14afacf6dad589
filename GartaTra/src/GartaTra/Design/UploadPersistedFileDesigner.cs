/*
 * Designer named by UploadPersistedFile's Designer attribute; it adds nothing to ControlDesigner's
 * defaults.
 */
namespace GartaTra.Design
{
    using System.Web.UI.Design;

    public class UploadPersistedFileDesigner : ControlDesigner
    {
    }
}
