/*
 * Renders a WebForms div that hosts a client-side multi-file uploader in attachment mode, and
 * turns the file identifiers posted back in a hidden field into server events. OnPreRender
 * registers the shared stylesheet and script from the configured handler URL. Render writes the
 * markup, a hidden field named by UniqueID and an inline script that calls AjaxUploader.create
 * with settings read from ViewState. On postback, LoadPostData parses that field into
 * UploadedFileGuids. When it reports a change, RaisePostDataChangedEvent looks each identifier up
 * through UploadService and raises FileValidating and FileUploaded per file, then UploadCompleted;
 * Items does the same lookup on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxUploader.Events;
using AjaxUploader.Licensing;
using AjaxUploader.Models;
using AjaxUploader.Services;

namespace AjaxUploader.Controls
{
    [DefaultProperty("MaxFiles")]
    [ToolboxData("<{0}:AjaxAttachments runat=\"server\" />")]
    public class AjaxAttachments : WebControl, IPostBackDataHandler
    {
        /// <summary>
        /// Resolves a stored file's metadata from its GUID for Items and RaisePostDataChangedEvent;
        /// an id with no record comes back null and is skipped in both.
        /// </summary>
        private readonly UploadService _uploadService = new UploadService();
        /// <summary>
        /// Shared serializer, used only when the posted hidden value looks like a JSON array.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public AjaxAttachments() : base(HtmlTextWriterTag.Div)
        {
            // The list starts empty on every request and is filled only by LoadPostData, since it
            // is not written to ViewState.
            UploadedFileGuids = new List<Guid>();
        }

        public event EventHandler<FileValidatingEventArgs> FileValidating;
        public event EventHandler<FileUploadedEventArgs> FileUploaded;
        public event EventHandler UploadCompleted;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<UploadedFile> Items
        {
            get
            {
                // A new list is built on every read, with one GetFileInfo call per GUID, so
                // repeated reads repeat the lookups and edits to the returned list do not change
                // the control.
                var result = new List<UploadedFile>();
                foreach (var id in UploadedFileGuids)
                {
                    var fileInfo = _uploadService.GetFileInfo(id);
                    if (fileInfo != null)
                        result.Add(new UploadedFile(fileInfo));
                }
                return result;
            }
        }

        [Category("Behavior"), DefaultValue(false)]
        public bool AutoPostBack
        {
            // Each ViewState-backed property returns the same default as its DefaultValue
            // attribute while its key is unset.
            get { return (bool?)ViewState["AutoPostBack"] ?? false; }
            set { ViewState["AutoPostBack"] = value; }
        }

        [Category("Behavior"), DefaultValue(10)]
        public int MaxFiles
        {
            get { return (int?)ViewState["MaxFiles"] ?? 10; }
            set { ViewState["MaxFiles"] = value; }
        }

        [Category("Behavior"), DefaultValue("")]
        public string Extensions
        {
            get { return (string)ViewState["Extensions"] ?? ""; }
            set { ViewState["Extensions"] = value; }
        }

        [Category("Behavior"), DefaultValue("")]
        public string MaxSize
        {
            // Kept as text such as "5MB" and turned into bytes by ParseSize only at render time.
            get { return (string)ViewState["MaxSize"] ?? ""; }
            set { ViewState["MaxSize"] = value; }
        }

        [Category("Behavior"), DefaultValue("")]
        public string UploadUrl
        {
            get { return (string)ViewState["UploadUrl"] ?? ""; }
            set { ViewState["UploadUrl"] = value; }
        }

        [Category("Appearance"), DefaultValue(true)]
        public bool ShowSize
        {
            get { return (bool?)ViewState["ShowSize"] ?? true; }
            set { ViewState["ShowSize"] = value; }
        }

        [Category("Behavior"), DefaultValue(true)]
        public bool Removable
        {
            get { return (bool?)ViewState["Removable"] ?? true; }
            set { ViewState["Removable"] = value; }
        }

        [Category("ClientCallbacks"), DefaultValue("")]
        public string OnClientChange
        {
            // Written unquoted into the init script as the onChange value, so it must be a
            // JavaScript expression such as a function name, not plain text.
            get { return (string)ViewState["OnClientChange"] ?? ""; }
            set { ViewState["OnClientChange"] = value; }
        }

        [Category("Appearance"), DefaultValue("Attach Files")]
        public string ButtonText
        {
            get { return (string)ViewState["ButtonText"] ?? "Attach Files"; }
            set { ViewState["ButtonText"] = value; }
        }

        [Browsable(false)]
        public List<Guid> UploadedFileGuids { get; private set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Both resources are keyed on typeof(AjaxFileUpload), so a page holding several of
            // these controls includes the stylesheet and script once.
            var handlerUrl = AjaxUploaderConfig.ResolvedHandlerUrl;
            var cssUrl = AjaxUploaderConfig.VersionedResourceUrl(handlerUrl, "css");
            var cssRef = string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />",
                HttpUtility.HtmlAttributeEncode(cssUrl));
            Page.ClientScript.RegisterClientScriptBlock(typeof(AjaxFileUpload), "AjaxUploaderCSS", cssRef, false);
            Page.ClientScript.RegisterClientScriptInclude(typeof(AjaxFileUpload), "AjaxUploaderJS", AjaxUploaderConfig.VersionedResourceUrl(handlerUrl, "js"));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var handlerUrl = AjaxUploaderConfig.ResolvedHandlerUrl;
            // With no UploadUrl set, a handler URL of "/au.axd" gives "/au.axd/upload".
            var uploadUrl = !string.IsNullOrEmpty(UploadUrl) ? UploadUrl : (handlerUrl + "/upload");

            var licensed = LicenseService.IsLicensed();

            // For example "2MB" gives 2097152; an empty or unparsable value falls back to the
            // configured maximum.
            var maxSize = ParseSize(MaxSize, AjaxUploaderConfig.MaxFileSizeBytes);

            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-attachments");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // Header with select button + file input + count
            writer.Write("<div class=\"au-attachments-header\">\n");
            writer.Write("<button type=\"button\" class=\"au-select-btn\">");
            writer.WriteEncodedText(ButtonText);
            writer.Write("</button>\n");
            writer.Write("<input type=\"file\" class=\"au-file-input\" multiple style=\"display:none\" />\n");
            writer.Write("<span class=\"au-attachments-count\"></span>\n");
            writer.Write("</div>");
            writer.Write("<div class=\"au-attachments-list\"></div>");
            writer.Write("<div class=\"au-progress\" style=\"display:none\"><div class=\"au-progress-bar\"><div class=\"au-progress-fill\"></div></div><div class=\"au-progress-text\"></div></div>");

            // Unlicensed nag
            if (!licensed)
            {
                writer.Write("<div style=\"font-size:11px;color:#999;margin-top:4px;\">Unlicensed &mdash; <a href=\"https://vendor.example/Order\" target=\"_blank\" style=\"color:#0891b2;\">Purchase a license</a></div>");
            }

            // Hidden field for GUID values
            writer.Write("<input type=\"hidden\" name=\"");
            // The name is UniqueID so the browser posts the value under the key LoadPostData
            // reads, while the id ends in "_guids" to match the hiddenFieldId handed to the
            // script.
            writer.Write(UniqueID);
            writer.Write("\" id=\"");
            writer.Write(ClientID);
            writer.Write("_guids\" value=\"\" />");

            // Initialization script
            writer.Write("<script>(function(){");
            writer.Write("function init(){");
            writer.Write("AjaxUploader.create(document.getElementById('");
            writer.Write(ClientID);
            writer.Write("'),{");
            // String options sit inside single quotes and go through EscapeJs, while numbers and
            // booleans are written bare.
            writer.Write("uploadUrl:'" + EscapeJs(uploadUrl) + "',");
            writer.Write("multiple:true,autoUpload:true,");
            writer.Write("maxFiles:" + MaxFiles.ToString() + ",");
            writer.Write("allowedExtensions:'" + EscapeJs(Extensions) + "',");
            writer.Write("maxFileSize:" + maxSize.ToString() + ",");
            writer.Write("attachmentMode:true,");
            writer.Write("showFileSize:" + BoolJs(ShowSize) + ",");
            writer.Write("removable:" + BoolJs(Removable) + ",");
            if (AutoPostBack && Page != null)
            {
                // When the upload queue finishes, the page posts back to this control, which runs
                // LoadPostData on the new hidden value.
                writer.Write("onQueueComplete:function(){ " + Page.ClientScript.GetPostBackEventReference(this, string.Empty) + " },");
            }
            // This is the last fixed entry and has no trailing comma, so onChange is appended with
            // a leading comma to keep the object literal valid.
            writer.Write("hiddenFieldId:'" + ClientID + "_guids'");
            if (!string.IsNullOrEmpty(OnClientChange))
            {
                writer.Write(",onChange:" + OnClientChange);
            }
            writer.Write("});}");
            // Init runs at once if the script is already loaded, otherwise on DOMContentLoaded
            // while the document is still parsing, or on window load after that.
            writer.Write("if(typeof AjaxUploader!=='undefined'){init();}");
            writer.Write("else if(document.readyState==='loading'){document.addEventListener('DOMContentLoaded',init);}");
            writer.Write("else{window.addEventListener('load',init);}");
            writer.Write("})();</script>");

            writer.RenderEndTag();
        }

        internal static long ParseSize(string size, long defaultValue)
        {
            // Units are 1024-based and case-insensitive after trimming: "1.5mb" becomes 1572864, a
            // bare number is taken as bytes, and something like "10B" returns the default.
            if (string.IsNullOrEmpty(size)) return defaultValue;
            size = size.Trim().ToUpperInvariant();
            long result;
            double amount;
            if (size.EndsWith("GB") && double.TryParse(size.Substring(0, size.Length - 2), out amount))
                return (long)(amount * 1024 * 1024 * 1024);
            if (size.EndsWith("MB") && double.TryParse(size.Substring(0, size.Length - 2), out amount))
                return (long)(amount * 1024 * 1024);
            if (size.EndsWith("KB") && double.TryParse(size.Substring(0, size.Length - 2), out amount))
                return (long)(amount * 1024);
            if (long.TryParse(size, out result))
                return result;
            return defaultValue;
        }

        internal static string BoolJs(bool value)
        {
            return value ? "true" : "false";
        }

        internal static string EscapeJs(string value)
        {
            // Null or empty input becomes an empty JavaScript string literal in the output.
            if (string.IsNullOrEmpty(value)) return "";
            return HttpUtility.JavaScriptStringEncode(value);
        }

        public virtual bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            // The value is read by UniqueID, the name Render gave the hidden field.
            var val = postCollection[UniqueID];
            if (!string.IsNullOrEmpty(val))
            {
                IEnumerable<string> guidStrings;
                // The field may hold a JSON array of strings or a comma-separated list; JSON that
                // fails to deserialize is split on commas instead.
                if (val.TrimStart().StartsWith("[", StringComparison.Ordinal))
                {
                    try
                    {
                        IEnumerable<string> parsed = Json.Deserialize<List<string>>(val);
                        guidStrings = parsed ?? new string[0];
                    }
                    catch
                    {
                        guidStrings = val.Split(',');
                    }
                }
                else
                {
                    guidStrings = val.Split(',');
                }

                // The list is replaced, and entries that do not parse as GUIDs are dropped
                // silently, so "abc, <guid>" keeps one entry.
                UploadedFileGuids.Clear();
                foreach (var s in guidStrings)
                {
                    Guid parsed;
                    if (Guid.TryParse((s ?? string.Empty).Trim(), out parsed))
                        UploadedFileGuids.Add(parsed);
                }
                // Any post with at least one valid GUID counts as a change, even if the set is
                // unchanged, so the file events fire on each such postback.
                return UploadedFileGuids.Count > 0;
            }
            // If field was absent from post (file removed client-side), clear GUIDs
            if (UploadedFileGuids.Count > 0)
            {
                UploadedFileGuids.Clear();
                return true;
            }
            // An empty field with an already empty list reports no change.
            return false;
        }

        public virtual void RaisePostDataChangedEvent()
        {
            // Fire FileValidating/FileUploaded events for each uploaded file
            foreach (var guid in UploadedFileGuids)
            {
                // Identifiers with no stored record raise neither FileValidating nor FileUploaded.
                var fileInfo = _uploadService.GetFileInfo(guid);
                if (fileInfo == null) continue;

                if (FileValidating != null)
                {
                    // With no stored content type, one is guessed from the file name's extension,
                    // and the same fallback is repeated for FileUploaded.
                    var validateArgs = new FileValidatingEventArgs
                    {
                        FileName = fileInfo.FileName,
                        FileSize = fileInfo.FileSize,
                        ContentType = fileInfo.ContentType ?? System.Web.MimeMapping.GetMimeMapping(fileInfo.FileName ?? string.Empty)
                    };
                    FileValidating(this, validateArgs);
                    // Cancel skips FileUploaded for this file only; the loop goes on to the next
                    // GUID.
                    if (validateArgs.Cancel) continue;
                }

                if (FileUploaded != null)
                {
                    FileUploaded(this, new FileUploadedEventArgs
                    {
                        FileGuid = guid,
                        FileName = fileInfo.FileName,
                        FileSize = fileInfo.FileSize,
                        ContentType = fileInfo.ContentType ?? System.Web.MimeMapping.GetMimeMapping(fileInfo.FileName ?? string.Empty),
                        RelativePath = fileInfo.RelativePath
                    });
                }
            }

            // Raised once after the loop, even when every file was cancelled or missing.
            if (UploadCompleted != null)
            {
                UploadCompleted(this, EventArgs.Empty);
            }
        }
    }
}
