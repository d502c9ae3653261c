/*
 * One sheet of a device's scheme: its items (functional elements, graphical elements, probes and
 * connections), the selection, the editor mode of the canvas, the wire being drawn, the undo record
 * of the user's actions, and the XML form of the sheet. Items are saved in load order: entities,
 * then connections, then probes, because a connection finds its elements and a probe its
 * connection by Id while the sheet is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    internal class DiagramViewModel : INotifyPropertyChanged
    {
        public enum EditorMode
        {
            Selection,
            RectangleDrawing,
            TextDrawing,
            Paste
        }

        /// <summary>
        /// Ошибка в данных листа, например в данных буфера обмена.
        /// </summary>
        public class Exception : System.Exception
        {
            public Exception(string message) : base(message) { }
        }

        public const string XMLElementName = "Diagram";
        private const string IdAttributeName = "Id";
        private const string NumberAttributeName = "Number";
        private const string NameAttributeName = "Name";

        /// <summary>
        /// Step of the canvas grid, to which elements moved with alignment snap.
        /// </summary>
        private const double GridStep = 25;

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly List<DiagramActionUnit> undoActions = new List<DiagramActionUnit>();
        private DiagramActionUnit moveAction;
        private readonly Dictionary<Guid, Point> dragStartPositions = new Dictionary<Guid, Point>();
        private readonly HashSet<Guid> unfixedItems = new HashSet<Guid>();
        private List<DiagramItemViewModelBase> pasteList = new List<DiagramItemViewModelBase>();
        private bool isLoading;

        public DiagramViewModel(DeviceViewModel device)
        {
            Device = device;
            Items = new ObservableCollection<DiagramItemViewModelBase>();
            AddItemCommand = new DiagramCommand(item => AddItem((DiagramItemViewModelBase)item));
            ClearSelectionCommand = new DiagramCommand(_ => ClearSelection());
            SelectAllItemsCommand = new DiagramCommand(_ => { foreach (var item in Items) item.IsSelected = true; });
            RemoveSelectedItemsCommand = new DiagramCommand(_ => RemoveSelectedItems());
        }

        public DiagramViewModel(DeviceViewModel device, XElement xelement) : this(device)
        {
            if (xelement != null)
                Update(xelement);
        }

        public DeviceViewModel Device { get; }

        public Guid Id { get; private set; } = Guid.NewGuid();

        private int number = 1;
        public int Number
        {
            get => number;
            set { if (number != value) { number = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(Name)); } }
        }

        public string DefaultName => $"Лист {Number}";

        private string name;
        public string Name
        {
            get => string.IsNullOrEmpty(name) ? DefaultName : name;
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged();
                    HasUnsavedChanges = true;
                }
            }
        }

        private bool hasUnsavedChanges;
        /// <summary>
        /// Raising it marks the device, and through it the project, as changed.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get => hasUnsavedChanges;
            set
            {
                if (hasUnsavedChanges != value)
                {
                    hasUnsavedChanges = value;
                    NotifyPropertyChanged();
                }
                if (value && Device != null)
                    Device.HasUnsavedChanges = true;
            }
        }

        public ObservableCollection<DiagramItemViewModelBase> Items { get; }

        public IList SelectedItems => Items.Where(item => item.IsSelected).ToList();

        private EditorMode mode = EditorMode.Selection;
        public EditorMode Mode
        {
            get => mode;
            set { if (mode != value) { mode = value; NotifyPropertyChanged(); } }
        }

        public Point CurrentPoint { get; set; }

        /// <summary>
        /// Провод, который пользователь сейчас тянет от выхода.
        /// </summary>
        public DiagramConnectionViewModel NewConnection { get; private set; }

        public double OffsetPointDragX { get; set; }
        public double OffsetPointDragY { get; set; }

        public IEnumerable<DiagramBinarySourceSignalViewModel> DigitalSourceSignals => Items.OfType<DiagramBinarySourceSignalViewModel>();

        public ICommand AddItemCommand { get; }
        public ICommand ClearSelectionCommand { get; }
        public ICommand SelectAllItemsCommand { get; }
        public ICommand RemoveSelectedItemsCommand { get; }

        #region XML

        public XElement ToXElement()
        {
            var xelement = new XElement(XMLElementName);
            xelement.SetAttributeValue(IdAttributeName, Id.ToString());
            xelement.SetAttributeValue(NumberAttributeName, Number.ToString());
            xelement.SetAttributeValue(NameAttributeName, name);
            xelement.Add(ItemsToXElements(Items));
            return xelement;
        }

        /// <summary>
        /// Replaces the sheet's items with those of a saved sheet.
        /// </summary>
        public void Update(XElement xelement)
        {
            XAttribute attribute;
            if ((attribute = xelement.Attribute(IdAttributeName)) != null)
                Id = new Guid(attribute.Value);
            if ((attribute = xelement.Attribute(NumberAttributeName)) != null && int.TryParse(attribute.Value, out int n))
                Number = n;
            name = xelement.Attribute(NameAttributeName)?.Value;
            NotifyPropertyChanged(nameof(Name));

            isLoading = true;
            try
            {
                Items.Clear();
                ItemsFromXElements(xelement.Elements(), Items);
            }
            finally
            {
                isLoading = false;
            }
            undoActions.Clear();
        }

        private static IEnumerable<XElement> ItemsToXElements(IEnumerable<DiagramItemViewModelBase> items)
        {
            return items.Where(item => item is DiagramEntityViewModel && item is not DiagramProbeViewModel)
                .Concat(items.OfType<DiagramConnectionViewModel>().Where(c => c.SinkConnector != null))
                .Concat(items.OfType<DiagramProbeViewModel>())
                .Select(item => item.ToXElement());
        }

        /// <summary>
        /// Builds items from their XML into the target collection. Connections and probes look
        /// for the items they join there as the items are read, so it is filled in document order.
        /// </summary>
        private void ItemsFromXElements(IEnumerable<XElement> xelements, ICollection<DiagramItemViewModelBase> target)
        {
            foreach (var itemXElement in xelements)
            {
                DiagramItemViewModelBase item = itemXElement.Name.LocalName == DiagramConnectionViewModel.ItemName
                    ? new DiagramConnectionViewModel(this)
                    : DiagramEntityViewModel.CreateFromItemName(itemXElement.Name.LocalName, this);
                if (item == null)
                    throw new Exception($"Неизвестный элемент схемы \"{itemXElement.Name.LocalName}\"");
                item.FromXElement(itemXElement);
                target.Add(item);
            }
        }

        #endregion

        #region Items

        public DiagramItemViewModelBase GetItem(Guid id)
        {
            return Items.FirstOrDefault(item => item.Id == id);
        }

        public DiagramItemViewModelBase GetItemFromPasteList(Guid id)
        {
            return pasteList.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Adds an item. A new output signal first takes the next free output number and is not
        /// added when the device has no free output; a new input command takes the next free
        /// command number.
        /// </summary>
        private void AddItem(DiagramItemViewModelBase item)
        {
            if (item is DiagramBinarySinkSignalViewModel || item is DiagramAnalogSinkSignalViewModel)
            {
                if (!Device.InitializeSinkSignal((DiagramSinkSignalViewModel)item))
                    return;
            }
            if (item is DiagramInputCommandViewModel inputCommand)
                ((InputCommand)inputCommand.Attributes).AssignCommandIndex();
            item.Diagram = this;
            unfixedItems.Add(item.Id);
            Items.Add(item);
            Device?.UpdateUsageStatistics();
        }

        /// <summary>
        /// Completes the adding of a new item: from now on its changes are recorded and it can be
        /// undone.
        /// </summary>
        public void FixAddAction(Guid id)
        {
            unfixedItems.Remove(id);
            var item = GetItem(id);
            if (item == null)
                return;
            var action = new DiagramActionUnit(DiagramActionType.Add);
            action.New.Add(item.ToXElement());
            undoActions.Add(action);
            HasUnsavedChanges = true;
        }

        private void ClearSelection()
        {
            foreach (var item in Items)
                item.IsSelected = false;
        }

        /// <summary>
        /// Removes the selected items with the connections of removed elements and the probes of
        /// removed connections, and drops the links of removed variables and internal signals.
        /// </summary>
        private void RemoveSelectedItems()
        {
            var removed = new HashSet<DiagramItemViewModelBase>(Items.Where(item => item.IsSelected));
            foreach (var connection in Items.OfType<DiagramConnectionViewModel>())
            {
                if (removed.Contains(connection.SourceConnector?.Parent) || removed.Contains(connection.SinkConnector?.Parent))
                    removed.Add(connection);
            }
            foreach (var probe in Items.OfType<DiagramProbeViewModel>())
            {
                if (probe.Connection != null && removed.Contains(probe.Connection))
                    removed.Add(probe);
            }
            if (removed.Count == 0)
                return;

            var action = new DiagramActionUnit(DiagramActionType.Remove);
            foreach (var xelement in ItemsToXElements(Items.Where(removed.Contains)))
                action.Old.Add(xelement);
            undoActions.Add(action);

            foreach (var item in removed)
            {
                switch ((item as DiagramEntityViewModel)?.Attributes)
                {
                    case Variable variable:
                        variable.DisassociateFromAllValues();
                        break;
                    case VariableValue value:
                        value.ReferencedVariable?.DisassociateFromValue(value);
                        break;
                    case InternalSinkSignal sink:
                        sink.DisassociateFromAllInputs();
                        break;
                    case InternalSourceSignal source:
                        source.AssociatedOutput?.DisassociateFromInput(source);
                        break;
                }
                if (item is DiagramProbeViewModel probe)
                    probe.Detach();
                Items.Remove(item);
            }
            Device?.UpdateUsageStatistics();
            HasUnsavedChanges = true;
        }

        #endregion

        #region Connections

        /// <summary>
        /// Removes the wires, with their probes, of a connector that its element no longer has.
        /// </summary>
        public void RemoveConnections(ConnectorViewModel connector)
        {
            foreach (var connection in Items.OfType<DiagramConnectionViewModel>()
                .Where(c => ReferenceEquals(c.SourceConnector, connector) || ReferenceEquals(c.SinkConnector, connector)).ToList())
            {
                foreach (var probe in Items.OfType<DiagramProbeViewModel>().Where(p => ReferenceEquals(p.Connection, connection)).ToList())
                {
                    probe.Detach();
                    Items.Remove(probe);
                }
                Items.Remove(connection);
            }
        }

        /// <summary>
        /// Starts a wire from an output connector; the canvas draws it to the cursor.
        /// </summary>
        public void StartNewConnection(ConnectorViewModel sourceConnector)
        {
            if (sourceConnector.Type != ConnectorViewModel.ConnectorType.Output)
                return;
            NewConnection = new DiagramConnectionViewModel(this, sourceConnector);
            // First in Items, so among items of equal ZIndex the wire lies under the elements and
            // the release hit test finds the connector under its loose end.
            Items.Insert(0, NewConnection);
            NotifyPropertyChanged(nameof(NewConnection));
        }

        /// <summary>
        /// Finishes the wire being drawn at an input of another element that has no wire yet;
        /// anywhere else the wire is dropped.
        /// </summary>
        public void CompleteNewConnection(ConnectorViewModel sinkConnector)
        {
            if (NewConnection == null)
                return;
            var connection = NewConnection;
            NewConnection = null;
            NotifyPropertyChanged(nameof(NewConnection));
            if (sinkConnector == null
                || sinkConnector.Type != ConnectorViewModel.ConnectorType.Input
                || ReferenceEquals(sinkConnector.Parent, connection.SourceConnector.Parent)
                || Items.OfType<DiagramConnectionViewModel>().Any(c => ReferenceEquals(c.SinkConnector, sinkConnector)))
            {
                Items.Remove(connection);
                return;
            }
            connection.SinkConnector = sinkConnector;
            FixAddAction(connection.Id);
            MarkIntersectionsOfConnections();
        }

        /// <summary>
        /// Finds the points where a vertical part of one wire crosses a horizontal part of
        /// another, for the crossing marks.
        /// </summary>
        public void MarkIntersectionsOfConnections()
        {
            var connections = Items.OfType<DiagramConnectionViewModel>().Where(c => c.SinkConnector != null).ToList();
            foreach (var connection in connections)
            {
                var points = new List<Point>();
                for (int i = 0; i + 1 < connection.ConnectionPoints.Count; i++)
                {
                    Point a = connection.ConnectionPoints[i], b = connection.ConnectionPoints[i + 1];
                    if (a.X != b.X)
                        continue;
                    foreach (var other in connections.Where(c => !ReferenceEquals(c, connection) && !ReferenceEquals(c.SourceConnector, connection.SourceConnector)))
                    {
                        for (int j = 0; j + 1 < other.ConnectionPoints.Count; j++)
                        {
                            Point c = other.ConnectionPoints[j], d = other.ConnectionPoints[j + 1];
                            if (c.Y != d.Y)
                                continue;
                            if (a.X > Math.Min(c.X, d.X) && a.X < Math.Max(c.X, d.X)
                                && c.Y > Math.Min(a.Y, b.Y) && c.Y < Math.Max(a.Y, b.Y))
                                points.Add(new Point(a.X, c.Y));
                        }
                    }
                }
                connection.IntersectionPoints = points;
                connection.NotifyPropertyChanged(nameof(DiagramConnectionViewModel.IntersectionPoints));
            }
        }

        #endregion

        #region Moving

        public void ItemDragStarted(DiagramEntityViewModel item)
        {
            dragStartPositions.Clear();
            moveAction = new DiagramActionUnit(DiagramActionType.Move);
            foreach (var entity in Items.OfType<DiagramEntityViewModel>().Where(e => e.IsSelected))
            {
                dragStartPositions[entity.Id] = new Point(entity.Left, entity.Top);
                moveAction.Old.Add(entity.ToXElement());
            }
        }

        public void ItemDragCompleted(DiagramEntityViewModel item)
        {
            if (moveAction != null)
            {
                bool moved = Items.OfType<DiagramEntityViewModel>().Any(e =>
                    dragStartPositions.TryGetValue(e.Id, out Point p) && (p.X != e.Left || p.Y != e.Top));
                if (moved || moveAction.Type != DiagramActionType.Move)
                {
                    undoActions.Add(moveAction);
                    HasUnsavedChanges = true;
                }
            }
            moveAction = null;
            dragStartPositions.Clear();
        }

        /// <summary>
        /// Moves the selected entities, not past the sheet's top left corner. With alignment the
        /// move brings the first of them onto the grid, so that elements placed this way line up
        /// their connectors. OffsetPointDragX/Y sum the moves of a drag.
        /// </summary>
        public void MoveEntity(double dx, double dy, bool alignToGrid)
        {
            var selected = Items.OfType<DiagramEntityViewModel>().Where(e => e.IsSelected).ToList();
            if (selected.Count == 0)
                return;
            dx = Math.Max(dx, -selected.Min(e => e.Left));
            dy = Math.Max(dy, -selected.Min(e => e.Top));
            if (alignToGrid)
            {
                var reference = selected.OfType<DiagramFunctionalElementViewModel>().FirstOrDefault() ?? selected[0];
                dx = Math.Round((reference.Left + dx) / GridStep) * GridStep - reference.Left;
                dy = Math.Round((reference.Top + dy) / GridStep) * GridStep - reference.Top;
                dx = Math.Max(dx, -selected.Min(e => e.Left));
                dy = Math.Max(dy, -selected.Min(e => e.Top));
            }
            foreach (var entity in selected)
            {
                entity.Left += dx;
                entity.Top += dy;
            }
            OffsetPointDragX += dx;
            OffsetPointDragY += dy;
            foreach (var probe in Items.OfType<DiagramProbeViewModel>())
                probe.UpdatePosition();
        }

        #endregion

        #region Signals

        /// <summary>
        /// Marks the binary and analog source signals whose device signal no longer exists, and
        /// the elements that the device does not run, as invalid. Returns false when any element
        /// of the sheet is invalid.
        /// </summary>
        public bool CheckSignals()
        {
            foreach (var element in Items.OfType<DiagramFunctionalElementViewModel>())
            {
                if (!element.IsSupported(Device.Type, Device.Subtype, Device.Version))
                    element.IsInvalid = true;
            }
            foreach (var signal in Items.OfType<DiagramSourceSignalViewModel>())
            {
                if (signal is DiagramBinarySourceSignalViewModel || signal is DiagramAnalogSourceSignalViewModel)
                {
                    var attributes = (Signal)signal.Attributes;
                    signal.IsInvalid = ReferenceEquals(SignalListViewModel.GetSignalByElementIndex(attributes.ElementIndex), SignalListViewModel.DefaultSignal);
                }
            }
            return !Items.OfType<DiagramEntityViewModel>().Any(e => e.IsInvalid);
        }

        #endregion

        #region Undo

        /// <summary>
        /// Keeps the state of an item before its first change in a user action.
        /// </summary>
        public void CaptureChange(DiagramItemViewModelBase item)
        {
            if (isLoading || unfixedItems.Contains(item.Id) || !Items.Contains(item))
                return;
            if (moveAction != null)
            {
                if (!dragStartPositions.ContainsKey(item.Id) && !moveAction.Old.Any(x => x.Attribute("Id")?.Value == item.Id.ToString()))
                {
                    moveAction.Old.Add(item.ToXElement());
                    moveAction.Type = DiagramActionType.Change;
                }
                return;
            }
            var action = new DiagramActionUnit(DiagramActionType.Change);
            action.Old.Add(item.ToXElement());
            undoActions.Add(action);
            HasUnsavedChanges = true;
        }

        /// <summary>
        /// Reverts the last recorded action.
        /// </summary>
        public void Undo()
        {
            if (undoActions.Count == 0)
                return;
            var action = undoActions[undoActions.Count - 1];
            undoActions.RemoveAt(undoActions.Count - 1);
            isLoading = true;
            try
            {
                switch (action.Type)
                {
                    case DiagramActionType.Add:
                        ClearSelection();
                        foreach (var xelement in action.New)
                        {
                            var item = GetItem(new Guid(xelement.Attribute("Id").Value));
                            if (item != null)
                                item.IsSelected = true;
                        }
                        int count = undoActions.Count;
                        RemoveSelectedItems();
                        if (undoActions.Count > count)
                            undoActions.RemoveAt(undoActions.Count - 1);
                        break;
                    case DiagramActionType.Remove:
                        ItemsFromXElements(action.Old, Items);
                        Device?.InitializeLinksBetweenInternalSignals();
                        Device?.InitializeVariableValues();
                        Device?.UpdateUsageStatistics();
                        break;
                    default:
                        foreach (var xelement in action.Old)
                            GetItem(new Guid(xelement.Attribute("Id").Value))?.FromXElement(xelement);
                        break;
                }
            }
            finally
            {
                isLoading = false;
            }
            MarkIntersectionsOfConnections();
            HasUnsavedChanges = true;
        }

        #endregion

        #region Clipboard

        /// <summary>
        /// Puts the selected entities, with the connections and probes between them, on the
        /// clipboard as the XML of a sheet.
        /// </summary>
        public void CopySelectedItemsToClipboard()
        {
            var selected = new HashSet<DiagramItemViewModelBase>(Items.Where(item => item is DiagramEntityViewModel && item.IsSelected));
            foreach (var connection in Items.OfType<DiagramConnectionViewModel>())
            {
                if (selected.Contains(connection.SourceConnector?.Parent) && selected.Contains(connection.SinkConnector?.Parent))
                    selected.Add(connection);
            }
            var probes = Items.OfType<DiagramProbeViewModel>().Where(p => p.Connection != null && !selected.Contains(p.Connection)).ToList();
            foreach (var probe in probes)
                selected.Remove(probe);
            if (selected.Count == 0)
                return;
            var xelement = new XElement(XMLElementName, ItemsToXElements(Items.Where(selected.Contains)));
            Clipboard.SetText(xelement.ToString());
        }

        /// <summary>
        /// Reads the items on the clipboard into the paste list, moved to the top left corner,
        /// and gives the size they take.
        /// </summary>
        public void PreparePastePreviewFromClipboard(out IList<DiagramItemViewModelBase> items, out Size size)
        {
            XElement xelement;
            try
            {
                xelement = XElement.Parse(Clipboard.GetText());
            }
            catch (System.Xml.XmlException)
            {
                throw new Exception("Буфер обмена не содержит элементов схемы");
            }
            if (xelement.Name.LocalName != XMLElementName)
                throw new Exception("Буфер обмена не содержит элементов схемы");

            pasteList = new List<DiagramItemViewModelBase>();
            isLoading = true;
            try
            {
                ItemsFromXElements(xelement.Elements(), pasteList);
            }
            finally
            {
                isLoading = false;
            }
            var entities = pasteList.OfType<DiagramEntityViewModel>().ToList();
            if (entities.Count == 0)
                throw new Exception("Буфер обмена не содержит элементов схемы");
            double left = entities.Min(e => e.Left), top = entities.Min(e => e.Top);
            foreach (var entity in entities)
            {
                entity.Left -= left;
                entity.Top -= top;
            }
            foreach (var probe in pasteList.OfType<DiagramProbeViewModel>())
                probe.UpdatePosition();
            items = pasteList;
            size = new Size(entities.Max(e => e.Left + e.Width), entities.Max(e => e.Top + e.Height));
            Mode = EditorMode.Paste;
        }

        /// <summary>
        /// Adds the paste list at the current point as new items with new Ids and selects them; a
        /// pasted variable or input command whose name is taken gets a copy's name.
        /// </summary>
        public void CompletePaste()
        {
            ClearSelection();
            var action = new DiagramActionUnit(DiagramActionType.Add);
            foreach (var item in pasteList)
            {
                item.Id = Guid.NewGuid();
                if (item is DiagramEntityViewModel entity)
                {
                    entity.Left += CurrentPoint.X;
                    entity.Top += CurrentPoint.Y;
                    entity.IsSelected = true;
                }
                if (item is DiagramBinarySinkSignalViewModel || item is DiagramAnalogSinkSignalViewModel)
                {
                    if (!Device.InitializeSinkSignal((DiagramSinkSignalViewModel)item))
                        continue;
                }
                if (item is DiagramVariableViewModel variable && Device.GetVariableCount(((Variable)variable.Attributes).Name) > 0)
                    ((Variable)variable.Attributes).SetUniqueNameCopy();
                if (item is DiagramInputCommandViewModel inputCommand)
                {
                    if (Device.GetInputCommandCount(((InputCommand)inputCommand.Attributes).Name) > 0)
                        ((InputCommand)inputCommand.Attributes).SetUniqueNameCopy();
                    ((InputCommand)inputCommand.Attributes).AssignCommandIndex();
                }
                Items.Add(item);
                action.New.Add(item.ToXElement());
            }
            foreach (var probe in pasteList.OfType<DiagramProbeViewModel>())
                probe.UpdatePosition();
            pasteList = new List<DiagramItemViewModelBase>();
            undoActions.Add(action);
            Mode = EditorMode.Selection;
            Device?.InitializeLinksBetweenInternalSignals();
            Device?.InitializeVariableValues();
            Device?.UpdateUsageStatistics();
            MarkIntersectionsOfConnections();
            HasUnsavedChanges = true;
        }

        #endregion

        public void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private class DiagramCommand : ICommand
        {
            private readonly Action<object> execute;

            public DiagramCommand(Action<object> execute)
            {
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => execute(parameter);
        }
    }
}
