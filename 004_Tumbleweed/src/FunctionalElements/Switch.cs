/*
 * Base for switches that supply a fixed binary signal tied to a setpoint. Choosing a setpoint ID
 * pulls the setpoint's short and full names into Name and Notes. ISetpoint lets other code read or
 * assign the ID without knowing the switch type. XML stores the ID and SwitchType. Bytecode holds
 * the base header, two arguments and a zero parameter byte.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Tumbleweed.FunctionalElements.SwitchTypes;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Базовый класс для всех включателей. 
    /// Включатели - элементы, которые служат для задания фиксированного сигнала.
    /// </summary>
    abstract class Switch : FunctionalElement, ISetpoint
    {
        uint setpointID;
        SwitchType switchType;

        /// <summary>
        /// Идентификатор уставки. При смене подставляет имя и примечание из найденной уставки.
        /// </summary>
        public uint SetpointID
        {
            get { return setpointID; }
            set
            {
                // Assigning the current ID again does nothing, so it does not refresh Name and
                // Notes from the setpoint.
                if (setpointID != value)
                {
                    DiagramEntity.NotifyPropertyChanging(SetpointIDAttributeName);
                    setpointID = value;
                    NotifyPropertyChanged(SetpointIDAttributeName);

                    var setpointViewModel = SetpointCollectionViewModel.GetSetpointViewModelByID(value);
                    // When no setpoint has this ID, the ID still changes but Name and Notes keep
                    // their old values. Each copied name is wrapped in its own changing and
                    // changed notifications.
                    if (setpointViewModel != null)
                    {
                        DiagramEntity.NotifyPropertyChanging("Name");
                        Name = setpointViewModel.ShortName;
                        NotifyPropertyChanged("Name");

                        DiagramEntity.NotifyPropertyChanging("Notes");
                        Notes = setpointViewModel.FullName;
                        NotifyPropertyChanged("Notes");
                    }
                }
            }
        }

        public SwitchType SwitchType
        {
            get { return switchType; }
            // Raises no notification, unlike SetpointID.
            set { switchType = value; }
        }

        protected Switch(DiagramSwitchViewModel parent)
            : base(parent)
        {
            setpointID = 0;
            // A new switch starts with ID 0 and Unknown type; XML or CopyTo fill them in later.
            switchType = SwitchType.Unknown;
        }

        public override void CopyTo(FunctionalElement obj)
        {
            // The ID is assigned through the property, so the copy may also take Name and Notes
            // from the matching setpoint, replacing what base.CopyTo gave it.
            base.CopyTo(obj);

            ((Switch) obj).SetpointID = SetpointID;
            ((Switch) obj).SwitchType = SwitchType;
        }

        #region XML serialization

        private const string SetpointIDAttributeName = "SetpointID";
        private const string SwitchTypeAttributeName = "SwitchType";

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);

            xelement.SetAttributeValue(SetpointIDAttributeName, SetpointID);
            // The enum is saved by name, and Enum.Parse in FromXElement turns the name back into
            // the value.
            xelement.SetAttributeValue(SwitchTypeAttributeName, SwitchType);
            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            var attr = xelement.Attribute(SwitchTypeAttributeName);
            if (attr != null)
            {
                // Enum.Parse throws ArgumentException on a name that is not in SwitchType.
                SwitchType = (SwitchType) Enum.Parse(typeof (SwitchType), attr.Value);
            }

            attr = xelement.Attribute(SetpointIDAttributeName);
            if (attr != null)
            {
                // Read last and set through the property, so a found setpoint overwrites the Name
                // and Notes held at this point. uint.Parse throws on text that is not a number or
                // is out of range.
                SetpointID = uint.Parse(attr.Value);
            }
        }

        #endregion

        uint ISetpoint.GetSetpointID()
        {
            return setpointID;
        }

        /// <summary>
        /// Goes through the SetpointID property, so ISetpoint callers also get the notifications
        /// and the name lookup.
        /// </summary>
        void ISetpoint.SetSetpointID(uint setpointID)
        {
            SetpointID = setpointID;
        }
        
        public SetpointType GetSetpointType()
        {
            return SetpointType.Binary;
        }

        /// <summary>
        /// SwitchType is not written; the zero byte is the same for every switch, and NC or NO is
        /// known only from FunctionID.
        /// </summary>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);
            bytecode.Add(functionArguments[0]);
            bytecode.Add(functionArguments[1]);
            // Параметры. Тип выключателя пустой.
            bytecode.Add((byte) 0);
        }
    }
}
