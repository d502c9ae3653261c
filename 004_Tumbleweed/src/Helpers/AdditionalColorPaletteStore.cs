/*
 * Keeps the user's extra palette colours in a text file in the local application data folder, one
 * colour string per line, at most nine. Load replaces an observable collection's contents with the
 * parsed colours, and Save writes the collection back. Both force alpha to 255, so only opaque
 * colours are ever kept. File errors are absorbed: a failed load empties the collection and a
 * failed save is ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace Tumbleweed.Helpers
{
    /// <summary>
    /// Loads and saves user-defined additional palette colors.
    /// The colors are stored one per line in a file under the local application
    /// data folder, keyed by publisher/product.
    /// </summary>
    internal static class AdditionalColorPaletteStore
    {
        /// <summary>
        /// Caps both how many lines Save writes and how many colours ParseColors returns.
        /// </summary>
        internal const int MaxColors = 9;
        private static readonly string PaletteFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PRIRONOR",
            "Tumbleweed",
            "additional-colors.txt");

        public static void Load(ObservableCollection<SolidColorBrush> colors)
        {
            // A null collection or a missing file leaves the collection exactly as it was; only an
            // existing file replaces its contents.
            if (colors == null || !File.Exists(PaletteFilePath))
            {
                return;
            }

            try
            {
                var savedColors = ParseColors(File.ReadAllLines(PaletteFilePath));
                colors.Clear();
                foreach (var color in savedColors)
                {
                    // This is an opaque RGB palette. Normalizing the alpha
                    // channel ensures XAML serialization cannot emit ^FF.
                    colors.Add(new SolidColorBrush(ToOpaque(color)));
                }
            }
            catch (IOException)
            {
                // Clearing on failure means a read error also discards whatever the collection
                // held before.
                colors.Clear();
            }
            catch (UnauthorizedAccessException)
            {
                colors.Clear();
            }
        }

        public static void Save(ObservableCollection<SolidColorBrush> colors)
        {
            if (colors == null)
            {
                return;
            }

            try
            {
                var directory = Path.GetDirectoryName(PaletteFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    // WriteAllLines does not create missing folders, so the directory is made
                    // first; CreateDirectory does nothing if it already exists.
                    Directory.CreateDirectory(directory);
                }

                var lines = new string[Math.Min(colors.Count, MaxColors)];
                for (int i = 0; i < lines.Length; i++)
                {
                    // A null entry is written as black. Color.ToString gives the #AARRGGBB form,
                    // here always #FF followed by the RGB digits.
                    var color = colors[i] == null ? System.Windows.Media.Colors.Black : colors[i].Color;
                    var opaqueColor = ToOpaque(color);
                    // RGB is the only serialized form.
                    lines[i] = opaqueColor.ToString();
                }
                File.WriteAllLines(PaletteFilePath, lines);
            }
            catch (IOException)
            {
                // The application remains usable even when the non-essential
                // palette customization cannot be stored this session.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static Color[] ParseColors(string[] lines)
        {
            // Blank lines and unparsable values are skipped.
            var colors = new Color[Math.Min(lines.Length, MaxColors)];
            int count = 0;
            var colorConverter = new ColorConverter();
            foreach (string value in lines)
            {
                // The buffer is sized to the smaller of the line count and MaxColors, so once it
                // is full the rest of the file is ignored. An empty file gives a zero-length
                // buffer and an empty result.
                if (count == colors.Length)
                {
                    // A corrupt or longer local file must not throw
                    // while the user is opening a color editor.
                    break;
                }
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }
                try
                {
                    // Accepts forms ColorConverter knows, such as #RRGGBB, #AARRGGBB or a colour
                    // name.
                    object parsed = colorConverter.ConvertFromInvariantString(value.Trim());
                    if (parsed is Color)
                    {
                        Color color = (Color)parsed;
                        colors[count++] = color;
                    }
                }
                catch (NotSupportedException)
                {
                }
                catch (FormatException)
                {
                }
            }

            if (count == colors.Length)
            {
                return colors;
            }

            // Example: the lines "#FF0000", "" and "x" give a buffer of three, one parsed colour
            // and a one-element result.
            var result = new Color[count];
            Array.Copy(colors, result, count);
            return result;
        }

        private static Color ToOpaque(Color color)
        {
            // Keeps the RGB channels and sets alpha to 255, so #80FF0000 becomes #FFFF0000.
            return Color.FromRgb(color.R, color.G, color.B);
        }
    }
}
