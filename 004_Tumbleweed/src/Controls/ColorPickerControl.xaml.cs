/*
 * Lets the user pick a solid colour from swatch radio buttons, set its alpha with a transparency
 * slider, or open a sliding custom editor, and writes the result into the two-way SelectedBrush
 * property. Swatch clicks, slider moves and live editor changes all go through SetSelectedColor.
 * That method changes an unfrozen brush in place or assigns a new one, and a changed property
 * value makes OnSelectedBrushChanged re-sync the slider and the checked swatch. The
 * isUpdatingSelection and isUpdatingTransparencyFromBrush flags stop these handlers from feeding
 * back into each other. Closing the editor with a changed RGB adds it to a static, saved history
 * of at most nine colours that every instance shares. CaptureOriginalBrush must run before the
 * Restore button has anything to revert to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Tumbleweed.Helpers;
using Colors = System.Windows.Media.Colors;

namespace Tumbleweed.Controls
{
    public partial class ColorPickerControl
    {
        /// <summary>
        /// One counter for all instances. Interlocked.Increment gives each control its own radio
        /// group name, so the swatches of separate pickers never share a group.
        /// </summary>
        private static int nextColorSetId;
        /// <summary>
        /// Set while the slider is written from the brush, or the brush from the slider, so the
        /// other direction skips the echo instead of looping.
        /// </summary>
        private bool isUpdatingTransparencyFromBrush;
        /// <summary>
        /// Snapshot taken by CaptureOriginalBrush. RestoreColorButton reassigns a fresh clone of
        /// it.
        /// </summary>
        private SolidColorBrush? originalBrush;
        /// <summary>
        /// Set around swatch IsChecked changes made in code and around swatch-driven colour
        /// changes. RadioButton_Checked then ignores the check, and OnSelectedBrushChanged does not
        /// move the selection the user just made.
        /// </summary>
        private bool isUpdatingSelection;
        /// <summary>
        /// RGB of the colour when the editor opened, with alpha dropped. FinishHidingEditor
        /// compares against it to decide whether the colour really changed.
        /// </summary>
        private Color editorEntryRgb;
        /// <summary>
        /// Set true at the start of every slide, opening or closing, and cleared only by
        /// FinishHidingEditor.
        /// </summary>
        private bool isEditorOpen;
        /// <summary>
        /// Holds the addToHistory argument of the last collapse request until FinishHidingEditor
        /// runs, which can be after a close animation has finished.
        /// </summary>
        private bool pendingAddToHistory;
        private static readonly Duration EditorSlideDuration = new Duration(TimeSpan.FromMilliseconds(220));

        /// <summary>
        /// Every StopEditorSlide increments it. Each animation keeps the value it started with, and
        /// its Completed handler does nothing once a newer slide or stop has changed it.
        /// </summary>
        private int editorSlideToken;

        /// <summary>
        /// Two-way by default, so a binding on the host receives the picked brush. Null is allowed;
        /// the swatch sync reads it as transparent and the slider reads it as opaque.
        /// </summary>
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register(
                nameof(SelectedBrush),
                typeof(SolidColorBrush),
                typeof(ColorPickerControl),
                new FrameworkPropertyMetadata(
                    default(SolidColorBrush?),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedBrushChanged));

        /// <summary>
        /// Static, so the nine-colour history is shared by every picker and loaded once, when the
        /// type is first initialised.
        /// </summary>
        public static readonly ObservableCollection<SolidColorBrush> AdditionalColors =
            CreateAdditionalColors();

        public SolidColorBrush? SelectedBrush
        {
            get => (SolidColorBrush?)this.GetValue(SelectedBrushProperty);
            set => this.SetValue(SelectedBrushProperty, value);
        }

        /// <summary>
        /// For example, the first picker created gets "ColorSet_1" and the second gets
        /// "ColorSet_2".
        /// </summary>
        public string ColorSetGroupName { get; } =
            "ColorSet_" + Interlocked.Increment(ref nextColorSetId);

        public ColorPickerControl()
        {
            this.InitializeComponent();

            // The slider position is refreshed once the control is loaded, because a brush set
            // earlier may have arrived while the slider did not yet exist.
            this.Loaded += (_, _) =>
            {
                this.SyncTransparencySliderFromBrush();
            };

            // Hiding the picker collapses an open editor at once, without animation, and still
            // records a changed colour in the history.
            this.IsVisibleChanged += ColorPickerControl_IsVisibleChanged;
            this.CustomColorEditor.ColorChanged += this.CustomColorEditor_ColorChanged;
        }

        private void ColorPickerControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                this.CollapseCustomColorEditor(addToHistory: true, animate: false);
            }
        }

        /// <summary>
        /// Loads the saved colours before attaching the handler, so loading triggers no saves.
        /// After that, every add or remove saves the whole list.
        /// </summary>
        private static ObservableCollection<SolidColorBrush> CreateAdditionalColors()
        {
            ObservableCollection<SolidColorBrush> colors = new();
            AdditionalColorPaletteStore.Load(colors);
            colors.CollectionChanged += (_, _) => AdditionalColorPaletteStore.Save(colors);
            return colors;
        }

        /// <summary>
        /// The clone keeps later in-place edits to SelectedBrush by SetSelectedColor from changing
        /// the saved original.
        /// </summary>
        internal void CaptureOriginalBrush()
        {
            this.originalBrush = CloneBrush(this.SelectedBrush);
        }

        /// <summary>
        /// Checks the swatch that stands for the current colour, or unchecks every swatch if none
        /// matches. It is skipped before load because the radio buttons it searches are not in the
        /// visual tree yet.
        /// </summary>
        internal void SyncSwatchSelection()
        {
            if (this.isUpdatingSelection || !this.IsLoaded)
            {
                return;
            }

            Color selected = this.SelectedBrush?.Color ?? Colors.Transparent;
            // A swatch that is already checked and still matches is kept. When the same colour is
            // both a preset and a history entry, the one the user picked stays checked.
            RadioButton? checkedMatch = this.FindCheckedMatchingSwatch(selected);
            RadioButton? match = checkedMatch ?? this.FindBestMatchingSwatch(selected);

            try
            {
                this.isUpdatingSelection = true;
                if (match != null)
                {
                    match.IsChecked = true;
                }
                else
                {
                    // Without this loop, an unmatched colour would leave the previously checked
                    // swatch selected.
                    foreach (RadioButton rb in this.EnumerateSwatchRadioButtons())
                    {
                        rb.IsChecked = false;
                    }
                }
            }
            finally
            {
                this.isUpdatingSelection = false;
            }
        }

        /// <summary>
        /// Copies only the colour into a new brush, so the result is unfrozen and separate from the
        /// source.
        /// </summary>
        private static SolidColorBrush? CloneBrush(SolidColorBrush? brush)
        {
            return brush == null ? null : new SolidColorBrush(brush.Color);
        }

        /// <summary>
        /// Fires only when a different brush object is assigned; in-place Color changes made by
        /// SetSelectedColor do not reach it. The slider follows the new alpha even while the picker
        /// is hidden.
        /// </summary>
        private static void OnSelectedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPickerControl control = (ColorPickerControl)d;
            control.SyncTransparencySliderFromBrush();
            if (!control.IsVisible || control.isUpdatingSelection)
            {
                return;
            }

            // A change of alpha alone keeps the current swatch. For example, #FFFF0000 to
            // #80FF0000 has equal R, G and B, so it returns here.
            if (e.OldValue is SolidColorBrush oldBrush
                && e.NewValue is SolidColorBrush newBrush
                && oldBrush.Color.R == newBrush.Color.R
                && oldBrush.Color.G == newBrush.Color.G
                && oldBrush.Color.B == newBrush.Color.B)
            {
                return;
            }

            control.SyncSwatchSelection();
        }

        private void SyncTransparencySliderFromBrush()
        {
            if (this.isUpdatingTransparencyFromBrush || this.TransparencySlider == null)
            {
                return;
            }

            // A null brush counts as opaque, so the slider shows no transparency.
            byte alpha = this.SelectedBrush?.Color.A ?? 255;
            try
            {
                this.isUpdatingTransparencyFromBrush = true;
                this.TransparencySlider.Value = ColorTransparency.ToPercent(alpha);
            }
            finally
            {
                this.isUpdatingTransparencyFromBrush = false;
            }
        }

        /// <summary>
        /// The inverse of the slider sync. It gives 255, opaque, when the slider does not exist.
        /// </summary>
        private byte GetAlphaFromSlider()
        {
            return this.TransparencySlider == null
                ? (byte)255
                : ColorTransparency.ToAlpha(this.TransparencySlider.Value);
        }

        /// <summary>
        /// An unfrozen brush is changed in place, so consumers bound to that brush see the new
        /// colour without SelectedBrush changing. A null brush or a frozen one, such as a shared
        /// Brushes value, is replaced with a new brush instead.
        /// </summary>
        private void SetSelectedColor(Color color)
        {
            SolidColorBrush? brush = this.SelectedBrush;
            if (brush != null && !brush.IsFrozen)
            {
                if (brush.Color != color)
                {
                    brush.Color = color;
                }

                return;
            }

            this.SelectedBrush = new SolidColorBrush(color);
        }

        /// <summary>
        /// Color is a struct, so this edits a copy. For example, a red swatch with the slider at
        /// alpha 128 gives #80FF0000.
        /// </summary>
        private Color ApplyCurrentTransparency(Color color)
        {
            color.A = this.GetAlphaFromSlider();
            return color;
        }

        private void AddColorButton_Click(object sender, RoutedEventArgs e)
        {
            // A second click while the editor is open must not restart the slide or overwrite the
            // entry colour.
            if (this.isEditorOpen)
            {
                return;
            }

            // With no brush, the editor starts at black.
            Color entryColor = this.SelectedBrush?.Color ?? Colors.Black;
            this.editorEntryRgb = Color.FromRgb(entryColor.R, entryColor.G, entryColor.B);
            this.CustomColorEditor.InitializeFrom(entryColor);
            this.SlideCustomColorEditor(open: true);
        }

        private void CustomColorEditor_ColorChanged(object? sender, EventArgs e)
        {
            this.ApplyEditorColorLive();
        }

        private void BackFromEditorButton_Click(object sender, RoutedEventArgs e)
        {
            this.CollapseCustomColorEditor(addToHistory: true, animate: true);
        }

        /// <summary>
        /// Pushes the editor color into SelectedBrush immediately.
        /// </summary>
        private void ApplyEditorColorLive()
        {
            // Also moves the slider to whatever alpha the editor's colour carries.
            this.SetSelectedColor(this.CustomColorEditor.SelectedColor);
            this.SyncTransparencySliderFromBrush();
        }

        /// <summary>
        /// Animates the host's X offset from the slide distance to 0 when opening, or from the
        /// current offset to the distance when closing. The palette and editor are both visible
        /// during the slide. On completion, opening hides the palette and closing calls
        /// FinishHidingEditor.
        /// </summary>
        private void SlideCustomColorEditor(bool open)
        {
            this.StopEditorSlide();
            // Read after StopEditorSlide has incremented the token, so only this animation's
            // Completed handler will match it.
            int slideToken = this.editorSlideToken;

            this.isEditorOpen = true;
            this.PaletteView.Visibility = Visibility.Visible;
            this.EditorSlideHost.Visibility = Visibility.Visible;
            this.SetEditorChrome(editorVisible: true);

            double distance = this.GetEditorSlideDistance();
            if (open)
            {
                // Moves the editor aside before it is laid out, so it does not flash at offset 0
                // when it becomes visible.
                this.EditorSlideTransform.X = distance;
            }

            // Forcing layout gives the newly visible host a real ActualWidth, so the distance is
            // read again.
            this.EditorSlideHost.UpdateLayout();
            distance = this.GetEditorSlideDistance();

            // A close starts from the live offset, so closing halfway through an opening slide
            // reverses from where it stopped.
            double from = open
                ? distance
                : (double)this.EditorSlideTransform.GetValue(TranslateTransform.XProperty);
            double to = open ? 0 : distance;

            // Removing any animation first lets the local X value take effect as the starting
            // point.
            this.EditorSlideTransform.BeginAnimation(TranslateTransform.XProperty, null);
            this.EditorSlideTransform.X = from;

            DoubleAnimation animation = new()
            {
                From = from,
                To = to,
                Duration = EditorSlideDuration,
                EasingFunction = new CubicEase { EasingMode = open ? EasingMode.EaseOut : EasingMode.EaseIn },
                FillBehavior = FillBehavior.HoldEnd,
            };

            animation.Completed += (_, _) =>
            {
                if (slideToken != this.editorSlideToken)
                {
                    return;
                }

                // The animation is removed and its end value stored locally, so later writes to X
                // are not hidden by the HoldEnd fill.
                this.EditorSlideTransform.BeginAnimation(TranslateTransform.XProperty, null);
                this.EditorSlideTransform.X = to;

                if (open)
                {
                    this.PaletteView.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.FinishHidingEditor();
                }
            };

            this.EditorSlideTransform.BeginAnimation(TranslateTransform.XProperty, animation);
        }

        /// <summary>
        /// Tries the host's actual width, then the editor's actual width, then the editor's set
        /// Width, and finally the fixed 163, using the first that is not below 1.
        /// </summary>
        private double GetEditorSlideDistance()
        {
            double distance = this.EditorSlideHost.ActualWidth;
            if (distance < 1)
            {
                distance = this.CustomColorEditor.ActualWidth;
            }

            if (distance < 1)
            {
                distance = this.CustomColorEditor.Width;
            }

            if (distance < 1)
            {
                distance = 163;
            }

            return distance;
        }

        /// <summary>
        /// Freezes any running slide at its current offset. The token is incremented before the
        /// null check, so pending Completed handlers are ignored even before the template parts
        /// exist.
        /// </summary>
        private void StopEditorSlide()
        {
            this.editorSlideToken++;

            if (this.EditorSlideTransform == null)
            {
                return;
            }

            double current = (double)this.EditorSlideTransform.GetValue(TranslateTransform.XProperty);
            this.EditorSlideTransform.BeginAnimation(TranslateTransform.XProperty, null);
            this.EditorSlideTransform.X = current;
        }

        private void SetEditorChrome(bool editorVisible)
        {
            // The Back button shows only while the editor is visible, and the Restore button only
            // while the palette is.
            if (this.BackFromEditorButton != null)
            {
                this.BackFromEditorButton.Visibility = editorVisible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }

            if (this.RestoreColorButton != null)
            {
                this.RestoreColorButton.Visibility = editorVisible
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }

        /// <summary>
        /// Restores the palette view and resets the offset to 0. It then either adds the changed
        /// RGB to the history, which later selects it, or re-syncs the swatches to the current
        /// brush.
        /// </summary>
        private void FinishHidingEditor()
        {
            if (this.EditorSlideHost != null)
            {
                this.EditorSlideHost.Visibility = Visibility.Collapsed;
            }

            if (this.PaletteView != null)
            {
                this.PaletteView.Visibility = Visibility.Visible;
            }

            if (this.EditorSlideTransform != null)
            {
                this.EditorSlideTransform.BeginAnimation(TranslateTransform.XProperty, null);
                this.EditorSlideTransform.X = 0;
            }

            this.SetEditorChrome(editorVisible: false);
            this.isEditorOpen = false;

            Color finalRgb = Color.FromRgb(
                this.CustomColorEditor.SelectedColor.R,
                this.CustomColorEditor.SelectedColor.G,
                this.CustomColorEditor.SelectedColor.B);

            // For example, opening at #FF0000 and leaving through Back at #00FF00 adds it to the
            // history. Leaving at #FF0000, or through Restore or a swatch click, adds nothing.
            if (this.pendingAddToHistory
                && finalRgb != this.editorEntryRgb)
            {
                this.RememberAdditionalColor(finalRgb);
            }
            else
            {
                this.SyncSwatchSelection();
            }
        }

        private void CollapseCustomColorEditor(bool addToHistory, bool animate)
        {
            // Returns early unless the editor is open or its host is still visible, so collapse
            // calls from visibility changes and swatch clicks usually do nothing.
            bool editorVisible = this.isEditorOpen
                || (this.EditorSlideHost != null && this.EditorSlideHost.Visibility == Visibility.Visible);

            if (!editorVisible)
            {
                return;
            }

            this.pendingAddToHistory = addToHistory;

            if (!animate)
            {
                // Cancelling the slide first stops a pending Completed handler from running
                // FinishHidingEditor a second time.
                this.StopEditorSlide();
                this.FinishHidingEditor();
                return;
            }

            this.SlideCustomColorEditor(open: false);
        }

        /// <summary>
        /// Reuses a history brush with the same RGB instead of adding a duplicate. When the history
        /// already holds 9, the oldest, at index 0, is removed before the new one is added; for
        /// example, a tenth colour drops the first. Each change is saved.
        /// </summary>
        private void RememberAdditionalColor(Color rgb)
        {
            SolidColorBrush? historyBrush = FindAdditionalColorByRgb(rgb);
            if (historyBrush == null)
            {
                if (AdditionalColors.Count == 9)
                {
                    AdditionalColors.RemoveAt(0);
                }

                historyBrush = new SolidColorBrush(rgb);
                AdditionalColors.Add(historyBrush);
            }

            // Deferred to Loaded priority so the items control has generated a container for the
            // new brush before it is selected.
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Loaded,
                new Action(() => this.SelectAddedSwatch(historyBrush!)));
        }

        /// <summary>
        /// Alpha is ignored, so colours that differ only in transparency count as the same entry.
        /// </summary>
        private static SolidColorBrush? FindAdditionalColorByRgb(Color rgb)
        {
            foreach (SolidColorBrush brush in AdditionalColors)
            {
                if (brush != null
                    && brush.Color.R == rgb.R
                    && brush.Color.G == rgb.G
                    && brush.Color.B == rgb.B)
                {
                    return brush;
                }
            }

            return null;
        }

        private void RestoreColorButton_Click(object sender, RoutedEventArgs e)
        {
            // Collapses without recording history, then reverts to a clone of the captured
            // original. If nothing was captured, the brush becomes null.
            this.CollapseCustomColorEditor(addToHistory: false, animate: false);
            this.SelectedBrush = CloneBrush(this.originalBrush);
        }

        /// <summary>
        /// Group names are set as each swatch loads, so history swatches generated from the
        /// template join this instance's group.
        /// </summary>
        private void ColorSwatchRadioButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radioButton)
            {
                radioButton.GroupName = this.ColorSetGroupName;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.isUpdatingSelection)
            {
                return;
            }

            // Only checks made by the user get past the guard. The swatch's RGB is combined with
            // the slider's current alpha.
            if (e.OriginalSource is RadioButton { Background: SolidColorBrush brush })
            {
                // An open editor slides shut without adding to the history.
                this.CollapseCustomColorEditor(addToHistory: false, animate: true);
                try
                {
                    this.isUpdatingSelection = true;
                    this.SetSelectedColor(this.ApplyCurrentTransparency(brush.Color));
                }
                finally
                {
                    this.isUpdatingSelection = false;
                }
            }
        }

        /// <summary>
        /// Keeps the RGB and replaces only the alpha; a null brush is treated as black. The flag
        /// stops the slider sync from writing its value back.
        /// </summary>
        private void TransparencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.IsLoaded || this.isUpdatingTransparencyFromBrush)
            {
                return;
            }

            Color color = this.SelectedBrush?.Color ?? Colors.Black;
            color.A = this.GetAlphaFromSlider();
            try
            {
                this.isUpdatingTransparencyFromBrush = true;
                this.SetSelectedColor(color);
            }
            finally
            {
                this.isUpdatingTransparencyFromBrush = false;
            }
        }

        /// <summary>
        /// Returns the first checked swatch whose colour matches at least on RGB.
        /// </summary>
        private RadioButton? FindCheckedMatchingSwatch(Color selected)
        {
            foreach (RadioButton rb in this.EnumerateSwatchRadioButtons())
            {
                if (rb.IsChecked == true
                    && TryGetSwatchColor(rb, out Color swatch)
                    && GetColorMatchScore(selected, swatch) > 0)
                {
                    return rb;
                }
            }

            return null;
        }

        /// <summary>
        /// The generated container may be the RadioButton itself or a wrapper; for a wrapper, the
        /// first RadioButton in its visual subtree is used. UpdateLayout is called first so the
        /// container exists.
        /// </summary>
        private void SelectAddedSwatch(SolidColorBrush brush)
        {
            if (brush == null || this.AdditionalColorsHost == null)
            {
                return;
            }

            this.AdditionalColorsHost.UpdateLayout();
            DependencyObject? container = this.AdditionalColorsHost.ItemContainerGenerator
                .ContainerFromItem(brush);

            RadioButton? radioButton = container as RadioButton;
            if (radioButton == null && container != null)
            {
                List<RadioButton> list = new();
                CollectVisualChildren(container, list);
                if (list.Count > 0)
                {
                    radioButton = list[0];
                }
            }

            if (radioButton == null)
            {
                return;
            }

            try
            {
                this.isUpdatingSelection = true;
                radioButton.IsChecked = true;
            }
            finally
            {
                this.isUpdatingSelection = false;
            }
        }

        /// <summary>
        /// The highest score wins. On a tie, a swatch outside AdditionalColorsHost replaces one
        /// inside it, because bestInPalette starts true. For example, opaque red present in both
        /// lists at score 2 resolves to the one outside the history.
        /// </summary>
        private RadioButton? FindBestMatchingSwatch(Color selected)
        {
            RadioButton? best = null;
            int bestScore = 0;
            bool bestInPalette = true;
            foreach (RadioButton rb in this.EnumerateSwatchRadioButtons())
            {
                if (!TryGetSwatchColor(rb, out Color color))
                {
                    continue;
                }

                int score = GetColorMatchScore(selected, color);
                if (score == 0)
                {
                    continue;
                }

                bool inPalette = this.AdditionalColorsHost != null
                    && IsVisualDescendant(rb, this.AdditionalColorsHost);

                if (score > bestScore || (score == bestScore && bestInPalette && !inPalette))
                {
                    best = rb;
                    bestScore = score;
                    bestInPalette = inPalette;
                }
            }

            return best;
        }

        /// <summary>
        /// Collects every RadioButton under PaletteView depth-first, covering both preset and
        /// history swatches.
        /// </summary>
        private IEnumerable<RadioButton> EnumerateSwatchRadioButtons()
        {
            List<RadioButton> buttons = new();
            CollectVisualChildren(this.PaletteView, buttons);
            return buttons;
        }

        /// <summary>
        /// Matching children are added and still searched, so nested matches are found too.
        /// </summary>
        private static void CollectVisualChildren<T>(DependencyObject? parent, List<T> results)
            where T : DependencyObject
        {
            if (parent == null)
            {
                return;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    results.Add(match);
                }

                CollectVisualChildren(child, results);
            }
        }

        /// <summary>
        /// Walks up the visual parents until it reaches the ancestor or the root.
        /// </summary>
        private static bool IsVisualDescendant(DependencyObject child, DependencyObject ancestor)
        {
            DependencyObject? current = child;
            while (current != null)
            {
                if (ReferenceEquals(current, ancestor))
                {
                    return true;
                }

                current = VisualTreeHelper.GetParent(current);
            }

            return false;
        }

        /// <summary>
        /// Background is used first, and DataContext serves as the fallback for swatches whose
        /// background is not a solid brush.
        /// </summary>
        private static bool TryGetSwatchColor(RadioButton radio, out Color color)
        {
            if (radio.Background is SolidColorBrush background)
            {
                color = background.Color;
                return true;
            }

            if (radio.DataContext is SolidColorBrush dataBrush)
            {
                color = dataBrush.Color;
                return true;
            }

            color = default;
            return false;
        }

        /// <summary>
        /// Scores 2 for an exact match including alpha, 1 for an RGB-only match and 0 otherwise.
        /// For example, #80FF0000 against #FFFF0000 scores 1.
        /// </summary>
        private static int GetColorMatchScore(Color selected, Color swatch)
        {
            if (selected.Equals(swatch))
            {
                return 2;
            }

            if (selected.R == swatch.R
                && selected.G == swatch.G
                && selected.B == swatch.B)
            {
                return 1;
            }

            return 0;
        }
    }
}
