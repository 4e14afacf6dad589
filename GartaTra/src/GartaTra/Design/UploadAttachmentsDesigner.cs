/*
 * Empty ControlDesigner subclass, so design-time rendering uses ControlDesigner's default
 * behavior.
 */
namespace GartaTra.Design
{
    using System.Web.UI.Design;

    public class UploadAttachmentsDesigner : ControlDesigner
    {
    }
}
