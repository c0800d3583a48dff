/*
 * Computes which grid cells of one zone each flame detector covers. In the box modes, a cell is
 * judged by sampling the per-point coverage over the faces of a box placed on that cell.
 * EvaluateCoverageFromPointData reads the zone's coverage method and settings, and uses the base
 * point evaluation for the Point method or for non-positive box sizes. Otherwise it fills a new
 * result array in the zone's i-fastest cell order. IterateToVertexForAll places surface vertices
 * by linear interpolation for the box methods. UpdateAllAction regenerates every fire zone of the
 * current project in parallel, then checks each project zone in turn.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;

using Insight;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
using Insight.Maths;
using Insight.Common;

namespace Detect3D.FireMapping
{
    /// <summary>
    /// Class to store coverage data for a zone
    /// </summary>
    [Serializable]

    public class FireZone : CommonZone, INotifyPropertyChanged
    {
        /// <summary>
        /// Read from the wrapped zone on every access rather than stored.
        /// </summary>
        internal string Name { get { return BaseZone.Name; } }


        public override string FullName
        {
            get
            {
                return "Fire Zone: " + Name;
            }
        }

        internal FireZone(Zone zone)
            : base(zone, true)
        {
        }

        /// <summary>
        /// Deserialization constructor; all restoring is done by CommonZone.
        /// </summary>
        internal FireZone(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal override void CalcVisibilityToAll()
        {
            // Replaces PointVisibility with the result computed for the project's flame detectors
            // as they are at the time of the call.
            PointVisibility = CalcVisibiltyTo(Detect3D.Project.Current.FireProject.FlameDetectors.ToList<Detector>());
        }
        internal override int CalcVisibilityOfPointToAll(ref double x, ref double y, ref double z,ref CoverageReference reference)
        {
            // Adds up each flame detector's code for the point and returns 0 when there are no
            // detectors. reference is passed by ref to every detector in order, so any change one
            // detector makes is seen by the next.
            int code = 0;
            for (int i = 0; i < Detect3D.Project.Current.FireProject.FlameDetectors.Count; i++)
            {
                code += Detect3D.Project.Current.FireProject.FlameDetectors[i].CalcVisibilityOfPoint(ref x, ref y, ref z, ref reference);
            }
            return code;
        }
        internal override int[] EvaluateCoverageFromPointData(int[] backingCoverage,Detector detector, CoverageReference reference)
        {

            if (BaseZone.FireCoverageMethod == FireCoverageMethod.Box || BaseZone.FireCoverageMethod == FireCoverageMethod.VariableBox)
            {
                bool variableBox = (BaseZone.FireCoverageMethod == FireCoverageMethod.VariableBox);

                LengthPoint box_x;
                LengthPoint box_z;
                double threshold = 0;
                double thresholdNorm = 0;
                // The detector's maximum range scaled by the coverage reference value. For the
                // variable box it is then divided by the required visibility fraction: for
                // example, a range of 20 with a reference of 1 and 50% gives 40.
                double generalVisibility = ((detector as FlameDetector).Model.MaxRange* reference.Value);
                if (!variableBox)
                {
                    var settings = BaseZone.FireCoverageSettings as BoxCoverageSettings;
                    box_x = settings.BoxWidth;
                    box_z = settings.BoxHeight;
                    // Converts the percentage to a fraction: the default 50 becomes 0.5, the share
                    // of the weighted sampled coverage that a cell must reach.
                    threshold = 0.01 * settings.CoverageAcceptance;
                }
                else
                {
                    var settings = BaseZone.FireCoverageSettings as VariableBoxCoverageSettings;
                    box_x = settings.BoxWidth;
                    box_z = settings.BoxHeight;
                    // The 1e-6 floor keeps the division below finite when the percentage is zero
                    // or negative.
                    thresholdNorm = Math.Max(0.01 * settings.VisibilityAtMaxRange, 1e-6);
                    generalVisibility /= thresholdNorm;
                }

                if (box_z.Value <= 0 || box_x.Value <= 0) //In case there is an error or invalid dimensions
                {
                    return base.EvaluateCoverageFromPointData(backingCoverage,detector,reference);
                }
                // Cells start at 0 and are only ever set to 1. Cells that are not External, and
                // any cell exactly at the detector origin, stay 0.
                var result = new int[backingCoverage.Length];

                // The box is square in plan, with half the width used for both x and y. box_z_2
                // holds the full height because the sampled z range runs from the cell upward
                // rather than being centred on it.
                double box_x_2 = box_x.Value * 0.5;
                double box_y = box_x_2;
                double box_z_2 = box_z.Value;

                double threshold_Norm;

                // Box extents in cells, split into whole cells and a fraction. For example, a
                // half-width of 0.15 with Dx 0.1 gives cells_x 1.5, box_i 1 and fx 0.5, so the
                // face lies halfway between two grid planes.
                double cells_x = box_x_2 / BaseZone.Dx;
                double cells_y = box_x_2 / BaseZone.Dy;
                double cells_z = box_z_2 / BaseZone.Dz;
                int box_i = (int)Math.Floor(cells_x);
                int box_j = (int)Math.Floor(cells_y);
                int box_k = (int)Math.Floor(cells_z);

                double fx = cells_x - box_i;
                double fy = cells_y - box_j;
                double fz = cells_z - box_k;

                int index, indexj, indexk, i, j, k, p, q, iStart, iEnd, jStart, jEnd, kStart, kEnd;
                double pointX, pointY, pointZ, fraction, number, interp, norm;
                bool xNeg, yNeg, zNeg;
                for (k = 0; k < BaseZone.nk; k++)
                {
                    indexk = k * BaseZone.ni * BaseZone.nj;
                    // Cell coordinates are node positions MinPoint plus index times spacing, so
                    // index 0 lies on the zone's minimum corner.
                    pointZ = (k * BaseZone.Dz) + BaseZone.MinPoint.Z;

                    for (j = 0; j < BaseZone.nj; j++)
                    {
                        indexj = j * BaseZone.ni;
                        pointY = (j * BaseZone.Dy) + BaseZone.MinPoint.Y;

                        for (i = 0; i < BaseZone.ni; i++)
                        {
                            // Flat index with i varying fastest, then j, then k; the p and q
                            // indices below use the same layout.
                            index = i + indexj + indexk;
                            pointX = (i * BaseZone.Dx) + BaseZone.MinPoint.X;

                            if (BaseZone.External[index])
                            {
                                number = 0;
                                interp = 0;

                                Vector3D vector3D = new Vector3D();

                                vector3D.X = pointX - detector.Origin.X;
                                vector3D.Y = pointY - detector.Origin.Y;
                                vector3D.Z = pointZ - detector.Origin.Z;

                                // A cell that coincides with the detector has no direction and is
                                // left uncovered.
                                if (!(vector3D.X == 0 && vector3D.Y == 0 && vector3D.Z == 0))
                                {
                                    // norm keeps the true distance for the variable-box range test
                                    // before the vector is scaled to unit length. The unit
                                    // vector's absolute components then weight each face.
                                    norm = vector3D.Length;
                                    vector3D.Normalize();
                                    xNeg = vector3D.X < 0;
                                    yNeg = vector3D.Y < 0;
                                    zNeg = vector3D.Z < 0;

                                    // The x-facing face. With xNeg, the cell lies at lower x than
                                    // the detector, so the face toward the detector is at i plus
                                    // cells_x, between planes i+box_i and the one after it.
                                    // Otherwise the face is at i minus cells_x, between i-box_i-1
                                    // and i-box_i. The face spans j-box_j to j+box_j and k to
                                    // k+box_k, all clamped to the grid.
                                    double d = Math.Abs(vector3D.X);
                                    if (d > 0)
                                    {
                                        iStart = xNeg ? i + box_i : i - box_i - 1;

                                        if (iStart < 0)
                                        { iStart = 0; }
                                        if (iStart >= BaseZone.ni)
                                        { iStart = BaseZone.ni - 1; }

                                        // Two adjacent planes form the interpolation kernel. At
                                        // the upper grid edge both indices clamp to ni-1, and the
                                        // kernel collapses to a single plane.
                                        iEnd = iStart + 1;

                                        if (iEnd >= BaseZone.ni)
                                        { iEnd = BaseZone.ni - 1; }

                                        jStart = j - box_j;
                                        jEnd = j + box_j;

                                        if (jStart < 0)
                                        { jStart = 0; }
                                        if (jEnd >= BaseZone.nj)
                                        { jEnd = BaseZone.nj - 1; }

                                        kStart = k;
                                        kEnd = k + box_k;

                                        if (kStart < 0)
                                        { kStart = 0; }
                                        if (kEnd >= BaseZone.nk)
                                        { kEnd = BaseZone.nk - 1; }

                                        // Weight given to plane iEnd. With xNeg the face lies fx
                                        // past iStart, otherwise 1-fx past it; for example, fx
                                        // 0.25 gives 0.25 or 0.75.
                                        double frac = xNeg ? fx : 1 - fx;

                                        // If the box overhangs the zone's low x edge, only plane
                                        // iStart is used; if it overhangs the high edge, only
                                        // iEnd. The high-edge test runs second, so it wins when
                                        // both hold.
                                        if ((pointX - box_x_2) < BaseZone.MinPoint.X)
                                        {
                                            frac = 0;
                                        }
                                        if ((pointX + box_x_2) > BaseZone.MaxPoint.X)
                                        {
                                            frac = 1;
                                        }

                                        for (int m = kStart; m <= kEnd; m++)
                                        {
                                            for (int n = jStart; n <= jEnd; n++)
                                            {
                                                p = (m) * BaseZone.ni * BaseZone.nj + (n) * BaseZone.ni + iStart; //Kernel size 2x2
                                                q = (m) * BaseZone.ni * BaseZone.nj + (n) * BaseZone.ni + iEnd;

                                                // Each sampled column adds d to number and d times
                                                // its interpolated value to interp. interp divided
                                                // by number is therefore a mean coverage, weighted
                                                // by how squarely each face points at the detector.
                                                number += d;

                                                fraction = (frac) * backingCoverage[q] + (1 - frac) * backingCoverage[p];
                                                interp += fraction * d;
                                            }
                                        }
                                    }

                                    // The y-facing face, built the same way as the x face with the
                                    // roles of i and j swapped: i spans i-box_i to i+box_i, and j
                                    // takes the two planes nearest the face.
                                    d = Math.Abs(vector3D.Y);
                                    if (d > 0)
                                    {
                                        iStart = i - box_i;
                                        iEnd = i + box_i;

                                        if (iStart < 0)
                                        { iStart = 0; }
                                        if (iEnd >= BaseZone.ni)
                                        { iEnd = BaseZone.ni - 1; }

                                        jStart = yNeg ? j + box_j : j - box_j - 1;

                                        if (jStart < 0)
                                        { jStart = 0; }
                                        if (jStart >= BaseZone.nj)
                                        { jStart = BaseZone.nj - 1; }

                                        jEnd = jStart + 1;

                                        if (jEnd >= BaseZone.nj)
                                        { jEnd = BaseZone.nj - 1; }

                                        kStart = k;
                                        kEnd = k + box_k;

                                        if (kStart < 0)
                                        { kStart = 0; }
                                        if (kEnd >= BaseZone.nk)
                                        { kEnd = BaseZone.nk - 1; }

                                        double frac = yNeg ? fy : 1 - fy;

                                        if ((pointY - box_y) < BaseZone.MinPoint.Y)
                                            frac = 0;
                                        if ((pointY + box_y) > BaseZone.MaxPoint.Y)
                                            frac = 1;

                                        for (int m = kStart; m <= kEnd; m++)
                                        {
                                            for (int n = iStart; n <= iEnd; n++)
                                            {
                                                p = (m) * BaseZone.ni * BaseZone.nj + (jStart) * BaseZone.ni + n;
                                                q = (m) * BaseZone.ni * BaseZone.nj + (jEnd) * BaseZone.ni + n;

                                                number += d;
                                                fraction = (frac) * backingCoverage[q] + (1 - frac) * backingCoverage[p];
                                                interp += fraction * d;
                                            }
                                        }
                                    }

                                    // The z-facing face. With zNeg, the cell lies below the
                                    // detector and the planes are k+box_k and the one above it, at
                                    // the top of the box. Otherwise the planes are k-1 and k, at
                                    // the base of the box. The face spans the full i and j
                                    // footprint.
                                    d = Math.Abs(vector3D.Z);
                                    if (d > 0)
                                    {
                                        iStart = i - box_i;
                                        iEnd = i + box_i;

                                        if (iStart < 0)
                                        { iStart = 0; }
                                        if (iEnd >= BaseZone.ni)
                                        { iEnd = BaseZone.ni - 1; }

                                        jStart = j - box_j;
                                        jEnd = j + box_j;

                                        if (jStart < 0)
                                        { jStart = 0; }
                                        if (jEnd >= BaseZone.nj)
                                        { jEnd = BaseZone.nj - 1; }

                                        kStart = zNeg ? k + box_k : k - 1;

                                        if (kStart < 0)
                                        { kStart = 0; }
                                        if (kStart >= BaseZone.nk)
                                        { kStart = BaseZone.nk - 1; }

                                        kEnd = kStart + 1;

                                        if (kEnd >= BaseZone.nk)
                                        { kEnd = BaseZone.nk - 1; }

                                        // Weight given to plane kEnd, chosen as in the x and y
                                        // cases. A box whose height reaches above the zone uses
                                        // plane kEnd only.
                                        double frac = zNeg ? fz : 1 - fz;
                                        if ((pointZ) < BaseZone.MinPoint.Z)
                                            frac = 0;
                                        if (pointZ + box_z_2 > BaseZone.MaxPoint.Z)
                                            frac = 1;

                                        for (int m = jStart; m <= jEnd; m++)
                                        {
                                            for (int n = iStart; n <= iEnd; n++)
                                            {
                                                p = (kStart) * BaseZone.ni * BaseZone.nj + (m) * BaseZone.ni + n;
                                                q = (kEnd) * BaseZone.ni * BaseZone.nj + (m) * BaseZone.ni + n;

                                                number += d;

                                                fraction = (frac) * backingCoverage[q] + (1 - frac) * backingCoverage[p];
                                                interp += fraction * d;
                                            }
                                        }
                                    }
                                    // For the variable box, the required fraction is the square of
                                    // distance over generalVisibility: with generalVisibility 20,
                                    // a cell 10 away needs 0.25 and a cell 20 away needs 1. For
                                    // the fixed box, it is the constant threshold.
                                    threshold_Norm = variableBox ? (norm / generalVisibility) * (norm / generalVisibility) : threshold;
                                    // A cell is covered when the requirement is at most 1 and the
                                    // weighted sum reaches it. Variable-box cells farther away
                                    // than generalVisibility therefore always fail.
                                    if (threshold_Norm <= 1 && interp >= threshold_Norm * number)
                                    { result[index] = 1; }
                                }
                            }
                        }
                    }
                }
                return result;
            }
            else if (BaseZone.FireCoverageMethod == FireCoverageMethod.Point)
            {
                // The Point method keeps the base evaluation unchanged.
                return base.EvaluateCoverageFromPointData(backingCoverage, detector, reference);
            }
            else
            {
                // Any method other than Box, VariableBox or Point reaches this and throws.
                throw new NotImplementedException("Fire coverage method evaluation not yet implemented");
            }

        }

        internal override Point3D IterateToVertexForAll(double isolevel, Point3DLite p1, Point3DLite p2, int valp1, int valp2)
        {
                // The Point method keeps the base vertex placement; the box methods interpolate
                // linearly in the else branch.
                if (BaseZone.FireCoverageMethod == FireCoverageMethod.Point)
                {
                    return base.IterateToVertexForAll(isolevel, p1, p2,valp1,valp2);
                }
                else
                {
                    // Fraction along the edge from p1 to p2 where the value reaches isolevel. For
                    // example, isolevel 0.5 between values 0 and 2 gives 0.25. Equal end values
                    // give the midpoint, and the clamp keeps the vertex on the edge.
                    double f = (valp1 == valp2) ? 0.5 : (isolevel - valp1) / (valp2 - valp1);
                    if (f < 0) f = 0;
                    if (f > 1) f = 1;
                    return new Point3D((1 - f) * p1.X + f * p2.X,
                                  (1 - f) * p1.Y + f * p2.Y,
                                  (1 - f) * p1.Z + f * p2.Z);
                }
        }

        /// <summary>
        /// Hides the base event and is non-serialized, so subscribers are not saved with the zone.
        /// NotifyPropertyChanged raises this event.
        /// </summary>
        [field: NonSerialized]
        public new event PropertyChangedEventHandler PropertyChanged;
        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        internal static void UpdateAllAction()
        {
            // With no fire zones there is nothing to do, and no progress indicator is shown.
            if (Detect3D.Project.Current.FireProject.FireZones == null || Detect3D.Project.Current.FireProject.FireZones.Count == 0)
                return;
            InsightApp.Current.MakeProgressIndeterminate("Updating Fire Zones");

            // Zones are split into index ranges from Item1 up to but not including Item2, and the
            // ranges are processed in parallel. Parallel.ForEach returns only after every range is
            // done, so the progress reset and the checks below see every zone regenerated.
            Parallel.ForEach(Insight.Common.Utilities.CreatePartitioner(Detect3D.Project.Current.FireProject.FireZones.Count), partRange =>
            {
                for(int i=partRange.Item1; i < partRange.Item2;++i)
                {
                    Detect3D.Project.Current.FireProject.FireZones[i].RegenWithoutProjectNotify();   
                }
            });
            InsightApp.Current.ResetProgress();
            // Runs on the calling thread over the project's whole zone list, which is a different
            // collection from FireZones.
            foreach (var zone in Detect3D.Project.Current.Zones)
            {
                 zone.CheckUpToDate();
            }
        }
    }
}
