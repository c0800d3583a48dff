/*
 * Builds, solves and tracks one discretised scalar transport equation on the solver nodes of a CFD
 * octree, and exposes its residuals and timings as change-notifying properties. Solve runs a fixed
 * sequence. It computes convection and diffusion coefficients per direction, applies boundary
 * coefficients and the central coefficient, then adds sources (inflow, unsteady, deferred
 * higher-order correction). It then measures the scaled residual, applies optional
 * under-relaxation, runs the linear solve and writes values back. Most steps write into each
 * node's stencil (ap, neighbour coefficients, su) in parallel over the octree's node partitions,
 * so each step sees what earlier steps left there. Virtual members let derived equations change
 * relaxation, bounds, schemes, diffusivity and matrix updates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Insight.Octrees;


namespace Insight.CFD
{
    /// <summary>
    /// Scalar fields that can be calculated via the general scalar generator function <see cref="CFDSimulation.GeneralConvectionScalar"/> are handled through a class derived from TransportEquation.
    /// This class inherits from ScalarField and INotifyPropertyChanged just like the octree.rho and core scalar arrays. 
    /// This implementation makes it easier to update the GUI controllers, and considers the case of a variable being shared by multiple GUI controllers.
    /// This design can be extended to reduce the number of special cases required in other parts of the code - e.g. have PressurePrime like PressureStar as a member of the Simulation cache and NOT the Octree.
    /// </summary>
    [Serializable]
    public class TransportEquation : ScalarField, INotifyPropertyChanged
    {
        /// <summary>
        /// Times one Solve call: PreSolve restarts it, and UpdateWatch, ApplySolverValues and
        /// PostSolve read it. As a non-serialized field it is null after deserialization, which
        /// PreSolve handles by creating a new one.
        /// </summary>
        [NonSerialized] internal Stopwatch watch = new Stopwatch();
        /// <summary>
        /// residual and postSolutionResidual are the only statistics kept through serialization;
        /// the fields marked NonSerialized come back with default values.
        /// </summary>
        private float residual = 0f;
        [NonSerialized] private float preSolutionResidual = 0f;
        private float postSolutionResidual = 0f;
        [NonSerialized] private float imbalance = 0f;
        [NonSerialized] private bool hasSolutionFocus = false;
        [NonSerialized] private List<TransportEquationConvergenceData> convergenceData = null;
        [NonSerialized] private TimeSpan setupTimeSpan = new TimeSpan();
        [NonSerialized] private TimeSpan solverTimeSpan = new TimeSpan();
        [NonSerialized] private TimeSpan totalTimeSpan = new TimeSpan();
        [NonSerialized] internal TimeSpan timeSpanRecording = new TimeSpan();
        [NonSerialized] private bool converged = false;
        [NonSerialized] private ResidualPostVariable residualPost = null;

        /// <summary>
        /// The backing field is marked NonSerialized, so subscribed handlers are not written out
        /// with the equation.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal virtual float UnderRelaxationFactor
        {
            get { return Simulation.Settings.UnderRelaxationFactor; }
        }

        /// <summary>
        /// Scaled global residual set by CalcResidual; each public setter in this class raises
        /// PropertyChanged with its own property name so bound controls refresh.
        /// </summary>
        public float Residual
        {
            get { return residual; }
            set
            {
                residual = value;
                NotifyChanged("Residual");
            }
        }

        internal virtual IterativeSolver Solver
        {
            get { return Simulation.Solver; }
        }

        public float PreSolutionResidual
        {
            get { return preSolutionResidual; }
            set
            {
                preSolutionResidual = value;
                NotifyChanged("PreSolutionResidual");
            }
        }

        /// <summary>
        /// Setting this also announces SolverIterationCount, so views showing the iteration count
        /// refresh together with the post-solution residual.
        /// </summary>
        public float PostSolutionResidual
        {
            get { return postSolutionResidual; }
            set
            {
                postSolutionResidual = value;
                NotifyChanged("PostSolutionResidual");
                NotifyChanged("SolverIterationCount");
            }
        }

        public float Imbalance
        {
            get { return imbalance; }
            set
            {
                imbalance = value;
                NotifyChanged("Imbalance");
            }
        }

        /// <summary>
        /// Marks this equation as the one currently being solved; all other transport equations of the simulation lose the focus.
        /// </summary>
        public bool HasSolutionFocus
        {
            get { return hasSolutionFocus; }
            set
            {
                hasSolutionFocus = value;
                NotifyChanged("HasSolutionFocus");
                // Only a true value walks the dictionary, so clearing the other equations with
                // false does not recurse further; the entry for this scalar is skipped so its own
                // flag stays set.
                if (hasSolutionFocus && Simulation != null)
                {
                    foreach (KeyValuePair<Scalar, TransportEquation> pair in Simulation.TransportEquations)
                        if (pair.Key != ThisScalar)
                            pair.Value.HasSolutionFocus = false;
                }
            }
        }

        /// <summary>
        /// Null until Reset or the first RecordConvergenceData call creates the list.
        /// </summary>
        internal List<TransportEquationConvergenceData> ConvergenceData
        {
            get { return convergenceData; }
            set { convergenceData = value; }
        }

        public TimeSpan SetupTimeSpan
        {
            get { return setupTimeSpan; }
            set
            {
                setupTimeSpan = value;
                NotifyChanged("SetupTimeSpan");
            }
        }

        public TimeSpan SolverTimeSpan
        {
            get { return solverTimeSpan; }
            set
            {
                solverTimeSpan = value;
                NotifyChanged("SolverTimeSpan");
            }
        }

        public TimeSpan TotalTimeSpan
        {
            get { return totalTimeSpan; }
            set
            {
                totalTimeSpan = value;
                NotifyChanged("TotalTimeSpan");
            }
        }

        internal bool Converged
        {
            get { return converged; }
            set
            {
                converged = value;
                NotifyChanged("Converged");
            }
        }

        internal ResidualPostVariable ResidualPost
        {
            get { return residualPost; }
            set { residualPost = value; }
        }

        /// <summary>
        /// Membership in the positive-definite set gives a lower bound of 0 in MinSolverValue and
        /// enables the negative-value clamp in SetBoundaryValues.
        /// </summary>
        internal bool IsPositive
        {
            get { return CFDSimulation.PositiveDefiniteScalars.Contains(ThisScalar); }
        }

        /// <summary>
        /// float.MinValue means no bound, which makes SolveMatrix skip the minimum clamp entirely.
        /// </summary>
        internal virtual float MinSolverValue
        {
            get { return IsPositive ? 0f : float.MinValue; }
        }

        internal virtual float MaxSolverValue
        {
            get { return float.MaxValue; }
        }

        /// <summary>
        /// Defaults to off, so the base class adds no deferred correction in SetSourceTerms;
        /// derived equations can turn it on.
        /// </summary>
        internal virtual bool UseHigherOrderScheme
        {
            get { return false; }
        }

        /// <summary>
        /// When false, unsteady terms use first-order implicit even if a second-order time scheme
        /// is selected.
        /// </summary>
        internal virtual bool UseHighOrderTimeScheme
        {
            get { return true; }
        }

        /// <summary>
        /// Reports the configured maximum linear solver iteration count, not a count of iterations
        /// actually performed.
        /// </summary>
        public virtual int SolverIterationCount
        {
            get { return Simulation.Settings.MaxLinearSolverIterations; }
        }

        /// <summary>
        /// Divides the eddy viscosity in SetEddyViscosityDiffusivity; for example mut = 0.018 adds
        /// 0.02 to Gamma.
        /// </summary>
        internal virtual float Pr
        {
            get { return 0.9f; }
        }

        /// <summary>
        /// Optional per-node source and coefficient; when set, CalcUnscaledResiduals and
        /// GetResidualDenominator use ap minus the coefficient, and the residual also adds the
        /// source.
        /// </summary>
        [field: NonSerialized]
        internal Func<CFDNode, (float source, float semiImplicitCoeff)> SemiImplicitSources { get; set; }


        /// <summary>
        /// Scalar fields that can be calculated via the general scalar generator function <see cref="CFDSimulation.GeneralConvectionScalar"/> are handled through a class derived from TransportEquation. (This is an extension of Rhie-Chow)
        /// </summary>
        internal TransportEquation() : base() { }

        /// <summary>
        /// Scalar fields that can be calculated via the general scalar generator function <see cref="CFDSimulation.GeneralConvectionScalar"/> are handled through a class derived from TransportEquation.
        /// This class inherits from ScalarField and INotifyPropertyChanged just like the octree.rho and core scalar arrays.
        /// This implementation makes it easier to update the GUI controllers, and considers the case of a variable being shared by multiple GUI controllers.
        /// This design can be extended to reduce the number of special cases required in other parts of the code - e.g. have PressurePrime like PressureStar as a member of the Simulation cache and NOT the Octree.
        /// </summary>
        internal TransportEquation(CFDSimulation simulation, Scalar scalar) : base(simulation, scalar)
        {
            // A residual post variable exists only for scalars registered in GetScalarResidual;
            // for other scalars ResidualPost stays null.
            if (CFDSimulation.GetScalarResidual.ContainsKey(scalar))
                ResidualPost = new ResidualPostVariable(this);
        }

        /// <summary>
        /// <para>
        /// Generic convection term : div <b>(u Φ)</b> = <b>u</b> . grad Φ + Φ (div <b>u</b>) \n
        /// <b>b0</b> contains the x-component of the first term of the right-hand side. Note, this is also equal to the x-component of the mass flux vector. \n
        /// <b>b1</b> contains the x-component of the second term of the right-hand side, which is <b>b1</b> = <b>m0</b> Φ<sub>x-</sub> + <b>m1</b> Φ<sub>x+</sub> where <b>m0</b> = max(0, <b>b0</b>) and <b>m1</b> = min(0, <b>m1</b>])
        /// Similarly, b2 = <b>m2</b> Φ<sub>y-</sub> + <b>m3</b> Φ<sub>y+</sub>, and b3 = <b>m4</b> Φ<sub>z-</sub> + <b>m5</b> Φ<sub>z+</sub> for the y and z components respectively and for more details see <em>An Introduction to Computational Fluid Dynamics</em> by H. K. Versteeg.\n
        /// </para>
        /// <para>
        /// For example, momentum equations:
        ///  apU<sub>P</sub> <b>U</b><sub>P</sub> + ∑<sub>(nb)</sub> apU<sub>nb</sub> <b>U</b><sub>nb</sub> = Su<sub>U</sub> - A<sub>P</sub> (p<sub>P</sub> - p<sub>W</sub>) i
        ///  apV<sub>P</sub> <b>V</b><sub>P</sub> + ∑<sub>(nb)</sub> apV<sub>nb</sub> <b>V</b><sub>nb</sub> = Su<sub>V</sub> - A<sub>P</sub> (p<sub>P</sub> - p<sub>S</sub>) j,   for velocities defined at a node P
        /// The pressure terms may be rearranged to give the source:
        ///  PGS<sub>U</sub> = - A<sub>P</sub> (p<sub>P</sub> - p<sub>W</sub>)* or - A<sub>P</sub> (p<sub>W</sub> - p<sub>P</sub>) i
        ///  PGS<sub>V</sub> = - A<sub>x</sub> (p<sub>P</sub> - p<sub>S</sub>)* or - A<sub>x</sub> (p<sub>S</sub> - p<sub>P</sub>) i
        /// </para>
        /// </summary>    
        internal virtual void SourceTerm() { AddInflowSources(); }

        /// <summary>
        /// Calls the individual Inflow AddSources method for each Inflow. 
        /// </summary>
        internal void AddInflowSources()
        {
            // A null inflow list simply adds no inflow sources.
            if (Simulation.Octree.Settings.Inflows != null)
                foreach (Inflow inflow in Simulation.Octree.Settings.Inflows)
                    inflow.AddSources(Simulation, this);
        }


        /// <summary>
        /// Resets the source term by setting the staggered source array (su) to zero.
        /// </summary>
        internal void ResetSourceTerm()
        {
            // Only su is cleared; ap keeps the value built by the coefficient steps, so sources
            // added afterwards accumulate on a zero su.
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                    Simulation.Octree.SolverNodes[i].Stencil.su = 0f;
            });
        }


        /// <summary>
        /// Fixes the value of the given solver nodes by letting a large source and central coefficient dominate their stencils.
        /// </summary>
        internal void SetValueViaSources(List<CFDNode> nodes, float nodeValue)
        {
            // With ap = 1e9 and su = 1e9 * nodeValue the neighbour terms become negligible, so the
            // solved value is about su / ap = nodeValue; e.g. 300 gives su = 3e11. Both fields are
            // overwritten, not added to, and non-solver nodes are skipped.
            float factor = 1e9f;
            foreach (CFDNode node in nodes)
            {
                if (!node.isSolverNode)
                    continue;
                node.Stencil.su = factor * nodeValue;
                node.Stencil.ap = factor;
            }
        }

        /// <summary>
        /// Accesses the Gamma scalar field. For laminar flow, diffusivity is just the fluid molecular viscosity. 
        /// For turbulent flow, it is the summation of the fluid viscosity and either the eddy viscosity, or turbulent thermal diffusivity (<b>μt</b>/Pr).
        /// </summary>
        internal virtual void SetDiffusivity()
        {
            // A Reynolds-stress model uses the eddy form only when MomentumEddyViscosity is set; a
            // turbulence model of any other type leaves Gamma unchanged here.
            if (Simulation.TurbulenceModel == null)
                SetLaminarDiffusivity();
            else if (Simulation.TurbulenceModel is EddyViscosityModel)
                SetEddyViscosityDiffusivity();
            else if (Simulation.TurbulenceModel is ReynoldsStressModel)
            {
                if ((Simulation.TurbulenceModel as ReynoldsStressModel).MomentumEddyViscosity)
                    SetEddyViscosityDiffusivity();
                else
                    SetLaminarDiffusivity();
            }
        }

        internal virtual void SetSourceTerms()
        {
            // su is zeroed first so each call rebuilds the sources instead of adding onto the
            // previous iteration's; unsteady terms are added only for a non-steady temporal
            // discretization.
            ResetSourceTerm();
            SourceTerm();

            if (Simulation.Settings.TemporalDiscretization != TemporalDiscretization.Steady)
                AddUnsteadySourceTerms();
            if (UseHigherOrderScheme)
                AddHigherOrderDeferredCorrection();
        }

        /// <summary>
        /// Moves negative sources into ap so su stays non-negative while ap*value - su is unchanged
        /// at the current value: su = -2 with value 0.5 raises ap by 4 and sets su to 0. The value
        /// is floored at 1e-6 to avoid dividing by zero or a negative number.
        /// </summary>
        internal void MaintainPositive()
        {
            foreach (CFDNode node in Simulation.Octree.SolverNodes)
            {
                if (node.Stencil.su < 0)
                {
                    node.Stencil.ap -= node.Stencil.su / System.Math.Max(node.SolverValue, 1e-6f);
                    node.Stencil.su = 0;
                }
            }
        }

        internal void AddUnderRelaxationSourceTerms()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                // Relaxation by alpha turns ap into ap/alpha and adds a matching source, so at a
                // converged value the two changes cancel; alpha equal to 1 leaves every stencil
                // untouched.
                float alpha = UnderRelaxationFactor;
                if (alpha != 1f)
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        CFDNode node = Simulation.Octree.SolverNodes[i];
                        node.Stencil.ap /= alpha;
                        // Uses the already divided ap: with alpha 0.7 and ap 7, ap becomes 10 and
                        // su gains 3 times the current value.
                        node.Stencil.su += (1 - alpha) * node.Stencil.ap * node.SolverValue;
                    }
                }
            });
        }

        internal virtual void AddUnsteadySourceTerms()
        {
            // Old values are stored only on the first outer iteration, so later outer iterations
            // of the same step reuse them.
            if (Simulation.OuterIteration == 0)
                StoreOldValues();

            TemporalDiscretization scheme = Simulation.Settings.TemporalDiscretization;
            // Falls back to first order when the equation disables the higher-order time scheme or
            // the simulation reports an abrupt change; any scheme other than the two handled below
            // adds nothing.
            if (!UseHighOrderTimeScheme || Simulation.AbruptChange)
                scheme = TemporalDiscretization.FirstOrderImplicit;

            if (scheme == TemporalDiscretization.FirstOrderImplicit)
            {
                Func<CFDNode, float> getOldValue = CFDSimulation.GetScalarOldValue[ThisScalar];
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                {
                    float timeStep = Simulation.Settings.TimeStep;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        CFDNode node = Simulation.Octree.SolverNodes[i];
                        // First-order implicit: rho 1, dt 0.1 and old value 2 add 10 to ap and 20
                        // to su.
                        node.Stencil.ap += node.rho.Value / timeStep;
                        node.Stencil.su += node.rho.Value * getOldValue(node) / timeStep;
                    }
                });
            }
            else if (scheme == TemporalDiscretization.SecondOrderImplicit)
            {
                Func<CFDNode, float> getValue = CFDSimulation.GetScalarValue[ThisScalar];
                Func<CFDNode, float> getOldValue = CFDSimulation.GetScalarOldValue[ThisScalar];
                Func<CFDNode, float> getOldOldValue = CFDSimulation.GetScalarOldOldValue[ThisScalar];

                float currentTimeStep = Simulation.CurrentTimeIncrement;
                // A non-positive previous increment is replaced by the current one, which reduces
                // the coefficients to the equal-step form.
                float oldTimeStep = (Simulation.OldTimeIncrement > 0 ? Simulation.OldTimeIncrement : currentTimeStep);

                // Variable-step second-order coefficients. With equal steps dt, T0 = 1/dt, T1 =
                // 1/(2dt) and T2 = 1, so ap gains 1.5 rho/dt and su gains 2 rho_old phi_old/dt
                // minus 0.5 rho_oldold phi_oldold/dt.
                float T0 = 1 / currentTimeStep;
                float T1 = 1 / (currentTimeStep + oldTimeStep);
                float T2 = currentTimeStep / oldTimeStep;

                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        CFDNode node = Simulation.Octree.SolverNodes[i];
                        node.Stencil.ap += (T0 + T1) * node.rho.Value;
                        node.Stencil.su += (T0 + (1 + T2) * T1) * getOldValue(node) * node.rho.OldValue - T2 * T1 * getOldOldValue(node) * node.rho.OldOldValue;
                    }
                });
            }
        }

        internal override void Reset()
        {
            // Setters are used rather than fields so every reset statistic is announced; the
            // convergence history is replaced by an empty list.
            Residual = 0;
            PreSolutionResidual = 0;
            PostSolutionResidual = 0;
            Imbalance = 0;

            SetupTimeSpan = new TimeSpan();
            SolverTimeSpan = new TimeSpan();
            TotalTimeSpan = new TimeSpan();

            Converged = false;
            ConvergenceData = new List<TransportEquationConvergenceData>();

            RefreshStats(true, false);
        }
        
        internal virtual void CalcMatrixCoefficients()
        {
            // Gamma is refreshed first because the diffusion coefficients below read it at this
            // node and at its neighbours.
            SetDiffusivity();
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                Func<CFDNode, float> getGamma = CFDSimulation.GetScalarValue[Scalar.Gamma];
                Func<CFDNode, float> getrho = CFDSimulation.GetScalarValue[Scalar.rho];
                Func<CFDNode, float>[] getU =
                {
                    node => node.U.Value,
                    node => node.V.Value,
                    node => node.W.Value
                };

                Action<CFDStencil, float>[] apError =
                {
                    (stencil, v) => stencil.aiP = v,
                    (stencil, v) => stencil.ajP = v,
                    (stencil, v) => stencil.akP = v
                };
                Action<CFDStencil, float>[] amError =
                {
                    (stencil, v) => stencil.aiM = v,
                    (stencil, v) => stencil.ajM = v,
                    (stencil, v) => stencil.akM = v
                };
                for (int n = partRange.Item1; n < partRange.Item2; n++)
                {
                    CFDNode node = Simulation.Octree.SolverNodes[n];
                    CFDStencil stencil = node.Stencil;

                    // Accumulates the net face mass outflow (pdot - mdot)/Length over all three
                    // directions.
                    stencil.apCorrection = 0;

                    for (int i = 0; i < 3; i++) // If it is 2D, just repeat i = 0 and 1 twice. The j or k coefficients later cancel or have no effect.
                    {
                        getU[i](node);
                        float Up = stencil.Ufp[i];
                        float Um = stencil.Ufm[i];
                        float Tdelta = stencil.Length[i];
                        CFDNode nodeM = stencil.GetMinusNode(i);
                        CFDNode nodeP = stencil.GetPlusNode(i);
                        float amP = 0, apP = 0;
                        // Face mass fluxes use the mean of the two node densities times the face
                        // velocity; densities 1 and 1.2 with Um 2 give mdot 2.2.
                        float mdot = 0.5f * (node.rho.Value + getrho(nodeM)) * Um;
                        float pdot = 0.5f * (node.rho.Value + getrho(nodeP)) * Up;
                        // Upwinding: a neighbour gets a convective coefficient only when flow
                        // enters through its face (Um > 0 on the minus side, Up < 0 on the plus
                        // side), and the coefficient is negative either way; mdot 2.2 over Length
                        // 0.5 gives amP = -4.4.
                        if (Um > 0)
                            amP = -mdot / Tdelta;
                        if (Up < 0)
                            apP = pdot / Tdelta;
                        stencil.apCorrection += (pdot - mdot) / Tdelta;
                        // Diffusion adds minus the face-averaged Gamma times the stencil factors
                        // b0 and b1, so positive Gamma and factors keep the neighbour coefficients
                        // negative.
                        amP += -0.5f * (node.Gamma.Value + getGamma(nodeM)) * stencil.b0[i];
                        apP += -0.5f * (node.Gamma.Value + getGamma(nodeP)) * stencil.b1[i];

                        // The delegate arrays route direction i to the i, j or k coefficient of
                        // the stencil.
                        amError[i](stencil, amP);
                        apError[i](stencil, apP);
                    }
                }
            });
        }

        /// <summary>
        /// The central coefficient is the sum of surrounding cell coefficients minus the correction component based on the residual and the solution field value. 
        /// Special dominant cases consider the situation where an individual coefficient differs by orders of magnitude from the remaining surrounding.
        /// </summary>
        internal void CalcCentralCoefficient()
        {
            // Each stencil computes its own ap; in Solve this runs after the neighbour and
            // boundary coefficients and before SetSourceTerms, which add unsteady and other terms
            // to ap.
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                    Simulation.Octree.SolverNodes[i].Stencil.CalcCentralCoefficient();
            });
        }

        
        private float CalcHighOrderFaceValue(float phiUU, float phiU, float phiD, ConvectionScheme scheme)
        {
            // alpha is the upwind-to-downwind gradient ratio. UMIST keeps the smallest of 1,
            // 2alpha, 0.25+0.75alpha and 0.75+0.25alpha, floored at 0; alpha = 1 gives the face
            // midpoint, alpha = 0.2 gives limit 0.4. If phiD equals phiU, the limit stays finite
            // and the result is phiU.
            float alpha = (phiU - phiUU) / (phiD - phiU);
            if (scheme == ConvectionScheme.UMIST)
            {
                float umistLimit = 1f;
                if (2 * alpha < umistLimit)
                    umistLimit = 2 * alpha;
                if (0.25f + 0.75f * alpha < umistLimit)
                    umistLimit = 0.25f + 0.75f * alpha;
                if (0.75f + 0.25f * alpha < umistLimit)
                    umistLimit = 0.75f + 0.25f * alpha;
                if (umistLimit < 0)
                    umistLimit = 0;
                return phiU + 0.5f * umistLimit * (phiD - phiU);
            }
            // Any scheme other than UMIST returns the upwind value, so its deferred correction is
            // zero.
            return phiU;
        }

        internal virtual void PreSolve()
        {
            // Taking focus clears the flag on every other equation; the simulation pauses here
            // when the controller requests a pause before each equation.
            HasSolutionFocus = true;
            if (Simulation.Controller.PauseBeforeSolvingEachEquation)
                Simulation.Pause();

            if (watch == null)
                watch = new Stopwatch();
            watch.Restart();
        }

        internal virtual void PostSolve()
        {
            // Statistics and a convergence point are recorded before listeners hear that values
            // changed; TotalTimeSpan adds all time since PreSolve restarted the watch.
            RefreshStats(true, false);
            RecordConvergenceData();
            OnValuesUpdated(null);
            TotalTimeSpan += watch.Elapsed;
            watch.Stop();
        }

        internal void UpdateWatch()
        {
            // Everything since PreSolve counts as setup; the mark is kept so ApplySolverValues
            // adds only the time after it to SolverTimeSpan.
            SetupTimeSpan += watch.Elapsed;
            timeSpanRecording = watch.Elapsed;
        }

        internal virtual void Solve()
        {
            PreSolve();
            // Derived equations can return false to keep the existing neighbour coefficients and
            // skip both recalculation and boundary modification.
            if (UpdateSolverMatrix())
            {
                CalcMatrixCoefficients();
                ModifyBoundaryCoefficients();
            }
            SetSolverValues();
            CalcCentralCoefficient();

            SetSourceTerms();
            // The residual is measured on the equation as assembled, before under-relaxation
            // alters ap and su.
            CalcResidual();

            // For U, the inverse central coefficient is stored before under-relaxation divides ap.
            if (ThisScalar == Scalar.U)
                StoreInverseCentralCoefficient();
            if (UnderRelaxationFactor < 1f)
                AddUnderRelaxationSourceTerms();

            UpdateWatch();

            SolveMatrix();
            ApplySolverValues();
            SetBoundaryValues();
            PostSolve();
        }

        /// <summary>
        /// Solves the deferred algebraic equations and enforces min and max values if set for the transport variable.
        /// </summary>
        internal virtual void SolveMatrix()
        {
            // After solving, the octree is clamped only when MinSolverValue or MaxSolverValue
            // differ from the float extremes.
            Solver.Solve(this, -1);

            if (MinSolverValue > float.MinValue)
                Simulation.Octree.SetMinValue(MinSolverValue);
            if (MaxSolverValue < float.MaxValue)
                Simulation.Octree.SetMaxValue(MaxSolverValue);
        }
        
        internal virtual void SetSolverValues()
        {
            // Runs in Solve before the central coefficient, source and residual steps, which read
            // node.SolverValue.
            Simulation.Octree.SetSolverValues(ThisScalar);
        }

        internal virtual void ApplySolverValues()
        {
            Simulation.Octree.ApplySolverValues(ThisScalar);

            // Adds the time since UpdateWatch's mark, covering the matrix solve and this
            // write-back.
            SolverTimeSpan += (watch.Elapsed - timeSpanRecording);
        }

        internal virtual bool UpdateSolverMatrix() { return true; }

        internal void AddHigherOrderDeferredCorrection()
        {
            ConvectionScheme scheme = Simulation.Settings.ConvectionScheme;
            if (scheme != ConvectionScheme.FOU)
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                {
                    // Flow direction per axis is taken from the node's U, V and W values whatever
                    // scalar this equation carries; the correction is skipped entirely for FOU.
                    float phiDifference1 = 0, phiDifference2 = 0;
                    Func<CFDNode, float>[] GetScalar =
                    {
                        CFDSimulation.GetScalarValue[Scalar.U],
                        CFDSimulation.GetScalarValue[Scalar.V],
                        CFDSimulation.GetScalarValue[Scalar.W]
                    };
                    for (int n = partRange.Item1; n < partRange.Item2; n++)
                    {
                        CFDNode node = Simulation.Octree.SolverNodes[n];
                        CFDStencil stencil = node.Stencil;
                        for (int i = 0; i < 3; i++)
                        {
                            float velocity = GetScalar[i](node);
                            float revFaceVelocity = stencil.Ufm[i], faceVelocity = stencil.Ufp[i];
                            // The correction applies in direction i only when the node velocity
                            // lies between its two face velocities, all three share a sign, and
                            // the node's solver value lies between its neighbours'; elsewhere the
                            // upwind result stands.
                            bool isMonotonic = (revFaceVelocity <= velocity && velocity <= faceVelocity) || (revFaceVelocity >= velocity && velocity >= faceVelocity);
                            bool isTransportive = (velocity <= 0 && revFaceVelocity <= 0 && faceVelocity <= 0) || (velocity >= 0 && revFaceVelocity >= 0 && faceVelocity >= 0);
                            if (isMonotonic && isTransportive)
                            {
                                CFDNode faceRightNode = stencil.GetPlusNode(i), faceLeftNode = stencil.GetMinusNode(i);
                                if ((faceLeftNode.SolverValue <= node.SolverValue && node.SolverValue <= faceRightNode.SolverValue) || (faceLeftNode.SolverValue >= node.SolverValue && node.SolverValue >= faceRightNode.SolverValue))
                                {
                                    bool positive = velocity >= 0; // These two nodes are on either side of the node - only matters for sign
                                    // Minus face: with positive flow the minus neighbour is
                                    // upwind, otherwise this node; the upwind-upwind value comes
                                    // from the downwind node's stencil.
                                    CFDNode nodeUp = positive ? faceLeftNode : node;
                                    CFDNode nodeDown = positive ? node : faceLeftNode;
                                    phiDifference2 = CalcHighOrderFaceValue(nodeDown.Stencil.GetUpwindUpwindValue(i, positive), nodeUp.SolverValue, nodeDown.SolverValue, scheme) - nodeUp.SolverValue;
                                    // Plus face: with positive flow this node is upwind and the
                                    // plus neighbour downwind, otherwise reversed.
                                    nodeUp = positive ? node : faceRightNode;
                                    nodeDown = positive ? faceRightNode : node;
                                    phiDifference1 = CalcHighOrderFaceValue(nodeDown.Stencil.GetUpwindUpwindValue(i, positive), nodeUp.SolverValue, nodeDown.SolverValue, scheme) - nodeUp.SolverValue;
                                    // Each difference is the high-order face value minus the
                                    // upwind value; su loses the plus-face flux times its
                                    // difference minus the minus-face flux times its difference,
                                    // over the cell length, using current solver values.
                                    node.Stencil.su -= (0.5f * (node.rho.Value + faceRightNode.rho.Value) * faceVelocity * phiDifference1 - 0.5f * (node.rho.Value + faceLeftNode.rho.Value) * revFaceVelocity * phiDifference2) / stencil.Length[i];
                                }
                            }
                        }
                    }
                });
            }
        }

        internal override void SetBoundaryValues()
        {
            base.SetBoundaryValues();
            // For positive-definite scalars, negative boundary values left by the base class are
            // set to zero.
            if (IsPositive)
            {
                Func<CFDNode, float> getValue = CFDSimulation.GetScalarValue[ThisScalar];
                Action<CFDNode, float> setValue = CFDSimulation.SetScalarValue[ThisScalar];
                foreach (BoundaryCondition bc in Simulation.BoundaryConditions)
                {
                    if (bc.BoundaryNodes.Count > 0)
                    {
                        Parallel.ForEach(bc.BoundaryNodePartitioner, partRange =>
                        {
                            for (int n = partRange.Item1; n < partRange.Item2; n++)
                            {
                                BoundaryNode node = bc.BoundaryNodes[n];
                                if (getValue(node.Node) < 0)
                                    setValue(node.Node, 0);
                            }
                        });
                    }
                }
            }
        }



        internal void SetSolverValueOnBoundary()
        {
            // Copies each boundary node's current scalar value into its SolverValue, for every
            // boundary condition that has nodes.
            Func<CFDNode, float> getValue = CFDSimulation.GetScalarValue[ThisScalar];
            foreach (BoundaryCondition bc in Simulation.BoundaryConditions)
            {
                if (bc.BoundaryNodes.Count > 0)
                {
                    Parallel.ForEach(bc.BoundaryNodePartitioner, partRange =>
                    {
                        for (int n = partRange.Item1; n < partRange.Item2; n++)
                        {
                            BoundaryNode node = bc.BoundaryNodes[n];
                            node.Node.SolverValue = getValue(node.Node);
                        }
                    });
                }
            }
        }

        internal virtual void ModifyBoundaryCoefficients()
        {
            // In Solve this follows CalcMatrixCoefficients, so each boundary condition edits
            // freshly computed coefficients.
            foreach (BoundaryCondition bc in Simulation.BoundaryConditions)
                bc.SetBoundaryCondition(this);
        }


        internal void StoreInverseCentralCoefficient()
        {
            // Momentum coefficients are kept only with more than one pressure-correction loop. d
            // is 1/ap, so ap = 4 gives 0.25; d's boundary values and field are refreshed
            // afterwards.
            bool storeCoefficients = Simulation.Settings.PressureCorrectionLoops > 1;
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = Simulation.Octree.SolverNodes[i];
                    node.d = 1 / node.Stencil.ap;
                    if (storeCoefficients)
                        node.Stencil.StoreMomentumCoefficients();
                }
            });
            Simulation.SetBoundaryValues(Scalar.d, false);
            Simulation.RefreshScalar(Scalar.d);
        }

        internal virtual void CalcUnscaledResiduals()
        {
            // Without semi-implicit sources the octree computes the residual; otherwise it is su +
            // source - neighbour sum - (ap - coefficient) * value per node.
            if (SemiImplicitSources == null)
                Simulation.Octree.CalcSolverResidual7();
            else
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        CFDNode node = Simulation.Octree.SolverNodes[i];
                        var (source, semiImplicitCoeff) = SemiImplicitSources(node);
                        node.Residual = node.Stencil.su + source - node.Stencil.CalcStencilSumOnSolverValue7() - (node.Stencil.ap - semiImplicitCoeff) * node.SolverValue;
                    }
                });
            }
        }

        internal virtual void CalcResidual()
        {
            CalcUnscaledResiduals();
            float numerator = 0;
            float denominator = 0;

            List<double> chunkNumerators = new List<double>();
            // L1 uses absolute node residuals; every other method squares them, and only L2 later
            // takes the square root of the sum.
            bool L1Norm = Simulation.Settings.ResidualMethod == GlobalResidualMethod.L1Norm;
            Action<CFDNode, float> setResidual = CFDSimulation.SetResidual[ThisScalar];

            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                // Each partition sums in double and appends one total while holding the list's
                // lock, which serializes the appends from parallel partitions.
                double chunkNumerator = 0;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = Simulation.Octree.SolverNodes[i];
                    float residual = node.Residual;
                    if (L1Norm)
                    {
                        if (residual < 0) residual = -residual;
                    }
                    else residual *= residual;
                    chunkNumerator += residual;
                    // The stored node residual is the absolute or squared value, not the signed
                    // one.
                    setResidual(node, residual);
                }
                lock (chunkNumerators)
                    chunkNumerators.Add(chunkNumerator);
            });
            numerator = (float)chunkNumerators.Sum();



            List<double> chunkDenominators = new List<double>();
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                double chunkDenominator = 0;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                    chunkDenominator += GetResidualDenominator(Simulation.Octree.SolverNodes[i]);
                lock (chunkDenominators)
                    chunkDenominators.Add(chunkDenominator);
            });
            denominator = (float)chunkDenominators.Sum();

            if (Simulation.Settings.ResidualMethod == GlobalResidualMethod.L2Norm)
                numerator = (float)Math.Sqrt(numerator);
            // The denominator, the sum of |ap * value|, is floored at 1e-9 so an all-zero field
            // gives no division by zero. L2 example: node residuals 3 and 4 with denominator 10
            // give sqrt(25) / 10 = 0.5.
            denominator = Math.Max(denominator, 1e-9f);

            Residual = numerator / denominator;
            // Convergence needs the residual strictly below the configured threshold.
            Converged = Residual < Simulation.Settings.ConvergenceResidual;
        }

        internal virtual float GetResidualDenominator(CFDNode node)
        {
            float denominator;
            if (SemiImplicitSources == null)
                denominator = node.Stencil.ap * node.SolverValue;
            else
            {
                float semiImplicitCoeff = SemiImplicitSources(node).semiImplicitCoeff;
                denominator = (node.Stencil.ap - semiImplicitCoeff) * node.SolverValue;
            }
            // Absolute value, so negative values or coefficients never lower the denominator sum.
            if (denominator < 0) denominator = -denominator;
            return denominator;
        }

        internal void RecordConvergenceData()
        {
            // Created on demand because the list is null before Reset and after deserialization.
            if (ConvergenceData == null)
                ConvergenceData = new List<TransportEquationConvergenceData>();
            TransportEquationConvergenceData data = new TransportEquationConvergenceData()
            {
                GlobalResidual = Residual,
                ResidualMethod = Simulation.Settings.ResidualMethod,

                PreSolutionResidual = PreSolutionResidual,
                PostSolutionResidual = PostSolutionResidual,
                NumSolutionIterations = SolverIterationCount,
                SolutionOuterIteration = Simulation.OuterIteration,
                SolutionTimeStep = Simulation.TimeStep,
            };

            bool replaceLastDataPoint = false;
            // For PP, a record in the same time step and outer iteration replaces the last one, so
            // repeated pressure-correction loops leave one point per outer iteration.
            if ((ThisScalar == Scalar.PP) && (ConvergenceData.Count > 0))
            {
                int lastTimeStep = ConvergenceData.Last().SolutionTimeStep;
                int lastOuterIteration = ConvergenceData.Last().SolutionOuterIteration;
                replaceLastDataPoint = (lastTimeStep == Simulation.TimeStep) && (lastOuterIteration == Simulation.OuterIteration);
            }
            if (replaceLastDataPoint)
                ConvergenceData[ConvergenceData.Count - 1] = data;
            else
                ConvergenceData.Add(data);
        }

        internal void LimitSuOverAp(float limit = 100)
        {
            LimitSuOverAp(Simulation.Octree, limit);
        }

        internal static void LimitSuOverAp(CFDOctree octree, float limit = 100)
        {
            Parallel.ForEach(octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = octree.SolverNodes[i];
                    CFDStencil s = node.Stencil;
                    // Clamps su so that |su/ap| is at most limit; ap 2, su 500 and limit 100 give
                    // su = 200.
                    float tmp = s.su / s.ap;
                    if (tmp > limit)
                        s.su = limit * s.ap;
                    else if (tmp < -limit)
                        s.su = -limit * s.ap;
                }
            });
        }

        internal void StandardDiffusivity()
        {
            // Unlike SetDiffusivity, any turbulence model, whatever its type, selects the
            // eddy-viscosity form.
            if (Simulation.TurbulenceModel != null)
                SetEddyViscosityDiffusivity();
            else
                SetLaminarDiffusivity();
        }

        /// <summary>
        /// Sets the innate viscosity of the mesh node: <b>read</b> Gamma.Value = simulation.ViscosityField + μt / prandtl
        /// </summary>
        internal void SetEddyViscosityDiffusivity()
        {
            SetEddyViscosityDiffusivity(Pr);
        }

        /// <summary>
        /// Sets the innate viscosity of the mesh node: <b>set</b> Gamma.Value = simulation.ViscosityField + μt / prandtl
        /// </summary>
        internal void SetEddyViscosityDiffusivity(float prandtl)
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                Fluid fluid = Simulation.Settings.Fluid;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = Simulation.Octree.SolverNodes[i];
                    // For example molecular viscosity 0.001, mut 0.09 and prandtl 0.9 give Gamma
                    // 0.101.
                    node.Gamma.Value = fluid.GetMolecularViscosity(node) + node.mut / prandtl;
                }
            });


            // Wall nodes are overwritten after the generic boundary update, so their
            // EffectiveViscosity/prandtl value is what remains.
            Simulation.SetBoundaryValues(Scalar.Gamma, false);
            var wallBounds = Simulation.BoundaryConditions.Where(bc => bc is Wall && bc.BoundaryNodes.Count > 0);
            foreach (BoundaryCondition wall in wallBounds)
                foreach (BoundaryNode node in wall.BoundaryNodes)
                    node.Node.Gamma.Value = (node.EffectiveViscosity) / prandtl;
        }

        internal void SetLaminarDiffusivity()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                Fluid fluid = Simulation.Settings.Fluid;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode node = Simulation.Octree.SolverNodes[i];
                    node.Gamma.Value = fluid.GetMolecularViscosity(node);
                }
            });
            // Boundary values of Gamma are updated afterwards; walls get no special value here.
            Simulation.SetBoundaryValues(Scalar.Gamma, false);
        }

        protected override void NotifyChanged(string property)
        {
            // Raises PropertyChanged through the shared helper with this equation as sender.
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
    }
}
