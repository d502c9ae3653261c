/*
 * Base for output signals. It holds a usage flag, short and full names, and a config signal
 * identifier that subclasses supply. Edits go through DiagramEntity.NotifyPropertyChanging before
 * the fields change. XML saves the three properties plus ElementIndex, but only the three
 * properties are read back. ToBytecode appends the base header, the single input argument and
 * SignalIDForConfig, then logs the appended bytes at debug level.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NLog;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Класс описывает выходной сигнал.
    /// </summary>
    abstract class SinkSignal : Signal
    {
        public SinkSignal(DiagramSinkSignalViewModel parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Only IsUsedOutsideDiagram is copied here; ShortName and FullName are not.
        /// </summary>
        public override void CopyTo(FunctionalElement obj)
        {
            base.CopyTo(obj);

            ((SinkSignal) obj).IsUsedOutsideDiagram = IsUsedOutsideDiagram;
        }

        /// <summary>
        /// Defaults to true, so a new output or one loaded without the attribute counts as used
        /// outside the diagram.
        /// </summary>
        bool isUsedOutsideDiagram = true;
        public bool IsUsedOutsideDiagram
        {
            get { return isUsedOutsideDiagram; }
            set
            {
                if (isUsedOutsideDiagram != value)
                {
                    DiagramEntity.NotifyPropertyChanging("IsUsedOutsideDiagram");
                    isUsedOutsideDiagram = value;
                    NotifyPropertyChanged("IsUsedOutsideDiagram");
                }
            }
        }

        string shortName = "";
        public string ShortName
        {
            get { return shortName; }
            set
            {
                if (shortName != value)
                {
                    // The XML attribute name doubles as the property name in both notifications,
                    // which is why ShortNameXMLAttributeName and FullNameXMLAttributeName are used
                    // here.
                    DiagramEntity.NotifyPropertyChanging(ShortNameXMLAttributeName);
                    shortName = value;
                    NotifyPropertyChanged(ShortNameXMLAttributeName);
                }
            }
        }

        string fullName = "";
        public string FullName
        {
            get { return fullName; }
            set
            {
                if (fullName != value)
                {
                    DiagramEntity.NotifyPropertyChanging(FullNameXMLAttributeName);
                    fullName = value;
                    NotifyPropertyChanged(FullNameXMLAttributeName);
                }
            }
        }

        /// <summary>
        /// A get-only auto-property with no initializer, so it returns 0 unless a subclass
        /// overrides it, as BinarySinkSignal does.
        /// </summary>
        public virtual uint SignalIDForConfig { get; }

        private const string FullNameXMLAttributeName = "FullName";

        #region XML serialization

        private const string IsUsedXMLAttributeName = "IsUsed";

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);

            xelement.SetAttributeValue(IsUsedXMLAttributeName, IsUsedOutsideDiagram);
            xelement.SetAttributeValue(FullNameXMLAttributeName, FullName);
            xelement.SetAttributeValue(ShortNameXMLAttributeName, ShortName);
            // ElementIndex is written under the signal-id name but FromXElement here does not read
            // it back.
            xelement.SetAttributeValue(SignalIDXMLAttributeName, ElementIndex);

            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attr = xelement.Attribute(IsUsedXMLAttributeName);
            if (attr != null)
            {
                // Boolean.Parse throws FormatException on text other than true/false, which aborts
                // the load.
                IsUsedOutsideDiagram = Boolean.Parse(attr.Value);
            }

            attr = xelement.Attribute(FullNameXMLAttributeName);
            if (attr != null)
            {
                FullName = attr.Value;
            }

            attr = xelement.Attribute(ShortNameXMLAttributeName);
            if (attr != null)
            {
                ShortName = attr.Value;
            }
        }

        #endregion

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // Records the buffer size before the base writes, so the logged range covers the
            // header as well as this class's fields.
            var contentBegin = bytecode.Size;

            base.ToBytecode(bytecode, functionArguments);

            // Аргумент 0.
            bytecode.Add(functionArguments[0]);

            // Параметры.
            // Идентификатор выходного сигнала.
            bytecode.Add(SignalIDForConfig);

            // Example: if Size grows from 40 to 52, bytes 40 to 51 are logged.
            var contentSize = bytecode.Size - contentBegin;
            Log.Logger.Debug(bytecode.ToString(contentBegin, contentSize));
        }
    }
}
