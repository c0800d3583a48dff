using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Microsoft.Win32;

namespace Insight.Common
{
    public partial class Utilities
    {
        internal static int Min3(int a, int b, int c) { return Math.Min(a, Math.Min(b, c)); }
        internal static int Max3(int a, int b, int c) { return Math.Max(a, Math.Max(b, c)); }

        internal static double DotProduct(Vector3D v, double x, double y, double z) { return v.X * x + v.Y * y + v.Z * z; }

        /// <summary>A box solid from the corner origin spanning extents.</summary>
        internal static Solid SharpBox(Point3D origin, Vector3D extents)
        {
            return SharpBox(origin.X, origin.Y, origin.Z, extents.X, extents.Y, extents.Z);
        }

        /// <summary>
        /// The grey of the same brightness (ITU-R BT.601 weights), alpha kept.
        /// </summary>
        internal static System.Drawing.Color MakeGrayscale(System.Drawing.Color color)
        {
            int grey = (int)Math.Round(0.299 * color.R + 0.587 * color.G + 0.114 * color.B);
            return System.Drawing.Color.FromArgb(color.A, grey, grey, grey);
        }

        /// <summary>
        /// For each item, its index in source; items not in source are left out when skipMissing,
        /// else given as -1.
        /// </summary>
        internal static List<int> GetMap<T>(IList<T> source, IEnumerable<T> items, bool skipMissing)
        {
            var map = items.Select(item => source.IndexOf(item));
            return (skipMissing ? map.Where(i => i >= 0) : map).ToList();
        }

        /// <summary>
        /// Whether two screen rectangles, each given by its min and max corner, overlap (touching
        /// counts).
        /// </summary>
        internal static bool BoxOverlap2D(Point2D min1, Point2D max1, Point2D min2, Point2D max2)
        {
            return min1.X <= max2.X && min2.X <= max1.X && min1.Y <= max2.Y && min2.Y <= max1.Y;
        }

        /// <summary>
        /// Whether the outer rectangle holds the whole inner one.
        /// </summary>
        internal static bool BoxContainsAnother(Point2D outerMin, Point2D outerMax, Point2D innerMin, Point2D innerMax)
        {
            return outerMin.X <= innerMin.X && innerMax.X <= outerMax.X && outerMin.Y <= innerMin.Y && innerMax.Y <= outerMax.Y;
        }

        /// <summary>
        /// Opens the page in the default browser; returns the failure, or null.
        /// </summary>
        internal static Exception OpenURL(Uri uri)
        {
            try
            {
                Process.Start(uri.AbsoluteUri);
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Saves a picture of the element (a chart) as a PNG file the user chooses.
        /// </summary>
        internal static void SaveScreenshotToFile(FrameworkElement element, bool transparentBackground = true)
        {
            var dialog = new SaveFileDialog { Filter = "PNG image (*.png)|*.png" };
            if (dialog.ShowDialog() != true)
                return;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(Screenshot(element, transparentBackground)));
            using (var stream = File.Create(dialog.FileName))
                encoder.Save(stream);
        }

        /// <summary>
        /// Copies a picture of the element (a chart) to the clipboard.
        /// </summary>
        internal static void SaveScreenshotToClipboard(FrameworkElement element, bool transparentBackground = true)
        {
            Clipboard.SetImage(Screenshot(element, transparentBackground));
        }

        static BitmapSource Screenshot(FrameworkElement element, bool transparentBackground)
        {
            int width = Math.Max(1, (int)Math.Ceiling(element.ActualWidth));
            int height = Math.Max(1, (int)Math.Ceiling(element.ActualHeight));
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                var bounds = new Rect(0, 0, width, height);
                if (!transparentBackground)
                    context.DrawRectangle(Brushes.White, null, bounds);
                context.DrawRectangle(new VisualBrush(element), null, bounds);
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }
    }
}
