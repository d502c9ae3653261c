/*
 * Exposes a SelectedBrush, defaulting to the frozen black brush, behind a popup that hosts a
 * ColorPickerControl. Each time the popup opens, the picker captures the current brush for
 * Restore, and swatch syncing is deferred to Loaded priority so it runs after the popup's content
 * has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Tumbleweed.Controls
{
    public partial class ColorSwatchPicker
    {
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register(
                nameof(SelectedBrush),
                typeof(SolidColorBrush),
                typeof(ColorSwatchPicker),
                new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SolidColorBrush? SelectedBrush
        {
            get => (SolidColorBrush?)this.GetValue(SelectedBrushProperty);
            set => this.SetValue(SelectedBrushProperty, value);
        }

        public ColorSwatchPicker()
        {
            this.InitializeComponent();
            this.PalettePopup.Opened += this.PalettePopup_Opened;
        }

        private void PalettePopup_Opened(object? sender, EventArgs e)
        {
            this.ColorPicker.CaptureOriginalBrush();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                this.ColorPicker.SyncSwatchSelection();
            }));
        }
    }
}
