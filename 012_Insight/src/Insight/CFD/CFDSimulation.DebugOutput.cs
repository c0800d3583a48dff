/*
 * Debugging and export helpers for the CFD simulation. Node values, solver residuals and
 * per-scalar convergence logs are written as comma-separated text to the clipboard, and every
 * clipboard write goes through the application dispatcher. Boundary nodes can be drawn as a point
 * cloud in the viewport's preview layer. Node values and wall boundary nodes can be dumped to CSV
 * files on the user's desktop. Static lookups pick a scalar's gradient getter or setter by axis
 * index.
 */
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Diagnostics;
using static Insight.CFD.TransportEquation;
using Insight.ViewModels;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Insight.CFD
{
    public partial class CFDSimulation : INotifyPropertyChanged, ISerializable
    {
        #region Properties/Objects

        // Clipboard
        internal void CopyResidualsToClipboard(IterativeSolver solver, bool includeNumbering = true, bool includePositions = true)
        {
            // Residuals reuse the generic exporter as a single value column, in the solver's node
            // order.
            var funcs = new List<Func<CFDNode, float>> { (n) => n.Residual };
            CopyAllValuesToClipboard(funcs, solver.OrderedNodes.ToList(), includeNumbering, includePositions);
        }
        internal void CopyAllValuesToClipboard(List<Func<CFDNode, float>> funcs, List<CFDNode> nodes, bool includeNumbering = true, bool includePositions = true)
        {
            // This is only a capacity estimate: about 13 characters per value and 6 per optional
            // column. For example, 100 nodes with 2 functions and both flags on reserve 100 * (26
            // + 6 + 6) = 3800 characters, and the builder grows if the estimate is short.
            int size = nodes.Count * (funcs.Count * 13 + (includeNumbering ? 6 : 0) + (includePositions ? 6 : 0));
            var sb = new StringBuilder(size);
            foreach (var n in nodes)
            {
                // The first column is the node's index as reported by the octree, not its position
                // in the list passed in.
                if (includeNumbering) sb.Append(Octree.GetIndexOfNode(n) + ",");
                if (includePositions) sb.Append(n.X + "," + n.Y + "," + n.Z + ",");
                foreach (var f in funcs)
                    sb.Append(f(n).ToString("G12") + ",");
                sb.Append(Environment.NewLine);
            }
            // The WPF clipboard must be set from an STA thread, so the text is handed to the UI
            // dispatcher and set synchronously there.
            Application.Current.Dispatcher.Invoke(() => { Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue); });
        }

        // Nodes
        internal void ShowNodes(List<BoundaryNode> bNodes, Color color)
        {
            // Null entries are dropped before the node positions are converted to Eyeshot points.
            var pc = new PointCloud(bNodes.Where(n => (n != null)).Select(n => (Point3D)n.Node.Position).ToList())
            {
                ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer,
                Color = color,
                LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer,
                LineWeight = 5
            };
            AppViewModel.Viewport.AddRemoveEntities(pc, AppViewModel.Viewport.PreviewLayer, true, true);
        }
        internal void ShowStencil(List<BoundaryNode> bNodes)
        {
        }

        // Convergence
        internal void CopyConvergenceDataToClipboard(Scalar scalar)
        {
            // This single-scalar export includes pre- and post-solution residuals, which the
            // multi-scalar export does not.
            var ceData = TransportEquations[scalar].ConvergenceData;
            string outputStr = "";
            outputStr += "Counter, Time Step, Outer Iteration, Global Residual, Pre Solution Residual, Post Solution Residual" + Environment.NewLine;
            int cnt = 1;
            foreach (var item in ceData)
            {
                outputStr +=
                    cnt.ToString() + "," +
                    item.SolutionTimeStep.ToString() + "," +
                    item.SolutionOuterIteration.ToString() + "," +
                    item.GlobalResidual.ToString() + "," +
                    item.PreSolutionResidual.ToString() + "," +
                    item.PostSolutionResidual.ToString();
                outputStr += Environment.NewLine;
                cnt++;
            }
            Application.Current.Dispatcher.Invoke(() => { Clipboard.SetText(outputStr, TextDataFormat.CommaSeparatedValue); });
        }
        internal void CopyConvergenceDataToClipboard(bool endOfTimestepOnly = false)
        {
            CopyConvergenceDataToClipboard(TransportEquations.Keys.ToList(), endOfTimestepOnly);
        }
        internal void CopyConvergenceDataToClipboard(List<Scalar> scalars, bool endOfTimestepOnly = false)
        {
            try
            {
                // The same flag drives the header and the rows, so the column names stay aligned
                // with the values written below.
                bool onlyResidual = true;
                string outputStr = "";
                outputStr += "Counter, Time Step, Outer Iteration,";
                foreach (var sc in scalars)
                {
                    if (onlyResidual)
                        outputStr += ScalarNames[sc] + " Residual, ";
                    else
                        outputStr += ScalarNames[sc] + " Residual, " + ScalarNames[sc] + " Min, " + ScalarNames[sc] + " Max, ";
                }
                outputStr += Environment.NewLine;
                int cnt = 1;

                // Logs are matched by index, so row i combines entry i of every scalar's
                // convergence list.
                var logs = new List<List<TransportEquationConvergenceData>>(scalars.Count);
                for (int i = 0; i < scalars.Count; i++)
                    logs.Add(TransportEquations[scalars[i]].ConvergenceData);

                // Output all data to a string
                int iMax = logs[0].Count;          // Should be the same for all scalars
                for (int i = 0; i < iMax; i++)
                {
                    // When filtering, only the last entry of each time step is kept: either the
                    // final entry, or an entry whose successor has a different time step. For
                    // example, time steps 1,1,1,2,2 keep rows i=2 and i=4. The i == iMax - 1 test
                    // comes first, so the i + 1 lookup is never reached on the last entry.
                    if (!endOfTimestepOnly || 
                        (i == iMax - 1) || 
                        (logs[0][i].SolutionTimeStep != logs[0][i + 1].SolutionTimeStep))
                    {
                        for (int j = 0; j < scalars.Count; j++)
                        {
                            // A scalar whose log is null, too short or has a null entry at i adds
                            // no fields, so that row has fewer columns.
                            if ((logs[j] != null) &&
                                 logs[j].Count > i &&
                                 logs[j][i] != null)
                            {
                                // Counter, time step and outer iteration come from the first
                                // scalar and are written once per row.
                                if (j == 0)
                                {
                                    outputStr +=
                                        cnt.ToString() + "," +
                                        logs[j][i].SolutionTimeStep.ToString() + "," +
                                        logs[j][i].SolutionOuterIteration.ToString() + ",";
                                }
                                if (onlyResidual == true)
                                {
                                    outputStr +=
                                        logs[j][i].GlobalResidual.ToString() + ",";
                                }
                                else
                                {
                                    outputStr +=
                                        logs[j][i].GlobalResidual.ToString() + "," +
                                        logs[j][i].MinValue.ToString() + "," +
                                        logs[j][i].MaxValue.ToString() + ",";
                                }
                            }
                        }
                        outputStr += Environment.NewLine;
                        cnt++;
                    }
                }

                // Set text from clipboard as STA Apartment
                Application.Current.Dispatcher.Invoke(() => { Clipboard.SetText(outputStr, TextDataFormat.CommaSeparatedValue); });
            }

            // Just skip if we couldn't copy for some reason, doesn't matter if we can't
            catch (Exception) { }
        }

        // Debugging
        internal void DumpData(string tag, bool includeXYZ, params Scalar[] scalars)
        {
            // The dump runs only every tenth outer iteration and only for the "START" tag; every
            // other call returns without output.
            if (OuterIteration % 10 != 0 || tag != "START")
                return;

            var sb = new StringBuilder();
            // A null or empty scalar list means every scalar that has a transport equation.
            if (scalars == null || scalars.Length == 0)
                scalars = TransportEquations.Keys.ToArray();

            var funcs = scalars.Select(ss => GetScalarValue[ss]).ToArray();
            for (int i = 0; i < Octree.AllNodes.Count; i++)
            {
                var n = Octree.AllNodes[i];
                // Only external nodes are written, and each row starts with the node's index in
                // AllNodes.
                if (n.IsExternal)
                {
                    sb.Append(i + ",");
                    if (includeXYZ)
                        sb.Append(((double)n.X) + "," + ((double)n.Y) + "," + ((double)n.Z) + ",");
                    for (int j = 0; j < funcs.Length; j++)
                        sb.Append(((double)funcs[j](n)) + ",");
                    sb.AppendLine();
                }
            }
            // The file name prefix depends only on whether a debugger is attached.
            var dir = Debugger.IsAttached ? "TEST1" : "TEST2";
            // The file name includes the outer iteration and tag, and WriteAllText overwrites any
            // file with the same name.
            File.WriteAllText("C:\\Users\\" + Environment.UserName + "\\Desktop" + "\\" + dir + " " + (OuterIteration) + " " + tag + ".csv", sb.ToString());
        }
        internal void DumpBoundaryNodes()
        {
            // Only the last Wall condition in the list is dumped. Enumerable.Last throws if there
            // is no Wall.
            var wallBC = BoundaryConditions.Where(n => (n is Wall)).Last();
            var sb = new StringBuilder();
            foreach (var b in wallBC.BoundaryNodes)
            {
                sb.Append(b.Node.X + "," + b.Node.Y + "," + b.Node.Z);
                // The adjacent node's coordinates are added only when it exists, so rows have
                // either three or six fields.
                if (b.AdjacentNode != null)
                    sb.Append("," + b.AdjacentNode.X + "," + b.AdjacentNode.Y + "," + b.AdjacentNode.Z);
                sb.AppendLine();
            }
            var dir = Debugger.IsAttached ? "TEST1" : "TEST2";
            File.WriteAllText("C:\\Users\\" + Environment.UserName + "\\Desktop" + "\\" + dir + " " + "BOUNDARY" + ".csv", sb.ToString());
        }

        #endregion

        #region Static Methods (File IO/Gradients/etc...)

        // Gradient Determination
        internal static Func<CFDNode, float> GetGradient(Scalar s, int direction)
        {
            // Direction 0, 1 and 2 select the x, y and z gradient getters; any other value returns
            // null.
            if (direction == 0) return GetGradientX[s];
            if (direction == 1) return GetGradientY[s];
            if (direction == 2) return GetGradientZ[s];
            return null;
        }
        internal static bool HasOldValue(Scalar s)
        {
            // A scalar counts as having an old value exactly when an old-value setter is
            // registered for it.
            return SetScalarOldValue.ContainsKey(s);
        }
        internal static Action<CFDNode, float> SetGradient(Scalar s, int direction)
        {
            // Directions map to axes the same way as in GetGradient, and an unknown direction also
            // yields null.
            if (direction == 0) return SetGradientX[s];
            if (direction == 1) return SetGradientY[s];
            if (direction == 2) return SetGradientZ[s];
            return null;
        }

        #endregion
    }
}
