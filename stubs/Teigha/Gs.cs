// Stand-in for the Teigha engine's .NET API (graphics modules, devices, views, palettes).
// The native engine is not available: devices draw nothing; views keep and move their camera.
using System;
using System.Collections.Generic;
using Teigha.TD;

namespace Teigha.Core
{
    /// <summary>
    /// The modules hand out bare devices that vectorize nothing, so view extents come only from the
    /// internal drawn hook, and a layout helper shares its device's property dictionary.
    /// </summary>
    public class OdGsDCRect : IDisposable
    {
        public OdGsDCRect(int xmin, int xmax, int ymin, int ymax) { this.xmin = xmin; this.xmax = xmax; this.ymin = ymin; this.ymax = ymax; }
        public int xmin { get; }
        public int xmax { get; }
        public int ymin { get; }
        public int ymax { get; }
        public void Dispose() { }
    }

    public class OdGsModule : OdRxModule
    {
        /// <summary>
        /// Both calls give the same empty device; the library's createDevice gives a vectorizing
        /// device, and createBitmapDevice gives one that renders into a bitmap.
        /// </summary>
        public OdGsDevice createDevice() => new OdGsDevice();
        public OdGsDevice createBitmapDevice() => new OdGsDevice();
    }

    public class OdGsView : OdRxObject
    {
        public enum Projection { kParallel = 0, kPerspective = 1 }

        OdGePoint3d pos = new OdGePoint3d(0, 0, 1), tgt = new OdGePoint3d();
        OdGeVector3d up = OdGeVector3d.kYAxis;
        double fieldW = 1, fieldH = 1, lineweightScale;
        Projection proj;
        OdGePoint2d vpLowerLeft = new OdGePoint2d(0, 0), vpUpperRight = new OdGePoint2d(1, 1);
        internal OdGsDCRect dcRect = new OdGsDCRect(0, 0, 0, 0);
        bool borderVisible;
        uint borderColor;
        int borderWeight;
        // Adds the world extents of the geometry the view shows.
        internal Action<OdGeExtents3d> drawn = extents => { };

        internal OdGePoint3d position() => new OdGePoint3d(pos.x, pos.y, pos.z);
        internal OdGePoint3d target() => new OdGePoint3d(tgt.x, tgt.y, tgt.z);
        internal OdGeVector3d upVector() => new OdGeVector3d(up.x, up.y, up.z);
        internal bool isPerspective() => proj == Projection.kPerspective;

        public void setView(OdGePoint3d position, OdGePoint3d target, OdGeVector3d upVector, double fieldWidth, double fieldHeight, Projection projection = Projection.kParallel)
        {
            pos = new OdGePoint3d(position.x, position.y, position.z);
            tgt = new OdGePoint3d(target.x, target.y, target.z);
            up = upVector.normal();
            fieldW = fieldWidth; fieldH = fieldHeight; proj = projection;
        }
        public void setViewport(OdGePoint2d lowerLeft, OdGePoint2d upperRight)
        {
            vpLowerLeft = new OdGePoint2d(lowerLeft.x, lowerLeft.y);
            vpUpperRight = new OdGePoint2d(upperRight.x, upperRight.y);
        }
        public void setLineweightToDcScale(double scale) { lineweightScale = scale; }
        public void setViewportBorderVisibility(bool visible) { borderVisible = visible; }
        public void setViewportBorderProperties(uint color, int weight) { borderColor = color; borderWeight = weight; }

        public void zoom(double zoomFactor) { fieldW /= zoomFactor; fieldH /= zoomFactor; }

        // Moves camera and target together along the eye axes (x right, y up, z towards the camera).
        public void dolly(double xDolly, double yDolly, double zDolly)
        {
            OdGeMatrix3d eye = eyeToWorld();
            OdGeVector3d d = new OdGeVector3d(xDolly, yDolly, zDolly).transformBy(eye);
            pos = pos + d; tgt = tgt + d;
        }

        // Device pixels per drawing unit across the viewport.
        public void getNumPixelsInUnitSquare(OdGePoint3d givenWorldpt, OdGePoint2d pixelArea, bool includePerspective = true)
        {
            pixelArea.x = Math.Abs(dcRect.xmax - dcRect.xmin) * (vpUpperRight.x - vpLowerLeft.x) / fieldW;
            pixelArea.y = Math.Abs(dcRect.ymax - dcRect.ymin) * (vpUpperRight.y - vpLowerLeft.y) / fieldH;
        }

        internal OdGeMatrix3d eyeToWorld()
        {
            OdGeVector3d z = (pos - tgt).normal(), y = up.normal(), x = y.crossProduct(z).normal();
            return new OdGeMatrix3d().setCoordSystem(tgt, x, z.crossProduct(x), z);
        }
    }

    public class OdGsDevice : OdRxObject
    {
        internal OdRxDictionary props = new OdRxDictionary();
        internal readonly List<OdGsView> views = new List<OdGsView>();
        internal OdGsDCRect rect = new OdGsDCRect(0, 0, 0, 0);
        internal uint background;
        internal uint[] palette = new uint[0];
        OdRxObject userContext;

        public OdRxDictionary properties() => props;
        public int numViews() => views.Count;
        public OdGsView viewAt(int viewIndex) => viewIndex >= 0 && viewIndex < views.Count ? views[viewIndex] : null;
        internal void addView(OdGsView view) { view.dcRect = rect; views.Add(view); }
        public void eraseAllViews() { views.Clear(); }
        public void setUserGiContext(OdRxObject userGiContext) { userContext = userGiContext; }
        public void setBackgroundColor(uint backgroundColor) { background = backgroundColor; }
        public uint getBackgroundColor() => background;
        public void setLogicalPalette(uint[] logicalPalette, int numColors)
        {
            palette = new uint[numColors];
            Array.Copy(logicalPalette, palette, numColors);
        }
        public void onSize(OdGsDCRect outputRect)
        {
            rect = outputRect;
            foreach (OdGsView v in views) v.dcRect = outputRect;
        }
        /// <summary>
        /// Draws nothing, whereas the library's update vectorizes every view onto the device.
        /// </summary>
        public void update() { }
    }

    // The view protocol of a graphics view: camera and the eye/world frames.
    public class OdAbstractViewPE : OdRxObject
    {
        public static OdAbstractViewPE cast(OdRxObject obj) => obj is OdGsView ? new OdAbstractViewPE() : null;
        static OdGsView V(OdRxObject view) => (OdGsView)view;

        public bool isPerspective(OdRxObject view) => V(view).isPerspective();
        public OdGeVector3d direction(OdRxObject view) => V(view).position() - V(view).target();
        public OdGeVector3d upVector(OdRxObject view) => V(view).upVector();
        public OdGeMatrix3d eyeToWorld(OdRxObject view) => V(view).eyeToWorld();
        public OdGeMatrix3d worldToEye(OdRxObject view) => V(view).eyeToWorld().inverse();

        // Extents (eye coordinates) of the geometry the view shows; false when it shows none.
        public bool viewExtents(OdRxObject view, OdGeBoundBlock3d extents)
        {
            OdGeExtents3d world = new OdGeExtents3d(), eye = new OdGeExtents3d();
            // The default hook adds nothing, so the extents stay inverted and this returns false,
            // and zoomExtents without explicit extents then does nothing; the library measures the
            // geometry it actually drew.
            V(view).drawn(world);
            if (!world.isValidExtents()) return false;
            OdGePoint3d a = world.minPoint(), b = world.maxPoint();
            for (int i = 0; i < 8; i++)
                eye.addPoint(new OdGePoint3d((i & 1) == 0 ? a.x : b.x, (i & 2) == 0 ? a.y : b.y, (i & 4) == 0 ? a.z : b.z).transformBy(worldToEye(view)));
            extents.set(eye.minPoint(), eye.maxPoint());
            return true;
        }

        // Fits the view to the given extents (eye coordinates), or to those of what it shows.
        public bool zoomExtents(OdRxObject view, OdGeBoundBlock3d extents = null)
        {
            if (extents == null && !viewExtents(view, extents = new OdGeBoundBlock3d())) return false;
            OdGePoint3d min = extents.minPoint(), max = extents.maxPoint();
            double w = max.x - min.x, h = max.y - min.y;
            if (w <= 0 && h <= 0) return false;
            OdGsView v = V(view);
            OdGePoint3d center = new OdGePoint3d((min.x + max.x) / 2, (min.y + max.y) / 2, 0).transformBy(v.eyeToWorld());
            OdGeVector3d dir = direction(view);
            v.setView(center + dir, center, v.upVector(), Math.Max(w, 1e-10), Math.Max(h, 1e-10), v.isPerspective() ? OdGsView.Projection.kPerspective : OdGsView.Projection.kParallel);
            return true;
        }
    }

    // Colour index palettes in 0x00BBGGRR form: entry 0 is the background, entry 7 the foreground.
    public static class AllPalettes
    {
        public static uint[] getDarkPalette() => Build(false);
        public static uint[] getLightPalette() => Build(true);

        static uint Rgb(double r, double g, double b) => (uint)Math.Round(r * 255) | (uint)Math.Round(g * 255) << 8 | (uint)Math.Round(b * 255) << 16;

        /// <summary>
        /// The colours are computed from a formula, so they only approximate the fixed colour index
        /// table that the library returns.
        /// </summary>
        static uint[] Build(bool lightBackground)
        {
            var p = new uint[256];
            double bg = lightBackground ? 1 : 0;
            p[0] = Rgb(bg, bg, bg);
            p[1] = Rgb(1, 0, 0); p[2] = Rgb(1, 1, 0); p[3] = Rgb(0, 1, 0);
            p[4] = Rgb(0, 1, 1); p[5] = Rgb(0, 0, 1); p[6] = Rgb(1, 0, 1);
            p[7] = Rgb(1 - bg, 1 - bg, 1 - bg);
            p[8] = Rgb(0.5, 0.5, 0.5); p[9] = Rgb(0.75, 0.75, 0.75);
            double[] levels = { 1, 0.65, 0.5, 0.3, 0.15 };
            for (int i = 10; i < 250; i++)
            {
                // 24 hues of 15 degrees, five brightness levels, every odd index half saturated.
                double hue = (i / 10 - 1) * 15 / 60.0, v = levels[(i % 10) / 2], s = i % 2 == 0 ? 1 : 0.5;
                double[] c = new double[3];
                for (int k = 0; k < 3; k++)
                {
                    double n = (5 - 2 * k + hue) % 6;
                    c[k] = v - v * s * Math.Max(0, Math.Min(Math.Min(n, 4 - n), 1));
                }
                p[i] = Rgb(c[0], c[1], c[2]);
            }
            for (int i = 250; i < 256; i++) { double g = 0.2 + (i - 250) * 0.16; p[i] = Rgb(g, g, g); }
            return p;
        }
    }
}

namespace Teigha.TD
{
    using Teigha.Core;

    public class OdGiContextForDbDatabase : OdRxObject
    {
        OdDbDatabase db;
        bool gsModel, plotGeneration;
        uint paletteBackground;
        public static OdGiContextForDbDatabase createObject() => new OdGiContextForDbDatabase();
        public void setDatabase(OdDbDatabase database) { db = database; }
        internal OdDbDatabase getDatabase() => db;
        public void enableGsModel(bool enable) { gsModel = enable; }
        public void setPlotGeneration(bool plotGen) { plotGeneration = plotGen; }
        public void setPaletteBackground(uint color) { paletteBackground = color; }
    }

    // A device with the views of one layout of a database.
    public class OdGsLayoutHelper : OdGsDevice
    {
        readonly OdGsDevice device;
        readonly OdDbObjectId layout;
        internal OdGsLayoutHelper(OdGsDevice device, OdDbObjectId layoutId)
        {
            this.device = device; layout = layoutId; props = device.props;
        }
        public OdGsDevice underlyingDevice() => device;
        public OdDbObjectId layoutId() => layout;
    }

    public class OdGsModelLayoutHelper : OdGsLayoutHelper
    {
        internal OdGsModelLayoutHelper(OdGsDevice device, OdDbObjectId layoutId) : base(device, layoutId) { }
        public static OdRxClass desc() => new OdRxClass(typeof(OdGsModelLayoutHelper));
    }
}
