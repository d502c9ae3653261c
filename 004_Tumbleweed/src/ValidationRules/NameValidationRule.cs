/*
 * WPF validation rule for names. By default empty text is rejected and spaces are allowed, and the
 * two properties switch each check. The empty check runs first, so an empty name gets only that
 * message, and only the space character counts, not tabs.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Tumbleweed.ValidationRules
{
    internal class NameValidationRule : ValidationRule
    {
        public bool AllowEmpty { get; set; }
        public bool AllowWhiteSpace { get; set; } = true;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = ValidationResult.ValidResult;
            var name = (string)value;

            if (!AllowEmpty && string.IsNullOrEmpty(name))
            {
                result = new ValidationResult(false, "Это поле не должно быть пустым.");
            }
            else if (!AllowWhiteSpace && name.IndexOf(' ') >= 0)
            {
                result = new ValidationResult(false, "В имени не должно быть пробелов.");
            }

            return result;
        }
    }
}
