/*
 * Draws a flame detector model's field of view as a plan view and a side view on two WPF canvases.
 * SetTransforms fits each view to its canvas with a scale, negative in Y, and an offset. The FOV
 * polygons, grid and detector glyph are built in model units and carry those transforms, while
 * dimension lines and labels are placed directly in canvas pixels using the same scale and offset.
 * Display settings live in Detect3DAppSetup; the bound properties write through to it, raise
 * change notifications, and rebuild or recolour the shapes they affect. Each drawn layer is kept
 * in fields so its Clear method can take it off the canvas, and a resize runs RefreshAll, which
 * recomputes the transforms before rebuilding.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Insight;
using Insight.Common;
using Insight.Common.Units;
using System.Windows.Media.Imaging;
using Insight.Export;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Controls;
using Detect3D.FireMapping;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for FlameDetectorModelViewer2D.xaml
    /// </summary>
    public partial class FlameDetectorModelViewer2D : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Grid subdivision: each major angular sector is split into 5 minor rays and each major
        /// ring gap into 5 minor arcs, so with the increments below the minor spacing is 1° and 1
        /// range unit.
        /// </summary>
        int ThetaMinorSteps = 5;
        int RadiusMinorSteps = 5;

        /// <summary>
        /// Major angular grid spacing in radians. The getHorizMax, getUpThetaMax and
        /// getDownThetaMax helpers round view extents up to multiples of this, so linspace lands on
        /// whole steps.
        /// </summary>
        double ThetaMajorIncrement = Utilities.deg2rad(5);
        double RadiusMajorIncrement = 5;

        /// <summary>
        /// Number format for the rotated-edge range label: fixed point with one decimal.
        /// </summary>
        string dimNumberFormat = "F1";

        /// <summary>
        /// The scale and offset objects are created once and then mutated by SetTransforms. Each
        /// call pushes them into fresh TransformGroups, scale first, so model points are scaled
        /// about the origin before being shifted to the canvas origin.
        /// </summary>
        ScaleTransform planScale = new ScaleTransform();
        ScaleTransform sideScale = new ScaleTransform();

        TranslateTransform planOffset = new TranslateTransform();
        TranslateTransform sideOffset = new TranslateTransform();

        TransformGroup planTransformations = new TransformGroup();
        TransformGroup sideTransformations = new TransformGroup();

        /// <summary>
        /// The limited polygons and the plan legend are only created when Model.UsesLimiter is set
        /// and stay null otherwise, which the FOVColor and BackgroundColor setters check for.
        /// </summary>
        Polygon planFOV;
        Polygon sideFOV;
        Polygon planLimitedFOV;
        Polygon sideLimitedFOV;
        Polygon planLimitedLegend;
        Polygon sideLimitedLegend;
        TextBlock planLimitedLegendText;
        TextBlock sideLimitedLegendText;

        /// <summary>
        /// Each layer's shapes are kept so the matching Clear method can remove exactly those
        /// elements. The lists stay null until their layer is first drawn.
        /// </summary>
        List<Shape> planDims;
        List<Shape> sideDims;
        List<Shape> planGrid;
        List<Shape> sideGrid;
        List<Shape> planModel;
        List<Shape> sideModel;

        /// <summary>
        /// Dimension labels are TextBlocks rather than Shapes, so they are tracked and cleared
        /// separately from the dimension lines.
        /// </summary>
        List<TextBlock> planDimText;
        List<TextBlock> sideDimText;

        public FlameDetectorModel Model { get; set; }

        /// <summary>
        /// Opens the viewer on the project's default flame detector model.
        /// </summary>
        internal FlameDetectorModelViewer2D() : this(Project.Current.ProjectSettings.DefaultFlameDetectorModel) { }

        /// <summary>
        /// Wires the window up as its own binding source and parents it to the main window. It then
        /// draws the FOV and whichever optional layers are switched on in the shared settings.
        /// </summary>
        internal FlameDetectorModelViewer2D(FlameDetectorModel model)
        {
            InitializeComponent();

            Model = model;

            DataContext = this;

            Owner = Application.Current.MainWindow;

            // Show comes before SetTransforms because the scale and offsets are computed from the
            // canvases' ActualWidth and ActualHeight, which WPF only fills in once the window has
            // been laid out.
            Show();
            SetTransforms();
            // FOVs must be drawn before dims because AddDims reads planFOV's points to place the
            // range dimension above the outline.
            AddFOVs();
            if (Detect3DAppSetup.ShowModel is true) AddModels();
            if (Detect3DAppSetup.ShowGrid is true) AddGrids();
            if (Detect3DAppSetup.ShowDims is true) AddDims();

            // Subscribed only after the first drawing; every later resize rebuilds all layers
            // through RefreshAll.
            SizeChanged += Window_SizeChanged;

            canvasPlanViewBorder.BorderThickness = new Thickness(0.5);
            canvasSideViewBorder.BorderThickness = new Thickness(0.5);

            Title = Model.Manufacturer + ", " + Model.Model;

            Detect3DAppSetup.Singleton.RecordFOVUsage("VIEWED", model, true);
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void AddFOVs()
        {
            // Angular sampling step for every FOV outline, 0.5° in radians.
            double limfovWidth = Utilities.deg2rad(0.5);

            // Stroke thickness is divided by the view scale because the stroke is drawn inside the
            // scaling transform. At scale 10 the model-space thickness is 0.05, which comes out as
            // 0.5 pixel on screen.
            planFOV = new Polygon()
            {
                Points = GeneratePlanFOVPoints(limfovWidth),
                RenderTransform = planTransformations,
                Fill = new SolidColorBrush(FOVColor),
                Stroke = new SolidColorBrush(MakeDarker(FOVColor)),
                StrokeThickness = 0.5 / planScale.ScaleX
            };
            canvasPlanView.Children.Add(planFOV);

            if (Model.UsesLimiter)
            {
                // The limiter region is drawn as a separate hatched polygon on top of the solid
                // FOV, with the same transform and a darker outline.
                planLimitedFOV = new Polygon()
                {
                    Points = GeneratePlanLimitedFOVPoints(limfovWidth),
                    RenderTransform = planTransformations
                };
                var hatch = HatchedBrush(TransparentBrush, new SolidColorBrush(MakeDarker(FOVColor)));
                planLimitedFOV.Fill = hatch;
                planLimitedFOV.Stroke = new SolidColorBrush(MakeDarker(FOVColor));
                planLimitedFOV.StrokeThickness = 0.5 / planScale.ScaleX;
                canvasPlanView.Children.Add(planLimitedFOV);

                // Legend coordinates are pixel sizes divided by the scale, so they survive the
                // transform. Screen x = offsetX - 13, and screen y runs from 0.5H - (0.5H - 25) =
                // 25 up to 25 - 15 = 10. That puts the top of the 15-pixel square at row 10, which
                // matches the y of this origin used for the text.
                Point origin = new Point(planOffset.X, 10); // looks good
                double legendX = -13 / planScale.ScaleX;
                double legendY = (0.5 * canvasPlanView.ActualHeight - 25) / planScale.ScaleX;
                double legendWidth = 15 / planScale.ScaleX;
                double legendHeight = legendWidth;
                planLimitedLegend = new Polygon()
                {
                    Points = GenerateLegendPoints(legendX, legendY, legendWidth, legendHeight),
                    RenderTransform = planTransformations
                };
                planLimitedLegend.Fill = HatchedBrush(TransparentBrush, new SolidColorBrush(MakeDarker(FOVColor)));
                planLimitedLegend.Stroke = new SolidColorBrush(MakeDarker(FOVColor));
                planLimitedLegend.StrokeThickness = 0.5 / planScale.ScaleX;
                canvasPlanView.Children.Add(planLimitedLegend);
                
                // The legend caption carries no render transform and is positioned by its Margin
                // in canvas pixels. Its backdrop uses the background colour, and the
                // BackgroundColor and DimColor setters update it in place.
                TextBlock legendText = new TextBlock()
                {
                    Text = "FOV Limiter Region",
                    FontSize = DimFontSize,
                    Foreground = new SolidColorBrush(DimColor),
                    Background = new SolidColorBrush(BackgroundColor),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(origin.X + legendWidth + 5, origin.Y, 0, 0)
                };
                canvasPlanView.Children.Add(legendText);
                planLimitedLegendText = legendText;
            }

            // The side view is built the same way but uses the side transforms and its own point
            // generators.
            sideFOV = new Polygon()
            {
                Points = GenerateSideFOVPoints(limfovWidth),
                RenderTransform = sideTransformations,
                Fill = new SolidColorBrush(FOVColor),
                Stroke = new SolidColorBrush(MakeDarker(FOVColor)),
                StrokeThickness = 0.5 / sideScale.ScaleX
            };
            canvasSideView.Children.Add(sideFOV);

            if (Model.UsesLimiter)
            {
                sideLimitedFOV = new Polygon()
                {
                    Points = GenerateSideLimitedFOVPoints(limfovWidth),
                    RenderTransform = sideTransformations,
                    Fill = HatchedBrush(TransparentBrush, new SolidColorBrush(MakeDarker(FOVColor))),
                    Stroke = new SolidColorBrush(MakeDarker(FOVColor)),
                    StrokeThickness = 0.5 / sideScale.ScaleX
                };
                canvasSideView.Children.Add(sideLimitedFOV);
            }
        }

        /// <summary>
        /// The tile viewport is 10 / scale model units, so after the view transform each tile is
        /// about 10 pixels. Each tile is a 10×10 canvas holding the background rectangle and one
        /// diagonal stroke, and repeating it gives the hatch.
        /// </summary>
        private VisualBrush HatchedBrush(Brush background, Brush foreground)
        {
            double width = 10 / sideScale.ScaleX;
            double height = 10 / sideScale.ScaleX;
            VisualBrush retval = new VisualBrush()
            {
                TileMode = TileMode.Tile,
                Stretch = Stretch.None,
                Viewport = new Rect(0, 0, width, height),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, width, height),
                ViewboxUnits = BrushMappingMode.Absolute
            };
            Canvas background_foreground = new Canvas()
            {
                Width = 10,
                Height = 10,
                MaxWidth = 10,
                MaxHeight = 10
            };
            Rectangle bg = new Rectangle()
            {
                Fill = background,
                Width = 10,
                Height = 10
            };
            Path l = new Path()
            {
                Stroke = foreground,
                StrokeThickness = 0.5 / sideScale.ScaleX
            };
            PathFigure lFigure = new PathFigure() { StartPoint = new Point(0, 0) };
            lFigure.Segments.Add(new LineSegment() { Point = new Point(10, 10) });
            l.Data = new PathGeometry(new List<PathFigure>(1) { lFigure });
            background_foreground.Children.Add(bg);
            background_foreground.Children.Add(l);
            retval.Visual = background_foreground;
            return retval;
        }

        /// <summary>
        /// Moves alpha halfway towards opaque and halves each colour channel, with the byte casts
        /// truncating. The default FOV colour (128,127,255,0) becomes (191,63,127,0).
        /// </summary>
        private Color MakeDarker(Color color)
        {
            double factor = 0.5;
            return Color.FromArgb((byte)(color.A + (255 - color.A) * factor), (byte)(factor * color.R), (byte)(factor * color.G), (byte)(factor * color.B));
        }

        /// <summary>
        /// The plan grid spans the horizontal half-angle on both sides of the axis. The side grid
        /// spans from minus the rounded down angle to plus the rounded up angle, matching the side
        /// FOV, where up is positive Y.
        /// </summary>
        private void AddGrids()
        {
            planGrid = new List<Shape>();
            planGrid = GetGridLineEntities(getHorizMin(), getHorizMax());
            foreach (var e in planGrid)
            {
                e.RenderTransform = planTransformations;
                canvasPlanView.Children.Add(e);
            }

            sideGrid = new List<Shape>();
            sideGrid = GetGridLineEntities(-getDownThetaMax(), getUpThetaMax());
            foreach (var e in sideGrid)
            {
                e.RenderTransform = sideTransformations;
                canvasSideView.Children.Add(e);
            }
        }

        

        /// <summary>
        /// Dimensions are computed directly in canvas pixels. Model distances are multiplied by the
        /// view scale and added to the view offset, and the dims get no render transform, so their
        /// 0.5 stroke is a true pixel width.
        /// </summary>
        private void AddDims()
        {
            double dimHeight = 20;
            planDims = new List<Shape>();
            planDimText = new List<TextBlock>();
            Point origin = new Point(planOffset.X, planOffset.Y);
            // This is the on-axis end of the max-range dimension. Screen X = offsetX + MaxRange ×
            // scale, so with offset 50, range 20 and scale 10.4 it lands at x ≈ 258.
            Point p1 = new Point(planOffset.X + Model.MaxRange * planScale.ScaleX, planOffset.Y);
            // dimHeightAdj is the distance from the axis up to 20 pixels above the FOV's top edge.
            // LinearDim negates it, so the dimension line sits at screen y = minY - 20.
            double dimHeightAdj = planOffset.Y - (GetMinY(planFOV, planTransformations) - dimHeight);
            planDims.AddRange(LinearDim(origin, p1, dimHeightAdj, planDimText, Model.DisplayMaxRangeWithUnit));
            if (Model.FOVType == FOVType.Rotated)
            {
                // The point on the FOV edge at the half-angle, using Y minus sin because screen Y
                // grows downwards.
                p1 = new Point(planOffset.X + Model.EdgeEfficiency * Model.MaxRange * planScale.ScaleX * Math.Cos(Model.HorizAngle),
                    planOffset.Y - Model.EdgeEfficiency * Model.MaxRange * planScale.ScaleX * Math.Sin(Model.HorizAngle));
                planDims.AddRange(LinearDim(origin, p1, dimHeight, planDimText, (Model.DisplayMaxRange * Model.EdgeEfficiency).ToString(dimNumberFormat) + " [" + Units.UnitTypes[Model.DisplayUnit] + "]"));
                // The full-angle arc is only drawn when it is positive and differs from the
                // half-angle. It sits at radius MaxRange × scale + dimHeight, and the half-angle
                // arc goes one dimHeight further out so the two don't overlap.
                if (Model.HorizFullAngle > 0 && Model.HorizFullAngle != Model.HorizAngle) planDims.AddRange(AngularDim(origin, 0, Model.HorizFullAngle, Model.MaxRange * planScale.ScaleX, dimHeight, planDimText));
                planDims.AddRange(AngularDim(origin, 0, Model.HorizAngle, Model.MaxRange * planScale.ScaleX + dimHeight, dimHeight, planDimText));
            }
            // Arrowhead polygons get only a stroke here, so they are drawn as outlines.
            foreach (var E in planDims)
            {
                E.Stroke = new SolidColorBrush(DimColor);
                E.StrokeThickness = 0.5;
                canvasPlanView.Children.Add(E);
            }
            foreach (var T in planDimText)
            {
                canvasPlanView.Children.Add(T);
            }

            sideDims = new List<Shape>();
            sideDimText = new List<TextBlock>();

            origin = new Point(sideOffset.X, sideOffset.Y);
            // Angles are measured in screen coordinates, where Y is down. The arc from -UpAngle to
            // 0 is therefore drawn above the axis and the one from 0 to DownAngle below it,
            // matching the side FOV.
            if (Model.UpFullAngle > 0 && Model.UpFullAngle != Model.UpAngle)
            {
                sideDims.AddRange(AngularDim(origin, -Model.UpFullAngle, 0, Model.MaxRange * sideScale.ScaleX, dimHeight, sideDimText));
            }
            sideDims.AddRange(AngularDim(origin, -Model.UpAngle, 0, Model.MaxRange * sideScale.ScaleX + dimHeight, dimHeight, sideDimText));
            if (Model.DownFullAngle > 0 && Model.DownFullAngle != Model.DownAngle)
            {
                sideDims.AddRange(AngularDim(origin, 0, Model.DownFullAngle, Model.MaxRange * sideScale.ScaleX, dimHeight, sideDimText));
            }
            sideDims.AddRange(AngularDim(origin, 0, Model.DownAngle, Model.MaxRange * sideScale.ScaleX + dimHeight, dimHeight, sideDimText));
            foreach (var E in sideDims)
            {
                E.Stroke = new SolidColorBrush(DimColor);
                E.StrokeThickness = 0.5;
                canvasSideView.Children.Add(E);
            }
            foreach (var T in sideDimText)
            {
                canvasSideView.Children.Add(T);
            }
        }

        /// <summary>
        /// Picks the vertex with the greatest model Y and maps it through the transform. With the
        /// negative ScaleY set by SetTransforms, that vertex becomes the smallest screen Y, the top
        /// of the polygon on screen. Ties keep the earliest vertex.
        /// </summary>
        private double GetMinY(Polygon p, TransformGroup t)
        {
            Point transformed = new Point(p.Points[0].X, p.Points[0].Y);
            for (int i = 1; i < p.Points.Count; i++)
            {
                if (p.Points[i].Y > transformed.Y)
                {
                    transformed.X = p.Points[i].X;
                    transformed.Y = p.Points[i].Y;
                }
            }
            transformed = t.Transform(transformed);
            return transformed.Y;
        }

        /// <summary>
        /// Two separate glyph lists are built because a WPF element can only be the child of one
        /// panel.
        /// </summary>
        private void AddModels()
        {
            planModel = CreateModel();
            sideModel = CreateModel();
            foreach (var e in planModel)
            {
                e.RenderTransform = this.planTransformations;
                this.canvasPlanView.Children.Add(e);
            }
            foreach (var e in sideModel)
            {
                e.RenderTransform = this.sideTransformations;
                this.canvasSideView.Children.Add(e);
            }
        }

        /// <summary>
        /// The detector glyph is two rectangles in model units drawn at the origin. The red outer
        /// body spans x from -R to -0.1R and y ±H, and the black face spans x from -0.2R to 0 and y
        /// ±1.1H, so it sits slightly taller than the body.
        /// </summary>
        private List<Shape> CreateModel()
        {
            List<Shape> e = new List<Shape>();
            double R = 0.30479999999999996;
            double H = 0.1016;
            Polygon lenseout = new Polygon();
            Polygon lensein = new Polygon();
            lenseout.Points = new PointCollection(new List<Point>()
            {
                new Point(-R, -H),
                new Point(-R, H),
                new Point(-0.1 * R, H),
                new Point(-0.1 * R, -H)
            });
            lensein.Points = new PointCollection(new List<Point>()
            {
                new Point(-0.2 * R, -1.1 * H),
                new Point(-0.2 * R, 1.1 * H),
                new Point(0, 1.1 * H),
                new Point(0, -1.1 * H)
            });
            lenseout.Fill = new SolidColorBrush(Colors.Red);
            lensein.Fill = new SolidColorBrush(Colors.Black);
            e.Add(lenseout);
            e.Add(lensein);
            return e;
        }

        /// <summary>
        /// Each element is only removed if the canvas still holds it, so clearing twice is
        /// harmless.
        /// </summary>
        private void ClearFOVs()
        {
            if (canvasPlanView.Children.Contains(planFOV)) canvasPlanView.Children.Remove(planFOV);
            if (canvasSideView.Children.Contains(sideFOV)) canvasSideView.Children.Remove(sideFOV);
            if (canvasPlanView.Children.Contains(planLimitedFOV)) canvasPlanView.Children.Remove(planLimitedFOV);
            if (canvasSideView.Children.Contains(sideLimitedFOV)) canvasSideView.Children.Remove(sideLimitedFOV);
            if (canvasPlanView.Children.Contains(planLimitedLegend)) canvasPlanView.Children.Remove(planLimitedLegend);
            if (canvasPlanView.Children.Contains(planLimitedLegendText)) canvasPlanView.Children.Remove(planLimitedLegendText);
        }

        private void ClearDims()
        {
            ClearShapes(canvasPlanView, planDims);
            ClearShapes(canvasSideView, sideDims);
            ClearTextBlocks(canvasPlanView, planDimText);
            ClearTextBlocks(canvasSideView, sideDimText);
        }

        private void ClearGrids()
        {
            ClearShapes(canvasPlanView, planGrid);
            ClearShapes(canvasSideView, sideGrid);
        }

        private void ClearModels()
        {
            ClearShapes(canvasPlanView, planModel);
            ClearShapes(canvasSideView, sideModel);
        }

        /// <summary>
        /// Null lists, from layers never drawn, are skipped. Only shapes still on the canvas are
        /// removed.
        /// </summary>
        private void ClearShapes(Canvas c, List<Shape> shapes)
        {
            if (shapes != null)
            {
                foreach (Shape s in shapes)
                {
                    if (c.Children.Contains(s)) c.Children.Remove(s);
                }
            }
        }

        private void ClearTextBlocks(Canvas c, List<TextBlock> blocks)
        {
            if (blocks != null)
            {
                foreach (TextBlock t in blocks)
                {
                    if (c.Children.Contains(t)) c.Children.Remove(t);
                }
            }
        }

        /// <summary>
        /// The outline starts at the origin, then the edge point at the half-angle, then radii
        /// sampled every 0.5° down towards 0. It ends at full range on the axis, and ReflectPoints
        /// mirrors it below the axis. For a 45° half-angle that is about 89 sampled azimuths (44.5°
        /// down to about 0.5°).
        /// </summary>
        private PointCollection GeneratePlanFOVPoints(double incr)
        {
            PointCollection points = new PointCollection() { new Point(0, 0), new Point(PlanEdgeEfficiency * Model.MaxRange * Math.Cos(Model.HorizAngle), PlanEdgeEfficiency * Model.MaxRange * Math.Sin(Model.HorizAngle)) };

            if (Model.FOVType == FOVType.Rotated)
            {
                // For rotated FOVs the plan sweep is passed as CalcFOVRadius's second angle with 0
                // as the first; other types pass it as the first angle.
                // GeneratePlanLimitedFOVPoints uses the same split.
                for (double azimuth = Model.HorizAngle - incr; azimuth > 0; azimuth -= incr)
                {
                    double r = Model.CalcFOVRadius(0, azimuth, true);
                    points.Add(new Point(r * Math.Cos(azimuth), r * Math.Sin(azimuth)));
                }
            }
            else
            {
                for (double azimuth = Model.HorizAngle - incr; azimuth > 0; azimuth -= incr)
                {
                    double r = Model.CalcFOVRadius(azimuth, 0, true);
                    points.Add(new Point(r * Math.Cos(azimuth), r * Math.Sin(azimuth)));
                }
            }

            // The on-axis point closes the upper half at full range, and it is where the mirrored
            // lower half begins.
            points.Add(new Point(Model.MaxRange, 0));
            ReflectPoints(points);
            return points;
        }

        /// <summary>
        /// Traces the side outline from the origin through the upper half at azimuth 90°. It
        /// reaches full range on the axis, continues through the lower half at azimuth 270°, and
        /// ends at the edge point at DownAngle, so the polygon closes back to the origin.
        /// </summary>
        private PointCollection GenerateSideFOVPoints(double incr)
        {
            PointCollection points = new PointCollection() { new Point(0, 0) };
            // With a limiter the top edge point is left out and the sampling starts just below the
            // limiter elevation. The hatched GenerateSideLimitedFOVPoints wedge covers the part
            // above it.
            if (!Model.UsesLimiter)
            {
                points.Add(new Point(Model.EdgeEfficiency * Model.MaxRange * Math.Cos(Model.UpAngle),
                Model.EdgeEfficiency * Model.MaxRange * Math.Sin(Model.UpAngle)));
            }
            double el = Model.UsesLimiter ? Model.LimiterElevationAngle - 0.00000001 : Model.UpAngle - incr; // if using limiter, start just above the limit threshold: the only value that needs to be actually tabulated is the upper limit of the limiter
            // since the range is fixed - equal to the detection range: up to the edge of the field of view
            // at this elevation (where the limiter kicks in), but we need to add a small epsilon to make the plot
            // match up with the 3D render.
            double az = Utilities.deg2rad(90);
            for (; el > 0; el -= incr)
            {
                double r = Model.CalcFOVRadius(az, el);
                points.Add(new Point(r * Math.Cos(el), r * Math.Sin(el)));
            }

            points.Add(new Point(Model.MaxRange, 0));
            az = Utilities.deg2rad(270);
            // After the upper loop, el has been decremented to 0 or just below. Negating it starts
            // the lower sweep at the matching small non-negative angle, which is less than one
            // step.
            el = -el;
            FOVType fov = Model.FOVType;
            for (; el < Model.DownAngle; el += incr)
            {
                // Rotated FOVs take the downward elevation as given; other types get it negated.
                double r = fov == FOVType.Rotated ? Model.CalcFOVRadius(az, el) : Model.CalcFOVRadius(az, -el);
                points.Add(new Point(r * Math.Cos(el), -r * Math.Sin(el)));
            }
            points.Add(new Point(Model.EdgeEfficiency * Model.MaxRange * Math.Cos(Model.DownAngle), -Model.EdgeEfficiency * Model.MaxRange * Math.Sin(Model.DownAngle)));
            return points;
        }

        /// <summary>
        /// Builds the hatched wedge between UpAngle and the limiter elevation. It starts with the
        /// origin and the top edge point, then samples downwards every 0.5° and closes implicitly
        /// back to the origin.
        /// </summary>
        private PointCollection GenerateSideLimitedFOVPoints(double incr)
        {
            PointCollection points = new PointCollection()
            {
                new Point(0, 0),
                new Point(Model.EdgeEfficiency * Model.MaxRange * Math.Cos(Model.UpAngle), Model.EdgeEfficiency * Model.MaxRange * Math.Sin(Model.UpAngle))
            };
            double el = Model.UpAngle - incr;
            double az = Utilities.deg2rad(90);
            for (; el >= -1E-9; el -= incr)
            {
                // The first step that would pass below the limiter elevation is clamped to exactly
                // that angle. After adding the point, the equality check ends the loop. With
                // UpAngle 45° and a limiter at 30°, samples run 44.5°, 44°, … down to 30°.
                if (el < Model.LimiterElevationAngle) el = Model.LimiterElevationAngle;
                double r = Model.CalcFOVRadius(az, el, true);
                points.Add(new Point(r * Math.Cos(el), r * Math.Sin(el)));
                if (el == Model.LimiterElevationAngle) break;
            }
            return points;
        }

        private PointCollection GeneratePlanLimitedFOVPoints(double incr)
        {
            // The sweep starts at the smaller of the limiter azimuth and the half-angle, so the
            // hatched region never goes beyond the FOV. It is then closed on the axis and mirrored
            // like the plain plan outline.
            PointCollection points = new PointCollection() { new Point(0, 0) };

            double az = Math.Min(Model.LimiterAzimuthAngle, Model.HorizAngle);
            double el = Utilities.deg2rad(0);
            for (; az > 0; az -= incr)
            {
                double r = Model.FOVType == FOVType.Rotated ? Model.CalcFOVRadius(el, az, true) : Model.CalcFOVRadius(az, el, true);
                points.Add(new Point(r * Math.Cos(az), r * Math.Sin(az)));
            }

            points.Add(new Point(Model.MaxRange, 0));
            ReflectPoints(points);
            return points;
        }

        private PointCollection GenerateLegendPoints(double ox, double oy, double width, double height)
        {
            // Five points with the first repeated, so the outline closes explicitly.
            return new PointCollection(5) { new Point(ox, oy), new Point(ox + width, oy), new Point(ox + width, oy + height), new Point(ox, oy + height), new Point(ox, oy) };
        }

        /// <summary>
        /// Margins are [left, top, right, bottom] in pixels, with top and bottom growing with the
        /// half-angle. Scale is the smaller of the width fit and the height fit. On a 600×400 plan
        /// canvas with range 20 and a 45° half-angle, margins are 50, 52.4, 60, 52.4, and the
        /// available area is 490×295.1. The model extent is 20×28.3, so scale = min(24.5, 10.4) =
        /// 10.4.
        /// </summary>
        private void SetTransforms()
        {
            double vert = Math.Max(Model.UpAngle, Model.DownAngle);
            double[] planmtopRatio = new double[] { 50, 10 + 60*Math.Sin(Model.HorizAngle), 60, 10 + 60 * Math.Sin(Model.HorizAngle) };
            double[] sidemtopRatio = new double[] { 20, 10 + 60 * Math.Sin(vert), 60, 10 + 60 * Math.Sin(vert) };
            double planavail = canvasPlanView.ActualWidth - planmtopRatio[0] - planmtopRatio[2];
            double planavailV = canvasPlanView.ActualHeight - planmtopRatio[1] - planmtopRatio[3];
            double sideavail = canvasSideView.ActualWidth - sidemtopRatio[0] - sidemtopRatio[2];
            double sideavailV = canvasSideView.ActualHeight - sidemtopRatio[1] - sidemtopRatio[3];



            double factor = Model.FOVType == FOVType.Swept ? 2 : 1; // full-sweeping detectors get twice the available horizontal space because only half the view can be shown in plan!
            double factorV = 2;
            double sizeX = factor * Model.MaxRange;
            // Plan height covers both sides of the axis, 2 × range × sin(half-angle). If the
            // half-angle is 0 this is 0, and with positive available height that ratio is
            // infinite, so width alone decides.
            double sizeY = factorV * Model.MaxRange * Math.Sin(Model.HorizAngle);
            double sideSizeX = Model.MaxRange;
            double sidesizeY = 2 * Model.MaxRange * Math.Sin(vert);
            double scale = Math.Min(planavail / sizeX, planavailV / sizeY);
            // ScaleY is negated so positive model Y points up on screen.
            planScale.ScaleX = scale;
            planScale.ScaleY = -scale;
            double sidescale = Math.Min(sideavail / sideSizeX, sideavailV / sidesizeY);
            sideScale.ScaleX = sidescale;
            sideScale.ScaleY = -sidescale;



            // Swept FOVs put the origin mid-canvas because their plan extends both ways. Others
            // start at the left margin, and both views centre the axis vertically.
            planOffset.X = Model.FOVType == FOVType.Swept ? 0.5 * canvasPlanView.ActualWidth : planmtopRatio[0];
            planOffset.Y = 0.5 * canvasPlanView.ActualHeight;
            sideOffset.X = sidemtopRatio[0];
            sideOffset.Y = 0.5 * canvasSideView.ActualHeight;

            // New groups are built on each call, but they wrap the same scale and offset objects
            // that earlier shapes may reference.
            planTransformations = new TransformGroup();
            sideTransformations = new TransformGroup();

            planTransformations.Children.Add(planScale);
            planTransformations.Children.Add(planOffset);

            sideTransformations.Children.Add(sideScale);
            sideTransformations.Children.Add(sideOffset);
        }

        /// <summary>
        /// Appends the points from last to index 1 with Y negated, so the origin at index 0 isn't
        /// duplicated and the polygon closes back to it. [O, A, B, C] becomes [O, A, B, C, C', B',
        /// A'].
        /// </summary>
        private void ReflectPoints(PointCollection points)
        {
            if (points.Count < 2) return;
            for (int i = points.Count - 1; i > 0 ; i--)
            {
                points.Add(new Point(points[i].X, -points[i].Y));
            }
        }

        public SolidColorBrush BackgroundBrush
        {
            // A new brush is built from the shared setting on every read.
            get { return new SolidColorBrush(Detect3DAppSetup.BackgroundColor); }
        }

        public SolidColorBrush TransparentBrush
        {
            get { return new SolidColorBrush(Colors.Transparent); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Color BackgroundColor
        {
            get { return Detect3DAppSetup.BackgroundColor; }
            // Writes through to the shared settings and notifies bindings, including the derived
            // BackgroundBrush. Dimension labels are rebuilt because they are created with the
            // background colour as their backdrop.
            set
            {
                Detect3DAppSetup.BackgroundColor = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "BackgroundColor");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "BackgroundBrush");
                if (checkBoxShowDimensions.IsChecked == true) RefreshDims();
                if (planLimitedLegendText != null) planLimitedLegendText.Background = new SolidColorBrush(BackgroundColor);
            }
        }

        public Color FOVColor
        {
            get { return Detect3DAppSetup.FOVColor; }
            // The FOV shapes are recoloured in place rather than rebuilt. The hatch brushes are
            // recreated because their stroke colour is baked in when they are built.
            set
            {
                Detect3DAppSetup.FOVColor = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FOVColor");
                if (planFOV != null)
                {
                    planFOV.Fill = new SolidColorBrush(FOVColor);
                    planFOV.Stroke = new SolidColorBrush(MakeDarker(FOVColor));
                    if (Model.UsesLimiter && planLimitedFOV != null)
                    {
                        planLimitedFOV.Stroke = new SolidColorBrush(MakeDarker(FOVColor));
                        planLimitedFOV.Fill = HatchedBrush(TransparentBrush, new SolidColorBrush(MakeDarker(FOVColor)));
                        planLimitedLegend.Stroke = new SolidColorBrush(MakeDarker(FOVColor));
                        planLimitedLegend.Fill = HatchedBrush(TransparentBrush, new SolidColorBrush(MakeDarker(FOVColor)));
                    }
                }
                if (sideFOV != null)
                {
                    sideFOV.Fill = new SolidColorBrush(FOVColor);
                    sideFOV.Stroke = new SolidColorBrush(MakeDarker(FOVColor));
                    if (Model.UsesLimiter && sideLimitedFOV != null)
                    {
                        sideLimitedFOV.Stroke = new SolidColorBrush(MakeDarker(FOVColor));
                        sideLimitedFOV.Fill = HatchedBrush(TransparentBrush, new SolidColorBrush(MakeDarker(FOVColor)));
                    }
                }
            }
        }

        public Color GridColor
        {
            get { return Detect3DAppSetup.GridColor; }
            // Grid lines are recoloured in place, keeping their thickness.
            set
            {
                Detect3DAppSetup.GridColor = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "GridColor");
                if (planGrid != null)
                {
                    foreach (var E in this.planGrid)
                    {
                        E.Stroke = new SolidColorBrush(GridColor);
                    }
                }
                if (sideGrid != null)
                {
                    foreach (var E in this.sideGrid)
                    {
                        E.Stroke = new SolidColorBrush(GridColor);
                    }
                }
            }
        }

        public Color DimColor
        {
            get { return Detect3DAppSetup.DimColor; }
            // Dims are rebuilt rather than recoloured because labels and lines take DimColor when
            // they are created.
            set
            {
                Detect3DAppSetup.DimColor = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DimColor");
                if (checkBoxShowDimensions.IsChecked == true) RefreshDims();
                if (planLimitedLegendText != null) planLimitedLegendText.Foreground = new SolidColorBrush(DimColor);
            }
        }

        public int DimFontSize
        {
            get { return Detect3DAppSetup.DimFontSize; }
            // Label size feeds into the centring done by GetTextBlock, so dims are rebuilt.
            set
            {
                Detect3DAppSetup.DimFontSize = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DimFontSize");
                if (checkBoxShowDimensions.IsChecked == true) RefreshDims();
            }
        }

        public bool? ShowModel
        {
            get { return Detect3DAppSetup.ShowModel; }
            // Only true draws the layer; false and null both clear it.
            set
            {
                Detect3DAppSetup.ShowModel = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ShowModel");
                if (value == true) RefreshModels();
                else ClearModels();
            }
        }

        public bool? ShowGrid
        {
            get { return Detect3DAppSetup.ShowGrid; }
            set
            {
                Detect3DAppSetup.ShowGrid = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ShowGrid");
                if (value == true) RefreshGrid();
                else ClearGrids();
            }
        }

        public bool? ShowDims
        {
            get { return Detect3DAppSetup.ShowDims; }
            set
            {
                Detect3DAppSetup.ShowDims = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ShowDims");
                if (value == true) RefreshDims();
                else ClearDims();
            }
        }

        /// <summary>
        /// Swept FOVs draw the plan edge point at full range; other types scale it by
        /// EdgeEfficiency.
        /// </summary>
        public double PlanEdgeEfficiency
        {
            get
            {
                return Model.FOVType == FOVType.Swept ? 1 : Model.EdgeEfficiency;
            }
        }

        private void buttonView3D_Click(object sender, RoutedEventArgs e)
        {
            FlameDetectorModelViewer model3D = new FlameDetectorModelViewer(Model);
            model3D.Show();
        }

        private void buttonRevertToDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Defaults are assigned through the properties so each setter persists the value and
            // updates the drawing.
            BackgroundColor = Colors.White;
            FOVColor = Color.FromArgb(128, 127, 255, 0);
            GridColor = Colors.Gray;
            DimColor = Colors.Black;
            DimFontSize = 10;
            ShowModel = true;
            ShowGrid = false;
            ShowDims = true;
        }

        /// <summary>
        /// A resize changes the canvas sizes, so the transforms and every visible layer are
        /// recomputed.
        /// </summary>
        private void Window_SizeChanged(object sender, RoutedEventArgs e)
        {
            RefreshAll();
        }

        private void planViewSave_Click(object sender, RoutedEventArgs e)
        {
            string path = Export.ExportDialog(new ExportFileTypes[1]);
            // An empty or null path from the dialog skips the export.
            if (!string.IsNullOrEmpty(path)) Export.ExportUIToPng(new Uri(path), canvasPlanView);
        }

        private void sideViewSave_Click(object sender, RoutedEventArgs e)
        {
            string path = Export.ExportDialog(new ExportFileTypes[1]);
            if (!string.IsNullOrEmpty(path)) Export.ExportUIToPng(new Uri(path), canvasSideView);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void exportModel_Click(object sender, RoutedEventArgs e)
        {
            Model.SerializeXML(null);
        }

        private void Model3DWindow_Closing(object sender, CancelEventArgs e)
        {
            // Hands focus back to the main window when this viewer closes.
            Application.Current.MainWindow.Activate();
        }

        private void RefreshFOVs()
        {
            ClearFOVs();
            AddFOVs();
        }

        private void RefreshGrid()
        {
            ClearGrids();
            AddGrids();
        }

        private void RefreshDims()
        {
            ClearDims();
            AddDims();
        }

        private void RefreshModels()
        {
            ClearModels();
            AddModels();
        }

        /// <summary>
        /// SetTransforms runs first so every layer is rebuilt against the new scale and offsets.
        /// FOVs always come before dims, which read planFOV.
        /// </summary>
        internal void RefreshAll()
        {
            SetTransforms();
            RefreshFOVs();
            if (ShowGrid is true) RefreshGrid();
            if (ShowDims is true) RefreshDims();
            if (ShowModel is true) RefreshModels();
        }

        /// <summary>
        /// Builds a polar grid in model units from angle thetaMin to thetaMax and out to the
        /// rounded-up range. For a 45° half-angle and range 20, angles run from -50° to 50° in 21
        /// major rays. Rings sit at 5, 10, … 25, with minor arcs every 1 unit and minor rays every
        /// 1° between them.
        /// </summary>
        List<Shape> GetGridLineEntities(double thetaMin, double thetaMax)
        {
            List<Shape> retval = new List<Shape>();
            // azimuth is theta
            int thetaNum = (int)Math.Round((thetaMax - thetaMin) / ThetaMajorIncrement) + 1;
            double[] theta = Utilities.linspace(thetaMin, thetaMax, thetaNum);
            // theta variables
            double cartesian_x, cartesian_y;
            double minorThetaIncrement = ThetaMajorIncrement / ThetaMinorSteps;
            double maxRadius = getMaxRadius();
            // radius is denoted by rho
            int rhoNum = (int)Math.Round(maxRadius / RadiusMajorIncrement) + 1;
            double[] rho = Utilities.linspace(0, maxRadius, rhoNum);
            double minorRhoIncrement = RadiusMajorIncrement / RadiusMinorSteps;
            // rho variables

            Point origin = new Point(0, 0);

            for (int r = 0; r < rhoNum; r++)
            {
                // The radius-0 ring is skipped. Minor arcs are only added between a ring and the
                // next one, so none go beyond the outermost ring.
                if (r > 0) retval.Add(Arc(origin, rho[r], thetaMin, thetaMax, true));
                if (r < rhoNum - 1)
                    for (int R = 1; R < RadiusMinorSteps; R++)
                        retval.Add(Arc(origin, rho[r] + (R * minorRhoIncrement), thetaMin, thetaMax));
            }

            for (int t = 0; t < thetaNum; t++)
            {
                Utilities.pol2cart(maxRadius, theta[t], out cartesian_x, out cartesian_y);
                retval.Add(GridLine(new Point(0, 0), new Point(cartesian_x, cartesian_y), true));
                // Minor rays are only added in the sectors between major rays, so none go past
                // thetaMax.
                if (t < thetaNum - 1)
                    for (int T = 0; T < ThetaMinorSteps; T++)
                    {
                        Utilities.pol2cart(maxRadius, theta[t] + T * minorThetaIncrement, out cartesian_x, out cartesian_y);
                        retval.Add(GridLine(new Point(0, 0), new Point(cartesian_x, cartesian_y)));
                    }
            }

            return retval;
        }

        /// <summary>
        /// Samples the arc every 0.5° from StartAngle up to, but not including, EndAngle, then
        /// appends the exact end point. If StartAngle is not below EndAngle, the result is that
        /// single point.
        /// </summary>
        Polyline Arc(Point Origin, double Radius, double StartAngle, double EndAngle, bool IsMajor = false)
        {
            Polyline line = new Polyline();
            double increment = Utilities.deg2rad(0.5);
            for (double theta = StartAngle; theta < EndAngle; theta += increment)
            {
                line.Points.Add(new Point(Radius * Math.Cos(theta) + Origin.X, Radius * Math.Sin(theta) + Origin.Y));
            }
            line.Points.Add(new Point(Radius * Math.Cos(EndAngle) + Origin.X, Radius * Math.Sin(EndAngle) + Origin.Y));
            ColorGridline(line, IsMajor);
            return line;
        }

        Line GridLine(Point p1, Point p2, bool IsMajor = false)
        {
            Line line = new Line()
            {
                X1 = p1.X,
                Y1 = p1.Y,
                X2 = p2.X,
                Y2 = p2.Y,
            };
            ColorGridline(line, IsMajor);
            return line;
        }

        void ColorGridline(Shape s, bool IsMajor)
        {
            if (IsMajor)
            {
                s.Stroke = new SolidColorBrush(GridColor);
                // Thickness is divided by the smaller of the two view scales. That view gets 0.5
                // px for major lines and 0.25 px for minor lines, and the other view renders them
                // proportionally thicker.
                s.StrokeThickness = 0.5 / Math.Min(planScale.ScaleX, sideScale.ScaleX);
                
            }
            else
            {
                s.Stroke = new SolidColorBrush(GridColor);
                s.StrokeThickness = 0.25 / Math.Min(planScale.ScaleX, sideScale.ScaleX);
            }
        }

        private double getMaxRadius()
        {
            // Rounds the range up to the next multiple of 5, always adding a ring beyond it. A
            // range of 20 gives 25, and 23 gives 25.
            return (Math.Floor(Model.MaxRange / RadiusMajorIncrement) + 1) * RadiusMajorIncrement;
        }

        private double getHorizMin()
        {
            return -getHorizMax();
        }

        private double getHorizMax()
        {
            // Rounds the half-angle up to the next 5° multiple, even when it is already one, so
            // 45° gives 50° and 42° gives 45°.
            return (Math.Floor(Model.HorizAngle / ThetaMajorIncrement) + 1) * ThetaMajorIncrement;
        }

        private double getUpThetaMax()
        {
            return (Math.Floor(Model.UpAngle / ThetaMajorIncrement) + 1) * ThetaMajorIncrement;
        }

        private double getDownThetaMax()
        {
            return (Math.Floor(Model.DownAngle / ThetaMajorIncrement) + 1) * ThetaMajorIncrement;
        }

        private List<Shape> LinearDim(Point p1, Point p2, double height, List<TextBlock> blockList = null, string label = null)
        {
            // must have p1.X < p2.X
            List<Shape> retval = new List<Shape>();
            // Negating the height makes a positive height place the line on the left-hand normal
            // of p1→p2. For a rightward horizontal line that is upwards on screen.
            height = -height;

            // if the angle from the X axis to the line p1->p2 is anticlockwise, the dim will appear above the line
            // otherwise the dim line appear below
            double x = p2.X - p1.X;
            double y = p2.Y - p1.Y;

            double length = Math.Sqrt(Utilities.IntegerPower(x, 2) + Utilities.IntegerPower(y, 2));
            double x_norm = (length == 0) ? 0 : x / length; // avoid singularity at length = 0
            double y_norm = (length == 0) ? 0 : y / length;

            // (-y_norm, x_norm) is the unit normal of p1→p2. p3 and p4 are the measured points
            // shifted by the offset height onto the dimension line.
            Point p3 = new Point(p1.X - y_norm * height, p1.Y + x_norm * height);
            Point p4 = new Point(p2.X - y_norm * height, p2.Y + x_norm * height);

            // add the end markers
            int offset = -10;
            Point p3t = new Point(p1.X - y_norm * offset, p1.Y + x_norm * offset);
            Point p4t = new Point(p2.X - y_norm * offset, p2.Y + x_norm * offset);
            Point p3to = new Point(p1.X - y_norm * (height + offset), p1.Y + x_norm * (height + offset));
            Point p4to = new Point(p2.X - y_norm * (height + offset), p2.Y + x_norm * (height + offset));

            Polyline dim = new Polyline();
            Polyline start = new Polyline();
            Polyline end = new Polyline();

            dim.Points = new PointCollection(new List<Point>() { p3, p4 });
            start.Points = new PointCollection(new List<Point>() { p3t, p3to });
            end.Points = new PointCollection(new List<Point>() { p4t, p4to });

            retval.Add(dim);
            retval.Add(start);
            retval.Add(end);

            // AddArrow puts each tip at its first point, so the two heads sit inside the line with
            // tips at p3 and p4.
            retval.AddRange(AddArrow(p3, p4));
            retval.AddRange(AddArrow(p4, p3));

            Point middle = new Point(0.5 * (p3.X + p4.X), 0.5 * (p3.Y + p4.Y));

            // A label requires blockList; it is placed at the midpoint of the dimension line.
            if (label != null) blockList.Add((GetTextBlock(label, middle)));
            return retval;
        }

        /// <summary>
        /// The label keeps its natural size, and its Margin is set so the measured text is centred
        /// on p1.
        /// </summary>
        private TextBlock GetTextBlock(string label, Point p1)
        {
            TextBlock retval = new TextBlock()
            {
                Text = label,
                FontSize = DimFontSize,
                Foreground = new SolidColorBrush(DimColor),
                Background = new SolidColorBrush(BackgroundColor)
            };
            Size size = MeasureString(retval, label);
            retval.Margin = new Thickness(p1.X - 0.5*size.Width, p1.Y - 0.5*size.Height, 0, 0);
            retval.HorizontalAlignment = HorizontalAlignment.Center;
            retval.VerticalAlignment = VerticalAlignment.Center;
            return retval;
        }

        // from MSDN
        private Size MeasureString(TextBlock block, string candidate)
        {
            // The measurement uses the block's own family, style, weight, stretch and size, so it
            // matches the rendered label.
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(block.FontFamily, block.FontStyle, block.FontWeight, block.FontStretch),
                block.FontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Draws the arc at radius + height from startAngle to endAngle, with arrowheads and
        /// extension ticks at both ends. It needs endAngle &gt; startAngle so the arc has at least
        /// two points. The ends are read from the first and last pair of arc samples.
        /// </summary>
        private List<Shape> AngularDim(Point origin, double startAngle, double endAngle, double radius, double height, List<TextBlock> blockList = null)
        {
            List<Shape> retval = new List<Shape>();
            Polyline arc = Arc(origin, radius + height, startAngle, endAngle); // no need for unnecessary border details
            retval.Add(arc);
            // Pass 0 handles the start of the arc and pass 1 the end. Each uses the chord to the
            // neighbouring 0.5° sample as its tangent, and the normal to that chord gives a
            // roughly radial tick.
            for (int i = 0; i < 2; i++)
            {
                Point ifrom;
                Point ito;
                if (i == 0)
                {
                    ifrom = arc.Points[0];
                    ito = arc.Points[1];
                }
                else
                {
                    ifrom = arc.Points[arc.Points.Count - 1];
                    ito = arc.Points[arc.Points.Count - 2];
                }

                double xdif = ito.X - ifrom.X;
                double ydif = ito.Y - ifrom.Y;

                double length = Math.Sqrt(Utilities.IntegerPower(xdif, 2) + Utilities.IntegerPower(ydif, 2));
                double x_norm = xdif / length;
                double y_norm = ydif / length;

                int offset = -10;
                Point ifromp = new Point(ifrom.X - y_norm * offset, ifrom.Y + x_norm * offset);
                Point ifrompo = new Point(ifrom.X - y_norm * (height + offset), ifrom.Y + x_norm * (height + offset));

                Polyline ending = new Polyline()
                {
                    Points = new PointCollection(new List<Point>() { ifromp, ifrompo })
                };
                retval.AddRange(AddArrow(ifrom, ito));
                retval.Add(ending);
            }

            if (blockList != null)
            {
                // The label is the angle between the ends in degrees with one decimal, so a 0 to
                // 45° arc reads 45.0°. It sits on the arc at the mid angle.
                double value = Utilities.rad2deg(Math.Abs(endAngle - startAngle));
                string label = value.ToString("F1") + "°";
                double middleAngle = 0.5 * (startAngle + endAngle);
                Point middle = new Point(origin.X + (radius + height) * Math.Cos(middleAngle), origin.Y + (radius + height) * Math.Sin(middleAngle));
                if (label != null) blockList.Add(GetTextBlock(label, middle));
            }
            return retval;
        }

        /// <summary>
        /// Builds a triangular head 10 px long and 6 px wide with its tip at p1, pointing away from
        /// p2. The base is centred 10 px back along the p2 direction.
        /// </summary>
        private List<Shape> AddArrow(Point p1, Point p2)
        {

            List<Shape> retval = new List<Shape>(2);
            double headLength = 10;
            double halfHeadWidth = 3;
            double x = p1.X - p2.X;
            double y = p1.Y - p2.Y;

            double length = Math.Sqrt(Utilities.IntegerPower(x, 2) + Utilities.IntegerPower(y, 2));
            double x_norm = x / length;
            double y_norm = y / length;

            Point p3 = new Point(p1.X - x_norm * headLength - y_norm * halfHeadWidth, p1.Y - y_norm * headLength + x_norm * halfHeadWidth);
            Point p4 = new Point(p1.X - x_norm * headLength + y_norm * halfHeadWidth, p1.Y - y_norm * headLength - x_norm * halfHeadWidth);

            Polygon arrow = new Polygon()
            {
                Points = new PointCollection(new List<Point>() { p3, p1, p4 }),
            };
            retval.Add(arrow);
            return retval;
        }
    }
}
