/*
 * Code-behind for the default page; its load handler does nothing.
 */
namespace AjaxUploader.Demos
{
    public class DefaultPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
        }
    }
}
