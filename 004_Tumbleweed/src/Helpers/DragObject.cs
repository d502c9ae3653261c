/*
 * Carries the dragged item's content type and an optional desired size.
 */
using System;
using System.Windows;

namespace Tumbleweed.Helpers
{
    public class DragObject
    {
        public Type ContentType { get; set; }
        public Size? DesiredSize { get; set; }
    }
}
