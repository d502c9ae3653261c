/*
 * Boolean constant that keeps its value as the text form of a bool in the inherited Value
 * property. The value is saved to and loaded from an XML attribute, and at bytecode time it is
 * parsed and written as a single byte after the base header.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Булевая константа
    /// </summary>
    [HelpTopic("konstanta_tipa_bool.htm")]
    internal sealed class BooleanConstant : Constant
    {
        public static string TypeNameForLibrary
        {
            get { return "Константа типа bool"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "Константа типа bool"; }
        }

        public BooleanConstant(DiagramBooleanConstantViewModel parent) : base(parent)
        {
            // Starts as "False", so a new element parses and serializes without any user edit.
            Value = Boolean.FalseString;
        }

        public override FunctionID FunctionID
        {
            get { return FunctionID.BooleanConstant; }
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);

            // Значение элемента.
            bytecode.AddAsByte(Boolean.Parse(Value));
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            
            // If the attribute is missing, Value keeps whatever the constructor or base load set,
            // which for a fresh element is "False".
            XAttribute attr = xelement.Attribute(ValueXMLAttributeName);
            if (attr != null)
            {
                Value = attr.Value;
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(ValueXMLAttributeName, Value);
            return xelement;
        }
    }
}
