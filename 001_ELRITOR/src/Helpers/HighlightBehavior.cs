/*
 * Colours known phrases inside a TextBlock by rebuilding its Inlines whenever Text changes or the
 * behavior is attached. The text is split into plain runs and coloured runs, one for each
 * occurrence of the three listed phrases. Text that contains "Elritor" anywhere is shown whole in
 * black, with no phrase colouring.
 */
using Microsoft.Xaml.Behaviors;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ELRITOR.Helpers
{
    public class HighlightBehavior : Behavior<TextBlock>
    {
        /// <summary>
        /// Setting this property rebuilds the inlines through OnTextChanged. The TextBlock's own
        /// Text property is never read.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
           DependencyProperty.Register(
              "Text",
              typeof(string),
              typeof(HighlightBehavior),
              new PropertyMetadata(null, OnTextChanged));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightBehavior)d).UpdateInlines();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Text may be set before attachment, when AssociatedObject is still null and
            // UpdateInlines returns early, so the inlines are built again here.
            UpdateInlines();
        }

        private void UpdateInlines()
        {
            var tb = AssociatedObject;
            if (tb == null) return;

            // Clearing happens before the empty check, so null or empty Text leaves the block
            // empty.
            tb.Inlines.Clear();

            if (string.IsNullOrEmpty(Text))
                return;

            var text = Text;

            if (text.Contains("Elritor"))
            {
                tb.Inlines.Add(new Run(text) { Foreground = Brushes.Black });
                return;
            }

            var rules = new[]
            {
                ("Установлена синхронизация с", Brushes.Green),
                ("Потерян источник синхронизации времени", Brushes.Red),
                ("Синхронизация времени не выполняется", Brushes.Red)
            };

            int pos = 0;

            while (pos < text.Length)
            {
                // Takes the earliest occurrence of any phrase at or after pos, using an ordinal
                // search. OrderBy is stable, so on a tie the rule listed first wins.
                var match = rules
                    .Select(r => new { r.Item1, r.Item2, Index = text.IndexOf(r.Item1, pos, StringComparison.Ordinal) })
                    .Where(x => x.Index >= 0)
                    .OrderBy(x => x.Index)
                    .FirstOrDefault();

                if (match == null)
                {
                    tb.Inlines.Add(new Run(text.Substring(pos)));
                    break;
                }

                if (match.Index > pos)
                    tb.Inlines.Add(new Run(text.Substring(pos, match.Index - pos)));

                tb.Inlines.Add(new Run(match.Item1) { Foreground = match.Item2 });

                // Scanning resumes after the coloured phrase. For example, "ab" followed by a
                // phrase and then "c" produces the runs "ab", the coloured phrase and "c".
                pos = match.Index + match.Item1.Length;
            }
        }
    }

}
