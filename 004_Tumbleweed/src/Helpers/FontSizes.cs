/*
 * Holds the fixed list of font sizes offered for selection and maps between a size and its
 * position in that list, returning null when there is no match.
 */
namespace Tumbleweed.Helpers
{
    public class FontSizes
    {
        public static readonly double[] Sizes = new double[] { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32, 34, 36, 40, 44, 48, 54, 72 };

        /// <summary>
        /// Matches exactly: 14 gives index 9, while 15 gives null.
        /// </summary>
        public static int? GetIndexBySize(double size)
        {
            int? index = null;
            for (int i = 0; index == null && i < Sizes.Length; ++i)
            {
                if (size == Sizes[i])
                {
                    index = i;
                }
            }
            return index;
        }

        public static double? GetSizeByIndex(int index)
        {
            double? size = null;
            if (index >= 0 && index < Sizes.Length)
            {
                size = Sizes[index];
            }
            return size;
        }
    }
}
