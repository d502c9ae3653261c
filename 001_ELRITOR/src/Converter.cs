/*
 * WPF value converters that bindings use to turn device addresses, firmware versions, hex bytes,
 * node metadata, type codes and numeric text into display strings, visibility, column widths or
 * typed values, and back again. Each class stands alone. Most hold no state, but
 * PreviousAndNewValueConverter keeps the last value it saw in an instance field, so every binding
 * that shares one instance shares that history. Most parse failures fall back to a zero, a
 * default, a collapsed state or DependencyProperty.UnsetValue rather than letting an exception
 * escape.
 */
using ELRITOR.Model.CidParse.Nodes;
using Infrastructure.MemoryMaps.Func0x41;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ELRITOR
{
    public class AddressConverter : IValueConverter
    {
        /// <summary>
        /// Shows an integer address as decimal followed by hex, e.g. 10 gives "10 (0x0A)" and 256
        /// gives "256 (0x100)"; X2 only sets a minimum of two hex digits. Any other type, including
        /// int, is returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ushort)
            {
                ushort address = (ushort)value;
                return $"{address} (0x{address:X2})";
            }
            else if (value is byte)
            {
                byte address = (byte)value;
                return $"{address} (0x{address:X2})";
            }
            else if (value is uint)
            {
                uint address = (uint)value;
                return $"{address} (0x{address:X2})";
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string strValue)
            {
                strValue = strValue.Trim();
                try
                {
                    // Формат "256 (0x100)" → берем только HEX-часть
                    if (strValue.Contains("(0x"))
                    {
                        // For "256 (0x100)", the text after "(0x" is "100)"; the closing
                        // parenthesis is trimmed and "100" parses as hex 256, while the decimal
                        // part is ignored.
                        string hexAddr = strValue.Substring(strValue.IndexOf("(0x") + 3).TrimEnd(')');
                        return System.Convert.ToUInt32(hexAddr, 16);
                    }
                    // Формат "0x100"
                    else if (strValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ||
                             strValue.StartsWith("0х", StringComparison.OrdinalIgnoreCase))
                    {
                        // Drops the two-character prefix and parses the rest as hex, so "0x1F"
                        // gives 31.
                        return System.Convert.ToUInt32(strValue.Substring(2), 16);
                    }
                    // Формат "256"
                    else
                    {
                        // Plain text is read as decimal; negative or non-numeric text throws and
                        // is caught below.
                        return System.Convert.ToUInt32(strValue, 10);
                    }
                }
                catch
                {
                    // Any parse failure or overflow is reported as a conversion error, so the old
                    // value is kept.
                    return DependencyProperty.UnsetValue;
                }
            }
            // A parsed result is always uint, whatever the source property type; the binding must
            // convert it to the target type.
            return 0u;
        }
    }

    /// <summary>
    /// Enables a control only when the bound firmware version is at least the one given in
    /// ConverterParameter as "major.minor.patch".
    /// </summary>
    public class CurrentVersionToEnabled : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is VersionPo currentVersionPo && parameter is string versionSign)
            {
                // Each part that fails to parse leaves its number at 0, so "2.x.1" is compared as
                // 2.0.1.
                uint.TryParse(versionSign.Split('.')[0], out uint nV);
                uint.TryParse(versionSign.Split('.')[1], out uint sV);
                uint.TryParse(versionSign.Split('.')[2], out uint pV);
                VersionPo nibp20VersionPo = new VersionPo(nV, sV, pV, "");
                // Returns a bool when the inputs match, and false otherwise.
                return Helpers.FirmwareVersionChecker.IsVersionGreaterOrEqual(currentVersionPo, nibp20VersionPo);
            }
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Runs the same version test as CurrentVersionToEnabled but maps the result to Visible or
    /// Collapsed. The element is also collapsed when the value is not a VersionPo or no parameter
    /// string is set.
    /// </summary>
    public class CurrentVersionToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is VersionPo currentVersionPo && parameter is string versionSign)
            {
                uint.TryParse(versionSign.Split('.')[0], out uint nV);
                uint.TryParse(versionSign.Split('.')[1], out uint sV);
                uint.TryParse(versionSign.Split('.')[2], out uint pV);
                VersionPo nibp20VersionPo = new VersionPo(nV, sV, pV, "");
                if (Helpers.FirmwareVersionChecker.IsVersionGreaterOrEqual(currentVersionPo, nibp20VersionPo))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Formats byte or ushort values as hex, using ConverterParameter as the format string and "X2"
    /// by default: byte 10 gives "0A", or "000A" with "X4". Null and every other type display as
    /// "00".
    /// </summary>
    public class HexByteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return "00";

            int intValue;

            if (value is byte byteValue)
            {
                intValue = byteValue;
            }
            else if (value is ushort ushortValue)
            {
                intValue = ushortValue;
            }
            else
            {
                return "00";
            }

            string format = parameter as string ?? "X2";
            return intValue.ToString(format);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // HexNumber accepts hex digits only, with no "0x" prefix, and parses them with the
            // invariant culture. The result must fit the target type, so "1FF" (511) for a byte
            // target falls through to zero.
            if (value is string hexString &&
                int.TryParse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int intValue))
            {
                if (targetType == typeof(byte) && intValue >= 0 && intValue <= 255)
                {
                    return (byte)intValue;
                }
                else if (targetType == typeof(ushort) && intValue >= 0 && intValue <= 65535)
                {
                    return (ushort)intValue;
                }
            }

            // Any unparseable, out-of-range or unsupported-target case yields zero, typed as byte
            // only for a byte target and as ushort otherwise.
            return targetType == typeof(byte) ? (object)(byte)0 : (ushort)0;
        }
    }

    /// <summary>
    /// Multi-binding converter in which values[0] is the address and values[1] is a bool flag that
    /// chooses its display form.
    /// </summary>
    public class ModbusAddressConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is ushort addressValue && values[1] is bool showHex)
            {
                if (showHex == false)
                {
                    return $"{addressValue} (0x{addressValue:X2})";
                }
            }

            // Every other combination, including an address that is not a ushort, falls back to
            // the address's own ToString, or to null when it is null.
            return values[0]?.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The string may be plain decimal, "0x" hex or the decimal-plus-hex form.
            if (value is string strValue)
            {
                strValue = strValue.Trim();
                try
                {
                    // Формат "256 (0x100)" → берем только HEX-часть
                    if (strValue.Contains("(0x"))
                    {
                        string hexAddr = strValue.Substring(strValue.IndexOf("(0x") + 3).TrimEnd(')');
                        // Parsing follows AddressConverter.ConvertBack, but the uint is wrapped in
                        // a one-element array for the first binding source.
                        return new object[] { System.Convert.ToUInt32(hexAddr, 16) };
                    }
                    // Формат "0x100"
                    else if (strValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        return new object[] { System.Convert.ToUInt32(strValue.Substring(2), 16) };
                    }
                    // Формат "256"
                    else
                    {
                        return new object[] { System.Convert.ToUInt32(strValue, 10) };
                    }
                }
                catch
                {
                    // Parse errors and non-string input both yield a single element holding int 0.
                    return new object[] { 0 };
                }
            }
            return new object[] { 0 };
        }
    }

    /// <summary>
    /// Sizes a grid column from the current mode (the bound value) and the column's level
    /// (ConverterParameter, 1 to 4). A column gets star width when its level is within the depth
    /// the mode shows, and zero width otherwise.
    /// </summary>
    public class ModeToColumnWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var currentModeStr = value?.ToString();
            var columnLevelStr = parameter?.ToString();

            // A missing, non-numeric or out-of-range level hides the column whatever the mode.
            if (!int.TryParse(columnLevelStr, out int columnLevel) ||
                columnLevel < 1 || columnLevel > 4)
            {
                return new GridLength(0);
            }

            // The mode is read from the value's text, and anything that is not an integer counts
            // as mode 0.
            if (!int.TryParse(currentModeStr, out int currentMode))
            {
                currentMode = 0;
            }

            int maxVisibleLevel;
            // Modes 0 and 1 and any unknown value show levels 1–2, mode 2 shows levels 1–3 and
            // mode 3 shows all four. For example, mode 2 gives a level-3 column width 1* and a
            // level-4 column width 0.
            switch (currentMode)
            {
                case 0: maxVisibleLevel = 2; break;
                case 1: maxVisibleLevel = 2; break;
                case 2: maxVisibleLevel = 3; break;
                case 3: maxVisibleLevel = 4; break;
                default: maxVisibleLevel = 2; break;
            }

            return columnLevel <= maxVisibleLevel ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Column widths never flow back to the mode source.
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Decides whether a node row is shown from a space-separated filter in ConverterParameter.
    /// Anything that is not a NodeData with a string filter is collapsed.
    /// </summary>
    public class NameNodeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is NodeData node)
            {
                if (parameter is string filter)
                {
                    string[] parts = filter.Split(' ');
                    // A three-part filter must match name, BType and the parent's name exactly,
                    // e.g. "f FLOAT32 mag"; a two-part filter matches name and BType only. A
                    // three-part filter that does not match passes every other branch and ends
                    // collapsed.
                    if (parts.Length == 3 && node.Name == parts[0] && node.BType == parts[1] && node.Parent.Name == parts[2])
                        return Visibility.Visible;
                    else if (parts.Length == 2)
                    {
                        if (node.Name == parts[0] && node.BType == parts[1])
                            return Visibility.Visible;
                    }
                    else if (parts.Length == 1)
                    {
                        // With a single word, these exclusions run first and override the match
                        // below: BOOLEAN or Dbpos stVal, general and ctlVal, FLOAT32 f under mag
                        // or ang, and INT64 actVal all stay collapsed.
                        if (node.Name == "stVal" || node.Name == "general")
                            if (node.BType == "BOOLEAN" || node.BType == "Dbpos")
                                return Visibility.Collapsed;
                        if (node.Name == "ctlVal")
                            if (node.BType == "BOOLEAN" || node.BType == "Dbpos")
                                return Visibility.Collapsed;
                        if (node.Name == "f" && node.BType == "FLOAT32")
                            if (node.Parent.Name == "mag" || node.Parent.Name == "ang")
                                return Visibility.Collapsed;
                        if (node.Name == "actVal" && node.BType == "INT64")
                            return Visibility.Collapsed;
                        // The word "other" shows every node left after the exclusions, any other
                        // word shows nodes with that name, and "paramSettings" also admits stVal,
                        // general and q. So a BOOLEAN stVal stays hidden even under
                        // "paramSettings".
                        if (parts[0] == "other" || node.Name == parts[0])
                            return Visibility.Visible;
                        else if (parts[0] == "paramSettings")
                            if (node.Name == "stVal" || node.Name == "general" || node.Name == "q")
                                return Visibility.Visible;
                    }    
                }
            }
            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Maps a byte code to a "code:name" label for display and maps the label back; code 0 shows as
    /// "-".
    /// </summary>
    public class COTValueToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is byte b)
            {
                switch (b)
                {
                    case 0: return "-";
                    case 1: return "1:M_SP_NA_1";
                    case 30: return "30:M_SP_TB_1";
                    case 3: return "3:M_DP_NA_1";
                    case 31: return "31:M_DP_TB_1";
                    case 7: return "7:M_BO_NA_1";
                    case 33: return "33:M_BO_TB_1";
                    case 9: return "9:M_ME_NA_1";
                    case 34: return "34:M_ME_TD_1";
                    case 11: return "11:M_ME_NB_1";
                    case 35: return "35:M_ME_TE_1";
                    case 13: return "13:M_ME_NC_1";
                    case 36: return "36:M_ME_TF_1";
                    case 15: return "15:M_IT_NA_1";
                    case 37: return "37:M_IT_TB_1";
                    default: value = 0; return value;
                }
            }
            // A value that is not a byte displays as "-", the same as code 0.
            return "-"; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (s != null)
            {
                // Only the exact labels that Convert produces map back to their codes; "-", any
                // other text and non-string input all give 0.
                switch (s)
                {
                    case "-": return (byte)0;
                    case "1:M_SP_NA_1": return (byte)1;
                    case "30:M_SP_TB_1": return (byte)30;
                    case "3:M_DP_NA_1": return (byte)3;
                    case "31:M_DP_TB_1": return (byte)31;
                    case "7:M_BO_NA_1": return (byte)7;
                    case "33:M_BO_TB_1": return (byte)33;
                    case "9:M_ME_NA_1": return (byte)9;
                    case "34:M_ME_TD_1": return (byte)34;
                    case "11:M_ME_NB_1": return (byte)11;
                    case "35:M_ME_TE_1": return (byte)35;
                    case "13:M_ME_NC_1": return (byte)13;
                    case "36:M_ME_TF_1": return (byte)36;
                    case "15:M_IT_NA_1": return (byte)15;
                    case "37:M_IT_TB_1": return (byte)37;
                    default: return (byte)0;
                }
            }
            return (byte)0;
        }
    }

    /// <summary>
    /// Pairs each new value with the one seen on the previous call: sources 5 then 7 give (null, 5)
    /// and then (5, 7). The history lives in the converter instance, so bindings that share one
    /// instance mix their values together.
    /// </summary>
    public class PreviousAndNewValueConverter : IMultiValueConverter
    {
        private object _previousValue;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first bound value is used, and any others are ignored.
            object newValue = values[0];

            // Создаем кортеж: (предыдущее значение, новое значение)
            var result = new Tuple<object, object>(_previousValue, newValue);

            // Сохраняем текущее значение для следующего вызова
            _previousValue = newValue;

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported, so bindings that use this converter must not write
            // to their sources.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows any value as text and parses edited text back into the numeric type named by
    /// ConverterParameter, with the name matched case-insensitively (e.g. "UInt16" or "double").
    /// </summary>
    public class StringToNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Приведение к строке
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and whitespace-only input become the type's zero rather than a parse error.
            var str = (value as string)?.Trim() ?? string.Empty;

            if (string.IsNullOrEmpty(str))
                return GetDefault(parameter);

            var typeParam = (parameter as string)?.ToLowerInvariant() ?? string.Empty;
            try
            {
                switch (typeParam)
                {
                    case "byte":
                        // NumberStyles.Any with the binding's culture allows signs, group and
                        // decimal separators, exponents and currency symbols. Fractional text such
                        // as 1.5 for an integer type throws and is caught below.
                        return byte.Parse(str, NumberStyles.Any, culture);
                    case "sbyte":
                        return sbyte.Parse(str, NumberStyles.Any, culture);
                    case "int16":
                        return short.Parse(str, NumberStyles.Any, culture);
                    case "int32":
                        return int.Parse(str, NumberStyles.Any, culture);
                    case "int64":
                        return long.Parse(str, NumberStyles.Any, culture);
                    case "uint16":
                        return ushort.Parse(str, NumberStyles.Any, culture);
                    case "uint32":
                        return uint.Parse(str, NumberStyles.Any, culture);
                    case "uint64":
                        return ulong.Parse(str, NumberStyles.Any, culture);
                    case "float":
                        return float.Parse(str, NumberStyles.Any, culture);
                    case "double":
                        return double.Parse(str, NumberStyles.Any, culture);
                    default:
                        // Нет преобразования нужного нам типа, возвращаем строку
                        return str;
                }
            }
            catch
            {
                // Bad format or overflow, e.g. "300" for a byte, returns the type's zero instead
                // of keeping the typed text.
                return GetDefault(parameter);
            }
        }

        /// <summary>
        /// Gives the zero of the requested type, boxed as that exact type, so the binding receives
        /// for example a ushort rather than an int. An unknown type name yields null.
        /// </summary>
        private object GetDefault(object parameter)
        {
            var typeParam = (parameter as string)?.ToLowerInvariant() ?? string.Empty;
            switch (typeParam)
            {
                case "byte": return (byte)0;
                case "sbyte": return (sbyte)0;
                case "int16": return (short)0;
                case "int32": return 0;
                case "int64": return 0L;
                case "uint16": return (ushort)0;
                case "uint32": return 0u;
                case "uint64": return 0ul;
                case "float": return 0f;
                case "double": return 0d;
                default: return null;
            }
        }
    }
}
