/*
 * Keeps a list of attachments in view state and leaves the actual file picking and sending to a
 * client-side uploader script. Render writes a select button, a hidden file input, a list
 * container, progress markup, a hidden field posted under UniqueID, and a script that creates the
 * client uploader from the control's settings. A second script then pushes the stored attachments
 * back to that client instance. On postback, LoadPostData and RaisePostDataChangedEvent rebuild
 * the stored list from the posted file guids, look up new guids through UploadService, and raise
 * per-file events followed by one batch event. Upload, AddCustomAttachment and the Delete methods
 * change the same list, which GetStates and SaveStates read and write under a single view state
 * key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxUploader.Models;
using AjaxUploader.Services;

namespace GartaTra
{
    /// <summary>
    /// Attachment list control built on AjaxAttachments. Almost every setting is kept in view state
    /// and falls back to a fixed default when its key is absent.
    /// </summary>
    [Designer(typeof(Design.UploadAttachmentsDesigner))]
    public class UploadAttachments : AjaxUploader.Controls.AjaxAttachments
    {
        /// <summary>
        /// Created on the first read of Items and bound to this control, so every later read
        /// returns the same collection.
        /// </summary>
        private AttachmentItemCollection _items;
        private TableStyle _tableStyle;
        private TableItemStyle _headerRowStyle;
        private Style _itemCheckStyle;
        private TableItemStyle _itemCellStyle;
        /// <summary>
        /// Held in a plain field, not in view state, so it has to be assigned again on each request
        /// before AddCustomAttachment runs.
        /// </summary>
        private IAttachmentProvider _customProvider;
        private ITemplate _itemTemplate;
        private Style _itemLabelStyle;
        /// <summary>
        /// One service per control instance. It stores streams passed to Upload and resolves file
        /// info by guid for postbacks and GetUploadedFile.
        /// </summary>
        private readonly UploadService _uploadService = new UploadService();
        /// <summary>
        /// Reused by Render to turn the visible attachments into the JSON array handed to the
        /// client instance.
        /// </summary>
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        private readonly WebControl _itemsTable = new WebControl(HtmlTextWriterTag.Table);
        /// <summary>
        /// Its size and extension limits are copied onto MaxSize and Extensions by
        /// ApplyValidateOptions during prerender, not at the moment they are set.
        /// </summary>
        private readonly UploaderValidateOption _validateOption = new UploaderValidateOption();
        /// <summary>
        /// Never rendered as a server button. Render copies only its text, enabled flag and styles
        /// into a plain HTML button element.
        /// </summary>
        private readonly Button _insertButton = new Button();
        private readonly Button _cancelButton = new Button();
        private readonly Panel _progressPanel = new Panel();
        private readonly Label _progressLabel = new Label();

        public UploadAttachments()
        {
            // Gives ButtonText and the insert button the same starting label, so OnPreRender and
            // Render agree whichever one they read.
            ButtonText = "Upload multiple files";
            _insertButton.Text = ButtonText;
        }

        [DefaultValue(true)]
        public bool AutoPostBack
        {
            // Same pattern as the other view state properties: a missing key yields the default
            // through ??, so null is never cast to bool. Assigning any value, the default
            // included, stores it explicitly.
            get { return (bool)(ViewState["AutoPostBack"] ?? true); }
            set { ViewState["AutoPostBack"] = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AttachmentItemCollection Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new AttachmentItemCollection(this);
                }

                return _items;
            }
        }

        [DefaultValue("Upload multiple files")]
        public string InsertText
        {
            // InsertText has no storage of its own; it reads ButtonText.
            get { return ButtonText; }
            set
            {
                // The setter writes both places because OnPreRender and Render prefer the button
                // text and fall back to ButtonText only when that text is empty.
                ButtonText = value;
                _insertButton.Text = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Button InsertButton
        {
            get { return _insertButton; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style InsertButtonStyle
        {
            get { return _insertButton.ControlStyle; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UploaderValidateOption ValidateOption
        {
            get { return _validateOption; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableStyle TableStyle
        {
            // Created lazily and then kept, so markup or code can set sub-properties on one
            // lasting instance.
            get { return _tableStyle ?? (_tableStyle = new TableStyle()); }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle HeaderRowStyle
        {
            get { return _headerRowStyle ?? (_headerRowStyle = new TableItemStyle()); }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style ItemCheckStyle
        {
            get { return _itemCheckStyle ?? (_itemCheckStyle = new Style()); }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle ItemCellStyle
        {
            get { return _itemCellStyle ?? (_itemCellStyle = new TableItemStyle()); }
        }

        [DefaultValue(null)]
        public IAttachmentProvider CustomProvider
        {
            get { return _customProvider; }
            set { _customProvider = value; }
        }

        [DefaultValue(true)]
        public bool HideNoItemTable
        {
            get { return (bool)(ViewState["HideNoItemTable"] ?? true); }
            set { ViewState["HideNoItemTable"] = value; }
        }

        [DefaultValue(true)]
        public bool MultipleFilesUpload
        {
            get { return (bool)(ViewState["MultipleFilesUpload"] ?? true); }
            set { ViewState["MultipleFilesUpload"] = value; }
        }

        [DefaultValue(false)]
        public bool ManualStartUpload
        {
            get { return (bool)(ViewState["ManualStartUpload"] ?? false); }
            set { ViewState["ManualStartUpload"] = value; }
        }

        [DefaultValue("")]
        public string DropZoneID
        {
            get { return (string)(ViewState["DropZoneID"] ?? string.Empty); }
            set { ViewState["DropZoneID"] = value; }
        }

        [DefaultValue(true)]
        public bool ShowQueueTable
        {
            get { return (bool)(ViewState["ShowQueueTable"] ?? true); }
            set { ViewState["ShowQueueTable"] = value; }
        }

        [DefaultValue(UploadType.Auto)]
        public UploadType UploadType
        {
            // The nullable cast turns a missing entry into null so that ?? can supply Auto.
            get { return (UploadType?)ViewState["UploadType"] ?? UploadType.Auto; }
            set { ViewState["UploadType"] = value; }
        }

        [DefaultValue(true)]
        public bool ShowTableHeader
        {
            get { return (bool)(ViewState["ShowTableHeader"] ?? true); }
            set { ViewState["ShowTableHeader"] = value; }
        }

        [DefaultValue(true)]
        public bool ShowFileIcons
        {
            get { return (bool)(ViewState["ShowFileIcons"] ?? true); }
            set { ViewState["ShowFileIcons"] = value; }
        }

        [DefaultValue(false)]
        public bool ShowCheckBoxes
        {
            get { return (bool)(ViewState["ShowCheckBoxes"] ?? false); }
            set { ViewState["ShowCheckBoxes"] = value; }
        }

        [DefaultValue(true)]
        public bool ShowRemoveButtons
        {
            get { return (bool)(ViewState["ShowRemoveButtons"] ?? true); }
            set { ViewState["ShowRemoveButtons"] = value; }
        }

        [DefaultValue(false)]
        public bool ShowRemoveButtonsAsText
        {
            get { return (bool)(ViewState["ShowRemoveButtonsAsText"] ?? false); }
            set { ViewState["ShowRemoveButtonsAsText"] = value; }
        }

        [DefaultValue("Remove")]
        public string RemoveButtonText
        {
            get { return (string)ViewState["RemoveButtonText"] ?? "Remove"; }
            set { ViewState["RemoveButtonText"] = value; }
        }

        [DefaultValue(AttachmentItemBehavior.AutoRemove)]
        public AttachmentItemBehavior RemoveButtonBehavior
        {
            get { return (AttachmentItemBehavior)(ViewState["RemoveButtonBehavior"] ?? AttachmentItemBehavior.AutoRemove); }
            set { ViewState["RemoveButtonBehavior"] = value; }
        }

        [DefaultValue(false)]
        public bool ShowActionButtons
        {
            get { return (bool)(ViewState["ShowActionButtons"] ?? false); }
            set { ViewState["ShowActionButtons"] = value; }
        }

        [DefaultValue("Action")]
        public string ActionButtonText
        {
            get { return (string)ViewState["ActionButtonText"] ?? "Action"; }
            set { ViewState["ActionButtonText"] = value; }
        }

        [DefaultValue(AttachmentItemBehavior.None)]
        public AttachmentItemBehavior ActionButtonBehavior
        {
            get { return (AttachmentItemBehavior)(ViewState["ActionButtonBehavior"] ?? AttachmentItemBehavior.None); }
            set { ViewState["ActionButtonBehavior"] = value; }
        }

        [DefaultValue("")]
        public string TableHeaderTemplate
        {
            // When unset, returns header markup for two cells: a narrow empty one and one reading
            // Files.
            get { return (string)ViewState["TableHeaderTemplate"] ?? "<th nowrap='nowrap' style='width:1px'></th><th>Files</th>"; }
            set { ViewState["TableHeaderTemplate"] = value; }
        }

        [DefaultValue("")]
        public string TemplateHeaderText
        {
            get { return (string)ViewState["TemplateHeaderText"] ?? string.Empty; }
            set { ViewState["TemplateHeaderText"] = value; }
        }

        [DefaultValue("")]
        public string RemoveHeaderText
        {
            get { return (string)ViewState["RemoveHeaderText"] ?? string.Empty; }
            set { ViewState["RemoveHeaderText"] = value; }
        }

        [DefaultValue("")]
        public string ActionHeaderText
        {
            get { return (string)ViewState["ActionHeaderText"] ?? string.Empty; }
            set { ViewState["ActionHeaderText"] = value; }
        }

        [DefaultValue("")]
        public string AttachmentTableStyle
        {
            get { return (string)ViewState["AttachmentTableStyle"] ?? string.Empty; }
            set { ViewState["AttachmentTableStyle"] = value; }
        }

        [DefaultValue("")]
        public string AttachmentTRStyle
        {
            get { return (string)ViewState["AttachmentTRStyle"] ?? string.Empty; }
            set { ViewState["AttachmentTRStyle"] = value; }
        }

        [DefaultValue(null)]
        [TemplateContainer(typeof(AttachmentItem))]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ITemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set { _itemTemplate = value; }
        }

        [DefaultValue(AttachmentItemTemplatePosition.AnotherCell)]
        public AttachmentItemTemplatePosition ItemTemplatePosition
        {
            get { return (AttachmentItemTemplatePosition)(ViewState["ItemTemplatePosition"] ?? AttachmentItemTemplatePosition.AnotherCell); }
            set { ViewState["ItemTemplatePosition"] = value; }
        }

        public event AttachmentItemEventHandler AttachmentActionClicked;

        public event AttachmentItemEventHandler AttachmentAdded;

        public event AttachmentItemEventHandler AttachmentCheckChanged;

        public event AttachmentItemEventHandler AttachmentCreated;

        public event AttachmentItemEventHandler AttachmentDataBound;

        public event AttachmentItemEventHandler AttachmentHided;

        public event AttachmentItemEventHandler AttachmentRemoveClicked;

        public event UploaderEventHandler FileUploaded;

        public void AddCustomAttachment(Guid fileguid)
        {
            // Without a provider nothing can be looked up, so this fails before any query is
            // opened.
            if (CustomProvider == null)
            {
                throw new InvalidOperationException("CustomProvider is not set.");
            }

            // The query handle is passed to every provider call below and is closed in the finally
            // block. That also happens when FileExists returns false and the FileNotFoundException
            // leaves, or when a getter throws.
            var query = CustomProvider.OpenQuery(fileguid);
            try
            {
                if (!CustomProvider.FileExists(fileguid, query))
                {
                    throw new FileNotFoundException("Attachment not found.", fileguid.ToString());
                }

                // IsCustom keeps this entry through later postbacks no matter which guids the
                // client posts; RaisePostDataChangedEvent copies custom entries over
                // unconditionally. No events are raised for it here.
                var state = new AttachmentItemState
                {
                    FileGuid = fileguid,
                    FileName = CustomProvider.GetFileName(fileguid, query),
                    FileSize = CustomProvider.GetFileSize(fileguid, query),
                    IsCustom = true,
                    Checked = true,
                    Visible = true
                };

                var states = GetStates();
                states.Add(state);
                // Adding to the list changes it in place; reassigning it through SaveStates is
                // what marks the view state entry as changed.
                SaveStates(states);
            }
            finally
            {
                CustomProvider.CloseQuery(query);
            }
        }

        public void DeleteAllAttachments()
        {
            // Iterates a copy taken by ToArray, so any change Delete makes to the collection
            // cannot disturb the loop.
            foreach (var item in Items.ToArray())
            {
                item.Delete();
            }
        }

        public void DeleteAttachment(int index)
        {
            Items[index].Delete();
        }

        public void DeleteUncheckedAttachments()
        {
            // Only items whose Checked is false are deleted. The copy from ToArray is filtered, so
            // deletions do not upset the enumeration.
            foreach (var item in Items.ToArray().Where(item => !item.Checked))
            {
                item.Delete();
            }
        }

        public int GetAttachmentCount()
        {
            // Counts straight from view state, not Items, and only Visible entries. For example,
            // three stored entries with one hidden give 2.
            return GetStates().Count(s => s.Visible);
        }

        public WebControl GetItemsTable()
        {
            return _itemsTable;
        }

        public override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            // An emptied field drops the attachments that this page listed.
            return base.LoadPostData(postDataKey, postCollection) || GetStates().Count > 0;
        }

        /// <summary>
        /// Replaces the stored list with custom entries plus the entries whose guid was posted.
        /// Example: stored A (custom), B and C, posted B and D, and the service knows D. The result
        /// is A, B, D, with events raised only for D. C is dropped because its guid was not posted.
        /// </summary>
        public override void RaisePostDataChangedEvent()
        {
            var states = GetStates();
            // ToDictionary requires FileGuid to be unique across the stored entries; a repeated
            // guid throws ArgumentException here.
            var existing = states.ToDictionary(s => s.FileGuid, s => s);
            // Custom entries start the new list, so they survive even when their guid is absent
            // from the post.
            var keptStates = states.Where(s => s.IsCustom).ToList();
            var created = new List<AttachmentItem>();

            // Distinct makes a guid posted twice produce at most one entry and one set of events.
            foreach (var fileGuid in UploadedFileGuids.Distinct())
            {
                // A guid that is already stored is shown again rather than recreated, and it
                // raises no events.
                if (existing.TryGetValue(fileGuid, out var state))
                {
                    state.Visible = true;
                    // Custom entries are already in keptStates from the start, so only non-custom
                    // ones are added here; each entry appears once.
                    if (!state.IsCustom)
                    {
                        keptStates.Add(state);
                    }
                    continue;
                }

                var info = _uploadService.GetFileInfo(fileGuid);
                // A guid the upload service cannot resolve is skipped quietly: no entry and no
                // event.
                if (info == null)
                {
                    continue;
                }

                state = new AttachmentItemState
                {
                    FileGuid = fileGuid,
                    FileName = info.FileName,
                    FileSize = (int)Math.Min(info.FileSize, int.MaxValue),
                    Checked = true,
                    Visible = true
                };

                keptStates.Add(state);
                created.Add(new AttachmentItem(this, state));
            }

            // Saved before any event fires, so handlers that read Items or GetAttachmentCount
            // already see the rebuilt list.
            SaveStates(keptStates);

            var uploaderArgs = new List<UploaderEventArgs>();
            // For each new file the events fire in the same order: FileValidating,
            // AttachmentCreated, AttachmentAdded, then FileUploaded.
            foreach (var item in created)
            {
                // Each file gets a fresh Uploader and one args object. That object is passed to
                // FileValidating and FileUploaded and kept for the batch event.
                var args = new UploaderEventArgs(new Uploader(), item.FileGuid, item.FileName, item.FileSize);
                OnFileValidating(args);
                OnAttachmentCreated(new AttachmentItemEventArgs(item));
                OnAttachmentAdded(new AttachmentItemEventArgs(item));
                OnFileUploaded(args);
                uploaderArgs.Add(args);
            }

            // UploadCompleted fires once per postback, and only when at least one new file was
            // added.
            if (uploaderArgs.Count > 0)
            {
                OnUploadCompleted(uploaderArgs.ToArray());
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs before base.OnPreRender so that the base control, and Render later on, see
            // MaxSize and Extensions already updated from ValidateOption.
            ApplyValidateOptions();
            // An empty insert button text falls back to InsertText, which is ButtonText itself,
            // leaving it unchanged.
            ButtonText = string.IsNullOrEmpty(_insertButton.Text) ? InsertText : _insertButton.Text;
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Snapshot of the visible items as guid, name and size objects. It reaches the client
            // only through the sync script at the end of Render.
            var states = Items
                .ToArray()
                .Where(i => i.Visible)
                .Select(i => new
                {
                    guid = i.FileGuid,
                    name = i.FileName,
                    size = i.FileSize
                })
                .ToArray();

            var uploadHandlerUrl = AjaxUploader.AjaxUploaderConfig.ResolvedHandlerUrl;
            // An explicit UploadUrl wins; otherwise the configured handler URL gets "/upload"
            // appended.
            var resolvedUploadUrl = !string.IsNullOrEmpty(UploadUrl) ? UploadUrl : uploadHandlerUrl + "/upload";
            // The MaxSize string is converted to bytes. When it is empty or unreadable, the
            // configured maximum file size is used instead.
            var resolvedMaxSize = ParseLegacySize(MaxSize, AjaxUploader.AjaxUploaderConfig.MaxFileSizeBytes);

            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-attachments");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-attachments-header");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-select-btn");
            // Mirrors a disabled insert button onto the HTML button.
            if (!_insertButton.Enabled)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }

            // First writes the attributes from the button's control style, then each of its inline
            // style entries one by one.
            _insertButton.ControlStyle.AddAttributesToRender(writer, _insertButton);
            foreach (string key in _insertButton.Style.Keys)
            {
                writer.AddStyleAttribute(key, _insertButton.Style[key]);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Button);
            // The label is HTML-encoded. An empty button text falls back to ButtonText.
            writer.WriteEncodedText(string.IsNullOrEmpty(_insertButton.Text) ? ButtonText : _insertButton.Text);
            writer.RenderEndTag();

            // The file input is kept out of view with display:none. It carries the multiple
            // attribute only when MultipleFilesUpload is true.
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-file-input");
            if (MultipleFilesUpload)
            {
                writer.AddAttribute("multiple", "multiple");
            }
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-attachments-count");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.RenderEndTag();
            writer.RenderEndTag();

            // Both branches write the same list container so the client script always finds it.
            // ShowQueueTable only decides whether it starts hidden.
            if (ShowQueueTable)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-attachments-list");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();
            }
            else
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "au-attachments-list");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();
            }

            // The progress markup starts hidden.
            writer.Write("<div class=\"au-progress\" style=\"display:none\"><div class=\"au-progress-bar\"><div class=\"au-progress-fill\"></div></div><div class=\"au-progress-text\"></div></div>");
            // The hidden field is posted under UniqueID, the same key CheckPostBackData reads. Its
            // id, ClientID plus "_guids", is the hiddenFieldId given to the client script. It is
            // written empty.
            writer.Write("<input type=\"hidden\" name=\"");
            writer.Write(UniqueID);
            writer.Write("\" id=\"");
            writer.Write(ClientID);
            writer.Write("_guids\" value=\"\" />");

            // Option values come from the control's settings. Strings go through EscapeJs inside
            // single quotes, and booleans become JavaScript literals through BoolJs.
            writer.Write("<script>(function(){function init(){AjaxUploader.create(document.getElementById('");
            writer.Write(ClientID);
            writer.Write("'),{");
            writer.Write("uploadUrl:'" + EscapeJs(resolvedUploadUrl) + "',");
            writer.Write("multiple:" + BoolJs(MultipleFilesUpload) + ",");
            // autoUpload is the inverse of ManualStartUpload, so the default false means files
            // start uploading at once.
            writer.Write("autoUpload:" + BoolJs(!ManualStartUpload) + ",");
            writer.Write("maxFiles:" + MaxFiles.ToString() + ",");
            writer.Write("allowedExtensions:'" + EscapeJs(Extensions) + "',");
            writer.Write("maxFileSize:" + resolvedMaxSize.ToString() + ",");
            writer.Write("attachmentMode:true,");
            writer.Write("showFileSize:" + BoolJs(ShowSize) + ",");
            writer.Write("removable:" + BoolJs(Removable) + ",");
            writer.Write("hiddenFieldId:'" + ClientID + "_guids'");
            if (!string.IsNullOrEmpty(DropZoneID))
            {
                writer.Write(",dropZoneId:'" + EscapeJs(DropZoneID) + "'");
            }
            // OnClientChange is written as a script expression, not as a quoted string, so it must
            // be valid JavaScript such as a function name.
            if (!string.IsNullOrEmpty(OnClientChange))
            {
                writer.Write(",onChange:" + OnClientChange);
            }
            // With AutoPostBack on, finishing the queue posts back to this control. A global
            // GartaTra_AjaxUploader_OnPostback function returning exactly false cancels that
            // postback.
            if (AutoPostBack && Page != null)
            {
                var postBackReference = Page.ClientScript.GetPostBackEventReference(this, string.Empty);
                writer.Write(",onQueueComplete:function(){ if(typeof GartaTra_AjaxUploader_OnPostback==='function'&&GartaTra_AjaxUploader_OnPostback()===false)return; " + postBackReference + " }");
            }

            // The strings object is written only when at least one message is set; a comma goes
            // before every entry except the first.
            var legacyStringOverrides = GetLegacyStringOverrides();
            if (legacyStringOverrides.Count > 0)
            {
                writer.Write(",strings:{");
                var first = true;
                foreach (var kv in legacyStringOverrides)
                {
                    if (!first)
                    {
                        writer.Write(",");
                    }

                    writer.Write("'" + EscapeJs(kv.Key) + "':'" + EscapeJs(kv.Value) + "'");
                    first = false;
                }
                writer.Write("}");
            }

            writer.Write("});");
            // Appends the legacy client API script that AjaxFileUpload builds for this ClientID.
            writer.Write(AjaxUploader.Controls.AjaxFileUpload.BuildLegacyClientApiScript(ClientID));
            // init runs at once if the AjaxUploader global already exists. Otherwise it waits for
            // DOMContentLoaded while the document is still loading, or for window load after that.
            writer.Write("}if(typeof AjaxUploader!=='undefined'){init();}else if(document.readyState==='loading'){document.addEventListener('DOMContentLoaded',init);}else{window.addEventListener('load',init);}})();</script>");

            // Emitted only when there are visible attachments. It sets completedFiles on the
            // client instance to the JSON array, then calls _renderAttachments and
            // _syncHiddenField if the instance has them.
            if (states.Length > 0)
            {
                writer.Write("<script>(function(){function sync(){var i=AjaxUploader.getInstance('");
                writer.Write(ClientID);
                writer.Write("');if(!i)return;i.completedFiles=");
                writer.Write(_json.Serialize(states));
                writer.Write(";if(i._renderAttachments)i._renderAttachments();if(i._syncHiddenField)i._syncHiddenField();}if(typeof AjaxUploader!=='undefined'){sync();}else if(document.readyState==='loading'){document.addEventListener('DOMContentLoaded',sync);}else{window.addEventListener('load',sync);}})();</script>");
            }

            // Closes the outer div opened with the control's ClientID.
            writer.RenderEndTag();
        }

        /// <summary>
        /// Server-side upload. AddUploadedAttachment stores the stream and raises AttachmentCreated
        /// and AttachmentAdded, then FileUploaded follows. Unlike the postback path, no
        /// FileValidating or UploadCompleted is raised.
        /// </summary>
        public void Upload(int filesize, string filename, Stream stream)
        {
            var item = AddUploadedAttachment(filesize, filename, stream);
            OnFileUploaded(new UploaderEventArgs(new Uploader(), item.FileGuid, item.FileName, item.FileSize));
        }

        public void Upload(int filesize, string filename, string temppath)
        {
            // Opens the file read-only. The using block closes the stream once Upload returns or
            // throws; the file itself is left in place.
            using (var stream = File.OpenRead(temppath))
            {
                Upload(filesize, filename, stream);
            }
        }

        /// <summary>
        /// Returns the live list held in view state. On first use it creates an empty list and
        /// stores it, so callers that mutate the result change the stored list directly.
        /// </summary>
        internal List<AttachmentItemState> GetStates()
        {
            var states = ViewState["AttachmentStates"] as List<AttachmentItemState>;
            if (states == null)
            {
                states = new List<AttachmentItemState>();
                ViewState["AttachmentStates"] = states;
            }

            return states;
        }

        internal void SaveStates(List<AttachmentItemState> states)
        {
            // Reassigning the key marks the entry as changed while view state tracking is on,
            // which in-place list edits alone do not. Every mutator calls this after changing the
            // list.
            ViewState["AttachmentStates"] = states;
        }

        /// <summary>
        /// Remove compares by reference, since AttachmentItemState does not override Equals; only
        /// this exact instance is taken out.
        /// </summary>
        internal void RemoveState(AttachmentItemState state)
        {
            var states = GetStates();
            states.Remove(state);
            SaveStates(states);
        }

        /// <summary>
        /// Internal entry points that raise the matching public event for a given item, each with a
        /// new AttachmentItemEventArgs.
        /// </summary>
        internal void NotifyAttachmentCheckChanged(AttachmentItem item)
        {
            OnAttachmentCheckChanged(new AttachmentItemEventArgs(item));
        }

        internal void NotifyAttachmentHidden(AttachmentItem item)
        {
            OnAttachmentHided(new AttachmentItemEventArgs(item));
        }

        internal void NotifyAttachmentRemoveClicked(AttachmentItem item)
        {
            OnAttachmentRemoveClicked(new AttachmentItemEventArgs(item));
        }

        internal void NotifyAttachmentActionClicked(AttachmentItem item)
        {
            OnAttachmentActionClicked(new AttachmentItemEventArgs(item));
        }

        internal AttachmentItem AddUploadedAttachment(int fileSize, string fileName, Stream stream)
        {
            // The MIME type is derived from the file name's extension; a null name is mapped as an
            // empty string.
            var result = _uploadService.UploadFile(stream, fileName, fileSize, MimeMapping.GetMimeMapping(fileName ?? string.Empty));
            // A failed result or a missing guid throws InvalidOperationException with the
            // service's message, or with "Upload failed." when there is none. No state is added in
            // that case.
            if (!result.Success || result.FileGuid == null)
            {
                throw new InvalidOperationException(result.ErrorMessage ?? "Upload failed.");
            }

            var state = new AttachmentItemState
            {
                FileGuid = result.FileGuid.Value,
                FileName = result.FileName ?? fileName,
                FileSize = (int)Math.Min(result.FileSize, int.MaxValue),
                Checked = true,
                Visible = true
            };

            var states = GetStates();
            states.Add(state);
            SaveStates(states);

            var item = new AttachmentItem(this, state);
            // Created is raised before Added, the same order as on the postback path.
            OnAttachmentCreated(new AttachmentItemEventArgs(item));
            OnAttachmentAdded(new AttachmentItemEventArgs(item));
            return item;
        }

        protected virtual void OnAttachmentAdded(AttachmentItemEventArgs args)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke. Every On method here follows this
            // pattern.
            var handler = AttachmentAdded;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnAttachmentCheckChanged(AttachmentItemEventArgs args)
        {
            var handler = AttachmentCheckChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnAttachmentCreated(AttachmentItemEventArgs args)
        {
            var handler = AttachmentCreated;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnAttachmentDataBound(AttachmentItemEventArgs args)
        {
            var handler = AttachmentDataBound;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnAttachmentHided(AttachmentItemEventArgs args)
        {
            var handler = AttachmentHided;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnAttachmentRemoveClicked(AttachmentItemEventArgs args)
        {
            var handler = AttachmentRemoveClicked;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnAttachmentActionClicked(AttachmentItemEventArgs args)
        {
            var handler = AttachmentActionClicked;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnFileUploaded(UploaderEventArgs args)
        {
            var handler = FileUploaded;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Copies ValidateOption onto the base MaxSize and Extensions properties; unset options
        /// leave those properties as they were.
        /// </summary>
        private void ApplyValidateOptions()
        {
            if (_validateOption.MaxSizeKB > 0)
            {
                // Converts kilobytes to a byte string in invariant culture: 500 becomes "512000".
                // A value of 0 or less keeps MaxSize unchanged.
                MaxSize = (_validateOption.MaxSizeKB * 1024L).ToString(CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrEmpty(_validateOption.AllowedFileExtensions))
            {
                // Normalises the list to dotted extensions. "jpg, .png,,gif" splits to "jpg", "
                // .png", "gif"; trimming and removing leading dots gives ".jpg,.png,.gif".
                Extensions = string.Join(",",
                    _validateOption.AllowedFileExtensions
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(ext => "." + ext.Trim().TrimStart('.')));
            }
        }

        /// <summary>
        /// Reads a size with an optional GB, MB or KB suffix, case-insensitive, as binary
        /// multiples. "1.5MB" gives 1572864 and "10 kb" gives 10240, because the float parse
        /// accepts the trailing space. Plain digits are taken as bytes. Anything else, such as "2
        /// B", returns defaultValue.
        /// </summary>
        private static long ParseLegacySize(string size, long defaultValue)
        {
            if (string.IsNullOrEmpty(size))
            {
                return defaultValue;
            }

            size = size.Trim().ToUpperInvariant();
            double val;
            if (size.EndsWith("GB") && double.TryParse(size.Substring(0, size.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                return (long)(val * 1024 * 1024 * 1024);
            if (size.EndsWith("MB") && double.TryParse(size.Substring(0, size.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                return (long)(val * 1024 * 1024);
            if (size.EndsWith("KB") && double.TryParse(size.Substring(0, size.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                return (long)(val * 1024);
            long plain;
            // Only digits without a suffix reach here; "2048" gives 2048, while "1.5" fails this
            // parse and yields the default.
            return long.TryParse(size, out plain) ? plain : defaultValue;
        }

        private static string BoolJs(bool value)
        {
            return value ? "true" : "false";
        }

        private static string EscapeJs(string value)
        {
            // JavaScriptStringEncode is called without its quote option, so Render supplies the
            // surrounding single quotes itself. Null or empty becomes an empty string.
            return string.IsNullOrEmpty(value) ? "" : HttpUtility.JavaScriptStringEncode(value);
        }

        public event UploaderEventHandler FileValidating;
        public event UploaderBatchEventHandler UploadCompleted;

        protected virtual void OnFileValidating(UploaderEventArgs args)
        {
            var handler = FileValidating;
            if (handler != null)
                handler(this, args);
        }

        protected virtual void OnUploadCompleted(UploaderEventArgs[] args)
        {
            var handler = UploadCompleted;
            if (handler != null)
                handler(this, args);
        }

        public void CheckPostBackData()
        {
            // Works only inside a request; without a context or request it does nothing.
            if (Context == null || Context.Request == null)
            {
                return;
            }

            // Reads the hidden field that Render writes. An empty or absent value returns early,
            // so on this path a cleared field leaves the stored attachments as they are.
            var data = Context.Request.Form[UniqueID];
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            // Runs the same two steps the page framework uses for postback data:
            // RaisePostDataChangedEvent runs only when LoadPostData returns true.
            if (LoadPostData(UniqueID, Context.Request.Form))
            {
                RaisePostDataChangedEvent();
            }
        }

        public string GetAdvancedOption(UploaderAdvancedOption name)
        {
            // Each option is stored under "AO-" followed by the enum member's name. An unset
            // option reads as an empty string.
            return (string)(ViewState["AO-" + name.ToString()] ?? string.Empty);
        }

        public void SetAdvancedOption(UploaderAdvancedOption name, string value)
        {
            ViewState["AO-" + name.ToString()] = value;
        }

        public void SetValidationServerData(string data)
        {
            ViewState["ValidationServerData"] = data;
        }

        public string GetBrowserType()
        {
            // Returns an empty string when there is no request or no browser capabilities object.
            return Context != null && Context.Request != null && Context.Request.Browser != null ? Context.Request.Browser.Browser : string.Empty;
        }

        public decimal GetBrowserVersion()
        {
            decimal version;
            var versionStr = Context != null && Context.Request != null && Context.Request.Browser != null ? Context.Request.Browser.Version : string.Empty;
            // Parses with invariant culture: "11.0" gives 11.0m, and a missing or unparsable
            // version gives 0.
            return decimal.TryParse(versionStr, NumberStyles.Any, CultureInfo.InvariantCulture, out version) ? version : 0m;
        }

        public UploaderProvider GetUploaderProvider()
        {
            // Returns a new provider on every call.
            return new UploaderProvider();
        }

        public MvcUploadFile GetUploadedFile(Guid guid)
        {
            var info = _uploadService.GetFileInfo(guid);
            // Returns null when the upload service has no record of the guid. Otherwise it wraps
            // the info with a fresh provider.
            return info == null ? null : new MvcUploadFile(GetUploaderProvider(), info);
        }

        private sealed class NoopDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }

        public IDisposable Impersonate()
        {
            // The returned object's Dispose does nothing, so code inside a using block around this
            // call runs under an unchanged identity.
            return new NoopDisposable();
        }

        /// <summary>
        /// Maps the legacy message properties to client string keys and renames the numbered
        /// placeholders to named ones. Empty messages are left out, so the client keeps its own
        /// text for them.
        /// </summary>
        internal Dictionary<string, string> GetLegacyStringOverrides()
        {
            var strings = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(UploadingMsg)) strings["uploading"] = UploadingMsg;
            if (!string.IsNullOrEmpty(CancelUploadMsg)) strings["cancel"] = CancelUploadMsg;
            // "{0} is too big ({1} > {2})" becomes "{name} is too big ({size} > {max})".
            if (!string.IsNullOrEmpty(FileTooLargeMsg)) strings["fileTooLarge"] = FileTooLargeMsg
                .Replace("{0}", "{name}").Replace("{1}", "{size}").Replace("{2}", "{max}");
            // Only one placeholder here: "{0}" becomes "{max}".
            if (!string.IsNullOrEmpty(MaxFilesLimitMsg)) strings["maxFilesReached"] = MaxFilesLimitMsg
                .Replace("{0}", "{max}");
            // "{0}" becomes "{ext}" and "{1}" becomes "{allowed}".
            if (!string.IsNullOrEmpty(FileTypeNotSupportMsg)) strings["fileTypeNotAllowed"] = FileTypeNotSupportMsg
                .Replace("{0}", "{ext}").Replace("{1}", "{allowed}");
            return strings;
        }

        /// <summary>
        /// Must stay serializable because lists of it are stored in view state; the dictionary of
        /// string pairs in CustomData serializes as well.
        /// </summary>
        [Serializable]
        internal class AttachmentItemState
        {
            public Guid FileGuid { get; set; }
            public string FileName { get; set; }
            /// <summary>
            /// Held as int; every creator in this class clamps larger service sizes to
            /// int.MaxValue.
            /// </summary>
            public int FileSize { get; set; }
            /// <summary>
            /// Within this class, only AddCustomAttachment sets this flag. Custom entries are kept
            /// regardless of the posted guids.
            /// </summary>
            public bool IsCustom { get; set; }
            public bool Checked { get; set; }
            /// <summary>
            /// Counted by GetAttachmentCount and filtered by Render. RaisePostDataChangedEvent sets
            /// it to true again when its guid is reposted.
            /// </summary>
            public bool Visible { get; set; }
            public string ClientData { get; set; }
            public Dictionary<string, string> CustomData { get; set; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Button CancelButton { get { return _cancelButton; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Panel ProgressPanel { get { return _progressPanel; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label ProgressLabel { get { return _progressLabel; } }

        [DefaultValue("Cancel")]
        public string CancelText
        {
            get { return _cancelButton.Text; }
            set { _cancelButton.Text = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style CancelButtonStyle { get { return _cancelButton.ControlStyle; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style ProgressPanelStyle { get { return _progressPanel.ControlStyle; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style ProgressLabelStyle { get { return _progressLabel.ControlStyle; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style ItemLabelStyle { get { return _itemLabelStyle ?? (_itemLabelStyle = new Style()); } }

        public string InsertButtonID
        {
            get { return (string)(ViewState["InsertButtonID"] ?? string.Empty); }
            set { ViewState["InsertButtonID"] = value; }
        }

        public string CancelButtonID
        {
            get { return (string)(ViewState["CancelButtonID"] ?? string.Empty); }
            set { ViewState["CancelButtonID"] = value; }
        }

        public string ProgressCtrlID
        {
            get { return (string)(ViewState["ProgressCtrlID"] ?? string.Empty); }
            set { ViewState["ProgressCtrlID"] = value; }
        }

        public string ProgressTextID
        {
            get { return (string)(ViewState["ProgressTextID"] ?? string.Empty); }
            set { ViewState["ProgressTextID"] = value; }
        }

        public string QueuePanelID
        {
            get { return (string)(ViewState["QueuePanelID"] ?? string.Empty); }
            set { ViewState["QueuePanelID"] = value; }
        }

        [DefaultValue(0)]
        public int MaxFilesLimit
        {
            // Reports -1 for no limit. Setting 0 or any negative value stores 0, so setting -5
            // reads back as -1, while setting 10 reads back as 10.
            get { return MaxFiles > 0 ? MaxFiles : -1; }
            set { MaxFiles = (value <= 0 ? 0 : value); }
        }

        [DefaultValue(2)]
        public int NumFilesShowCancelAll
        {
            get { return (int)(ViewState["NumFilesShowCancelAll"] ?? 2); }
            set { ViewState["NumFilesShowCancelAll"] = value; }
        }

        [DefaultValue(2)]
        public int NumFilesShowQueueUI
        {
            get { return (int)(ViewState["NumFilesShowQueueUI"] ?? 2); }
            set { ViewState["NumFilesShowQueueUI"] = value; }
        }

        public string TempDirectory
        {
            // Reads and writes the shared AjaxUploaderConfig value rather than view state, so
            // setting it changes the directory for every instance that reads that configuration.
            get { return AjaxUploader.AjaxUploaderConfig.TempDirectory; }
            set { AjaxUploader.AjaxUploaderConfig.TempDirectory = value; }
        }

        public string GetTempDirectory()
        {
            // Returns the path as resolved by AjaxUploaderConfig, which may differ from the raw
            // TempDirectory string.
            return AjaxUploader.AjaxUploaderConfig.ResolvedTempDirectory;
        }

        [DefaultValue(false)]
        public bool AutoUseSystemTempFolder
        {
            get { return (bool)(ViewState["AutoUseSystemTempFolder"] ?? false); }
            set { ViewState["AutoUseSystemTempFolder"] = value; }
        }

        public string ButtonOnClickScript
        {
            get { return (string)(ViewState["ButtonOnClickScript"] ?? string.Empty); }
            set { ViewState["ButtonOnClickScript"] = value; }
        }

        public string DialogAccept
        {
            get { return (string)(ViewState["DialogAccept"] ?? string.Empty); }
            set { ViewState["DialogAccept"] = value; }
        }

        public string DialogFilter
        {
            get { return (string)(ViewState["DialogFilter"] ?? string.Empty); }
            set { ViewState["DialogFilter"] = value; }
        }

        [DefaultValue("*")]
        public string DirtyText
        {
            get { return (string)(ViewState["DirtyText"] ?? "*"); }
            set { ViewState["DirtyText"] = value; }
        }

        [DefaultValue("{0} ({2})")]
        public string ItemTextTemplate
        {
            get { return (string)(ViewState["ItemTextTemplate"] ?? "{0} ({2})"); }
            set { ViewState["ItemTextTemplate"] = value; }
        }

        public string InputboxCSSText
        {
            get { return (string)(ViewState["InputboxCSSText"] ?? string.Empty); }
            set { ViewState["InputboxCSSText"] = value; }
        }

        public string UploadTypePriority
        {
            get { return (string)(ViewState["UploadTypePriority"] ?? string.Empty); }
            set { ViewState["UploadTypePriority"] = value; }
        }

        public string UploaderDebug
        {
            get { return (string)(ViewState["UploaderDebug"] ?? string.Empty); }
            set { ViewState["UploaderDebug"] = value; }
        }

        [DefaultValue(true)]
        public bool ShowProgressBar
        {
            get { return (bool)(ViewState["ShowProgressBar"] ?? true); }
            set { ViewState["ShowProgressBar"] = value; }
        }

        [DefaultValue(true)]
        public bool ShowProgressInfo
        {
            get { return (bool)(ViewState["ShowProgressInfo"] ?? true); }
            set { ViewState["ShowProgressInfo"] = value; }
        }

        [DefaultValue(false)]
        public bool ShowFrameBrowseButton
        {
            get { return (bool)(ViewState["ShowFrameBrowseButton"] ?? false); }
            set { ViewState["ShowFrameBrowseButton"] = value; }
        }

        public ProgressBarType ProgressBarStyle
        {
            get { return (ProgressBarType)(ViewState["ProgressBarStyle"] ?? ProgressBarType.Continuous); }
            set { ViewState["ProgressBarStyle"] = value; }
        }

        public string ProgressBarColor
        {
            get { return (string)(ViewState["ProgressBarColor"] ?? string.Empty); }
            set { ViewState["ProgressBarColor"] = value; }
        }

        [DefaultValue(14)]
        public int ProgressBarHeight
        {
            get { return (int)(ViewState["ProgressBarHeight"] ?? 14); }
            set { ViewState["ProgressBarHeight"] = value; }
        }

        public string ProgressBarBackgroundImage
        {
            get { return (string)(ViewState["ProgressBarBackgroundImage"] ?? string.Empty); }
            set { ViewState["ProgressBarBackgroundImage"] = value; }
        }

        public string ProgressBarBorderStyle
        {
            get { return (string)(ViewState["ProgressBarBorderStyle"] ?? string.Empty); }
            set { ViewState["ProgressBarBorderStyle"] = value; }
        }

        public string ProgressInfoStyle
        {
            get { return (string)(ViewState["ProgressInfoStyle"] ?? string.Empty); }
            set { ViewState["ProgressInfoStyle"] = value; }
        }

        [DefaultValue(320)]
        public int ProgressPanelWidth
        {
            get { return (int)(ViewState["ProgressPanelWidth"] ?? 320); }
            set { ViewState["ProgressPanelWidth"] = value; }
        }

        public string ProgressPicture
        {
            get { return (string)(ViewState["ProgressPicture"] ?? string.Empty); }
            set { ViewState["ProgressPicture"] = value; }
        }

        public string ProgressTextTemplate
        {
            get { return (string)(ViewState["ProgressTextTemplate"] ?? string.Empty); }
            set { ViewState["ProgressTextTemplate"] = value; }
        }

        public UploadCursor UploadCursor
        {
            get { return (UploadCursor)(ViewState["UploadCursor"] ?? UploadCursor.Auto); }
            set { ViewState["UploadCursor"] = value; }
        }

        public UploadAddonButtonMode UploadAddonButtonMode
        {
            get { return (UploadAddonButtonMode)(ViewState["UploadAddonButtonMode"] ?? UploadAddonButtonMode.Auto); }
            set { ViewState["UploadAddonButtonMode"] = value; }
        }

        public string UploadAddonButtonImage
        {
            get { return (string)(ViewState["UploadAddonButtonImage"] ?? string.Empty); }
            set { ViewState["UploadAddonButtonImage"] = value; }
        }

        [DefaultValue(true)]
        public bool UploadAddonButtonShowText
        {
            get { return (bool)(ViewState["UploadAddonButtonShowText"] ?? true); }
            set { ViewState["UploadAddonButtonShowText"] = value; }
        }

        public string UploadAddonWarningImage
        {
            get { return (string)(ViewState["UploadAddonWarningImage"] ?? string.Empty); }
            set { ViewState["UploadAddonWarningImage"] = value; }
        }

        [DefaultValue(false)]
        public bool FlashLoadMode
        {
            get { return (bool)(ViewState["FlashLoadMode"] ?? false); }
            set { ViewState["FlashLoadMode"] = value; }
        }

        public string FlashUploadPage
        {
            get { return (string)(ViewState["FlashUploadPage"] ?? string.Empty); }
            set { ViewState["FlashUploadPage"] = value; }
        }

        public string FlashWarningImage
        {
            get { return (string)(ViewState["FlashWarningImage"] ?? string.Empty); }
            set { ViewState["FlashWarningImage"] = value; }
        }

        public string CancelAllMsg
        {
            get { return (string)(ViewState["CancelAllMsg"] ?? string.Empty); }
            set { ViewState["CancelAllMsg"] = value; }
        }

        public string CancelUploadMsg
        {
            get { return (string)(ViewState["CancelUploadMsg"] ?? string.Empty); }
            set { ViewState["CancelUploadMsg"] = value; }
        }

        public string FileTooLargeMsg
        {
            get { return (string)(ViewState["FileTooLargeMsg"] ?? string.Empty); }
            set { ViewState["FileTooLargeMsg"] = value; }
        }

        public string FileTypeNotSupportMsg
        {
            get { return (string)(ViewState["FileTypeNotSupportMsg"] ?? string.Empty); }
            set { ViewState["FileTypeNotSupportMsg"] = value; }
        }

        public string MaxFilesLimitMsg
        {
            get { return (string)(ViewState["MaxFilesLimitMsg"] ?? string.Empty); }
            set { ViewState["MaxFilesLimitMsg"] = value; }
        }

        public string UploadingMsg
        {
            get { return (string)(ViewState["UploadingMsg"] ?? string.Empty); }
            set { ViewState["UploadingMsg"] = value; }
        }

        public string UploadProcessingMsg
        {
            get { return (string)(ViewState["UploadProcessingMsg"] ?? string.Empty); }
            set { ViewState["UploadProcessingMsg"] = value; }
        }

        public string WindowsDialogLimitMsg
        {
            get { return (string)(ViewState["WindowsDialogLimitMsg"] ?? string.Empty); }
            set { ViewState["WindowsDialogLimitMsg"] = value; }
        }
    }
}
