/*
 * Represents one flexible-logic analog output as a Modbus row. It keeps the card element and the
 * signal's properties, and builds its display name from the output order and the signal name. It
 * also offers fixed lists of read commands, data types and byte orders to choose from.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using System;
using System.Configuration;
using System.Net.Sockets;
using System.Windows;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class FlexibleAO : ModbusInputs
    {
        Configuration.Sections.AnalogOutputSignalProperties aFLOutput;
        public override string GetName()
        {
            // For OutputOrder 3 and Name "Pump", the result is "FLAO3 - Pump".
            return string.Format("FLAO{0}", aFLOutput.OutputOrder) + " - " + aFLOutput.Name;
        }

        public string[] CommandList { get; } = { "03", "04" };
        public string[] TypeDataList { get; }  = { "16 Bit Unsigned", "16 Bit Signed", "32 Bit Unsigned", "32 Bit Signed", "64 Bit Unsigned", "64 Bit Signed", "32 Bit Float", "64 Bit Double" };
        public string[] ByteOrderList { get; }  = { "Big-endian", "Little-endian", "Big-endian byte-swap", "Little-endian byte-swap" };

        public FlexibleAO(Configuration.Sections.CardDataElement cardDataElement, Configuration.Sections.AnalogOutputSignalProperties aFLOutput)
        {
            CardDataElement = cardDataElement;
            this.aFLOutput = aFLOutput;
            NotifyPropertyChanged(null);
        }

    }
}
