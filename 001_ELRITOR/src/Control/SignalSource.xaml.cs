/*
 * Shows one signal name that the user can drag out as text. Holding the left button while moving
 * starts a Copy drag that carries the name as "Text" data. During the drag, an adorner on the main
 * window's pFrame layer draws the name. Each feedback event reads the screen cursor through
 * GetCursorPos, turns it into this control's coordinates and moves the adorner so its centre
 * follows the cursor. The adorner is added before the drag starts and removed once it ends.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Media;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Globalization;

namespace ELRITOR.Control
{
    /// <summary>
    /// SignalSource.xaml - Interaction logic
    /// </summary>
    public partial class SignalSource : UserControl
    {
        /// <summary>
        /// Holds the adorner for the current drag, so the feedback handler can move it.
        /// </summary>
        private DraggableAdorner myAdornment;
        /// <summary>
        /// Filled in by GetCursorPos on each feedback event.
        /// </summary>
        private PInPoint pointRef;

        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        private static extern void GetCursorPos(ref PInPoint p);

        public static readonly DependencyProperty SignalProperty =
            DependencyProperty.Register(nameof(SignalUser), typeof(string), typeof(SignalSource),
                                        new PropertyMetadata(null, OnSignalChange));

        public string SignalUser
        {
            get => (string)GetValue(SignalProperty);
            set => SetValue(SignalProperty, value);
        }

        private static void OnSignalChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a string value updates the visible text, so setting SignalUser to null leaves
            // the old text on screen.
            if (d is SignalSource source && e.NewValue is string text)
                source.textSignal.Text = text;
        }

        public SignalSource()
        {
            InitializeComponent();
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var data = new DataObject("Text", textSignal.Text);
                var layer = AdornerLayer.GetAdornerLayer((Application.Current.MainWindow as MainWindow).pFrame);
                myAdornment = new DraggableAdorner(this);
                layer.Add(myAdornment);
                // DoDragDrop blocks until the drop or the cancel, so the next line removes the
                // adorner after the drag has ended either way.
                DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
                layer.Remove(myAdornment);
            }
        }

        private void UserControl_PreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            GetCursorPos(ref pointRef);
            // Adding CenterOffset, which is minus half the control size, centres the adorner on
            // the cursor. For a 200x30 control with the cursor at screen point (500, 400), the
            // target is (400, 385) on screen, which PointFromScreen then turns into coordinates
            // relative to this control.
            Point position = PointFromScreen(pointRef.GetPoint(myAdornment.CenterOffset));
            myAdornment.Arrange(new Rect(position, myAdornment.DesiredSize));
        }

        /// <summary>
        /// Plain white box that holds a copy of the signal name taken when the drag starts; it
        /// draws the name at (5, 2) in 16-unit text.
        /// </summary>
        private class DraggableAdorner : Adorner
        {
            private string text;
            private Rect renderRect;
            private Brush renderBrush;
            public Point CenterOffset;

            public DraggableAdorner(SignalSource adornedElement) : base(adornedElement)
            {
                // The size is taken once, from the control's rendered size when the drag starts.
                renderRect = new Rect(adornedElement.RenderSize);
                text = adornedElement.textSignal.Text;
                // Turning off hit testing keeps the adorner from catching mouse and drop events
                // meant for the elements under the cursor.
                IsHitTestVisible = false;
                renderBrush = Brushes.White;
                CenterOffset = new Point(-renderRect.Width / 2, -renderRect.Height / 2);
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var typeface = new Typeface("Acrom");
                drawingContext.DrawRectangle(renderBrush, null, renderRect);
                drawingContext.DrawText(new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 16, Brushes.Black),
                                        new Point(5, 2));
            }
        }

        /// <summary>
        /// Two 32-bit integers in order X then Y, the layout GetCursorPos writes into.
        /// </summary>
        private struct PInPoint
        {
            public int X;
            public int Y;

            public PInPoint(int x, int y)
            {
                X = x;
                Y = y;
            }

            public PInPoint(double x, double y)
            {
                // The casts cut the fraction toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
                X = (int)x;
                Y = (int)y;
            }

            public Point GetPoint(double xOffset = 0, double yOffet = 0)
            {
                return new Point(X + xOffset, Y + yOffet);
            }

            public Point GetPoint(Point offset)
            {
                return new Point(X + offset.X, Y + offset.Y);
            }
        }
    }
}
