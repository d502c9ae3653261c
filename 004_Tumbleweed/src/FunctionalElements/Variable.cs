using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using NLog;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    // Переменная 
    abstract class Variable : FunctionalElement
    {
        protected const string InitialValueXMLAttributeName = "InitialValue"; 
        const string IndexOfVariableXMLAttributeName = "VariableIndex";
        const string defaultName = "Переменная";
        /// <summary>
        /// This is the variable's slot number in the bytecode. Linked value blocks write it as a
        /// short, so only values up to 32767 survive the cast.
        /// </summary>
        public int IndexOfVariableForBytecode = 0;

        /// <summary>
        /// A variable counts as associated while at least one value block is in References.
        /// </summary>
        public bool IsAssociated { get { return References.Count > 0; } }

        string initialValue = string.Empty;

        public string InitialValue
        {
            get { return initialValue; }
            set
            {
                if (initialValue != value)
                {
                    DiagramEntity.NotifyPropertyChanging(InitialValueXMLAttributeName);
                    initialValue = value;
                    NotifyPropertyChanged(InitialValueXMLAttributeName);
                }
            }
        }

        string currentValue = string.Empty;
        public string Value
        {
            get { return currentValue; }
            set
            {
                if (currentValue != value)
                {
                    currentValue = value;

                    NotifyPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Hides the base Name so that renaming checks the device for a variable of the same name.
        /// It throws ArgumentException if the name is taken, and SetUniqueNameCopy depends on that
        /// exception.
        /// </summary>
        public new  string Name
        {
            get { return base.Name; }
            set
            {
                // Needs the diagram and its device to be set, otherwise this throws.
                if (DiagramEntity.Diagram.Device.GetVariableCount(value) > 0)
                {
                    throw new ArgumentException("Такая переменная уже есть. Выберите другое имя.");
                }
                base.Name = value;
            }
        }

        public ObservableCollection<VariableValue> References { get; private set; } = new ObservableCollection<VariableValue>();
        public Variable(DiagramVariableViewModel parent) : base(parent)
        {
            // A new variable is invalid until a value block is associated with it.
            DiagramEntity.IsInvalid = true;
        }

        public override void InitializeDragObject()
        {
            int lastID = FindFirstFreeNameIndex();
            // Gives names like "Переменная3", one above the highest number already used.
            Name = String.Format("{0}{1}", defaultName, lastID);
        }

        // Ассоцирование с переменной-значением
        public void AssociateWithValue(VariableValue value)
        {
            // Переменная может содержать одинаоквые значения только в единой позиции списка,
            // поэтому удаляется значение-дубликат, один на один
            VariableValue DuplicatedRefValue = References.FirstOrDefault((item) => item.DiagramEntity.Id == value.DiagramEntity.Id);
            // At most one entry per value block Id may exist, so any earlier entry with the same
            // Id is removed before the add.
            if (DuplicatedRefValue != null)
            {
               References.Remove(DuplicatedRefValue);
            }
            // исключим переменную-значение из всех остальные ассоциаций с переменными
            value.ReferencedVariable?.DisassociateFromValue(value);
            value.ReferencedVariable = this;
            References.Add(value);
            DiagramEntity.IsInvalid = false;
        }

        // Разорвать ассоциацию с данным значением
        public void DisassociateFromValue(VariableValue value)
        {
            // Clearing the reference here also marks the value block as invalid.
            value.ReferencedVariable = null;    // Важно. Метод устанавливает ссылку !!!
            References.Remove(value);

            // The variable becomes invalid when its last reference is removed.
            DiagramEntity.IsInvalid = !IsAssociated;
        }

        // Разорвать ассоциации со всеми значениями
        public void DisassociateFromAllValues()
        {
            // References are cleared only after the loop, because removing items while enumerating
            // would throw.
            foreach (VariableValue value in References)
            {
                value.ReferencedVariable = null;    // Важно. Метод устанавливает ссылку
            }
            References.Clear();

            DiagramEntity.IsInvalid = true;         // Должна быть ассоциация, что она и не произошла
        }

        // Устанавливает уникальное имя для себя
        // Проверяет, что переменная с таким именем не отыщется
        // Если для данного имени отыщется переменная, 
        // то прибавляет к имени дефис и слово "копия".
        public void SetUniqueNameCopy()
        {
            // Appends "-копия" until the name is accepted, for example "X" gives "X-копия", then
            // "X-копия-копия". The loop stops once the name reaches 1024 characters even if no
            // name was free, and the old name is kept.
            bool result = false; 
            // Отображаемое в свойствах переменной имя 
            string prevName = Name;
            do
            {
                prevName += "-копия";
                
				try
                {
                    this.Name = prevName;
                    result = true;
                }
                catch (ArgumentException) { } // Если имя занято, то будет вызвано такое исключение
            }
            while (!result && prevName.Length < 1024);   // Максимальная длина отображаемого имени переменной без незначащих пробелов.
        }

        /// <summary>
        /// The copy gets its own References collection holding the same value blocks.
        /// </summary>
        public override void CopyTo(FunctionalElement obj)
        {
            base.CopyTo(obj);
            
            ((Variable)obj).References = new ObservableCollection<VariableValue>(this.References);
            ((Variable)obj).Value = this.Value;
            ((Variable)obj).InitialValue = this.InitialValue;
        }

        // Сериализация
        public override XElement ToXElement(XElement xelement)
        {
            // Stores the bytecode slot number so it is the same after loading.
            base.ToXElement(xelement);

            // Дополнительно сериализуем номер переменной
            xelement.SetAttributeValue(IndexOfVariableXMLAttributeName, IndexOfVariableForBytecode);

            return xelement;
        }

        // Десериализация
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // Дополнительно десериализуем номер переменной
            var xindexofvariable = xelement.Attribute(IndexOfVariableXMLAttributeName);
            if (xindexofvariable != null)
            {
                // int.Parse throws on a non-numeric attribute.
                IndexOfVariableForBytecode = int.Parse(xindexofvariable.Value);
            }
        }

        // Преобразование в байт-код
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // Writes the first argument, then the slot number as a short.
            base.ToBytecode(bytecode, functionArguments);

            bytecode.Add(functionArguments[0]);
            bytecode.Add((short)IndexOfVariableForBytecode);
        }

        // Метод возвращает номер, следующий за наибольшим из занятых номеров в именах переменных
        int FindFirstFreeNameIndex()
        {
            // Every device variable's Attributes must be a Variable, otherwise the cast gives null
            // and Name throws.
            var usedNames = DiagramEntity.Diagram.Device.Variables.Select((value) => (value.Attributes as Variable).Name).ToList();
            List<int> ls = new List<int>();

            foreach (var name in usedNames)
            {
                // Only names with exactly the default prefix followed by an integer count;
                // "Переменная-копия" is skipped.
                if (name.StartsWith(defaultName) && Int32.TryParse(name.Substring(defaultName.Length), out int result)) 
                { 
                    ls.Add(result);
                }
            }

            if (ls.Count > 0)
            {             
                return ls.Max() + 1;
            }

            // With no numbered names, numbering starts at 1.
            return 1;
        }
    }
}
