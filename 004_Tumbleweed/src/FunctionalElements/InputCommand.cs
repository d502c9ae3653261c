/*
 * Abstract base for a telecontrol input command element. It holds a command index and, for each of
 * the "on" and "off" outputs, a comparison operator, a comparison value and an enable flag. It
 * copies these settings to another element and reads and writes them as XML attributes. It also
 * picks command indexes and default names that are not yet used on the device. Every setter calls
 * DiagramEntity.NotifyPropertyChanging before storing the new value and NotifyPropertyChanged
 * after it, and the two enable flags also pass their value to the diagram view model. Subclasses
 * supply CommandID and the list of same-kind commands that AssignCommandIndex searches. The nested
 * converter maps operator symbols to byte codes 1 to 6, with 0 meaning none; BooleanInputCommand
 * writes these codes into bytecode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Входная команда ТУ.
    /// </summary>
    internal abstract class InputCommand : FunctionalElement
    {
        #region Свойства

        // XML атрибуты элемента
        private const string CommandIndexXMLAttributeName = "CommandIndex";
        /// <summary>
        /// Attribute names under which ToXElement writes each setting and FromXElement reads it
        /// back. If one is renamed, files written with the old name lose that setting on load,
        /// because a missing attribute keeps the current value.
        /// </summary>
        private const string OnComparisonXMLAttributeName = "OnComparison";
        private const string OffComparisonXMLAttributeName = "OffComparison";
        /// <summary>
        /// These two are also the property names used in the OnValue and OffValue change
        /// notifications, so each notification carries "OnValue" or "OffValue".
        /// </summary>
        protected const string OnValueXMLAttributeName = "OnValue";
        protected const string OffValueXMLAttributeName = "OffValue";
        private const string OnEnabledXMLAttributeName = "OnEnabled";
        private const string OffEnabledXMLAttributeName = "OffEnabled";

        /// <summary>
        /// Prefix of generated default names. FindFirstFreeNameIndex parses whatever follows this
        /// prefix as a number, so the "{0} {1}" format in InitializeDragObject must stay parseable.
        /// For example, "Входная команда ТУ 3" leaves " 3", which uint.TryParse accepts because
        /// leading whitespace is allowed.
        /// </summary>
        private const string DefaultName = "Входная команда ТУ";

        /// <summary>
        /// Перечень допустимых операций сравнения.
        /// </summary>
        public static readonly string[] ComparisonOperators =
        {
            "=", "!=", ">", "<", ">=", "<="
        };

        /// <summary>
        /// Перечень допустимых операций сравнения для DO и DI.
        /// </summary>
        public static readonly string[] BooleanComparisonOperators =
        {
            "=", "!="
        };

        /// <summary>
        /// Индекс команды.
        /// </summary>
        public uint CommandIndex;

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public abstract uint CommandID { get; }

        /// <summary>
        /// Перечень подходящих входных команд.
        /// </summary>
        /// <returns>Перечень подходящих входных команд.</returns>
        protected abstract IEnumerable<DiagramInputCommandViewModel> GetInputCommandsVM();

        /// <summary>
        /// Meant to hold one of the ComparisonOperators symbols. ConvertBack turns any other text,
        /// including the initial empty string, into code 0.
        /// </summary>
        private string onComparisonOperator = string.Empty;
        /// <summary>
        /// Оператор сравнения.
        /// </summary>
        public string OnComparisonOperator
        {
            get { return onComparisonOperator; }
            set
            {
                if (onComparisonOperator != value)
                {
                    // Raised before the field is overwritten, so listeners still read the old
                    // value at this point. The matching change notification follows after the
                    // store.
                    DiagramEntity.NotifyPropertyChanging("OnComparisonOperator");
                    onComparisonOperator = value;
                    NotifyPropertyChanged("OnComparisonOperator");
                }
            }
        }

        /// <summary>
        /// Same rules as the "on" operator. An unknown or empty symbol becomes code 0 in bytecode.
        /// </summary>
        private string offComparisonOperator = string.Empty;
        /// <summary>
        /// Оператор сравнения.
        /// </summary>
        public string OffComparisonOperator
        {
            get { return offComparisonOperator; }
            set
            {
                if (offComparisonOperator != value)
                {
                    DiagramEntity.NotifyPropertyChanging("OffComparisonOperator");
                    offComparisonOperator = value;
                    NotifyPropertyChanged("OffComparisonOperator");
                }
            }
        }

        /// <summary>
        /// Kept as text so that each subclass can interpret it. BooleanInputCommand sets it to
        /// false.ToString() and later passes it to bool.Parse, so for that subclass any text other
        /// than a boolean makes ToBytecode throw.
        /// </summary>
        private string onValue = string.Empty;
        /// <summary>
        /// Оперирует входным значением.
        /// </summary>
        public string OnValue
        {
            get { return onValue; }
            set
            {
                if (onValue != value)
                {
                    DiagramEntity.NotifyPropertyChanging(OnValueXMLAttributeName);
                    onValue = value;
                    NotifyPropertyChanged(OnValueXMLAttributeName);
                }
            }
        }

        /// <summary>
        /// Same as OnValue, for the "off" output. It is parsed the same way by
        /// BooleanInputCommand.ToBytecode.
        /// </summary>
        private string offValue = string.Empty;
        /// <summary>
        /// Оперирует входным значением.
        /// </summary>
        public string OffValue
        {
            get { return offValue; }
            set
            {
                if (offValue != value)
                {
                    DiagramEntity.NotifyPropertyChanging(OffValueXMLAttributeName);
                    offValue = value;
                    NotifyPropertyChanged(OffValueXMLAttributeName);
                }
            }
        }

        /// <summary>
        /// Starts as true. When false, BooleanInputCommand writes comparison code 0 for this output
        /// instead of the operator's code.
        /// </summary>
        private bool isOnOutputEnabled = true;
        /// <summary>
        /// Вывод в сигнал включена ли входная команда.
        /// </summary>
        public bool IsOnOutputEnabled
        {
            get { return isOnOutputEnabled; }
            set
            {
                // The equality guard means repeated writes of the same flag neither notify
                // listeners nor call the view model.
                if (isOnOutputEnabled != value)
                {
                    // The cast on the following line requires DiagramEntity to be a
                    // DiagramInputCommandViewModel. If it is not, the field has already changed
                    // when InvalidCastException is thrown.
                    DiagramEntity.NotifyPropertyChanging("IsOnOutputEnabled");
                    isOnOutputEnabled = value;
                    ((DiagramInputCommandViewModel)DiagramEntity).SetOnOutputEnabled(value);
                    NotifyPropertyChanged("IsOnOutputEnabled");
                }
            }
        }

        /// <summary>
        /// Mirrors IsOnOutputEnabled for the "off" output, with the same default of true and the
        /// same cast.
        /// </summary>
        private bool isOffOutputEnabled = true;
        /// <summary>
        /// Вывод в сигнал выключена ли входная команда.
        /// </summary>
        public bool IsOffOutputEnabled
        {
            get { return isOffOutputEnabled; }
            set
            {
                if (isOffOutputEnabled != value)
                {
                    DiagramEntity.NotifyPropertyChanging("IsOffOutputEnabled");
                    isOffOutputEnabled = value;
                    ((DiagramInputCommandViewModel)DiagramEntity).SetOffOutputEnabled(value);
                    NotifyPropertyChanged("IsOffOutputEnabled");
                }
            }
        }

        /// <summary>
        /// Имя функционального элемента.
        /// </summary>
        public new string Name
        {
            get { return base.Name; }
            set
            {
                // Rejects any name for which the device reports a count above zero, by throwing
                // ArgumentException and leaving base.Name unchanged. Because this property hides
                // the base one with "new", the check only runs when the element is referenced as
                // InputCommand or a subclass. SetUniqueNameCopy depends on the exception to detect
                // a taken name.
                if (DiagramEntity.Diagram.Device.GetInputCommandCount(value) > 0)
                    throw new System.ArgumentException("Такая входная команда ТУ уже есть. Выберите другое имя.");
                else
                    base.Name = value;
            }
        }
        #endregion Свойства

        /// <summary>
        /// Входная команда ТУ.
        /// </summary>
        /// <param name="parent">Родительский элемент, может быть null.</param>
        public InputCommand(DiagramInputCommandViewModel parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Инициализировать перетаскиваемый элемент.
        /// </summary>
        public override void InitializeDragObject()
        {
            // Takes one more than the largest number found in existing default names. For example,
            // "… 1" and "… 4" give 5, so the new element is named "Входная команда ТУ 5".
            var index = FindFirstFreeNameIndex();
            // This assignment goes through the checked Name setter, so it throws if a command with
            // the generated name already exists.
            Name = string.Format("{0} {1}", DefaultName, index);
        }

        /// <summary>
        /// Установить копии.
        /// </summary>
        public void SetUniqueNameCopy()
        {
            // Appends "-копия" until the Name setter accepts the result, for example "A" →
            // "A-копия" → "A-копия-копия". Only ArgumentException is caught; any other exception
            // propagates.
            var nameAccepted = false;
            var name = Name;
            do
            {
                name += "-копия";
                try
                {
                    Name = name;
                    nameAccepted = true;
                }
                catch (ArgumentException)
                {
                }
            } while (!nameAccepted && name.Length < 1024);
        }

        /// <summary>
        /// Скопировать атрибуты.
        /// </summary>
        /// <param name="obj">Приёмник атрибутов.</param>
        public override void CopyTo(FunctionalElement obj)
        {
            // Every value below except CommandIndex, which is a plain field, goes through the
            // target's setters. The target therefore raises its own notifications, and its enable
            // flags are passed to its view model.
            base.CopyTo(obj);
            ((InputCommand)obj).CommandIndex = this.CommandIndex;
            ((InputCommand)obj).OnComparisonOperator = this.OnComparisonOperator;
            ((InputCommand)obj).OffComparisonOperator = this.OffComparisonOperator;
            ((InputCommand)obj).OnValue = this.OnValue;
            ((InputCommand)obj).OffValue = this.OffValue;
            ((InputCommand)obj).IsOnOutputEnabled = this.IsOnOutputEnabled;
            ((InputCommand)obj).IsOffOutputEnabled = this.IsOffOutputEnabled;
        }

        /// <summary>
        /// Записать атрибуты.
        /// </summary>
        /// <param name="xelement">Сохраняемый в XML element.</param>
        /// <returns>Конвертированный в XML element.</returns>
        public override XElement ToXElement(XElement xelement)
        {
            // The base return value is not used. The attributes below are set on the element
            // passed in, and that same element is returned.
            base.ToXElement(xelement);
            xelement.SetAttributeValue(CommandIndexXMLAttributeName, CommandIndex);
            // XElement stores booleans through XmlConvert as "true" or "false", and bool.Parse in
            // FromXElement accepts that text.
            xelement.SetAttributeValue(OnEnabledXMLAttributeName, IsOnOutputEnabled);
            xelement.SetAttributeValue(OnComparisonXMLAttributeName, OnComparisonOperator);
            xelement.SetAttributeValue(OnValueXMLAttributeName, OnValue);
            xelement.SetAttributeValue(OffEnabledXMLAttributeName, IsOffOutputEnabled);
            xelement.SetAttributeValue(OffComparisonXMLAttributeName, OffComparisonOperator);
            xelement.SetAttributeValue(OffValueXMLAttributeName, OffValue);
            return xelement;
        }

        /// <summary>
        /// Получить атрибуты.
        /// </summary>
        /// <param name="xelement">xml element с атрибутами.</param>
        public override void FromXElement(XElement xelement)
        {
            // Every attribute is optional; a missing one leaves the current value, including
            // constructor defaults. A present attribute with bad text throws: uint.Parse rejects
            // non-numeric or negative text, and bool.Parse rejects anything except true or false.
            base.FromXElement(xelement);
            var att = xelement.Attribute(CommandIndexXMLAttributeName);
            if (att != null)
                CommandIndex = uint.Parse(att.Value);
            att = xelement.Attribute(OnComparisonXMLAttributeName);
            if (att != null)
                OnComparisonOperator = att.Value;
            att = xelement.Attribute(OffComparisonXMLAttributeName);
            if (att != null)
                OffComparisonOperator = att.Value;
            att = xelement.Attribute(OnValueXMLAttributeName);
            if (att != null)
                OnValue = att.Value;
            att = xelement.Attribute(OffValueXMLAttributeName);
            if (att != null)
                OffValue = att.Value;
            // The enable flags are read last. Their setters also update the view model, so
            // DiagramEntity must already be set up when loading.
            att = xelement.Attribute(OnEnabledXMLAttributeName);
            if (att != null)
                IsOnOutputEnabled = bool.Parse(att.Value);
            att = xelement.Attribute(OffEnabledXMLAttributeName);
            if (att != null)
                IsOffOutputEnabled = bool.Parse(att.Value);
        }

        /// <summary>
        /// Присвоить индекс команде.
        /// </summary>
        public void AssignCommandIndex()
        {
            // Returns the first unused index from the smallest existing index up to one past the
            // largest. Examples: existing 0, 1, 3 give 2; existing 0, 1, 2 give 3; existing 5, 6
            // give 7, not 0, because the search starts at the minimum.
            IEnumerable<DiagramInputCommandViewModel> listIC = GetInputCommandsVM();
            if (listIC.Count() > 0)
            {
                // Each view model's Attributes is cast to InputCommand, so every element in the
                // list must carry one.
                uint firstCommandIndex = listIC.Min(s => ((InputCommand)s.Attributes).CommandIndex);
                uint lastCommandIndex = listIC.Max(s => ((InputCommand)s.Attributes).CommandIndex);
                for (uint c = firstCommandIndex; c <= lastCommandIndex + 1; c++)
                {
                    if (!listIC.Where(s => ((InputCommand)s.Attributes).CommandIndex == c).Any())
                    {
                        CommandIndex = c;
                        return;
                    }
                }
            }
            else
            {
                // With no commands of this kind, numbering starts at 0.
                CommandIndex = 0;
            }
        }

        /// <summary>
        /// Проверка существующего имени.
        /// </summary>
        /// <returns>Индекс первой свободной команды.</returns>
        protected uint FindFirstFreeNameIndex()
        {
            // Reads the names of all input commands on the device, not only those returned by
            // GetInputCommandsVM. An Attributes value that is not an InputCommand yields null here
            // and throws on .Name.
            var list = DiagramEntity.Diagram.Device.InputCommands.Select(value => (value.Attributes as InputCommand).Name).ToList();
            List<uint> list1 = new List<uint>();
            foreach (string command in list)
            {
                uint commandIndex;
                // Counts only names made of the prefix followed by a number. For example, "Входная
                // команда ТУ 2-копия" and "Насос" are ignored, while "Входная команда ТУ 7" yields
                // 7.
                if ((command.StartsWith(DefaultName)) && (uint.TryParse(command.Substring(DefaultName.Length), out commandIndex)))
                    list1.Add(commandIndex);
            }
            // Existing names "… 2" and "… 7" give 8. When no name matches, the first default index
            // is 1.
            if (list1.Count != 0)
                return list1.Max() + 1;
            return 1;
        }

        /// <summary>
        /// Конвертация кода операции сравнения в текст.
        /// </summary>
        [ValueConversion(typeof(byte), typeof(string))]
        public class ComparisonOpCodeToStringConverter : IValueConverter
        {
            /// <summary>
            /// Creates the single shared instance. Callers such as BooleanInputCommand use Instance
            /// instead of constructing a converter.
            /// </summary>
            static ComparisonOpCodeToStringConverter()
            {
                Instance = new ComparisonOpCodeToStringConverter();
            }

            public static ComparisonOpCodeToStringConverter Instance { get; private set; }

            /// <summary>
            /// Maps a byte code back to a symbol, using code − 1 as the position in
            /// ComparisonOperators. For example, 3 gives "&gt;" and 2 gives "!=".
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var res = string.Empty;
                if (value is byte)
                {
                    var index = (byte)value;
                    // Code 0 means no operator. Code 0, codes above 6 and values that are not
                    // bytes all produce the empty string.
                    if (index > 0)
                    {
                        index--;
                        if (index < ComparisonOperators.Length)
                        {
                            res = ComparisonOperators[index];
                        }
                    }
                }
                return res;
            }

            /// <summary>
            /// Получить код операции по символу сравнения.
            /// </summary>
            /// <param name="value">Символ сравнения.</param>
            /// <param name="targetType"></param>
            /// <param name="parameter"></param>
            /// <param name="culture"></param>
            /// <returns>Код операции.</returns>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Searches ComparisonOperators in order and returns position + 1 as a boxed byte,
                // so "=" gives 1 and "<=" gives 6. Unknown text, empty text and non-string values
                // give 0. BooleanComparisonOperators are the first two entries, so boolean
                // commands only produce codes 1 and 2.
                var index = 0;
                var str = value as string;
                if (str != null)
                {
                    for (; index < ComparisonOperators.Length && ComparisonOperators[index] != str; index++)
                    {
                        ;
                    }
                    index = index < ComparisonOperators.Length ? index + 1 : 0;
                }
                return (byte)index;
            }
        }
    }
}
