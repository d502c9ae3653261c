/*
 * Validates a number-of-inputs field by parsing value.ToString() with int.TryParse. The result
 * starts as the range message and becomes valid only for an integer within the bounds checked
 * here, so "abc" or "1" fails.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Tumbleweed.ValidationRules
{
    internal class NumberOfInputsValidationRule : ValidationRule
    {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(false, "Число должно быть в диапазоне от 2 до 9");
            int val;
            if (int.TryParse(value.ToString(), out val) && val > 1 && val < 10)
            {
                result = ValidationResult.ValidResult;

            }
            return result;
        }
    }
}
