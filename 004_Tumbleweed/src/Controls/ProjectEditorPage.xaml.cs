/*
 * The editor page that the host program shows: the toolbox, one tab per sheet with its canvas,
 * the zoom box, the attribute editor of the selected element and the sheet and drawing tools. The
 * host reaches the editor through Editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tumbleweed.Helpers;
using Tumbleweed.Models;
using Tumbleweed.ViewModels;

namespace Tumbleweed.Controls
{
    public partial class ProjectEditorPage : Page
    {
        /// <summary>
        /// Re-checks the signals of every open scheme; a signal executes it on the main window
        /// when its device signal changes.
        /// </summary>
        public static readonly RoutedCommand AnewCheckAllSignals = new RoutedCommand(nameof(AnewCheckAllSignals), typeof(ProjectEditorPage));

        /// <summary>
        /// Shows the attributes of the element given as the parameter.
        /// </summary>
        public static readonly RoutedCommand UpdateItemAttributeEditor = new RoutedCommand(nameof(UpdateItemAttributeEditor), typeof(ProjectEditorPage));

        /// <summary>
        /// The constructor compares this pack URI with the Source.OriginalString of each merged
        /// dictionary. The library's dictionary is therefore merged into the application's
        /// resources once, however many pages are created.
        /// </summary>
        private const string ResourcesUri = "pack://application:,,,/Tumbleweed;component/src/Themes/TumbleweedResources.xaml";

        /// <summary>
        /// Weak references to every page created. The class binding of AnewCheckAllSignals reaches
        /// each live page through them, and a closed page is not kept in memory by this list.
        /// </summary>
        private static readonly List<WeakReference<ProjectEditorPage>> pages = new List<WeakReference<ProjectEditorPage>>();

        /// <summary>
        /// Each page has its own project. Its Device is read by the toolbox groups, the sheet
        /// buttons and the signal check, and it may be null; every use below checks for that.
        /// </summary>
        private readonly ProjectViewModel projectViewModel = new ProjectViewModel();
        /// <summary>
        /// Each group is refilled through UpdateItems whenever the project's Device changes,
        /// including when it becomes null.
        /// </summary>
        private readonly List<ToolBoxViewModel> toolBoxGroups = new List<ToolBoxViewModel>
        {
            new SourceSinkSignalToolBoxViewModel(),
            new LogicElementToolBoxViewModel(),
            new ComparisonToolBoxViewModel(),
            new AlgebraicElementToolBoxViewModel(),
            new FlipflopToolBoxViewModel(),
            new PulseShaperToolBoxViewModel(),
            new DelaysToolBoxViewModel(),
            new GeneratorToolBoxViewModel(),
            new CounterToolBoxViewModel(),
            new SwitchToolBoxViewModel(),
            new ClockToolBoxViewModel(),
            new MiscellaneousToolBoxViewModel(),
        };
        /// <summary>
        /// The canvas of the sheet whose Loaded event fired last. Paste preview and the floating
        /// attribute editor go through it, so both do nothing until a canvas has loaded.
        /// </summary>
        private DiagramCanvas currentCanvas;
        /// <summary>
        /// The last position, relative to the page, seen while the left button was up. A toolbox
        /// drag starts only once the pointer has moved far enough from it.
        /// </summary>
        private Point toolBoxDragStart;

        /// <summary>
        /// Runs once before the first page is made, so the binding is registered a single time, for
        /// all windows.
        /// </summary>
        static ProjectEditorPage()
        {
            // The command is executed on the main window, above the page, so it is bound to every
            // window.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(AnewCheckAllSignals, (sender, e) =>
            {
                // The loop works on a copy because it removes dead references from pages; removing
                // from the list being enumerated would throw.
                foreach (var reference in pages.ToList())
                {
                    if (reference.TryGetTarget(out var page))
                        page.projectViewModel.Device?.CheckAllSignals();
                    else
                        pages.Remove(reference);
                }
            }));
        }

        public ProjectEditorPage()
        {
            // The drawings and brushes that the library looks up in the application's resources.
            if (Application.Current != null
                && !Application.Current.Resources.MergedDictionaries.Any(d => d.Source?.OriginalString == ResourcesUri))
            {
                // When there is no Application object, nothing is merged. The dictionary is added
                // before InitializeComponent, so it is already in place when the page's XAML
                // loads.
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(ResourcesUri) });
            }
            InitializeComponent();
            Editor = new AlgorithmEditor(this, projectViewModel);
            DataContext = projectViewModel;
            ToolBox.ItemsSource = toolBoxGroups;
            // This handler only reacts to a change of Device; other project properties leave the
            // toolbox as it is.
            projectViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ProjectViewModel.Device))
                {
                    foreach (var group in toolBoxGroups)
                        group.UpdateItems(projectViewModel.Device);
                }
            };
            // The page is recorded for the signal check and registered with the Mediator, which is
            // how OnDoneDrawing receives DoneDrawingMessage.
            pages.Add(new WeakReference<ProjectEditorPage>(this));
            Mediator.Instance.Register(this);
        }

        public AlgorithmEditor Editor { get; }

        /// <summary>
        /// Null when there is no device or no sheet is selected. The sheet tools and edit commands
        /// below then do nothing.
        /// </summary>
        private DiagramViewModel CurrentDiagram => projectViewModel.Device?.SelectedDiagram;

        /// <summary>
        /// The canvas of the shown sheet drives the zoom box.
        /// </summary>
        private void DiagramCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            currentCanvas = (DiagramCanvas)sender;
            DependencyObject parent = currentCanvas;
            // Walks up from the canvas to its nearest ScrollViewer. If none is found, parent ends
            // as null and the zoom box gets no ScrollViewer.
            while (parent != null && parent is not ScrollViewer)
                parent = VisualTreeHelper.GetParent(parent);
            ZoomBox.ScrollViewer = parent as ScrollViewer;
            ZoomBox.EditorCanvas = currentCanvas;
        }

        /// <summary>
        /// In paste mode a click puts the pasted items at the cursor.
        /// </summary>
        private void DiagramCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var canvas = (DiagramCanvas)sender;
            // Handled keeps this click from reaching the items under the cursor. The preview is
            // removed before CompletePaste places the items at CurrentPoint.
            if (canvas.DataContext is DiagramViewModel diagram && diagram.Mode == DiagramViewModel.EditorMode.Paste)
            {
                diagram.CurrentPoint = e.GetPosition(canvas);
                canvas.DeletePastePreview();
                diagram.CompletePaste();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A click selects the item (Ctrl adds it to the selection); a double click on an element
        /// opens its attribute editor at the cursor.
        /// </summary>
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A sender whose DataContext is not a diagram item leaves the selection untouched.
            if (((FrameworkElement)sender).DataContext is not DiagramItemViewModelBase item)
                return;
            // Ctrl toggles only this item. Without Ctrl, clicking an item that is already selected
            // keeps the whole selection; clicking an unselected one clears the others first.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                item.IsSelected = !item.IsSelected;
            }
            else if (!item.IsSelected)
            {
                item.Diagram.ClearSelectionCommand.Execute(null);
                item.IsSelected = true;
            }
            // Only entities carry attributes. The editor is switched to the entity on every click,
            // even a Ctrl click that has just deselected it.
            if (item is DiagramEntityViewModel entity)
            {
                AttributeEditor.DataContext = entity.Attributes;
                Help.FromEntity(entity);
                if (e.ClickCount == 2)
                    currentCanvas?.ShowFloatingItemAttributeEditor(entity);
            }
        }

        private void ToolBoxItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                toolBoxDragStart = e.GetPosition(this);
                return;
            }
            var position = e.GetPosition(this);
            // The drag starts only when the move reaches the system minimum on either axis. For
            // example, with a minimum of 4 on both axes, a move of (3, 3) starts nothing, while
            // (5, 0) does.
            if (Math.Abs(position.X - toolBoxDragStart.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - toolBoxDragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            if (((ListBox)sender).SelectedItem is ToolBoxData data)
            {
                // The payload is stored under the DragObject type, so a drop target looks it up by
                // that type.
                var dataObject = new DataObject(typeof(DragObject), data.ToDragObject());
                DragDrop.DoDragDrop((DependencyObject)sender, dataObject, DragDropEffects.Copy);
            }
        }

        private void UpdateItemAttributeEditor_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not an entity clears the attribute editor.
            AttributeEditor.DataContext = (e.Parameter as DiagramEntityViewModel)?.Attributes;
        }

        private void AddDiagram_Click(object sender, RoutedEventArgs e)
        {
            var device = projectViewModel.Device;
            // With no device, or with the sheet count already at MaxNumberOfDiagrams (for example
            // 4 of 4), no sheet is added.
            if (device == null || device.DiagramCollection.Count >= device.MaxNumberOfDiagrams)
                return;
            var diagram = new DiagramViewModel(device);
            device.AddDiagram(diagram);
            device.SelectedDiagram = diagram;
        }

        private void RemoveDiagram_Click(object sender, RoutedEventArgs e)
        {
            var device = projectViewModel.Device;
            // The last remaining sheet is never removed.
            if (device != null && CurrentDiagram != null && device.DiagramCollection.Count > 1)
                device.RemoveDiagram(CurrentDiagram);
        }

        private void RectangleTool_Click(object sender, RoutedEventArgs e)
        {
            // A checked button switches to its drawing mode, and an unchecked one returns to
            // selection. The other tool button is unchecked, so at most one is on.
            SetDrawingMode(RectangleToolButton.IsChecked == true ? DiagramViewModel.EditorMode.RectangleDrawing : DiagramViewModel.EditorMode.Selection);
            TextToolButton.IsChecked = false;
        }

        private void TextTool_Click(object sender, RoutedEventArgs e)
        {
            SetDrawingMode(TextToolButton.IsChecked == true ? DiagramViewModel.EditorMode.TextDrawing : DiagramViewModel.EditorMode.Selection);
            RectangleToolButton.IsChecked = false;
        }

        private void SetDrawingMode(DiagramViewModel.EditorMode mode)
        {
            // With no selected sheet, the buttons still toggle but no mode changes.
            if (CurrentDiagram != null)
                CurrentDiagram.Mode = mode;
        }

        /// <summary>
        /// The canvas sends this when the mouse button is released, which ends a drawn rectangle
        /// or label; the canvas then returns to selection.
        /// </summary>
        [MediatorMessageSink("DoneDrawingMessage")]
        private void OnDoneDrawing(object parameter)
        {
            // Only the buttons are reset here, because the canvas itself returns to selection
            // mode.
            RectangleToolButton.IsChecked = false;
            TextToolButton.IsChecked = false;
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram?.RemoveSelectedItemsCommand.Execute(null);
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram?.CopySelectedItemsToClipboard();
        }

        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only shows the preview; the items are placed by the next click in
            // DiagramCanvas_PreviewMouseLeftButtonDown.
            currentCanvas?.ShowPastePreview();
        }

        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram?.Undo();
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram?.SelectAllItemsCommand.Execute(null);
        }
    }
}
