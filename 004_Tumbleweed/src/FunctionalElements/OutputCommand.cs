/*
 * Abstract base for a telecontrol output command element that holds an ascending list of signal
 * element indices. The list is saved in XML as comma-separated signal IDs and written to bytecode
 * after two function arguments. UpdateSignals is the only place that replaces the list, and
 * FromXElement rebuilds the list through it. ToXElement and ToBytecode both turn indices back into
 * signals with SignalListViewModel.GetSignalByElementIndex.
 */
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
    /// <summary>
    /// Выходная команда ТУ.
    /// </summary>
    internal abstract class OutputCommand : FunctionalElement
    {
        #region Свойства

        public const string SignalIDsXMLAttributeName = "SignalIDs";
        /// <summary>
        /// Used both to join IDs when saving and to split them when loading, so the two directions
        /// stay in step.
        /// </summary>
        private const string SignalIDSeparator = ",";

        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.OutputCommand; }
        }

        /// <summary>
        /// The private setter swaps in a whole new collection and raises notifications. Code still
        /// holding the old collection object keeps its old contents.
        /// </summary>
        private ObservableCollection<int> signalIndices = new ObservableCollection<int>();
        /// <summary>
        /// Привязанные (удерживаемые) сигналы.
        /// </summary>
        public ObservableCollection<int> SignalIndices
        {
            get { return signalIndices; }
            private set
            {
                DiagramEntity.NotifyPropertyChanging("SignalIndices");
                signalIndices = value;
                NotifyPropertyChanged("SignalIndices");
            }
        }

        #endregion Свойства

        /// <summary>
        /// Выходная команда ТУ.
        /// </summary>
        /// <param name="parent">Родительский элемент, может быть null.</param>
        protected OutputCommand(DiagramOutputCommandViewModel parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Обновить список сигналов.
        /// </summary>
        /// <param name="signals">Список сигналов.</param>
        public void UpdateSignals(IEnumerable<SignalListViewModel.Signal> signals)
        {
            // Insertion sort by ElementIndex. For example, signals with indices 5, 2, 9, 2 give
            // [2, 2, 5, 9]. Duplicates are kept, and an empty input still replaces the list with
            // an empty collection.
            var sortedIndices = new ObservableCollection<int>();
            foreach (var s in signals)
            {
                var i = 0;
                for (; i < sortedIndices.Count && sortedIndices[i] < s.ElementIndex; i++)
                    ;
                sortedIndices.Insert(i, s.ElementIndex);
            }
            SignalIndices = sortedIndices;
        }
       
        /// <summary>
        /// Записать атрибуты.
        /// </summary>
        /// <param name="xelement">Сохраняемый в XML element.</param>
        /// <returns>Конвертированный в XML element.</returns>
        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            // IDs are written in ascending index order, for example "3,17,42".
            var ids = (from int i in SignalIndices
                       let sig = SignalListViewModel.GetSignalByElementIndex(i)
                       select sig.SignalID);
            xelement.SetAttributeValue(SignalIDsXMLAttributeName, string.Join(SignalIDSeparator, ids));
            return xelement;
        }

        /// <summary>
        /// Получить атрибуты.
        /// </summary>
        /// <param name="xelement">xml element с атрибутами.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            var att = xelement.Attribute(SignalIDsXMLAttributeName);
            if (att != null)
            {
                IList<SignalListViewModel.Signal> l = new List<SignalListViewModel.Signal>();
                // RemoveEmptyEntries skips empty pieces, so "" and "3,,5" do not reach int.Parse.
                // Non-numeric text still throws.
                string[] ids = att.Value.Split(new[] { SignalIDSeparator }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var id in ids)
                {
                    // The lookup uses the ID and this element's runtime type. When it returns
                    // DefaultSignal, the ID has no match and is dropped without error.
                    var s = SignalListViewModel.GetSignalByTypeAndID(int.Parse(id), GetType());
                    if (s != SignalListViewModel.DefaultSignal)
                        l.Add(s);
                }
                UpdateSignals(l);
            }
        }

        /// <summary>
        /// Добавить параметры.
        /// </summary>
        /// <param name="bytecode">байт-код.</param>
        /// <param name="functionArguments">Список аргументов функционального элемента.</param>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // The start offset is taken before the base call, so the debug dump below covers the
            // whole block for this element, including what the base writes.
            var index = bytecode.Size;
            base.ToBytecode(bytecode, functionArguments);

            bytecode.Add(functionArguments[0]);
            bytecode.Add(functionArguments[1]);
            // The count goes ahead of the IDs so that the reader knows how many uint IDs follow.
            bytecode.Add((ushort)SignalIndices.Count);
            foreach (int i in SignalIndices)
            {
                bytecode.Add((uint)SignalListViewModel.GetSignalByElementIndex(i).SignalID);
            }
            Log.Logger.Debug(bytecode.ToString(index, bytecode.Size - index));
        }
    }
}
