/*
 * Holds a position as whole-number X and Y and turns it into a WPF Point, optionally shifted by an
 * offset given as two doubles or as a Point.
 */
using System.Windows;

namespace ELRITOR.View.HibiscusViews.SettingsViews
{
    public struct PInPoint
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
            // The casts truncate toward zero, so (2.9, -1.5) becomes (2, -1).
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
