/*
 * A base for TU mapping models gives each server an IEC 101 entry and an IEC 104 entry that are
 * kept equal. Inherited address, group and activity getters read the 101 entries, while the
 * overriding setters write both, so the UI edits one value per server. MemoryMaps60870TU sets all
 * four entries and then calls InitTuGroupIdentifiers and UnifyTuProtocolState to bring the pairs
 * into agreement. It finally calls InitTuDualCommands so the commands run the handlers here, which
 * check whether activation is blocked.
 */
using Configuration.Sections;
using ELRITOR.Command;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Общая модель ТУ для IEC101/IEC104 с переключением между серверами.
    /// Все данные (адреса, группы, активность) хранятся в 4 элементах:
    /// Server1_101, Server2_101, Server1_104, Server2_104
    /// </summary>
    public abstract class MemoryMaps60870TuDualServer : MemoryMaps60870Input
    {
        /// <summary>
        /// Данные для IEC104 первого сервера
        /// </summary>
        public CardDataElementIec CardDataElementServ1_104 { get; set; }
        /// <summary>
        /// Данные для IEC104 второго сервера
        /// </summary>
        public CardDataElementIec CardDataElementServ2_104 { get; set; }

        #region IEC104 отдельные свойства

        /// <summary>
        /// Адрес IEC104 первого сервера
        /// </summary>
        public uint AddressServer1_104
        {
            // A missing 104 entry reads as address 0; the setter then skips the write but still
            // raises the change notice.
            get => CardDataElementServ1_104?.ElementAddress ?? 0;
            set
            {
                if (CardDataElementServ1_104 != null)
                    CardDataElementServ1_104.ElementAddress = value;
                NotifyPropertyChanged(nameof(AddressServer1_104));
            }
        }

        /// <summary>
        /// Адрес IEC104 второго сервера
        /// </summary>
        public uint AddressServer2_104
        {
            get => CardDataElementServ2_104?.ElementAddress ?? 0;
            set
            {
                if (CardDataElementServ2_104 != null)
                    CardDataElementServ2_104.ElementAddress = value;
                NotifyPropertyChanged(nameof(AddressServer2_104));
            }
        }

        /// <summary>
        /// Активность IEC104 первого сервера
        /// </summary>
        public bool IsEnabledS1_104
        {
            // A null 104 entry reads as disabled, because a null ActivityIndicator never equals 1;
            // setting it then only raises the notices.
            get => CardDataElementServ1_104?.ActivityIndicator == 1;
            set
            {
                if (CardDataElementServ1_104 != null)
                    CardDataElementServ1_104.ActivityIndicator = (byte)(value ? 1 : 0);
                NotifyPropertyChanged(nameof(IsEnabledS1_104));
                NotifyTuDataSetEnabledChanged();
            }
        }

        /// <summary>
        /// Активность IEC104 второго сервера
        /// </summary>
        public bool IsEnabledS2_104
        {
            get => CardDataElementServ2_104?.ActivityIndicator == 1;
            set
            {
                if (CardDataElementServ2_104 != null)
                    CardDataElementServ2_104.ActivityIndicator = (byte)(value ? 1 : 0);
                NotifyPropertyChanged(nameof(IsEnabledS2_104));
                NotifyTuDataSetEnabledChanged();
            }
        }

        #endregion

        #region Переопределенные свойства (IEC101)

        /// <summary>
        /// Активность данных в карте памяти сервера 1 (IEC101/IEC104)
        /// </summary>
        public override bool IsEnabledS1
        {
            // Reads come only from the 101 entry, so a 104 entry that is out of step would not
            // show. Writes go through the base setter, which needs CardDataElementServ1 and raises
            // IsEnabledS1 and the data-set flags, and are then mirrored to 104.
            get => base.IsEnabledS1;
            set
            {
                base.IsEnabledS1 = value;        // IEC101
                IsEnabledS1_104 = value;        // IEC104
            }
        }

        public override bool IsEnabledS2
        {
            get => base.IsEnabledS2;
            set
            {
                base.IsEnabledS2 = value;        // IEC101
                IsEnabledS2_104 = value;        // IEC104
            }
        }

        /// <summary>
        /// Адрес данных на первом сервере (IEC101/IEC104)
        /// </summary>
        public override uint AddressServer1
        {
            // As with activity, the base setter writes CardDataElementServ1 without a null check,
            // and the value is then copied to the 104 entry only if that entry exists.
            get => base.AddressServer1;
            set
            {
                base.AddressServer1 = value;     // IEC101
                AddressServer1_104 = value;     // IEC104
            }
        }

        public override uint AddressServer2
        {
            get => base.AddressServer2;
            set
            {
                base.AddressServer2 = value;     // IEC101
                AddressServer2_104 = value;     // IEC104
            }
        }

        /// <summary>
        /// Группа для первого сервера (IEC101/IEC104)
        /// </summary>
        public override byte GroupServer1
        {
            get => base.GroupServer1;
            set
            {
                // The base setter is bypassed so that each of the two entries is written with its
                // own null check; both group properties are then notified, as in the base.
                if (CardDataElementServ1 != null)
                    CardDataElementServ1.GroupIdentifier = value;       // IEC101
                if (CardDataElementServ1_104 != null)
                    CardDataElementServ1_104.GroupIdentifier = value;   // IEC104
                NotifyPropertyChanged(nameof(GroupServer1));
                NotifyPropertyChanged(nameof(GroupServer2));
            }
        }

        public override byte GroupServer2
        {
            get => base.GroupServer2;
            set
            {
                if (CardDataElementServ2 != null)
                    CardDataElementServ2.GroupIdentifier = value;       // IEC101
                if (CardDataElementServ2_104 != null)
                    CardDataElementServ2_104.GroupIdentifier = value;   // IEC104
                NotifyPropertyChanged(nameof(GroupServer2));
                NotifyPropertyChanged(nameof(GroupServer1));
            }
        }
        #endregion

        public override void OnActivateS1CommandExecuted(object p)
        {
            // CanActivate is false only when ActivationBlockedReason returns text, and the base
            // returns null. When blocked, the reason goes to the DeviceModel bottom line as a
            // warning and neither the 101 nor the 104 activity changes.
            if (!CanActivate)
            {
                DeviceModel.GetInstans().SendMessageToBottomLine(ActivationBlockedReason, false, BaseModels.ColorBottomLine.Warning);
                return;
            }

            IsEnabledS1 = true;
        }

        public override void OnActivateS2CommandExecuted(object p)
        {
            if (!CanActivate)
            {
                DeviceModel.GetInstans().SendMessageToBottomLine(ActivationBlockedReason, false, BaseModels.ColorBottomLine.Warning);
                return;
            }

            IsEnabledS2 = true;
        }

        /// <summary>
        /// Deactivation is never blocked; it clears both protocols' activity through the
        /// IsEnabledS1 override.
        /// </summary>
        public override void OnDeactivateS1CommandExecuted(object p)
        {
            IsEnabledS1 = false;
        }

        public override void OnDeactivateS2CommandExecuted(object p)
        {
            IsEnabledS2 = false;
        }

        /// <summary>
        /// Инициализация GroupIdentifier для всех 4 элементов с проверкой на null
        /// </summary>
        protected void InitTuGroupIdentifiers(byte groupIdentifier)
        {
            // Normalization turns 47 into 51 and 48 into 49, so those two command types never
            // reach the entries; other values pass through unchanged.
            groupIdentifier = MemoryMaps60870Input.NormalizeSupportedTuGroupIdentifier(groupIdentifier);
            // The first server's 101 entry is required here; the other three are optional.
            CardDataElementServ1.GroupIdentifier = groupIdentifier;

            if (CardDataElementServ2 != null)
                CardDataElementServ2.GroupIdentifier = groupIdentifier;

            if (CardDataElementServ1_104 != null)
                CardDataElementServ1_104.GroupIdentifier = groupIdentifier;

            if (CardDataElementServ2_104 != null)
                CardDataElementServ2_104.GroupIdentifier = groupIdentifier;
        }

        /// <summary>
        /// Выравнивает состояние и адресацию 101/104 по активному протоколу.
        /// Для ТУ протоколы общие, поэтому не допускаем расхождения.
        /// </summary>
        protected void UnifyTuProtocolState()
        {
            UnifyServerPair(CardDataElementServ1, CardDataElementServ1_104);
            UnifyServerPair(CardDataElementServ2, CardDataElementServ2_104);
        }

        private static void UnifyServerPair(CardDataElementIec iec101, CardDataElementIec iec104)
        {
            // A pair with either side missing is left as it is.
            if (iec101 == null || iec104 == null)
                return;

            bool iec101Enabled = iec101.ActivityIndicator == 1;
            bool iec104Enabled = iec104.ActivityIndicator == 1;

            // The active side wins and its address and group are copied over: 101 enabled at
            // address 100 with 104 disabled at 0 leaves both enabled at 100. If both are active,
            // 101 wins; if neither is, nothing changes and the addresses may still differ.
            if (iec101Enabled)
            {
                iec104.ActivityIndicator = 1;
                iec104.ElementAddress = iec101.ElementAddress;
                iec104.GroupIdentifier = iec101.GroupIdentifier;
            }
            else if (iec104Enabled)
            {
                iec101.ActivityIndicator = 1;
                iec101.ElementAddress = iec104.ElementAddress;
                iec101.GroupIdentifier = iec104.GroupIdentifier;
            }
        }

        /// <summary>
        /// Инициализация команд
        /// </summary>
        protected void InitTuDualCommands()
        {
            // The delegates resolve to the overrides above, so each command goes through the
            // activation check and the dual-protocol IsEnabled setters.
            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);
        }
    }
}
