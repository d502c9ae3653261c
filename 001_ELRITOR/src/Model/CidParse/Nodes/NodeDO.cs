namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Объект данных (DO) логического узла; дочерние узлы - атрибуты и SDO (NodeData)
    /// </summary>
    public class NodeDO : NodeBase
    {
        private bool isNeedToFile;

        public NodeDO(string name) : base(name)
        {
        }

        /// <summary>
        /// Класс общих данных (cdc) типа DOType
        /// </summary>
        public string CDC { get; set; }

        /// <summary>
        /// Идентификатор типа DOType
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Тип DOType из описания DO
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Обязательный для класса логического узла объект
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Объект записывается в CID файл
        /// </summary>
        public bool IsNeedToFile
        {
            get { return isNeedToFile; }
            set { isNeedToFile = value; NotifyPropertyChanged("IsNeedToFile"); }
        }
    }
}
