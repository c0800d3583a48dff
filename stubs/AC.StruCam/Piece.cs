// Stand-in for the piece model of the outside steel CAM library (AC.StruCam): a piece with its
// section, holes, contours (profiles), fittings and slot lines, as 006 fills it and 007 reads it.
using System;
using System.Collections.Generic;
using System.Linq;
using AC.DSTV;

namespace AC.StruCam
{
    public class Pair
    {
        public Pair(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>Cross-section; Parameters hold height, flange width, flange and web thickness, root radius (a tee holds width and height, web and flange thickness, swapped).</summary>
    public class Section
    {
        public Section(string shape) { Shape = shape; }
        public string Shape { get; set; }
        public string StockSize { get; set; }
        public List<double> Parameters { get; } = new List<double>();
        private bool IsTee => Shape == "TEE";
        private double Parameter(int i) => i < Parameters.Count ? Parameters[i] : 0.0;
        public double Depth => Parameter(IsTee ? 1 : 0);
        public double Width => Parameter(IsTee ? 0 : 1);
        public double FlangeThickness => Parameter(IsTee ? 3 : 2);
        public double WebThickness => Parameter(IsTee ? 2 : 3);
        public double RootRadius => Parameter(4);
    }

    public class Piece
    {
        public string OrderIdentification { get; set; }
        public string Contract { get; set; }
        public string DrawingIdentification { get; set; }
        public string PhaseIdentification { get; set; }
        public string PieceIdentification { get; set; }
        public string Mark { get; set; }
        public string Grade { get; set; }
        public int Quantity { get; set; }
        public double Length { get; set; }
        public double Weight { get; set; }
        public double Area { get; set; }
        /// <summary>Layout version of the CAM file the piece came from (30 = the comma-separated layout).</summary>
        public int Version { get; set; }
        public Section Section { get; set; }
        /// <summary>The same section under the older name.</summary>
        public Section PieceSection { get => Section; set => Section = value; }
        /// <summary>Start and end mitre of web and flange, in the CAM sign convention.</summary>
        public List<double> WebMitres { get; } = new List<double>();
        public List<double> FlangeMitres { get; } = new List<double>();
        public List<Hole> HoleList { get; } = new List<Hole>();
        public List<Profile> Profiles { get; } = new List<Profile>();
        public List<Fitting> Fittings { get; } = new List<Fitting>();
        public List<SLPolyLine> SLPolyLines { get; } = new List<SLPolyLine>();
        public bool HasExternalContours { get; set; } = true;
        public bool IsProfile { get; set; }

        public bool IsAPlate()
        {
            return DstvUtility.ConvertToDSTVShapeCode(Section?.Shape, out string code) && code == "B";
        }

        /// <summary>Internal contours run anticlockwise (direction 1), against the outer ones.</summary>
        public void ProcessInternalContours()
        {
            foreach (Profile profile in Profiles.Where(p => p.ProfileTypeSetting == Profile.ProfileType.Internal))
            {
                profile.SetRotation(1);
            }
        }

        // The DSTV header mitres back from the CAM convention (the reverse of the DSTV reader's mapping).
        private string ShapeName => Section?.Shape;
        private static double At(List<double> list, int i) => i < list.Count ? list[i] : 0.0;
        public double GetWorldDstvLeadMitreWeb() => ShapeName == "TEE" ? -At(FlangeMitres, 0) : -At(WebMitres, 0);
        public double GetWorldDstvTrialMitreWeb() => ShapeName == "TEE" ? -At(FlangeMitres, 1) : -At(WebMitres, 1);
        public double GetWorldDstvLeadMitreFlange() =>
            ShapeName == "TEE" ? At(WebMitres, 0) : ShapeName == "PSQUARE" ? -At(FlangeMitres, 1) : At(FlangeMitres, 0);
        public double GetWorldDstvTrialMitreFlange() =>
            ShapeName == "TEE" ? At(WebMitres, 1) : ShapeName == "PSQUARE" ? -At(FlangeMitres, 0) : At(FlangeMitres, 1);

        /// <summary>Stock length needed to saw the mitred ends: each end grows by the depth of the cut.</summary>
        public double CalculateExtendedLengths()
        {
            return Length + EndGrowth(GetWorldDstvLeadMitreWeb(), GetWorldDstvLeadMitreFlange())
                          + EndGrowth(GetWorldDstvTrialMitreWeb(), GetWorldDstvTrialMitreFlange());
        }

        private double EndGrowth(double webAngle, double flangeAngle)
        {
            return Math.Max(Growth(Section?.Depth ?? 0, webAngle), Growth(Section?.Width ?? 0, flangeAngle));
        }

        private static double Growth(double size, double angle)
        {
            return Math.Abs(angle) < 90.0 ? size * Math.Abs(Math.Tan(angle * Math.PI / 180.0)) : 0.0;
        }
    }

    public class Hole : IComparable<Hole>
    {
        public Hole(Piece piece) { }
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Diameter { get; set; }
        public double HeadDiameter { get; set; }
        public double CounterSunkAngle { get; set; }
        public double? Depth { get; set; }
        public bool IsSlot { get; set; }
        public double SlotLength { get; set; }
        public double SlotAngle { get; set; }
        public int SlotId { get; set; }
        /// <summary>The far end of a slot: no tool work of its own.</summary>
        public bool IsVirtual { get; set; }
        public bool IsStamp { get; set; }
        public ToolType ToolType { get; set; }
        public DimensionReference? DimReference { get; set; }

        /// <summary>Holes sort by face, then X, then Y.</summary>
        public int CompareTo(Hole other)
        {
            int c = Face.CompareTo(other.Face);
            if (c == 0) c = X.CompareTo(other.X);
            return c != 0 ? c : Y.CompareTo(other.Y);
        }
    }

    public class ProfilePoint
    {
        public ProfilePoint(Piece piece, Face face) : this(piece, face, new Pair(0, 0), new Pair(0, 0), new Pair(0, 0)) { }

        /// <summary>A point with its two weld preparations (bevels), each as (angle, height).</summary>
        public ProfilePoint(Piece piece, Face face, Pair point, Pair firstBevel, Pair secondBevel)
        {
            Face = face;
            Point = point;
            FirstBevel = firstBevel;
            SecondBevel = secondBevel;
        }

        public Face Face { get; set; }
        public Pair Point { get; set; }
        public double X { get => Point.X; set => Point.X = value; }
        public double Y { get => Point.Y; set => Point.Y = value; }
        public Pair FirstBevel { get; set; }
        public Pair SecondBevel { get; set; }
        public bool HasBevelData => FirstBevel.X != 0 || SecondBevel.X != 0;
        public DimensionReference? DstvDimensionalReference { get; set; }
    }

    public class Profile
    {
        public enum ProfileType { EXTERNAL, INTERNAL, FlangeBevel, External = EXTERNAL, Internal = INTERNAL }

        private readonly Piece mPiece;

        public Profile(Piece piece) { mPiece = piece; }

        public Face Face { get; set; }
        public List<ProfilePoint> ProfilePoints { get; } = new List<ProfilePoint>();
        public ProfileType ProfileTypeSetting { get; set; }
        public ScribeType ScribeProfileType { get; set; }

        /// <summary>1 when the points run anticlockwise, -1 when clockwise.</summary>
        public int ContourDirection
        {
            get
            {
                double area = 0;
                for (int i = 0; i < ProfilePoints.Count; i++)
                {
                    ProfilePoint a = ProfilePoints[i], b = ProfilePoints[(i + 1) % ProfilePoints.Count];
                    area += a.X * b.Y - b.X * a.Y;
                }
                return area >= 0 ? 1 : -1;
            }
        }

        public void SetRotation(int direction)
        {
            if (ContourDirection != direction) ProfilePoints.Reverse();
        }

        /// <summary>Width of the profile's face: the flange width on top and bottom, else the section depth.</summary>
        public double GetDepthOfFace()
        {
            Section section = mPiece.Section;
            if (section == null) return 0.0;
            return Face == Face.TOP || Face == Face.BOTTOM ? section.Width : section.Depth;
        }

        /// <summary>
        /// False for a plain outline that the piece's size already gives: an outer contour of just
        /// the four corners of length by face width, without bevels.
        /// </summary>
        public bool HasProfileFeaturesCheckBevels()
        {
            if (ProfilePoints.Count < 3) return false;
            if (ProfilePoints.Any(p => p.HasBevelData)) return true;
            if (ProfileTypeSetting != ProfileType.External || ProfilePoints.Count != 4) return true;
            double length = mPiece.Length, width = GetDepthOfFace();
            return !ProfilePoints.All(p => (Near(p.X, 0) || Near(p.X, length)) && (Near(p.Y, 0) || Near(p.Y, width)));
        }

        private static bool Near(double a, double b) => Math.Abs(a - b) < 0.001;
    }

    /// <summary>A text (stamp) when it has no profiles, else a scribed marking.</summary>
    public class Fitting
    {
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Angle { get; set; }
        public double Height { get; set; }
        public string MarkName { get; set; }
        public DimensionReference? DstvDimensionalReference { get; set; }
        public List<Profile> Profiles { get; } = new List<Profile>();
    }

    public class SLPolyLine
    {
        public SLPolyLine(Piece piece) { }
        public Face Face { get; set; }
        public List<SLPoint> SLPoints { get; } = new List<SLPoint>();
    }

    public class SLPoint
    {
        public SLPoint(Face face, Piece piece) { Face = face; }
        public Face Face { get; set; }
        public Pair Point { get; } = new Pair(0, 0);
        public double Radius { get; set; }
        public DimensionReference? DimRef { get; set; }
        public bool FullPower { get; set; }
    }
}
