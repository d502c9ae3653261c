/*
 * WPF validation rule: null, non-string and empty values pass, and other text passes only if
 * int.Parse accepts it. int.Parse gets no culture argument, so the current thread culture applies;
 * "12a" or "3000000000" (overflow) fails with the message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Tumbleweed.ValidationRules
{
    internal class IntegerValueValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = ValidationResult.ValidResult;
            try
            {
                var s = value as string;

                if (s != null && !string.IsNullOrEmpty(s))
                    int.Parse(s);
            }
            catch (Exception)
            {
                result = new ValidationResult(false, "Недопустимое число");
            }
            return result;
        }
    }
}
