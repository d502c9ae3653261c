/*
 * Keeps a miniature view of a diagram canvas in step with its ScrollViewer and drives the canvas
 * zoom. Setting EditorCanvas hooks the canvas's layout and mouse-wheel events and gives it a
 * shared ScaleTransform, which the Scale property updates. Every zoom change goes through the
 * slider: the plus and minus buttons and the wheel only move it, and its change handler rescales
 * the canvas and re-centres the scroll position. InvalidateScale fits the scaled canvas into the
 * miniature canvas. The layout handler and the frame drag use that factor to map between the
 * viewport and the miniature. The template parts are wired when the template is applied; the slider
 * rescales the canvas only once the page has set ScrollViewer and EditorCanvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System;

namespace Tumbleweed.Controls {
    /// <summary>
    /// Zoom control.
    /// </summary>
    internal class ZoomBox : Control {
        static ZoomBox() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomBox), new FrameworkPropertyMetadata(typeof(ZoomBox)));
        }
        /// <summary>
        /// Слой для масштабирования.
        /// </summary>
        Thumb zoomThumb;
        /// <summary>
        /// Канвас для установки TemplateBinding привязки.
        /// </summary>
        Canvas zoomCanvas;
        /// <summary>
        /// Ползунок для отслеживания положения масштаба.
        /// </summary>
        Slider zoomSlider;
        /// <summary>
        /// Кнопка увеличения масштаба на минус 10.
        /// </summary>
        Button zoomButtonMinus;
        /// <summary>
        /// Кнопка увеличения масштаба на плюс 10.
        /// </summary>
        Button zoomButtonPlus;
        /// <summary>
        /// Текущий масштаб.
        /// </summary>
        public double Scale {
            get {
                return (double)GetValue(ScaleProperty);
            }
            set {
                // Only assignments through this property update the transform; a binding or a
                // direct SetValue on ScaleProperty changes the stored value but leaves
                // scaleTransform as it was.
                SetValue(ScaleProperty, value);
                scaleTransform.ScaleX = value;
                scaleTransform.ScaleY = value;
            }
        }
        /// <summary>
        /// Слой, которому будет навязываться масштабирование.
        /// </summary>
        public ScrollViewer ScrollViewer {
            get {
                return GetValue(ScrollViewerProperty) as ScrollViewer;
            }
            set {
                SetValue(ScrollViewerProperty, value);
            }
        }
        /// <summary>
        /// Канвас, у которого идет отслеживание. 
        /// </summary>
        public DiagramCanvas EditorCanvas {
            get {
                return GetValue(EditorCanvasProperty) as DiagramCanvas;
            }
            set {
                SetValue(EditorCanvasProperty, value);
            }
        }
        /// <summary>
        /// Регистрация свойства для слоя, которому будет навязываться масштабирование.
        /// </summary>
        public static readonly DependencyProperty ScrollViewerProperty =
            DependencyProperty.Register("ScrollViewer",
                typeof(ScrollViewer), typeof(ZoomBox));
        /// <summary>
        /// Регистрация свойства для слоя, при изменении которого необходимо пересчитывать размер миниатюры.
        /// </summary>
        public static readonly DependencyProperty EditorCanvasProperty =
            DependencyProperty.Register("EditorCanvas",
                typeof(DiagramCanvas), typeof(ZoomBox),
                new FrameworkPropertyMetadata(null, OnEditorCanvasChanged));
        /// <summary>
        /// Регистрация свойства текущего масштаба.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(ZoomBox));
        /// <summary>
        /// Преобразование масштаба.
        /// </summary>
        private ScaleTransform scaleTransform = new ScaleTransform();

        /// <summary>
        /// При изменении в зависимом слое.
        /// </summary>
        /// <param name="d">Зависимый слой.</param>
        /// <param name="e">Параметры.</param>
        private static void OnEditorCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var instance = d as ZoomBox;
            if(instance is not null) {
                var oldCanvas = e.OldValue as DiagramCanvas;
                // Reads the new canvas from the property, which already holds e.NewValue when the
                // callback runs.
                var newCanvas = instance.EditorCanvas;
                instance.OnEditorCanvasChanged(oldCanvas, newCanvas);
            }
        }
        /// <summary>
        /// Определение зависимого слоя.
        /// </summary>
        /// <param name="oldEditorCanvas">Старый зависимый слой.</param>
        /// <param name="newEditorCanvas">Новый зависимый слой.</param>
        protected virtual void OnEditorCanvasChanged(DiagramCanvas oldEditorCanvas, DiagramCanvas newEditorCanvas) {
            // Handlers are removed from the old canvas so it stops driving the miniature; the new
            // delegates compare equal to the ones added because they wrap the same instance
            // methods.
            if(oldEditorCanvas is not null) {
                oldEditorCanvas.LayoutUpdated -= new EventHandler(EditorCanvas_LayoutUpdated);
                oldEditorCanvas.MouseWheel -= new MouseWheelEventHandler(EditorCanvas_MouseWheel);
            }
            if(newEditorCanvas is not null) {
                newEditorCanvas.LayoutUpdated += new EventHandler(EditorCanvas_LayoutUpdated);
                newEditorCanvas.MouseWheel += new MouseWheelEventHandler(EditorCanvas_MouseWheel);
                // The new canvas shares this one ScaleTransform object, so every later change to
                // Scale rescales it without reassigning the transform.
                newEditorCanvas.LayoutTransform = scaleTransform;
            }
        }
        /// <summary>
        /// Инициализация.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            zoomThumb = Template.FindName("PART_ZoomThumb", this) as Thumb;
            // A missing part throws at once rather than leaving a field null for the handlers
            // to use later.
            if(zoomThumb is null) {
                throw new Exception("PART_ZoomThumb template is missing!");
            }
            zoomCanvas = Template.FindName("PART_ZoomCanvas", this) as Canvas;
            if(zoomCanvas is null) {
                throw new Exception("PART_ZoomCanvas template is missing!");
            }
            zoomSlider = Template.FindName("PART_ZoomSlider", this) as Slider;
            if(zoomSlider is null) {
                throw new Exception("PART_ZoomSlider template is missing!");
            }
            zoomButtonMinus = Template.FindName("PART_ZoomButtonMinus", this) as Button;
            if(zoomButtonMinus is null) {
                throw new Exception("PART_ZoomButtonMinus template is missing!");
            }
            zoomButtonPlus = Template.FindName("PART_ZoomButtonPlus", this) as Button;
            if(zoomButtonPlus is null) {
                throw new Exception("PART_ZoomButtonPlus template is missing!");
            }
            zoomButtonMinus.Click += new RoutedEventHandler(ClickMinus);
            zoomButtonPlus.Click += new RoutedEventHandler(ClickPlus);
            zoomThumb.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            zoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ZoomSlider_ValueChanged);
            // Resets the transform to no zoom each time the template is applied.
            Scale = 1.0;
        }
        /// <summary>
        /// На нажатие кнопки в минус 10% масштаба.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void ClickMinus(object sender, EventArgs e) {
            // Steps down by 10 and rounds to the nearest multiple of 10 with integer division: 100
            // gives (100 - 10 + 5) / 10 * 10 = 90, and 97 gives 92 / 10 * 10 = 90.
            zoomSlider.Value = ((int)zoomSlider.Value - 10 + 5) / 10 * 10;
        }
        /// <summary>
        /// На нажатие кнопки в плюс 10% масштаба.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void ClickPlus(object sender, EventArgs e) {
            // The same rounding upward: 100 gives 115 / 10 * 10 = 110, and 103 gives 118 / 10 * 10
            // = 110.
            zoomSlider.Value = ((int)zoomSlider.Value + 10 + 5) / 10 * 10;
        }
        /// <summary>
        /// При изменении ползунка масштабирования.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Scale is multiplied by the ratio of the new slider value to the old one, so it stays
            // proportional to the slider value it had when Scale was last set to 1.0.
            var offsetChange = e.NewValue / e.OldValue;
            Scale *= offsetChange;
            // Before the page has shown a sheet there is no scroll position to keep.
            if(ScrollViewer is null) {
                return;
            }
            // The viewport centre stays fixed: its content position is scaled by the ratio and
            // half the viewport is subtracted again. With height 400, offset 300 and ratio 1.1,
            // the centre at 500 becomes 550 and top becomes 350.
            double verticalOffset = ScrollViewer.ViewportHeight / 2.0;
            double top = (ScrollViewer.VerticalOffset + verticalOffset) * offsetChange - verticalOffset;

            double horizontalOffset = ScrollViewer.ViewportWidth / 2.0;
            double left = (ScrollViewer.HorizontalOffset + horizontalOffset) * offsetChange - horizontalOffset;

            ScrollViewer.ScrollToHorizontalOffset(left);
            ScrollViewer.ScrollToVerticalOffset(top);
        }
        /// <summary>
        /// При перетаскивании рамки миниатюры.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e) {
            // The frame moves in miniature units, so each change is divided by the miniature
            // factor; at factor 0.1, a 5-unit drag scrolls 50 units.
            InvalidateScale(out var scale, out var xOffset, out var yOffset);
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + e.HorizontalChange / scale);
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + e.VerticalChange / scale);
        }
        /// <summary>
        /// При изменении макета.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void EditorCanvas_LayoutUpdated(object sender, EventArgs e) {
            // Runs on every layout pass of the canvas, so the frame follows scrolling, resizing
            // and zooming.
            InvalidateScale(out var scale, out var xOffset, out var yOffset);
            // The frame has the viewport's size in miniature units. It sits at the centring offset
            // plus the scroll offset, scaled the same way.
            zoomThumb.Width = ScrollViewer.ViewportWidth * scale;
            zoomThumb.Height = ScrollViewer.ViewportHeight * scale;
            Canvas.SetLeft(zoomThumb, xOffset + ScrollViewer.HorizontalOffset * scale);
            Canvas.SetTop(zoomThumb, yOffset + ScrollViewer.VerticalOffset * scale);
        }
        /// <summary>
        /// Поворота колесика мыши.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void EditorCanvas_MouseWheel(object sender, EventArgs e) {
            var wheelEventArgs = e as MouseWheelEventArgs;
            if(wheelEventArgs is not null) {
                wheelEventArgs.Handled = true;
                // With Ctrl held, the wheel scrolls vertically instead of zooming; a positive
                // delta lowers the offset and moves the view up.
                if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - wheelEventArgs.Delta);
                    return;
                }
                // Without Ctrl, the delta is divided by 10 and the result is rounded to a multiple
                // of 10: from 100, a delta of 120 gives (100 + 12 + 5) / 10 * 10 = 110, and -120
                // gives 93 / 10 * 10 = 90.
                zoomSlider.Value = ((int)zoomSlider.Value + wheelEventArgs.Delta / 10 + 5) / 10 * 10;
            }
        }
        /// <summary>
        /// При вычислении масштаба.
        /// </summary>
        /// <param name="scale">Результат масштабирования.</param>
        /// <param name="xOffset">Результат смещения по X.</param>
        /// <param name="yOffset">Результат смещения по Y.</param>
        private void InvalidateScale(out double scale, out double xOffset, out double yOffset) {
            // Uses the canvas size at the current zoom, since that is the extent the ScrollViewer
            // scrolls over.
            var canvasWidth = EditorCanvas.ActualWidth * Scale;
            var canvasHeight = EditorCanvas.ActualHeight * Scale;
            var width = zoomCanvas.ActualWidth;
            var height = zoomCanvas.ActualHeight;
            var zoomx = width / canvasWidth;
            var zoomy = height / canvasHeight;
            // The smaller ratio fits both dimensions while keeping the aspect, and the leftover
            // space is split evenly to centre the image: a 1000 by 500 canvas at Scale 1 in a 200
            // by 200 miniature gives factor 0.2, xOffset 0 and yOffset 50.
            scale = Math.Min(zoomx, zoomy);
            xOffset = (width - scale * canvasWidth) / 2.0;
            yOffset = (height - scale * canvasHeight) / 2.0;
        }

    }
}
