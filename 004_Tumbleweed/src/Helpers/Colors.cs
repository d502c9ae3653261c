/*
 * Fixed eight-entry brush table whose positions act as colour indexes, with lookups in both
 * directions.
 */
using System.Windows.Media;

namespace Tumbleweed.Helpers
{
    public class Colors
    {
#pragma warning disable CA1861 // It's OK
        /// <summary>
        /// The order defines the indexes returned and accepted below, so reordering changes what
        /// every index means.
        /// </summary>
        public static readonly SolidColorBrush[] BrushColors = new SolidColorBrush[8] { Brushes.Transparent, Brushes.Black, Brushes.White, Brushes.Aqua, Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.Yellow };
#pragma warning restore CA1861

        /// <summary>
        /// Returns the index of the specified color in a color array.
        /// </summary>
        /// <param name="brush">A color encoded as a SolodColorBrush.</param>
        /// <returns>The index of the color.</returns>
        public static int? GetIndexByBrush(SolidColorBrush brush)
        {
            int? result = null;
            int i = 0;
            if (brush != null)
            {
                while (result == null && i < BrushColors.Length)
                {
                    // Compares by string form rather than by reference, so a separately created
                    // brush of the same colour matches; for example, a new SolidColorBrush of
                    // Colors.Red gives index 5. The first match wins.
                    if (brush.ToString() == BrushColors[i].ToString())
                    {
                        result = i;
                    }
                    i++;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the color by its index.
        /// </summary>
        /// <param name="index">The index of the color.</param>
        /// <returns>A color encoded as a SolodColorBrush.</returns>
        public static SolidColorBrush GetBrushByIndex(int index)
        {
            SolidColorBrush result = null;
            // An index out of range gives null; a valid one returns the shared brush from the
            // table, not a copy.
            if (index >= 0 && index < BrushColors.Length)
            {
                result = BrushColors[index];
            }
            return result;
        }
    }
}
