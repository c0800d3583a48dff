// Stand-in for the outside library LibDWG (LibDWG.Impression): raster printing in tiles and the
// plot-style set-up of a drawing. The rendering engine is not available: a tile is drawn from the
// device's (empty) picture, so pages come out blank.
using System;
using System.Drawing;
using Teigha.Core;
using Teigha.TD;

namespace LibDWG.Impression
{
    /// <summary>Renders a device rectangle through bitmaps of a bounded size.</summary>
    public class BitmapTiles
    {
        readonly OdGsDevice device;
        readonly Rectangle rect;

        /// <param name="_rect">Left, top, right, bottom in device pixels.</param>
        public BitmapTiles(OdGsDevice _device, Rectangle _rect)
        {
            device = _device;
            rect = _rect;
        }

        /// <summary>Draws the rectangle tile by tile; each tile is at most _tileW x _tileH.</summary>
        public void Generate(Graphics _g, int _tileW, int _tileH)
        {
            int left = Math.Min(rect.X, rect.Width), right = Math.Max(rect.X, rect.Width);
            int top = Math.Min(rect.Y, rect.Height), bottom = Math.Max(rect.Y, rect.Height);
            for (int y = top; y < bottom; y += _tileH)
                for (int x = left; x < right; x += _tileW)
                {
                    int w = Math.Min(_tileW, right - x), h = Math.Min(_tileH, bottom - y);
                    using (Bitmap tile = new Bitmap(w, h))
                    {
                        device.onSize(new OdGsDCRect(0, w, h, 0));
                        device.update();
                        _g.DrawImageUnscaled(tile, x, y);
                    }
                }
        }
    }

    public static class Aux
    {
        /// <summary>Plot styles need the engine's plot-style files; the context keeps its defaults.</summary>
        public static void preparePlotstyles(OdDbDatabase _database, OdGiContextForDbDatabase _context)
        {
        }
    }
}
