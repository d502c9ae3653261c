using Configuration.Sections;
using ELRITOR;
using ELRITOR.Command;
using Helpers;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Данные маппинга элемента телесигнализации
    /// </summary>
    public class MemoryMaps60870Input : Notifier
    {
        /// <summary>
        /// Список возможных типов TU команд.
        /// </summary>
        public static readonly BindingList<TypeAndValue> TuListType = new BindingList<TypeAndValue>
        {
            new TypeAndValue { DisplayName = "45:C_SC_NA", Value = 45 },
            new TypeAndValue { DisplayName = "46:C_DC_NA", Value = 46 },
            new TypeAndValue { DisplayName = "47:C_RC_NA", Value = 47 },
            new TypeAndValue { DisplayName = "48:C_SE_NA", Value = 48 },
            new TypeAndValue { DisplayName = "49:C_SE_NB", Value = 49 },
            new TypeAndValue { DisplayName = "50:C_SE_NC", Value = 50 },
            new TypeAndValue { DisplayName = "51:C_BO_NA", Value = 51 }
        };

        /// <summary>
        /// Command types 47 and 48 are left out, so these are the only types the selector offers.
        /// NormalizeSupportedTuGroupIdentifier turns stored 47 or 48 values into listed types.
        /// </summary>
        public static readonly BindingList<TypeAndValue> SupportedTuListType = new BindingList<TypeAndValue>(
            TuListType
                .Where(t => t.Value != 47 && t.Value != 48)
                .ToList());

        /// <summary>
        /// Список целочисленных типов TC (команды 46/51).
        /// </summary>
        public static readonly BindingList<TypeAndValue> FlTcIntListType = new BindingList<TypeAndValue>(
            TuListType.Where(t => t.Value == 46 || t.Value == 51).ToList());

        /// <summary>
        /// Список типов TC с плавающей точкой (команда 50).
        /// </summary>
        public static readonly BindingList<TypeAndValue> FlTcFloatListType = new BindingList<TypeAndValue>(
            TuListType.Where(t => t.Value == 50).ToList());

        /// <summary>
        /// Список типов TC с булевым типом (команда 45).
        /// </summary>
        public static readonly BindingList<TypeAndValue> FlTcBoolListType = new BindingList<TypeAndValue>(
            TuListType.Where(t => t.Value == 45).ToList());

        /// <summary>
        /// Если в конфигурации задана несуществующая команда ТУ (47 или 48),
        /// маппим её в ближайшую поддерживаемую.
        /// </summary>
        public static byte NormalizeSupportedTuGroupIdentifier(byte groupIdentifier)
        {
            // Maps a configured command type onto one in SupportedTuListType. For example 47
            // becomes 51 and 48 becomes 49. Any other value, including ones outside 45..51, passes
            // through unchanged.
            switch (groupIdentifier)
            {
                case 47:
                    return 51;
                case 48:
                    return 49;
                default:
                    return groupIdentifier;
            }
        }

        /// <summary>
        /// Поддерживаемый тип ТУ (GroupIdentifier) по AsduCommandType.
        /// </summary>
        protected static byte GetGroupIdentifierByAsduCommandType(byte asduCommandType)
        {
            // Maps AsduCommandType onto a TU group identifier. The results are always in
            // SupportedTuListType, never 47 or 48. Codes 3 and 4 both give 49, and codes 2 and 6
            // both give 51.
            switch (asduCommandType)
            {
                case 0: return 45; // C_SC_NA
                case 1: return 46; // C_DC_NA
                case 2: return 51; // C_BO_NA
                case 3: return 49; // C_SE_NB
                case 4: return 49; // C_SE_NB
                case 5: return 50; // C_SE_NC
                case 6: return 51; // C_BO_NA
                // Unknown codes fall back to 45 (C_SC_NA) instead of failing.
                default:
                    return 45;
            }
        }

        /// <summary>
        /// Тип ТУ (GroupIdentifier) по UID.
        /// </summary>
        protected static byte GetGroupIdentifierByUid(uint uid)
        {
            // Only the low byte of the UID selects the type. For example uid 0x00001215 has low
            // byte 0x15 = 21, which gives 46.
            byte typeIdentifier = (byte)(uid & 0xFF);
            switch (typeIdentifier)
            {
                case 19: return 45;
                case 21: return 46;
                // Unlike the ASDU mapping, this can return 47 or 48. Callers that need a
                // selectable type must pass the result through
                // NormalizeSupportedTuGroupIdentifier.
                case 22: return 48;
                case 23: return 47;
                case 24: return 50;
                case 2: return 45;
                case 3: return 51;
                case 4: return 50;
                default:
                    return 45;
            }
        }

        /// <summary>
        /// Тип ТУ (GroupIdentifier) по Modbus-параметрам ТУ.
        /// </summary>
        protected static byte GetGroupIdentifierByModbusTu(Configuration.Sections.TUElement tuElement)
        {
            // A missing element gives the default boolean command 45.
            if (tuElement == null)
                return 45;

            // Для Modbus ТУ с командой 05 (write single coils) - это булево ТУ
            if (tuElement.ModbusCommand == 5)
                return 45; // C_SC_NA

            // For a coil command, the low byte of SignalIdentifiers picks between a single (45)
            // and a double (46) command. The low byte 21 gives 46.
            if (!tuElement.IsRegisterCommand)
            {
                byte signalType = (byte)(tuElement.SignalIdentifiers & 0xFF);
                if (signalType == 21)
                    return 46; // C_DC_NA
                return 45; // C_SC_NA
            }

            // For register commands the data-type code picks the type. Any unlisted code falls
            // back to 51, and code 7 gives unsupported 48.
            switch (tuElement.CodeDataType)
            {
                case 1: return 49;
                case 5: return 49;
                case 7: return 48;
                case 6: return 50;
                default:
                    return 51;
            }
        }


        /// <summary>
        /// Активация TC на сервере 1
        /// </summary>
        public ICommand ActivateS1Command { get; set; }
        /// <summary>
        /// Активация TC на сервере 2
        /// </summary>
        public ICommand ActivateS2Command { get; set; }
        /// <summary>
        /// Деактивация TC на сервере 1
        /// </summary>
        public ICommand DeactivateS1Command { get; set; }
        /// <summary>
        /// Деактивация TC на сервере 2
        /// </summary>
        public ICommand DeactivateS2Command { get; set; }
        /// <summary>
        /// Base activation sets the flag directly and does not check CanActivate. Subclasses add
        /// that check.
        /// </summary>
        public virtual void OnActivateS1CommandExecuted(object p)
        {
            // This throws when the server-1 element is null. The command assumes the element
            // exists.
            CardDataElementServ1.ActivityIndicator = 1;
            NotifyPropertyChanged(nameof(IsEnabledS1));
            NotifyTuDataSetEnabledChanged();
        }
        public virtual void OnActivateS2CommandExecuted(object p)
        {
            // Server 2 may be absent, as VisibilityServ2 allows. This command is only meaningful
            // when CardDataElementServ2 is set.
            CardDataElementServ2.ActivityIndicator = 1;
            NotifyPropertyChanged(nameof(IsEnabledS2));
            NotifyTuDataSetEnabledChanged();
        }
        public virtual void OnDeactivateS1CommandExecuted(object p) 
        {
            CardDataElementServ1.ActivityIndicator = 0;
            NotifyPropertyChanged(nameof(IsEnabledS1));
            NotifyTuDataSetEnabledChanged();
        }
        public virtual void OnDeactivateS2CommandExecuted(object p)
        {
            CardDataElementServ2.ActivityIndicator = 0;
            NotifyPropertyChanged(nameof(IsEnabledS2));
            NotifyTuDataSetEnabledChanged();
        }
        /// <summary>
        /// Возвращает название которое будет отображаться в ListView
        /// </summary>
        public virtual string GetName()
        {
            // The base returns an empty name. Subclasses override it to show type, address and
            // identifier name.
            return "";
        }
        /// <summary>
        /// Имя элемента маппинга, которое будет отображаться в ListView
        /// </summary>
        public string Name => GetName();

        /// <summary>
        /// Данные, которые входят в карту памяти и имеют адреса.
        /// Первый сервер
        /// </summary>
        public CardDataElementIec CardDataElementServ1 { get; set; }
        /// <summary>
        /// Данные, которые входят в карту памяти и имеют адреса.
        /// Второй сервер
        /// </summary>
        public CardDataElementIec CardDataElementServ2 { get; set; }

        /// <summary>
        /// Список возможных типов TU команд
        /// </summary>
        public virtual BindingList<TypeAndValue> ListTypeTU => SupportedTuListType;
        
        /// <summary>
        /// Ссылка на перечисление для первого сервера
        /// </summary>
        public BindingList<TypeAndValue> GroupsComboS1 { get; set; } = new BindingList<TypeAndValue>();
        /// <summary>
        /// Ссылка на перечисление для второго сервера
        /// </summary>
        public BindingList<TypeAndValue> GroupsComboS2 { get; set; } = new BindingList<TypeAndValue>();

        public MemoryMaps60870Input()
        {
        }

        /// <summary>
        /// Raised on every change of IsCheckedServ_1 or IsCheckedServ_2. Setting IsChecked
        /// therefore raises it twice.
        /// </summary>
        public System.Action CheckedChanged;

        private bool isChecked;
        private bool isCheckedServ_1;
        private bool isCheckedServ_2;

        /// <summary>
        /// Общее состояние - установлен ли тип на обоих серверах
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                // The shared flag is pushed onto both per-server flags. Setting a per-server flag
                // does not update isChecked back.
                isChecked = value;
                IsCheckedServ_1 = isChecked;
                IsCheckedServ_2 = isChecked;
                NotifyPropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsCheckedServ_1
        {
            get
            {
                return isCheckedServ_1;
            }
            set
            {
                isCheckedServ_1 = value;
                NotifyPropertyChanged(nameof(IsCheckedServ_1));
                CheckedChanged?.Invoke();
            }
        }

        public bool IsCheckedServ_2
        {
            get
            {
                return isCheckedServ_2;
            }
            set
            {
                isCheckedServ_2 = value;
                NotifyPropertyChanged(nameof(IsCheckedServ_2));
                CheckedChanged?.Invoke();
            }
        }

        /// <summary>
        /// Свойство видимости сервера номер 2
        /// </summary>
        public Visibility VisibilityServ2
        {
            get
            {
                // Collapsed when there is no second server element, so the server-2 fields are
                // hidden instead of bound to null.
                if (CardDataElementServ2 == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Активность данных в карте памяти сервера 1
        /// </summary>
        public virtual bool IsEnabledS1
        {
            // Null-safe: a missing element reads as disabled. The setter below throws on a null
            // element.
            get => CardDataElementServ1?.ActivityIndicator == 1;
            set
            {
                // Only 1 counts as active. Writing always stores 0 or 1.
                CardDataElementServ1.ActivityIndicator = (byte)(value ? 1 : 0);
                NotifyPropertyChanged(nameof(IsEnabledS1));
                // The data-set editors depend on activity, so their enabled state is refreshed
                // too.
                NotifyTuDataSetEnabledChanged();
            }
        }
        /// <summary>
        /// Активность данных в карте памяти сервера 2
        /// </summary>
        public virtual bool IsEnabledS2
        {
            get => CardDataElementServ2?.ActivityIndicator == 1;
            set
            {
                CardDataElementServ2.ActivityIndicator = (byte)(value ? 1 : 0);
                NotifyPropertyChanged(nameof(IsEnabledS2));
                NotifyTuDataSetEnabledChanged();
            }
        }

        /// <summary>
        /// Subclasses return false to lock the TU type selector regardless of activity.
        /// </summary>
        public virtual bool CanEditTuAsduType => true;
        public virtual bool IsEnabledTuDataSetS1 => CanEditTuAsduType && IsEnabledS1;
        public virtual bool IsEnabledTuDataSetS2 => CanEditTuAsduType && IsEnabledS2;

        protected void NotifyTuDataSetEnabledChanged()
        {
            NotifyPropertyChanged(nameof(IsEnabledTuDataSetS1));
            NotifyPropertyChanged(nameof(IsEnabledTuDataSetS2));
        }

        /// <summary>
        /// null means activation is allowed. Any non-null text blocks activation and is shown to
        /// the user.
        /// </summary>
        public virtual string ActivationBlockedReason => null;
        public bool CanActivate => ActivationBlockedReason == null;

        /// <summary>
        /// Адрес данных на первом сервере
        /// </summary>
        public virtual uint AddressServer1
        {
            get
            {
                // Without an element the address reads as 0. Writing still needs the element.
                if (CardDataElementServ1 == null)
                    return 0;
                return CardDataElementServ1.ElementAddress;
            }
            set
            {
                CardDataElementServ1.ElementAddress = value;
                NotifyPropertyChanged(nameof(AddressServer1));
            }
        }
        /// <summary>
        /// Адрес данных на втором сервере
        /// </summary>
        public virtual uint AddressServer2
        {
            get
            {
                if (CardDataElementServ2 == null)
                    return 0;
                return CardDataElementServ2.ElementAddress;
            }
            set
            {
                CardDataElementServ2.ElementAddress = value;
                NotifyPropertyChanged(nameof(AddressServer2));
            }
        }
    
        /// <summary>
        /// Группа для первого сервера
        /// </summary>
        public virtual byte GroupServer1
        {
            get
            {
                // Without an element the group reads as 1.
                if (CardDataElementServ1 == null)
                    return 1;
                return CardDataElementServ1.GroupIdentifier;
            }
            set
            {
                if (CardDataElementServ1 != null)
                    CardDataElementServ1.GroupIdentifier = value;
                // Both groups are notified because the views for the two servers may depend on
                // each other's group.
                NotifyPropertyChanged(nameof(GroupServer1));
                NotifyPropertyChanged(nameof(GroupServer2));
            }
        }
        /// <summary>
        /// Группа для второго сервера
        /// </summary>
        public virtual byte GroupServer2
        {
            get
            {
                if (CardDataElementServ2 == null)
                    return 1;
                return CardDataElementServ2.GroupIdentifier;
            }
            set
            {
                if (CardDataElementServ2 != null)
                    CardDataElementServ2.GroupIdentifier = value;
                NotifyPropertyChanged(nameof(GroupServer2));
                NotifyPropertyChanged(nameof(GroupServer1));
            }
        }

        /// <summary>
        /// Выполнение логики по назначению меткам и текущим полям адресов
        /// </summary>
        public virtual void GetIDs()
        { }

        /// <summary>
        /// Свойство видимости полей для КПДУ
        /// </summary>
        public Visibility IsComboVisible
        {
            get
            {
                // Type identifier 3 hides the combo fields. This throws if CardDataElementServ1 is
                // null.
                if (CardDataElementServ1.ElementTypeIdentifier != (byte)CardDataElementEnum.TU)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;

            }
        }
    }
}
