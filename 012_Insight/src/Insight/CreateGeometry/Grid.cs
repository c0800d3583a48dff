/*
 * Keeps the snapping/display grid of the active canvas: spacing settings, the line entities drawn
 * from them, and their visibility in the viewport's utility layer. Every spacing setter validates
 * its input, then calls Regen. Regen takes the old lines out of the viewport, builds new ones with
 * GenerateEntities and puts them back. Lines are built in the canvas's local XY plane from its
 * extents and moved into global space. Serialization stores only the settings; the line entities
 * are rebuilt in OnDeserialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Geometry;
using Insight.Maths;
using Insight.ViewModels;
using Point = System.Windows.Point;

namespace Insight.CreateGeometry
{
    [Serializable]
    public class Grid : INotifyPropertyChanged, ISerializable, IDeserializationCallback
    {
        #region PIZZAZZ interface

        /// <summary>
        /// Null when there is no current project or no geometry project; GenerateEntities then
        /// yields no lines.
        /// </summary>
        public Canvas ActiveCanvas
        {
            get
            {
                if (Project.Current == null || Project.Current.GeometryProject == null)
                {
                    return null;
                }
                return Project.Current.GeometryProject.ActiveCanvas;
            }            
        }

        private Color minorLineColor = Color.Gray;
        private Color majorLineColor = Color.Gray;
        private float majorLineThickness = 2;
        private float minorLineThickness = 1;
        /// <summary>
        /// Values of zero or below are ignored. A valid value also resets the minor spacing to
        /// major / minorTicks in the major unit, e.g. major 2 with 10 ticks gives minor 0.2,
        /// replacing any minor spacing set directly.
        /// </summary>
        public LengthPoint MajorGridSpacing
        {
            get
            {
                return majorGridSpacing;
            }
            set
            {
                if (value.Value > 0)
                {
                    majorGridSpacing = value;
                    minorGridSpacing = new LengthPoint(MajorGridSpacing.Value / minorTicks, MajorGridSpacing.Unit);
                    Regen();
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "MajorGridSpacing");
                }
            }
        }
        private LengthPoint majorGridSpacing = new LengthPoint(5);

        /// <summary>
        /// Accepted only in the range (0, major]; only the numbers are compared, not the units.
        /// minorTicks is left unchanged, so a later major change recomputes minor from the old tick
        /// count.
        /// </summary>
        public LengthPoint MinorGridSpacing
        {
            get
            {
                return minorGridSpacing;
            }
            set
            {
                if (value.Value > 0 && value.Value <= MajorGridSpacing.Value)
                {
                    minorGridSpacing = value;
                    Regen();
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "MinorGridSpacing");
                }
            }
        }
        private LengthPoint minorGridSpacing = new LengthPoint(0.5);

        /// <summary>
        /// Rounded to a whole count before use, e.g. 4.6 becomes 5, so major 5 gives minor spacing
        /// 1.
        /// </summary>
        public double MinorTicks
        {
            get
            {
                return minorTicks;
            }
            set
            {
                if (value > 0)
                {
                    minorTicks = Math.Round(value, 0);
                    minorGridSpacing = new LengthPoint(MajorGridSpacing.Value / minorTicks, MajorGridSpacing.Unit);
                    Regen();
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "MinorTicks");
                }
            }
        }
        private double minorTicks = 10;
        /// <summary>
        /// Only an actual change adds or removes the current line entities on the utility layer.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    if (Entities != null)
                        AppViewModel.Viewport.AddRemoveEntities(Entities, Project.Current.GeometryProject.UtilityLayer, visible, true);
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "Visible");
                }
            }
        }                
        private bool visible;

        public List<Entity> Entities { get; set; }        
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True only when every value was read back in the deserializing constructor.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool goodDeserialization { get; set; }

        #endregion

        #region Constructors
        internal Grid()
        {           
            Entities = GenerateEntities();            
        }
        /// <summary>
        /// Field initializers still run here, so if a read throws, the values not yet read keep
        /// their defaults (5, 0.5, 10 ticks).
        /// </summary>
        internal Grid(SerializationInfo info, StreamingContext context)
        {//Used for deserializing a project
            try
            {
                majorGridSpacing = (LengthPoint)info.GetValue("MajorGridSpacing", typeof(LengthPoint));
                minorGridSpacing = (LengthPoint)info.GetValue("MinorGridSpacing", typeof(LengthPoint));
                minorTicks = info.GetDouble("MinorTicks");
                visible = info.GetBoolean("Visible");
                // The stored flag is read but overridden, so a loaded grid always starts hidden.
                visible = false; //Always turn off grid visibility on deserialized projects

                goodDeserialization = true;
            }
            catch (Exception)
            {
                goodDeserialization = false;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Min/max normalizes the extents so a canvas with XMin &gt; XMax still yields a valid
        /// range. Major lines come first, then minor lines. With 5 and 0.5 spacing, every tenth
        /// minor line falls on a major line. With no active canvas the list is empty, so the
        /// transform loop does nothing.
        /// </summary>
        internal List<Entity> GenerateEntities()
        {
            var finalEnts = new List<Entity>();
            double majorSpacing = MajorGridSpacing.Value;
            double minorSpacing = MinorGridSpacing.Value;

            if (ActiveCanvas != null)
            {
                double xmin = Math.Min(ActiveCanvas.XMin, ActiveCanvas.XMax);
                double xmax = Math.Max(ActiveCanvas.XMin, ActiveCanvas.XMax);
                double ymin = Math.Min(ActiveCanvas.YMin, ActiveCanvas.YMax);
                double ymax = Math.Max(ActiveCanvas.YMin, ActiveCanvas.YMax);

                finalEnts.AddRange(GridLineEntities(xmin, xmax, ymin, ymax, majorSpacing, majorLineColor, majorLineThickness));
                finalEnts.AddRange(GridLineEntities(xmin, xmax, ymin, ymax, minorSpacing, minorLineColor, minorLineThickness));
            }

            foreach (var ent in finalEnts)
            {
                // Lines are built in canvas-local coordinates and must be moved into global space
                // to appear on the canvas.
                ent.TransformBy(ActiveCanvas.FromCanvasToGlobal);
            }

            return finalEnts;
        }

        /// <summary>
        /// Places lines on multiples of delta strictly inside the range. For example, xmin -12,
        /// xmax 12 and delta 5 start at ceil(-2.4)*5 = -10 and give vertical lines at -10, -5, 0, 5
        /// and 10. Each direction stops after 10000 lines, which bounds the output for a tiny
        /// delta. A null plane means Plane.XY.
        /// </summary>
        internal static List<Entity> GridLineEntities(double xmin, double xmax, double ymin, double ymax, double delta,  Color lineColor, float lineWidth, Plane plane = null)
        {
            List<Entity> ents = new List<Entity>();

            if (plane == null) plane = Plane.XY;

            for (double x = Math.Ceiling(xmin / delta) * delta, tempCounter1 = 0, tempTol1 = 10000; x < xmax && tempCounter1 < tempTol1; x += delta, tempCounter1++)
            {
                ents.Add(new devDept.Eyeshot.Entities.Line(plane, x, ymin, x, ymax));
            }
            for (double y = Math.Ceiling(ymin / delta) * delta, tempCounter2 = 0, tempTol2 = 10000; y < ymax && tempCounter2 < tempTol2; y += delta, tempCounter2++)
            {
                ents.Add(new devDept.Eyeshot.Entities.Line(plane, xmin, y, xmax, y));
            }

            //Reset to default.
            foreach (var ent in ents)
            {
                ent.Color = lineColor;
                ent.ColorMethod = colorMethodType.byLayer;
                ent.LineWeight = lineWidth;
                ent.LineWeightMethod = colorMethodType.byLayer;
            }

            return ents;
        }

        /// <summary>
        /// The old list must be removed from the viewport before Entities is replaced, or those
        /// lines would stay drawn with nothing referring to them. The viewport is redrawn even when
        /// the grid is hidden.
        /// </summary>
        internal void Regen()
        {
            //Remove the old entities from the viewport before adding the regenerated ones.
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Project.Current.GeometryProject.UtilityLayer, false, false);
            Entities = GenerateEntities();
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Project.Current.GeometryProject.UtilityLayer, true, true);
            
            AppViewModel.InvalidateViewport(false);
        }
        #endregion

        #region Serializer
        /// <summary>
        /// Keys must match those read in the deserializing constructor; entities are not written.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MajorGridSpacing", MajorGridSpacing);
            info.AddValue("MinorGridSpacing", MinorGridSpacing);
            info.AddValue("MinorTicks", MinorTicks);
            info.AddValue("Visible", Visible);            
        }
        public void OnDeserialization(object sender)
        {
            //NOTE-- The grid entities are not serialized; they are regenerated
            Entities = GenerateEntities();
        }
        #endregion
    }
}
