/*
 * The selection frame drawn while the mouse is dragged over the empty canvas. On release, the
 * entities inside the frame are selected and the frame goes away.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Tumbleweed.ViewModels;

namespace Tumbleweed.Controls
{
    /// <summary>
    /// Added over the canvas with the drag's start point. It draws the frame to the current pointer
    /// while the button is held, then removes itself on release.
    /// </summary>
    internal class RubberbandAdorner : Adorner
    {
        private readonly DiagramCanvas canvas;
        private readonly Point? startPoint;
        private Point? endPoint;
        /// <summary>
        /// A dashed pen whose dashes and gaps are both 2 pen widths long.
        /// </summary>
        private readonly Pen pen = new Pen(Brushes.LightSlateGray, 1) { DashStyle = new DashStyle(new double[] { 2 }, 1) };

        public RubberbandAdorner(DiagramCanvas canvas, Point? dragStartPoint) : base(canvas)
        {
            this.canvas = canvas;
            startPoint = dragStartPoint;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capture is taken on the first move with the button down, so the frame keeps
                // following the pointer outside the adorner. It is released if the button is found
                // up.
                if (!IsMouseCaptured)
                    CaptureMouse();
                endPoint = e.GetPosition(this);
                InvalidateVisual();
            }
            else if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            // A Rect from two points is normalized, so the drag direction does not matter. For
            // example, start (100,100) and end (20,20) give a frame at 20,20 that is 80 by 80, and
            // an entity at 30,30 of size 40 by 40 lies wholly inside it. Entities are only added
            // to the selection, never removed. A release without a move leaves endPoint null, so
            // nothing is selected.
            if (startPoint.HasValue && endPoint.HasValue && canvas.DataContext is DiagramViewModel diagram)
            {
                var frame = new Rect(startPoint.Value, endPoint.Value);
                foreach (var entity in diagram.Items.OfType<DiagramEntityViewModel>())
                {
                    if (frame.Contains(new Rect(entity.Left, entity.Top, entity.Width, entity.Height)))
                        entity.IsSelected = true;
                }
            }
            // Removing the adorner from its layer ends the frame.
            AdornerLayer.GetAdornerLayer(canvas)?.Remove(this);
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // A transparent background keeps the mouse events on the adorner while it is drawn.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            if (startPoint.HasValue && endPoint.HasValue)
                dc.DrawRectangle(Brushes.Transparent, pen, new Rect(startPoint.Value, endPoint.Value));
        }
    }
}
