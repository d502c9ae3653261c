/*
 * Holds one server's settings: the selected server name, a fixed four-entry list of server names
 * to choose from, and five integer parameters. Setters store values and call NotifyPropertyChanged
 * with the property name, and the constructor fills everything through them.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    /// <summary>
    /// Класс  SettingsIEC104
    /// </summary>
    public class SettingsIEC104 : Notifier
    {
        /// <summary>
        /// NameServer is not checked against this list, so any string, including null, can be
        /// stored as the current server.
        /// </summary>
        private string[] nameServerList = new string[] { "Сервер №1", "Сервер №2", "Сервер №3", "Сервер №4" };
        private string nameServer;
        private int k;
        private int w;
        private int t1;
        private int t2;
        private int t3;
        /// <summary>
        /// Fills every field through the property setters, so each value raises a notification. The
        /// five integers are stored exactly as passed, with no range, sign or ordering checked
        /// between them.
        /// </summary>
        public SettingsIEC104(string nameServer, int k, int w, int t1, int t2, int t3)
        {
            NameServer = nameServer;
            K = k;
            W = w;
            T1 = t1;
            T2 = t2;
            T3 = t3;
        }
        //Имя сервера
        public string NameServer
        {
            get => nameServer;
            set
            {
                nameServer = value;
                NotifyPropertyChanged("NameServer");
            }
        }
        //Коллекция имен серверов
        public string[] NameServerList { 
            get => nameServerList;
             set {
                nameServerList = value;
                NotifyPropertyChanged("NameServerList");
            }
        }
        //Параметры k,w,t1,t2,t3
        public int K
        {
            get => k;
            set
            {
                k = value;
                NotifyPropertyChanged("K");
            }
        }
        public int W { get => w;
            set { 
                w = value;
                NotifyPropertyChanged("W");
            } }
        public int T1
        {
            get => t1;
            set
          
            {
                t1 = value;
                NotifyPropertyChanged("T1");
            }
        }

        public int T2 { get => t2;
            set { 
                t2 = value;
                NotifyPropertyChanged("T2");
            }
        }

        public int T3
        {
            get => t3;
            set
            {
                t3 = value;
                NotifyPropertyChanged("T3");
            }
        }

    }
}
