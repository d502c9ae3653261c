/*
 * WPF binding rule that accepts a value only when it is a ushort address the device model does not
 * report as already picked.
 */
using ELRITOR.Model.HibiscusModels;
using System.Globalization;
using System.Windows.Controls;

namespace ELRITOR.Helpers.ValidationRules
{
    public class AddressValidationRule : ValidationRule
    {
        /// <summary>
        /// Fetched through GetInstans on every access instead of being stored.
        /// </summary>
        private DeviceModel deviceModel => DeviceModel.GetInstans();

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any value not boxed as ushort, a numeric string included, fails with the "should be
            // a number" message.
            if (value is ushort address)
            {
                if (deviceModel.IsAddressAlreadyPicked(address))
                    return new ValidationResult(false, "Address is already picked");
            }
            else
            {
                return new ValidationResult(false, "Address should be a number.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
