/*
 * Shared machinery for Reynolds-stress turbulence closures. Six stress components and one
 * dissipation scalar (epsilon or omega) are transported, while k is rebuilt from the normal
 * stresses. SolveTurbulence sets the call order: SetTurbulence refreshes k, gradients and eddy
 * viscosity; wall functions follow; then SetProduction fills per-node explicit source arrays
 * (p11..p31) and implicit coefficient arrays (p11i..p31i) with production, buoyancy and the
 * subclass pressure-strain terms. The transport equations are then solved, and they read those
 * arrays back through SourceTerm. All arrays are indexed by position in
 * Simulation.Octree.SolverNodes and exist only between SizeArrays and ClearArrays. Inlet, wall,
 * symmetry and initial values are handed out as dictionaries keyed by scalar.
 */
using Insight.Maths;
using Insight.Octrees;
using Insight.PostProcessing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
    /// <summary>
    /// Base class for Reynolds Stress turbulence models.
    /// </summary>
    internal abstract class ReynoldsStressModel : TurbulenceModel
    {
        /// <summary>
        /// Production and destruction weights of the dissipation equation; SourceTerm passes them
        /// to TurbulenceDissipationRate for the epsilon equation.
        /// </summary>
        internal override float ce1 { get { return 1.45f; } }

        internal override float ce2 { get { return 1.9f; } }

        /// <summary>
        /// Diffusivity number SetDiffusivity applies to the epsilon equation through
        /// SetEddyViscosityDiffusivity.
        /// </summary>
        internal virtual float sigmaeRS { get { return 1.1f; } }

        /// <summary>
        /// Diffusivity number applied to all six stress equations in SetDiffusivity.
        /// </summary>
        internal virtual float Pr { get { return 0.6136f; } }

        /// <summary>
        /// Used in SetEddyViscosity (mut = cmu rho k^2 / epsilon) and in the inlet epsilon
        /// estimate.
        /// </summary>
        internal const float cmu = 0.09f;

        internal bool MomentumEddyViscosity = false;

        /// <summary>
        /// Pair of weights handed to SetBlendedDiffusivity for the omega equation.
        /// </summary>
        internal const float sigmaw1 = 0.5f;
        internal const float sigmaw2 = 0.856f;

        /// <summary>
        /// The six independent stress components in a fixed order; passing the list lets
        /// SetTurbulence request all their central-difference gradients in one call.
        /// </summary>
        internal static List<Scalar> Stresses = new List<Scalar> {  Scalar.uu,
                                                                    Scalar.vv,
                                                                    Scalar.ww,
                                                                    Scalar.uv,
                                                                    Scalar.vw,
                                                                    Scalar.wu};
        /// <summary>
        /// Maps tensor indices (i, j), each 0..2, to the stored scalar; the table is symmetric, so
        /// [0,1] and [1,0] both give uv and [2,0] gives wu.
        /// </summary>
        internal static Scalar[,] GetStress = new[,] {  { Scalar.uu, Scalar.uv, Scalar.wu },
                                                        { Scalar.uv, Scalar.vv, Scalar.vw },
                                                        { Scalar.wu, Scalar.vw, Scalar.ww } };

        /// <summary>
        /// Explicit source per stress component and solver node. SetProduction assigns these (not
        /// accumulates) each iteration, and then the buoyancy and pressure-strain steps add to
        /// them.
        /// </summary>
        internal float[] p11;
        internal float[] p22;
        internal float[] p33;
        internal float[] p12;
        internal float[] p23;
        internal float[] p31;

        /// <summary>
        /// Implicit coefficients matching p11..p31. ReynoldsStress removes e*a from su and
        /// subtracts e from ap. The same total balance is kept at the current value, while a
        /// negative e enlarges the diagonal.
        /// </summary>
        internal float[] p11i;
        internal float[] p22i;
        internal float[] p33i;
        internal float[] p12i;
        internal float[] p23i;
        internal float[] p31i;

        /// <summary>
        /// Half the trace of the pure production tensor, i.e. the production of k. It is copied
        /// into pk for the dissipation equation and read again by the Cr1 and Cr4 fast
        /// pressure-strain terms.
        /// </summary>
        internal float[] pii;

        /// <summary>
        /// Three factors, indexed 0, 1, 2 for uu, vv, ww, that StandardInitialConditions multiplies
        /// by k to set the starting normal stresses.
        /// </summary>
        internal abstract float[] EquilibriumWallNormalStress { get; }

        internal ReynoldsStressModel(CFDSimulation simulation) : base(simulation) { }

        /// <summary>
        /// Every array is sized to arraySize because SetProduction and the source routines index
        /// them by solver-node position, so arraySize must cover SolverNodes.
        /// </summary>
        internal override void SizeArrays(int arraySize)
        {
            base.SizeArrays(arraySize);
            this.p11 = new float[arraySize];
            this.p22 = new float[arraySize];
            this.p33 = new float[arraySize];
            this.p12 = new float[arraySize];
            this.p23 = new float[arraySize];
            this.p31 = new float[arraySize];
            this.p11i = new float[arraySize];
            this.p22i = new float[arraySize];
            this.p33i = new float[arraySize];
            this.p12i = new float[arraySize];
            this.p23i = new float[arraySize];
            this.p31i = new float[arraySize];
            this.pii = new float[arraySize];
        }

        /// <summary>
        /// Drops the arrays after the base arrays are cleared; SetProduction or ReynoldsStress
        /// would fail with a null reference until SizeArrays runs again.
        /// </summary>
        internal override void ClearArrays()
        {
            base.ClearArrays();
            p11 = null;
            p22 = null;
            p33 = null;
            p12 = null;
            p23 = null;
            p31 = null;
            p11i = null;
            p22i = null;
            p33i = null;
            p12i = null;
            p23i = null;
            p31i = null;
            pii = null;
        }

        /// <summary>
        /// Seven transported scalars (six stresses plus whichever dissipation scalar the model
        /// uses); k and mut are derived each iteration, not solved.
        /// </summary>
        internal override void AddScalars()
        {
            TurbulenceTransportScalars = new List<Scalar>()
            {
                Scalar.uu,
                Scalar.vv,
                Scalar.ww,
                Scalar.uv,
                Scalar.vw,
                Scalar.wu,
                DissipationScalar
            };

            TurbulenceNonTransportScalars = new List<Scalar>()
            {
                Scalar.k,
                Scalar.mut
            };
        }

        internal override void SetTurbulence()
        {
            // k must be rebuilt from the current normal stresses first, because the gradients and
            // eddy viscosity below read it.
            CalculateTurbulenceKineticEnergy();

            // In the omega form, gradients of k and omega are computed and then zeroed at every
            // solver node next to an inlet. Terms built from these gradients therefore vanish at
            // those nodes.
            if (DissipationScalar == Scalar.omega)
            {
                Simulation.Octree.CalcCDSGradient(Scalar.k);
                Simulation.Octree.CalcCDSGradient(Scalar.omega);
                foreach (Inlet inlet in Simulation.BoundaryConditions.Where(bc => bc is Inlet))
                {
                    foreach (var b in inlet.BoundaryNodes)
                    {
                        if (b.AdjacentNode != null && b.AdjacentNode.isSolverNode)
                        {
                            b.AdjacentNode.k.dX = 0f;
                            b.AdjacentNode.k.dY = 0f;
                            b.AdjacentNode.k.dZ = 0f;
                            b.AdjacentNode.omega.dX = 0f;
                            b.AdjacentNode.omega.dY = 0f;
                            b.AdjacentNode.omega.dZ = 0f;
                        }
                    }
                }
            }

            // Eddy viscosity is set from the fresh k; the six stress gradients are then computed
            // together for use later in the iteration.
            CalcEddyViscosity();
            Simulation.Octree.CalcCDSGradient(Stresses);
        }

        /// <summary>
        /// mut = cmu rho k^2 / epsilon, with epsilon floored at 1e-9 and mut floored at minSetTKE
        /// times the laminar viscosity. Example: rho 1.2, k 0.5, epsilon 0.1 gives
        /// 0.09*1.2*0.25/0.1 = 0.27.
        /// </summary>
        protected override void SetEddyViscosity(CFDNode node, float mu)
        {
            float minTKE = minSetTKE;
            float e = EpsilonFunc(node);
            if (e < 1e-9f) e = (float)1e-9;
            float mut;
            float k = node.k.Value;
            mut = cmu * node.rho.Value * k * k / e;
            if (mut < minTKE * mu) mut = minTKE * mu;
            node.mut = mut;
        }

        /// <summary>
        /// k is half the trace of the stress tensor; for uu 0.2, vv 0.1, ww 0.1 this gives k = 0.2.
        /// </summary>
        protected void CalculateTurbulenceKineticEnergy()
        {
            Simulation.ForAllExternal(n =>
            {
                n.k.Value = 0.5f * (
                    CFDSimulation.GetScalarValue[Scalar.uu](n) +
                    CFDSimulation.GetScalarValue[Scalar.vv](n) +
                    CFDSimulation.GetScalarValue[Scalar.ww](n));
            }, true);
        }

        /// <summary>
        /// Builds the full source-term state for the six stress equations; it must run after
        /// SetTurbulence so that k, stresses and velocity gradients are current.
        /// </summary>
        protected void SetProduction()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange, loopState) =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    CFDNode n = Simulation.Octree.SolverNodes[i];
                    CFDStencil s = n.Stencil;
                    // Production P_ij = -rho (u_i u_k dU_j/dx_k + u_j u_k dU_i/dx_k). The two
                    // halves coincide for normal components, which is why they carry a factor 2
                    // and the shear components do not.
                    p11[i] = -2f * n.rho.Value * (n.uu.Value * n.U.dX + n.uv.Value * n.U.dY + n.wu.Value * n.U.dZ);
                    p22[i] = -2f * n.rho.Value * (n.uv.Value * n.V.dX + n.vv.Value * n.V.dY + n.vw.Value * n.V.dZ);
                    p33[i] = -2f * n.rho.Value * (n.wu.Value * n.W.dX + n.vw.Value * n.W.dY + n.ww.Value * n.W.dZ);
                    p12[i] = -n.rho.Value * (
                        n.uu.Value * n.V.dX + n.uv.Value * n.V.dY + n.wu.Value * n.V.dZ +
                        n.uv.Value * n.U.dX + n.vv.Value * n.U.dY + n.vw.Value * n.U.dZ);
                    p23[i] = -n.rho.Value * (
                        n.uv.Value * n.W.dX + n.vv.Value * n.W.dY + n.vw.Value * n.W.dZ +
                        n.wu.Value * n.V.dX + n.vw.Value * n.V.dY + n.ww.Value * n.V.dZ);
                    p31[i] = -n.rho.Value * (
                        n.wu.Value * n.U.dX + n.vw.Value * n.U.dY + n.ww.Value * n.U.dZ +
                        n.uu.Value * n.W.dX + n.uv.Value * n.W.dY + n.wu.Value * n.W.dZ);

                    // pii is taken before any pressure-strain additions, so it and pk hold pure
                    // shear production.
                    pii[i] = 0.5f * (p11[i] + p22[i] + p33[i]);
                    pk[i] = pii[i];

                    // The part of each production term that is proportional to the component
                    // itself is moved to the implicit array, but only when it would make the
                    // coefficient negative. Example: rho 1, dU/dx 0.5 gives p11i = -1, which adds
                    // 1 to ap and 1*uu back to su. Shear components collect two such self terms,
                    // hence the summed gradients.
                    p11i[i] = n.U.dX > 0 ? -2f * n.rho.Value * n.U.dX : 0;
                    p22i[i] = n.V.dY > 0 ? -2f * n.rho.Value * n.V.dY : 0;
                    p33i[i] = n.W.dZ > 0 ? -2f * n.rho.Value * n.W.dZ : 0;
                    p12i[i] = n.U.dX + n.V.dY > 0 ? -n.rho.Value * (n.U.dX + n.V.dY) : 0;
                    p23i[i] = n.V.dY + n.W.dZ > 0 ? -n.rho.Value * (n.V.dY + n.W.dZ) : 0;
                    p31i[i] = n.U.dX + n.W.dZ > 0 ? -n.rho.Value * (n.U.dX + n.W.dZ) : 0;
                }
            });

            // Buoyancy and then the two pressure-strain contributions are added on top of the
            // production just stored. The fast part reads pii, so this order keeps it pure
            // production.
            SetBuoyancyProduction();
            AddSlowPressureStrain();
            AddFastPressureStrain();
        }

        /// <summary>
        /// Subclasses add their return-to-isotropy term here, normally by calling
        /// AddSlowPressureStrainGeneralForm with their constants.
        /// </summary>
        internal abstract void AddSlowPressureStrain();

        internal abstract void AddFastPressureStrain();

        /// <summary>
        /// Adds -rho epsilon (Cs1 a_ij + Cs2 (a_ik a_kj - 1/3 delta_ij a_kl a_kl)), where a_ij =
        /// u_iu_j/k - 2/3 delta_ij is the anisotropy. k is floored at minSetTKE and epsilon at 1e-9
        /// so that the divisions stay finite.
        /// </summary>
        internal void AddSlowPressureStrainGeneralForm(float Cs1, float Cs2)
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange, loopState) =>
            {
                float k;
                float ey;
                float coeff;
                float a11;
                float a22;
                float a33;
                float a12;
                float a23;
                float a31;
                float aa11;
                float aa22;
                float aa33;
                float aa12;
                float aa23;
                float aa31;
                float aaii;
                float third = 1f / 3f;
                float twothird = 2f / 3f;
                Func<CFDNode, float> GetEpsilon = EpsilonFunc;
                for (int loop = partRange.Item1; loop < partRange.Item2; loop++)
                {
                    CFDNode n = Simulation.Octree.SolverNodes[loop];
                    CFDStencil s = n.Stencil;

                    k = n.k.Value;
                    ey = GetEpsilon(n);
                    if (k < minSetTKE) k = minSetTKE;
                    if (ey < 1e-9f) ey = (float)1e-9;

                    // Example anisotropy: uu 0.3, vv 0.1, ww 0.2, k 0.3 gives a11 = 1 - 0.667 =
                    // 0.333, a22 = -0.333 and a33 = 0, so the trace of a is zero.
                    coeff = 1f / k;

                    a11 = coeff * n.uu.Value - twothird;
                    a22 = coeff * n.vv.Value - twothird;
                    a33 = coeff * n.ww.Value - twothird;
                    a12 = coeff * n.uv.Value;
                    a23 = coeff * n.vw.Value;
                    a31 = coeff * n.wu.Value;

                    // Linear term. Because a_ij contains u_iu_j/k, its self part has coefficient
                    // -rho epsilon Cs1 / k, which is added to each implicit array below.
                    coeff = -n.rho.Value * ey * Cs1;

                    p11[loop] += coeff * a11;
                    p22[loop] += coeff * a22;
                    p33[loop] += coeff * a33;
                    p12[loop] += coeff * a12;
                    p23[loop] += coeff * a23;
                    p31[loop] += coeff * a31;

                    coeff /= k;

                    p11i[loop] += coeff;
                    p22i[loop] += coeff;
                    p33i[loop] += coeff;
                    p12i[loop] += coeff;
                    p23i[loop] += coeff;
                    p31i[loop] += coeff;

                    // The quadratic term is skipped entirely when the model has no Cs2.
                    if (Cs2 != 0)
                    {
                        // Components of the symmetric product a·a; aaii is its trace, and
                        // subtracting a third of it keeps the added tensor traceless.
                        aa11 = a11 * a11 + a12 * a12 + a31 * a31;
                        aa22 = a12 * a12 + a22 * a22 + a23 * a23;
                        aa33 = a31 * a31 + a23 * a23 + a33 * a33;
                        aa12 = a31 * a23 + (a11 + a22) * a12;
                        aa23 = a12 * a31 + (a22 + a33) * a23;
                        aa31 = a23 * a12 + (a33 + a11) * a31;
                        aaii = aa11 + aa22 + aa33;

                        coeff = -n.rho.Value * ey * Cs2;

                        p11[loop] += coeff * (aa11 - third * aaii);
                        p22[loop] += coeff * (aa22 - third * aaii);
                        p33[loop] += coeff * (aa33 - third * aaii);
                        p12[loop] += coeff * aa12;
                        p23[loop] += coeff * aa23;
                        p31[loop] += coeff * aa31;

                        // Where coeff*a is negative the term goes implicit through its self part;
                        // otherwise a third of it, with its sign reversed, is placed in the
                        // implicit array.
                        if (coeff * a11 < 0) p11i[loop] += coeff * a11 / k;
                        else p11i[loop] += -third * coeff * a11 / k;

                        if (coeff * a22 < 0) p22i[loop] += coeff * a22 / k;
                        else p22i[loop] += -third * coeff * a22 / k;

                        if (coeff * a33 < 0) p33i[loop] += coeff * a33 / k;
                        else p33i[loop] += -third * coeff * a33 / k;

                        // Shear components take implicit contributions from the diagonal
                        // anisotropies only when those products are negative.
                        if (coeff * a11 < 0) p12i[loop] += coeff * a11 / k;
                        if (coeff * a22 < 0) p12i[loop] += coeff * a22 / k;
                        if (coeff * a22 < 0) p23i[loop] += coeff * a22 / k;
                        if (coeff * a33 < 0) p23i[loop] += coeff * a33 / k;
                        if (coeff * a11 < 0) p31i[loop] += coeff * a11 / k;
                        if (coeff * a33 < 0) p31i[loop] += coeff * a33 / k;
                    }
                }
            });
        }

        /// <summary>
        /// Adds the rapid pressure-strain terms weighted by five coefficients; any coefficient
        /// equal to zero skips its whole block, so subclasses pass zeros for the terms they do not
        /// use.
        /// </summary>
        internal void AddFastPressureStrainGeneralForm(float Cr1, float Cr2, float Cr3, float Cr4, float Cr5)
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange, loopState) =>
            {
                float x11;
                float x22;
                float x33;

                float s11;
                float s22;
                float s33;

                float t11;
                float t22;
                float t33;

                float r11;
                float r22;
                float r33;

                float uderiv;
                float vderiv;
                float wderiv;

                float normUvderiv;
                float normVwderiv;
                float normWuderiv;

                float a11;
                float a22;
                float a33;
                float a12;
                float a23;
                float a31;

                float aijSquared;
                float rooteeps;

                float roote;

                float twothird = 2f / 3f;
                for (int loop = partRange.Item1; loop < partRange.Item2; loop++)
                {
                    CFDNode n = Simulation.Octree.SolverNodes[loop];
                    CFDStencil s = n.Stencil;

                    // roote holds k floored at minSetTKE (not a square root), and rooteeps starts
                    // as its reciprocal; both are later reused as scratch coefficients.
                    roote = n.k.Value;
                    if (roote < minSetTKE) roote = minSetTKE;

                    rooteeps = 1f / roote;

                    a11 = rooteeps * n.uu.Value - twothird;
                    a22 = rooteeps * n.vv.Value - twothird;
                    a33 = rooteeps * n.ww.Value - twothird;
                    a12 = rooteeps * n.uv.Value;
                    a23 = rooteeps * n.vw.Value;
                    a31 = rooteeps * n.wu.Value;

                    // Diagonal entries of a·a; their sum aijSquared is the invariant a_ij a_ij
                    // used in the Cr3 term.
                    r11 = a11 * a11 + a12 * a12 + a31 * a31;
                    r22 = a12 * a12 + a22 * a22 + a23 * a23;
                    r33 = a31 * a31 + a23 * a23 + a33 * a33;

                    aijSquared = r11 + r22 + r33;

                    // x holds the diagonal strain rates. normVwderiv is the symmetric part of
                    // dU/dy and dV/dx (used for p12), normWuderiv pairs dV/dz and dW/dy (for p23),
                    // and normUvderiv pairs dW/dx and dU/dz (for p31).
                    x11 = n.U.dX;
                    x22 = n.V.dY;
                    x33 = n.W.dZ;
                    normWuderiv = 0.5f * (n.V.dZ + n.W.dY);
                    normUvderiv = 0.5f * (n.W.dX + n.U.dZ);
                    normVwderiv = 0.5f * (n.U.dY + n.V.dX);

                    // Antisymmetric (rotation) parts of the velocity gradient; the t values are
                    // their negatives, giving both signs of the rotation tensor entries.
                    s11 = 0.5f * (n.V.dZ - n.W.dY);
                    s22 = 0.5f * (n.W.dX - n.U.dZ);
                    s33 = 0.5f * (n.U.dY - n.V.dX);

                    t11 = -s33;
                    t22 = -s11;
                    t33 = -s22;

                    // Term -Cr1 Pk a_ij, with pii standing for Pk.
                    if (Cr1 != 0)
                    {
                        rooteeps = -Cr1 * pii[loop];

                        p11[loop] += rooteeps * a11;
                        p22[loop] += rooteeps * a22;
                        p33[loop] += rooteeps * a33;
                        p12[loop] += rooteeps * a12;
                        p23[loop] += rooteeps * a23;
                        p31[loop] += rooteeps * a31;

                        // A negative coefficient makes the self part of a_ij implicit directly.
                        // Otherwise, clipped products of gradient and anisotropy, each at most
                        // zero, are placed in the implicit arrays instead.
                        if (rooteeps < 0)
                        {
                            rooteeps /= roote;
                            p11i[loop] += rooteeps;
                            p22i[loop] += rooteeps;
                            p33i[loop] += rooteeps;
                            p12i[loop] += rooteeps;
                            p23i[loop] += rooteeps;
                            p31i[loop] += rooteeps;
                        }
                        else
                        {
                            p11i[loop] += Math.Min(Cr1 * n.rho.Value * n.U.dX * a11, 0f);
                            p22i[loop] += Math.Min(Cr1 * n.rho.Value * n.V.dY * a22, 0f);
                            p33i[loop] += Math.Min(Cr1 * n.rho.Value * n.W.dZ * a33, 0f);
                            p12i[loop] += (
                                Math.Min(Cr1 * n.rho.Value * n.U.dY * a12, 0f) +
                                Math.Min(Cr1 * n.rho.Value * n.V.dX * a12, 0f));
                            p23i[loop] += (
                                Math.Min(Cr1 * n.rho.Value * n.V.dZ * a23, 0f) +
                                Math.Min(Cr1 * n.rho.Value * n.W.dY * a23, 0f));
                            p31i[loop] += (
                                Math.Min(Cr1 * n.rho.Value * n.U.dZ * a31, 0f) +
                                Math.Min(Cr1 * n.rho.Value * n.W.dX * a31, 0f));
                        }
                    }

                    // Term rho k (Cr2 - Cr3 sqrt(a_ij a_ij)) S_ij. Example: rho 1, k 0.3, Cr2 0.8,
                    // Cr3 0, dU/dx 0.5 adds 0.12 to p11.
                    if (Cr2 != 0 || Cr3 != 0)
                    {
                        rooteeps = n.rho.Value * n.k.Value * (Cr2 - Cr3 * (float)Math.Sqrt(aijSquared));

                        p11[loop] += rooteeps * x11;
                        p22[loop] += rooteeps * x22;
                        p33[loop] += rooteeps * x33;
                        p12[loop] += rooteeps * normVwderiv;
                        p23[loop] += rooteeps * normWuderiv;
                        p31[loop] += rooteeps * normUvderiv;

                        // Only compressive diagonal strain (negative x) feeds the Cr2 implicit
                        // part; the Cr3 part below acts only on positive strain, where its
                        // coefficient is negative.
                        rooteeps = n.rho.Value * .5f * Cr2;

                        if (x11 < 0) p11i[loop] += rooteeps * x11;

                        if (x22 < 0) p22i[loop] += rooteeps * x22;

                        if (x33 < 0) p33i[loop] += rooteeps * x33;

                        if (Cr3 != 0)
                        {
                            rooteeps = -n.rho.Value * .5f * Cr3 * (float)Math.Sqrt(aijSquared);
                            if (x11 > 0) p11i[loop] += rooteeps * x11;
                            if (x22 > 0) p22i[loop] += rooteeps * x22;
                            if (x33 > 0) p33i[loop] += rooteeps * x33;
                        }
                    }

                    // Term rho k Cr4 (a_ik S_jk + a_jk S_ik - 2/3 delta_ij a_kl S_kl). The
                    // isotropic part is written through pii, which equals -rho k a_kl S_kl when
                    // the velocity divergence is zero.
                    if (Cr4 != 0)
                    {
                        rooteeps = Cr4 * n.rho.Value * roote;

                        uderiv = twothird * Cr4 * pii[loop];
                        vderiv = uderiv;
                        wderiv = uderiv;

                        p11[loop] += rooteeps * (2f * (a11 * n.U.dX + a12 * normVwderiv + a31 * normUvderiv)) + uderiv;
                        p22[loop] += rooteeps * (2f * (a12 * normVwderiv + a22 * n.V.dY + a23 * normWuderiv)) + wderiv;
                        p33[loop] += rooteeps * (2f * (a31 * normUvderiv + a23 * normWuderiv + a33 * n.W.dZ)) + vderiv;
                        p12[loop] += rooteeps * (a11 * normVwderiv + a12 * n.U.dX + (a12 * n.V.dY + a22 * normVwderiv)
                            + (a31 * normWuderiv + a23 * normUvderiv));
                        p23[loop] += rooteeps * (a12 * normUvderiv + a31 * normVwderiv + (a22 * normWuderiv
                            + a23 * n.V.dY) + (a23 * n.W.dZ + a33 * normWuderiv));
                        p31[loop] += rooteeps * (a31 * n.U.dX + a11 * normUvderiv + (a23 * normVwderiv
                            + a12 * normWuderiv) + (a33 * normUvderiv + a31 * n.W.dZ));

                        // Implicit additions are made only where a product is negative. When a
                        // normal anisotropy-strain product is not negative, a negative diagonal
                        // strain is used on its own.
                        uderiv = Cr4 * n.rho.Value * .5f;
                        vderiv = uderiv;
                        wderiv = uderiv;

                        if (a11 * n.U.dX < 0) p11i[loop] += uderiv * 2f * a11 * n.U.dX;
                        else if (n.U.dX < 0) p11i[loop] += Cr4 * n.rho.Value * 2f * n.U.dX;

                        if (a12 * normVwderiv < 0) p11i[loop] += uderiv * 2f * a12 * normVwderiv;
                        if (a31 * normUvderiv < 0) p11i[loop] += uderiv * 2f * a31 * normUvderiv;

                        if (a12 * normVwderiv < 0) p22i[loop] += vderiv * 2f * a12 * normVwderiv;
                        if (a22 * n.V.dY < 0) p22i[loop] += vderiv * 2f * a22 * n.V.dY;
                        else if (n.V.dY < 0) p22i[loop] += Cr4 * n.rho.Value * 2f * n.V.dY;

                        if (a23 * normWuderiv < 0) p22i[loop] += vderiv * 2f * a23 * normWuderiv;

                        if (a31 * normUvderiv < 0) p33i[loop] += wderiv * 2f * a31 * normUvderiv;
                        if (a23 * normWuderiv < 0) p33i[loop] += wderiv * 2f * a23 * normWuderiv;
                        if (a33 * n.W.dZ < 0) p33i[loop] += wderiv * 2f * a33 * n.W.dZ;
                        else if (n.W.dZ < 0) p33i[loop] += Cr4 * n.rho.Value * 2f * n.W.dZ;

                        if (n.U.dX > 0) p11i[loop] += -twothird * Cr4 * n.U.dX;
                        if (n.V.dY > 0) p22i[loop] += -twothird * Cr4 * n.V.dY;
                        if (n.W.dZ > 0) p33i[loop] += -twothird * Cr4 * n.W.dZ;

                        if (n.U.dX + n.V.dY < 0) p12i[loop] += Cr4 * n.rho.Value * (n.U.dX + n.V.dY);
                        if (n.V.dY + n.W.dZ < 0) p23i[loop] += Cr4 * n.rho.Value * (n.V.dY + n.W.dZ);
                        if (n.U.dX + n.W.dZ < 0) p31i[loop] += Cr4 * n.rho.Value * (n.U.dX + n.W.dZ);
                    }

                    // Term rho k Cr5 (a_ik W_jk + a_jk W_ik) with the rotation parts above; only
                    // the three normal components receive implicit contributions from it.
                    if (Cr5 != 0)
                    {
                        rooteeps = Cr5 * n.rho.Value * roote;

                        p11[loop] += rooteeps * 2f * (a12 * s33 + a31 * t33);
                        p22[loop] += rooteeps * 2f * (a12 * t11 + a23 * s11);
                        p33[loop] += rooteeps * 2f * (a31 * s22 + a23 * t22);
                        p12[loop] += rooteeps * (a11 * t11 + a22 * s33 + a31 * s11 + a23 * t33);
                        p23[loop] += rooteeps * (a12 * s22 + a31 * t11 + a22 * t22 + a33 * s11);
                        p31[loop] += rooteeps * (a11 * s22 + a23 * s33 + a12 * t22 + a33 * t33);

                        rooteeps = Cr5 * n.rho.Value * .5f;

                        if (a12 * s33 + a31 * t33 < 0) p11i[loop] += rooteeps * 2f * (a12 * s33 + a31 * t33);
                        if (a12 * t11 + a23 * s11 < 0) p22i[loop] += rooteeps * 2f * (a12 * t11 + a23 * s11);
                        if (a31 * s22 + a23 * t22 < 0) p33i[loop] += rooteeps * 2f * (a31 * s22 + a23 * t22);
                    }
                }
            });
        }

        /// <summary>
        /// Production and pressure-strain arrays are filled once here. The six stress equations and
        /// then the dissipation equation are solved in a fixed order, each reading those same
        /// arrays.
        /// </summary>
        internal override void SolveTurbulence()
        {
            SetTurbulence();
            Simulation.SetWallFunctions();
            SetProduction();
            Simulation.TransportEquations[Scalar.uu].Solve();
            Simulation.TransportEquations[Scalar.vv].Solve();
            Simulation.TransportEquations[Scalar.ww].Solve();
            Simulation.TransportEquations[Scalar.uv].Solve();
            Simulation.TransportEquations[Scalar.vw].Solve();
            Simulation.TransportEquations[Scalar.wu].Solve();
            Simulation.TransportEquations[DissipationScalar].Solve();
        }

        internal bool IsStressScalar(Scalar scalar)
        {
            return scalar == Scalar.uu ||
                   scalar == Scalar.vv ||
                   scalar == Scalar.ww ||
                   scalar == Scalar.uv ||
                   scalar == Scalar.vw ||
                   scalar == Scalar.wu;
        }

        /// <summary>
        /// Routes each transport equation to its source assembly; any other scalar gets no source
        /// from this class.
        /// </summary>
        internal override void SourceTerm(TransportEquation e)
        {
            if (IsStressScalar(e.ThisScalar))
            {
                ReynoldsStress(e.ThisScalar);
            }
            else if (e.ThisScalar == Scalar.epsilon)
            {
                TurbulenceDissipationRate(ce1, ce2);
            }
            else if (e.ThisScalar == Scalar.omega)
            {
                TurbulentFrequency();
            }
        }

        /// <summary>
        /// Stresses and epsilon use eddy-viscosity diffusivity with their own numbers; omega uses
        /// the blended pair.
        /// </summary>
        internal override void SetDiffusivity(TransportEquation e)
        {
            if (IsStressScalar(e.ThisScalar))
            {
                e.SetEddyViscosityDiffusivity(Pr);
            }
            else if (e.ThisScalar == Scalar.epsilon)
            {
                e.SetEddyViscosityDiffusivity(sigmaeRS);
            }
            else if (e.ThisScalar == Scalar.omega)
            {
                this.SetBlendedDiffusivity(sigmaw1, sigmaw2);
            }
        }

        /// <summary>
        /// Writes su and ap for one stress equation at every solver node from the arrays built in
        /// SetProduction. Normal components also lose 2/3 rho epsilon (the variable named third
        /// holds 2/3), while shear components have y set to zero and so get no dissipation.
        /// </summary>
        internal void ReynoldsStress(Scalar stress)
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange, loopState) =>
            {
                CFDNode n;
                CFDStencil s;

                float x;
                float y;
                float d = 0;
                float e = 0;
                float a = 0;
                float f = 0;
                float third = 2f / 3f;
                Func<CFDNode, float> GetEpsilon = Simulation.TurbulenceModel.EpsilonFunc;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    n = Simulation.Octree.SolverNodes[i];
                    s = n.Stencil;
                    x = n.k.Value;
                    y = GetEpsilon(n);
                    if (y < 1e-9f) y = (float)1e-9;
                    if (stress == Scalar.uu)
                    {
                        a = n.uu.Value;
                        d = p11[i];
                        e = p11i[i];
                    }
                    else if (stress == Scalar.vv)
                    {
                        a = n.vv.Value;
                        d = p22[i];
                        e = p22i[i];
                    }
                    else if (stress == Scalar.ww)
                    {
                        a = n.ww.Value;
                        d = p33[i];
                        e = p33i[i];
                    }
                    else if (stress == Scalar.uv)
                    {
                        a = n.uv.Value;
                        d = p12[i];
                        e = p12i[i];
                        y = 0;
                    }
                    else if (stress == Scalar.vw)
                    {
                        a = n.vw.Value;
                        d = p23[i];
                        e = p23i[i];
                        y = 0;
                    }
                    else if (stress == Scalar.wu)
                    {
                        a = n.wu.Value;
                        d = p31[i];
                        e = p31i[i];
                        y = 0;
                    }
                    // Example: p11 0.5, p11i -1, uu 0.2, rho 1, epsilon 0.3 gives f = 0.7, su =
                    // 0.7 - 0.2 = 0.5 and ap increased by 1.
                    f = d - e * a;
                    // Wall-adjacent nodes get no source and an unchanged ap.
                    if (n.IsWallAdjacent)
                    {
                        s.su = 0;
                    }
                    else
                    {
                        s.su = f - third * n.rho.Value * y;
                        s.ap -= e;
                    }
                }
            });

            // Buoyancy production is added only to normal stresses and only when the settings
            // request it. Each receives 2/3 cBuo pkb, and ww also gets (1 - cBuo) 2 pkb; with cBuo
            // at 0 that is 2 pkb for ww alone.
            if (stress == Scalar.uu || stress == Scalar.vv || stress == Scalar.ww)
            {
                if (Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionOnly ||
                Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionAndDissipation)
                {
                    float cBuo = 0;
                    float twoThird = 2f / 3f;
                    Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange, loopState) =>
                    {
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            CFDNode n = Simulation.Octree.SolverNodes[i];
                            n.Stencil.su += twoThird * cBuo * pkb[i];
                            if (stress == Scalar.ww) n.Stencil.su += (1f - cBuo) * 2f * pkb[i];
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Epsilon source split by the sign of pk: positive production goes to su as ce1 Pk
        /// epsilon/k, while destruction ce2 rho epsilon/k and any negative production go into ap.
        /// Example: k 0.2, epsilon 0.1, rho 1, Pk 0.4 gives su 0.29 and ap increased by 0.95.
        /// </summary>
        internal void TurbulenceDissipationRate(float ce1, float ce2)
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange, loopState) =>
            {
                CFDNode n;
                float k;
                float e;
                float rho;
                float p;
                float pPos;
                float pNeg;
                float temp;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    n = Simulation.Octree.SolverNodes[i];
                    k = n.k.Value;
                    e = n.epsilon.Value;
                    if (k < 1e-9f) k = (float)1e-9;
                    if (e < 1e-9f) e = (float)1e-9;
                    rho = n.rho.Value;
                    p = pk[i];
                    pPos = p > 0 ? p : 0;
                    pNeg = p < 0 ? p : 0;
                    temp = rho * e / k;
                    n.Stencil.su = ce1 * pPos * e / k;
                    p = -ce2 * temp + ce1 * pNeg / k;
                    n.Stencil.ap -= p;
                }
            });

            // Only non-negative buoyancy production adds to the epsilon source, and only for the
            // production-and-dissipation option.
            if (Simulation.Settings.BuoyancyOption == BuoyancyTurbulence.ProductionAndDissipation)
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange, loopState) =>
                {
                    float k;
                    float e;
                    float pb;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        CFDNode n = Simulation.Octree.SolverNodes[i];
                        pb = pkb[i];
                        if (pb < 0) pb = 0;
                        k = n.k.Value;
                        e = n.epsilon.Value;
                        if (k < 1e-9f) k = (float)1e-9;
                        if (e < 1e-9f) e = (float)1e-9;
                        n.Stencil.su += e / k * ce1 * pb;
                    }
                });
            }
        }

        /// <summary>
        /// Inlet values for 1% turbulence intensity: isotropic normal stresses of 2/3 k (k floored
        /// at minSetTKE), zero shear stresses, and a dissipation scalar from a viscosity ratio of
        /// 100, floored at 1e-9.
        /// </summary>
        internal override Dictionary<Scalar, Func<BoundaryNode, float>> StandardInletFunctions()
        {
            Dictionary<Scalar, Func<BoundaryNode, float>> values = new Dictionary<Scalar, Func<BoundaryNode, float>>();
            float TI = 1e-2f;
            values.Add(Scalar.uu, n => 2f / 3f * Math.Max(TKEFromTurbulenceIntensity(n.Node, TI), minSetTKE));
            values.Add(Scalar.vv, n => 2f / 3f * Math.Max(TKEFromTurbulenceIntensity(n.Node, TI), minSetTKE));
            values.Add(Scalar.ww, n => 2f / 3f * Math.Max(TKEFromTurbulenceIntensity(n.Node, TI), minSetTKE));
            values.Add(Scalar.uv, n => 0);
            values.Add(Scalar.vw, n => 0);
            values.Add(Scalar.wu, n => 0);
            values.Add(Scalar.epsilon, n => Math.Max(TEDFromViscosityRatioAndTurbulenceIntensity(n.Node, TI, 1e2f, cmu), 1e-9f));
            values.Add(Scalar.omega, n => Math.Max(TWDFromViscosityRatioAndTurbulenceIntensity(n.Node, TI, 1e2f), 1e-9f));
            return values;
        }

        /// <summary>
        /// Wall values for the dissipation scalars and mut come from the boundary node; the
        /// stresses are set through GetCustomValueFunctions instead.
        /// </summary>
        internal override Dictionary<Scalar, Func<BoundaryNode, float>> StandardWallFunctions(Wall wall)
        {
            return new Dictionary<Scalar, Func<BoundaryNode, float>>()
            {
                { Scalar.epsilon, (n) => n.WallEpsilon },
                { Scalar.omega,   (n) => n.WallOmega   },
                { Scalar.mut,     (n) => n.EffectiveViscosity }
            };
        }

        /// <summary>
        /// Every stress component is set on boundary nodes through ShearStressWallFunction.
        /// </summary>
        internal override Dictionary<Scalar, Action<BoundaryCondition>> GetCustomValueFunctions()
        {
            var dict = new Dictionary<Scalar, Action<BoundaryCondition>>(6)
            {
                { Scalar.uu, (bc) =>  ShearStressWallFunction(bc, Scalar.uu)},
                { Scalar.vv, (bc) =>  ShearStressWallFunction(bc, Scalar.vv)},
                { Scalar.ww, (bc) =>  ShearStressWallFunction(bc, Scalar.ww)},
                { Scalar.uv, (bc) =>  ShearStressWallFunction(bc, Scalar.uv)},
                { Scalar.vw, (bc) =>  ShearStressWallFunction(bc, Scalar.vw)},
                { Scalar.wu, (bc) =>  ShearStressWallFunction(bc, Scalar.wu)}
            };
            return dict;
        }

        /// <summary>
        /// Sets each wall node's stress from the wall shear stress: a shear component gets -tauw
        /// (n_i t_j + n_j t_i) / rho, and normal components, or nodes without a tangent, get zero.
        /// Example: normal (0,1,0), tangent (1,0,0), tauw 0.5, rho 1 gives uv = -0.5.
        /// </summary>
        internal static void ShearStressWallFunction(BoundaryCondition bc, Scalar s)
        {
            Action<CFDNode, float> setValue = CFDSimulation.SetScalarValue[s];
            Parallel.ForEach(bc.BoundaryNodePartitioner, (partRange, loopState) =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    BoundaryNode b = bc.BoundaryNodes[i];
                    Vector3F wallNormal = b.Node.WallNormal;
                    Vector3F tangent = b.TangentialVector;
                    if (tangent != null)
                    {
                        if (s == Scalar.uv)
                            setValue(b.Node, -b.WallShearStress * (wallNormal.X * tangent.Y + wallNormal.Y * tangent.X) / b.Node.rho.Value);
                        else if (s == Scalar.wu)
                            setValue(b.Node, -b.WallShearStress * (wallNormal.X * tangent.Z + wallNormal.Z * tangent.X) / b.Node.rho.Value);
                        else if (s == Scalar.vw)
                            setValue(b.Node, -b.WallShearStress * (wallNormal.Y * tangent.Z + wallNormal.Z * tangent.Y) / b.Node.rho.Value);
                        else
                            setValue(b.Node, 0);
                    }
                    else
                    {
                        setValue(b.Node, 0);
                    }
                }
            });
        }

        /// <summary>
        /// Constant starting fields from a reference speed at 1% intensity: normal stresses are k
        /// times the model's equilibrium factors, uv and vw are zero, and wu is a fixed negative
        /// multiple of k. Only the dissipation scalar the model uses is added, with a viscosity
        /// ratio of 10.
        /// </summary>
        internal override Dictionary<Scalar, InitialCondition> StandardInitialConditions(float uref)
        {
            Dictionary<Scalar, InitialCondition> c = new Dictionary<Scalar, InitialCondition>(7);
            float TI = 0.01f;
            float viscRatio = 10f;

            c.Add(Scalar.uu, new InitialCondition(Simulation,
                InitialConditionType.ConstantValue, new float[] {
                    EquilibriumWallNormalStress[0] * TurbulenceModel.TKEFromTurbulenceIntensity(uref, TI) }));
            c.Add(Scalar.vv, new InitialCondition(Simulation,
                InitialConditionType.ConstantValue, new float[] {
                    EquilibriumWallNormalStress[1] * TurbulenceModel.TKEFromTurbulenceIntensity(uref, TI) }));
            c.Add(Scalar.ww, new InitialCondition(Simulation,
                InitialConditionType.ConstantValue, new float[] {
                    EquilibriumWallNormalStress[2] * TurbulenceModel.TKEFromTurbulenceIntensity(uref, TI) }));

            c.Add(Scalar.uv, new InitialCondition(Simulation,
                InitialConditionType.ConstantValue, new float[] { 0 }));
            c.Add(Scalar.vw, new InitialCondition(Simulation,
                InitialConditionType.ConstantValue, new float[] { 0 }));
            c.Add(Scalar.wu, new InitialCondition(Simulation,
                InitialConditionType.ConstantValue, new float[] { -0.3394f * TurbulenceModel.TKEFromTurbulenceIntensity(uref, TI) }));

            if (DissipationScalar == Scalar.epsilon)
                c.Add(Scalar.epsilon, new InitialCondition(Simulation,
                    InitialConditionType.ConstantValue, new float[] { TEDFromViscosityRatioAndTurbulenceIntensity(uref, TI, viscRatio, Simulation.Settings.Fluid.MolecularViscosity) }));

            else
                c.Add(Scalar.omega, new InitialCondition(Simulation,
                    InitialConditionType.ConstantValue, new float[] { TWDFromViscosityRatioAndTurbulenceIntensity(uref, TI, viscRatio, Simulation.Settings.Fluid.CalcDensity(), Simulation.Settings.Fluid.MolecularViscosity) }));

            return c;
        }

        /// <summary>
        /// A symmetry plane zeroes the two shear components involving its normal direction, for
        /// example uv and wu for an I-facing plane; an unmatched direction returns an empty
        /// dictionary.
        /// </summary>
        internal override Dictionary<Scalar, Func<BoundaryNode, float>> StandardSymmetryFunctions(BoundaryNormalDirection normal)
        {
            Dictionary<Scalar, Func<BoundaryNode, float>> values = new Dictionary<Scalar, Func<BoundaryNode, float>>();
            if (normal == BoundaryNormalDirection.MinusI || normal == BoundaryNormalDirection.PlusI)
            {
                values.Add(Scalar.uv, n => 0);
                values.Add(Scalar.wu, n => 0);
            }
            else if (normal == BoundaryNormalDirection.MinusJ || normal == BoundaryNormalDirection.PlusJ)
            {
                values.Add(Scalar.vw, n => 0);
                values.Add(Scalar.uv, n => 0);
            }
            else if (normal == BoundaryNormalDirection.MinusK || normal == BoundaryNormalDirection.PlusK)
            {
                values.Add(Scalar.wu, n => 0);
                values.Add(Scalar.vw, n => 0);
            }
            return values;
        }

        /// <summary>
        /// Fills in defaults only for scalars without an initial condition, so existing entries are
        /// kept; both epsilon and omega are added whichever dissipation scalar is in use.
        /// </summary>
        internal override void SetInitialValueFunctions()
        {
            if (!Simulation.InitialConditions.ContainsKey(Scalar.k))
            {
                Simulation.InitialConditions.Add(Scalar.k, new InitialCondition(Simulation,
                    InitialConditionType.TKEFromTurbulenceIntensity, new float[] { 0.05f }));
            }
            if (!Simulation.InitialConditions.ContainsKey(Scalar.epsilon))
            {
                Simulation.InitialConditions.Add(Scalar.epsilon, new InitialCondition(Simulation,
                    InitialConditionType.TEDFromViscosityRatio, new float[] { 10f }));
            }
            if (!Simulation.InitialConditions.ContainsKey(Scalar.omega))
            {
                Simulation.InitialConditions.Add(Scalar.omega, new InitialCondition(Simulation,
                    InitialConditionType.TWDFromViscosityRatio, new float[] { 10f }));
            }
            if (!Simulation.InitialConditions.ContainsKey(Scalar.mut))
            {
                Simulation.InitialConditions.Add(Scalar.mut, new InitialCondition(Simulation,
                    InitialConditionType.SetEddyViscosityFromViscosityRatio, new float[] { 10f }));
            }
        }
    }
}
