/*
 * Represents one analog output entry as a 26-byte record, converts it to and from bytes, and
 * provides display properties for a bound view.
 */
using DeviceConfiguration.Utils;
using System;
namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Секция выходов.
    /// </summary>
    public class AOutput : Notifier
    {

        /// <summary>
        /// Not part of the byte record: FromByteArray receives it as a parameter, and NameCombo
        /// shows it.
        /// </summary>
        public ushort Number { get; set; }

        public uint SelfId { get; set; }

        public uint Id { get; set; }

        /// <summary>
		/// Флаг использования выхода
		/// </summary>
		public byte IsUsed { get; set; } = (byte)1;


        /// <summary>
        /// Действие выхода при невалидном сигнале на входе
        /// </summary>
        public byte InvalidSignalAction { get; set; }

        /// <summary>
        /// Нижняя граница величины сигнала управления
        /// </summary>
        public float ControlSignalLowerLimit { get; set; }

        /// <summary>
        /// Верхняя граница величины сигнала управления
        /// </summary>
        public float ControlSignalUpperLimit { get; set; }

        /// <summary>
        /// Нижней граница токового диапазона выходного сигнала
        /// </summary>
        public float OutputCurrentLowerLimit { get; set; }

        /// <summary>
        /// Верхняя граница токового диапазона выходного сигнала
        /// </summary>
        public float OutputCurrentUpperLimit { get; set; }

        private String name = "";

        /// <summary>
        /// Мнемоническое имя выхода
        /// </summary>
        public String Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // Only a "Name" change is announced, and NameCombo, which is built from Name, gets
                // no notification of its own here.
                this.name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Мнемоническое имя выхода
        /// </summary>
        public String NameCombo => Name != "-" ? string.Format("AO{0}. {1}", Number, Name) : "-";

        /// <summary>
        /// A runtime value for display that is not serialized. The getter rounds it to three
        /// decimals, so 1.23456 reads back as 1.235.
        /// </summary>
        private float valueAOut = 0;
        public float ValueAOut { get => (float)Math.Round(valueAOut, 3); set { valueAOut = value; NotifyPropertyChanged(nameof(ValueAOut)); } }

        /// <summary>
        /// Record layout: SelfId at 0, Id at 4, IsUsed at 8, InvalidSignalAction at 9, then four
        /// floats at 10, 14, 18 and 22, ending at 26. For offset 100, the last float is read from
        /// bytes 122 to 125.
        /// </summary>
        public static AOutput FromByteArray(byte[] bytes, int offset, ushort number)
        {
            return new AOutput
            {
                SelfId = BitConverter.ToUInt32(bytes, offset),
                Id = BitConverter.ToUInt32(bytes, 0x04 + offset),
                IsUsed = bytes[0x08 + offset],
                InvalidSignalAction = bytes[0x09 + offset],
                ControlSignalLowerLimit = BitConverter.ToSingle(bytes, 0x0a + offset),
                ControlSignalUpperLimit = BitConverter.ToSingle(bytes, 0x0E + offset),
                OutputCurrentLowerLimit = BitConverter.ToSingle(bytes, 0x12 + offset),
                OutputCurrentUpperLimit = BitConverter.ToSingle(bytes, 0x16 + offset),
                Number = number,
            };
        }

        public byte[] ToByteArray()
        {
            // Writes the same 26-byte layout that FromByteArray reads, so a round trip keeps every
            // serialized field, while Name, Number and ValueAOut are left out.
            byte[] byteArray = new byte[26];

            Array.Copy(BitConverter.GetBytes(this.SelfId), 0, byteArray, 0, 4);
            Array.Copy(BitConverter.GetBytes(this.Id), 0, byteArray, 4, 4);
            byteArray[8] = IsUsed;
            byteArray[9] = this.InvalidSignalAction;
            Array.Copy(BitConverter.GetBytes(this.ControlSignalLowerLimit), 0, byteArray, 10, 4);
            Array.Copy(BitConverter.GetBytes(this.ControlSignalUpperLimit), 0, byteArray, 14, 4);
            Array.Copy(BitConverter.GetBytes(this.OutputCurrentLowerLimit), 0, byteArray, 18, 4);
            Array.Copy(BitConverter.GetBytes(this.OutputCurrentUpperLimit), 0, byteArray, 22, 4);

            return byteArray;
        }

        public void Update()
        {
            // Reports a change with a null name, which WPF bindings treat as every property having
            // changed.
            NotifyPropertyChanged(null);
        }
    }
}
