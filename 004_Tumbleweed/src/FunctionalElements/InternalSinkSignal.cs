/*
 * Models an internal output signal to which one or more internal input signals can be bound,
 * keeping the binding on both sides: each input's AssociatedOutput points here, and
 * AssociatedInputs lists the inputs. The diagram entity is flagged invalid while no input is
 * bound, and every bind or unbind raises a change notification for AssociatedInputs. The element
 * also carries an output number and a diagram number, which are copied and stored as XML
 * attributes. Its FunctionID is None, and loading from XML resets the bytecode index to the
 * invalid value.
 */
using System.Linq;
using System;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using System.Collections.Generic;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Функциональный элемент "Внутренний выход".
    /// </summary>
    [HelpTopic("vnutrennij_vykhod.htm")]
    internal sealed class InternalSinkSignal : SinkSignal
    {
        /// <summary>
        /// Признак присутствия атрибута с номером внутреннего выхода.
        /// </summary>
        public const string AttributeNameForNumberOfInternalOutput = "OutputNo";

        /// <summary>
        /// Признак присутствия атрибута с номером диаграммы.
        /// </summary>
        public const string AttributeNameForNumberOfDiagram = "DiagramNo";

        /// <summary>
        /// Значениие имени по умолчанию.
        /// </summary>
        public new const string DefaultName = "Сигнал";

        public static string TypeNameForLibrary => "Внутренний выход";
        public static string TypeNameForPropertiesDialogTitle => "Внутренний выход";

        public override FunctionID FunctionID => FunctionID.None;

        #region Свойства
        /// <summary>
		/// Номер внутреннего выхода.
		/// </summary>
		public int NumberOfInternalOutput
        {
            get => numberOfInternalOutput;
            set
            {
                if (numberOfInternalOutput == value)
                    return;
                numberOfInternalOutput = value;
                NotifyPropertyChanged(nameof(NumberOfInternalOutput));
            }
        }
        private int numberOfInternalOutput;

        /// <summary>
		/// Номер диаграммы.
		/// </summary>
		public int NumberOfDiagram
        {
            get => numberOfDiagram;
            set
            {
                if (numberOfDiagram == value)
                    return;
                numberOfDiagram = value;
                NotifyPropertyChanged(nameof(NumberOfDiagram));
            }
        }
        private int numberOfDiagram;

        /// <summary>
        /// Сигналы-источники, связанные с данным сигналом-получателем.
        /// </summary>
        public List<InternalSourceSignal> AssociatedInputs { get; private set; } = new List<InternalSourceSignal>();

    #endregion

    #region Конструктор
    /// <summary>
    /// Инициализация нового экземпляра класса.
    /// </summary>
    /// <param name="parent">Родитель функционального элемента.</param>
    public InternalSinkSignal(DiagramInternalSinkSignalViewModel parent)
            : base(parent)
        {
            // A new output starts with the default name and element index 0. It is flagged invalid
            // because no input is bound yet.
            FullName = DefaultName;
            DiagramEntity.IsInvalid = true;
            ElementIndex = 0;
        }
        #endregion

        #region Связывание сигналов
        /// <summary>
        /// Устанавливает связь с сигналом-источником.
        /// </summary>
        /// <param name="input">Сигнал-источник.</param>
        public void AssociateWithInput(InternalSourceSignal input)
        {
            // Matching is by diagram entity Id, not by reference, so an earlier entry for the same
            // input is removed first and rebinding it leaves no duplicate in the list.
            var existInput = AssociatedInputs.Find(item => item.DiagramEntity.Id == input.DiagramEntity.Id);
            if (existInput != null)
                AssociatedInputs.Remove(existInput);
            // An input is bound to at most one output. Whichever output it points to releases it
            // first and recomputes that output's own invalid flag, before the input is pointed
            // here.
            input.AssociatedOutput?.DisassociateFromInput(input);
            input.AssociatedOutput = this;
            AssociatedInputs.Add(input);
            // Clearing the flag after the release matters when the previous output was this one,
            // because the removal may just have flagged it invalid.
            DiagramEntity.IsInvalid = false;
            NotifyPropertyChanged(nameof(AssociatedInputs));
        }

        /// <summary>
        /// Разрывает связь с сигналом-источником.
        /// </summary>
        /// <param name="input">Сигнал-источник.</param>
        public void DisassociateFromInput(InternalSourceSignal input)
        {
            // Both sides of the binding are undone together.
            input.AssociatedOutput = null;
            AssociatedInputs.Remove(input);
            // The flag is recomputed rather than set, so the output stays valid while other inputs
            // remain bound to it.
            DiagramEntity.IsInvalid = !IsAssociated;
            NotifyPropertyChanged(nameof(AssociatedInputs));
        }

        /// <summary>
        /// Разрывает связь с сигналами-источниками.
        /// </summary>
        public void DisassociateFromAllInputs()
        {
            // Every input's back-reference is cleared before the list is emptied. With nothing
            // bound, the output is then flagged invalid.
            foreach (var input in AssociatedInputs)
                input.AssociatedOutput = null;
            AssociatedInputs.Clear();
            DiagramEntity.IsInvalid = true;
            NotifyPropertyChanged(nameof(AssociatedInputs));
        }

        /// <summary>
        /// Признак корректного связывания с сигналом-источником.
        /// </summary>
        public bool IsAssociated => AssociatedInputs.Any();
        #endregion

        #region Преобразование данных
        /// <summary>
        /// Копирует свойства объекта.
        /// </summary>
        public override void CopyTo(FunctionalElement obj)
        {
            // The copy gets a new list that holds the same input objects. Those inputs'
            // AssociatedOutput still points at this element, not at the copy.
            base.CopyTo(obj);
            ((InternalSinkSignal)obj).NumberOfInternalOutput = numberOfInternalOutput;
            ((InternalSinkSignal)obj).NumberOfDiagram = numberOfDiagram;
            ((InternalSinkSignal)obj).AssociatedInputs = new List<InternalSourceSignal>(AssociatedInputs);
        }

        /// <summary>
        /// Записывает свойства класса в ксмл-элемент.
        /// </summary>
        /// <param name="xelement">Ксмл-элемент.</param>
        /// <returns>Ксмл-элемент со значениями его атрибутов.</returns>
        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            // Only the two numbers are written here. The bindings to inputs are not stored in the
            // XML element.
            xelement.SetAttributeValue(AttributeNameForNumberOfInternalOutput, numberOfInternalOutput);
            xelement.SetAttributeValue(AttributeNameForNumberOfDiagram, numberOfDiagram);
            return xelement;
        }

        /// <summary>
        /// Инициализирует свойства класса значениями, взятыми из ксмл-элемента.
        /// </summary>
        /// <param name="xelement">Ксмл-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attribute;
            // A missing attribute leaves the current value in place. A present value that is not
            // an integer makes int.Parse throw.
            if ((attribute = xelement.Attribute(AttributeNameForNumberOfInternalOutput)) != null)
                NumberOfInternalOutput = int.Parse(attribute.Value);
            if ((attribute = xelement.Attribute(AttributeNameForNumberOfDiagram)) != null)
                NumberOfDiagram = int.Parse(attribute.Value);

            // This runs after the base read, so any bytecode index set from the XML is discarded
            // for this element.
            IndexForBytecode = InvalidIndexForBytecode;
        }
        #endregion
    }
}
