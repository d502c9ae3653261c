/*
 * One discrete input with its configuration, a display name and a live state. The 12-byte record
 * has the layout of AInput: Number at 0, Id at 2, IsUsed at 6, TFilter (ms) at 7, ActionCode at
 * 11. The name goes in the name block of DInpExt.
 */
using DeviceConfiguration.Utils;
using System;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс данных (свойств) одного дискретного входного сигнала
    /// </summary>
    public class DInput : Notifier
    {
        #region Конфигурационные данные (свойства объекта)
        public UInt16 Number { get; set; }

        /// <summary>
        /// Идентификатор дискретного входного сигнала
        /// </summary>
        public UInt32 Id { get; set; }

        /// <summary>
        /// Признак использования сигнала
        /// </summary>
        public byte IsUsed { get; set; } = 1;

        /// <summary>
        /// Время фильтра дребезга, мс
        /// </summary>
        public UInt32 TFilter { get; set; }

        /// <summary>
        /// Код действия
        /// </summary>
        public byte ActionCode { get; set; }

        string name = "";
        #endregion

        private bool state;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string NameCombo { get { if (Name != "-") return $"DI{Number}. {Name}"; else return "-"; } }

        public bool State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                NotifyPropertyChanged("State");
            }
        }

        public static DInput FromByteArray(byte[] bytes, int offset)
        {
            return new DInput
            {
                Number = BitConverter.ToUInt16(bytes, offset),
                Id = BitConverter.ToUInt32(bytes, 2 + offset),
                IsUsed = bytes[6 + offset],
                TFilter = BitConverter.ToUInt32(bytes, 7 + offset),
                ActionCode = bytes[11 + offset],
            };
        }

        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[12];
            Array.Copy(BitConverter.GetBytes(Number), 0, bytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, bytes, 2, 4);
            bytes[6] = IsUsed;
            Array.Copy(BitConverter.GetBytes(TFilter), 0, bytes, 7, 4);
            bytes[11] = ActionCode;
            return bytes;
        }

        public void UpdateDInp()
        {
            NotifyPropertyChanged(null);
        }
    }
}
