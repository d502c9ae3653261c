using ELRITOR.Control;

namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Атрибут данных (DA, BDA) или вложенный объект (SDO) с привязкой к сигналу устройства
    /// </summary>
    public class NodeData : NodeBase
    {
        private byte bitSignal;
        private bool manualValue;
        private byte dbposState;
        private byte parameter_1;
        private CardDataElementsInfo cardDataInfo;

        public NodeData(string name) : base(name)
        {
        }

        /// <summary>
        /// Тип DAType, EnumType или DOType (для SDO)
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Базовый тип атрибута (bType): BOOLEAN, FLOAT32, Enum, Dbpos, Struct...
        /// </summary>
        public string BType { get; set; }

        public string CDC { get; set; }

        public bool Dchg { get; set; }

        public bool Dupd { get; set; }

        public bool Qchg { get; set; }

        public bool IsSDO { get; set; }

        /// <summary>
        /// Условия отчёта атрибута: dchg 1, qchg 2, dupd 4
        /// </summary>
        public int Triggers => (Dchg ? 1 : 0) | (Qchg ? 2 : 0) | (Dupd ? 4 : 0);

        /// <summary>
        /// Источник значения: 0 - нет, 1 - ручное значение (для ctlVal, f, actVal - сигнал), 2 - сигнал
        /// </summary>
        public byte BitSignal
        {
            get { return bitSignal; }
            set { bitSignal = value; NotifyPropertyChanged("BitSignal"); }
        }

        public bool ManualValue
        {
            get { return manualValue; }
            set { manualValue = value; NotifyPropertyChanged("ManualValue"); }
        }

        /// <summary>
        /// Ручное значение двухпозиционного положения (Dbpos)
        /// </summary>
        public byte DbposState
        {
            get { return dbposState; }
            set { dbposState = value; NotifyPropertyChanged("DbposState"); }
        }

        public byte Parameter_1
        {
            get { return parameter_1; }
            set { parameter_1 = value; NotifyPropertyChanged("Parameter_1"); }
        }

        /// <summary>
        /// Привязанный сигнал устройства
        /// </summary>
        public CardDataElementsInfo CardDataInfo
        {
            get { return cardDataInfo; }
            set { cardDataInfo = value; NotifyPropertyChanged("CardDataInfo"); }
        }
    }
}
