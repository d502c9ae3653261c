/*
 * Holds the editable settings of telemetry server groups for IEC 60870-5 transmission. Server60870
 * gives a name to a collection of Server60870Table rows. Each row picks a data type and, for each
 * cause of transmission, an information object type from fixed option lists. Each row also holds
 * two periods, one ServerScaling60870 and one ServerSporadical60870. Every setter stores its value
 * as given and reports the property name through NotifyPropertyChanged. Constructors assign
 * through the properties, so notifications also fire while an object is being built. No class
 * checks chosen values against the option lists or checks numeric ranges.
 */
using System.Collections.ObjectModel;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Replacing the Server60870Table collection raises a notification from this class. Adding or
    /// removing rows is reported by the ObservableCollection itself.
    /// </summary>
    public class Server60870: Notifier
    {
        private string name;
        private ObservableCollection<Server60870Table> server60870Table;

        public string Name
        {
            get => name;
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }
        public ObservableCollection<Server60870Table> Server60870Table
        {
            get => server60870Table;
            set
            {
                server60870Table = value;
                NotifyPropertyChanged("Server60870Table");
            }
        }
        public Server60870(string name, ObservableCollection<Server60870Table> server60870Table)
        {
            this.Name = name;
            this.Server60870Table = server60870Table;
        }
    }
    /// <summary>
    /// Scaling settings of a group: a lower limit, an upper limit and a coefficient, all whole
    /// numbers stored exactly as passed, with no check that LimitDown is below LimitUp.
    /// </summary>
    public class ServerScaling60870 : Notifier
    {
        private int limitDown;
        private int limitUp;
        private int scaleCoef;

        public int LimitDown
        {
            get => limitDown;
            set
            {
                limitDown = value;
                NotifyPropertyChanged("LimitDown");
            }
        }
        public int LimitUp
        {
            get => limitUp;
            set
            {
                limitUp = value;
                NotifyPropertyChanged("LimitUp");
            }
        }
        public int ScaleCoef
        {
            get => scaleCoef;
            set
            {
                scaleCoef = value;
                NotifyPropertyChanged("ScaleCoef");
            }
        }
        public ServerScaling60870(int limitDown, int limitUp, int scaleCoef)
        {
            this.LimitDown = limitDown;
            this.LimitUp = limitUp;
            this.ScaleCoef = scaleCoef;
        }
    }
    /// <summary>
    /// Sporadic transmission thresholds: absolute and relative apertures as integers, and lower and
    /// upper bounds as doubles. Each is stored independently, with no check between them.
    /// </summary>
    public class ServerSporadical60870 : Notifier
    {
        private int absoluteAperture;
        private int relativeAperture;
        private double lowerBound;
        private double upperBound;

        public int AbsoluteAperture
        {
            get => absoluteAperture;
            set
            {
                absoluteAperture = value;
                NotifyPropertyChanged("AbsoluteAperture");
            }
        }
        public int RelativeAperture
        {
            get => relativeAperture;
            set
            {
                relativeAperture = value;
                NotifyPropertyChanged("RelativeAperture");
            }
        }
        public double LowerBound
        {
            get => lowerBound;
            set
            {
                lowerBound = value;
                NotifyPropertyChanged("LowerBound");
            }
        }
        public double UpperBound
        {
            get => upperBound;
            set
            {
                upperBound = value;
                NotifyPropertyChanged("UpperBound");
            }
        }
        public ServerSporadical60870(int absoluteAperture, int relativeAperture, double lowerBound, double upperBound)
        {
            this.AbsoluteAperture = absoluteAperture;
            this.RelativeAperture = relativeAperture;
            this.LowerBound = lowerBound;
            this.UpperBound = upperBound;
        }
    }

    public class Server60870Table : Notifier
    {
        /// <summary>
        /// These are the choices for TypeData. In the cause lists below, each entry pairs a numeric
        /// type identifier with an IEC 60870-5 type name, and every list starts with "-".
        /// </summary>
        private readonly string[] typeDataList = new string[] { "ТС: M_SP", "ТИ: M_ME", "ТИ: M_IT" };
        private readonly string[] cycleCOT1List = new string[] { "-", "13:M_ME_NC_1" };
        /// <summary>
        /// The three lists after this one hold the same entries but are separate arrays, so editing
        /// one leaves the others unchanged.
        /// </summary>
        private readonly string[] backgroundScanCOT2List = new string[] { "-", "13:M_ME_NC_1", "1:M_SP_NA_1", "15:M_IT_NA_1" };
        private readonly string[] sporadicalCOT3List = new string[] { "-", "30:M_SP_TB_1", "36:M_ME_TF_1" };
        private readonly string[] commonAskCOT20List = new string[] { "-", "13:M_ME_NC_1", "1:M_SP_NA_1", "15:M_IT_NA_1" };
        private readonly string[] askCounterCOT37List = new string[] { "-", "13:M_ME_NC_1", "1:M_SP_NA_1", "15:M_IT_NA_1" };

        private string nameGroup;
        private string typeData;
        private string cycleCOT1;
        private string backgroundScanCOT2;
        private string sporadicalCOT3;
        private string commonAskCOT20;
        private string askCounterCOT37;
        private int periodCycle;
        private int periodBackground;
        private ServerScaling60870 serverScaling60870;
        private ServerSporadical60870 serverSporadical60870;

        public string NameGroup { get => nameGroup; set { nameGroup = value; NotifyPropertyChanged("NameGroup"); } }
        /// <summary>
        /// The getters return the readonly array itself, which blocks reassignment but not changes
        /// to its elements through the returned reference.
        /// </summary>
        public string[] TypeDataList { get => typeDataList; }
        /// <summary>
        /// Selected values are plain strings and need not be entries of the matching list.
        /// </summary>
        public string TypeData { get => typeData; set { typeData = value; NotifyPropertyChanged("TypeData"); } }
        public string[] CycleCOT1List { get => cycleCOT1List; }
        public string CycleCOT1 { get => cycleCOT1; set { cycleCOT1 = value; NotifyPropertyChanged("CycleCOT1"); } }
        public string[] BackgroundScanCOT2List { get => backgroundScanCOT2List; } //в ответ на генерал опрос (фоновый опрос)
        public string BackgroundScanCOT2 { get => backgroundScanCOT2; set { backgroundScanCOT2 = value; NotifyPropertyChanged("BackgroundScanCOT2"); } }
        public string[] SporadicalCOT3List { get => sporadicalCOT3List; } //Спорадика
        public string SporadicalCOT3 { get => sporadicalCOT3; set { sporadicalCOT3 = value; NotifyPropertyChanged("SporadicalCOT3"); } }
        public string[] CommonAskCOT20List { get => commonAskCOT20List; } //команда запроса текущих значений группы (общий опрос)
        public string CommonAskCOT20 { get => commonAskCOT20; set { commonAskCOT20 = value; NotifyPropertyChanged("CommonAskCOT20"); } }
        public string[] AskCounterCOT37List { get => askCounterCOT37List; } //команда запроса счетчика (точность данных с точностью до единицы за период), маска за период
        public string AskCounterCOT37 { get => askCounterCOT37; set { askCounterCOT37 = value; NotifyPropertyChanged("AskCounterCOT37"); } }

        /// <summary>
        /// Both periods are plain ints with no range check, so zero or negative values are kept.
        /// </summary>
        public int PeriodCycle { get => periodCycle; set { periodCycle = value; NotifyPropertyChanged("PeriodCycle"); } }
        public int PeriodBackground { get => periodBackground; set { periodBackground = value; NotifyPropertyChanged("PeriodBackground"); } }

        /// <summary>
        /// Stores a reference to the object passed in, so rows built with the same instance share
        /// it and see each other's edits.
        /// </summary>
        public ServerScaling60870 ServerScaling60870 { get => serverScaling60870; set { serverScaling60870 = value; NotifyPropertyChanged("ServerScaling60870"); } }
        public ServerSporadical60870 ServerSporadical60870 { get => serverSporadical60870; set { serverSporadical60870 = value; NotifyPropertyChanged("ServerSporadical60870"); } }

        /// <summary>
        /// Arguments are positional, and periodBackground comes before periodCycle, the reverse of
        /// the property order. Swapping them at a call site would quietly exchange the two periods.
        /// </summary>
        public Server60870Table(string nameGroup, string typeData, string cycleCOT1, string backgroundScanCOT2, string sporadicalCOT3,
            string commonAskCOT20, string askCounterCOT37, int periodBackground,int periodCycle, ServerSporadical60870 serverSporadical60870, ServerScaling60870 serverScaling60870)
        {
            this.NameGroup = nameGroup;
            this.TypeData = typeData;
            this.CycleCOT1 = cycleCOT1;
            this.BackgroundScanCOT2 = backgroundScanCOT2;
            this.SporadicalCOT3 = sporadicalCOT3;
            this.CommonAskCOT20 = commonAskCOT20;
            this.AskCounterCOT37 = askCounterCOT37;
            // Each property is set exactly once, so the assignment order only changes the order in
            // which notifications fire.
            this.ServerSporadical60870 = serverSporadical60870;
            this.ServerScaling60870 = serverScaling60870;
            this.PeriodCycle = periodCycle;
            this.PeriodBackground = periodBackground;
        }
    }
}
