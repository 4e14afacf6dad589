using System.ComponentModel;

namespace GartaTra
{
    /// <summary>
    /// Client-side checks of the uploader, set in markup as an inner property.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class UploaderValidateOption
    {
        /// <summary>
        /// Largest file in KB; 0 keeps the configured limit.
        /// </summary>
        [DefaultValue(0)]
        public int MaxSizeKB { get; set; }

        /// <summary>
        /// Comma-separated extensions, e.g. "jpg,png"; empty allows every type.
        /// </summary>
        [DefaultValue("")]
        public string AllowedFileExtensions { get; set; }
    }
}
