namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    /// <summary>
    /// One transfer trigger with three independent flags; any combination is allowed, including all
    /// false.
    /// </summary>
    public class ReasonsForTransfer : Notifier
    {
        private string nameReasons;
        private bool ifChangeData;
        private bool ifChangeQuality;
        private bool ifUpdateData;
        /// <summary>
        ///  Название параметра
        /// </summary>
        public string NameReasons
        {
            get => nameReasons;
            set
            {
                nameReasons = value;
                NotifyPropertyChanged("NameReasons");
            }
        }
        /// <summary>
        /// Включен или выключен параметр если изменились данные
        /// </summary>
        public bool IfChangeData
        {
            get => ifChangeData;
            set
            {
                // No flag clears or sets another; each raises its own notification.
                ifChangeData = value;
                NotifyPropertyChanged("IfChangeData");
            }
        }
        /// <summary>
        /// Включен или выключен параметр, если изменилось качество информации
        /// </summary>
        public bool IfChangeQuality
        {
            get => ifChangeQuality;
            set
            { 
                ifChangeQuality = value;
                NotifyPropertyChanged("IfChangeQuality");
            }
        }
        /// <summary>
        /// Включен или выключен параметр, если данные не изменялись, но была запрошена проверка данных
        /// </summary>
        public bool IfUpdateData
        {
            get => ifUpdateData;
            set
            {
                ifUpdateData = value;
                NotifyPropertyChanged("IfUpdateData");
            }
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="nameReasons"></param>
        /// <param name="ifChangeData"></param>
        /// <param name="ifChangeQuality"></param>
        /// <param name="ifUpdateData"></param>
        public ReasonsForTransfer(string nameReasons, bool ifChangeData, bool ifChangeQuality, bool ifUpdateData)
        {
            this.NameReasons = nameReasons;
            this.IfChangeData = ifChangeData;
            this.IfChangeQuality = ifChangeQuality;
            this.IfUpdateData = ifUpdateData;
        }
    }
}
