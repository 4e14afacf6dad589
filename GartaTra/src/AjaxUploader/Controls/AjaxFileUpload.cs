/*
 * Renders a file picker: an outer div with a labelled button, a hidden file input, queue and
 * progress areas, a hidden field that carries uploaded GUIDs back on postback, and an inline
 * script that calls AjaxUploader.create with options taken from the control's view-state
 * properties. Subclasses shape that script through three virtual hooks: extra options naming other
 * page elements, message overrides, and whether legacy client calls are added after creation. The
 * upload URL falls back to the handler's "/upload" path and the size limit to the configured
 * maximum. The script runs at once if AjaxUploader is already defined, otherwise it waits for the
 * page to load.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using AjaxUploader.Licensing;

namespace AjaxUploader.Controls
{
    /// <summary>
    /// File upload control: a select button and a queue with progress. It takes the posted
    /// GUIDs and raises its events as <see cref="AjaxAttachments"/> does.
    /// </summary>
    [ToolboxData("<{0}:AjaxFileUpload runat=\"server\" />")]
    public class AjaxFileUpload : AjaxAttachments, INamingContainer
    {
        public AjaxFileUpload()
        {
            ButtonText = "Select Files";
            MaxFiles = 0;
        }

        [Category("Behavior"), DefaultValue(true)]
        public bool AutoUpload
        {
            // An unset key reads back as null, so the default applies until a value is assigned;
            // an assigned value is kept in view state across postbacks.
            get { return (bool?)ViewState["AutoUpload"] ?? true; }
            set { ViewState["AutoUpload"] = value; }
        }

        [Category("Behavior"), DefaultValue(false)]
        public bool Multiple
        {
            get { return (bool?)ViewState["Multiple"] ?? false; }
            set { ViewState["Multiple"] = value; }
        }

        [Category("Appearance"), DefaultValue(true)]
        public bool ShowProgress
        {
            get { return (bool?)ViewState["ShowProgress"] ?? true; }
            set { ViewState["ShowProgress"] = value; }
        }

        [Category("Appearance"), DefaultValue(true)]
        public bool ShowQueue
        {
            get { return (bool?)ViewState["ShowQueue"] ?? true; }
            set { ViewState["ShowQueue"] = value; }
        }

        /// <summary>
        /// Whether the element gets the legacy client calls of <see cref="BuildLegacyClientApiScript"/>.
        /// </summary>
        protected virtual bool EmitLegacyClientApi
        {
            // Subclasses return true to have Render append BuildLegacyClientApiScript inside init,
            // after the instance exists.
            get { return false; }
        }

        /// <summary>
        /// Client options that name other page elements, e.g. browseButton, by element id.
        /// </summary>
        protected virtual IDictionary<string, string> GetClientElementBindings()
        {
            // Returning null, as here, writes no extra options.
            return null;
        }

        /// <summary>
        /// Overrides of the client script's messages, by message key.
        /// </summary>
        protected virtual IDictionary<string, string> GetClientStringOverrides()
        {
            // Returning null, as here, writes no strings object into the options.
            return null;
        }

        /// <summary>
        /// Script that gives the uploader's element the legacy client calls; run after AjaxUploader.create.
        /// </summary>
        public static string BuildLegacyClientApiScript(string clientId)
        {
            // Assigns e.startupload only when both the element and the client instance are found;
            // calling it starts the instance's upload.
            return "(function(){var e=document.getElementById('" + clientId + "'),i=AjaxUploader.getInstance('" + clientId + "');"
                + "if(e&&i){e.startupload=function(){i.startUpload();};}})();";
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // A non-empty UploadUrl wins; otherwise, for a site hosted at "/app", this gives
            // "/app/ajaxuploader.axd/upload".
            var uploadUrl = !string.IsNullOrEmpty(UploadUrl) ? UploadUrl : (AjaxUploaderConfig.ResolvedHandlerUrl + "/upload");
            var maxSize = ParseSize(MaxSize, AjaxUploaderConfig.MaxFileSizeBytes);

            // The div's id is ClientID, so the script's getElementById call and the "_guids"
            // hidden field id both derive from it.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-uploader");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.Write("<button type=\"button\" class=\"au-select-btn\">");
            writer.WriteEncodedText(ButtonText);
            writer.Write("</button>\n");
            writer.Write("<input type=\"file\" class=\"au-file-input\"" + (Multiple ? " multiple" : "") + " style=\"display:none\" />\n");
            writer.Write("<div class=\"au-queue\"" + (ShowQueue ? "" : " style=\"display:none\"") + "></div>");
            writer.Write("<div class=\"au-progress\" style=\"display:none\"><div class=\"au-progress-bar\"><div class=\"au-progress-fill\"></div></div><div class=\"au-progress-text\"></div></div>");

            // Checked on every render; IsLicensed reads the licence file each time and is false
            // when the file is absent or fails validation.
            if (!LicenseService.IsLicensed())
            {
                writer.Write("<div style=\"font-size:11px;color:#999;margin-top:4px;\">Unlicensed &mdash; <a href=\"https://vendor.example/Order\" target=\"_blank\" style=\"color:#0891b2;\">Purchase a license</a></div>");
            }

            // Named by UniqueID so the GUIDs the client script writes here are posted back under
            // the control's unique key, the key the tests post under.
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "\" id=\"" + ClientID + "_guids\" value=\"\" />");

            // The options object is written piece by piece; the fixed entries end with
            // hiddenFieldId, which has no trailing comma.
            writer.Write("<script>(function(){function init(){AjaxUploader.create(document.getElementById('" + ClientID + "'),{");
            writer.Write("uploadUrl:'" + EscapeJs(uploadUrl) + "',");
            writer.Write("multiple:" + BoolJs(Multiple) + ",autoUpload:" + BoolJs(AutoUpload) + ",");
            writer.Write("maxFiles:" + MaxFiles.ToString() + ",");
            writer.Write("allowedExtensions:'" + EscapeJs(Extensions) + "',");
            writer.Write("maxFileSize:" + maxSize.ToString() + ",");
            writer.Write("showProgress:" + BoolJs(ShowProgress) + ",showQueue:" + BoolJs(ShowQueue) + ",");
            writer.Write("hiddenFieldId:'" + ClientID + "_guids'");
            if (!string.IsNullOrEmpty(OnClientChange))
            {
                // Every optional entry from here on starts with its own comma. OnClientChange is
                // written as a raw script expression, not a quoted string.
                writer.Write(",onChange:" + OnClientChange);
            }
            var bindings = GetClientElementBindings();
            if (bindings != null)
            {
                foreach (var binding in bindings)
                {
                    // Keys are written bare and values quoted, for example
                    // browseButton:'PickButton'.
                    writer.Write("," + binding.Key + ":'" + EscapeJs(binding.Value) + "'");
                }
            }
            var strings = GetClientStringOverrides();
            if (strings != null)
            {
                var entries = new List<string>();
                foreach (var entry in strings)
                {
                    entries.Add("'" + EscapeJs(entry.Key) + "':'" + EscapeJs(entry.Value) + "'");
                }
                // For example strings:{'fileTooLarge':'{name} is over {max}'}.
                writer.Write(",strings:{" + string.Join(",", entries) + "}");
            }
            if (AutoPostBack && Page != null)
            {
                // With AutoPostBack, the page posts back once the client queue finishes, with an
                // empty event argument.
                writer.Write(",onQueueComplete:function(){ " + Page.ClientScript.GetPostBackEventReference(this, string.Empty) + " }");
            }
            writer.Write("});");
            if (EmitLegacyClientApi)
            {
                // Written inside init after create, so getInstance can find the instance it
                // attaches to.
                writer.Write(BuildLegacyClientApiScript(ClientID));
            }
            writer.Write("}if(typeof AjaxUploader!=='undefined'){init();}else if(document.readyState==='loading'){document.addEventListener('DOMContentLoaded',init);}else{window.addEventListener('load',init);}})();</script>");

            writer.RenderEndTag();
        }
    }
}
