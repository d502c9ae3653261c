/*
 * Shows SIM link quality as four cumulative bar flags, plus a text description of the connection
 * state. A change to QualityLevel or to ConnectionSIM calls UpdateVisualState. That method maps
 * the quality number to 0–4 bars, sets Bar1 through Bar4 and reads Description from the enum
 * value's GetDescription helper. The bar flags have private setters, so they change only through
 * this path.
 */
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.Control
{
    /// <summary>
    /// Логика взаимодействия для SimCommunicationControl.xaml
    /// </summary>
    public partial class SimCommunicationControl : UserControl
    {
        public SimCommunicationControl()
        {
            InitializeComponent();
            // Default property values do not fire the change callbacks, so this call sets the
            // starting state: quality 99 gives zero bars.
            UpdateVisualState();
        }

        #region: Dependency Properties
        public static readonly DependencyProperty QualityLevelProperty =
            DependencyProperty.Register(nameof(QualityLevel),
                                        typeof(int),
                                        typeof(SimCommunicationControl),
                                        new PropertyMetadata(99, OnQualityLevelChanged));

        public int QualityLevel
        {
            get => (int)GetValue(QualityLevelProperty);
            set => SetValue(QualityLevelProperty, value);
        }

        public static readonly DependencyProperty Bar1Property =
            DependencyProperty.Register(nameof(Bar1), typeof(bool), typeof(SimCommunicationControl), new PropertyMetadata(false));
        public static readonly DependencyProperty Bar2Property =
            DependencyProperty.Register(nameof(Bar2), typeof(bool), typeof(SimCommunicationControl), new PropertyMetadata(false));
        public static readonly DependencyProperty Bar3Property =
            DependencyProperty.Register(nameof(Bar3), typeof(bool), typeof(SimCommunicationControl), new PropertyMetadata(false));
        public static readonly DependencyProperty Bar4Property =
            DependencyProperty.Register(nameof(Bar4), typeof(bool), typeof(SimCommunicationControl), new PropertyMetadata(false));

        /// <summary>
        /// Private setters mean the outside can only read these flags; UpdateVisualState computes
        /// them.
        /// </summary>
        public bool Bar1 { get => (bool)GetValue(Bar1Property); private set => SetValue(Bar1Property, value); }
        public bool Bar2 { get => (bool)GetValue(Bar2Property); private set => SetValue(Bar2Property, value); }
        public bool Bar3 { get => (bool)GetValue(Bar3Property); private set => SetValue(Bar3Property, value); }
        public bool Bar4 { get => (bool)GetValue(Bar4Property); private set => SetValue(Bar4Property, value); }

        public static readonly DependencyProperty ConnectionSIMProperty =
            DependencyProperty.Register(nameof(ConnectionSIM), typeof(ConnectionSIM), typeof(SimCommunicationControl),
                                        new PropertyMetadata(ConnectionSIM.disconnect, OnConnectionSIMChanged));

        public ConnectionSIM ConnectionSIM
        {
            get => (ConnectionSIM)GetValue(ConnectionSIMProperty);
            set => SetValue(ConnectionSIMProperty, value);
        }
        private static void OnConnectionSIMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (SimCommunicationControl)d;
            ctrl.UpdateVisualState();
        }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register(
                nameof(Description),
                typeof(string),
                typeof(SimCommunicationControl),
                new PropertyMetadata(string.Empty));

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }
        #endregion

        private static void OnQualityLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (SimCommunicationControl)d;
            ctrl.UpdateVisualState();
        }
        private void UpdateVisualState()
        {
            int bars = BarsFromQuality(QualityLevel);
            // The flags add up: three bars sets Bar1, Bar2 and Bar3 and clears Bar4.
            Bar1 = bars >= 1;
            Bar2 = bars >= 2;
            Bar3 = bars >= 3;
            Bar4 = bars >= 4;

            // If the helper returns null, Description gets an empty string.
            Description = (ConnectionSIM as Enum).GetDescription() ?? "";
        }
        /// <summary>
        /// Exactly 99 gives 0 bars. Up to 9 gives 1, 10–14 gives 2 and 15–22 gives 3. Any other
        /// value gives 4, including values above 99, while negative values give 1. For example, q =
        /// 12 gives 2 bars and q = 30 gives 4.
        /// </summary>
        private static int BarsFromQuality(int q)
        {
            if (q == 99) return 0;
            if (q <= 9) return 1;
            if (q <= 14) return 2;
            if (q <= 22) return 3;
            return 4;
        }
    }
}
