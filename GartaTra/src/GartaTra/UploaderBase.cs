/*
 * Adapts the AjaxFileUpload base control to the IAjaxUploader surface. Most settings live in
 * ViewState with fixed fallbacks, while a few map onto base members (ButtonText, AutoUpload,
 * MaxFiles, Multiple, ShowProgress, ShowQueue) or onto AjaxUploaderConfig. The base control's
 * validating, uploaded and completed events are re-raised as events carrying UploaderEventArgs,
 * and direct Upload calls store the file through UploadService and raise the same events. Just
 * before rendering, ValidateOption and DialogFilter are turned into the base MaxSize and
 * Extensions values. Client message overrides are rewritten from numbered placeholders to named
 * ones.
 */
using AjaxUploader;
using AjaxUploader.Events;
using AjaxUploader.Models;
using AjaxUploader.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.UI;

namespace GartaTra
{
	public class UploaderBase : AjaxUploader.Controls.AjaxFileUpload, IAjaxUploader
	{
		public const string UPLOAD_EXTENSION = "resx";
		public static string SharedStyleText = string.Empty;
		/// <summary>
		/// Filled from markup as an inner property and read only in ApplyValidateOptions.
		/// </summary>
		private readonly UploaderValidateOption _validateOption = new UploaderValidateOption();
		/// <summary>
		/// One service instance per control, used for storing direct uploads and for looking up
		/// file name and size by GUID when events are raised.
		/// </summary>
		private readonly UploadService _uploadService = new UploadService();

		public event EventHandler OnInstanceInit;

		public UploaderBase()
		{
			// The base prefix is needed because this class declares its own events with the same
			// names; these handlers translate each base event into the matching event declared
			// here.
			base.FileValidating += HandleBaseFileValidating;
			base.FileUploaded += HandleBaseFileUploaded;
			base.UploadCompleted += HandleBaseUploadCompleted;
		}

		/// <summary>
		/// AutoPostBack is forced on before base.OnInit runs, so the base sees it during its own
		/// init; in the designer it is left alone.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			if (!DesignMode)
			{
				AutoPostBack = true;
			}
			base.OnInit(e);
			if (!DesignMode && Page != null)
			{
				// Registering ensures the page calls this control's postback data loading on every
				// postback, even when no form field matches its UniqueID.
				Page.RegisterRequiresPostBack(this);
			}
			#pragma warning disable S3875, CA1030
			// Raised last, so subscribers see the control after base initialization and postback
			// registration.
			OnInstanceInit?.Invoke(this, EventArgs.Empty);
			#pragma warning restore S3875, CA1030
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UploaderValidateOption ValidateOption => _validateOption;

		[DefaultValue(false)]
		public bool AutoUseSystemTempFolder
		{
			get => (bool)(ViewState["AutoUseSystemTempFolder"] ?? false);
			set => ViewState["AutoUseSystemTempFolder"] = value;
		}

		[DefaultValue("")]
		public string ButtonOnClickScript
		{
			get => (string)(ViewState["ButtonOnClickScript"] ?? string.Empty);
			set => ViewState["ButtonOnClickScript"] = value;
		}

		[DefaultValue("")]
		public string CancelAllMsg
		{
			get => (string)(ViewState["CancelAllMsg"] ?? string.Empty);
			set => ViewState["CancelAllMsg"] = value;
		}

		[DefaultValue("")]
		public string CancelButtonID
		{
			get => (string)(ViewState["CancelButtonID"] ?? string.Empty);
			set => ViewState["CancelButtonID"] = value;
		}

		[DefaultValue("")]
		public string CancelUploadMsg
		{
			get => (string)(ViewState["CancelUploadMsg"] ?? string.Empty);
			set => ViewState["CancelUploadMsg"] = value;
		}

		[DefaultValue("")]
		public string DialogAccept
		{
			get => (string)(ViewState["DialogAccept"] ?? string.Empty);
			set => ViewState["DialogAccept"] = value;
		}

		[DefaultValue("")]
		public string DialogFilter
		{
			get => (string)(ViewState["DialogFilter"] ?? string.Empty);
			set => ViewState["DialogFilter"] = value;
		}

		[DefaultValue("")]
		public string DropZoneID
		{
			get => (string)(ViewState["DropZoneID"] ?? string.Empty);
			set => ViewState["DropZoneID"] = value;
		}

		[DefaultValue("")]
		public string FileTooLargeMsg
		{
			get => (string)(ViewState["FileTooLargeMsg"] ?? string.Empty);
			set => ViewState["FileTooLargeMsg"] = value;
		}

		[DefaultValue("")]
		public string FileTypeNotSupportMsg
		{
			get => (string)(ViewState["FileTypeNotSupportMsg"] ?? string.Empty);
			set => ViewState["FileTypeNotSupportMsg"] = value;
		}

		[DefaultValue(false)]
		public bool FlashLoadMode
		{
			get => (bool)(ViewState["FlashLoadMode"] ?? false);
			set => ViewState["FlashLoadMode"] = value;
		}

		[DefaultValue("")]
		public string FlashUploadPage
		{
			get => (string)(ViewState["FlashUploadPage"] ?? string.Empty);
			set => ViewState["FlashUploadPage"] = value;
		}

		[DefaultValue("")]
		public string FlashWarningImage
		{
			get => (string)(ViewState["FlashWarningImage"] ?? string.Empty);
			set => ViewState["FlashWarningImage"] = value;
		}

		[DefaultValue("")]
		public string InputboxCSSText
		{
			get => (string)(ViewState["InputboxCSSText"] ?? string.Empty);
			set => ViewState["InputboxCSSText"] = value;
		}

		[DefaultValue("")]
		public string InsertButtonID
		{
			get => (string)(ViewState["InsertButtonID"] ?? string.Empty);
			set => ViewState["InsertButtonID"] = value;
		}

		[DefaultValue("Select Files")]
		public string InsertText
		{
			get => ButtonText;
			set => ButtonText = value;
		}

		/// <summary>
		/// Inverted view of the base AutoUpload: true here means AutoUpload is false.
		/// </summary>
		[DefaultValue(false)]
		public bool ManualStartUpload
		{
			get => !AutoUpload;
			set => AutoUpload = !value;
		}

		/// <summary>
		/// The setter stores 0 for any value up to 0, and the getter reports 0 as -1; for example,
		/// setting -5 stores 0 and reads back -1, while setting 3 reads back 3.
		/// </summary>
		[DefaultValue(-1)]
		public int MaxFilesLimit
		{
			get => MaxFiles > 0 ? MaxFiles : -1;
			set => MaxFiles = value <= 0 ? 0 : value;
		}

		[DefaultValue("")]
		public string MaxFilesLimitMsg
		{
			get => (string)(ViewState["MaxFilesLimitMsg"] ?? string.Empty);
			set => ViewState["MaxFilesLimitMsg"] = value;
		}

		[DefaultValue(false)]
		public bool MultipleFilesUpload
		{
			get => Multiple;
			set => Multiple = value;
		}

		[DefaultValue(2)]
		public int NumFilesShowCancelAll
		{
			get => (int)(ViewState["NumFilesShowCancelAll"] ?? 2);
			set => ViewState["NumFilesShowCancelAll"] = value;
		}

		[DefaultValue(2)]
		public int NumFilesShowQueueUI
		{
			get => (int)(ViewState["NumFilesShowQueueUI"] ?? 2);
			set => ViewState["NumFilesShowQueueUI"] = value;
		}

		[DefaultValue("")]
		public string ProgressBarBackgroundImage
		{
			get => (string)(ViewState["ProgressBarBackgroundImage"] ?? string.Empty);
			set => ViewState["ProgressBarBackgroundImage"] = value;
		}

		[DefaultValue("")]
		public string ProgressBarBorderStyle
		{
			get => (string)(ViewState["ProgressBarBorderStyle"] ?? string.Empty);
			set => ViewState["ProgressBarBorderStyle"] = value;
		}

		[DefaultValue("")]
		public string ProgressBarColor
		{
			get => (string)(ViewState["ProgressBarColor"] ?? string.Empty);
			set => ViewState["ProgressBarColor"] = value;
		}

		[DefaultValue(14)]
		public int ProgressBarHeight
		{
			get => (int)(ViewState["ProgressBarHeight"] ?? 14);
			set => ViewState["ProgressBarHeight"] = value;
		}

		[DefaultValue(ProgressBarType.Continuous)]
		public ProgressBarType ProgressBarStyle
		{
			get => (ProgressBarType)(ViewState["ProgressBarStyle"] ?? ProgressBarType.Continuous);
			set => ViewState["ProgressBarStyle"] = value;
		}

		[DefaultValue("")]
		public string ProgressCtrlID
		{
			get => (string)(ViewState["ProgressCtrlID"] ?? string.Empty);
			set => ViewState["ProgressCtrlID"] = value;
		}

		[DefaultValue("")]
		public string ProgressInfoStyle
		{
			get => (string)(ViewState["ProgressInfoStyle"] ?? string.Empty);
			set => ViewState["ProgressInfoStyle"] = value;
		}

		[DefaultValue(320)]
		public int ProgressPanelWidth
		{
			get => (int)(ViewState["ProgressPanelWidth"] ?? 320);
			set => ViewState["ProgressPanelWidth"] = value;
		}

		[DefaultValue("")]
		public string ProgressPicture
		{
			get => (string)(ViewState["ProgressPicture"] ?? string.Empty);
			set => ViewState["ProgressPicture"] = value;
		}

		[DefaultValue("")]
		public string ProgressTextID
		{
			get => (string)(ViewState["ProgressTextID"] ?? string.Empty);
			set => ViewState["ProgressTextID"] = value;
		}

		[DefaultValue("")]
		public string ProgressTextTemplate
		{
			get => (string)(ViewState["ProgressTextTemplate"] ?? string.Empty);
			set => ViewState["ProgressTextTemplate"] = value;
		}

		[DefaultValue("")]
		public string QueuePanelID
		{
			get => (string)(ViewState["QueuePanelID"] ?? string.Empty);
			set => ViewState["QueuePanelID"] = value;
		}

		[DefaultValue(false)]
		public bool ShowFrameBrowseButton
		{
			get => (bool)(ViewState["ShowFrameBrowseButton"] ?? false);
			set => ViewState["ShowFrameBrowseButton"] = value;
		}

		[DefaultValue(true)]
		public bool ShowProgressBar
		{
			get => ShowProgress;
			set => ShowProgress = value;
		}

		[DefaultValue(true)]
		public bool ShowProgressInfo
		{
			get => (bool)(ViewState["ShowProgressInfo"] ?? true);
			set => ViewState["ShowProgressInfo"] = value;
		}

		[DefaultValue(true)]
		public bool ShowQueueTable
		{
			get => ShowQueue;
			set => ShowQueue = value;
		}

		/// <summary>
		/// Reads and writes AjaxUploaderConfig rather than ViewState, so the value is not held per
		/// control instance.
		/// </summary>
		[DefaultValue("")]
		public string TempDirectory
		{
			get => AjaxUploaderConfig.TempDirectory;
			set => AjaxUploaderConfig.TempDirectory = value;
		}

		[DefaultValue("")]
		public string UploadAddonButtonImage
		{
			get => (string)(ViewState["UploadAddonButtonImage"] ?? string.Empty);
			set => ViewState["UploadAddonButtonImage"] = value;
		}

		[DefaultValue(UploadAddonButtonMode.Auto)]
		public UploadAddonButtonMode UploadAddonButtonMode
		{
			get => (UploadAddonButtonMode)(ViewState["UploadAddonButtonMode"] ?? UploadAddonButtonMode.Auto);
			set => ViewState["UploadAddonButtonMode"] = value;
		}

		[DefaultValue(true)]
		public bool UploadAddonButtonShowText
		{
			get => (bool)(ViewState["UploadAddonButtonShowText"] ?? true);
			set => ViewState["UploadAddonButtonShowText"] = value;
		}

		[DefaultValue("")]
		public string UploadAddonWarningImage
		{
			get => (string)(ViewState["UploadAddonWarningImage"] ?? string.Empty);
			set => ViewState["UploadAddonWarningImage"] = value;
		}

		[DefaultValue(UploadCursor.Auto)]
		public UploadCursor UploadCursor
		{
			get => (UploadCursor)(ViewState["UploadCursor"] ?? UploadCursor.Auto);
			set => ViewState["UploadCursor"] = value;
		}

		[DefaultValue("")]
		public string UploaderDebug
		{
			get => (string)(ViewState["UploaderDebug"] ?? string.Empty);
			set => ViewState["UploaderDebug"] = value;
		}

		[DefaultValue("")]
		public string UploadingMsg
		{
			get => (string)(ViewState["UploadingMsg"] ?? string.Empty);
			set => ViewState["UploadingMsg"] = value;
		}

		[DefaultValue("")]
		public string UploadProcessingMsg
		{
			get => (string)(ViewState["UploadProcessingMsg"] ?? string.Empty);
			set => ViewState["UploadProcessingMsg"] = value;
		}

		[DefaultValue(UploadType.Auto)]
		public UploadType UploadType
		{
			get => (UploadType)(ViewState["UploadType"] ?? UploadType.Auto);
			set => ViewState["UploadType"] = value;
		}

		[DefaultValue("")]
		public string UploadTypePriority
		{
			get => (string)(ViewState["UploadTypePriority"] ?? string.Empty);
			set => ViewState["UploadTypePriority"] = value;
		}

		[DefaultValue("")]
		public string WindowsDialogLimitMsg
		{
			get => (string)(ViewState["WindowsDialogLimitMsg"] ?? string.Empty);
			set => ViewState["WindowsDialogLimitMsg"] = value;
		}

		public event UploaderEventHandler FileValidating;
		public event UploaderEventHandler FileUploaded;
		public event UploaderBatchEventHandler UploadCompleted;

		protected override void OnPreRender(EventArgs e)
		{
			// Runs before base.OnPreRender, so the base rendering already sees the MaxSize and
			// Extensions derived here.
			ApplyValidateOptions();
			base.OnPreRender(e);
		}

		/// <summary>
		/// Manually trigger postback data check after files have been uploaded.
		/// </summary>
		public void CheckPostBackData()
		{
			if (Context == null || Context.Request == null)
			{
				return;
			}

			// Once any GUID has been recorded, the form value is not loaded again.
			if (UploadedFileGuids != null && UploadedFileGuids.Count > 0)
			{
				return;
			}

			// Without a posted value under this control's UniqueID there is nothing to load.
			if (string.IsNullOrEmpty(Context.Request.Form[UniqueID]))
			{
				return;
			}

			// The changed event is raised only when LoadPostData reports a change.
			if (LoadPostData(UniqueID, Context.Request.Form))
			{
				RaisePostDataChangedEvent();
			}
		}

		protected override bool EmitLegacyClientApi => true;

		/// <summary>
		/// With no InsertButtonID, null is returned and no browse-button binding is sent to the
		/// client.
		/// </summary>
		protected override IDictionary<string, string> GetClientElementBindings()
		{
			if (string.IsNullOrEmpty(InsertButtonID))
			{
				return null;
			}
			return new Dictionary<string, string>
			{
				{ "browseButton", InsertButtonID }
			};
		}

		/// <summary>
		/// Only messages that were set are included; null rather than an empty map is returned when
		/// none were.
		/// </summary>
		protected override IDictionary<string, string> GetClientStringOverrides()
		{
			var map = new Dictionary<string, string>();
			if (!string.IsNullOrEmpty(UploadingMsg))
			{
				map["uploading"] = UploadingMsg;
			}
			if (!string.IsNullOrEmpty(CancelUploadMsg))
			{
				map["cancel"] = CancelUploadMsg;
			}
			if (!string.IsNullOrEmpty(FileTooLargeMsg))
			{
				// Legacy server format: {0}=filename, {1}=size, {2}=max
				// New client uses {name}, {size}, {max}. The caller gets to
				// keep the legacy format string; convert at emit time.
				map["fileTooLarge"] = FileTooLargeMsg
					.Replace("{0}", "{name}")
					.Replace("{1}", "{size}")
					.Replace("{2}", "{max}");
			}
			if (!string.IsNullOrEmpty(MaxFilesLimitMsg))
			{
				// For example, "Only {0} files allowed" becomes "Only {max} files allowed".
				map["maxFilesReached"] = MaxFilesLimitMsg.Replace("{0}", "{max}");
			}
			if (!string.IsNullOrEmpty(FileTypeNotSupportMsg))
			{
				// For example, "{0} not allowed; use {1}" becomes "{ext} not allowed; use
				// {allowed}".
				map["fileTypeNotAllowed"] = FileTypeNotSupportMsg
					.Replace("{0}", "{ext}")
					.Replace("{1}", "{allowed}");
			}
			return map.Count > 0 ? map : null;
		}

		/// <summary>
		/// Options are keyed by "AO-" followed by the enum member name; an option that was never
		/// set reads back as an empty string.
		/// </summary>
		public string GetAdvancedOption(UploaderAdvancedOption name)
		{
			return (string)(ViewState["AO-" + name.ToString()] ?? string.Empty);
		}

		public string GetBrowserType()
		{
			return Context != null && Context.Request != null && Context.Request.Browser != null
				? Context.Request.Browser.Browser
				: string.Empty;
		}

		/// <summary>
		/// Parses with the invariant culture, so "11.0" gives 11.0 regardless of server locale; a
		/// missing browser record or an unparsable version gives 0.
		/// </summary>
		public decimal GetBrowserVersion()
		{
			return decimal.TryParse(Context != null && Context.Request != null && Context.Request.Browser != null
				? Context.Request.Browser.Version
				: string.Empty, NumberStyles.Any, CultureInfo.InvariantCulture, out var version)
				? version
				: decimal.Zero;
		}

		/// <summary>
		/// Returns null when the service has no record for the GUID.
		/// </summary>
		public MvcUploadFile GetUploadedFile(Guid guid)
		{
			var info = _uploadService.GetFileInfo(guid);
			return info != null ? new MvcUploadFile(GetUploaderProvider(), info) : null;
		}

		public UploaderProvider GetUploaderProvider()
		{
			return new UploaderProvider();
		}

		public string GetTempDirectory()
		{
			return AjaxUploaderConfig.ResolvedTempDirectory;
		}

		/// <summary>
		/// The returned object's Dispose does nothing, so a using block around it has no effect on
		/// identity.
		/// </summary>
		public IDisposable Impersonate()
		{
			return new NoopDisposable();
		}

		public void SetAdvancedOption(UploaderAdvancedOption name, string value)
		{
			ViewState["AO-" + name.ToString()] = value;
		}

		/// <summary>
		/// Read back by HandleBaseFileValidating and passed to handlers as ClientData.
		/// </summary>
		public void SetValidationServerData(string data)
		{
			ViewState["ValidationServerData"] = data;
		}

		/// <summary>
		/// The MIME type is derived from the file name; a null name is mapped as an empty string.
		/// </summary>
		public void Upload(int filesize, string filename, Stream stream)
		{
			var result = _uploadService.UploadFile(stream, filename, filesize, MimeMapping.GetMimeMapping(filename ?? string.Empty));
			// Any failure, or success without a GUID, throws; the service's message is used when
			// present.
			if (!result.Success || result.FileGuid == null)
			{
				throw new InvalidOperationException(result.ErrorMessage ?? "Upload failed.");
			}

			// The GUID is recorded once even if the same file is uploaded again.
			if (!UploadedFileGuids.Contains(result.FileGuid.Value))
			{
				UploadedFileGuids.Add(result.FileGuid.Value);
			}

			// The completed event here carries only this one file, not every GUID recorded on the
			// control.
			RaiseLegacyFileUploaded(result.FileGuid.Value, filename, filesize);
			RaiseLegacyUploadCompleted(new[] { result.FileGuid.Value });
		}

		/// <summary>
		/// The stream is closed when the call returns or throws.
		/// </summary>
		public void Upload(int filesize, string filename, string temppath)
		{
			using (var stream = System.IO.File.OpenRead(temppath))
			{
				Upload(filesize, filename, stream);
			}
		}

		/// <summary>
		/// Validation settings override base values only when they are set, and DialogFilter is a
		/// fallback used only while Extensions is still empty.
		/// </summary>
		private void ApplyValidateOptions()
		{
			if (_validateOption.MaxSizeKB > 0)
			{
				// Multiplying by 1024L keeps the byte count in long arithmetic; for example, 512
				// KB becomes "524288".
				MaxSize = (_validateOption.MaxSizeKB * 1024L).ToString(CultureInfo.InvariantCulture);
			}

			if (!string.IsNullOrEmpty(_validateOption.AllowedFileExtensions))
			{
				// Entries are trimmed and given exactly one leading dot, without changing case;
				// for example, "jpg, .png,,gif" becomes ".jpg,.png,.gif".
				var extensions = string.Join(",", _validateOption.AllowedFileExtensions
					.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(ext => "." + ext.Trim().TrimStart('.')));
				Extensions = extensions;
			}

			if (string.IsNullOrEmpty(Extensions) && !string.IsNullOrEmpty(DialogFilter))
			{
				var dialogFilterText = DialogFilter;
				// Only the text after the last '|' is used, which is the pattern part of a
				// "label|patterns" filter.
				var lastFilterDelimiterIndex = dialogFilterText.LastIndexOf('|');
				if (lastFilterDelimiterIndex >= 0)
				{
					dialogFilterText = dialogFilterText.Substring(lastFilterDelimiterIndex + 1);
				}

				// For example, "Images|*.JPG;*.png;*.jpg" keeps "*.JPG;*.png;*.jpg", strips the
				// stars, lowercases and drops duplicates to give ".jpg,.png"; a bare "*" is
				// dropped because it becomes empty.
				var parsedExtensions = dialogFilterText
					.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(pattern => pattern.Trim().TrimStart('*'))
					.Where(pattern => pattern.StartsWith(".") && pattern.Length > 1)
					.Select(pattern => pattern.ToLowerInvariant())
					.Distinct()
					.ToArray();

				// If no pattern survives, Extensions stays as it was.
				if (parsedExtensions.Length > 0)
				{
					Extensions = string.Join(",", parsedExtensions);
				}
			}
		}

		/// <summary>
		/// No GUID exists yet during validation, so Guid.Empty is passed.
		/// </summary>
		private void HandleBaseFileValidating(object sender, FileValidatingEventArgs e)
		{
			if (FileValidating == null)
			{
				return;
			}

			// The size is capped at int.MaxValue, so a 3 GB file is reported as 2147483647.
			FileValidating(this, new UploaderEventArgs(this, Guid.Empty, e.FileName, (int)Math.Min(e.FileSize, int.MaxValue))
			{
				ClientData = (string)(ViewState["ValidationServerData"] ?? string.Empty)
			});
		}

		private void HandleBaseFileUploaded(object sender, FileUploadedEventArgs e)
		{
			RaiseLegacyFileUploaded(e.FileGuid, e.FileName, (int)Math.Min(e.FileSize, int.MaxValue));
		}

		/// <summary>
		/// Passes every GUID recorded on the control, unlike the single-file call from Upload.
		/// </summary>
		private void HandleBaseUploadCompleted(object sender, EventArgs e)
		{
			RaiseLegacyUploadCompleted(UploadedFileGuids);
		}

		protected void RaiseLegacyFileUploaded(Guid guid, string fileName, int fileSize)
		{
			if (FileUploaded == null)
			{
				return;
			}

			FileUploaded(this, new UploaderEventArgs(this, guid, fileName ?? string.Empty, fileSize));
		}

		/// <summary>
		/// With no subscribers it returns before any file lookups are made.
		/// </summary>
		protected void RaiseLegacyUploadCompleted(IEnumerable<Guid> guids)
		{
			if (UploadCompleted == null)
			{
				return;
			}

			// Empty GUIDs are skipped, and ToArray runs every lookup before the event is raised.
			var args = guids
				.Where(g => g != Guid.Empty)
				.Select(g =>
				{
					var info = _uploadService.GetFileInfo(g);
					// A GUID the service no longer knows still yields an entry, with an empty name
					// and size 0.
					return new UploaderEventArgs(this, g, info != null ? info.FileName : string.Empty, info != null ? (int)Math.Min(info.FileSize, int.MaxValue) : 0);
				})
				.ToArray();

			UploadCompleted(this, args);
		}

		private sealed class NoopDisposable : IDisposable
		{
			public void Dispose()
			{
			}
		}
	}
}
