/*
 * Defines the RS-485 settings page, bound to an RS485ViewModel created in its constructor. Also
 * defines PInPoint, a pair of integer coordinates that converts to a WPF Point with an optional
 * offset.
 */
using System.Windows;
using System.Windows.Controls;
using ELRITOR.ModelView.ElritorDINViewModels;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews;

/// <summary>
/// Логика взаимодействия для RS485View.xaml
/// </summary>
public partial class RS485View : Page
{
    public RS485ViewModel viewModel { get; set; }

    public RS485View()
    {
        InitializeComponent();
        viewModel = new RS485ViewModel();
        DataContext = viewModel;
    }

    private void BodySV_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
    }
}

public struct PInPoint
{
    public int X;
    public int Y;
    public PInPoint(int x, int y)
    {
        X = x;
        Y = y;
    }
    /// <summary>
    /// The cast truncates toward zero, so (2.7, -2.7) is stored as (2, -2).
    /// </summary>
    public PInPoint(double x, double y)
    {
        X = (int)x;
        Y = (int)y;
    }
    /// <summary>
    /// Offsets are added as doubles, so fractions survive: X 3 with xOffset 0.5 gives 3.5.
    /// </summary>
    public Point GetPoint(double xOffset = 0, double yOffet = 0)
    {
        return new Point(X + xOffset, Y + yOffet);
    }
    public Point GetPoint(Point offset)
    {
        return new Point(X + offset.X, Y + offset.Y);
    }
}
