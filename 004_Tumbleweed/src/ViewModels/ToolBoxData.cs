/*
 * One toolbox entry: the key of its drawing resource, its caption, the functional element type it
 * creates when dropped on a sheet, and the size of its drawing in the toolbox.
 */
using System;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class ToolBoxData
    {
        public ToolBoxData(string drawingKey, string name, Type type, double width, double height)
        {
            DrawingKey = drawingKey;
            Name = name;
            Type = type;
            Width = width;
            Height = height;
        }

        public string DrawingKey { get; }
        public string Name { get; }
        public Type Type { get; }
        public double Width { get; }
        public double Height { get; }

        /// <summary>
        /// Data of a drag from the toolbox to a sheet.
        /// </summary>
        public DragObject ToDragObject() => new DragObject { ContentType = Type };
    }
}
