using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Логический узел LLN0 с наборами данных, отчётами, блоками GOOSE и подписками устройства.
    /// Дочерние узлы - объекты данных NodeDO.
    /// </summary>
    public class NodeLN0 : NodeBase
    {
        public NodeLN0(string name) : base(name)
        {
        }

        public string Prefix { get; set; }

        public string lnClass { get; set; }

        /// <summary>
        /// У LLN0 номера экземпляра нет (пустая строка)
        /// </summary>
        public string Inst { get; set; }

        /// <summary>
        /// Идентификатор типа LNodeType
        /// </summary>
        public string TypeId { get; set; }

        public ObservableCollection<DataSet> DataSet { get; set; } = new ObservableCollection<DataSet>();

        public ObservableCollection<ReportControl> ReportControl { get; set; } = new ObservableCollection<ReportControl>();

        public ObservableCollection<GooseConrolBlock> GSEControl { get; set; } = new ObservableCollection<GooseConrolBlock>();

        public XmlElement[] DOI { get; set; }

        public Inputs Inputs { get; set; }

        public bool IsNameIsExist(string name) => DataSet.Any(r => r.Name == name);

        /// <summary>
        /// Блоки управления GOOSE в виде SCL, с текущими полями блоков
        /// </summary>
        public List<GSEControl> GetGSEControlList()
        {
            return GSEControl.Select(r =>
            {
                r.UpdateData();
                return r.GSEControlSCL;
            }).ToList();
        }

        /// <summary>
        /// Адреса публикации GOOSE в виде SCL, с inst логического устройства этого узла
        /// </summary>
        public List<GSE> GetGSEList()
        {
            return GSEControl.Select(r =>
            {
                r.UpdateData();
                r.GSESCL.LdInst = Parent?.Name;
                return r.GSESCL;
            }).ToList();
        }
    }
}
