/*
 * Whitelist checks for text fields. Each method returns false for null and otherwise requires the
 * whole string, with at least one character, to consist only of characters from one fixed set.
 */
using System.Text.RegularExpressions;

namespace ELRITOR.Helpers
{
    public static class InputValidation
    {
        /// <summary>
        /// Allows Latin and Cyrillic letters (including Ё and ё), digits and the listed ASCII
        /// punctuation. Space is not in the set, so "a b" fails.
        /// </summary>
        private static readonly Regex _regexCharacters = new Regex(@"^[A-Za-z0-9`~!@#$%^&*()_\-+=\{\}\[\]|\\:;'<>,.?\/А-Яа-яЁё]+$");
        private static readonly Regex _regexNamesCharacters = new Regex(@"^[A-Za-z0-9_А-Яа-яЁё]+$");
        /// <summary>
        /// Only the characters are checked, not the format, so "--" and "1-2-" both pass.
        /// </summary>
        private static readonly Regex _regexNumbersAndDash = new Regex(@"^[0-9-]+$");
        private static readonly Regex _regexNumbers = new Regex(@"^[0-9]+$");
        /// <summary>
        /// Again only the characters are checked: "1-.2.-" passes although it is not a number.
        /// </summary>
        private static readonly Regex _regexFloat = new Regex(@"^[0-9-.]+$");
        private static readonly Regex _regexFloatWithoutDash = new Regex(@"^[0-9.]+$");
        
        public static bool IsValidatePass(string pass)
            => pass != null && _regexCharacters.IsMatch(pass);

        public static bool IsValidateUst(string ust)
            => ust != null && _regexNumbersAndDash.IsMatch(ust);
        public static bool IsValidateNum(string ust)
            => ust != null && _regexNumbers.IsMatch(ust);

        public static bool IsValidateName(string ust)
            => ust != null && _regexNamesCharacters.IsMatch(ust);

        public static bool IsValidateFloat(string ust)
            => ust != null && _regexFloat.IsMatch(ust);

        public static bool IsValidateFloatWithoutDash(string ust)
            => ust != null && _regexFloatWithoutDash.IsMatch(ust);
    }
}
