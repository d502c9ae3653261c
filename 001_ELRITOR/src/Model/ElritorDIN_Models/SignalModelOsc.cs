/*
 * Holds one signal for oscillograph setup: its id, its name, and two byte flags with bool views
 * for check boxes. The signal kind is derived from the low 16 bits of the id.
 */
using ModbusLib.Utility;
using System;

namespace ELRITOR.Model.ElritorDIN_Models
{
    /// <summary>
    /// Модель Сигнала
    /// </summary>
    public class SignalModelOsc : Notifier
    {
        private UInt32 id;
        public UInt32 Id { get => id; set { id = value; NotifyPropertyChanged("Id"); } }

        private string name;
        public string Name { get => name; set { name = value; NotifyPropertyChanged("Name"); } }

        private byte flagCompoundInOsc = 0;
        /// <summary>
        /// Raising both names keeps bindings to the byte and to the bool view in step.
        /// </summary>
        public byte FlagCompoundInOsc { get => flagCompoundInOsc; set { flagCompoundInOsc = value; NotifyPropertyChanged("FlagCompoundInOsc"); NotifyPropertyChanged("IsCompoundInOsc"); } }

        private byte flagPuskOrgan = 0;
        public byte FlagPuskOrgan { get => flagPuskOrgan; set { flagPuskOrgan = value; NotifyPropertyChanged("FlagPuskOrgan"); NotifyPropertyChanged("IsPuskOrgan"); } }

        /// <summary>
        /// Тип события
        /// </summary>
        public TypeSignal TypeSignal => GetTypeSignal(id);

        #region Id
        private ushort GetYYZZ(uint id) { return (UInt16)(id & 0xFFFF); }
        private byte GetYY(uint id) { return (byte)((id >> 8) & 0xFF); }
        private byte GetZZ(uint id) { return (byte)(id & 0xFF); }

        #endregion

        #region FlagCompoundInOsc
        public bool IsCompoundInOsc
        {
            get => FlagCompoundInOsc != 0;
            // Stores 1 or 0, while any nonzero byte reads as true.
            set => FlagCompoundInOsc = (byte)(value ? 1 : 0);
        }
        #endregion

        #region FlagPuskOrgan
        public bool IsPuskOrgan
        {
            get => FlagPuskOrgan != 0;
            set => FlagPuskOrgan = (byte)(value ? 1 : 0);
        }
        #endregion


        /// <summary>
        /// Bits 8–15 (YY) and bits 0–7 (ZZ) decide the kind, and higher bits are ignored. YY 0x80
        /// selects a separate table where ZZ 0 is Discrete and ZZ 1 is Analog, so id 0x8001 is
        /// Analog. Otherwise ZZ alone decides, so 0x0207 is also Analog. Any code not listed gives
        /// Unknown.
        /// </summary>
        private TypeSignal GetTypeSignal(uint id)
        {
            byte y = GetYY(id);
            byte z = GetZZ(id);

            if (y == 0x80)
            {
                switch (z)
                {
                    case 0x00: return TypeSignal.Discrete;
                    case 0x01: return TypeSignal.Analog;

                    default:
                        return TypeSignal.Unknown;
                }
            }

            // Here YY is ignored, so 0x0106 and 0x0506 are both System.
            switch (z)
            {
                case 1:
                case 2:
                    return TypeSignal.Discrete;

                case 7:
                case 8:
                    return TypeSignal.Analog;

                case 6:
                    return TypeSignal.System;

                case 0x13:
                    return TypeSignal.TU;

                default:
                    return TypeSignal.Unknown;
            }
        }
    }
}
