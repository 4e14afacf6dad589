/*
 * Immutable outcome of a licence check: Valid carries an edition and no reason, Invalid carries a
 * reason and reports the Unlicensed edition.
 */
namespace AjaxUploader.Licensing
{
    internal class LicenseValidationResult
    {
        /// <summary>
        /// Private, so results are created only through Valid and Invalid.
        /// </summary>
        private LicenseValidationResult(bool isValid, LicenseEdition edition, string reason)
        {
            IsValid = isValid;
            Edition = edition;
            Reason = reason;
        }

        public bool IsValid { get; private set; }
        public LicenseEdition Edition { get; private set; }
        public string Reason { get; private set; }

        public static LicenseValidationResult Valid(LicenseEdition edition)
        {
            return new LicenseValidationResult(true, edition, null);
        }

        public static LicenseValidationResult Invalid(string reason)
        {
            return new LicenseValidationResult(false, LicenseEdition.Unlicensed, reason);
        }
    }
}
