using System;

namespace GartaTra
{
    /// <summary>
    ///	Main js, css files loading source
    /// </summary>
    public enum MvcUploaderScriptSource
    {
        /// <summary>
        /// To load script from external JS files.
        /// </summary>
        ScriptFile,
        /// <summary>
        /// To generate js codes to load files 
        /// </summary>
        EmbedCode,
        /// <summary>
        /// Don't load script files.
        /// </summary>
        None
    }


    /// <summary>
    /// Control flown type
    /// </summary>
    public enum UploadType
    {
        /// <summary>
        /// Automatically detect.
        /// </summary>
        Auto,
        /// <summary>
        /// Use Flash runtime to upload file
        /// </summary>
        Flash,
        /// <summary>
        /// Use Silverlight runtime to upload file
        /// </summary>
        Silverlight,
        /// <summary>
        /// Use Iframe+Flash+Silverlight runtime to upload file
        /// </summary>
        IFrame,
        /// <summary>
        /// Try to use HTML5 API, if fail use the best available runtime
        /// </summary>
        HTML5
    }

    /// <summary>
    /// EnumUploaderLicense
    /// </summary>
    [Flags]
    public enum EnumUploaderLicense
    {
        /// <summary>
        /// License for AjaxUploader v4.0
        /// </summary>
        AjaxUploader4 = 0x0,
    }

    /// <summary>
    /// Behavior of mouse cursor
    /// </summary>
    public enum UploadCursor
    {
        /// <summary>
        /// Auto, same with Arrow
        /// </summary>
        Auto,
        /// <summary>
        /// Fix the cursor style as arrow
        /// </summary>
        Arrow,
        /// <summary>
        /// Fix the cursor style as hand 
        /// </summary>
        Hand
    }

    /// <summary>
    /// Progress bar style
    /// </summary>
    public enum ProgressBarType
    {
        /// <summary>
        /// A normal progress bar
        /// </summary>
        Continuous,
        /// <summary>
        /// A progress bar that grow by block
        /// </summary>
        Blocks,
        /// <summary>
        /// Values are implicit, so Modern is 2; inserting a member above it shifts every stored
        /// number.
        /// </summary>
        Modern
    }

    /// <summary>
    /// Upload add-on render mode
    /// </summary>
    public enum UploadAddonButtonMode
    {
        /// <summary>
        /// Inherited MaskAttributes or ReplaceAttributes
        /// </summary>
        Auto,
        /// <summary>
        /// Mask runtime add-on after Control's default markup
        /// </summary>
        Mask,
        /// <summary>
        /// Replace Control's default markup with runtime add-on.
        /// </summary>
        Replace,
        /// <summary>
        /// Has no description like its siblings; by position its value is 3.
        /// </summary>
        Warning

    }

    // advanced options
    public enum UploaderAdvancedOption
    {
        /// <summary>
        /// Not marked [Flags] and numbered 0 to 7 in order, so values cannot be OR-combined.
        /// NoSilverlight is 0, the value of an unset field.
        /// </summary>
        NoSilverlight,
        NoFlash,
        NoFlash10,
        NoFlash89,
        /// <summary>
        /// Member order sets the values, so NoFlash8 is 4 and NoFlash9 is 5, not numeric order.
        /// </summary>
        NoFlash8,
        NoFlash9,
        SuggestUploadType,
        NoHtml5
    }

    /// <summary>
    /// Position for attachment item template
    /// </summary>
    public enum AttachmentItemTemplatePosition
    {
        /// <summary>
        /// AnotherCell is 0, so an unset position field holds it.
        /// </summary>
        AnotherCell,
        ReplaceText,
        BeforeText,
        AfterText,
        BeforeCheckBox,
        AfterCheckBox
    }

    /// <summary>
    /// Values follow member order; append new members to keep existing numbers.
    /// </summary>
    public enum AttachmentItemBehavior
    {
        /// <summary>
        /// None is 0, so an unset behavior field holds None.
        /// </summary>
        None,
        HideAndUncheck,
        Delete,
        AutoRemove
    }
}
