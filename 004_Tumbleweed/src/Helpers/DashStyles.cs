/*
 * Fixed table of five dash patterns, stored as integer dash/gap pairs and handed out as WPF
 * DoubleCollections, with lookups between a pattern and its row index.
 */
using System.Windows.Media;

namespace Tumbleweed.Helpers
{
    /// <summary>
    /// Ключи массива dashes, совпадают с ключами в RegularPolygon.Dashes
    /// </summary>
    public class DashStyles
    {
#pragma warning disable CA1861 // It's OK
        /// <summary>
        /// Each row is a stroke dash array of dash length, then gap length; row 0 has a zero gap
        /// and so draws an unbroken line.
        /// </summary>
        private static readonly int[,] dashes = new int[,] { { 100, 0 }, { 1, 2 }, { 1, 3 }, { 1, 4 }, { 2, 3 } };
#pragma warning restore CA1861

        /// <summary>
        /// Конвертация массива пар целых чисел в массив пар даблов.
        /// </summary>
        public static DoubleCollection[] Dashes
        {
            get
            {
                // Length of a two-dimensional array counts all ten elements, so halving it gives
                // the five rows. Every read builds new collections, so callers may change the
                // result freely.
                DoubleCollection[] result = new DoubleCollection[dashes.Length / 2];
                for (int i = 0; i < dashes.Length / 2; i++)
                {
                    result[i] = new DoubleCollection();
                    result[i].Add(dashes[i, 0]);
                    result[i].Add(dashes[i, 1]);
                }
                return result;
            }
        }

        /// <summary>
        /// Возвращает индекс заданного DashStyle в массиве dashes.
        /// </summary>
        /// <param name="dashStyle">Задан в виде DoubleCollection из 2-х элементов.</param>
        /// <returns>Индекс</returns>
        public static int? GetIndexByDashStyle(DoubleCollection dashStyle)
        {
            int? result = null;
            int i = 0;
            if (dashStyle != null && dashStyle.Count == 2)
            {
                while (result == null && i < dashes.Length / 2)
                {
                    // Values are truncated to int before comparing, so { 1.9, 2 } matches row 1; a
                    // collection that does not hold exactly two values never matches.
                    if ((int)dashStyle[0] == dashes[i, 0] && (int)dashStyle[1] == dashes[i, 1])
                    {
                        result = i;
                    }
                    i++;
                }
            }
            return result;
        }

        /// <summary>
        /// Возвращает значение DashStyle по его индексу в массиве dashes.
        /// </summary>
        /// <param name="index">Значение индекса.</param>
        /// <returns>В виде DoubleCollection из 2-х элементов.</returns>
        public static DoubleCollection GetDashStyleByIndex(int index)
        {
            DoubleCollection result = null;
            // Returns a new collection on each call, or null for an index outside 0 to 4.
            if (index >= 0 && index < dashes.Length / 2)
            {
                result = new DoubleCollection();
                result.Add(dashes[index, 0]);
                result.Add(dashes[index, 1]);
            }
            return result;
        }
    }
}
