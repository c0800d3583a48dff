// Stand-in for Eyeshot's Windows Forms viewport (devDept.Eyeshot: ViewportLayout,
// SingleViewportLayout, camera, display settings, icons, clipping plane, entity/layer/label lists)
// and for the OpenGL binding it ships (OpenGL.gl). A renderer is not rebuilt: these are plain
// holders of what callers set; nothing is drawn and screen/world mapping uses the camera only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace devDept.Geometry
{
    [Serializable]
    public class Quaternion
    {
        public double X, Y, Z, W = 1;
        public Quaternion() { }
        public Quaternion(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
    }
}

namespace devDept.Eyeshot
{
    public enum actionType { None, SelectByPick, SelectByBox, SelectVisibleByPick, SelectVisibleByBox, Zoom, Pan, Rotate, ZoomWindow }
    public enum projectionType { Perspective, Orthographic }
    public enum viewType { Top, Bottom, Front, Rear, Left, Right, Isometric, Trimetric, Dimetric, Other }
    public enum displayType { Wireframe, Shaded, Rendered, Flat, HiddenLines }
    public enum coordinateSystemPositionType { TopLeft, TopRight, BottomLeft, BottomRight }
    public enum silhouettesDrawingType { None, LastFrame, Always }
    public enum shadowType { None, Planar, Realistic }
    public enum rotationType { Trackball, Turntable }

    public class RotateSettings { public rotationType RotationStyle; }
    public class ButtonStyleSettings { public int Size = 24, Gap = 4; }
    public class ViewportGrid { public bool Visible; }

    [Serializable]
    public class Camera
    {
        public projectionType ProjectionMode = projectionType.Perspective;
        public Point3D Target = new Point3D();
        public Point3D Location = new Point3D(0, 0, 100);
        public Quaternion Rotation = new Quaternion();
        public double ZoomFactor = 1, FocalLength = 50, Distance = 100;
        public void UpdateMatrices() { }
        public void UpdateLocation() { }
    }

    public class Viewport
    {
        public Camera Camera { get; set; } = new Camera();
        public displayType DisplayMode { get; set; } = displayType.Rendered;
        public ViewCubeIcon ViewCubeIcon { get; set; }
        public CoordinateSystemIcon CoordinateSystemIcon { get; set; }
        public OriginSymbol OriginSymbol { get; set; } = new OriginSymbol();
        public Background Background { get; set; } = new Background();
        public void SetView(viewType view) { }
        public void ZoomFit() { }
        internal Func<System.Drawing.Size> Size = () => new System.Drawing.Size(1, 1);
        /// <summary>Plain: with no rendered scene there is no depth to read, so the point on the
        /// camera's target plane under the screen point comes back.</summary>
        public Point3D ScreenToWorld(System.Drawing.Point p) => ScreenToWorld(new Point2D(p.X, p.Y));
        public Point3D ScreenToWorld(Point2D p) { UnProject(Size().Height, p.X, Size().Height - p.Y, 0, out double x, out double y, out double z); return new Point3D(x, y, z); }
        /// <summary>Screen position (origin top left) of a world point, its depth in Z; inverse of ScreenToWorld.</summary>
        public Point3D WorldToScreen(Point3D p)
        {
            double w = Math.Max(1, Size().Width), h = Math.Max(1, Size().Height);
            return new Point3D(w / 2 + (p.X - Camera.Target.X) * Camera.ZoomFactor, h / 2 - (p.Y - Camera.Target.Y) * Camera.ZoomFactor, p.Z - Camera.Target.Z);
        }
        public Point3D WorldToScreen(double x, double y, double z) => WorldToScreen(new Point3D(x, y, z));
        /// <summary>World point of a window position (origin bottom left) at a depth, on the camera's view.</summary>
        public void UnProject(double height, double winX, double winY, double depth, out double x, out double y, out double z)
        {
            double w = Math.Max(1, Size().Width), s = 1 / Math.Max(1e-12, Camera.ZoomFactor);
            x = Camera.Target.X + (winX - w / 2) * s;
            y = Camera.Target.Y + (winY - height / 2) * s;
            z = Camera.Target.Z + depth;
        }
    }

    public class Background
    {
        public Color TopColor = Color.White, BottomColor = Color.White;
    }

    public class ViewportBorder { public Color Color = Color.Black; }

    public class OriginSymbol { public bool Visible = true; }

    public class BoundingBoxDisplay { public bool Visible; }

    public class CoordinateSystemIcon
    {
        public bool Visible = true;
        public coordinateSystemPositionType Position = coordinateSystemPositionType.BottomLeft;
        public Color ArrowColorX = Color.Red, ArrowColorY = Color.Green, ArrowColorZ = Color.Blue;
        protected TextOnly labelAxisX = Axis("X"), labelAxisY = Axis("Y"), labelAxisZ = Axis("Z");
        static TextOnly Axis(string name) => new TextOnly(new Point3D(), name, SystemFonts.DefaultFont, Color.Black);
        public CoordinateSystemIcon() { }
        public virtual void Draw() { }
    }

    public class ViewCubeIcon
    {
        public bool Visible = true, FitAfterViewChange = true, AnimateCamera;
        public int AnimateCameraDuration;
        public coordinateSystemPositionType Position;
        public Color FrontFaceColor, BackFaceColor, RightFaceColor, LeftFaceColor;
        public int Size;
        public ViewCubeIcon(coordinateSystemPositionType position, bool visible, Color color, bool showRing, double ringRatio,
            string front, string back, string right, string left, string bottom, string top,
            char south, char north, char west, char east, bool showCompass, Font font, Color textColor, int size, bool unused)
        { Position = position; Visible = visible; Size = size; }
    }

    [Serializable]
    public class ClippingPlane
    {
        public Plane Plane;
        public bool Active;
        public double Distance;
        public ClippingPlane(Vector3D normal, double distance, bool active) { Plane = new Plane(new Point3D() + distance * normal, normal); Distance = distance; Active = active; }
        public Vector3D Normal { get => Plane.AxisZ; set => Plane = new Plane(new Point3D() + Distance * value, value); }
        public void Edit() { }
        public void Cancel() { }
    }

    public class Light
    {
        public bool Active = true;
        public Vector3D Direction = new Vector3D(0, 0, -1);
        public Color Color = Color.White, Specular = Color.White;
    }

    public class Material
    {
        public float Shininess, Environment;
        public Color Specular, Diffuse, Ambient;
    }

    public class DisplayModeSettings
    {
        public silhouettesDrawingType SilhouettesDrawingMode;
        public bool PlanarReflections;
    }

    public class DisplayModeSettingsShaded : DisplayModeSettings { public shadowType ShadowMode; }
    public class DisplayModeSettingsRendered : DisplayModeSettingsShaded { }

    /// <summary>Layers by index and by name; the first one is the default layer.</summary>
    public class LayerKeyedCollection : Collection<Layer>
    {
        public LayerKeyedCollection() { Add(new Layer("Default")); }
        public int IndexOf(string name) { for (int i = 0; i < Count; i++) if (this[i].Name == name) return i; return -1; }
        public bool Contains(string name) => IndexOf(name) >= 0;
        public void AddRange(IEnumerable<Layer> layers) { foreach (var l in layers) Add(l); }
        /// <summary>Removes the entities of the named layer from the owner's entity list.</summary>
        public void Empty(string name) { int i = IndexOf(name); if (i >= 0) Owner?.Entities.RemoveAll(e => e.LayerIndex == i); }
        public void Empty(int index) { if (index >= 0 && index < Count) Empty(this[index].Name); }
        internal ViewportLayout Owner;
    }

    public class EntityList : List<Entity>
    {
        public bool Parallel;
        public Point3D BoxMin, BoxMax;
        internal ViewportLayout Owner;
        public void Add(Entity e, string layerName) { e.LayerIndex = Math.Max(0, Owner?.Layers.IndexOf(layerName) ?? 0); Add(e); }
        public void Add(Entity e, int layerIndex) { e.LayerIndex = layerIndex; Add(e); }
        public void AddRange<T>(IEnumerable<T> es, string layerName) where T : Entity { foreach (var e in es) Add(e, layerName); }
        public void AddRange<T>(IEnumerable<T> es, int layerIndex) where T : Entity { foreach (var e in es) Add(e, layerIndex); }
        public void Regen() { foreach (var e in this) e.Regen(0); }
        public void RegenAllCurved(double tol) { foreach (var e in this) e.Regen(tol); }
        public void UpdateBoundingBox()
        {
            var pts = this.SelectMany(e => e.Points()).ToList();
            if (pts.Count == 0) { BoxMin = BoxMax = null; return; }
            BoxMin = new Point3D(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z));
            BoxMax = new Point3D(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z));
        }
        public void ClearSelection() { foreach (var e in this) e.Selected = false; }
    }

    public class LabelList : List<Labels.Label> { }

    /// <summary>Windows Forms control that hosts the 3-D scene. Plain: it keeps entities, layers,
    /// labels, camera and settings, and draws nothing.</summary>
    public class ViewportLayout : UserControl, System.ComponentModel.ISupportInitialize
    {
        public ViewportLayout()
        {
            Layers = new LayerKeyedCollection { Owner = this };
            Entities = new EntityList { Owner = this };
            Viewports = new List<Viewport> { new Viewport { Size = () => Size } };
        }
        public LayerKeyedCollection Layers { get; }
        public EntityList Entities { get; }
        public LabelList Labels { get; } = new LabelList();
        public List<Viewport> Viewports { get; }
        Viewport ActiveViewport => Viewports[0];
        public Camera Camera { get => ActiveViewport.Camera; set => ActiveViewport.Camera = value; }
        public displayType DisplayMode { get => ActiveViewport.DisplayMode; set => ActiveViewport.DisplayMode = value; }
        public ViewCubeIcon ViewCubeIcon { get => ActiveViewport.ViewCubeIcon; set => ActiveViewport.ViewCubeIcon = value; }
        public CoordinateSystemIcon CoordinateSystemIcon { get => ActiveViewport.CoordinateSystemIcon; set => ActiveViewport.CoordinateSystemIcon = value; }
        public OriginSymbol OriginSymbol => ActiveViewport.OriginSymbol;
        public Background Background => ActiveViewport.Background;
        public actionType ActionMode { get; set; }
        public ClippingPlane ClippingPlane1 { get; set; } = new ClippingPlane(Vector3D.AxisZ, 0, false);
        public BoundingBoxDisplay BoundingBox { get; } = new BoundingBoxDisplay();
        public ViewportBorder ViewportBorder { get; } = new ViewportBorder();
        public DisplayModeSettings Wireframe { get; } = new DisplayModeSettings();
        public DisplayModeSettingsShaded Shaded { get; } = new DisplayModeSettingsShaded();
        public DisplayModeSettingsRendered Rendered { get; } = new DisplayModeSettingsRendered();
        public Material DefaultMaterial { get; } = new Material();
        public Light Light1 { get; } = new Light();
        public Light Light2 { get; } = new Light();
        public Light Light3 { get; } = new Light();
        public Light Light4 { get; } = new Light();
        public RotateSettings Rotate { get; } = new RotateSettings();
        public ButtonStyleSettings ButtonStyle { get; } = new ButtonStyleSettings();
        public ViewportGrid Grid { get; } = new ViewportGrid();
        public bool ForceHardwareAcceleration { get; set; }
        public bool AskForHardwareAcceleration { get; set; }
        public bool HideSmall { get; set; }
        public float SmallSize { get; set; }
        public bool IsInitialized => true;
        /// <summary>
        /// An empty body: Eyeshot checks the licence string passed to Unlock. This stub accepts any
        /// string, including null, and checks nothing.
        /// </summary>
        public void Unlock(string licence) { }
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>
        /// An empty body: Eyeshot's ZoomFit moves the camera so the scene, or in the second
        /// overload the given entities, fills the view. Here neither overload changes the camera,
        /// so its Target and ZoomFactor stay as they were, and with them every screen-to-world
        /// mapping. Both arguments of the second overload are ignored. Viewport.ZoomFit is empty in
        /// the same way.
        /// </summary>
        public void ZoomFit() { }
        public void ZoomFit(IList<Entity> entities, bool selectedOnly) { }
        public void ZoomIn(int amount) { ActiveViewport.Camera.ZoomFactor *= 1 + amount / 100.0; }
        public void ZoomOut(int amount) { ActiveViewport.Camera.ZoomFactor /= 1 + amount / 100.0; }
        /// <summary>
        /// An empty body: in Eyeshot, SetView turns the camera to the named standard view. Here the
        /// camera keeps its Rotation and Location, and the zoomFit and animate arguments of the
        /// second overload are ignored. Viewport.SetView is empty in the same way.
        /// </summary>
        public void SetView(viewType view) { }
        public void SetView(viewType view, bool zoomFit, bool animate) { }
        public void AdjustNearAndFarPlanes() { }
        public void Invalidate(bool unused) { Invalidate(); }
        public void SelectAll() { foreach (var e in Entities) e.Selected = true; }

        public Point3D ScreenToWorld(System.Drawing.Point p) => ActiveViewport.ScreenToWorld(p);
        public Point3D ScreenToWorld(Point2D p) => ActiveViewport.ScreenToWorld(p);
        /// <summary>Where the view ray through the screen point meets the plane; false when the ray runs
        /// along the plane. The ray is the camera's: through the point on its target plane, along -Z.</summary>
        public bool ScreenToWorld(System.Drawing.Point p, Plane plane, out Point3D point)
        {
            Point3D o = ActiveViewport.ScreenToWorld(p);
            var d = new Vector3D(0, 0, -1);
            double den = Vector3D.Dot(d, plane.AxisZ);
            point = null;
            if (Math.Abs(den) < 1e-12) return false;
            double t = Vector3D.Dot(plane.Origin - o, plane.AxisZ) / den;
            point = o + t * d;
            return true;
        }
        public Point3D WorldToScreen(Point3D p) => ActiveViewport.WorldToScreen(p);
        public Point3D WorldToScreen(double x, double y, double z) => ActiveViewport.WorldToScreen(x, y, z);
        /// <summary>The vertex of a visible entity of the type that lies nearest the screen point, within
        /// maxDistance pixels; the entity's index, or -1 (and null) when there is none.</summary>
        public int FindClosestVertex(System.Drawing.Point mousePosition, double maxDistance, Type entityType, out Point3D closest)
        {
            closest = null;
            int index = -1;
            double best = maxDistance * maxDistance;
            for (int i = 0; i < Entities.Count; i++)
            {
                var e = Entities[i];
                if (!entityType.IsInstanceOfType(e) || !e.Visible || e.Vertices == null) continue;
                foreach (var v in e.Vertices)
                {
                    var s = WorldToScreen(v);
                    double d2 = (s.X - mousePosition.X) * (s.X - mousePosition.X) + (s.Y - mousePosition.Y) * (s.Y - mousePosition.Y);
                    if (d2 <= best) { best = d2; closest = v; index = i; }
                }
            }
            return index;
        }
        /// <summary>Whether overlapping labels are hidden when drawn; kept for the renderer.</summary>
        public bool AutoHideLabels { get; set; }
        /// <summary>Plain: nothing is rendered, so no entity is ever crossed.</summary>
        public int[] GetAllCrossingEntities(Rectangle selection) => new int[0];
        public void Clear() { Entities.Clear(); Labels.Clear(); Layers.Clear(); Layers.Add(new Layer("Default")); }

        /// <summary>Writes a blank image of the control's size: there is no rendered scene.</summary>
        public void WriteToFileRaster(int scale, string fileName, System.Drawing.Imaging.ImageFormat format)
        {
            using (var bmp = RenderToBitmap(scale)) bmp.Save(fileName, format);
        }
        /// <summary>As above; with a transparent background the blank image is clear instead of the
        /// background colour. Smoothing changes nothing in a blank image.</summary>
        public void WriteToFileRaster(int scale, string fileName, System.Drawing.Imaging.ImageFormat format, bool smooth, bool transparentBackground = false)
        {
            using (var bmp = RenderToBitmap(scale))
            {
                if (transparentBackground)
                    using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Transparent);
                bmp.Save(fileName, format);
            }
        }
        Bitmap RenderToBitmap(int scale)
        {
            var bmp = new Bitmap(Math.Max(1, Width * Math.Max(1, scale)), Math.Max(1, Height * Math.Max(1, scale)));
            using (var g = Graphics.FromImage(bmp)) g.Clear(Background.TopColor);
            return bmp;
        }
        public void CopyToClipboardRaster() { }
        public void CopyToClipboardRaster(int scale) { }
        /// <summary>Puts a blank image of the size on the clipboard: there is no rendered scene.</summary>
        public void CopyToClipboardRaster(Size size, bool transparentBackground)
        {
            using (var bmp = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height)))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(transparentBackground ? Color.Transparent : Background.TopColor);
                Clipboard.SetImage(bmp);
            }
        }

        protected virtual void DrawOverlay(float drawScale, RectangleF zoomRect) { }
        protected void DrawText(int x, int y, string text, Font font, Color textColor, Color fillColor, ContentAlignment textAlign) { }
        protected void DrawText(int x, int y, string text, Font font, Color textColor, ContentAlignment textAlign) { }
    }

    public class SingleViewportLayout : ViewportLayout { }
}

namespace devDept.Eyeshot
{
    /// <summary>Plain IGES/STEP readers: no CAD kernel reads these files here, so the read fails
    /// (Result false) and nothing is imported.</summary>
    public abstract class ReadFileAsync
    {
        public string FileName { get; }
        public bool Result { get; protected set; }
        public Entity[] Entities { get; protected set; } = new Entity[0];
        public Dictionary<string, Block> Blocks { get; } = new Dictionary<string, Block>();
        public List<Layer> Layers { get; } = new List<Layer>();
        public unitSystemType Units { get; protected set; } = unitSystemType.unitless;
        protected ReadFileAsync(string fileName) { FileName = fileName; }
        public void DoWork() { Result = false; }
    }
    public class ReadIGES : ReadFileAsync { public ReadIGES(string fileName) : base(fileName) { } }
    public class ReadSTEP : ReadFileAsync { public ReadSTEP(string fileName) : base(fileName) { } }
}

namespace OpenGL
{
    public enum PrimitiveType { Points = 0, Lines = 1, LineLoop = 2, LineStrip = 3, Triangles = 4, Quads = 7 }

    /// <summary>Plain OpenGL binding: no GL context exists here, so the calls draw nothing.</summary>
    public static class gl
    {
        public const uint LINES = 1, LINE_LOOP = 2, QUADS = 7, BLEND = 0x0BE2, SRC_ALPHA = 0x0302, ONE_MINUS_SRC_ALPHA = 0x0303;
        public static void Begin(uint mode) { }
        public static void Begin(PrimitiveType mode) { }
        public static void End() { }
        public static void Vertex2d(double x, double y) { }
        public static void Color3ub(byte r, byte g, byte b) { }
        public static void Color4ub(byte r, byte g, byte b, byte a) { }
        public static void Color4d(double r, double g, double b, double a) { }
        public static void LineWidth(float width) { }
        public static void Enable(uint cap) { }
        public static void BlendFunc(uint src, uint dst) { }
    }
}
