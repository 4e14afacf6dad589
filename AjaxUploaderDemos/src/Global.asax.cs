/*
 * Calls TempFileCleanupService.Start when the web application starts and
 * TempFileCleanupService.Stop when the application ends.
 */
using System;
using AjaxUploader.Services;

namespace AjaxUploader.Demos
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(Object sender, EventArgs e)
        {
            // Runs once per application start.
            TempFileCleanupService.Start();
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            TempFileCleanupService.Stop();
        }
    }
}
