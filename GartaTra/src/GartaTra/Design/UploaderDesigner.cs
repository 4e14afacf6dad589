/*
 * Empty ControlDesigner subclass, so design time gets ControlDesigner's default behavior.
 */
namespace GartaTra.Design
{
    using System.Web.UI.Design;


    public class UploaderDesigner : ControlDesigner
    {
    }
}
