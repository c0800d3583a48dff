/*
 * Solves radiation by the discrete ordinates method. Initialize builds a set of unit directions
 * spread over the sphere, and both Solve and ShowDirections read them, so Initialize must run
 * first. Solve solves the intensity transport equation once per direction and adds each result,
 * weighted by its solid angle, into the incident radiation G. DOMSourceTerm fills each solver
 * node's stencil with the emission source and the absorption term.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
    class DiscreteOrdinates : RadiationModel
    {
        internal List<Vector3F> Directions { get; set; }

        internal DiscreteOrdinates(CFDSimulation simulation) : base(simulation)
        { }

        internal override void AddScalars()
        {
            NonTransportScalars = new List<Scalar>(1) { Scalar.G };
            TransportScalars = new List<Scalar>(1) { Scalar.I };
        }

        internal void Initialize(int numOrdinates)
        {
            Directions =  Utilities.EquallySpacedPointsOnSphere(numOrdinates).Item1.Select(p => new Vector3F(p.X, p.Y, p.Z)).ToList();
        }

        internal override void Solve()
        {
            Simulation.SpectralModel.CalcAbsorptionCoefficient();

            //set source term to be zero
            Simulation.SetValue(Scalar.G, 0);

            var I = Simulation.TransportEquations[Scalar.I] as Intensity;

            Action<CFDNode> setAmbientItensity = n => n.I = (float)Utilities.sigma * Utilities.FourthPower(n.T.Value) / (float)Utilities.Pi;
            // Each ordinate gets an equal share of the full sphere's 4π steradians; with 8
            // directions that is about 1.571 sr each.
            float dSolid = (float)(4 * Utilities.Pi / Directions.Count);

            foreach (var dir in Directions)
            {
                I.Direction = dir;
                // External nodes are reset to blackbody intensity sigma*T^4/pi before each solve,
                // so every direction starts from local emission rather than from the previous
                // direction's result.
                Simulation.Octree.ForAllExternal(n => setAmbientItensity(n), false);
                I.Solve();

                Simulation.Octree.ForAllExternal(n => n.G.Value += n.I * dSolid, false);
            }

            Simulation.RefreshScalar(Scalar.G);
        }

        //Re-update the source term after the intensity has been solved!
        internal void DOMSourceTerm()
        {
            
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                float sigma = (float)Utilities.sigma;
                float pi = (float)Utilities.Pi;

                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var n = Simulation.Octree.SolverNodes[i];
                    // su is overwritten with the emission Ka*sigma*T^4/pi, while Ka is added to
                    // whatever ap already holds.
                    n.Stencil.su = n.Ka * sigma * Utilities.FourthPower(n.T.Value) / pi;
                    n.Stencil.ap += n.Ka;
                }
            });
        }

        internal void ShowDirections(Point3F center, System.Drawing.Color color, double L = 10)
        {
            var origin = (Point3D)center;
            
            var lines = Directions.Select(v => new Line(origin, origin+ ((Vector3D)v) * L)).ToList();
            lines.ForEach(e => { e.Color = color; e.ColorMethod = colorMethodType.byLayer; });
            AppViewModel.Viewport.AddEntities(lines);
        }
    }
}
