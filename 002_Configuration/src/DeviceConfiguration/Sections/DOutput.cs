/*
 * One discrete output. Two identifiers, a use flag, a default value and an invalid-signal action
 * are stored in an 11-byte record, and a name and a live State raise change notifications. Number
 * is not part of the record: the caller supplies it when reading, and it is not written back.
 */
using DeviceConfiguration.Utils;
using System;
using System.ComponentModel;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс данных (свойств) одного дискретного выходного сигнала
    /// </summary>
    public class DOutput : Notifier
    {
        /// <summary>
        /// Live state only; it is not in the record.
        /// </summary>
        private bool state;

        #region Конфигурационные данные (свойства объекта)
        public uint Number { get; set; }

        /// <summary>
        /// Идентификатор дискретного выходного сигнала
        /// </summary>
        public uint SelfId { get; set; }

        /// <summary>
        /// Идентификатор, по которому пришло удаленное сообщение
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// Признак использования дискретного выхода
        /// </summary>
        public byte IsUsed { get; set; } = 1;

        /// <summary>
        /// Значение по умолчанию для дискретного выхода
        /// </summary>
        public byte DefaultValue { get; set; }

        /// <summary>
        /// Действие при не валидности сигнала
        /// </summary>
        public byte InvalidSignalAction { get; set; }

        /// <summary>
        /// Имя значения
        /// </summary>
        string name = "";
        #endregion

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Notifies on every set, without comparing to the old value.
                NotifyPropertyChanged("Name");
            }
        }

        public bool State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                // Raises a notification on every set, even when the value is unchanged.
                NotifyPropertyChanged("State");
            }
        }

        /// <summary>
        /// Инициализация значений из массива байт
        /// </summary>
        /// <param name="bytes">массив байт</param>
        /// <param name="offset">смещение в массиве байт</param>
        /// <returns>Инициализированная структура</returns>
        public static DOutput FromByteArray(byte[] bytes, int offset, UInt32 number)
        {
            // Record layout: SelfId at 0, Id at 4, IsUsed at 8, DefaultValue at 9 and
            // InvalidSignalAction at 10.
            return new DOutput
            {
                SelfId = BitConverter.ToUInt32(bytes, offset),
                Id = BitConverter.ToUInt32(bytes, 4 + offset),
                IsUsed = bytes[8 + offset],
                DefaultValue = bytes[9 + offset],
                InvalidSignalAction = bytes[10 + offset],
                Number = number
            };
        }

        /// <summary>
        /// Сохранение значений конфигурации в виде массива байт
        /// </summary>
        /// <returns>Массив байт данных</returns>
        public byte[] ToByteArray()
        {
            // 11 bytes at the same offsets FromByteArray reads; a collection reading these records
            // must step by 11.
            byte[] bytes = new byte[11];
            Array.Copy(BitConverter.GetBytes(SelfId), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(Id), 0, bytes, 4, 4);
            bytes[8] = IsUsed;
            bytes[9] = DefaultValue;
            bytes[10] = InvalidSignalAction;
            return bytes;
        }

        public void Update()
        {
            // A null property name tells bindings that every property changed.
            NotifyPropertyChanged(null); ;
        }
    }
}
