// Stand-in for the DSTV part of the outside steel CAM library (AC.DSTV): the parsed blocks of a
// DSTV NC file and the converters between DSTV letters and codes and the library's values.
using System;
using System.Collections.Generic;
using AC.StruCam;

namespace AC.DSTV
{
    public class DstvData
    {
        public DstvHeader Header { get; } = new DstvHeader();
        public List<DstvHole> Holes { get; } = new List<DstvHole>();
        public List<DstvContour> ExternalContours { get; } = new List<DstvContour>();
        public List<DstvContour> InternalContours { get; } = new List<DstvContour>();
        public List<DstvScribeContour> MarkContours { get; } = new List<DstvScribeContour>();
        public List<DstvSLPolyLine> SlotLines { get; } = new List<DstvSLPolyLine>();
        public List<DstvStamp> StampLists { get; } = new List<DstvStamp>();
        public List<DstvBend> BendLines { get; } = new List<DstvBend>();

        /// <summary>
        /// For a file without AK block: one rectangular outer contour, length by width, on each face
        /// the profile has (the web or plate face v; flange faces o and u as the shape has them).
        /// </summary>
        public void CreateContours()
        {
            AddOutline(Face.LEFT, Header.ProfileHeight);
            switch (Header.Shape)
            {
                case DstvUtility.Shape.I_BEAM:
                case DstvUtility.Shape.CHANNEL:
                case DstvUtility.Shape.C_PROFILE:
                case DstvUtility.Shape.PSQUARE:
                    AddOutline(Face.TOP, Header.FlangeWidth);
                    AddOutline(Face.BOTTOM, Header.FlangeWidth);
                    break;
                case DstvUtility.Shape.ANGLE_PROFILE:
                    AddOutline(Face.BOTTOM, Header.FlangeWidth);
                    break;
                case DstvUtility.Shape.TEE:
                    AddOutline(Face.TOP, Header.FlangeWidth);
                    break;
            }
        }

        private void AddOutline(Face face, double width)
        {
            if (Header.Length <= 0 || width <= 0) return;
            var contour = new DstvContour { Face = face, TypeOfContour = DstvContour.ContourType.EXTERNAL };
            double[,] corners = { { 0, 0 }, { Header.Length, 0 }, { Header.Length, width }, { 0, width }, { 0, 0 } };
            for (int i = 0; i < 5; i++)
            {
                contour.ContourPoints.Add(new DstvContourPoint { Face = face, X = corners[i, 0], Y = corners[i, 1] });
            }
            ExternalContours.Add(contour);
        }
    }

    public class DstvHeader
    {
        public string OrderIdentification { get; set; }
        public string DrawingIdentification { get; set; }
        public string PhaseIdentification { get; set; }
        public string PieceIdentification { get; set; }
        public string SteelQuality { get; set; }
        public int Quantity { get; set; }
        public string ProfileName { get; set; }
        public DstvUtility.Shape Shape { get; set; }
        public double Length { get; set; }
        public double SawLength { get; set; }
        public double ProfileHeight { get; set; }
        public double FlangeWidth { get; set; }
        public double FlangeThickness { get; set; }
        public double WebThickness { get; set; }
        public double RootRadius { get; set; }
        public double WeightPerMetre { get; set; }
        public double PaintingSurface { get; set; }
        public double WebStartMitre { get; set; }
        public double WebEndMitre { get; set; }
        public double FlangeStartMitre { get; set; }
        public double FlangeEndMitre { get; set; }
        public string[] TextInformation { get; } = new string[4];
    }

    public class DstvContour
    {
        public enum ContourType { EXTERNAL, INTERNAL }
        public Face Face { get; set; }
        public ContourType TypeOfContour { get; set; }
        public List<DstvContourPoint> ContourPoints { get; } = new List<DstvContourPoint>();
    }

    public class DstvContourPoint
    {
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
        public DimensionReference? DimensionReference { get; set; }
        public DstvUtility.NotchType Notch { get; set; }
        public double WeldPrepAngle1 { get; set; }
        public double WeldPrepHeight1 { get; set; }
        public double WeldPrepAngle2 { get; set; }
        public double WeldPrepHeight2 { get; set; }
    }

    public class DstvHole
    {
        public enum HoleType { ROUND, COUNTER, BUTTON, SPOTFACE, NOHOLESPOTMILLED, ALIGN }
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Diameter { get; set; }
        public double HeadDiameter { get; set; }
        public double Depth { get; set; }
        public double SlotWidth { get; set; }
        public double SlotHeight { get; set; }
        public double Angle { get; set; }
        public double CounterSunkAngle { get; set; }
        public bool IsASlot { get; set; }
        public HoleType TypeOfHole { get; set; }
        public DimensionReference? DimensionReference { get; set; }
    }

    public class DstvStamp
    {
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double TextAngle { get; set; }
        public double TextHeight { get; set; }
        public string Text { get; set; }
        public DimensionReference? DimensionReference { get; set; }
    }

    public class DstvSLPolyLine
    {
        public Face Face { get; set; }
        public List<DstvSLPoint> CutPoint { get; } = new List<DstvSLPoint>();
    }

    public class DstvSLPoint
    {
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
        public DimensionReference? DimensionReference { get; set; }
        public DstvUtility.SLPowerCode Power { get; set; }
    }

    public class DstvScribeContour
    {
        public Face Face { get; set; }
        public List<DstvScribePoint> MarkPoint { get; } = new List<DstvScribePoint>();
    }

    public class DstvScribePoint
    {
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
        public DimensionReference? DimensionReference { get; set; }
    }

    public class DstvBend
    {
        public double XBendAxisStart { get; set; }
        public double YBendAxisStart { get; set; }
        public double XBendAxisEnd { get; set; }
        public double YBendAxisEnd { get; set; }
        public double BendAngle { get; set; }
        public double BendRadius { get; set; }
    }

    /// <summary>Version of the DSTV standard a file follows.</summary>
    public class DstvVersion
    {
    }

    public static class DstvUtility
    {
        /// <summary>Profile shapes, in the order of their DSTV codes (Codes).</summary>
        public enum Shape { UNKNOWN, I_BEAM, ANGLE_PROFILE, CHANNEL, PLATE, ROUND_BAR, ROUND_TUBE, PSQUARE, C_PROFILE, TEE, SPECIAL }

        /// <summary>Notch at a contour point; the older names mark where a notch starts and ends.</summary>
        public enum NotchType { None, Tapered, Square, NONE = None, START = Tapered, END = Square }

        public enum SLPowerCode { FULL, REDUCED }

        private static readonly string[] Codes = { "", "I", "L", "U", "B", "RU", "RO", "M", "C", "T", "SO" };

        /// <summary>DSTV profile code (I, L, U, B, RU, RO, M, C, T, SO) to shape.</summary>
        public static bool ConvertProfileCode(string code, out Shape shape)
        {
            int index = Array.IndexOf(Codes, code);
            shape = index > 0 ? (Shape)index : Shape.UNKNOWN;
            return index > 0;
        }

        /// <summary>Shape to the library's shape name (as held in Section.Shape).</summary>
        public static bool ConvertDstvShapeToShape(Shape shape, out string name)
        {
            name = shape.ToString();
            return shape != Shape.UNKNOWN;
        }

        /// <summary>Shape name (Section.Shape) back to its DSTV profile code.</summary>
        public static bool ConvertToDSTVShapeCode(string name, out string code)
        {
            code = string.Empty;
            if (name == null || !Enum.IsDefined(typeof(Shape), name)) return false;
            code = Codes[(int)Enum.Parse(typeof(Shape), name)];
            return code.Length > 0;
        }

        /// <summary>o outer, s spine, u inner edge; a blank leaves the default reference (Flange).</summary>
        public static bool ConvertReferenceCodeToDimensionalReference(char code, out DimensionReference reference)
        {
            switch (code)
            {
                case 'o': reference = DimensionReference.Outer; return true;
                case 's': reference = DimensionReference.Spine; return true;
                case 'u': reference = DimensionReference.Inner; return true;
                case ' ': reference = DimensionReference.Flange; return true;
                default: reference = DimensionReference.Flange; return false;
            }
        }

        /// <summary>Blank: no notch; t: a notch starts here; w: a notch ends here.</summary>
        public static bool ConvertNotch(char code, out NotchType notch)
        {
            switch (code)
            {
                case ' ': notch = NotchType.NONE; return true;
                case 't': notch = NotchType.START; return true;
                case 'w': notch = NotchType.END; return true;
                default: notch = NotchType.NONE; return false;
            }
        }

        /// <summary>s: countersunk; m: marked (spot milled, not drilled through).</summary>
        public static bool ConvertHoleCodeToHoleType(char code, out DstvHole.HoleType holeType)
        {
            switch (code)
            {
                case 's': holeType = DstvHole.HoleType.COUNTER; return true;
                case 'm': holeType = DstvHole.HoleType.NOHOLESPOTMILLED; return true;
                default: holeType = DstvHole.HoleType.ROUND; return false;
            }
        }

        /// <summary>z: cut with reduced power; any other letter leaves full power.</summary>
        public static bool ConvertPowerCodeCharToPowerCode(char code, out SLPowerCode power)
        {
            power = code == 'z' ? SLPowerCode.REDUCED : SLPowerCode.FULL;
            return code == 'z';
        }
    }
}
