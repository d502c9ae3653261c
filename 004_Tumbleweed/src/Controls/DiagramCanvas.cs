/*
 * Hosts the diagram's visuals on a canvas and turns mouse, drag-and-drop and paste input into
 * calls on the DiagramViewModel in its DataContext. The editor mode held by the view model decides
 * what a press, move and release do. In Selection mode they clear or keep the selection, start a
 * rubber band or finish a connection; in the drawing modes they create, stretch and commit a
 * rectangle or text box. A separate topmost window follows the cursor to preview a paste and hides
 * while the cursor is off the canvas. The canvas also draws a 25-unit grid behind its children,
 * sizes itself to fit them and can render itself to a bitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tumbleweed.Helpers;
using Tumbleweed.ViewModels;
using static Tumbleweed.ViewModels.ConnectorViewModel;
using static Tumbleweed.ViewModels.DiagramViewModel;

namespace Tumbleweed.Controls {
    /// <summary>
    /// Создание полотна редактирования.
    /// </summary>
    internal class DiagramCanvas : Canvas {
        /// <summary>
        /// Установки для сетки.
        /// </summary>
        private readonly double gridLineThickness = 3;
        /// <summary>
        /// These pens get their brush and thickness from the grid brush setters, and OnRender draws
        /// with them.
        /// </summary>
        private Pen horizontalPen = new();
        private Pen verticalPen = new();
        /// <summary>
        /// Окно подсветки вставки.
        /// </summary>
        private Window pastePreviewWindow;
        /// <summary>
        /// Регистрация зависимого свойства для горизонтальной сетки.
        /// </summary>
        public static readonly DependencyProperty HorizontalGridBrushProperty =
            DependencyProperty.Register("HorizontalGridBrush",
                typeof(Brush),
                typeof(DiagramCanvas));
        /// <summary>
        /// Регистрация зависимого свойства для вертикальной сетки.
        /// </summary>
        public static readonly DependencyProperty VerticalGridBrushProperty =
            DependencyProperty.Register("VerticalGridBrush",
                typeof(Brush),
                typeof(DiagramCanvas));
        /// <summary>
        /// Начало координат мыши первоначально.
        /// </summary>
        Point mouseClickPoint;
        /// <summary>
        /// Координаты начала прямоугольника выбора.
        /// </summary>
        private Point? rubberbandSelectionStartPoint;
        /// <summary>
        /// Создание объекта для рисования.
        /// </summary>
        DiagramGraphicalElementViewModel newGraphicalElement;
        /// <summary>
        /// Координаты левого верхнего угла для фигуры рисования.
        /// </summary>
        double startLeft, startTop;
        /// <summary>
        /// Вышел ли курсор с полотна.
        /// </summary>
        private bool isLeavingCanvas;
        /// <summary>
        /// Окно для быстрого доступа к атрибуту элемента. 
        /// </summary>
        private Popup diagramItemPropertiesEditor;
        /// <summary>
        /// Свойство для отображения горизонтальных линий.
        /// </summary>
        public Brush HorizontalGridBrush {
            get {
                return (Brush)GetValue(HorizontalGridBrushProperty);
            }
            set {
                SetValue(HorizontalGridBrushProperty, value);
                // The pen is refreshed only when the brush is assigned through this property; the
                // invalidation makes OnRender redraw the grid with it.
                horizontalPen.Brush = HorizontalGridBrush;
                horizontalPen.Thickness = gridLineThickness;
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
        /// <summary>
        /// Свойство для отображения вертикальных линий.
        /// </summary>
        public Brush VerticalGridBrush {
            get {
                return (Brush)GetValue(VerticalGridBrushProperty);
            }
            set {
                SetValue(VerticalGridBrushProperty, value);
                verticalPen.Brush = VerticalGridBrush;
                verticalPen.Thickness = gridLineThickness;
                InvalidateMeasure();
                InvalidateVisual();
            }
        }
        /// <summary>
        /// Регистрация подписчика и создание объекта быстрого доступа к атрибуту.
        /// </summary>
        public DiagramCanvas() {
            // Registers this canvas with the shared Mediator before anything else is set up.
            Mediator.Instance.Register(this);
            // The brushes are assigned through the properties rather than SetValue, because the
            // setters are what fill the pens.
            HorizontalGridBrush = (Brush)Application.Current.Resources["TumbleweedCanvasHorizontalPenBrush"];
            VerticalGridBrush = (Brush)Application.Current.Resources["TumbleweedCanvasVerticalPenBrush"];
            // The popup opens at the mouse position relative to this canvas and holds a
            // FloatingPropertyEditor.
            diagramItemPropertiesEditor = new Popup {
                IsOpen = false,
                Placement = PlacementMode.Mouse,
                PlacementTarget = this,
                AllowsTransparency = true,
                PopupAnimation = PopupAnimation.Fade,
                Child = new FloatingPropertyEditor()
            };
            // Handling the preview event lets a left press close the popup before OnMouseDown or
            // child elements react.
            PreviewMouseDown += OnPreviewMouseDown;
        }
        /// <summary>
        /// Создание окна подсветки вставки.
        /// </summary>
        public void ShowPastePreview() {
            if(DataContext is DiagramViewModel diagram) {
                try {
                    // The view model supplies the clipboard items and the preview size. If it
                    // throws its Exception type, the message is shown in a message box and no
                    // window is created.
                    diagram.PreparePastePreviewFromClipboard(out var items, out var size);
                    // Copying the canvas LayoutTransform draws the preview at the canvas's current
                    // zoom.
                    var content = new PastePreview {
                        Width = size.Width,
                        Height = size.Height,
                        LayoutTransform = LayoutTransform,
                        DataContext = items
                    };
                    Utils.BindingToCursorCoordinate(out var x, out var y);
                    // The preview is shown at the cursor position in a borderless, transparent,
                    // topmost window that is not hit-testable and stays out of the taskbar.
                    pastePreviewWindow = new Window {
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        AllowDrop = false,
                        Background = null,
                        IsHitTestVisible = false,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        Topmost = true,
                        ShowInTaskbar = false,
                        Content = content,
                        Left = x,
                        Top = y,
                    };
                    pastePreviewWindow.Show();
                    // If the cursor is already off the canvas, the window is hidden straight away,
                    // and OnMouseEnter shows it again.
                    if(isLeavingCanvas)
                        pastePreviewWindow?.Hide();
                } catch(DiagramViewModel.Exception ex) {
                    MessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        /// <summary>
        /// Показать быстрый атрибут элемента.
        /// </summary>
        /// <param name="sourceItem">Атрибут.</param>
        public void ShowFloatingItemAttributeEditor(DiagramEntityViewModel sourceItem) {
            // Closing before opening makes the popup place itself at the current mouse position
            // again, even when it was already open.
            diagramItemPropertiesEditor.IsOpen = false;
            diagramItemPropertiesEditor.IsOpen = true;
            diagramItemPropertiesEditor.DataContext = sourceItem.Attributes;
        }
        /// <summary>
        /// Закрыть окно подсветки вставки.
        /// </summary>
        public void DeletePastePreview() {
            // Clearing the field makes later enter, leave and move handling skip the window.
            pastePreviewWindow?.Close();
            pastePreviewWindow = null;
        }
        /// <summary>
        /// Рендер изображения с разрешением 96 dpi.
        /// </summary>
        /// <returns></returns>
        public ImageSource GetImageSource() {
            // The overloads chain down to the three-argument version with 96 dpi and the default
            // pixel format.
            return GetImageSource(96, 96);
        }
        /// <summary>
        /// Рендер изображения с заданным dpi.
        /// </summary>
        /// <param name="dpiX">Горизонталь.</param>
        /// <param name="dpiY">Вертикаль.</param>
        /// <returns></returns>
        public ImageSource GetImageSource(double dpiX, double dpiY) {
            return GetImageSource(dpiX, dpiY, PixelFormats.Default);
        }
        /// <summary>
        /// Рендер изображения с заданным dpi и заданного формата цветности.
        /// </summary>
        /// <param name="dpiX">Горизонталь.</param>
        /// <param name="dpiY">Вертикаль.</param>
        /// <param name="pixelFormat">Формат цветности.</param>
        /// <returns></returns>
        public ImageSource GetImageSource(double dpiX, double dpiY, PixelFormat pixelFormat) {
            // The bitmap size is the render size truncated to whole pixels. The crop uses the
            // bitmap's pixel counts, so it keeps the whole image at any dpi.
            var rtb = new RenderTargetBitmap((int)RenderSize.Width, (int)RenderSize.Height, dpiX, dpiY, pixelFormat);
            rtb.Render(this);
            return new CroppedBitmap(rtb, new Int32Rect(0, 0, rtb.PixelWidth, rtb.PixelHeight));
        }
        /// <summary>
        /// Рендер сетки.
        /// </summary>
        /// <param name="dc">Контекст рисования.</param>
        protected override void OnRender(DrawingContext dc) {
            // The base call paints the background first, so the grid lines are drawn over it and
            // the children render above both.
            base.OnRender(dc);

            // Lines start at 0 and repeat every 25 units while below the actual size, so a canvas
            // 100 high gets horizontal lines at 0, 25, 50 and 75.
            for(double y = 0; y < ActualHeight; y += 25) {
                dc.DrawLine(horizontalPen, new Point(0, y), new Point(ActualWidth, y));
            }

            for(double x = 0; x < ActualWidth; x += 25) {
                dc.DrawLine(verticalPen, new Point(x, 0), new Point(x, ActualHeight));
            }
        }
        /// <summary>
        /// При нажатии кнопки мыши. 
        /// <br>Определение действия.</br>
        /// </summary>
        /// <param name="e">Событие.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e) {
            base.OnMouseDown(e);
            // Only left presses whose source is the empty canvas itself are handled; presses on
            // child elements are ignored here.
            if(e.Source == this && e.ChangedButton == MouseButton.Left) {
                var vm = DataContext as DiagramViewModel;
                if(vm != null) {
                    // Holding Ctrl keeps the current selection, so a rubber band or new shape adds
                    // to it.
                    if(!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) {
                        vm.ClearSelectionCommand.Execute(null);
                    }
                    mouseClickPoint = e.GetPosition(this);
                    // In Selection mode the press only records where a rubber band would start,
                    // and OnMouseMove decides whether it is used.
                    if(vm.Mode == EditorMode.Selection) {
                        rubberbandSelectionStartPoint = e.GetPosition(this);
                    } else {
                        switch(vm.Mode) {
                            case EditorMode.RectangleDrawing:
                                // In the drawing modes, an element is created at the press point,
                                // selected and added at ZIndex -1. OnMouseMove then stretches it,
                                // and OnMouseUp commits or removes it.
                                newGraphicalElement = DiagramGraphicalElementViewModel.CreateRectangle(vm);
                                break;
                            case EditorMode.TextDrawing:
                                newGraphicalElement = DiagramGraphicalElementViewModel.CreateTextBox(vm);
                                break;
                            default:
                                e.Handled = true;
                                return;
                        }
                        startLeft = mouseClickPoint.X;
                        startTop = mouseClickPoint.Y;
                        newGraphicalElement.Left = startLeft;
                        newGraphicalElement.Top = startTop;
                        newGraphicalElement.ZIndex = -1;
                        newGraphicalElement.IsSelected = true;
                        newGraphicalElement.IsInvalid = false;
                        vm.AddItemCommand.Execute(newGraphicalElement);
                    }
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// При отпускании кнопки мыши.
        /// <br>Определение действия.</br>
        /// </summary>
        /// <param name="e">Событие.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e) {
            base.OnMouseUp(e);
            // Every release notifies the Mediator's colleagues with the DoneDrawingMessage,
            // whatever the mode.
            Mediator.Instance.NotifyColleagues("DoneDrawingMessage", true);
            var vm = DataContext as DiagramViewModel;
            if(vm != null) {
                switch(vm.Mode) {
                    case EditorMode.Selection:
                        Point hitPoint = e.GetPosition(this);
                        // The release point is searched for a connector, and the view model gets
                        // either that connector or null to finish the connection being drawn.
                        var connector = ConnectorHitTesting(hitPoint);
                        if(connector == null) {
                            vm.CompleteNewConnection(null);
                        } else {
                            vm.CompleteNewConnection(connector.DataContext as ConnectorViewModel);
                        }
                        break;
                    default:
                        if(newGraphicalElement != null) {
                            // A shape smaller than its minimum in either dimension is removed from
                            // Items directly; otherwise its Id goes to FixAddAction. In both cases
                            // the mode returns to Selection.
                            if(newGraphicalElement.Width < newGraphicalElement.MinWidth || newGraphicalElement.Height < newGraphicalElement.MinHeight) {
                                vm.Items.Remove(newGraphicalElement);
                            } else {
                                vm.FixAddAction(newGraphicalElement.Id);
                            }
                            newGraphicalElement = null;
                            vm.Mode = EditorMode.Selection;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Во время перемещения мыши.
        /// <br>Определение действия.</br>
        /// </summary>
        /// <param name="e">Событие.</param>
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            var vm = DataContext as DiagramViewModel;
            if(vm != null) {
                // Any move over the canvas means the cursor is on it, which ShowPastePreview
                // checks.
                isLeavingCanvas = false;
                vm.CurrentPoint = e.GetPosition(this);
                switch(vm.Mode) {
                    case EditorMode.Selection:
                        // While a new connection exists, moves with the left button held extend it
                        // and no rubber band is started.
                        if(vm.NewConnection != null) {
                            if(e.LeftButton == MouseButtonState.Pressed) {
                                vm.NewConnection.DrawToPoint(vm.CurrentPoint);
                            }
                        } else {
                            // Releasing the button forgets the rubber band start, so an adorner is
                            // added only while the button is still held after a press on the empty
                            // canvas.
                            if(e.LeftButton != MouseButtonState.Pressed)
                                rubberbandSelectionStartPoint = null;
                            if(rubberbandSelectionStartPoint.HasValue) {
                                // GetAdornerLayer returns null when no adorner layer lies above
                                // the canvas, and then no rubber band appears.
                                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                                if(adornerLayer is not null) {
                                    var adorner = new RubberbandAdorner(this, rubberbandSelectionStartPoint);
                                    if(adorner is not null) {
                                        adornerLayer.Add(adorner);
                                    }
                                }
                            }
                        }
                        break;
                    case EditorMode.Paste:
                        // In Paste mode the preview window tracks the cursor.
                        Utils.BindingToCursorCoordinate(out var x, out var y);
                        pastePreviewWindow.Left = x;
                        pastePreviewWindow.Top = y;
                        break;
                    case EditorMode.RectangleDrawing:
                    case EditorMode.TextDrawing:
                        if(newGraphicalElement != null) {
                            if(e.LeftButton == MouseButtonState.Pressed) {
                                // The shape spans from the press point to the cursor in either
                                // direction. Pressing at (100, 100) and moving to (60, 130) gives
                                // Width 40 and Left 60, and Height 30 with Top staying at 100.
                                var newx = vm.CurrentPoint.X - mouseClickPoint.X;
                                var newy = vm.CurrentPoint.Y - mouseClickPoint.Y;
                                newGraphicalElement.Width = Math.Abs(newx);
                                newGraphicalElement.Height = Math.Abs(newy);
                                if(newx < 0)
                                    newGraphicalElement.Left = startLeft + newx;
                                else
                                    newGraphicalElement.Left = startLeft;
                                if(newy < 0)
                                    newGraphicalElement.Top = startTop + newy;
                                else
                                    newGraphicalElement.Top = startTop;
                            } else {
                                // If the button is already up when a move arrives, the shape is
                                // committed here without the minimum-size check that OnMouseUp
                                // applies.
                                vm.FixAddAction(newGraphicalElement.Id);
                                newGraphicalElement = null;
                                vm.Mode = EditorMode.Selection;
                            }
                        }
                        break;
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Навод мыши на область.
        /// </summary>
        /// <param name="e">Событие</param>
        protected override void OnMouseEnter(MouseEventArgs e) {
            base.OnMouseEnter(e);
            // The preview window, when one exists, is visible only while the cursor is over the
            // canvas.
            pastePreviewWindow?.Show();
        }
        /// <summary>
        /// Съезд с области.
        /// </summary>
        /// <param name="e">Событие</param>
        protected override void OnMouseLeave(MouseEventArgs e) {
            base.OnMouseLeave(e);
            // This flag lets ShowPastePreview hide a window that is created while the cursor is
            // outside.
            isLeavingCanvas = true;
            pastePreviewWindow?.Hide();
        }
        /// <summary>
        /// Вход перетаскиванием.
        /// </summary>
        /// <param name="e">Событие.</param>
        protected override void OnDrop(DragEventArgs e) {
            base.OnDrop(e);
            // Only data that carries a DragObject creates an entity, but the drop is marked
            // handled either way.
            if(e.Data.GetData(typeof(DragObject)) is DragObject obj) {
                var vm = DataContext as DiagramViewModel;
                if(vm != null) {
                    vm.ClearSelectionCommand.Execute(null);
                    Point dropLocation = e.GetPosition(this);
                    var entityVM = DiagramEntityViewModel.CreateFromDragObject(obj, vm);
                    // The new entity is placed at the drop point, with negative coordinates
                    // clamped to 0, and it takes the current item count as its ZIndex.
                    entityVM.Left = Math.Max(0, dropLocation.X);
                    entityVM.Top = Math.Max(0, dropLocation.Y);
                    entityVM.ZIndex = vm.Items.Count;
                    entityVM.IsSelected = true;
                    // Internal sink and source signals start marked invalid, and every other
                    // dropped entity starts valid.
                    entityVM.IsInvalid = entityVM is DiagramInternalSinkSignalViewModel || entityVM is DiagramInternalSourceSignalViewModel;
                    vm.AddItemCommand.Execute(entityVM);
                    Help.FromEntity(entityVM);
                    // A zero move through MoveEntity, with the flag DragThumb passes for
                    // non-graphical entities, runs before the add goes to FixAddAction and the
                    // attribute editor is updated.
                    vm.MoveEntity(0, 0, true);
                    vm.FixAddAction(entityVM.Id);
                    ProjectEditorPage.UpdateItemAttributeEditor.Execute(entityVM, null);
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Изменение размеров.
        /// </summary>
        /// <param name="constraint">Ограничение изменения.</param>
        /// <returns> Новый размер.</returns>
        protected override Size MeasureOverride(Size constraint) {
            var size = new Size();
            // The desired size reaches the furthest right and bottom edge of any child, with an
            // unset Left or Top treated as 0, so a ScrollViewer around the canvas can scroll to
            // every element.
            foreach(UIElement child in InternalChildren) {
                double x = GetLeft(child), y = GetTop(child);
                x = double.IsNaN(x) ? 0 : x;
                y = double.IsNaN(y) ? 0 : y;
                // Each child is measured with the canvas's own constraint.
                child.Measure(constraint);
                var desiredSize = child.DesiredSize;
                if(!double.IsNaN(desiredSize.Width) && !double.IsNaN(desiredSize.Height)) {
                    size.Width = Math.Max(size.Width, x + desiredSize.Width);
                    size.Height = Math.Max(size.Height, y + desiredSize.Height);
                }
            }
            // A 10-unit margin is added, so a child at (200, 50) that wants 100 by 40 gives 310 by
            // 100, and an empty canvas asks for 10 by 10.
            size.Width += 10;
            size.Height += 10;
            return size;
        }
        /// <summary>
        /// Поиск коннектора в точке.
        /// </summary>
        /// <param name="hitPoint">Точка удара.</param>
        /// <returns></returns>
        private ConnectorControl ConnectorHitTesting(Point hitPoint) {
            // Walks up the visual tree from the element under the point and stops at the first
            // ConnectorControl, at this canvas or at the top. Only a connector is returned;
            // anything else gives null.
            var hitObject = InputHitTest(hitPoint) as DependencyObject;
            while(hitObject != null &&
                  hitObject is not DiagramCanvas &&
                  hitObject is not ConnectorControl) {
                hitObject = VisualTreeHelper.GetParent(hitObject);
            }
            return hitObject as ConnectorControl;
        }
        /// <summary>
        /// При нажатии мыши при выборе.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            // A left press outside an open popup closes it, while presses inside it leave it open.
            if(e.ChangedButton == MouseButton.Left && diagramItemPropertiesEditor.IsOpen && !diagramItemPropertiesEditor.IsMouseOver) {
                diagramItemPropertiesEditor.IsOpen = false;
            }
        }
    }
}
