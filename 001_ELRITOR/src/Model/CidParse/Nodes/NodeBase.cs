using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Узел дерева сервера МЭК 61850 (логическое устройство, логический узел, DO или атрибут).
    /// Отметка узла переходит на все дочерние узлы. Снятие отметки с дочернего узла снимает её и с
    /// отмеченного родителя, а отметка дочернего узла родителя не меняет: отмеченный узел входит в
    /// набор данных целиком, у неотмеченного входят отмеченные дочерние узлы.
    /// </summary>
    public class NodeBase : Notifier
    {
        private string name;
        private string desc;
        private bool? isChecked = false;
        private bool isExpanded;
        private bool isEnabled = true;
        private Brush brushBack = Brushes.Black;

        public NodeBase(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }

        public string Desc
        {
            get { return desc; }
            set { desc = value; NotifyPropertyChanged("Desc"); }
        }

        public NodeBase Parent { get; set; }

        public ObservableCollection<NodeBase> ChildNodes { get; } = new ObservableCollection<NodeBase>();

        /// <summary>
        /// The prefix with the first number, counting up from the number of children, that no child
        /// is named: with LogicalDevice0 and LogicalDevice2 left, "LogicalDevice" gives LogicalDevice3.
        /// </summary>
        public string GetFreeChildName(string prefix)
        {
            int index = ChildNodes.Count;
            while (ChildNodes.Any(r => r.Name == prefix + index))
                index++;
            return prefix + index;
        }

        /// <summary>
        /// Функциональная связь (FC) атрибута в SCL: ST, MX, CF, CO...
        /// </summary>
        public string FCSCL { get; set; }

        /// <summary>
        /// Вызывается при смене отметки узла: новое значение и сам узел
        /// </summary>
        public event Action<bool, NodeBase> UpdateDataSet;

        public bool? IsChecked
        {
            get { return isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; NotifyPropertyChanged("IsExpanded"); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; NotifyPropertyChanged("IsEnabled"); }
        }

        /// <summary>
        /// Цвет подсветки узла в дереве
        /// </summary>
        public Brush BrushBack
        {
            get { return brushBack; }
            set { brushBack = value; NotifyPropertyChanged("BrushBack"); }
        }

        public void AddChildNode(NodeBase node)
        {
            node.Parent = this;
            ChildNodes.Add(node);
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            bool changed = isChecked != value;
            isChecked = value;
            if (updateChildren && value.HasValue)
            {
                foreach (NodeBase child in ChildNodes)
                {
                    child.SetIsChecked(value, true, false);
                }
            }
            if (updateParent)
            {
                Parent?.UpdateCheckFromChildren();
            }
            if (changed)
            {
                NotifyPropertyChanged("IsChecked");
                UpdateDataSet?.Invoke(value == true, this);
            }
        }

        private void UpdateCheckFromChildren()
        {
            if (isChecked == true && ChildNodes.Any(r => r.IsChecked != true))
            {
                isChecked = false;
                NotifyPropertyChanged("IsChecked");
                Parent?.UpdateCheckFromChildren();
            }
        }
    }
}
