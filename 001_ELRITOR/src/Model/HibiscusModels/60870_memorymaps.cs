/*
 * Wraps device signals and remote commands as rows that link each one to IEC 60870 address records
 * for a first server and an optional second server. Each row class receives its records and its
 * source object in the constructor. GetName builds a display label from the first server record's
 * element type description plus the source's number and name. The input and output rows only wire
 * four activate and deactivate commands to inherited handlers. The two command rows also carry
 * _104 records, copy signal identifiers onto every record, and limit which command type list the
 * user may pick from.
 */
using System.Linq;
using System.ComponentModel;
using ELRITOR.Command;
using ELRITOR.Helpers;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using System.Windows.Controls;
using System.Xml.Serialization;
using Helpers;
using NLog;
using System.Windows;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Command row fed from a TUElement; its Modbus settings decide both whether activation is
    /// blocked and whether the command type can be changed.
    /// </summary>
    public class MemoryMaps60870TU_RTU : MemoryMaps60870TuDualServer
    {
        /// <summary>
        /// Every member below dereferences this element, so it must be non-null; the constructor
        /// sets it before the inherited setup calls run.
        /// </summary>
        Configuration.Sections.TUElement TeleElementU;

        /// <summary>
        /// Label example: if the type description is "X", StartAddress is 12 and IdentifiersNames
        /// is "Q1", the result is "X:12 - Q1".
        /// </summary>
        public override string GetName()
        {
            var text = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return text.GetDescription() + ":" + TeleElementU.StartAddress.ToString() + " - "
                + TeleElementU.IdentifiersNames;
        }

        /// <summary>
        /// Returns null when activation is allowed, otherwise a message for the user. The function
        /// 15 test runs first, so an element that matches both rules reports the function 15 text.
        /// </summary>
        public override string ActivationBlockedReason
        {
            get
            {
                if (TeleElementU.ModbusCommand == 15)
                    return "Нельзя активировать «" + TeleElementU.IdentifiersNames + "» - в клиенте Modbus для этого ТУ выбрана функция 15 (Force Multiple Coils)";
                // Only register commands are checked here, so data type code 0 on a non-register
                // command passes; the message names that type as 16-bit Unsigned.
                if (TeleElementU.IsRegisterCommand && TeleElementU.CodeDataType == 0)
                    return "Нельзя активировать «" + TeleElementU.IdentifiersNames + "» - в клиенте Modbus для этого ТУ выбран тип данных 16-bit Unsigned";
                return null;
            }
        }

        // тип ТУ недоступен для выбора, когда карта отображается по Modbus-функции 5 или register-
        // коду 1/2/3/6 — Modbus однозначно определяет тип ТУ.
        public override bool CanEditTuAsduType => !IsModbusMappedAsduLocked;

        /// <summary>
        /// Recomputed on every access and never cached; both CanEditTuAsduType and ListTypeTU read
        /// it, so they always agree with the element's current Modbus settings.
        /// </summary>
        bool IsModbusMappedAsduLocked =>
            TeleElementU.ModbusCommand == 5
            || (TeleElementU.IsRegisterCommand
                && (TeleElementU.CodeDataType == 1 || TeleElementU.CodeDataType == 2
                    || TeleElementU.CodeDataType == 3 || TeleElementU.CodeDataType == 6));

        /// <summary>
        /// When locked, this narrows TuListType to the entries whose Value equals the group
        /// identifier derived from the Modbus settings, giving an empty list if none match. A new
        /// BindingList is built on every read, so edits to the returned list are not kept. When
        /// unlocked, the shared SupportedTuListType instance is returned.
        /// </summary>
        public override BindingList<TypeAndValue> ListTypeTU =>
            IsModbusMappedAsduLocked
                ? new BindingList<TypeAndValue>(MemoryMaps60870Input.TuListType
                    .Where(t => t.Value == MemoryMaps60870Input.GetGroupIdentifierByModbusTu(TeleElementU)).ToList())
                : MemoryMaps60870Input.SupportedTuListType;

        /// <summary>
        /// Copies the element's signal identifiers onto all four server records. Second-server
        /// records may be null and are skipped, while both first-server records are required.
        /// </summary>
        public override void GetIDs()
        {
            CardDataElementServ1.UniqueSignalIdentifier = TeleElementU.SignalIdentifiers;
            if (CardDataElementServ2 != null)
                CardDataElementServ2.UniqueSignalIdentifier = TeleElementU.SignalIdentifiers;
            CardDataElementServ1_104.UniqueSignalIdentifier = TeleElementU.SignalIdentifiers;
            if (CardDataElementServ2_104 != null)
                CardDataElementServ2_104.UniqueSignalIdentifier = TeleElementU.SignalIdentifiers;
        }

        /// <summary>
        /// The second-server arguments may be null, as GetIDs allows.
        /// </summary>
        public MemoryMaps60870TU_RTU(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2,
            Configuration.Sections.TUElement teleElementU, CardDataElementIec cardDataElementServ1_104, CardDataElementIec cardDataElementServ2_104)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            CardDataElementServ1_104 = cardDataElementServ1_104;
            CardDataElementServ2_104 = cardDataElementServ2_104;

            // Assigned before the inherited setup calls, since the group identifier and any later
            // read of ListTypeTU or CanEditTuAsduType depend on it.
            TeleElementU = teleElementU;
            // The group identifier always comes from the element's Modbus settings, unlike
            // MemoryMaps60870FLTC, which keeps a valid identifier already stored on the record.
            InitTuGroupIdentifiers(MemoryMaps60870Input.GetGroupIdentifierByModbusTu(teleElementU));
            UnifyTuProtocolState();

            InitTuDualCommands();
            // Raised with a null name only after all state is in place.
            NotifyPropertyChanged(null);
        }

    }

    /// <summary>
    /// Digital input row with first-server and second-server records only; it has no _104 records
    /// and does not override GetIDs or the type lists.
    /// </summary>
    public class MemoryMaps60870DI : MemoryMaps60870Input
    {
        private DInput dInput;

        /// <summary>
        /// Label example: description "X", Number 3 and Name "Start" give "X:3 - DI Start".
        /// </summary>
        public override string GetName()
        {
            var text = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return text.GetDescription() + ":" + dInput.Number.ToString() + " - DI " + dInput.Name;
        }

        /// <summary>
        /// Both records are stored before the commands are built, and the null-named notification
        /// is raised last.
        /// </summary>
        public MemoryMaps60870DI(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, DInput dInput)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            this.dInput = dInput;
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);

            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Digital output row built the same way as MemoryMaps60870DI; only the source type and the
    /// "DO" tag in the label differ.
    /// </summary>
    public class MemoryMaps60870DO : MemoryMaps60870Input
    {
        private DOutput dOutput;

        public override string GetName()
        {
            var text = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return text.GetDescription() + ":" + dOutput.Number.ToString() + " - DO " + dOutput.Name;
        }

        public MemoryMaps60870DO(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, DOutput dOutput)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            this.dOutput = dOutput;
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);

            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Analog input row with the same construction as the digital rows; the label carries the "AI"
    /// tag and the input's Number.
    /// </summary>
    public class MemoryMaps60870AI : MemoryMaps60870Input
    {
        private AInput aInput;

        public override string GetName()
        {
            var text = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return text.GetDescription() + ":" + aInput.Number.ToString() + " - AI " + aInput.Name;
        }

        public MemoryMaps60870AI(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, AInput aInput)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            this.aInput = aInput;
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);

            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Analog output row with the same construction; the label uses the "AO" tag.
    /// </summary>
    public class MemoryMaps60870AO : MemoryMaps60870Input
    {
        private AOutput aOutput;

        public override string GetName()
        {
            var text = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return text.GetDescription() + ":" + aOutput.Number.ToString() + " - AO " + aOutput.Name;
        }


        public MemoryMaps60870AO(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, AOutput aOutput)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            this.aOutput = aOutput;
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);

            NotifyPropertyChanged(null);
        }

    }

    /// <summary>
    /// Row for an AnalogOutputSignalProperties; the label uses OutputOrder where the other rows use
    /// a number, plus the "FLAO" tag.
    /// </summary>
    public class MemoryMaps60870FLAO : MemoryMaps60870Input
    {
        private AnalogOutputSignalProperties analogOutputSignal;

        public override string GetName()
        {
            var text = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return text.GetDescription() + ":" + analogOutputSignal.OutputOrder.ToString() + " - FLAO " + analogOutputSignal.Name;
        }

        public MemoryMaps60870FLAO(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, AnalogOutputSignalProperties analogOutputSignal)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            this.analogOutputSignal = analogOutputSignal;
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);

            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Row for a DiscreteOutputSignalProperties which, unlike the other output rows, also receives
    /// a group option list for each server.
    /// </summary>
    public class MemoryMaps60870FLDO : MemoryMaps60870Input
    {
        private DiscreteOutputSignalProperties discreteOutputSignalProperties;

        public override string GetName()
        {
            var text = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return text.GetDescription() + ":" + discreteOutputSignalProperties.OutputOrder.ToString() + " - FLDO " + discreteOutputSignalProperties.Name;
        }

        /// <summary>
        /// The two extra lists supply the group options for the first and second server
        /// respectively.
        /// </summary>
        public MemoryMaps60870FLDO(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, DiscreteOutputSignalProperties discreteOutputSignalProperties,
            BindingList<TypeAndValue> ConfigurationGroupS1, BindingList<TypeAndValue> ConfigurationGroupS2)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            this.discreteOutputSignalProperties = discreteOutputSignalProperties;
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);

            GroupsComboS1 = ConfigurationGroupS1;
            GroupsComboS2 = ConfigurationGroupS2;

            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Remote control row fed from a TeleControlInputSignalProperties, whose runtime subtype
    /// chooses the command type list. Like MemoryMaps60870TU_RTU, it carries both server record
    /// pairs, including the _104 pair.
    /// </summary>
    public class MemoryMaps60870FLTC : MemoryMaps60870TuDualServer
    {
        /// <summary>
        /// Set once in the constructor, before ListTypeTU is first read there.
        /// </summary>
        private readonly TeleControlInputSignalProperties teleControlSignal;

        /// <summary>
        /// Only the integer subtype lets the user change the type; float and other signals are
        /// fixed to their list.
        /// </summary>
        public override bool CanEditTuAsduType => teleControlSignal is TeleControlIntOutputSignalProperties;

        /// <summary>
        /// The integer check runs first. Any signal that is neither integer nor float, including
        /// the base type itself, gets FlTcBoolListType. The static lists are returned directly, so
        /// all rows of one subtype share the same instance.
        /// </summary>
        public override BindingList<TypeAndValue> ListTypeTU
        {
            get
            {
                if (teleControlSignal is TeleControlIntOutputSignalProperties)
                    return MemoryMaps60870Input.FlTcIntListType;
                if (teleControlSignal is TeleControlFloatOutputSignalProperties)
                    return MemoryMaps60870Input.FlTcFloatListType;
                return MemoryMaps60870Input.FlTcBoolListType;
            }
        }

        public override string GetName()
        {
            var text = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return text.GetDescription() + ":" + teleControlSignal.ListOrder.ToString() + " - FLTC " + teleControlSignal.Name;
        }

        /// <summary>
        /// Same copying as MemoryMaps60870TU_RTU.GetIDs but using the signal's Id; null
        /// second-server records are skipped.
        /// </summary>
        public override void GetIDs()
        {
            CardDataElementServ1.UniqueSignalIdentifier = teleControlSignal.Id;
            if (CardDataElementServ2 != null)
                CardDataElementServ2.UniqueSignalIdentifier = teleControlSignal.Id;
            CardDataElementServ1_104.UniqueSignalIdentifier = teleControlSignal.Id;
            if (CardDataElementServ2_104 != null)
                CardDataElementServ2_104.UniqueSignalIdentifier = teleControlSignal.Id;
        }

        public MemoryMaps60870FLTC(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, TeleControlInputSignalProperties teleControlSignal,
            CardDataElementIec cardDataElementServ1_104, CardDataElementIec cardDataElementServ2_104)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            CardDataElementServ1_104 = cardDataElementServ1_104;
            CardDataElementServ2_104 = cardDataElementServ2_104;
            this.teleControlSignal = teleControlSignal;

            // Keeps a group identifier already on the first server record if it appears in the
            // subtype's list, and otherwise resets it from the signal's Id. For example, a float
            // signal whose record holds a value absent from FlTcFloatListType is reset, while a
            // listed value is kept. This step needs teleControlSignal assigned above and
            // cardDataElementServ1 non-null.
            if (!ListTypeTU.Any(t => t.Value == cardDataElementServ1.GroupIdentifier))
                InitTuGroupIdentifiers(MemoryMaps60870Input.GetGroupIdentifierByUid(teleControlSignal.Id));

            UnifyTuProtocolState();
            InitTuDualCommands();
            NotifyPropertyChanged(null);
        }

    }

}
