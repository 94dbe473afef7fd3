/*
 * Accepts input only when it is a string that passes LicenseInfo.IsValidKey and then
 * LicenseManager.IsLicenseValid; anything else fails with a localized message.
 */
using System.Globalization;
using System.Windows.Controls;
using MineTro.MainApplication.Resources;

namespace MineTro.Licensing
{
    /// <summary>
    /// A LicenseKey drop down list validation rule.
    /// </summary>
    public class LicenseKeyValidationRule : ValidationRule
    {
        /// <summary>
        /// Validates the license key.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var validationString = value as string;
            // The checks short-circuit, so a LicenseInfo is built only for text that IsValidKey
            // accepts.
            if (validationString != null && LicenseInfo.IsValidKey(value as string) && LicenseManager.IsLicenseValid(new LicenseInfo(value as string)))
                return new ValidationResult(true, null);

            return new ValidationResult(false, Strings.LicenseKey_InvalidLisenceKey.Localize());
        }
    }
}
