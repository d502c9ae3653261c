/*
 * Internal input that takes its value from an internal output (InternalSinkSignal) instead of a
 * hardware signal. The link is held both as an object reference and as the output's Id, and the Id
 * is what gets saved to XML. Loading restores only the Id, so the object link must be restored
 * afterwards through AssociatedOutput. The element is marked invalid whenever it has no linked
 * output.
 */
using System;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Internal input
    /// </summary>
    [HelpTopic("vnutrennij_vkhod.htm")]
    internal sealed class InternalSourceSignal : SourceSignal
    {
        public static string TypeNameForLibrary
        {
            get { return "Внутренний вход"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "Внутренний вход"; }
        }

        /// <summary>
        /// Holds the linked output's Id, or Guid.Empty when unlinked. After FromXElement it holds
        /// the Id read from the file even though associatedOutput is not yet set.
        /// </summary>
        Guid associatedOutputGuid = Guid.Empty;

        public InternalSourceSignal(DiagramInternalSourceSignalViewModel parent) : base(parent)
        {
            // A new input has no linked output, so it starts invalid until AssociatedOutput is
            // given a value.
            DiagramEntity.IsInvalid = true;
            ElementIndex = 0;
        }

        public override FunctionID FunctionID
        {
            // FunctionID.None: this element has no function of its own in the output.
            get { return FunctionID.None; }
        }

        InternalSinkSignal associatedOutput;
        public InternalSinkSignal AssociatedOutput
        {
            get { return associatedOutput; }
            // Keeps the reference, the Id and the invalid mark in step. NumberOfInternalOutput,
            // NumberOfDiagram and AssociatedOutputId are all computed from the link, so each of
            // them is notified together with AssociatedOutput.
            set
            {
                if (associatedOutput != value)
                {
                    associatedOutput = value;

                    if (value == null)
                    {
                        associatedOutputGuid = Guid.Empty;
                        DiagramEntity.IsInvalid = true;
                    }
                    else
                    {
                        associatedOutputGuid = value.DiagramEntity.Id;
                        DiagramEntity.IsInvalid = false;
                    }

                    NotifyPropertyChanged("AssociatedOutput");
                    NotifyPropertyChanged("NumberOfInternalOutput");
                    NotifyPropertyChanged("NumberOfDiagram");
                    NotifyPropertyChanged("AssociatedOutputId");
                }
            }
        }

        /// <summary>
        /// The internal output chosen in the attribute editor; choosing one links this input with
        /// it.
        /// </summary>
        public InternalSinkSignal SelectedOutput
        {
            get { return associatedOutput; }
            set
            {
                // A null choice is ignored, so the editor can switch to another output but cannot
                // clear the link. The change is announced before the chosen output is asked to
                // associate itself with this input.
                if (value != null && value != associatedOutput)
                {
                    DiagramEntity.NotifyPropertyChanging(AttributeNameForInternalSinkSignalId);
                    value.AssociateWithInput(this);
                }
            }
        }

        public bool IsAssociated
        {
            get { return associatedOutput != null; }
        }

        public int NumberOfInternalOutput
        {
            // Returns 0 while unlinked, the same as NumberOfDiagram below.
            get { return associatedOutput != null ? associatedOutput.NumberOfInternalOutput : 0; }
        }

        public int NumberOfDiagram
        {
            get { return associatedOutput != null ? associatedOutput.NumberOfDiagram : 0; }
        }

        public Guid AssociatedOutputId
        {
            get { return associatedOutputGuid; }
        }

        /// <summary>
        /// The link is copied through AssociatedOutput, so the copy also takes the sink's Id
        /// and its invalid mark follows the link.
        /// </summary>
        public override void CopyTo(FunctionalElement obj)
        {
            base.CopyTo(obj);

            ((InternalSourceSignal)obj).AssociatedOutput = associatedOutput;
        }

        #region XML serialization

        public const string AttributeNameForInternalSinkSignalId = "InternalSinkSignalId";

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);

            // An unlinked input writes no attribute, and on load that becomes Guid.Empty.
            if (associatedOutput != null)
            {
                xelement.SetAttributeValue(AttributeNameForInternalSinkSignalId,
                                            associatedOutput.DiagramEntity.Id.ToString());
            }
            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // Reset first so that an element without the attribute does not keep an Id from
            // earlier. new Guid throws FormatException when the attribute text is not a valid
            // Guid.
            associatedOutputGuid = Guid.Empty;
            XAttribute attr = xelement.Attribute(AttributeNameForInternalSinkSignalId);
            if (attr != null)
            {
                associatedOutputGuid = new Guid(attr.Value);
            }

            // Set to -1 after every load, whether or not a link Id was present.
            IndexForBytecode = -1;
        }

        #endregion
    }
}
