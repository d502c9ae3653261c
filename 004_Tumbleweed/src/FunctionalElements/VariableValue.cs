/*
 * Base for blocks that show and read the value of a Variable. Choosing a variable goes through
 * Variable.AssociateWithValue, which detaches the block from any earlier variable, sets
 * ReferencedVariable and adds the block to the variable's References. On save, the linked
 * variable's id is written; on load, only the id is kept in GuidOfReferencedVariable and the link
 * itself is not made here. The bytecode adds the linked variable's index, so a link must exist by
 * then.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    // Базовый класс для всех значений переменных
    abstract class VariableValue : FunctionalElement
    {
        /// <summary>
        /// Starts as null, so a new block is unlinked until a variable is assigned.
        /// </summary>
        Variable referencedVariable = null;
        const string XMLAttributeNameForReferencedVariableId = "VariableID";

        public Variable ReferencedVariable
        {
            get { return referencedVariable; }
            set
            {
                if (referencedVariable != value)
                {
                    referencedVariable = value;
                    // The entity's invalid flag always follows the link: it is set when unlinked
                    // and cleared when linked.
                    DiagramEntity.IsInvalid = referencedVariable == null;

                    NotifyPropertyChanged("ReferencedVariable");
                    // The name notification is raised too, because NameOfReferencedVariable is
                    // derived from the reference.
                    NotifyPropertyChanged("NameOfReferencedVariable");
                }
            }
        }

        /// <summary>
        /// True exactly when a variable is linked.
        /// </summary>
        public bool IsAssociated { get { return ReferencedVariable != null; } }

        /// <summary>
        /// The variable chosen in the attribute editor; choosing one links this value with it.
        /// </summary>
        public Variable SelectedVariable
        {
            get { return ReferencedVariable; }
            set
            {
                // A null or unchanged choice does nothing, so selecting nothing never breaks an
                // existing link.
                if (value != null && value != ReferencedVariable)
                {
                    DiagramEntity.NotifyPropertyChanging(XMLAttributeNameForReferencedVariableId);
                    // AssociateWithValue sets ReferencedVariable on this block through its setter,
                    // which also clears the invalid flag.
                    value.AssociateWithValue(this);
                }
            }
        }

        /// <summary>
        /// Forwards the linked variable's current value, or an empty string when unlinked.
        /// </summary>
        public string Value { get
            {
                if (IsAssociated)
                {
                    return ReferencedVariable.Value;
                }

                return string.Empty;
            }
        }

        public string NameOfReferencedVariable
        {
            get
            {
                if (IsAssociated)
                {
                    return ReferencedVariable.Name;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Filled only by FromXElement and exposed read-only. It stays Guid.Empty when the
        /// attribute was absent.
        /// </summary>
        Guid guidOfReferencedVariable = Guid.Empty;
        public Guid GuidOfReferencedVariable { get { return guidOfReferencedVariable; } }

        public VariableValue(DiagramVariableValueViewModel parent) : base(parent)
        {

        }

        public override void CopyTo(FunctionalElement obj)
        {
            // The copy's reference is set directly through the setter. Nothing is added to the
            // variable's References list here.
            base.CopyTo(obj);

            ((VariableValue)obj).ReferencedVariable = ReferencedVariable;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // The id is reset first, so loading an element without the attribute leaves no earlier
            // id behind.
            guidOfReferencedVariable = Guid.Empty;
            // Десериализуем идентификатор связанной переменной
            var xguidVariable = xelement.Attribute(XMLAttributeNameForReferencedVariableId);
            if (xguidVariable != null)
            {
                // new Guid throws a FormatException if the attribute text is not a valid GUID.
                guidOfReferencedVariable = new Guid(xguidVariable.Value);
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);

            // An unlinked block writes no id, and reloading it gives Guid.Empty.
            if (ReferencedVariable != null)
            {
                xelement.SetAttributeValue(XMLAttributeNameForReferencedVariableId, ReferencedVariable.DiagramEntity.Id.ToString());
            }
            return xelement;
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // ReferencedVariable must be set before this call, or the dereference below throws.
            // The index is cast to short, so values above 32767 do not fit.
            base.ToBytecode(bytecode, functionArguments);

            // В байт-код  добавляет идентификатор (номер) переменной
            bytecode.Add((short)ReferencedVariable.IndexOfVariableForBytecode);
        }
    }
}
