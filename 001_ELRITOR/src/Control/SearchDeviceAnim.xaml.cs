/*
 * Draws one dot per found device at a random spot in a half-ring above the bottom of the canvas.
 * SearchedDevicesCount is a dependency property, and every change copies the new count into
 * countDevice and calls Clear, which empties the canvas and draws it again through
 * UpdateDotsDevices. The constructor reads the default count of zero, so nothing is drawn until a
 * count is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ELRITOR.Control
{
    public enum ModeWorkPort
    {
        Unactive = 0,
        Active_A = 1,
        Active_B = 2,
        Active_A1 = 3,
        Active_B1 = 4
    }

    /// <summary>
    /// SearchDeviceAnim.xaml - Interaction logic
    /// </summary>
    public partial class SearchDeviceAnim : UserControl
    {
        /// <summary>
        /// Copy of SearchedDevicesCount that UpdateDotsDevices reads; it is kept in step only by
        /// the change callback and the constructor.
        /// </summary>
        private int countDevice;
        private Random random = new Random();

        public static readonly DependencyProperty SearchedDevicesProp =
            DependencyProperty.Register(nameof(SearchedDevicesCount), typeof(int), typeof(SearchDeviceAnim),
                                        new PropertyMetadata(0, OnSearchedDevicesChanged));

        public int SearchedDevicesCount
        {
            get => (int)GetValue(SearchedDevicesProp);
            set => SetValue(SearchedDevicesProp, value);
        }

        private static void OnSearchedDevicesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is SearchDeviceAnim anim)
            {
                anim.countDevice = (int)args.NewValue;
                anim.Clear();
            }
        }

        public SearchDeviceAnim()
        {
            InitializeComponent();
            countDevice = SearchedDevicesCount;
            UpdateDotsDevices();
        }

        public void Clear()
        {
            CanvasSearch.Children.Clear();
            UpdateDotsDevices();
        }

        public void UpdateDotsDevices()
        {
            // A count of zero leaves the canvas empty.
            if (countDevice == 0)
                return;

            for (int i = 0; i < countDevice; i++)
            {
                // Random.Next excludes its upper bound, so the radius runs from 40 to 119 and the
                // angle from 0 to 179 degrees.
                int radius = random.Next(40, 120);
                double angle = random.Next(0, 180);
                angle = angle * Math.PI / 180;
                // The sine stays at zero or above for these angles, so y is never negative and
                // every dot sits on or above the canvas bottom; angles above 90 give a negative x.
                // For example, radius 100 at 90 degrees gives x = 0 and y = 100.
                int x = (int)(radius * Math.Cos(angle));
                int y = (int)(radius * Math.Sin(angle));

                var dot = new DotFoundedDevice();
                Canvas.SetLeft(dot, x);
                Canvas.SetBottom(dot, y);
                CanvasSearch.Children.Add(dot);
            }
        }
    }
}
