/*
 * One analog input with its configuration, a display name and a live measured value. Only Number,
 * Id, IsUsed, TFilter and ActionCode travel in the 12-byte record. The name goes in the separate
 * name block of AInpExt, and the dimension and range properties are not part of the record.
 * TFilter holds milliseconds, with TFilterSec and TFilterMS as two views of it. Name, ValueAInp
 * and the filter-time setters raise notifications through Notifier, and Update announces all
 * properties at once.
 */
using DeviceConfiguration.Utils;
using System;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс данных (свойств) одного аналогового входного сигнала
    /// </summary>
    public class AInput : Notifier
    {
        #region Конфигурационные данные (свойства объекта)
        /// <summary>
        /// Номер аналогового входного сигнала
        /// </summary>
        public UInt16 Number { get; set; }
        /// <summary>
        /// Идентификатор аналогового входного сигнала
        /// 0x0000_<0- встр/1-расш/2-mdout1_0-ошибка нет(недоступен для опроса); 1-структура/2-удал.опрос_Id в зависимости от того во что записываем полученное значение от устройства.
        /// </summary>
        public UInt32 Id { get; set; }

        /// <summary>
        /// Признак использования сигнала
        /// </summary>
        public byte IsUsed { get; set; } = 1;

        /// <summary>
        /// Время фильтра дребезга  в секундах или милисекундах параметр TFilterSec и TFilter, используют общее поле TFilter
        /// </summary>
        public UInt32 TFilter { get; set; }

        /// <summary>
        /// Код действия
        /// </summary>
        public byte ActionCode { get; set; }

        /// <summary>
        /// Выходная размерность
        /// </summary>
        public string Dimensionality { get; set; } = "mA";

        /// <summary>
        /// Положение положение запятой.
        /// #### не используется#### устаревший параметр
        /// </summary>
        public byte DotPos { get; set; }

        /// <summary>
        /// Нижняя граница выходного диапазона измерений
        /// </summary>
        public float RangeOutLower { get; set; }

        /// <summary>
        /// Верхняя граница выходного диапазона измерений
        /// </summary>
        public float RangeOutUpper { get; set; }

        /// <summary>
        /// Задающий нижний  входной сигнал при котором значение аналогового входного сигнала на выходе устройства равно RangeOutLower
        /// </summary>
        public float StatedValueLower { get; set; }

        /// <summary>
        /// Задающий верхний выходной сигнал при котором значение аналогового входного сигнала на выходе устройства равно RangeOutUpper
        /// </summary>
        public float StatedValueUpper { get; set; }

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
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gives a label such as AI3. Level for Number 3 and name Level; the placeholder - is
        /// returned unchanged.
        /// </summary>
        public string NameCombo { get { if (Name != "-") return $"AI{Number}. {Name}"; else return "-"; } }

        float valueAInp;
        public float ValueAInp
        {
            get
            {
                // Rounded to 3 decimals on read only; the stored value keeps full precision, so
                // 4.12345 reads as 4.123.
                return (float)Math.Round(valueAInp, 3);
            }
            set
            {
                valueAInp = value;
                NotifyPropertyChanged("ValueAInp");
            }
        }
        public double TFilterSec
        {
            get
            {
                // Converts milliseconds to seconds, e.g. 1500 gives 1.5.
                return TFilter / 1000.0;
            }
            set
            {
                // The cast truncates, so 2.5 s stores 2500 and 0.0015 s stores 1.
                TFilter = (uint)(value * 1000);// міс
                NotifyPropertyChanged("TFilterSec");
            }
        }
        public uint TFilterMS
        {
            get
            {
                return TFilter;
            }
            set
            {
                // Writes the same field as TFilterSec, without conversion.
                TFilter = value;// мс
                NotifyPropertyChanged("TFilterMS");

            }
        }

        /// <summary>
        /// Инициализация значений из массива байт
        /// </summary>
        /// <param name="bytes">массив байт</param>
        /// <param name="offset">смещение в массиве байт</param>
        /// <returns>Инициализированная структура</returns>
        public static AInput FromByteArray(byte[] bytes, int offset)
        {
            // Record layout: Number at 0 (2 bytes), Id at 2, IsUsed at 6, TFilter at 7 and
            // ActionCode at 11. Number comes from the data, and other properties keep their
            // defaults.
            return new AInput
            {
                Number = BitConverter.ToUInt16(bytes, offset),
                Id = BitConverter.ToUInt32(bytes, 2 + offset),
                IsUsed = bytes[6 + offset],
                TFilter = BitConverter.ToUInt32(bytes, 7 + offset),
                ActionCode = bytes[11 + offset],
            };
        }
        /// <summary>
        /// Сохранение значений конфигурации в виде массива байт
        /// </summary>
        /// <returns>Массив байт данных</returns>
        public byte[] ToByteArray()
        {
            // Uses the same 12-byte layout as FromByteArray; AInpExt relies on this length.
            byte[] bytes = new byte[12];
            Array.Copy(BitConverter.GetBytes(Number), 0, bytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, bytes, 2, 4);
            bytes[6] = IsUsed;
            Array.Copy(BitConverter.GetBytes(TFilter), 0, bytes, 7, 4);
            bytes[11] = ActionCode;
            return bytes;
        }

        public void Update()
        {
            // A null property name is the INotifyPropertyChanged way to say all properties
            // changed, which refreshes every binding of this input.
            NotifyPropertyChanged(null);
        }

    }
}
