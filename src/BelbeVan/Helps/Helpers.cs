using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace BelbeVan.Helps
{
    /// <summary>
    /// Shared helpers: embedded icons and the image sampling used by ImageDots.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Loads the embedded PNG Resources/{name}.png; null when there is no such resource.
        /// </summary>
        public static Bitmap BitmapFromResource(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(r => r.EndsWith("." + name + ".png", StringComparison.OrdinalIgnoreCase));
            if (resource == null) return null;
            using var stream = assembly.GetManifestResourceStream(resource);
            return new Bitmap(stream);
        }

        /// <summary>
        /// Reads a Bitmap or Image from the input's goo, or loads it from a file path given as text,
        /// without keeping the file locked.
        /// </summary>
        public static bool TryGetBitmap(IGH_DataAccess da, int index, out Bitmap bitmap)
        {
            bitmap = null;
            object data = null;
            if (!da.GetData(index, ref data) || data == null) return false;
            if (data is IGH_Goo goo) data = goo.ScriptVariable();

            switch (data)
            {
                case Bitmap b:
                    bitmap = b;
                    return true;
                case Image image:
                    bitmap = new Bitmap(image);
                    return true;
                case string path when File.Exists(path):
                    using (var stream = new MemoryStream(File.ReadAllBytes(path)))
                    using (var loaded = Image.FromStream(stream))
                        bitmap = new Bitmap(loaded);
                    return true;
                default:
                    return false;
            }
        }

        public sealed class SizeSpec
        {
            public bool IsRange;
            public double Min;
            public double Max;
            public List<double> List = new List<double>();
            public string Error;
        }

        /// <summary>
        /// Parses "min~max" as a range or "d1,d2,..." as a list of diameters; Error holds the reason
        /// when the text is neither.
        /// </summary>
        public static SizeSpec ParseSizes(string spec)
        {
            var result = new SizeSpec();
            if (string.IsNullOrWhiteSpace(spec))
            {
                result.Error = "empty size spec";
                return result;
            }

            if (spec.Contains('~'))
            {
                var parts = spec.Split('~');
                if (parts.Length != 2 || !TryParseNumber(parts[0], out result.Min) || !TryParseNumber(parts[1], out result.Max))
                    result.Error = $"'{spec}' is not a range min~max";
                else
                    result.IsRange = true;
                return result;
            }

            foreach (var token in spec.Split(','))
            {
                if (!TryParseNumber(token, out double value))
                {
                    result.Error = $"'{token.Trim()}' is not a number";
                    return result;
                }
                result.List.Add(value);
            }
            return result;
        }

        private static bool TryParseNumber(string text, out double value) =>
            double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// Gray value 0..1 (luminance) of the one pixel at normalized u, v, read from bitmap data
        /// locked as 24 or 32 bits per pixel.
        /// </summary>
        public static double SampleGray(Bitmap bmp, double u, double v, BitmapData data)
        {
            int x = Math.Clamp((int)(u * bmp.Width), 0, bmp.Width - 1);
            int y = Math.Clamp((int)(v * bmp.Height), 0, bmp.Height - 1);
            int bytesPerPixel = data.PixelFormat == PixelFormat.Format24bppRgb ? 3 : 4;
            var pixel = data.Scan0 + y * data.Stride + x * bytesPerPixel;
            byte b = Marshal.ReadByte(pixel), g = Marshal.ReadByte(pixel, 1), r = Marshal.ReadByte(pixel, 2);
            return (0.299 * r + 0.587 * g + 0.114 * b) / 255.0;
        }

        /// <summary>
        /// Maps gray linearly between min and max, dark giving the larger diameter unless inverted,
        /// capped at maxByPitch.
        /// </summary>
        public static double MapGrayToDiameter(double gray, bool invert, double min, double max, double maxByPitch)
        {
            double g = invert ? gray : 1.0 - gray;
            return Math.Min(min + g * (max - min), maxByPitch);
        }

        /// <summary>
        /// The list entry nearest to the desired diameter, capped at maxByPitch.
        /// </summary>
        public static double ChooseNearest(List<double> sorted, double desired, double maxByPitch)
        {
            double best = sorted.MinBy(d => Math.Abs(d - desired));
            return Math.Min(best, maxByPitch);
        }
    }
}
