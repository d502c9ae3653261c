/*
 * A settings field that holds a value of any boxed type and checks it against a range. The runtime
 * type of Value is stored in ValueType and decides how typed text is parsed. ValueDisplay formats
 * the value for display: "-" for a float NaN, and decimal plus hex when IsNeedHex is set.
 * InputValidator filters each keystroke. On LostFocus the text is parsed (as hex where allowed),
 * converted to ValueType and clamped to Minimum and Maximum, and the border flashes on a clamp or
 * a failure. Pressing Enter moves focus on, which runs that same commit. ToolTipText shows the
 * range and refreshes whenever a range property changes.
 */
using ELRITOR.Helpers;
using ELRITOR.Model.Interfaces;
using Helpers;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ELRITOR.Control
{
    public partial class UstBoxControl : UserControl, INotifyPropertyChanged
    {
        #region: Init
        public UstBoxControl()
        {
            InitializeComponent();

            // Copies IsTabStop only once, during construction; later changes to this control's
            // IsTabStop do not reach the inner TextBox.
            PART_TextBox.IsTabStop = IsTabStop;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Bindings set the dependency property without calling the CLR setter, so this
            // callback repeats the setter's work (recording ValueType and announcing ValueDisplay)
            // for bound updates. A null new value leaves ValueType unchanged here.
            if (d is UstBoxControl control && e.NewValue != null)
            {
                control.ValueType = e.NewValue.GetType();
                control.OnPropertyChanged(nameof(ValueDisplay));
            }
        }
        #endregion

        #region: Properties  (Value, ValueDisplay, ValueType, IsNeedHex, Minimum, Maximum, ExtendedToolTip, ToolTipText, TextBoxStyle, TextAligment, InputValidator)
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(UstBoxControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public object Value
        {
            get => GetValue(ValueProperty);
            // Unlike the callback, this setter resets ValueType to null when given null.
            set { SetValue(ValueProperty, value); ValueType = value?.GetType(); OnPropertyChanged(nameof(ValueDisplay)); }
        }
        public string ValueDisplay
        {
            // For example, the ushort 32 with IsNeedHex shows "32 (0x20)", and 5 shows "5 (0x05)",
            // because X2 pads to at least two hex digits. The empty setter ignores writes, so
            // edited text reaches Value only through TextBox_LostFocus.
            get => Value == null ? "" :
                (((ValueType == typeof(float) && float.IsNaN((float)Value))) ? "-" :
                (IsNeedHex ? $"{ Value} (0x{Value:X2})" : Value.ToString()));
            set { }
        }
        public static readonly DependencyProperty IsNeedHexProperty =
            DependencyProperty.Register(nameof(IsNeedHex), typeof(bool), typeof(UstBoxControl), new PropertyMetadata());
        /// <summary>
        /// Null until a non-null value arrives, and the LostFocus handler does nothing while it is
        /// null.
        /// </summary>
        public Type ValueType { get; set; }
        public bool IsNeedHex { get => (bool)GetValue(IsNeedHexProperty); set => SetValue(IsNeedHexProperty, value); }

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(object), typeof(UstBoxControl), new PropertyMetadata(null, OnRangePropertyChanged));
        public object Minimum { get => GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(object), typeof(UstBoxControl), new PropertyMetadata(null, OnRangePropertyChanged));
        public object Maximum { get => GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public static readonly DependencyProperty ExtendedToolTipProperty =
            DependencyProperty.Register(nameof(ExtendedToolTip), typeof(string), typeof(UstBoxControl), new PropertyMetadata(null, OnRangePropertyChanged));
        public string ExtendedToolTip { get => (string)GetValue(ExtendedToolTipProperty); set => SetValue(ExtendedToolTipProperty, value); }

        /// <summary>
        /// With Minimum 0 and Maximum 100 this gives "Диапазон: от 0 до 100 "; when ExtendedToolTip
        /// is set, it follows on a new line.
        /// </summary>
        public string ToolTipText => $"Диапазон: от {Minimum} до {Maximum} {(string.IsNullOrEmpty(ExtendedToolTip) ? "" : $"\n{ExtendedToolTip}")}";
        /// <summary>
        /// Shared by Minimum, Maximum and ExtendedToolTip, because all three feed ToolTipText.
        /// </summary>
        private static void OnRangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UstBoxControl control)
            {
                control.OnPropertyChanged(nameof(ToolTipText));
            }
        }
        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register(nameof(TextBoxStyle), typeof(Style), typeof(UstBoxControl), new PropertyMetadata());
        public Style TextBoxStyle { get => (Style)GetValue(TextBoxStyleProperty); set => SetValue(TextBoxStyleProperty, value); }

        public static readonly DependencyProperty TextAligmentProperty =
            DependencyProperty.Register(nameof(TextAligment), typeof(TextAlignment), typeof(UstBoxControl), new PropertyMetadata(TextAlignment.Left));
        public TextAlignment TextAligment { get => (TextAlignment)GetValue(TextAligmentProperty); set => SetValue(TextAligmentProperty, value); }

        public static readonly DependencyProperty InputValidatorProperty =
            DependencyProperty.Register(nameof(InputValidator), typeof(IInputValidator), typeof(UstBoxControl), new PropertyMetadata());
        public IInputValidator InputValidator { get => (IInputValidator)GetValue(InputValidatorProperty); set => SetValue(InputValidatorProperty, value); }
        #endregion

        #region: Methods
        /// <summary>
        /// The validator sees only the newly typed characters, not the whole text; marking the
        /// event handled drops them. Without a validator all input passes.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Фильтрация вводимых символов
            if (InputValidator != null)
                e.Handled = !InputValidator.Validate(e.Text);
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox textBox || ValueType == null)
                return;

            // Only surrounding whitespace is removed; for float, double and decimal a comma is
            // then turned into a dot, so "1,5" parses as 1.5 under the invariant culture.
            string rawInput = textBox.Text.Trim();
            try
            {
                // Assigning Value to itself runs the CLR setter, which refreshes ValueType from
                // the current value and raises the ValueDisplay change before parsing starts.
                Value = Value;
                // Text left exactly as displayed keeps the current value.
                if (IsNeedHex && rawInput == ValueDisplay)
                    return;
                // Замена запятой на точку (при необходимости)
                if (ValueType == typeof(float) || ValueType == typeof(double) || ValueType == typeof(decimal))
                    rawInput = rawInput.Replace(',', '.');

                // Определяем — нужно ли здесь парсить hex
                object parsedValue;
                // Hex is tried only when IsNeedHex is set. If TryParseHex fails, the text is
                // parsed as a plain value, so "32" still works with hex on.
                if (IsNeedHex && TryParseHex(rawInput, out var hexValue))
                    parsedValue = ConvertToTargetType(hexValue, ValueType);
                else
                    parsedValue = ConvertToTargetType(rawInput, ValueType);

                // ConvertToTargetType hides parse errors by returning null, so a null result is
                // turned into an exception here to reach the fallback in the catch.
                if (parsedValue == null)
                    throw new Exception("Парсинг не удался");

                // Приводим min и max к тому же типу
                var typedMin = ConvertToTargetType(Minimum, ValueType);
                // A null Minimum or Maximum converts to null, and that bound is then skipped.
                var typedMax = ConvertToTargetType(Maximum, ValueType);

                // Сравниваем с учётом типа
                if (parsedValue is IComparable comparableParsed)
                {
                    // The lower bound is checked first. For example, with a ushort range of 0 to
                    // 100, typing "150" fails this check, passes the next, and Value and the text
                    // become 100, followed by a flash.
                    if (typedMin is IComparable comparableMin && comparableParsed.CompareTo(typedMin) < 0)
                    {
                        Value = typedMin;
                        textBox.Text = typedMin.ToString();
                        FlashTextBoxBorder(textBox);
                        return;
                    }
                    if (typedMax is IComparable comparableMax && comparableParsed.CompareTo(typedMax) > 0)
                    {
                        Value = typedMax;
                        textBox.Text = typedMax.ToString();
                        FlashTextBoxBorder(textBox);
                        return;
                    }
                }

                // Reached only when the parse succeeded and the value lies inside the range, or
                // when the value is not IComparable.
                Value = parsedValue;
            }
            catch
            {
                // On any failure, Value takes Maximum when that converts; otherwise the text box
                // is reset from the current Value.
                var typedMax = ConvertToTargetType(Maximum, ValueType);
                if (typedMax != null)
                {
                    Value = typedMax;
                    textBox.Text = typedMax.ToString();
                }
                else
                {
                    textBox.Text = Value?.ToString();
                }
                // A float field then has Value set to NaN, which ValueDisplay renders as "-",
                // whatever the branch above wrote.
                if (ValueType == typeof(float))
                    Value = float.NaN;

                FlashTextBoxBorder(textBox);
            }
        }
        /// <summary>
        /// Accepts two forms. The first is the display form "N (0xH)": if the hex part equals the
        /// current Value, the user changed the decimal part, so that part is parsed instead;
        /// otherwise the hex part wins. For example, with Value 32, "40 (0x20)" gives 40 and "32
        /// (0x30)" gives 48. The second form is a plain "0x" prefix, which may also be typed with
        /// the Cyrillic letter.
        /// </summary>
        private bool TryParseHex(string raw, out ulong result)
        {
            result = 0;

            // Определяем формат "32 (0x20)" или просто "0x20"
            int index = raw.IndexOf("(0x", StringComparison.OrdinalIgnoreCase);
            if (index >= 0 && raw.EndsWith(")"))
            {// "(0xAB)"
                bool isPaarsed = ulong.TryParse(raw.Substring(index + 3, raw.Length - index - 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
                // When Value does not parse as an unsigned integer, actualValue stays 0 and the
                // comparison is made against zero.
                ulong.TryParse(Value.ToString(), out ulong actualValue);
                if (result == actualValue)
                    return ulong.TryParse(raw.Substring(0, index), out result);
                else
                    return isPaarsed;
            }
            else if ((raw.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ||
                      raw.StartsWith("0х", StringComparison.OrdinalIgnoreCase)) &&  // русская буква
                     ulong.TryParse(raw.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
                return true;
            return false; // не удалось
        }
        /// <summary>
        /// A value that already has the target type is returned unchanged. Enums go through
        /// Enum.ToObject, strings are parsed with the invariant culture, and other IConvertible
        /// values go through Convert.ChangeType. Any exception gives null. For example, the ulong
        /// 32 becomes a ushort 32, while 70000 overflows a ushort and gives null.
        /// </summary>
        private object ConvertToTargetType(object value, Type targetType)
        {
            if (value == null || targetType == null)
                return null;

            if (targetType.IsInstanceOfType(value))
                return value;

            try
            {
                if (targetType.IsEnum)
                    return Enum.ToObject(targetType, value);

                if (value is string str)
                {
                    if (targetType == typeof(float)) return float.Parse(str, CultureInfo.InvariantCulture);
                    if (targetType == typeof(double)) return double.Parse(str, CultureInfo.InvariantCulture);
                    if (targetType == typeof(decimal)) return decimal.Parse(str, CultureInfo.InvariantCulture);
                    if (targetType == typeof(bool)) return bool.Parse(str);
                    if (targetType.IsPrimitive || targetType == typeof(uint) || targetType == typeof(ulong))
                        return Convert.ChangeType(str, targetType, CultureInfo.InvariantCulture);
                }

                if (value is IConvertible)
                    return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Works only when the border is a SolidColorBrush. It animates a new brush of the same
        /// colour, so the original brush, which may be frozen or shared, is never changed. The
        /// color goes to red in 300 ms and back, twice, about 1.2 s in all, and the new brush stays
        /// as the border afterwards.
        /// </summary>
        private void FlashTextBoxBorder(TextBox tb)
        {
            if (tb == null) return;

            // Убедимся, что рамка задана сплошной кистью
            if (tb.BorderBrush is not SolidColorBrush originalBrush)
                return;

            // Создаём клон по цвету
            var brush = new SolidColorBrush(originalBrush.Color);
            tb.BorderBrush = brush;

            var anim = new ColorAnimation
            {
                From = originalBrush.Color,
                To = Colors.Red,
                Duration = TimeSpan.FromMilliseconds(300),
                AutoReverse = true,
                RepeatBehavior = new System.Windows.Media.Animation.RepeatBehavior(2)
            };

            brush.BeginAnimation(SolidColorBrush.ColorProperty, anim);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus on Enter raises LostFocus, which commits the value; marking the key
            // handled keeps Return from reaching the TextBox.
            if (e.Key == Key.Return)
            {
                if (sender is UIElement element)
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = true;
                }
            }
        }
        #endregion
    }
}
