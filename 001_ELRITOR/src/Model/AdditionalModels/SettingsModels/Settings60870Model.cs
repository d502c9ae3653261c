/*
 * Describes IEC 60870 server groups for binding. Settings60870Model names a server and holds an
 * observable collection of Server60870Table rows. Each row selects a data type, and a type for
 * each cause of transmission, from fixed choice lists. Each row also owns a ServerScaling60870
 * object and a ServerSporadical60870 object with its limits and apertures. All values are stored
 * as given and every setter notifies, so the view edits the nested objects directly through the
 * row.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    /// <summary>
    /// The top-level server entry: a display name plus the group table shown under it.
    /// </summary>
    public class Settings60870Model : Notifier
    {
        private string name;
        private System.Collections.ObjectModel.ObservableCollection<Server60870Table> server60870Table;
        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }
        public System.Collections.ObjectModel.ObservableCollection<Server60870Table> Server60870Table
        {
            get { return server60870Table; }
            set { server60870Table = value; NotifyPropertyChanged("Server60870Table"); }

        }
        public Settings60870Model(string name, System.Collections.ObjectModel.ObservableCollection<Server60870Table> server60870Table)
        {
            Name = name;
            // Only the reference to the collection is stored, so later adds and removes through
            // that collection show in the bound table.
            this.Server60870Table = server60870Table;
        }
    }
    /// <summary>
    /// Three int settings for a group's scaling. The class only holds them: it performs no scaling
    /// arithmetic and does not check that LimitDown is below LimitUp.
    /// </summary>
    public class ServerScaling60870 : Notifier
    {
        private int limitDown;
        public int LimitDown
        {
            get { return limitDown; }
            set {
                limitDown = value;
                NotifyPropertyChanged("LimitDown");
            }
        }
        private int limitUp;

        public int LimitUp
        {
            get { return limitUp; }
            set {
                limitUp = value;
                NotifyPropertyChanged("LimitUp");
            }
        }
        private int scaleCoef;

        public int ScaleCoef
        {
            get { return scaleCoef; }
            set {
                scaleCoef = value;
                NotifyPropertyChanged("ScaleCoef");
            }
        }
        /// <summary>
        /// The arguments map one to one onto the properties in declaration order.
        /// </summary>
        public ServerScaling60870(int limitDown, int limitUp, int scaleCoef)
        {
            LimitDown = limitDown;
            LimitUp = limitUp;
            ScaleCoef = scaleCoef;
        }
    }
    /// <summary>
    /// Sporadic reporting thresholds: the apertures are ints and the bounds are doubles. Nothing
    /// here compares LowerBound with UpperBound or applies the apertures.
    /// </summary>
    public class ServerSporadical60870 : Notifier
    {
        private int absoluteAperture;

        public int AbsoluteAperture
        {
            get { return absoluteAperture; }
            set {
                absoluteAperture = value;
                NotifyPropertyChanged("AbsoluteAperture");
            }
        }
        private int relativeAperture;

        public int RelativeAperture
        {
            get { return relativeAperture; }
            set {
                relativeAperture = value;
                NotifyPropertyChanged("RelativeAperture");
            }
        }
        private double lowerBound;

        public double LowerBound
        {
            get { return lowerBound; }
            set {
                lowerBound = value;
                NotifyPropertyChanged("LowerBound");
            }
        }
        private double upperBound;

        public double UpperBound
        {
            get { return upperBound; }
            set {
                upperBound = value;
                NotifyPropertyChanged("UpperBound");
            }
        }
        /// <summary>
        /// The arguments map one to one onto the properties in declaration order, and each setter
        /// notifies.
        /// </summary>
        public ServerSporadical60870(int absoluteAperture, int relativeAperture, double lowerBound, double upperBound)
        {
            AbsoluteAperture = absoluteAperture;
            RelativeAperture = relativeAperture;
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }
    }
    /// <summary>
    /// One group row. The string properties hold the entries picked from the matching lists, but
    /// the setters never check membership, so any string, including null, is kept.
    /// </summary>
    public class Server60870Table : Notifier
    {
        private string nameGroup;
        public string NameGroup
        {
            get { return nameGroup; }
            set { nameGroup = value; NotifyPropertyChanged("NameGroup"); }
        }

        /// <summary>
        /// Each array is created per row and returned by reference. Every list except TypeDataList
        /// begins with "-".
        /// </summary>
        private string[] typeDataList = new string[] { "ТС: M_SP", "ТИ: M_ME", "ТИ: M_IT" };

        public string[] TypeDataList
        {
            get { return typeDataList; }
        }
        private string typeData;
        public string TypeData
        {
            get { return typeData; }
            set { typeData = value; NotifyPropertyChanged("TypeData"); }

        }
        /// <summary>
        /// Each entry is a number before the colon and a type name after it. The text is stored
        /// whole, so consumers must split it themselves.
        /// </summary>
        private string[] cycleCOT1List = new string[] { "-", "13:M_ME_NC_1" };
        public string[] CycleCOT1List
        {
            get { return cycleCOT1List; }
        }
        private string cycleCOT1;
        public string CycleCOT1
        {
            get { return cycleCOT1; }
            set { cycleCOT1 = value; NotifyPropertyChanged("CycleCOT1"); }

        }
        /// <summary>
        /// Has the same three choices after "-" as the lists for CommonAskCOT20 and
        /// AskCounterCOT37, but each of those lists is a separate array.
        /// </summary>
        private string[] backgroundScanCOT2List = new string[] { "-", "13:M_ME_NC_1", "1:M_SP_NA_1", "15:M_IT_NA_1" };
        public string[] BackgroundScanCOT2List
        {
            get { return backgroundScanCOT2List; }
        }
        private string backgroundScanCOT2;
        public string BackgroundScanCOT2
        {
            get { return backgroundScanCOT2; }
            set { backgroundScanCOT2 = value; NotifyPropertyChanged("BackgroundScanCOT2"); }
        }
        /// <summary>
        /// Offers type names that appear in none of the other lists.
        /// </summary>
        private string[] sporadicalCOT3List = new string[] { "-", "30:M_SP_TB_1", "36:M_ME_TF_1" };
        public string[] SporadicalCOT3List
        {
            get { return sporadicalCOT3List; }
        }
        private string sporadicalCOT3;
        public string SporadicalCOT3
        {
            get { return sporadicalCOT3; }
            set { sporadicalCOT3 = value; NotifyPropertyChanged("SporadicalCOT3"); }

        }
        private string[] commonAskCOT20List = new string[] { "-", "13:M_ME_NC_1", "1:M_SP_NA_1", "15:M_IT_NA_1" };
        public string[] CommonAskCOT20List
        {
            get { return commonAskCOT20List; }
        }
        private string commonAskCOT20;
        public string CommonAskCOT20
        {
            get { return commonAskCOT20; }
            set { commonAskCOT20 = value; NotifyPropertyChanged("CommonAskCOT20"); }

        }
        private string[] askCounterCOT37List = new string[] { "-", "13:M_ME_NC_1", "1:M_SP_NA_1", "15:M_IT_NA_1" };
        public string[] AskCounterCOT37List
        {
            get { return askCounterCOT37List; }
        }
        private string askCounterCOT37;
        public string AskCounterCOT37
        {
            get { return askCounterCOT37; }
            set { askCounterCOT37 = value; NotifyPropertyChanged("AskCounterCOT37"); }

        }
        /// <summary>
        /// Plain ints with no unit and no lower bound, so zero and negative periods are stored.
        /// </summary>
        private int periodCycle;
        public int PeriodCycle
        {
            get { return periodCycle; }
            set { periodCycle = value; NotifyPropertyChanged("PeriodCycle"); }
        }
        private int periodBackground;
        public int PeriodBackground
        {
            get { return periodBackground; }
            set { periodBackground = value; NotifyPropertyChanged("PeriodBackground"); }
        }
        /// <summary>
        /// The nested object is replaced as a whole. Edits to its own fields notify on that object,
        /// not on this row.
        /// </summary>
        private ServerScaling60870 serverScaling60870;
        public ServerScaling60870 ServerScaling60870 {
            get { return serverScaling60870; }
            set { serverScaling60870 = value; NotifyPropertyChanged("ServerScaling60870"); }

        }
        private ServerSporadical60870 serverSporadical60870;
        public ServerSporadical60870 ServerSporadical60870
        {
            get { return serverSporadical60870; }
            set { serverSporadical60870 = value; NotifyPropertyChanged("ServerSporadical60870"); }
        }

        /// <summary>
        /// Positional arguments must follow this order: periodBackground comes before periodCycle,
        /// and the sporadical object comes before the scaling object. For example, passing 60 and
        /// then 5 in those two slots sets PeriodBackground to 60 and PeriodCycle to 5. Null nested
        /// objects are accepted.
        /// </summary>
        public Server60870Table(string nameGroup, string typeData, string cycleCOT1, string backgroundScanCOT2, string sporadicalCOT3, string commonAskCOT20, string askCounterCOT37,
            int periodBackground, int periodCycle, ServerSporadical60870 serverSporadical60870, ServerScaling60870 serverScaling60870)
        {
            NameGroup = nameGroup;
            TypeData = typeData;
            CycleCOT1 = cycleCOT1;
            BackgroundScanCOT2 = backgroundScanCOT2;
            SporadicalCOT3 = sporadicalCOT3;
            CommonAskCOT20 = commonAskCOT20;
            AskCounterCOT37 = askCounterCOT37;
            // The nested objects are set before the periods; the order only affects the sequence
            // of notifications.
            ServerSporadical60870 = serverSporadical60870;
            ServerScaling60870 = serverScaling60870;
            PeriodCycle = periodCycle;
            PeriodBackground = periodBackground;
        }
    }
}
