namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    /// <summary>
    /// Класс задает изменения в настройках каналов
    /// </summary>
    public class AskCanals : Notifier
    {
        private string canalName;
        private AskLan askLan;
        private SettingsIEC104 settingsIEC;

        /// <summary>
        /// Имя канала
        /// </summary>
        public string CanalName
        {
            get => canalName;
            set
            {
                canalName = value;
                NotifyPropertyChanged("CanalName");
            }
        }
        /// <summary>
        /// Получить настройки сети LAN
        /// </summary>
        public AskLan AskLan
        {
            get => askLan;
            set
            {
                askLan = value;
                NotifyPropertyChanged("AskLan");
            }
        }
        /// <summary>
        /// Настройки IEC-104(если он включен или выключен\не выбран)
        /// </summary>
        public SettingsIEC104 SettingsIEC
        {
            get => settingsIEC;
            set
            {
                settingsIEC = value;
                NotifyPropertyChanged("SettingsIEC");
            }
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="askLan">Вывод данных LAN для каждого сервера</param>
        /// <param name="settingsIEC"></param>
        public AskCanals(AskLan askLan, SettingsIEC104 settingsIEC104, string canalName)
        {
            this.CanalName = canalName;
            // The AskLan and SettingsIEC104 instances are held by reference, so edits made through
            // them show up here without a notification from this class.
            this.AskLan = askLan;
            this.SettingsIEC = settingsIEC104;
        }
    }
}
