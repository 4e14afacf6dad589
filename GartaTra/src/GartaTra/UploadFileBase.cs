/*
 * Builds an uploader control whose children are created in the constructor: an insert button added
 * directly, and a progress panel that holds a progress label and a cancel button. The children are
 * exposed read-only, and each child's ControlStyle is surfaced as an inner property so page markup
 * can style it. Text settings sit in ViewState with fixed fallbacks. The Uploader subclass keeps
 * the insert button's caption in step with the inherited InsertText.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GartaTra
{
	public class UploadFileBase : UploaderBase
	{
		private Style _itemLabelStyle;
		private readonly Button _insertButton = new Button();
		private readonly Button _cancelButton = new Button();
		private readonly Panel _progressPanel = new Panel();
		private readonly Label _progressLabel = new Label();

		/// <summary>
		/// The label and cancel button are nested in the panel rather than added to Controls, so
		/// hiding the panel hides both; the label is added first and so renders ahead of the
		/// button.
		/// </summary>
		public UploadFileBase()
		{
			_cancelButton.Text = "Cancel";
			_progressLabel.Text = "Uploading...";
			_insertButton.ID = "_Insert";
			_cancelButton.ID = "_Cancel";
			_progressPanel.ID = "_Progress";
			_progressLabel.ID = "_ProgressText";
			Controls.Add(_insertButton);
			Controls.Add(_progressPanel);
			_progressPanel.Controls.Add(_progressLabel);
			_progressPanel.Controls.Add(_cancelButton);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Button InsertButton => _insertButton;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Button CancelButton => _cancelButton;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Panel ProgressPanel => _progressPanel;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Label ProgressLabel => _progressLabel;

		[DefaultValue("Cancel")]
		public string CancelText
		{
			get => CancelButton.Text;
			set => CancelButton.Text = value;
		}

		/// <summary>
		/// Each of these returns the child's own ControlStyle object, so values set through markup
		/// apply directly when that child renders.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Style InsertButtonStyle => InsertButton.ControlStyle;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Style ProgressPanelStyle => ProgressPanel.ControlStyle;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Style ProgressLabelStyle => ProgressLabel.ControlStyle;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Style CancelButtonStyle => CancelButton.ControlStyle;

		[DefaultValue("*")]
		public string DirtyText
		{
			get => (string)(ViewState["DirtyText"] ?? "*");
			set => ViewState["DirtyText"] = value;
		}

		/// <summary>
		/// Created on first read and kept only in the field, not in ViewState.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Style ItemLabelStyle => _itemLabelStyle ?? (_itemLabelStyle = new Style());

		[DefaultValue("{0} ({2})")]
		public string ItemTextTemplate
		{
			get => (string)(ViewState["ItemTextTemplate"] ?? "{0} ({2})");
			set => ViewState["ItemTextTemplate"] = value;
		}
	}

	[Designer(typeof(Design.UploaderDesigner))]
	public class Uploader : UploadFileBase
	{
		public Uploader()
		{
			InsertText = "Upload a file";
		}

		[DefaultValue("Upload a file")]
		public string InsertText
		{
			get => base.InsertText;
			// Writes the inherited ButtonText path and the visible insert button together, so a
			// change here updates both captions.
			set
			{
				base.InsertText = value;
				InsertButton.Text = value;
			}
		}
	}
}
