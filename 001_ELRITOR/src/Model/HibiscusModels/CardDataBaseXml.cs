/*
 * Sections and signals of the card-data base file (Project/DB, Project/Device/BasicFunctionalSoftware)
 * that the RS-485 page imports. Only the fields that the import reads are kept; a section whose
 * signals the import does not read is an empty element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ELRITOR.Model.HibiscusModels.CardDataBase
{
    public class DB { }
    public class FCandCSettings { }
    public class Settings { }
    public class SystemBits { }
    public class Diagnostic { }
    public class Counters { }
    public class DigitalOutputSignals { }
    public class AnalogInputSignals { }

    /// <summary>
    /// A binary signal: its Modbus register and bit, its IEC address and order number.
    /// </summary>
    public class BinarySignalBase
    {
        [XmlAttribute(AttributeName = "AddressModbus")]
        public ushort AddressModbus { get; set; }
        [XmlAttribute(AttributeName = "Bit")]
        public byte Bit { get; set; }
        [XmlAttribute(AttributeName = "IOA")]
        public int IOA { get; set; }
        [XmlAttribute(AttributeName = "N")]
        public int N { get; set; }
        [XmlAttribute(AttributeName = "Number")]
        public int Number { get; set; }
        [XmlAttribute(AttributeName = "ShortName")]
        public string ShortName { get; set; }
    }

    public class BinaryFDOutputSignal : BinarySignalBase { }
    public class BinaryOutputSignal : BinarySignalBase { }
    public class BinaryInput : BinarySignalBase { }
    public class BinaryOutput : BinarySignalBase { }
    public class BinaryInputSignal : BinarySignalBase { }

    /// <summary>
    /// An analog value: first register, register count, "+" when it is a float.
    /// </summary>
    public class AnalogOutputSignal
    {
        [XmlAttribute(AttributeName = "AddressModbus")]
        public ushort AddressModbus { get; set; }
        [XmlAttribute(AttributeName = "WordCount")]
        public ushort WordCount { get; set; }
        [XmlAttribute(AttributeName = "Float")]
        public string Float { get; set; }
        [XmlAttribute(AttributeName = "IOA")]
        public int IOA { get; set; }
        [XmlAttribute(AttributeName = "ShortName")]
        public string ShortName { get; set; }
    }

    public class BinaryFDOutputSignals
    {
        [XmlElement(ElementName = "BinaryFDOutputSignal")]
        public List<BinaryFDOutputSignal> BinaryFDOutputSignal { get; set; } = new List<BinaryFDOutputSignal>();
    }

    public class BinaryOutputSignals
    {
        [XmlElement(ElementName = "BinaryOutputSignal")]
        public List<BinaryOutputSignal> BinaryOutputSignal { get; set; } = new List<BinaryOutputSignal>();
    }

    public class BinaryInputs
    {
        [XmlElement(ElementName = "BinaryInput")]
        public List<BinaryInput> BinaryInput { get; set; } = new List<BinaryInput>();
    }

    public class BinaryOutputs
    {
        [XmlElement(ElementName = "BinaryOutput")]
        public List<BinaryOutput> BinaryOutput { get; set; } = new List<BinaryOutput>();
    }

    public class BinaryInputSignals
    {
        [XmlElement(ElementName = "BinaryInputSignal")]
        public List<BinaryInputSignal> BinaryInputSignal { get; set; } = new List<BinaryInputSignal>();
    }

    public class AnalogOutputSignals
    {
        [XmlElement(ElementName = "AnalogOutputSignal")]
        public List<AnalogOutputSignal> AnalogOutputSignal { get; set; } = new List<AnalogOutputSignal>();
    }
}
