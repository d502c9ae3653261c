/*
 * Rejects signal names that are null, empty or contain a comma, all with one shared message;
 * whitespace-only names such as " " pass. The value is cast to string, so a non-string value
 * throws instead of failing validation.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Tumbleweed.ValidationRules
{
    internal class SignalNameValidationRule : ValidationRule
    {
        static readonly string errorMessage = "Название сигнала не должно быть пустым\nи не должно содержать запятых.";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = ValidationResult.ValidResult;

            if (string.IsNullOrEmpty((string)value) || ((string)value).IndexOf(',') >= 0)
            {
                result = new ValidationResult(false, errorMessage);
            }

            return result;
        }
    }
}
