/*
 * Modal dialog that collects a name, start index and count for a batch of new nodes and checks the
 * batch against the nodes already there. ShowAddNewNode and ShowAddNewDONode each set only one of
 * NodeLD or NodeDO, make the window its own DataContext and return the edited InfoLogicalNodes, or
 * null when cancelled. On Add, the logical-node path only checks for name clashes and leaves
 * creating the nodes to the caller. The data-object path clones NodeDO into its parent LN once per
 * index, then re-sorts the parent's children by name and numeric suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ELRITOR.Model;
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.CidParse.Nodes;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AddNewLogicalModalDialog.xaml
    /// </summary>
    public partial class AddNewLogicalModalDialog : Window
    {
        private bool result;

        public DeviceModel model { get { return DeviceModel.GetInstans(); } }

        public AddNewLogicalModalDialog()
        {
            InitializeComponent();
        }
        public InfoLogicalNodes InfoLogicalNodes { get; set; }
        public NodeLD NodeLD { get; set; }
        public NodeDO NodeDO { get; set; }
        /// <summary>
        /// Set only by ShowAddNewDONode; the NodeDO branch of ButtonClickAdd uses it to clone the
        /// template node.
        /// </summary>
        private CidNodeTemplates _cidNodeTemplates { get; set; }

        public static InfoLogicalNodes ShowAddNewNode(string nameNode, NodeLD nodeLD)
        {
            var addNewGooseModalDialog = new AddNewLogicalModalDialog();
            addNewGooseModalDialog.InfoLogicalNodes = new InfoLogicalNodes();
            addNewGooseModalDialog.InfoLogicalNodes.NameLogicalNode = nameNode;
            addNewGooseModalDialog.Owner = Application.Current.MainWindow;
            addNewGooseModalDialog.NodeLD = nodeLD;
            // The window is its own DataContext, so the XAML bindings edit InfoLogicalNodes in
            // place and the factory can return that same object.
            addNewGooseModalDialog.DataContext = addNewGooseModalDialog;
            // ShowDialog yields true only when ButtonClickAdd sets DialogResult = true; otherwise
            // the caller gets null.
            if ((bool)addNewGooseModalDialog.ShowDialog())
                return addNewGooseModalDialog.InfoLogicalNodes;

            return null;
        }

        public static InfoLogicalNodes ShowAddNewDONode(string nameNode, NodeDO nodeDO, CidNodeTemplates cidNodeTemplates)
        {
            var addNewGooseModalDialog = new AddNewLogicalModalDialog();
            addNewGooseModalDialog.InfoLogicalNodes = new InfoLogicalNodes();
            addNewGooseModalDialog.InfoLogicalNodes.NameLogicalNode = nameNode;
            addNewGooseModalDialog.Owner = Application.Current.MainWindow;
            addNewGooseModalDialog.NodeDO = nodeDO;
            addNewGooseModalDialog._cidNodeTemplates = cidNodeTemplates;
            addNewGooseModalDialog.DataContext = addNewGooseModalDialog;
            // The NodeDO branch builds names from NodeDO's own base name and never reads
            // InfoLogicalNodes.Prefix, so the prefix input is hidden.
            addNewGooseModalDialog.Prefix.Visibility = Visibility.Hidden;

            if ((bool)addNewGooseModalDialog.ShowDialog())
                return addNewGooseModalDialog.InfoLogicalNodes;

            return null;
        }


        private void CloseBttnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Обработчик кнопки добавления
        /// </summary>
        private void ButtonClickAdd(object sender, RoutedEventArgs e)
        {
            // Every name is checked before any node is added, so a batch is either added whole or
            // not at all.
            if (NodeDO != null)
            {
                var hasDuplicate = false;
                var duplicatesName = new List<string>();
                var parent = (NodeLN)NodeDO.Parent;
                // Example: NodeDO.Name "Ind3", StartIndex 1 and CountForAdd 2 give the candidate
                // names Ind1 and Ind2. A CountForAdd of zero or less skips both loops and still
                // closes with true.
                for (int i = InfoLogicalNodes.StartIndex; i < InfoLogicalNodes.StartIndex + InfoLogicalNodes.CountForAdd; i++)
                {
                    var baseName = ExtractBaseName(NodeDO.Name);
                    string NameNode = $"{baseName}{i}";
                    if (parent.ChildNodes.FirstOrDefault(r => r.Name == NameNode) != null)
                    {
                        hasDuplicate = true;
                        duplicatesName.Add(NameNode);
                    }

                }
                if (hasDuplicate)
                {
                    string error = "Найдены дупликаты - " + string.Join(", ", duplicatesName) + ".";
                    TextWarning.Text = error;
                    return;
                }
                // All indices passed the duplicate check, so each clone gets a distinct, unused
                // name.
                for (int i = InfoLogicalNodes.StartIndex; i < InfoLogicalNodes.StartIndex + InfoLogicalNodes.CountForAdd; i++)
                {

                    var newNode = _cidNodeTemplates.CloneNodeDO(NodeDO);
                    var baseName = ExtractBaseName(NodeDO.Name);
                    newNode.Name = $"{baseName}{i}";
                    newNode.Parent = parent;
                    parent.ChildNodes.Add(newNode);
                }
                // Clones are appended at the end, so the list is re-ordered to put them in place
                // beside their siblings.
                SortChildNodes(parent);

                DialogResult = true;

            }
            if (NodeLD != null)
            {
                var hasDuplicate = false;
                var duplicatesName = new List<string>();
                // Here the loop runs up to StartIndex + CountForAdd, the same range the caller
                // creates.
                for (int i = InfoLogicalNodes.StartIndex; i < InfoLogicalNodes.StartIndex + InfoLogicalNodes.CountForAdd; i++)
                {
                    // Names here are Prefix + NameLogicalNode + index; the caller builds the nodes
                    // from the returned InfoLogicalNodes.
                    string NameNode = InfoLogicalNodes.Prefix + InfoLogicalNodes.NameLogicalNode + i.ToString();
                    if (NodeLD.ChildNodes.FirstOrDefault(r => r.Name == NameNode) != null)
                    {
                        hasDuplicate = true;
                        duplicatesName.Add(NameNode);
                    }
                }
                if (hasDuplicate)
                {
                    var error = "Найдены дупликаты - ";
                    for (int i = 0; i < duplicatesName.Count - 1; i++)
                        error += duplicatesName[i] + ",";
                    error += duplicatesName[duplicatesName.Count - 1] + ".";
                    TextWarning.Text = error;
                    return;
                }

                DialogResult = true;

            }


        }
        /// <summary>
        /// Children are ordered by (text part, numeric suffix), so "Ind2" comes before "Ind10",
        /// which a plain string sort would put first.
        /// </summary>
        private void SortChildNodes(NodeLN currentNodeLN)
        {

            // Сортируем дочерние узлы без изменения объекта напрямую
            var sortedChildren = currentNodeLN.ChildNodes
                .OrderBy(n => ParseNameWithIndex(n.Name))  // Сортировка по разбору имени
                .ToList();

            // Удаляем все дочерние узлы из списка
            currentNodeLN.ChildNodes.Clear();

            // Добавляем их обратно в отсортированном порядке
            foreach (var child in sortedChildren)
            {
                currentNodeLN.ChildNodes.Add(child);
            }


        }
        /// <summary>
        /// Splits a trailing run of digits off the name: "Ind10" gives ("Ind", 10). A name without
        /// digits gets index 0. Digits too long for int make TryParse fail, which also leaves index
        /// 0.
        /// </summary>
        private Tuple<string, int> ParseNameWithIndex(string name)
        {
            int i = name.Length;
            // Идем с конца строки пока не находим цифровой индекс
            while (i > 0 && char.IsDigit(name[i - 1]))
            {
                i--;
            }

            string baseName = name.Substring(0, i); // Чисто текстовая часть
            string indexStr = name.Substring(i);    // Индекс
            int index = 0;

            // Преобразуем индексовую строку в число
            if (!string.IsNullOrEmpty(indexStr))
            {
                int.TryParse(indexStr, out index);
            }

            return new Tuple<string, int>(baseName, index);  // Возвращаем базовое имя и индекс
        }

        /// <summary>
        /// Strips the trailing digits: "Ind3" gives "Ind". A name made only of digits gives "",
        /// because i ends at -1.
        /// </summary>
        private string ExtractBaseName(string name)
        {
            int i = name.Length - 1;
            // Идем с конца строки пока не находим цифровой индекс
            while (i >= 0 && char.IsDigit(name[i]))
            {
                i--;
            }


            return name.Substring(0, i + 1);
        }
    }


}
