/*
 * Integer coordinate pair that converts to a WPF Point, either plain or shifted by a given offset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace ELRITOR.View.HibiscusViews.ExpansionModules
{
    public struct PInPoint
    {
        public int X, Y;

        public PInPoint(int x, int y) 
        {
            X = x; 
            Y = y;
        }
        public PInPoint(double x, double y) 
        {
            // The (int) cast truncates toward zero, so 3.7 becomes 3 and -2.5 becomes -2.
            X = (int)x; 
            Y = (int)y;
        }

        public Point GetPoint(double xOffset=0.0d, double yOffet=0.0d) => new Point(X + xOffset, Y + yOffet);
        public Point GetPoint(Point offset) => new Point(X + offset.X, Y + offset.Y);
    }
}
