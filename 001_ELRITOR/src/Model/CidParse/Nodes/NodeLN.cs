/*
 * Holds a logical node's prefix, class and instance number beside its tree name. Each value is
 * stored in one field and can be reached under two names. Changing any of them leaves Name as the
 * constructor set it.
 */
namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Логический узел (LN); имя узла - Prefix + LnClass + Inst, например GGIO1.
    /// Дочерние узлы - объекты данных NodeDO.
    /// </summary>
    public class NodeLN : NodeBase
    {
        private string prefixValue;
        private string lnClassValue;
        private int instValue;

        public NodeLN(string name) : base(name)
        {
        }

        public string Prefix
        {
            get { return prefixValue; }
            set { prefixValue = value; NotifyPropertyChanged("Prefix"); }
        }

        /// <summary>
        /// A set here goes through Prefix, so bindings are told that "Prefix" changed, never
        /// "prefix".
        /// </summary>
        public string prefix
        {
            get { return Prefix; }
            set { Prefix = value; }
        }

        public string LnClass
        {
            get { return lnClassValue; }
            set { lnClassValue = value; NotifyPropertyChanged("LnClass"); }
        }

        public string lnClass
        {
            get { return LnClass; }
            set { LnClass = value; }
        }

        /// <summary>
        /// Номер экземпляра
        /// </summary>
        public int Inst
        {
            get { return instValue; }
            set { instValue = value; NotifyPropertyChanged("Inst"); }
        }

        /// <summary>
        /// Like prefix and lnClass, this shares its field with the PascalCase property, so either
        /// name reads and writes the same instance number.
        /// </summary>
        public int inst
        {
            get { return Inst; }
            set { Inst = value; }
        }

        /// <summary>
        /// Идентификатор типа LNodeType
        /// </summary>
        public string TypeId { get; set; }
    }
}
