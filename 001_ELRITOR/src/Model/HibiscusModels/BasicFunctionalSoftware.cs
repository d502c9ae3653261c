/*
 * Holds the BasicFunctionalSoftware section read from project XML and turns its signal lists into
 * card-data elements for a device. Two entry points show a selection dialog and, on confirmation,
 * clear the target list and run one parser per checked section. GetCardDataFromXml fills a
 * CardDataDevice with Modbus-addressed TSElement and TIElement cards. GetCardDataFromXml101 fills
 * a list of ICardDataElement with ElementTSData and ElementTIData cards keyed by IOA. Each parser
 * walks its signals in document order, extends the current card while the next signal continues
 * the run, and otherwise closes that card with UpdateAddresses and opens a new one. Every signal
 * becomes a tele-element whose identifier is requested from the instance returned by
 * DeviceModel.GetInstans().
 */
using Configuration.Sections;
using ELRITOR.Dialogs;
using System;
using System.Collections.ObjectModel;
using ELRITOR.Model.HibiscusModels.CardDataBase;
using System.Xml.Serialization;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Deserialized by XmlSerializer, with each child element mapped to one settings or signal
    /// section. An element missing from the XML leaves its property null. A section chosen in the
    /// dialog must therefore be present, because its parser reads that section's list directly.
    /// </summary>
    [XmlRoot(ElementName = "BasicFunctionalSoftware")]
    public class BasicFunctionalSoftware
    {
        [XmlElement(ElementName = "FCandCSettings")]
        public FCandCSettings FCandCSettings { get; set; }
        [XmlElement(ElementName = "Settings")]
        public Settings Settings { get; set; }
        [XmlElement(ElementName = "BinaryFDOutputSignals")]
        public BinaryFDOutputSignals BinaryFDOutputSignals { get; set; }
        [XmlElement(ElementName = "BinaryOutputSignals")]
        public BinaryOutputSignals BinaryOutputSignals { get; set; }
        [XmlElement(ElementName = "SystemBits")]
        public SystemBits SystemBits { get; set; }
        [XmlElement(ElementName = "Diagnostic")]
        public Diagnostic Diagnostic { get; set; }
        [XmlElement(ElementName = "BinaryInputs")]
        public BinaryInputs BinaryInputs { get; set; }
        [XmlElement(ElementName = "BinaryOutputs")]
        public BinaryOutputs BinaryOutputs { get; set; }
        [XmlElement(ElementName = "BinaryInputSignals")]
        public BinaryInputSignals BinaryInputSignals { get; set; }
        [XmlElement(ElementName = "AnalogInputSignals")]
        public AnalogInputSignals AnalogInputSignals { get; set; }
        [XmlElement(ElementName = "AnalogOutputSignals")]
        public AnalogOutputSignals AnalogOutputSignals { get; set; }
        [XmlElement(ElementName = "DigitalOutputSignals")]
        public DigitalOutputSignals DigitalOutputSignals { get; set; }
        [XmlElement(ElementName = "Counters")]
        public Counters Counters { get; set; }
        /// <summary>
        /// Integer attributes of the root element; a non-numeric value makes XmlSerializer fail the
        /// whole deserialization.
        /// </summary>
        [XmlAttribute(AttributeName = "MinVersion")]
        public int MinVersion { get; set; }
        [XmlAttribute(AttributeName = "MaxVersion")]
        public int MaxVersion { get; set; }
        /// <summary>
        /// Captures any text placed directly inside the element alongside the child elements.
        /// </summary>
        [XmlText]
        public string Text { get; set; }




        /// <summary>
        /// The parsers run only when the dialog returns true. A cancelled dialog leaves
        /// ElementCardDataList untouched, while confirmation clears it first, so cards from an
        /// earlier import are replaced rather than appended. The dialog's list is read by fixed
        /// indexes 0 to 5, so it needs at least six entries, and its order decides which section
        /// each check box controls. Only an explicit true parses a section. Analog cards come from
        /// AnalogOutputSignals alone.
        /// </summary>
        public void GetCardDataFromXml(CardDataDevice cardDataDevice)
        {
            if (ShowChooseSignalCardDataModal.ShowChooseSignalModal(this, out ObservableCollection<SignalsFromBase> signalsFromBases))
            {
                cardDataDevice.ElementCardDataList.Clear();
                if (signalsFromBases[0].IsChecked == true) ParseBinarySignals(BinaryFDOutputSignals, cardDataDevice);
                if (signalsFromBases[1].IsChecked == true) ParseBinarySignals(BinaryOutputSignals, cardDataDevice);
                if (signalsFromBases[2].IsChecked == true) ParseBinarySignals(BinaryInputs, cardDataDevice);
                if (signalsFromBases[3].IsChecked == true) ParseBinarySignals(BinaryOutputs, cardDataDevice);
                if (signalsFromBases[4].IsChecked == true) ParseBinarySignals(BinaryInputSignals, cardDataDevice);
                if (signalsFromBases[5].IsChecked == true) ParseAnalogValues(AnalogOutputSignals, cardDataDevice);
            }
        }

        /// <summary>
        /// Same confirm-then-clear flow as GetCardDataFromXml, but it targets
        /// deviceClient101.CardDataElements and reads a four-entry selection from
        /// ShowChooseSignalModal101. BinaryFDOutputSignals and BinaryInputSignals are not offered
        /// here, and every binary section goes through ParseBinarySignals101, which groups by
        /// running number instead of register and bit.
        /// </summary>
        public void GetCardDataFromXml101(DeviceClient101 deviceClient101)
        {
            if (ShowChooseSignalCardDataModal.ShowChooseSignalModal101(this, out ObservableCollection<SignalsFromBase> signalsFromBases))
            {
                deviceClient101.CardDataElements.Clear();
                if (signalsFromBases[0].IsChecked == true) ParseBinarySignals101(BinaryOutputSignals, deviceClient101.CardDataElements);
                if (signalsFromBases[1].IsChecked == true) ParseBinarySignals101(BinaryInputs, deviceClient101.CardDataElements);
                if (signalsFromBases[2].IsChecked == true) ParseBinarySignals101(BinaryOutputs, deviceClient101.CardDataElements);
                if (signalsFromBases[3].IsChecked == true) ParseAnalogSignals101(AnalogOutputSignals, deviceClient101.CardDataElements);
            }
        }


        /// <summary>
        /// Resolved through DeviceModel.GetInstans() on every access rather than stored, so each
        /// identifier request goes to whatever instance that call returns at that moment.
        /// </summary>
        private DeviceModel model
        {
            get
            {
                return DeviceModel.GetInstans();
            }
        }

        /// <summary>
        /// Groups bit signals into TSElement cards of contiguous bits. curAdress and curBit mark
        /// where the current run stands within its register, and ncurBit counts the bits taken
        /// since then, so the next expected bit is curBit + ncurBit. A signal joins the run if it
        /// is that bit in the same register, or bit 0 of the next register once 16 bits are filled.
        /// The Byte additions are done in int, so curBit + ncurBit cannot wrap.
        /// </summary>
        void ParseBinarySignals(BinaryFDOutputSignals binaryFDOutputSignals, CardDataDevice cardDataDevice)
        {
            TSElement curDatCard = null;
            int curAdress = -1;
            Byte curBit = 0;
            Byte ncurBit = 0;
            foreach (var binarySignal in binaryFDOutputSignals.BinaryFDOutputSignal)
            {
                ushort adr = binarySignal.AddressModbus;
                Byte bit = binarySignal.Bit;

                // Example: signals (10,14), (10,15), (11,0). The first opens a card at register
                // 10, bit 14. The second matches 14+1 in register 10, and because its bit is 15
                // the reset below moves curAdress to 11 with curBit and ncurBit at 0. The third
                // then matches register 11, bit 0, so all three share one card. A following (11,3)
                // skips bits 1 and 2 and opens a new card.
                if (curDatCard == null || !((adr == (curAdress + 1) && bit == 0 && curBit + ncurBit == 16)
                    || (adr == curAdress && bit == curBit + ncurBit)))
                {
                    // The previous card is closed only here, once it is certain that no further
                    // signal can join it.
                    if (curDatCard != null) curDatCard.UpdateAddresses();
                    curDatCard = new TSElement()
                    {
                        IdentifierTypeElement = (Byte)IdentificationElement.BinarySignal,
                        ModbusCommand = 3,
                        StartAddress = adr,
                        NumberBit = bit,
                        TeleElements = new ObservableCollection<TeleElementSignal>()
                    };
                    // Unlike the other Modbus parsers, this one adds the card even when its start
                    // address is 0.
                    cardDataDevice.ElementCardDataList.Add(curDatCard);
                    curAdress = adr;
                    curBit = bit;
                    ncurBit = 0;
                }
                // Each signal asks the model for a binary-signal identifier with 1 as the second
                // argument, where the 101 parsers pass 2. The element's name is the signal's
                // ShortName.
                curDatCard.TeleElements.Add(new TeleElementSignal()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.BinarySignal, 1),
                    IdentifiersName = binarySignal.ShortName
                });
                // Counted after the element is added, so the expected-bit test for the next signal
                // already includes this one.
                ncurBit++;

                // After bit 15 the run moves to the next register with both counters reset, so bit
                // 0 of that register passes the same-register test.
                if (bit == 15) { curAdress++; curBit = 0; ncurBit = 0; }
            }
            // The final card never reaches the close inside the loop, so it is closed here. An
            // empty list creates no card and closes nothing.
            if (curDatCard != null) curDatCard.UpdateAddresses();
        }

        /// <summary>
        /// Same bit-run grouping as the BinaryFDOutputSignals overload, applied to the
        /// BinaryOutputSignal entries.
        /// </summary>
        void ParseBinarySignals(BinaryOutputSignals binaryOutputSignals, CardDataDevice cardDataDevice)
        {
            TSElement curDatCard = null;
            int curAdress = -1;
            Byte curBit = 0;
            Byte nCurBit = 0;

            foreach (var binarySignal in binaryOutputSignals.BinaryOutputSignal)
            {
                ushort adr = binarySignal.AddressModbus;
                Byte bit = binarySignal.Bit;
                if (curDatCard == null || !((adr == (curAdress + 1) && bit == 0 && curBit + nCurBit == 16)
                    || (adr == curAdress && bit == curBit + nCurBit)))
                {
                    if (curDatCard != null) curDatCard.UpdateAddresses();
                    curDatCard = new TSElement()
                    {
                        IdentifierTypeElement = (byte)IdentificationElement.BinarySignal,
                        ModbusCommand = 3,
                        StartAddress = adr,
                        NumberBit = bit,
                        TeleElements = new ObservableCollection<TeleElementSignal>()
                    };
                    // A card starting at register 0 is still built and filled, and its signals
                    // still take identifiers, but the card is not added to the list. Signals that
                    // continue its run also go into that unlisted card.
                    if (curDatCard.StartAddress != 0)
                        cardDataDevice.ElementCardDataList.Add(curDatCard);
                    curAdress = adr;
                    curBit = bit;
                    nCurBit = 0;
                }
                curDatCard.TeleElements.Add(new TeleElementSignal()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.BinarySignal, 1),
                    IdentifiersName = binarySignal.ShortName
                });
                nCurBit++;

                if (bit == 15) { curAdress++; curBit = 0; nCurBit = 0; }
            }
            if (curDatCard != null) curDatCard.UpdateAddresses();
        }

        /// <summary>
        /// Same bit-run grouping over the BinaryInput entries. The parameter shadows the property
        /// of the same name, so the passed section is the one that is read.
        /// </summary>
        void ParseBinarySignals(BinaryInputs BinaryInputs, CardDataDevice cardDataDevice)
        {
            TSElement curDatCard = null;
            int curAdress = -1;
            Byte curBit = 0;
            Byte nCurBit = 0;

            foreach (var binarySignal in BinaryInputs.BinaryInput)
            {
                ushort adr = binarySignal.AddressModbus;
                Byte bit = binarySignal.Bit;
                if (curDatCard == null || !((adr == (curAdress + 1) && bit == 0 && curBit + nCurBit == 16)
                    || (adr == curAdress && bit == curBit + nCurBit)))
                {
                    if (curDatCard != null) curDatCard.UpdateAddresses();
                    curDatCard = new TSElement()
                    {
                        IdentifierTypeElement = (byte)IdentificationElement.BinarySignal,
                        ModbusCommand = 3,
                        StartAddress = adr,
                        NumberBit = bit,
                        TeleElements = new ObservableCollection<TeleElementSignal>()
                    };
                    // Same zero-address rule as the other parsers: the card collects its signals
                    // but stays out of the list.
                    if (curDatCard.StartAddress != 0)
                        cardDataDevice.ElementCardDataList.Add(curDatCard);
                    curAdress = adr;
                    curBit = bit;
                    nCurBit = 0;
                }
                curDatCard.TeleElements.Add(new TeleElementSignal()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.BinarySignal, 1),
                    IdentifiersName = binarySignal.ShortName
                });
                nCurBit++;

                if (bit == 15) { curAdress++; curBit = 0; nCurBit = 0; }
            }
            if (curDatCard != null) curDatCard.UpdateAddresses();
        }

        /// <summary>
        /// Same bit-run grouping over the BinaryOutput entries. The parameter shadows the property,
        /// so the argument is the one that is read.
        /// </summary>
        void ParseBinarySignals(BinaryOutputs BinaryOutputs, CardDataDevice cardDataDevice)
        {
            TSElement curDatCard = null;
            int curAdress = -1;
            Byte curBit = 0;
            Byte nCurBit = 0;

            foreach (var binarySignal in BinaryOutputs.BinaryOutput)
            {
                ushort adr = binarySignal.AddressModbus;
                Byte bit = binarySignal.Bit;
                if (curDatCard == null || !((adr == (curAdress + 1) && bit == 0 && curBit + nCurBit == 16)
                    || (adr == curAdress && bit == curBit + nCurBit)))
                {
                    if (curDatCard != null) curDatCard.UpdateAddresses();
                    curDatCard = new TSElement()
                    {
                        IdentifierTypeElement = (byte)IdentificationElement.BinarySignal,
                        ModbusCommand = 3,
                        StartAddress = adr,
                        NumberBit = bit,
                        TeleElements = new ObservableCollection<TeleElementSignal>()
                    };
                    if (curDatCard.StartAddress != 0)
                        cardDataDevice.ElementCardDataList.Add(curDatCard);
                    curAdress = adr;
                    curBit = bit;
                    nCurBit = 0;
                }
                curDatCard.TeleElements.Add(new TeleElementSignal()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.BinarySignal, 1),
                    IdentifiersName = binarySignal.ShortName
                });
                nCurBit++;

                if (bit == 15) { curAdress++; curBit = 0; nCurBit = 0; }
            }
            if (curDatCard != null) curDatCard.UpdateAddresses();
        }

        /// <summary>
        /// Same bit-run grouping over the BinaryInputSignal entries. The parameter shadows the
        /// property of the same name.
        /// </summary>
        void ParseBinarySignals(BinaryInputSignals BinaryInputSignals, CardDataDevice cardDataDevice)
        {
            TSElement curDatCard = null;
            int curAdress = -1;
            Byte curBit = 0;
            Byte nCurBit = 0;

            foreach (var binarySignal in BinaryInputSignals.BinaryInputSignal)
            {
                ushort adr = binarySignal.AddressModbus;
                Byte bit = binarySignal.Bit;
                if (curDatCard == null || !((adr == (curAdress + 1) && bit == 0 && curBit + nCurBit == 16)
                    || (adr == curAdress && bit == curBit + nCurBit)))
                {
                    if (curDatCard != null) curDatCard.UpdateAddresses();
                    curDatCard = new TSElement()
                    {
                        IdentifierTypeElement = (byte)IdentificationElement.BinarySignal,
                        ModbusCommand = 3,
                        StartAddress = adr,
                        NumberBit = bit,
                        TeleElements = new ObservableCollection<TeleElementSignal>()
                    };
                    if (curDatCard.StartAddress != 0)
                        cardDataDevice.ElementCardDataList.Add(curDatCard);
                    curAdress = adr;
                    curBit = bit;
                    nCurBit = 0;
                }
                curDatCard.TeleElements.Add(new TeleElementSignal()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.BinarySignal, 1),
                    IdentifiersName = binarySignal.ShortName
                });
                nCurBit++;

                if (bit == 15) { curAdress++; curBit = 0; nCurBit = 0; }
            }
            // Closes the last open card, if the list had any signals.
            if (curDatCard != null) curDatCard.UpdateAddresses();
        }








        /// <summary>
        /// Groups analog registers into TIElement cards. A signal continues the current card when
        /// its address equals the previous signal's address plus that signal's WordCount and its
        /// float flag matches; otherwise a new card starts. Example: float items at 100 (2 words)
        /// and 102 (2 words) share a card, while a non-float item at 104, or a float item at 106,
        /// opens a new one. curAdress + curCodeAdress is computed in int, so 65535 + 2 does not
        /// wrap to 1.
        /// </summary>
        void ParseAnalogValues(AnalogOutputSignals AnalogOutputSignals, CardDataDevice cardDataDevice)
        {
            TIElement curDatCard = null;
            ushort curAdress = 0;
            ushort curCodeAdress = 0;
            Boolean curType = false;
            foreach (AnalogOutputSignal item in AnalogOutputSignals.AnalogOutputSignal)
            {
                ushort adr = item.AddressModbus;
                // The adjacency test uses the previous item's word count.
                // Float is marked by the literal "+"; any other value, including null, counts as
                // not float.
                Boolean type = item.Float == "+" ? true : false;
                // The first item always opens a card because curDatCard is null, so the zero
                // starting values of curAdress and curCodeAdress never decide a match.
                if (curDatCard == null || (adr != curAdress + curCodeAdress) || curType != type)
                {
                    if (curDatCard != null)
                        curDatCard.UpdateAddresses();

                    // EncodingCode and CodeDataType are fixed for every card; the float flag only
                    // splits runs.
                    curDatCard = new TIElement()
                    {
                        IdentifierTypeElement = (Byte)IdentificationElement.AnalogSignal,
                        ModbusCommand = 3,
                        StartAddress = adr,
                        EncodingCode = 3,
                        CodeDataType = 6,
                        TeleElements = new ObservableCollection<TeleElementI>()
                    };
                    // Cards starting at address 0 still collect items but are left out of the
                    // list.
                    if (curDatCard.StartAddress != 0)
                        cardDataDevice.ElementCardDataList.Add(curDatCard);
                    // Recording the type lets a change of the float flag close the run even when
                    // the next address is contiguous.
                    curType = type;
                    curAdress = adr;
                }
                curDatCard.TeleElements.Add(new TeleElementI()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.AnalogSignal, 1),
                    IdentifiersName = item.ShortName
                });
                // curAdress always tracks the last item's address, so the next item is checked
                // against it plus that item's word count.
                curAdress = adr;
                curCodeAdress = item.WordCount;
            }
            // Closes the last card, which the loop never reaches on its own.
            if (curDatCard != null) curDatCard.UpdateAddresses();

        }

        /// <summary>
        /// Groups binary signals into ElementTSData cards by their running number N. A signal joins
        /// the current card only when its N is exactly one more than the previous signal's N, and
        /// the card's StartAddress is the IOA of the run's first signal. Example: N values 1, 2, 3,
        /// 7 give one card of three elements at the IOA of N=1, then a new card at the IOA of N=7.
        /// A repeated N also starts a new card.
        /// </summary>
        void ParseBinarySignals101(BinaryOutputSignals binaryOutputSignals, ObservableCollection<ICardDataElement> cardDataDevice)
        {
            ElementTSData curDatCard = null;
            int curN= 0;
            foreach (var binarySignal in binaryOutputSignals.BinaryOutputSignal)
            {
                // The IOA is kept at its full width for StartAddress.
                uint adr = (uint)binarySignal.IOA;
                int n = binarySignal.N;
                if (curDatCard == null || n != (curN + 1))
                {
                    if (curDatCard != null) curDatCard.UpdateAddresses();
                    curDatCard = new ElementTSData()
                    {
                        ElementType = (byte)IdentificationElement.BinarySignal,
                        StartAddress = (uint)adr,
                        TeleElements = new ObservableCollection<TeleElement101>()
                    };
                    // A card whose first IOA is 0 is filled but not added to the list.
                    if (curDatCard.StartAddress != 0)
                        cardDataDevice.Add(curDatCard);
                }
                // curN is updated for every signal, so the test always compares against the signal
                // just before, not against the start of the run.
                curN = n;
                curDatCard.TeleElements.Add(new TeleElement101()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.BinarySignal, 2),
                    IdentifiersName = binarySignal.ShortName
                });
            }
            if (curDatCard != null) curDatCard.UpdateAddresses();
        }

        /// <summary>
        /// Same N-run grouping, but it reads the Number field of each BinaryInput. The parameter
        /// shadows the property of the same name.
        /// </summary>
        void ParseBinarySignals101(BinaryInputs BinaryInputs, ObservableCollection<ICardDataElement> cardDataDevice)
        {
            ElementTSData curDatCard = null;
            int curN = 0;
            foreach (var binarySignal in BinaryInputs.BinaryInput)
            {
                uint adr = (uint)binarySignal.IOA;
                int n = binarySignal.Number;
                if (curDatCard == null || n != (curN + 1))
                {
                    if (curDatCard != null) curDatCard.UpdateAddresses();
                    curDatCard = new ElementTSData()
                    {
                        ElementType = (byte)IdentificationElement.BinarySignal,
                        StartAddress = (uint)adr,
                        TeleElements = new ObservableCollection<TeleElement101>()
                    };
                    if (curDatCard.StartAddress != 0)
                        cardDataDevice.Add(curDatCard);
                }
                curN = n;
                curDatCard.TeleElements.Add(new TeleElement101()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.BinarySignal, 2),
                    IdentifiersName = binarySignal.ShortName
                });
            }
            if (curDatCard != null) curDatCard.UpdateAddresses();
        }

        /// <summary>
        /// Same N-run grouping over the BinaryOutput entries, using their Number field.
        /// </summary>
        void ParseBinarySignals101(BinaryOutputs BinaryOutputs, ObservableCollection<ICardDataElement> cardDataDevice)
        {
            ElementTSData curDatCard = null;
            int curN = 0;
            foreach (var binarySignal in BinaryOutputs.BinaryOutput)
            {
                uint adr = (uint)binarySignal.IOA;
                int n = binarySignal.Number;
                if (curDatCard == null ||  n != (curN + 1))
                {
                    if (curDatCard != null) curDatCard.UpdateAddresses();
                    curDatCard = new ElementTSData()
                    {
                        ElementType = (byte)IdentificationElement.BinarySignal,
                        StartAddress = (uint)adr,
                        TeleElements = new ObservableCollection<TeleElement101>()
                    };
                    if (curDatCard.StartAddress != 0)
                        cardDataDevice.Add(curDatCard);
                }
                                curN = n;
                curDatCard.TeleElements.Add(new TeleElement101()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.BinarySignal, 2),
                    IdentifiersName = binarySignal.ShortName
                });
             
            }
            if (curDatCard != null) curDatCard.UpdateAddresses();
        }

        /// <summary>
        /// Here the run key is the IOA itself. Consecutive IOAs 200, 201 and 202 share one card
        /// with FirstAddress 200, and 205 opens a new one. The IOA is read once as a uint for the
        /// address and once as an int for the adjacency test. Every card gets the same fixed
        /// TypeASDU.
        /// </summary>
        void ParseAnalogSignals101(AnalogOutputSignals analogOutputSignals, ObservableCollection<ICardDataElement> cardDataDevice)
        {
            ElementTIData curDatCard = null;
            int curN = 0;
            foreach (AnalogOutputSignal item in analogOutputSignals.AnalogOutputSignal)
            {
                uint adr = (uint)item.IOA;
                int n = item.IOA;
                if (curDatCard == null || n != curN + 1)
                {
                    if (curDatCard != null)
                        curDatCard.UpdateAddresses();

                    curDatCard = new ElementTIData()
                    {
                        ElementType = (Byte)IdentificationElement.AnalogSignal,
                        FirstAddress = (uint)adr,
                        TypeASDU = (Byte)4,
                        TeleElements = new ObservableCollection<TeleElement101>()
                    };
                    // Cards whose FirstAddress is 0 are filled but not added to the list.
                    if (curDatCard.FirstAddress != 0)
                        cardDataDevice.Add(curDatCard);
                }
                curN = n;
                curDatCard.TeleElements.Add(new TeleElement101()
                {
                    SignalIdentifier = model.GetFreeUniqueIdentifier((byte)IdentificationElement.AnalogSignal, 2),
                    IdentifiersName = item.ShortName
                });
               
            }
            // Closes the last card after the loop.
            if (curDatCard != null) curDatCard.UpdateAddresses();

        }
    }
}
