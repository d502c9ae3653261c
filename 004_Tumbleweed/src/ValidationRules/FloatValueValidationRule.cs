/*
 * Accepts text if it parses as a float in the binding's culture or, failing that, in the invariant
 * culture. Empty text and non-string values always pass.
 */
namespace Tumbleweed.ValidationRules
{
    using System.Globalization;
    using System.Windows.Controls;

    class FloatValueValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;
            if (value is string newStringValue)
            {
                if (!string.IsNullOrEmpty(newStringValue) && !float.TryParse(newStringValue, NumberStyles.Float, cultureInfo.NumberFormat, out _))
                    if (!float.TryParse(newStringValue, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out _))
                        result = new ValidationResult(false, "Недопустимое число");
            }
            return result;
        }
    }
}
