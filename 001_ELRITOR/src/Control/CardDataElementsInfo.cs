/*
 * Models configuration signals for binding: the base class carries the fields every source shares,
 * and each subclass adds one property holding the element from its own source section, such as
 * RTU, 101, IEC, flexible logic, extension-module or GOOSE input data. Name joins ObjectDesc,
 * NameDevice and NameCardElement with single spaces and skips null or empty parts, so "Bay1", null
 * and "Q1" give "Bay1 Q1", and three empty parts give an empty string.
 */
using System.Linq;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.Control
{
    /// <summary>
    /// Сигнал конфигурации, к которому привязывается атрибут сервера МЭК 61850; подклассы хранят
    /// сам элемент своего источника
    /// </summary>
    public class CardDataElementsInfo
    {
        public uint SignalIdentifier { get; set; }

        public string Protocol { get; set; }

        public string ObjectDesc { get; set; }

        public string NameDevice { get; set; }

        public CardDataElementEnum CardDataElement { get; set; }

        /// <summary>
        /// Which of the three source groups the signal came from: flexible logic, extension module
        /// or device signals.
        /// </summary>
        public TypeSignalOrigin TypeSignalOrigin { get; set; }

        public string NameCardElement { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Отображаемое имя: объект, устройство и имя сигнала
        /// </summary>
        public string Name => string.Join(" ", new[] { ObjectDesc, NameDevice, NameCardElement }.Where(r => !string.IsNullOrEmpty(r)));
    }

    /// <summary>
    /// Subclasses add data only, no behaviour; the runtime type tells which source property holds
    /// the element.
    /// </summary>
    public class TeleSignalRTU : CardDataElementsInfo
    {
        public TeleElementSignal TeleElementSignal { get; set; }
    }

    public class TeleSignalRTU_TI : CardDataElementsInfo
    {
        public TeleElementI TIElement { get; set; }
    }

    public class TeleSignalRTU_TU : CardDataElementsInfo
    {
        public TUElement TUElement { get; set; }
    }

    public class TeleSignalRTU_TS2 : CardDataElementsInfo
    {
        public TS2Element TS2Element { get; set; }
    }

    public class TeleSignal101 : CardDataElementsInfo
    {
        public TeleElement101 TeleElement101 { get; set; }
    }

    public class TeleSignal101TS2 : CardDataElementsInfo
    {
        /// <summary>
        /// Holds the same TeleElement101 type as TeleSignal101 and TeleSignalIEC_TI, so only the
        /// subclass tells these cases apart.
        /// </summary>
        public TeleElement101 TeleElement101 { get; set; }
    }

    public class TeleSignalIEC_TI : CardDataElementsInfo
    {
        public TeleElement101 TIElement { get; set; }
    }

    public class TeleSignalIEC_TU : CardDataElementsInfo
    {
        public ElementTUData TUElement { get; set; }
    }

    /// <summary>
    /// The three Fliexible subclasses each carry the properties object of one signal kind: discrete
    /// output, analog output or telecontrol input.
    /// </summary>
    public class TeleSignalFliexible_DO : CardDataElementsInfo
    {
        public DiscreteOutputSignalProperties DiscreteOutputSignalProperties { get; set; }
    }

    public class TeleSignalFliexible_AO : CardDataElementsInfo
    {
        public AnalogOutputSignalProperties AnalogOutputSignalProperties { get; set; }
    }

    public class TeleSignalFliexible_TC : CardDataElementsInfo
    {
        public TeleControlInputSignalProperties TeleControlInputSignalProperties { get; set; }
    }

    public class TeleSignalExtensionDI : CardDataElementsInfo
    {
        public DInput DInput { get; set; }
    }

    public class TeleSignalExtensionDO : CardDataElementsInfo
    {
        public DOutput DOutput { get; set; }
    }

    public class TeleSignalExtension_AI : CardDataElementsInfo
    {
        public AInput AInput { get; set; }
    }

    public class TeleSignalExtension_AO : CardDataElementsInfo
    {
        public AOutput AOutput { get; set; }
    }

    public class TeleSignalExtension_TC : CardDataElementsInfo
    {
        public TInput TInput { get; set; }
    }

    public class TeleSignalGoose : CardDataElementsInfo
    {
        public InputExtRef InputExtRef { get; set; }
    }
}
