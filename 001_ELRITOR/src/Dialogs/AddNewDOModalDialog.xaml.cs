/*
 * Backs a modal WPF dialog that adds one data object, or a numbered run of them, to a logical node
 * by cloning a chosen template DO. ShowAddNewDOModalDialog builds the dialog, sets an
 * AddNewDOViewModel as its DataContext and blocks until the dialog closes. The view model offers
 * the template node's non-mandatory DOs, checks the name and looks for name clashes before adding
 * anything, then re-sorts the node's children. The dialog closes with true only when
 * AddNewDOInSelectedLN succeeds; on failure it stays open and ErrorText holds the reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ELRITOR.Model;
using ELRITOR.Model.CidParse.Nodes;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AddNewDOModalDialog.xaml
    /// </summary>
    public partial class AddNewDOModalDialog : Window
    {
        public AddNewDOModalDialog()
        {
            InitializeComponent();
        }

        public AddNewDOViewModel AddNewDOViewModel { get; set; }

        public static bool ShowAddNewDOModalDialog(NodeLN currentNodeLN, NodeLN templateLN, CidNodeTemplates cidNodeTemplates)
        {
            AddNewDOModalDialog addNewLNGroupModalDialog = new AddNewDOModalDialog
            {
                AddNewDOViewModel = new AddNewDOViewModel(currentNodeLN, templateLN, cidNodeTemplates)
            };

            addNewLNGroupModalDialog.DataContext = addNewLNGroupModalDialog.AddNewDOViewModel;

            addNewLNGroupModalDialog.Owner = Application.Current.MainWindow;
            addNewLNGroupModalDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The ?? false turns a null dialog result into false, so callers get a plain success
            // flag.
            return addNewLNGroupModalDialog.ShowDialog() ?? false;
        }

        private void CloseBttnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return false.
            DialogResult = false;
        }

        private void AddNewDONode_Click(object sender, RoutedEventArgs e)
        {
            // On failure the dialog is left open so the user can correct the input, with ErrorText
            // already set by the view model.
            if (AddNewDOViewModel.AddNewDOInSelectedLN())
            {
                DialogResult = true;
            }
        }
    }

    public class AddNewDOViewModel : Notifier
    {
        /// <summary>
        /// Source of the clones, so each added DO is a fresh copy of the selected template rather
        /// than the template itself.
        /// </summary>
        public CidNodeTemplates cidNodeTemplates;

        private string doName = "";
        private NodeDO selectedTypeNodeDO;
        private int count = 1;
        private string type = "";
        private bool isNeedMoreInstances;
        private int startInstances;
        private string errorText = "";

        public AddNewDOViewModel(NodeLN currentNodeLN, NodeLN templateLN, CidNodeTemplates cidNodeTemplates)
        {
            CurrentNodeLN = currentNodeLN;
            TemplateLN = templateLN;
            this.cidNodeTemplates = cidNodeTemplates;
        }

        public NodeDO SelectedTypeNodeDO
        {
            get { return selectedTypeNodeDO; }
            // Choosing a type fills DoName with that type's name, which the user can keep or edit
            // before adding.
            set { selectedTypeNodeDO = value; DoName = selectedTypeNodeDO.Name; NotifyPropertyChanged("SelectedTypeNodeDO"); NotifyPropertyChanged("DoName"); }
        }

        public NodeLN CurrentNodeLN { get; set; }
        public NodeLN TemplateLN { get; set; }

        public List<NodeDO> ListNodeDO
        {
            get
            {
                // Lists only the template LN's optional DOs, and builds a new list on every read.
                return TemplateLN.ChildNodes.OfType<NodeDO>().Where(r => r.IsMandatory == false).ToList();
            }
        }

        public bool IsNeedMoreInstances
        {
            get { return isNeedMoreInstances; }
            set { isNeedMoreInstances = value; NotifyPropertyChanged("IsNeedMoreInstances"); }
        }

        public string DoName
        {
            get { return doName; }
            set { doName = value; NotifyPropertyChanged("DoName"); }
        }

        public int Count
        {
            get { return count; }
            set { count = value; NotifyPropertyChanged("Count"); }
        }

        public string Type
        {
            get { return type; }
            set { type = value; NotifyPropertyChanged("Type"); }
        }

        public int StartInstances
        {
            get { return startInstances; }
            set { startInstances = value; NotifyPropertyChanged("StartInstances"); }
        }

        public string ErrorText
        {
            get { return errorText; }
            set { errorText = value; NotifyPropertyChanged("ErrorText"); }
        }

        /// <summary>
        /// Checks run in order (type chosen, name non-empty, first character a letter, no name
        /// clash) and the first failure sets ErrorText and returns false with nothing added to
        /// CurrentNodeLN.
        /// </summary>
        public bool AddNewDOInSelectedLN()
        {
            if(SelectedTypeNodeDO == null)
            {
                ErrorText = "Пожалуйста, выберите тип DO";
                return false;
            }

            if (string.IsNullOrEmpty(DoName))
            {
                ErrorText = "Пожалуйста, введите имя DO";
                return false;
            }

            if (DoName.Length > 0)
            {
                // The first character must be a letter, so "1Ind" and "_Ind" fail while "Ind"
                // passes.
                if (Char.IsDigit(DoName[0]) || !Char.IsLetter(DoName[0]))
                {
                    ErrorText = "Имя DO не может начинаться с цифры или специального символа";
                    return false;
                }
            }

            if (IsNeedMoreInstances)
            {
                // Numbered mode names each instance DoName plus an index from StartInstances to
                // StartInstances + Count - 1; DoName "Ind", StartInstances 1 and Count 3 give
                // Ind1, Ind2 and Ind3.
                List<string> duplicates = new List<string>();
                bool isFind = false;
                // Every generated name is checked before any node is added, so one clash blocks
                // the whole batch and all clashes are listed together. If Count is zero or
                // negative, neither loop runs and the method returns true without adding a node.
                for (int i = StartInstances; i < StartInstances + Count; i++)
                {
                    string generatedName = $"{DoName}{i}";
                    if (CurrentNodeLN.ChildNodes.OfType<NodeDO>().FirstOrDefault(r => r.Name == generatedName) != null)
                    {
                        isFind = true;
                        duplicates.Add(generatedName);
                    }
                }

                if (isFind)
                {
                    string duplicatesText = "Найдены дупликаты - " + string.Join(", ", duplicates) + ".";
                    ErrorText = duplicatesText;
                    return false;
                }

                for (int i = StartInstances; i < StartInstances + Count; i++)
                {
                    // Each instance gets its own clone, renamed and given CurrentNodeLN as parent
                    // before it is appended.
                    NodeDO nodeDO = cidNodeTemplates.CloneNodeDO(SelectedTypeNodeDO);
                    nodeDO.Name = $"{DoName}{i}";
                    nodeDO.Parent = CurrentNodeLN;
                    CurrentNodeLN.ChildNodes.Add(nodeDO);
                }

                // Sorting runs once after the whole batch instead of after each insert.
                SortChildNodes(CurrentNodeLN);
            }
            else
            {
                // Without numbering, the bare DoName must not match any existing DO under this
                // node.
                if (CurrentNodeLN.ChildNodes.OfType<NodeDO>().FirstOrDefault(r => r.Name == DoName) != null)
                {
                    ErrorText = "Найдены дупликаты - " + DoName;
                    return false;
                }

                NodeDO nodeDO = cidNodeTemplates.CloneNodeDO(SelectedTypeNodeDO);
                nodeDO.Name = DoName ?? "";
                nodeDO.Parent = CurrentNodeLN;
                CurrentNodeLN.ChildNodes.Add(nodeDO);
                SortChildNodes(CurrentNodeLN);
            }

            return true;
        }

        /// <summary>
        /// Для сортировки Child Node
        /// </summary>
        /// <param name="currentNodeLN"></param>
        private void SortChildNodes(NodeLN currentNodeLN)
        {
            // Orders every child, not only DOs, by (prefix, trailing number), so Ind2 comes before
            // Ind10. ToList fixes the order before Clear empties the source collection.
            var sorted = currentNodeLN.ChildNodes
                .OrderBy(n => ParseNameWithIndex(n.Name))
                .ToList(); // Для предотвращения ленивости.

            // The existing collection is emptied and refilled instead of being replaced, so
            // anything holding a reference to ChildNodes sees the new order.
            currentNodeLN.ChildNodes.Clear();
            foreach (var item in sorted)
            {
                currentNodeLN.ChildNodes.Add(item);
            }
        }

        /// <summary>
        /// Для сортировки Child Node
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private Tuple<string, int> ParseNameWithIndex(string name)
        {
            // Steps back from the end over trailing digits, leaving i at the first digit of the
            // numeric suffix, or at name.Length when there is none.
            int i = name.Length;
            while (i > 0 && char.IsDigit(name[i - 1]))
                i--;

            string prefix = name.Substring(0, i);
            string numberPart = name.Substring(i);

            // "Ind10" gives ("Ind", 10), "Ind" gives ("Ind", 0) and "123" gives ("", 123). A
            // suffix too large for int fails TryParse and leaves number at 0.
            int number = 0;
            if (!string.IsNullOrEmpty(numberPart))
                int.TryParse(numberPart, out number);

            // Tuple comparison orders by prefix first and only then by number.
            return new Tuple<string, int>(prefix, number);
        }
    }

    /// <summary>
    /// Notifying holder for a prefix, start index, count to add and node name. Each setter raises a
    /// change notification under its own property name.
    /// </summary>
    public class InfoLogicalNodes : Notifier
    {
        private string prefix;
        private int startIndex;
        private string nameLogicalNode;
        private int countForAdd = 1;

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; NotifyPropertyChanged("Prefix"); }
        }
        public int StartIndex
        {
            get { return startIndex; }
            set { startIndex = value; NotifyPropertyChanged("StartIndex"); }
        }
        public int CountForAdd
        {
            get { return countForAdd; }
            set { countForAdd = value; NotifyPropertyChanged("CountForAdd"); }
        }
        public string NameLogicalNode
        {
            get { return nameLogicalNode; }
            set { nameLogicalNode = value; NotifyPropertyChanged("NameLogicalNode"); }
        }

    }
}
