/*
 * Traces a streamline through a CFD octree's velocity field and turns it into coloured line
 * segments. GeneratePath steps a point with one of three integrators, first against the velocity
 * and then with it. It builds Path and VelocityMagnitude, which it keeps one-to-one, one speed per
 * point. GenerateCurves converts consecutive Path points into Line entities, and ColorCurves then
 * colours each segment. The colormap overload needs VelocityMagnitude to have one more entry than
 * Curve.
 */
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.UserInterface;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using devDept.Eyeshot;
using System.Drawing;

namespace Insight.CFD.PostProcessing
{
    [Serializable]
    class Streamline
    {
        /// <summary>
        /// Ordered from the upstream end to the downstream end once GeneratePath finishes, with the
        /// start point once in the middle for ForwardAndBack.
        /// </summary>
        internal List<Point3D> Path { get; set; }
        /// <summary>
        /// Speed at each Path point, same count and order as Path; read by ColorCurves(ColorMap).
        /// </summary>
        internal List<double> VelocityMagnitude { get; set; }
        /// <summary>
        /// Coefficients read by position in RungeKuttaIntegration: indices 0-14 build stage
        /// positions, 15-19 the step taken, and 20-25 the comparison step for the error estimate.
        /// Reordering any entry changes every step.
        /// </summary>
        [NonSerialized] internal static double[] rkConstants = new double[]
        {
            0.2, 0.075, 0.225, // a21, a31, a32
            0.9777777777777777, -3.7333333333333334, 3.5555555555555554, // a41-a43
            2.9525986892242035, -11.595793324188385, 9.822892851699436, -0.2908093278463649, // a51-a54
            2.8462752525252526, -10.757575757575758, 8.906422717743473, 0.2784090909090909, -0.2735313036020583, // a61-a65
            0.09114583333333333, 0.44923629829290207, 0.6510416666666666, -0.322376179245283, 0.13095238095238096, // b1, b3-b6
            0.08991319444444444, 0.4534890685834082, 0.6140625, -0.2715123820754717, 0.08904761904761904, 0.025 // bs1, bs3-bs7 Must be listed in this order
        };
        /// <summary>
        /// Together with relativeTolerance, sets the error scale that err1 is divided by in
        /// RungeKuttaIntegration.
        /// </summary>
        [NonSerialized] internal static double absoluteTolerance = 0.000001;
        [NonSerialized] internal static double relativeTolerance = 0.000001;
        /// <summary>
        /// Not saved with the streamline; rebuilt by GenerateCurves.
        /// </summary>
        [NonSerialized]
        private List<Line> curve = new List<Line>();
        internal List<Line> Curve { get { return curve; } set { curve = value; } }

        internal Streamline()
        {

        }

        internal Streamline(CFDOctree octree, Point3D startPoint, double timeStep, int maxTimeSteps,
            StreamlineDirection direction, StreamlineIntegrationMethod method)
        {
            GeneratePath(octree, startPoint, timeStep, maxTimeSteps, direction, method);
        }

        /// <summary>
        /// The timeStep argument is replaced at once by the time to cross the start cell. Any
        /// exception ends generation silently, leaving Path and VelocityMagnitude as far as they
        /// were built.
        /// </summary>
        internal void GeneratePath(CFDOctree octree, Point3D startPoint, double timeStep, int maxTimeSteps, 
            StreamlineDirection direction, StreamlineIntegrationMethod method)
        {
            Path = new List<Point3D>(maxTimeSteps);
            try
            {
                double velocity = octree.InterpolateValuesFromOctreeLocation((Point3F)startPoint, new List<Func<CFDNode, float>>(){ n => CFDSimulation.GetScalarValue[Scalar.UMag].Invoke(n) },
                    false)[0];
                CFDVoxel cell = octree.GetContainingVoxel((Point3F)startPoint);
                double step = cell.MaxPoint.X - cell.MinPoint.X;
                // One cell per step: a cell 0.1 wide with speed 2 at the start gives timeStep
                // 0.05.
                timeStep = step / velocity;

                double step0 = octree.Levels[0].StandardStep.X;
                double minStep = octree.Settings.MinimumEdgeLength;
                double maxVel = octree.AssociatedSimulation.GetMaxValue(Scalar.U);
                // Bounds used only by the Runge-Kutta branch. maxStep is a tenth of the level-0 X
                // step times ni, divided by the largest U. minTime is the minimum edge length over
                // the same speed.
                double maxStep = step0 * octree.Levels[0].ni * 0.1 / maxVel;
                double minTime = minStep / maxVel;

                VelocityMagnitude = new List<double>(maxTimeSteps);
                Point3D currentPoint = new Point3D(startPoint.X, startPoint.Y, startPoint.Z);
                List<Func<CFDNode, float>> velocityFuncs = new List<Func<CFDNode, float>>(3) { CFDSimulation.GetScalarValue[Scalar.U],
                    CFDSimulation.GetScalarValue[Scalar.V], CFDSimulation.GetScalarValue[Scalar.W] };
                // Negated velocities, so integrating forward in time with these traces the
                // streamline upstream.
                List<Func<CFDNode, float>> negVelocityFuncs = new List<Func<CFDNode, float>>(3) { n => -CFDSimulation.GetScalarValue[Scalar.U].Invoke(n),
                    n => -CFDSimulation.GetScalarValue[Scalar.V].Invoke(n), n => -CFDSimulation.GetScalarValue[Scalar.W].Invoke(n) };
                List<float> U = new List<float>(3);

                double rkControlExp = .14;
                double rkConvExp = .08;
                double rkSafetyFactor = .96;
                // Previous and current normalized errors, carried between RungeKuttaIntegration
                // calls through ref; starting at 1 makes the first adjustment a plain 0.96
                // scaling.
                double rkErr0 = 1;
                double rkErr1 = 1;

                // The upstream pass runs first because its points are reversed afterwards; the
                // downstream pass then appends after them.
                for (int direc = 0; direc < 2; direc++) // 1st time through, Negative direction. 2nd time through, Positive Direction
                {
                    if (direction == StreamlineDirection.ForwardAndBack ||
                        (direction == StreamlineDirection.Forward && direc == 1) || (direction == StreamlineDirection.Back && direc == 0))
                    {
                        List<Func<CFDNode, float>> funcs = direc == 0 ? negVelocityFuncs : velocityFuncs;
                        for (int iter = 0; iter < maxTimeSteps; iter++ )
                        {
                            // A copy is added, because the integrators move currentPoint in place.
                            Path.Add(new Point3D(currentPoint.X, currentPoint.Y, currentPoint.Z));
                            U = octree.InterpolateValuesFromOctreeLocation(currentPoint, funcs, false);
                            if (U == null) // stop if we are out of the box
                            {
                                // The last speed is repeated, or 0 is used when the list is empty,
                                // so every Path point keeps a matching speed.
                                VelocityMagnitude.Add(VelocityMagnitude.Count > 0 ? VelocityMagnitude.Last() : 0);
                                break;
                            }
                            if (method == StreamlineIntegrationMethod.FirstOrderEuler)
                            {
                                currentPoint = EulerIntegration(currentPoint, timeStep, U);
                            }
                            else if (method == StreamlineIntegrationMethod.SecondOrderMidPoint)
                            {
                                // Both of these integrators use the fixed timeStep; only
                                // Runge-Kutta adapts it.
                                currentPoint = MidPointIntegration(octree, currentPoint, timeStep, U, funcs);
                            }
                            else if (method == StreamlineIntegrationMethod.FifthOrderRungeKutta)
                            {
                                currentPoint = RungeKuttaIntegration(octree, currentPoint, funcs, ref timeStep, ref rkErr0, ref rkErr1);

                                // Step controller using both errors. With err0 = 1 and err1 = 2,
                                // the factor is 0.96 * 2^-0.14 ≈ 0.87. The result is then clamped
                                // between minTime and maxStep.
                                timeStep = rkSafetyFactor * timeStep * Math.Pow(rkErr1, -rkControlExp) * Math.Pow(rkErr0, rkConvExp);
                                timeStep = timeStep > maxStep ? maxStep : timeStep;
                                timeStep = timeStep < minTime ? minTime : timeStep;
                            }
                            else
                            {
                                throw new Exception("Integration method not implemented");
                            }

                            // The speed at the point before the step, so it lines up with the Path
                            // entry added above; the sign of the negated functions does not affect
                            // it.
                            VelocityMagnitude.Add(Math.Sqrt(U[0] * U[0] + U[1] * U[1] + U[2] * U[2]));

                            if (VelocityMagnitude.Last() == 0) // stop if we are in a stagnation point
                            {
                                break;
                            }
                        }
                    }

                    if (direc == 0)
                    {
                        // Reversal turns the upstream points into the upstream-to-start order,
                        // leaving the start point last.
                        Path.Reverse();
                        VelocityMagnitude.Reverse();
                        if (direction == StreamlineDirection.ForwardAndBack)
                        {
                            // The start point is taken out and used as the new position, because
                            // the downstream pass adds it again at its first iteration. The start
                            // step is restored so the downstream pass does not inherit the adapted
                            // upstream step.
                            currentPoint = Path[Path.Count - 1];
                            Path.RemoveAt(Path.Count - 1);
                            VelocityMagnitude.RemoveAt(VelocityMagnitude.Count - 1);
                            timeStep = step / velocity;
                        }
                    }
                }

                // make sure out of the box points are on boundaries
                foreach (Point3D point in Path)
                {
                    if (point.X < octree.Voxel.MinPoint.X)
                    {
                        point.X = octree.Voxel.MinPoint.X;
                    }
                    else if (point.X > octree.Voxel.MaxPoint.X)
                    {
                        point.X = octree.Voxel.MaxPoint.X;
                    }

                    if (point.Y < octree.Voxel.MinPoint.Y)
                    {
                        point.Y = octree.Voxel.MinPoint.Y;
                    }
                    else if (point.Y > octree.Voxel.MaxPoint.Y)
                    {
                        point.Y = octree.Voxel.MaxPoint.Y;
                    }

                    if (point.Z < octree.Voxel.MinPoint.Z)
                    {
                        point.Z = octree.Voxel.MinPoint.Z;
                    }
                    else if (point.Z > octree.Voxel.MaxPoint.Z)
                    {
                        point.Z = octree.Voxel.MaxPoint.Z;
                    }
                }
            }
            catch (Exception)
            {
                // error trap 
            }
        }

        /// <summary>
        /// Moves the given point in place by velocity times time and returns that same object.
        /// </summary>
        internal Point3D EulerIntegration(Point3D currentPoint, double timeStep, List<float> U)
        {
            currentPoint.X += U[0] * timeStep;
            currentPoint.Y += U[1] * timeStep;
            currentPoint.Z += U[2] * timeStep;
            return currentPoint;
        }

        /// <summary>
        /// Averages the velocity at the point with the velocity at an Euler-predicted end point,
        /// then takes a step with that average.
        /// </summary>
        internal Point3D MidPointIntegration(CFDOctree octree, Point3D currentPoint, double timeStep, List<float> U, List<Func<CFDNode, float>> velocityFuncs)
        {
            Point3D midPoint = new Point3D();
            midPoint.X = currentPoint.X + U[0] * timeStep;
            midPoint.Y = currentPoint.Y + U[1] * timeStep;
            midPoint.Z = currentPoint.Z + U[2] * timeStep;

            List<float> Umid = octree.InterpolateValuesFromOctreeLocation(midPoint, velocityFuncs, false);

            // Predicted point outside the domain: using U again reduces this step to a plain Euler
            // step.
            if (Umid == null)
            {
                Umid = new List<float>(3) {U[0], U[1], U[2] };
            }


            currentPoint.X += (U[0] + Umid[0]) * .5 * timeStep;
            currentPoint.Y += (U[1] + Umid[1]) * .5 * timeStep;
            currentPoint.Z += (U[2] + Umid[2]) * .5 * timeStep;
            return currentPoint;
        }
        

        /// <summary>
        /// Makes five passes with the same starting velocity K1. Each pass builds the stage
        /// positions with the current step, estimates the error, and rescales the step for the next
        /// pass. It returns the position from the last pass and leaves the rescaled step in
        /// previousStep.
        /// </summary>
        internal Point3D RungeKuttaIntegration(CFDOctree octree, Point3D currentPoint, List<Func<CFDNode, float>> velocityFuncs, ref double previousStep,
            ref double err0, ref double err1)
        {
            // adaptive RK from section 6.3.1 pg 271 of Introduction to Computational Nonlinear Dynamics 2nd edition
            // this implementation VIOLATES THE FSAL RULE
            err0 = err1;
            double rkSafetyFactor = .95;
            double nextStep = 1;

            double normalize, normalize2, error;
            Point3D K2 = new Point3D();
            Point3D Kerr = new Point3D();

            List<float> K1 = new List<float>(3);
            List<float> K3 = new List<float>(3);
            List<float> K4 = new List<float>(3);
            List<float> K5 = new List<float>(3);
            List<float> K6 = new List<float>(3);
            List<float> K7 = new List<float>(3);
            List<float> F0 = new List<float>(3);

            K1 = octree.InterpolateValuesFromOctreeLocation(currentPoint, velocityFuncs, false);

            // Nothing to step with outside the domain, so the point is returned unchanged.
            if (K1 == null)
            {
                return currentPoint;
            }
            for (int i = 0; i < 5; i++)
            {
                // calculate K2
                K2.X = currentPoint.X + K1[0] * rkConstants[0] * previousStep;
                K2.Y = currentPoint.Y + K1[1] * rkConstants[0] * previousStep;
                K2.Z = currentPoint.Z + K1[2] * rkConstants[0] * previousStep;

                K3 = octree.InterpolateValuesFromOctreeLocation(K2, velocityFuncs, false);

                // A stage that falls outside returns that stage position, so the caller's next
                // lookup fails there and the path ends.
                if (K3 == null)
                {
                    return K2;
                }

                // calculate K3
                K2.X = currentPoint.X + (K1[0] * rkConstants[1] + K3[0] * rkConstants[2]) * previousStep;
                K2.Y = currentPoint.Y + (K1[1] * rkConstants[1] + K3[1] * rkConstants[2]) * previousStep;
                K2.Z = currentPoint.Z + (K1[2] * rkConstants[1] + K3[2] * rkConstants[2]) * previousStep;

                K4 = octree.InterpolateValuesFromOctreeLocation(K2, velocityFuncs, false);

                if (K4 == null)
                {
                    return K2;
                }

                // calculate K4
                K2.X = currentPoint.X + (K1[0] * rkConstants[3] + K3[0] * rkConstants[4] + K4[0] * rkConstants[5]) * previousStep;
                K2.Y = currentPoint.Y + (K1[1] * rkConstants[3] + K3[1] * rkConstants[4] + K4[1] * rkConstants[5]) * previousStep;
                K2.Z = currentPoint.Z + (K1[2] * rkConstants[3] + K3[2] * rkConstants[4] + K4[2] * rkConstants[5]) * previousStep;

                K5 = octree.InterpolateValuesFromOctreeLocation(K2, velocityFuncs, false);

                if (K5 == null)
                {
                    return K2;
                }

                // calculate K5
                K2.X = currentPoint.X + (K1[0] * rkConstants[6] + K3[0] * rkConstants[7] + K4[0] * rkConstants[8] + K5[0] * rkConstants[9]) * previousStep;
                K2.Y = currentPoint.Y + (K1[1] * rkConstants[6] + K3[1] * rkConstants[7] + K4[1] * rkConstants[8] + K5[1] * rkConstants[9]) * previousStep;
                K2.Z = currentPoint.Z + (K1[2] * rkConstants[6] + K3[2] * rkConstants[7] + K4[2] * rkConstants[8] + K5[2] * rkConstants[9]) * previousStep;

                K6 = octree.InterpolateValuesFromOctreeLocation(K2, velocityFuncs, false);

                if (K6 == null)
                {
                    return K2;
                }

                // calculate K6
                K2.X = currentPoint.X + (K1[0] * rkConstants[10] + K3[0] * rkConstants[11] + K4[0] * rkConstants[12] +
                    K5[0] * rkConstants[13] + K6[0] * rkConstants[14]) * previousStep;
                K2.Y = currentPoint.Y + (K1[1] * rkConstants[10] + K3[1] * rkConstants[11] + K4[1] * rkConstants[12] +
                    K5[1] * rkConstants[13] + K6[1] * rkConstants[14]) * previousStep;
                K2.Z = currentPoint.Z + (K1[2] * rkConstants[10] + K3[2] * rkConstants[11] + K4[2] * rkConstants[12] +
                    K5[2] * rkConstants[13] + K6[2] * rkConstants[14]) * previousStep;

                K7 = octree.InterpolateValuesFromOctreeLocation(K2, velocityFuncs, false);

                if (K7 == null)
                {
                    return K2;
                }

                // calculate K7
                K2.X = currentPoint.X + (K1[0] * rkConstants[15] + K4[0] * rkConstants[16] + K5[0] * rkConstants[17] +
                    K6[0] * rkConstants[18] + K7[0] * rkConstants[19]) * previousStep;
                K2.Y = currentPoint.Y + (K1[1] * rkConstants[15] + K4[1] * rkConstants[16] + K5[1] * rkConstants[17] +
                    K6[1] * rkConstants[18] + K7[1] * rkConstants[19]) * previousStep;
                K2.Z = currentPoint.Z + (K1[2] * rkConstants[15] + K4[2] * rkConstants[16] + K5[2] * rkConstants[17] +
                    K6[2] * rkConstants[18] + K7[2] * rkConstants[19]) * previousStep;

                F0 = octree.InterpolateValuesFromOctreeLocation(K2, velocityFuncs, false);

                if (F0 == null)
                {
                    return K2;
                }

                // calculate error estimator
                normalize = Utilities.Max3PointAbs(K2);
                normalize2 = Utilities.Max3PointAbs(currentPoint);
                // Mixed tolerance: with coordinates near 100, the allowed error is 1e-6 + 100 *
                // 1e-6 ≈ 1.01e-4.
                double errorControl = absoluteTolerance + Math.Max(normalize, normalize2) * relativeTolerance;

                Kerr.X = currentPoint.X;
                Kerr.Y = currentPoint.Y;
                Kerr.Z = currentPoint.Z;
                // A second position is built with coefficients 20-25, including F0 sampled at the
                // taken step; its difference from K2 is the error estimate.
                Kerr.X += (rkConstants[20] * K1[0] + rkConstants[21] * K4[0] + rkConstants[22] * K5[0] + rkConstants[23] * K6[0] + rkConstants[24] * K7[0] +
                   rkConstants[25] * F0[0])*previousStep;
                Kerr.Y += (rkConstants[20] * K1[1] + rkConstants[21] * K4[1] + rkConstants[22] * K5[1] + rkConstants[23] * K6[1] + rkConstants[24] * K7[1] +
                   rkConstants[25] * F0[1]) * previousStep;
                Kerr.Z += (rkConstants[20] * K1[2] + rkConstants[21] * K4[2] + rkConstants[22] * K5[2] + rkConstants[23] * K6[2] + rkConstants[24] * K7[2] +
                   rkConstants[25] * F0[2]) * previousStep;

                Kerr.X -= K2.X;
                Kerr.Y -= K2.Y;
                Kerr.Z -= K2.Z;
                error = Utilities.Max3PointAbs(Kerr); // error
                // A value above 1 means the error exceeds the allowed error.
                err1 = error / errorControl;  // normalized error

                // error scaling
                nextStep = rkSafetyFactor * previousStep * Math.Pow(1 / err1, .2);
                previousStep = nextStep;
            }
            return K2;
        }
        /// <summary>
        /// Always replaces Curve; it stays empty without a wrapper or with no path points. Points
        /// are rotated from octree to global coordinates by the domain angle, which is given in
        /// degrees.
        /// </summary>
        internal void GenerateCurves(float lineWidth, CFDSimulationWrapper wrapper)
        {
            Curve = new List<Line>();
            if (wrapper != null && Path.Count > 0)
            {
                Line nextLine;
                double angle = Utilities.deg2rad(wrapper.DomainAngleFromX);
                // One segment per consecutive pair, so n points give n - 1 lines.
                for (int iterNode = 0; iterNode < Path.Count - 1; iterNode++)
                {
                    nextLine = new Line(Utilities.FromOctreeToGlobal(Path[iterNode], angle), Utilities.FromOctreeToGlobal(Path[iterNode + 1], angle))
                    {
                        LineWeight = lineWidth,
                        ColorMethod = colorMethodType.byEntity,
                        LineWeightMethod = colorMethodType.byEntity
                    };
                    Curve.Add(nextLine);
                }
            }
        }

        /// <summary>
        /// Each segment uses the mean speed of its two ends: speeds 1 and 3 give 2. This relies on
        /// Curve having been built from the current Path.
        /// </summary>
        internal void ColorCurves(ColorMap map)
        {
            for (int iterCurve = 0; iterCurve < Curve.Count; iterCurve++)
            {
                Curve[iterCurve].Color = map.GetColorForValue(.5 * (VelocityMagnitude[iterCurve] + VelocityMagnitude[iterCurve + 1]));
            }
        }

        internal void ColorCurves(Color color)
        {
            for (int iterCurve = 0; iterCurve < Curve.Count; iterCurve++)
            {
                Curve[iterCurve].Color = color;
            }
        }
    }
}
