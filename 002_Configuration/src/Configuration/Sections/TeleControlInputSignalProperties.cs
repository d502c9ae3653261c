using System;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    /// <summary>
    /// Выход ТУ.
    /// </summary>
    public class TeleControlInputSignalProperties : OutputSignalProperties
    {
        private ushort listOrder;
        
        /// <summary>
        /// Порядковый номер ТУ в коллекции
        /// Назначается при изменении списка программно
        /// Используется при разборе парсере МНА переменных для входов ТУ
        /// Отображается в списке перед мнемоникой (FLTC)
        /// </summary>
        public ushort ListOrder
        {
            get => listOrder;
            set
            {
                listOrder = value;
                NotifyPropertyChanged(nameof(ListOrder));
                NotifyPropertyChanged(nameof(NameCombo));
            }
        }
        
        /// <summary>
        /// FLTC + number
        /// </summary>
        public new string NameCombo => string.Format("FLTC{0}. {1}", ListOrder, Name);
    }

    /// <summary>
    /// Бинарный выход ТУ.
    /// </summary>
    public class TeleControlBoolOutputSignalProperties : TeleControlInputSignalProperties
    {
        private bool state;
        public bool State
        {
            get => state;
            set
            {
                state = value;
                NotifyPropertyChanged(nameof(State));
            }
        }
    }
    
    /// <summary>
    /// Целочисленный выход ТУ.
    /// </summary>
    public class TeleControlIntOutputSignalProperties : TeleControlInputSignalProperties
    {
        private int valueInt;
        public int ValueInt
        {
            get => valueInt;
            set
            {
                valueInt = value;
                NotifyPropertyChanged(nameof(ValueInt));
            }
        }
    }

    /// <summary>
    /// Float выход ТУ.
    /// </summary>
    public class TeleControlFloatOutputSignalProperties : TeleControlInputSignalProperties
    {
        private float analogValue;
       
        public float AnalogValue
        {
            get => (float)Math.Round(analogValue, 3);
            set
            {
                analogValue = value;
                NotifyPropertyChanged(nameof(AnalogValue));
            }
        }
    }
}
