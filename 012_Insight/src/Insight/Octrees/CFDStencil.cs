/*
 * Holds the six-neighbour stencil of one CFD node: links to its minus and plus neighbours in X, Y
 * and Z, the arm lengths to them, finite-difference weights derived from those lengths, and the
 * matrix coefficients a solver writes for the node. Assigning a neighbour keeps both sides linked
 * and, once Initialize has run, recomputes that axis's lengths and weights. Initialize must
 * therefore precede any use of the cached vectors, and Uninitialize drops them again. Methods
 * built on these links interpolate scalars from flagged neighbours, take central and upwind
 * gradients, assemble diffusion coefficients and residuals, grade the stencil, and build boxes,
 * edges and ray or plane tests for display and picking.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Insight.CFD;
using Insight.Maths;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using static Insight.Common.Utilities;
using static Insight.ViewModels.AppViewModel;

namespace Insight.Octrees
{
    /// <summary>
    /// A single slot index addresses the neighbours in GetNode, SetNode, GetLength, GetCoefficient,
    /// BoundaryModified, Isolated and StencilEdgeColors: 0, 1 and 2 are minus X, Y and Z, and 3, 4
    /// and 5 are plus X, Y and Z. A slot may be null or may point at the center node itself, and
    /// most methods treat both as no link.
    /// </summary>
    internal class CFDStencil
    {
        #region Stencil

        /// <summary>
        /// Axis numbers used as the direction argument throughout; they also index Position, Length
        /// and the other Vector3F values.
        /// </summary>
        private const int XDirection = 0;
        private const int YDirection = 1;
        private const int ZDirection = 2;
        /// <summary>
        /// Six neighbour slots; half of this value (3) splits the index range into minus slots 0-2
        /// and plus slots 3-5.
        /// </summary>
        private const int NumberOfNodesPerVoxel = 6;

        private CFDNode centerNode;
        private CFDNode plusINode;
        private CFDNode plusJNode;
        private CFDNode plusKNode;
        private CFDNode minusINode;
        private CFDNode minusJNode;
        private CFDNode minusKNode;

        /// <summary>
        /// Neighbour matrix coefficients in slot order aiM, ajM, akM, aiP, ajP, akP;
        /// SetDiffusionCoefficients makes them non-positive, which CheckCoefficients requires.
        /// </summary>
        internal float aiM;
        internal float aiP;
        internal float ajM;
        internal float ajP;
        internal float akM;
        internal float akP;
        /// <summary>
        /// Central coefficient, set by CalcCentralCoefficient from the negated neighbour sum so
        /// that it stays positive.
        /// </summary>
        internal float ap;
        /// <summary>
        /// Right-hand side used by CalcSolverResidual; CheckCoefficients rejects it when NaN or
        /// infinite.
        /// </summary>
        internal float su;
        /// <summary>
        /// Added to ap by CalcCentralCoefficient only when it is positive.
        /// </summary>
        internal float apCorrection;

        /// <summary>
        /// Copies of the neighbour coefficients taken by StoreMomentumCoefficients and read only by
        /// CalcStencilSum, so a later rewrite of aiM through akP for another equation leaves them
        /// unchanged.
        /// </summary>
        internal float MaiM;
        internal float MaiP;
        internal float MajM;
        internal float MajP;
        internal float MakM;
        internal float MakP;

        /// <summary>
        /// Within this class WallDistance and Lmi through Upk are only touched by Uninitialize,
        /// which zeroes them.
        /// </summary>
        internal float WallDistance;
        internal float Lmi;
        internal float Lmj;
        internal float Lmk;
        internal float Upi;
        internal float Upj;
        internal float Upk;
        internal float Lp;

        /// <summary>
        /// Count of neighbours that pass NodeIsGood, 0 to 6, set by CalculateQuality and zeroed by
        /// ResetToNull and Uninitialize.
        /// </summary>
        internal int Quality { get; set; }

        /// <summary>
        /// Number of axes, 0 to 3, whose two neighbours both pass NodeIsFree; set by
        /// CalculateDirectionalFreedom.
        /// </summary>
        internal int DirectionalFreedom { get; set; }

        /// <summary>
        /// When true, assigning a neighbour also links that neighbour back to the center in its
        /// opposite slot; ResetToNull turns it back on.
        /// </summary>
        private bool reciprocate = true;
        public bool Reciprocate
        {
            get { return reciprocate; }
            set { reciprocate = value; }
        }

        /// <summary>
        /// Ufm, Ufp and K are allocated by Initialize and dropped by Uninitialize; no other member
        /// of this class reads them.
        /// </summary>
        public Vector3F Ufm { get; set; }
        public Vector3F Ufp { get; set; }
        internal Vector3F K { get; set; }
        /// <summary>
        /// While false, the length and weight helpers return without doing anything, and the length
        /// getters compute arms from node positions instead.
        /// </summary>
        internal bool Initialized { get; set; }
        /// <summary>
        /// One flag per neighbour slot in GetNode order, allocated by Initialize or
        /// ResetBoundaryModified.
        /// </summary>
        internal bool[] BoundaryModified { get; set; }

        /// <summary>
        /// Plain field access, unlike the neighbour properties, so changing the center does not
        /// refresh any lengths or weights.
        /// </summary>
        internal CFDNode CenterNode
        {
            get { return centerNode; }
            set { centerNode = value; }
        }
        /// <summary>
        /// Each neighbour setter recomputes its axis's arm, cell width and gradient weights only
        /// when the node actually changes, then with Reciprocate on asks the new neighbour to point
        /// back. The field is stored before that back-link, so the neighbour's own setter finds the
        /// link already in place and the exchange ends after one round.
        /// </summary>
        internal CFDNode PlusINode
        {
            get { return plusINode; }
            set
            {
                // Recomputation is skipped for an unchanged assignment, but the back-link below
                // still runs, so re-assigning the same node restores a missing reverse link.
                if (plusINode != value)
                {
                    plusINode = value;
                    SetPlusLengths(XDirection);
                    UpdateGradientCoefficients(XDirection);
                }
                if (Reciprocate)
                {
                    MakePlusNodeConnectToCenter(XDirection);
                }
            }
        }
        internal CFDNode PlusJNode
        {
            get { return plusJNode; }
            set
            {
                if (plusJNode != value)
                {
                    plusJNode = value;
                    SetPlusLengths(YDirection);
                    UpdateGradientCoefficients(YDirection);
                }
                if (Reciprocate)
                {
                    MakePlusNodeConnectToCenter(YDirection);
                }
            }
        }
        internal CFDNode PlusKNode
        {
            get { return plusKNode; }
            set
            {
                if (plusKNode != value)
                {
                    plusKNode = value;
                    SetPlusLengths(ZDirection);
                    UpdateGradientCoefficients(ZDirection);
                }
                if (Reciprocate)
                {
                    MakePlusNodeConnectToCenter(ZDirection);
                }
            }
        }
        /// <summary>
        /// Minus setters mirror the plus ones: the arm is measured from the neighbour up to the
        /// center, and the back-link goes into the neighbour's plus slot.
        /// </summary>
        internal CFDNode MinusINode
        {
            get { return minusINode; }
            set
            {
                if (minusINode != value)
                {
                    minusINode = value;
                    SetMinusLengths(XDirection);
                    UpdateGradientCoefficients(XDirection);
                }
                if (Reciprocate)
                {
                    MakeMinusNodeConnectToCenter(XDirection);
                }
            }
        }
        internal CFDNode MinusJNode
        {
            get { return minusJNode; }
            set
            {
                if (minusJNode != value)
                {
                    minusJNode = value;
                    SetMinusLengths(YDirection);
                    UpdateGradientCoefficients(YDirection);
                }
                if (Reciprocate)
                {
                    MakeMinusNodeConnectToCenter(YDirection);
                }
            }
        }
        internal CFDNode MinusKNode
        {
            get { return minusKNode; }
            set
            {
                if (minusKNode != value)
                {
                    minusKNode = value;
                    SetMinusLengths(ZDirection);
                    UpdateGradientCoefficients(ZDirection);
                }
                if (Reciprocate)
                {
                    MakeMinusNodeConnectToCenter(ZDirection);
                }
            }
        }


        #region Length and Gradient Calculators

        /// <summary>
        /// Arm lengths per axis from the center to the plus and minus neighbours, zero where a link
        /// is null; allocated only while Initialized.
        /// </summary>
        internal Vector3F PlusLength { get; private set; }
        internal Vector3F MinusLength { get; private set; }
        /// <summary>
        /// Cell width per axis, the mean of the two arms; a minus arm of 2 and a plus arm of 4 give
        /// 3.
        /// </summary>
        internal Vector3F Length { get; set; }

        #region Gradient Coefficients

        /// <summary>
        /// Per-axis finite-difference weights for uneven spacing: a0 and a1 give the first
        /// derivative from the differences to the minus and plus neighbours, and b0 and b1 are the
        /// second-derivative weights used by the diffusion coefficients.
        /// </summary>
        internal Vector3F a0, a1;
        internal Vector3F b0, b1;

        #endregion

        #endregion


        /// <summary>
        /// Records only the center; neighbours and cached vectors stay unset until SetNode and
        /// Initialize are called.
        /// </summary>
        internal CFDStencil(CFDNode centerNode)
        {
            CenterNode = centerNode;
        }
        /// <summary>
        /// Allocates every cached vector and the BoundaryModified flags, then fills lengths and
        /// weights for all three axes from the neighbours already linked.
        /// </summary>
        internal void Initialize()
        {
            PlusLength = new Vector3F();
            MinusLength = new Vector3F();
            Length = new Vector3F();

            a0 = new Vector3F();
            a1 = new Vector3F();
            b0 = new Vector3F();
            b1 = new Vector3F();

            Ufm = new Vector3F();
            Ufp = new Vector3F();

            K = new Vector3F();

            BoundaryModified = new bool[NumberOfNodesPerVoxel];

            // Must come before UpdateLengthsAndGradients, whose helpers return at once while
            // Initialized is false.
            Initialized = true;

            UpdateLengthsAndGradients();

        }

        /// <summary>
        /// Recomputes all three axes; the neighbour setters alone do this only when a slot changes,
        /// not when a linked node has moved.
        /// </summary>
        public void UpdateLengthsAndGradients()
        {
            for (int direction = 0; direction < 3; direction++)
            {
                SetPlusLengths(direction);
                SetMinusLengths(direction);
                UpdateGradientCoefficients(direction);
            }
        }
        /// <summary>
        /// Returns the stencil to its light state: links cleared by default, cached vectors
        /// released and stored values zeroed, so later length queries compute from positions again.
        /// </summary>
        public void Uninitialize(bool setConnectionsToNull = true)
        {
            // Cleared first so the setters run by ResetToNull skip recomputing lengths into
            // vectors that are about to be released.
            Initialized = false;

            if (setConnectionsToNull)
            {
                ResetToNull();
            }

            PlusLength = null;
            MinusLength = null;
            Length = null;

            a0 = null;
            a1 = null;
            b0 = null;
            b1 = null;

            Ufm = null;
            Ufp = null;

            K = null;

            // Also zeroes the center node's residual.
            CenterNode.Residual = 0f;

            #region Storing
            Lmi = 0;
            Lmj = 0;
            Lmk = 0;
            Upi = 0;
            Upj = 0;
            Upk = 0;

            aiM = 0;
            ajM = 0;
            akM = 0;
            aiP = 0;
            ajP = 0;
            akP = 0;

            WallDistance = 0;

            Quality = 0;
            DirectionalFreedom = 0;
            Isolated = null;
            BoundaryModified = null;
            #endregion
        }
        /// <summary>
        /// Indices 3 to 5 map to the plus neighbour of axis n minus 3, and 0 to 2 map to the minus
        /// neighbour; 4 gives PlusJNode and 1 gives MinusJNode. An index of 6 or more yields null
        /// through GetPlusNode's default, and a negative index yields null through GetMinusNode.
        /// </summary>
        internal CFDNode GetNode(int n)
        {
            if (n >= NumberOfNodesPerVoxel / 2)
            {
                return GetPlusNode(n - NumberOfNodesPerVoxel / 2);
            }
            else
            {
                return GetMinusNode(n);
            }
        }
        /// <summary>
        /// Returns the neighbour across the center from slot n: 0 gives PlusINode and 3 gives
        /// MinusINode.
        /// </summary>
        internal CFDNode GetOpposingNode(int n)
        {
            if (n >= NumberOfNodesPerVoxel / 2)
            {
                return GetMinusNode(n - NumberOfNodesPerVoxel / 2);
            }
            else
            {
                return GetPlusNode(n);
            }
        }
        internal CFDNode GetNode(int direction, bool plus)
        {
            if (!plus)
                return GetMinusNode(direction);
            else
                return GetPlusNode(direction);
        }
        /// <summary>
        /// Writes through the neighbour properties, so lengths, weights and the back-link update as
        /// for a direct assignment; indices outside 0 to 5 change nothing.
        /// </summary>
        internal void SetNode(int n, CFDNode node)
        {
            if (n < NumberOfNodesPerVoxel / 2)
            {
                SetMinusNode(n, node);
            }
            else
            {
                SetPlusNode(n - NumberOfNodesPerVoxel / 2, node);
            }
        }
        internal void SetNode(int direction, bool plus, CFDNode node)
        {
            if (plus)
                SetPlusNode(direction, node);
            else
                SetMinusNode(direction, node);
        }
        /// <summary>
        /// True when node occupies either slot of the axis; a null argument matches any empty slot.
        /// </summary>
        internal bool HasNode(CFDNode node, int direction)
        {
            return (GetNode(direction, true) == node || GetNode(direction, false) == node);
        }
        internal bool HasNode(CFDNode node)
        {
            return HasNode(node, 0) || HasNode(node, 1) || HasNode(node, 2);
        }
        internal CFDNode GetPlusNode(int direction)
        {
            switch (direction)
            {
                case XDirection: return PlusINode;
                case YDirection: return PlusJNode;
                case ZDirection: return PlusKNode;
                default: return null;
            }
        }
        internal void SetPlusNode(int direction, CFDNode node)
        {
            switch (direction)
            {
                case XDirection: { PlusINode = node; return; }
                case YDirection: { PlusJNode = node; return; }
                case ZDirection: { PlusKNode = node; return; }
                default: { return; }
            }
        }
        internal CFDNode GetMinusNode(int direction)
        {
            switch (direction)
            {
                case XDirection: return MinusINode;
                case YDirection: return MinusJNode;
                case ZDirection: return MinusKNode;
                default: return null;
            }
        }
        internal void SetMinusNode(int direction, CFDNode node)
        {
            switch (direction)
            {
                case XDirection: { MinusINode = node; return; }
                case YDirection: { MinusJNode = node; return; }
                case ZDirection: { MinusKNode = node; return; }
                default: { return; }
            }
        }
        /// <summary>
        /// Sets Flag on the center and every linked neighbour; flags of nodes further away are
        /// untouched.
        /// </summary>
        public void SetAllNodeFlags(bool value)
        {
            for (int n = 0; n < NumberOfNodesPerVoxel; ++n)
            {
                CFDNode node = GetNode(n);

                if (node != null)
                    node.Flag = value;
            }

            // The center's flag is set even when it has no links.
            CenterNode.Flag = value;
        }

        /// <summary>
        /// Plus arm is the neighbour coordinate minus the center coordinate along the axis, 0 for a
        /// null link; center x 1.0 and PlusINode x 1.5 give 0.5.
        /// </summary>
        private void SetPlusLengths(int direction)
        {
            if (Initialized)
            {
                CFDNode plusNode = GetPlusNode(direction);
                PlusLength[direction] = plusNode == null ?
                    0f : plusNode.Position[direction] - CenterNode.Position[direction];
                SetLength(direction);
            }
        }
        /// <summary>
        /// Minus arm is the center coordinate minus the neighbour coordinate, so a neighbour on the
        /// expected side gives a positive length.
        /// </summary>
        private void SetMinusLengths(int direction)
        {
            if (Initialized)
            {
                CFDNode minusNode = GetMinusNode(direction);
                MinusLength[direction] = minusNode == null ?
                    0f : CenterNode.Position[direction] - minusNode.Position[direction];
                SetLength(direction);
            }
        }
        /// <summary>
        /// Called after either arm changes, so the cell width always matches the current pair of
        /// arms.
        /// </summary>
        private void SetLength(int direction)
        {
            Length[direction] = 0.5f * (MinusLength[direction] + PlusLength[direction]);
        }

        /// <summary>
        /// Sets the plus neighbor's minus stencil to connect back to this node
        /// </summary>
        /// <param name="direction">X: 0; Y: 1; Z: 2;</param>
        private void MakePlusNodeConnectToCenter(int direction)
        {
            // Nothing happens for a null or self link; the check against the neighbour's current
            // minus link skips a redundant setter call and lets the two setters stop calling each
            // other.
            CFDNode plus = GetPlusNode(direction);

            if (plus != null && plus != CenterNode)
            {
                if (plus.Stencil.GetMinusNode(direction) != CenterNode)
                {
                    plus.Stencil.SetMinusNode(direction, CenterNode);
                }
            }
        }

        /// <summary>
        /// Sets the minus neighbor's plus stencil to connect back to this node
        /// </summary>
        /// <param name="direction">X: 0; Y: 1; Z: 2;</param>
        private void MakeMinusNodeConnectToCenter(int direction)
        {
            // Same as MakePlusNodeConnectToCenter, writing the center into the minus neighbour's
            // plus slot.
            CFDNode minus = GetMinusNode(direction);

            if (minus != null && minus != CenterNode)
            {
                if (minus.Stencil.GetPlusNode(direction) != CenterNode)
                {
                    minus.Stencil.SetPlusNode(direction, CenterNode);
                }
            }
        }

        /// <summary>
        /// Estimates a value at point (x, y, z) by starting from the center value and adding, per
        /// axis, a linear step toward the neighbour on the side where the point lies. Only
        /// neighbours marked IsExternal contribute; an axis whose chosen neighbour is missing, not
        /// external or at the center's coordinate adds nothing. On X, a center at 0 with value 10
        /// and a plus neighbour at 2 with value 14 give a step of 0.5 × 4 / 2 = 1 for x = 0.5.
        /// </summary>
        internal float InterpolateValue(float x, float y, float z, Func<CFDNode, float> getValue)
        {
            float interpolatedValue = getValue(CenterNode);

            float stencilValue = interpolatedValue;
            float deltaValue;
            float xyz;

            float[] coords = new float[] { x, y, z };

            CFDNode stencilNode;
            for (int direction = 0; direction < NumberOfNodesPerVoxel / 2; direction++)
            {
                deltaValue = 0f;

                xyz = CenterNode.Position[direction];

                // A point exactly at the center coordinate uses the plus side, where the step is
                // zero anyway.
                if (coords[direction] >= xyz)
                {
                    stencilNode = GetPlusNode(direction);
                    if (stencilNode != null && stencilNode.IsExternal)
                    {
                        if (stencilNode.Position[direction] != xyz)
                        {
                            deltaValue = (coords[direction] - xyz) * (getValue(stencilNode) - interpolatedValue) / (stencilNode.Position[direction] - xyz);
                        }
                    }

                }
                else
                {
                    stencilNode = GetMinusNode(direction);
                    if (stencilNode != null && stencilNode.IsExternal && stencilNode.Position[direction] != xyz)
                    {
                        if (stencilNode.Position[direction] != xyz)
                        {
                            deltaValue = (coords[direction] - xyz) * (interpolatedValue - getValue(stencilNode)) / (xyz - stencilNode.Position[direction]);
                        }
                    }
                }

                stencilValue += deltaValue;
            }

            return stencilValue;
        }

        internal void InterpolateScalars(CFDSimulation simulation)
        {
            InterpolateScalars(simulation.AllScalars);
        }

        /// <summary>
        /// Replaces the center's current, old and old-old values of every scalar with an
        /// inverse-distance weighted mean of neighbour pairs. Each qualifying axis adds both
        /// neighbour values weighted by the reciprocals of their arms, and the sums are divided by
        /// the total weight at the end. If no axis qualifies, the center keeps its values.
        /// </summary>
        internal void InterpolateScalars(List<Scalar> scalars)
        {
            CFDNode plusNode;
            CFDNode minusNode;

            Func<CFDNode, float> getValue = delegate (CFDNode n) { return 0f; };
            Func<CFDNode, float> getOldValue = delegate (CFDNode n) { return 0f; };
            Func<CFDNode, float> getOldOldValue = delegate (CFDNode n) { return 0f; };

            Action<CFDNode, float> setValue, setOldValue = null, setOldOldValue = null;

            float inverseMinusLength, inversePlusLength;

            // Sum of all weights applied, used as the divisor at the end.
            float totalTermCount = 0f;

            // The center's own values are zeroed once, on the first qualifying axis, so they take
            // no part in the mean.
            bool firstTime = true;

            for (int n = XDirection; n <= ZDirection; n++)
            {
                plusNode = GetPlusNode(n);
                minusNode = GetMinusNode(n);

                // An axis with a missing neighbour is skipped, as in CanInterpolate.
                if (plusNode != null && plusNode != CenterNode && plusNode.Flag && minusNode != null && minusNode != CenterNode && minusNode.Flag)
                {
                    // A zero arm gets weight 1 rather than a division by zero. MinusLength 2 and
                    // PlusLength 1 give weights 0.5 and 1; with neighbour values 4 and 10 the axis
                    // adds 2 + 10 = 12 to the sum and 1.5 to the divisor, a mean of 8 if it is the
                    // only axis.
                    inverseMinusLength = MinusLength[n] == 0 ? 1 : 1 / MinusLength[n];
                    inversePlusLength = PlusLength[n] == 0 ? 1 : 1 / PlusLength[n];

                    totalTermCount += (inversePlusLength + inverseMinusLength);

                    foreach (Scalar scalar in scalars)
                    {
                        setValue = CFDSimulation.SetScalarValue[scalar];
                        getValue = CFDSimulation.GetScalarValue[scalar];

                        // Old and old-old values are touched only for scalars CFDSimulation
                        // reports as having them.
                        bool hasOld = CFDSimulation.HasOldValue(scalar);
                        if (hasOld)
                        {
                            setOldValue = CFDSimulation.SetScalarOldValue[scalar];
                            getOldValue = CFDSimulation.GetScalarOldValue[scalar];

                            setOldOldValue = CFDSimulation.SetScalarOldOldValue[scalar];
                            getOldOldValue = CFDSimulation.GetScalarOldOldValue[scalar];
                        }

                        if (firstTime)
                        {
                            setValue(CenterNode, 0);
                            if (hasOld)
                            {
                                setOldValue(CenterNode, 0);
                                setOldOldValue(CenterNode, 0);
                            }
                        }

                        // Accumulates onto the running sum held in the center node itself, which
                        // is divided by the total weight afterwards.
                        setValue(CenterNode, getValue(CenterNode) +
                            inversePlusLength * getValue(plusNode) +
                            inverseMinusLength * getValue(minusNode));

                        if (hasOld)
                        {
                            setOldValue(CenterNode, getOldValue(CenterNode) +
                                inversePlusLength * getOldValue(plusNode) +
                                inverseMinusLength * getOldValue(minusNode));

                            setOldOldValue(CenterNode, getOldOldValue(CenterNode) +
                                inversePlusLength * getOldOldValue(plusNode) +
                                inverseMinusLength * getOldOldValue(minusNode));
                        }
                    }

                    firstTime = false;
                }
            }

            if (totalTermCount > 0)
            {
                foreach (Scalar scalar in scalars)
                {
                    setValue = CFDSimulation.SetScalarValue[scalar];
                    getValue = CFDSimulation.GetScalarValue[scalar];
                    setValue(CenterNode, getValue(CenterNode) / totalTermCount);

                    if (CFDSimulation.HasOldValue(scalar))
                    {
                        setOldValue = CFDSimulation.SetScalarOldValue[scalar];
                        getOldValue = CFDSimulation.GetScalarOldValue[scalar];
                        setOldOldValue = CFDSimulation.SetScalarOldOldValue[scalar];
                        getOldOldValue = CFDSimulation.GetScalarOldOldValue[scalar];
                        setOldValue(CenterNode, getOldValue(CenterNode) / totalTermCount);
                        setOldOldValue(CenterNode, getOldOldValue(CenterNode) / totalTermCount);
                    }
                }
            }
        }

        internal bool InterpolateScalarFromAllKnown(CFDSimulation simulation, int minInterpolations)
        {
            return InterpolateScalarFromAllKnown(simulation.AllScalars, minInterpolations);
        }

        /// <summary>
        /// Like InterpolateScalars but weights each flagged neighbour on its own instead of in axis
        /// pairs, using GetLengthReciprocal. It runs only when the number of such neighbours is
        /// strictly greater than minInterpolations and returns whether the center was rewritten;
        /// with minInterpolations 2, three flagged neighbours qualify and two do not.
        /// </summary>
        internal bool InterpolateScalarFromAllKnown(List<Scalar> scalars, int minInterpolations)
        {
            CFDNode stencilNode;
            int hasValueCount = 0;

            Func<CFDNode, float> getValue;
            Func<CFDNode, float> getOldValue = delegate (CFDNode n) { return 0f; };
            Func<CFDNode, float> getOldOldValue = delegate (CFDNode n) { return 0f; };
            Action<CFDNode, float> setValue;
            Action<CFDNode, float> setOldValue = null;
            Action<CFDNode, float> setOldOldValue = null;

            float totalTermCount = 0f;
            float deltaNum;

            bool firstTime = true;

            #region count
            // First pass only counts, so the center is left undisturbed when too few neighbours
            // are known.
            for (int n = XDirection; n < NumberOfNodesPerVoxel; n++)
            {
                stencilNode = GetNode(n);
                if (stencilNode != null && stencilNode != CenterNode && stencilNode.Flag)
                {
                    hasValueCount++;
                }
            }
            #endregion

            if (hasValueCount > minInterpolations)
            {
                for (int n = XDirection; n < NumberOfNodesPerVoxel; n++)
                {
                    stencilNode = GetNode(n);

                    if (stencilNode != null && stencilNode != CenterNode && stencilNode.Flag)
                    {
                        // Reciprocal of the arm to this slot, 0 when the arm is not positive, so a
                        // neighbour at zero distance adds no weight.
                        deltaNum = GetLengthReciprocal(n);
                        totalTermCount += deltaNum;

                        foreach (Scalar scalar in scalars)
                        {
                            setValue = CFDSimulation.SetScalarValue[scalar];
                            getValue = CFDSimulation.GetScalarValue[scalar];

                            bool hasOld = CFDSimulation.HasOldValue(scalar);
                            if (hasOld)
                            {
                                setOldValue = CFDSimulation.SetScalarOldValue[scalar];
                                getOldValue = CFDSimulation.GetScalarOldValue[scalar];
                                setOldOldValue = CFDSimulation.SetScalarOldOldValue[scalar];
                                getOldOldValue = CFDSimulation.GetScalarOldOldValue[scalar];
                            }

                            if (firstTime)
                            {
                                setValue(CenterNode, 0);
                                if (hasOld)
                                {
                                    setOldValue(CenterNode, 0);
                                    setOldOldValue(CenterNode, 0);
                                }
                            }

                            setValue(CenterNode, getValue(CenterNode) + deltaNum * getValue(stencilNode));

                            if (hasOld)
                            {
                                setOldValue(CenterNode, getOldValue(CenterNode) + deltaNum * getOldValue(stencilNode));
                                setOldOldValue(CenterNode, getOldOldValue(CenterNode) + deltaNum * getOldOldValue(stencilNode));
                            }
                        }

                        firstTime = false;
                    }
                }

                foreach (Scalar scalar in scalars)
                {
                    setValue = CFDSimulation.SetScalarValue[scalar];
                    getValue = CFDSimulation.GetScalarValue[scalar];
                    setValue(CenterNode, getValue(CenterNode) / totalTermCount);

                    if (CFDSimulation.HasOldValue(scalar))
                    {
                        setOldValue = CFDSimulation.SetScalarOldValue[scalar];
                        getOldValue = CFDSimulation.GetScalarOldValue[scalar];
                        setOldOldValue = CFDSimulation.SetScalarOldOldValue[scalar];
                        getOldOldValue = CFDSimulation.GetScalarOldOldValue[scalar];
                        setOldValue(CenterNode, getOldValue(CenterNode) / totalTermCount);
                        setOldOldValue(CenterNode, getOldOldValue(CenterNode) / totalTermCount);
                    }
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// True when at least one axis has both neighbours linked, distinct from the center and
        /// flagged, the same test InterpolateScalars applies per axis.
        /// </summary>
        internal bool CanInterpolate()
        {
            for (int direction = XDirection; direction <= ZDirection; direction++)
            {
                CFDNode plusNode = GetPlusNode(direction), minusNode = GetMinusNode(direction);

                if (plusNode != null && plusNode != CenterNode && plusNode.Flag &&
                        minusNode != null && minusNode != CenterNode && minusNode.Flag)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// True if any of the six slots is null; a self link does not count as null.
        /// </summary>
        internal bool HasNullConnections()
        {
            for (int n = 0; n < NumberOfNodesPerVoxel; n++)
            {
                if (GetNode(n) == null)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Clears every link on both sides: on each axis the neighbour's opposite slot is nulled
        /// first, then this stencil's own slot. Null assignments trigger no back-linking, and while
        /// Initialized the cleared arms become 0.
        /// </summary>
        public void ResetToNull()
        {
            Reciprocate = true;
            for (int direction = XDirection; direction <= ZDirection; direction++)
            {
                CFDNode plusNode = GetPlusNode(direction), minusNode = GetMinusNode(direction);
                if (plusNode != null)
                {
                    if (plusNode.Stencil != null)
                    {
                        plusNode.Stencil.SetMinusNode(direction, null);
                    }
                    SetPlusNode(direction, null);
                }
                if (minusNode != null)
                {
                    if (minusNode.Stencil != null)
                    {
                        minusNode.Stencil.SetPlusNode(direction, null);
                    }
                    SetMinusNode(direction, null);
                }
            }

            Quality = 0;
        }
        /// <summary>
        /// True when a linked neighbour is external and not an internal boundary.
        /// </summary>
        internal bool IsConnectedToExternalNode()
        {
            CFDNode stencilNode;
            for (int n = 0; n < NumberOfNodesPerVoxel; n++)
            {
                stencilNode = GetNode(n);
                if (stencilNode != null && !stencilNode.IsInternalBoundary && stencilNode.IsExternal)
                {
                    return true;
                }
            }

            return false;
        }

        internal bool IsConnectedToInternalBoundary()
        {
            CFDNode stencilNode;
            for (int n = 0; n < NumberOfNodesPerVoxel; n++)
            {
                stencilNode = GetNode(n);
                if (stencilNode != null && stencilNode.IsInternalBoundary)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches node either directly or, for a ghost neighbour, among the ghost's ValueNodes.
        /// </summary>
        internal bool IsConnectedTo(CFDNode node)
        {
            CFDNode stencilNode;
            for (int n = 0; n < NumberOfNodesPerVoxel; n++)
            {
                stencilNode = GetNode(n);

                if (stencilNode != null)
                {
                    if (stencilNode == node)
                    {
                        return true;
                    }
                    else if (stencilNode is GhostNode)
                    {
                        GhostNode ghost = stencilNode as GhostNode;
                        if (ghost.ValueNodes != null)
                        {
                            if (ghost.ValueNodes.Any((vn) => vn == node)) { return true; }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Spreads the external mark one step only: direct neighbours of an external center are
        /// marked, nodes beyond them are not.
        /// </summary>
        internal void ConfirmExternalConnections()
        {
            if (CenterNode.IsExternal)
            {
                CFDNode stencilNode;
                for (int n = 0; n < NumberOfNodesPerVoxel; n++)
                {
                    stencilNode = GetNode(n);
                    if (stencilNode != null && !stencilNode.IsExternal)
                    {
                        stencilNode.IsExternal = true;
                    }
                }
            }
        }
        /// <summary>
        /// Cell volume as the product of the three cell widths. When not initialized the widths
        /// come from the linked nodes' X, Y and Z, a missing side adding 0; arms 1 and 1 on X, 2
        /// and 0 on Y, 1 and 3 on Z give 1 × 1 × 2 = 2.
        /// </summary>
        internal float GetVolume()
        {
            if (Initialized)
            {
                return Length.X * Length.Y * Length.Z;
            }

            return 0.5f * ((PlusINode == null ? 0f : PlusINode.X - CenterNode.X) + (MinusINode == null ? 0f : CenterNode.X - MinusINode.X)) *
                   0.5f * ((PlusJNode == null ? 0f : PlusJNode.Y - CenterNode.Y) + (MinusJNode == null ? 0f : CenterNode.Y - MinusJNode.Y)) *
                   0.5f * ((PlusKNode == null ? 0f : PlusKNode.Z - CenterNode.Z) + (MinusKNode == null ? 0f : CenterNode.Z - MinusKNode.Z));
        }
        /// <summary>
        /// Face area normal to direction: the product of the cell widths along the two axes that
        /// BaseVoxel.otherAxes lists for it. The uninitialized branch multiplies 0.25 by the two
        /// full arm sums, which equals the product of the two half-sums.
        /// </summary>
        internal float GetArea(int direction)
        {
            int dir1 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[direction, 0];
            int dir2 = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[direction, 1];

            if (!Initialized)
            {
                CFDNode plus1 = GetPlusNode(dir1);
                CFDNode minus1 = GetMinusNode(dir1);

                CFDNode plus2 = GetPlusNode(dir2);
                CFDNode minus2 = GetMinusNode(dir2);

                return 0.25f * ((plus1 == null ? 0f : plus1.Position[dir1] - CenterNode.Position[dir1]) + (minus1 == null ? 0f : CenterNode.Position[dir1] - minus1.Position[dir1])) *
                               ((plus2 == null ? 0f : plus2.Position[dir2] - CenterNode.Position[dir2]) + (minus2 == null ? 0f : CenterNode.Position[dir2] - minus2.Position[dir2]));
            }
            return Length[dir1] * Length[dir2];
        }
        #region Stencil Gradient Calc

        /// <summary>
        /// Refreshes the four weights for one axis from the cached arms; does nothing before
        /// Initialize.
        /// </summary>
        private void UpdateGradientCoefficients(int direction)
        {
            if (Initialized)
            {
                a0[direction] = a0Calc(MinusLength[direction], PlusLength[direction]);
                a1[direction] = a1Calc(MinusLength[direction], PlusLength[direction]);
                b0[direction] = b0Calc(MinusLength[direction], PlusLength[direction]);
                b1[direction] = b1Calc(MinusLength[direction], PlusLength[direction]);
            }
        }

        /// <summary>
        /// Weight on (minus value − center value) in the first derivative. Arms of 1 give −0.5;
        /// with no minus arm it is 0 and a1 becomes 1 / plusLength, a one-sided forward difference;
        /// with no plus arm it is −1 / minusLength, a one-sided backward difference.
        /// </summary>
        private float a0Calc(float minusLength, float plusLength)
        {
            if (minusLength == 0)
                return 0;
            else if (plusLength == 0)
                return -1 / minusLength;
            else
                return -plusLength / (minusLength * (plusLength + minusLength));
        }

        /// <summary>
        /// Weight on (plus value − center value): arms of 1 give 0.5; a minus arm of 2 and plus arm
        /// of 1 give 2 / (1 × 3) ≈ 0.667, while a0 is then −1 / (2 × 3) ≈ −0.167.
        /// </summary>
        private float a1Calc(float minusLength, float plusLength)
        {
            if (plusLength == 0)
                return 0;
            else if (minusLength == 0)
                return 1 / plusLength;
            else
                return minusLength / (plusLength * (plusLength + minusLength));
        }

        /// <summary>
        /// Second-derivative weight on the minus neighbour; arms of 1 give 1, and it is 0 when the
        /// minus arm is missing.
        /// </summary>
        private float b0Calc(float minusLength, float plusLength)
        {
            if (minusLength == 0)
                return 0;
            else
                return 2 / (minusLength * (minusLength + plusLength));
        }

        /// <summary>
        /// Plus counterpart of b0: a minus arm of 2 and plus arm of 1 give 2 / (1 × 3) ≈ 0.667,
        /// while b0 is 2 / (2 × 3) ≈ 0.333.
        /// </summary>
        private float b1Calc(float minusLength, float plusLength)
        {
            if (plusLength == 0)
                return 0;
            else
                return 2 / (plusLength * (minusLength + plusLength));
        }

        #endregion

        #region Upwind/CDS Gradient

        /// <summary>
        /// Returns the second order upwind value for the CFDStencil in the specified direction, in the positive X, Y, or Z direction.
        /// </summary>
        /// <param name="direction">0: X, 1: Y, 2: Z.</param>
        /// <param name="positive">False: Negative; True: Positive</param>
        internal float GetUpwindUpwindValue(int direction, bool positive)
        {
            // Arm from the center to the upwind neighbour, which lies on the side opposite to
            // positive; the same distance is then stepped past that neighbour.
            float delta = GetLength(direction, !positive);

            CFDNode upwindNode = GetNode(direction, !positive);
            // A self link gives no upwind data, so the center value is used. A boundary neighbour
            // gives the mirror extrapolation 2 × boundary − center, so boundary 3 and center 1
            // give 5.
            if (upwindNode == CenterNode)
                return CenterNode.SolverValue;
            else if (upwindNode.IsBoundaryNode)
                return 2 * upwindNode.SolverValue - CenterNode.SolverValue;
            else if (upwindNode is GhostNode)
            {
                GhostNode ghost = upwindNode as GhostNode;
                float upwindUpwindValue;
                float totalValue = 0f, totalWeight = 0f, currentWeight = 0f;

                // A ghost neighbour is resolved as the weighted mean of the upwind values from
                // each non-null value node's stencil, using the ghost's WeightingFactors; if those
                // weights sum to 0 the center value is returned.
                for (int n = 0; n < ghost.ValueNodes.Length; n++)
                {
                    if (ghost.ValueNodes[n] != null)
                    {
                        upwindUpwindValue = ghost.ValueNodes[n].Stencil.GetUpwindValue(direction, positive, delta);
                        currentWeight = ghost.WeightingFactors[n];
                        totalValue += currentWeight * upwindUpwindValue;
                        totalWeight += currentWeight;
                    }
                }

                if (totalWeight != 0)
                {
                    return totalValue / totalWeight;
                }
                return CenterNode.SolverValue;
            }
            else
            {
                // An ordinary neighbour looks a further delta upwind through its own stencil.
                return upwindNode.Stencil.GetUpwindValue(direction, positive, delta);
            }
        }

        /// <summary>
        /// Returns the first order upwind value for the CFDStencil in the specified direction, in the positive X, Y, or Z direction.
        /// </summary>
        /// <param name="direction">0: X, 1: Y, 2: Z.</param>
        /// <param name="positive">False: Negative; True: Positive</param>
        internal float GetUpwindValue(int direction, bool positive, float delta)
        {
            // Linear interpolation from this center toward its upwind neighbour at distance delta:
            // center 2, neighbour 6, arm 4 and delta 1 give deltaRel 0.25 and a result of 3. A
            // missing or self link returns the center value.
            CFDNode upwindNode = GetNode(direction, !positive);
            if (upwindNode == null || upwindNode == CenterNode)
                return CenterNode.SolverValue;

            float alpha = CenterNode.SolverValue;
            float beta = upwindNode.SolverValue;

            float length = GetLength(direction, !positive);
            float deltaRel = delta / length;

            return (1 - deltaRel) * alpha + deltaRel * beta;
        }

        /// <summary>
        /// First derivative along the axis from the center's and both neighbours' SolverValue using
        /// a0 and a1, so both neighbours on the axis are read and the weights come from an
        /// initialized stencil; any direction other than 0 or 1 is treated as Z.
        /// </summary>
        internal float CDSGradientOnSolverValue(int direction)
        {
            float value = CenterNode.SolverValue;
            switch (direction)
            {
                case XDirection: return a0.X * (MinusINode.SolverValue - value) + a1.X * (PlusINode.SolverValue - value);
                case YDirection: return a0.Y * (MinusJNode.SolverValue - value) + a1.Y * (PlusJNode.SolverValue - value);
                default: return a0.Z * (MinusKNode.SolverValue - value) + a1.Z * (PlusKNode.SolverValue - value);
            }
        }

        /// <summary>
        /// Same formula as CDSGradientOnSolverValue, applied to whatever value getValue reads from
        /// each node.
        /// </summary>
        internal float CalcCDSGradient(Func<CFDNode, float> getValue, int direction)
        {
            float value = getValue(CenterNode);
            switch (direction)
            {
                case XDirection: return a0.X * (getValue(MinusINode) - value) + a1.X * (getValue(PlusINode) - value);
                case YDirection: return a0.Y * (getValue(MinusJNode) - value) + a1.Y * (getValue(PlusJNode) - value);
                default: return a0.Z * (getValue(MinusKNode) - value) + a1.Z * (getValue(PlusKNode) - value);
            }
        }
        #endregion

        /// <summary>
        /// Slot numbering matches GetNode; indices outside 0 to 5 are ignored here and read back as
        /// 0 by GetCoefficient.
        /// </summary>
        internal void SetCoefficient(int n, float value)
        {
            if (n == 0) { aiM = value; return; }
            if (n == 1) { ajM = value; return; }
            if (n == 2) { akM = value; return; }
            if (n == 3) { aiP = value; return; }
            if (n == 4) { ajP = value; return; }
            if (n == 5) { akP = value; return; }
        }
        internal float GetCoefficient(int n)
        {
            if (n == 0) { return aiM; }
            if (n == 1) { return ajM; }
            if (n == 2) { return akM; }
            if (n == 3) { return aiP; }
            if (n == 4) { return ajP; }
            if (n == 5) { return akP; }
            return 0;
        }

        /// <summary>
        /// Allocates the flags if Uninitialize released them, then clears all six.
        /// </summary>
        internal void ResetBoundaryModified()
        {
            if (BoundaryModified == null)
            {
                BoundaryModified = new bool[NumberOfNodesPerVoxel];
            }

            for (int i = 0; i < NumberOfNodesPerVoxel; i++)
            {
                BoundaryModified[i] = false;
            }
        }

        /// <summary>
        /// Valid when every neighbour coefficient is ≤ 0, ap is &gt; 0 and su is finite; a NaN ap
        /// fails the &gt; 0 test.
        /// </summary>
        internal bool CheckCoefficients()
        {
            return (aiM <= 0 && ajM <= 0 && akM <= 0 && aiP <= 0 && ajP <= 0 && akP <= 0) &&
                ap > 0
                && !float.IsNaN(su) && !float.IsInfinity(su);
        }
        internal bool HasValidMatrix()
        {
            // Also rejects an infinite ap, which can pass the > 0 test in CheckCoefficients.
            if (!float.IsInfinity(ap) && !float.IsNaN(ap) && !float.IsInfinity(su) && !float.IsNaN(su) && CheckCoefficients()) { return true; }

            return false;
        }
        /// <summary>
        /// Right after CalcCentralCoefficient without correction or clamping this is 0; with a
        /// positive apCorrection and no clamping it equals that correction.
        /// </summary>
        internal float SumOfCoefficients()
        {
            return ap + aiM + aiP + ajM + ajP + akM + akP;
        }

        /// <summary>
        /// Neighbour sum built from the copies saved by StoreMomentumCoefficients, so it reflects
        /// the coefficients at the moment they were stored.
        /// </summary>
        internal float CalcStencilSum(Func<CFDNode, float> valueFunc)
        {
            return MaiM * valueFunc(MinusINode) + MajM * valueFunc(MinusJNode) + MakM * valueFunc(MinusKNode) +
                 MaiP * valueFunc(PlusINode) + MajP * valueFunc(PlusJNode) + MakP * valueFunc(PlusKNode);
        }

        internal void StoreMomentumCoefficients()
        {
            MaiM = aiM; MajM = ajM; MakM = akM;
            MaiP = aiP; MajP = ajP; MakP = akP;
        }

        /// <summary>
        /// Counts neighbour coefficients exactly equal to zero, giving 0 to 6.
        /// </summary>
        internal int NumZeroCoefficients()
        {
            int count = 0;
            if (aiM == 0) { count++; }
            if (ajM == 0) { count++; }
            if (akM == 0) { count++; }
            if (aiP == 0) { count++; }
            if (ajP == 0) { count++; }
            if (akP == 0) { count++; }

            return count;
        }
        internal int NumCoefficientsLessThan(float value)
        {
            int count = 0;
            if (aiM < value) { count++; }
            if (ajM < value) { count++; }
            if (akM < value) { count++; }
            if (aiP < value) { count++; }
            if (ajP < value) { count++; }
            if (akP < value) { count++; }

            return count;
        }

        /// <summary>
        /// Neighbour part of the discrete equation, evaluated on each neighbour's current
        /// SolverValue.
        /// </summary>
        internal float CalcStencilSumOnSolverValue7()
        {
            return aiM * (MinusINode.SolverValue) + ajM * (MinusJNode.SolverValue) + akM * (MinusKNode.SolverValue) +
                 aiP * (PlusINode.SolverValue) + ajP * (PlusJNode.SolverValue) + akP * (PlusKNode.SolverValue);
        }

        /// <summary>
        /// Residual of the equation ap times center value plus neighbour sum equals su; su 4,
        /// neighbour sum −2, ap 3 and center value 2 give 4 + 2 − 6 = 0.
        /// </summary>
        internal float CalcSolverResidual()
        {
            return su - CalcStencilSumOnSolverValue7() - ap * CenterNode.SolverValue;
        }

        /// <summary>
        /// Sets ap to the negated neighbour sum, adds apCorrection when positive, then clamps to
        /// 1e-9 so ap stays positive. Neighbours all −1 give ap 6, or 6.5 with apCorrection 0.5;
        /// all-zero neighbours give 0, which becomes 1e-9.
        /// </summary>
        internal void CalcCentralCoefficient()
        {
            ap = -(aiM + aiP + ajM + ajP + akM + akP);
            if (apCorrection > 0)
            {
                ap += apCorrection;
            }
            if (ap <= 0)
            {
                ap = 1e-9f;
            }
        }
        internal bool AllStencilPointsAreNull()
        {
            return MinusINode == null && MinusJNode == null && MinusKNode == null &&
                 PlusINode == null && PlusJNode == null && PlusKNode == null;
        }
        internal bool AnyStencilPointsAreNull()
        {
            return MinusINode == null || MinusJNode == null || MinusKNode == null ||
                PlusINode == null || PlusJNode == null || PlusKNode == null;
        }

        /// <summary>
        /// Counts slots whose neighbour passes NodeIsGood: linked, external, not an internal or
        /// general boundary, not a ghost and not the center.
        /// </summary>
        internal void CalculateQuality()
        {
            Quality = 0;

            CFDNode node;
            for (int n = 0; n < NumberOfNodesPerVoxel; n++)
            {
                node = GetNode(n);

                if (NodeIsGood(node))
                {
                    Quality++;
                }
            }
        }

        internal void CalculateDirectionalFreedom()
        {
            DirectionalFreedom = 0;

            for (int direction = XDirection; direction <= ZDirection; direction++)
            {
                if (DirectionIsFree(direction))
                {
                    DirectionalFreedom++;
                }
            }
        }

        /// <summary>
        /// Free when neither side links to an internal or internal-boundary node: null and self
        /// links are free, an external ghost is free unless connected to an internal boundary, and
        /// a node that is not external is never free.
        /// </summary>
        internal bool DirectionIsFree(int direction)
        {
            return NodeIsFree(GetMinusNode(direction)) && NodeIsFree(GetPlusNode(direction));
        }

        private bool NodeIsFree(CFDNode node)
        {
            if (node == null || node == CenterNode)
            {
                return true;
            }
            else if (node.IsExternal)
            {
                if (node is GhostNode)
                {
                    return !((node as GhostNode).IsConnectedToInternalBoundary());
                }
                else
                {
                    return !node.IsInternalBoundary;
                }
            }
            else
            {
                return false;
            }
        }

        internal bool BadAspectRatio()
        {
            return BadAspectRatio(XDirection) || BadAspectRatio(YDirection) || BadAspectRatio(ZDirection);
        }
        /// <summary>
        /// The axis is bad when the ratio of plus arm to minus arm falls outside 0.1 to 10. A zero
        /// minus arm becomes 1e-9, so a plus arm of 1 with no minus arm gives about 1e9 and is bad;
        /// two missing arms give ratio 0, also bad.
        /// </summary>
        internal bool BadAspectRatio(int direction)
        {
            float plus = GetLength(direction, true);
            float minus = GetLength(direction, false);

            if (minus == 0)
            {
                minus = 1e-9f;
            }

            float ratio = plus / minus;

            return ratio < 0.1 || ratio > 10;
        }

        internal float GetMinusLength(int direction)
        {
            return GetLength(direction, false);
        }
        internal float GetPlusLength(int direction)
        {
            return GetLength(direction, true);
        }
        /// <summary>
        /// Slot-indexed form using the same 0-2 minus and 3-5 plus mapping as GetNode.
        /// </summary>
        internal float GetLength(int n)
        {
            if (n >= NumberOfNodesPerVoxel / 2)
            {
                return GetPlusLength(n - NumberOfNodesPerVoxel / 2);
            }
            else
            {
                return GetMinusLength(n);
            }
        }
        /// <summary>
        /// Uses the cached arm once initialized; otherwise computes it from positions, giving 0 for
        /// a null or self link.
        /// </summary>
        internal float GetLength(int direction, bool plus)
        {
            if (Initialized)
            {
                if (!plus)
                {
                    return MinusLength[direction];
                }
                else
                {
                    return PlusLength[direction];
                }
            }
            else
            {
                CFDNode endNode = GetNode(direction, plus);

                if (endNode == null || endNode == CenterNode)
                {
                    return 0;
                }
                else if (!plus)
                {
                    return CenterNode.Position[direction] - endNode.Position[direction];
                }
                else
                {
                    return endNode.Position[direction] - CenterNode.Position[direction];
                }
            }
        }

        internal float GetMinusLengthReciprocal(int direction)
        {
            return GetLengthReciprocal(direction, false);
        }
        internal float GetPlusLengthReciprocal(int direction)
        {
            return GetLengthReciprocal(direction, true);
        }
        internal float GetLengthReciprocal(int n)
        {
            if (n >= NumberOfNodesPerVoxel / 2)
            {
                return GetPlusLengthReciprocal(n - NumberOfNodesPerVoxel / 2);
            }
            else
            {
                return GetMinusLengthReciprocal(n);
            }
        }
        /// <summary>
        /// Returns 1 / length for positive arms and 0 otherwise, so missing links, self links and
        /// reversed arms add no weight.
        /// </summary>
        internal float GetLengthReciprocal(int direction, bool plus)
        {
            float length;

            if (Initialized)
            {
                length = plus ? PlusLength[direction] : MinusLength[direction];
            }
            else
            {
                length = GetLength(direction, plus);
            }

            if (length > 0f)
            {
                return 1f / length;
            }
            else
            {
                return 0f;
            }
        }

        #endregion

        #region Stencil Helpers

        internal bool NodeIsGood(CFDNode node)
        {
            return node != null && node.IsExternal && !node.IsInternalBoundary && !node.IsBoundaryNode && !(node is GhostNode) && node != CenterNode;
        }

        internal bool NodeIsGood(int n)
        {
            return NodeIsGood(GetNode(n));
        }

        /// <summary>
        /// True when the minus link exists and is not the center; flags and node type are not
        /// checked.
        /// </summary>
        internal bool HasGoodConnectionMinus(int direction)
        {
            CFDNode node = GetMinusNode(direction);
            return node != null && node != CenterNode;
        }

        internal bool HasGoodConnectionPlus(int direction)
        {
            CFDNode node = GetPlusNode(direction);
            return node != null && node != CenterNode;
        }

        /// <summary>
        /// Depth-first walk over links that sets Flag on each center it enters and counts it,
        /// stopping once count reaches maxNodeCount. Nodes whose Flag is already true are not
        /// entered, so a flag left set from earlier use makes that node look visited; recursion can
        /// go as deep as maxNodeCount.
        /// </summary>
        public void FindAttachedCountRecursive(ref int count, int maxNodeCount)
        {
            CenterNode.Flag = true;
            count++;

            if (count >= maxNodeCount)
            {
                return;
            }

            CFDNode stencilNode;
            for (int n = 0; n < NumberOfNodesPerVoxel; n++)
            {
                stencilNode = GetNode(n);
                if (stencilNode != null)
                {
                    if (!stencilNode.Flag)
                    {
                        stencilNode.Stencil.FindAttachedCountRecursive(ref count, maxNodeCount);
                    }

                    if (count >= maxNodeCount)
                    {
                        return;
                    }
                }
            }
        }

        #region Isolated Calculations

        /// <summary>
        /// One entry per slot in GetNode order; null until InitializeIsolated runs and again after
        /// Uninitialize.
        /// </summary>
        internal bool[] Isolated { get; set; }

        /// <summary>
        /// Marks the slots whose neighbour passes NodeIsGood and has NodeType.Internal;
        /// SetIsolatedToFalse clears entries afterwards.
        /// </summary>
        internal void InitializeIsolated()
        {
            Isolated = new bool[NumberOfNodesPerVoxel];
            CFDNode stencilNode;
            for (int i = 0; i < NumberOfNodesPerVoxel; i++)
            {
                stencilNode = GetNode(i);
                if (NodeIsGood(stencilNode) && stencilNode.Type == NodeType.Internal)
                {
                    Isolated[i] = true;
                }
                else
                {
                    Isolated[i] = false;
                }
            }
        }

        /// <summary>
        /// Maps axis and side to a slot: direction 1 with plus true gives 1 + 3 = 4.
        /// </summary>
        internal void SetIsolatedToFalse(int direction, bool plus)
        {
            int n = direction + (plus ? NumberOfNodesPerVoxel / 2 : 0);
            Isolated[n] = false;
        }

        /// <summary>
        /// Averages, over linked neighbours, the edge midpoint value (center + neighbour) / 2
        /// weighted by arm length. Center 2 with a neighbour of 4 at length 1 and one of 8 at
        /// length 3 gives (3 × 1 + 5 × 3) / 4 = 4.5; with no weight the center value is returned.
        /// </summary>
        internal float GetAverageValue(Func<CFDNode, float> getValue)
        {
            float outputValue = 0f;
            float totalWeight = 0f, deltaWeight;
            float centerValue = getValue(centerNode);

            for (int direction = 0; direction < NumberOfNodesPerVoxel; ++direction)
            {
                CFDNode node = GetNode(direction);
                if (node != null)
                {
                    deltaWeight = GetLength(direction);
                    outputValue += 0.5f * (centerValue + getValue(node)) * deltaWeight;
                    totalWeight += deltaWeight;
                }
            }

            return totalWeight > 0 ? outputValue / totalWeight : centerValue;
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Uses the cell widths, cached or recomputed from positions, and returns 3.6 times the
        /// volume divided by the surface area of a box of those widths; widths 1, 1 and 1 give 3.6
        /// / 6 = 0.6, and any zero width gives 0.
        /// </summary>
        internal float GetMeanBeamLength()
        {
            float deltaX = Initialized ? Length.X : 0.5f * (
                                                    (PlusINode == null ? 0 : PlusINode.X - CenterNode.X) +
                                                    (MinusINode == null ? 0 : CenterNode.X - MinusINode.X));
            float deltaY = Initialized ? Length.Y : 0.5f * (
                                                    (PlusJNode == null ? 0 : PlusJNode.Y - CenterNode.Y) +
                                                    (MinusJNode == null ? 0 : CenterNode.Y - MinusJNode.Y));
            float deltaZ = Initialized ? Length.Z : 0.5f * (
                                                    (PlusKNode == null ? 0 : PlusKNode.Z - CenterNode.Z) +
                                                    (MinusKNode == null ? 0 : CenterNode.Z - MinusKNode.Z));

            float area_XY = deltaX * deltaY;
            float area_ZX = deltaZ * deltaX;
            float area_YZ = deltaY * deltaZ;
            float area_XYZ = deltaX * deltaY * deltaZ;

            if (area_XYZ != 0)
            {
                return 3.6f * area_XYZ / (2 * (area_XY + area_YZ + area_ZX));
            }
            else
            {
                return 0f;
            }
        }

        internal bool IntersectsRay(devDept.Geometry.Point3D p0, devDept.Geometry.Vector3D v)
        {
            return IntersectsRay(p0, v, out _, out _);
        }

        /// <summary>
        /// Tests the ray against the axis-aligned box around the center via RayBoxIntersection.
        /// Solver nodes take half of the cached arms, so they read the initialized vectors; other
        /// nodes place each face midway to the neighbour, a missing neighbour collapsing that face
        /// onto the center.
        /// </summary>
        internal bool IntersectsRay(devDept.Geometry.Point3D p0, devDept.Geometry.Vector3D v, out double tmin, out double tmax)
        {
            Point3F corner0;
            Point3F corner1;

            if (CenterNode.isSolverNode)
            {
                corner0 = CenterNode.Position - 0.5f * MinusLength;
                corner1 = CenterNode.Position + 0.5f * PlusLength;
            }
            else
            {
                CFDNode plus, minus;
                corner0 = new Point3F();
                corner1 = new Point3F();
                for (int i = 0; i < NumberOfNodesPerVoxel / 2; ++i)
                {
                    plus = GetPlusNode(i);
                    minus = GetMinusNode(i);

                    if (plus == null)
                        plus = CenterNode;
                    if (minus == null)
                        minus = CenterNode;
                    
                    corner0[i] = 0.5f * (CenterNode.Position[i] + minus.Position[i]);
                    corner1[i] = 0.5f * (CenterNode.Position[i] + plus.Position[i]);
                }
            }

            return RayBoxIntersection(corner0, corner1, p0, v, out tmin, out tmax);
        }

        internal bool ContainsPoint(Point3F p, bool useFullArmLengths = false, bool considerInternalBoundaries = false)
        {
            return ContainsPoint(p.X, p.Y, p.Z, useFullArmLengths, considerInternalBoundaries);
        }

        /// <summary>
        /// Per axis, the point must lie within the arm toward the neighbour on its side: half the
        /// arm normally, the full arm when that neighbour is a boundary node or useFullArmLengths
        /// is set. A missing neighbour rejects the point unless considerInternalBoundaries is set
        /// and the center is an internal boundary, which skips that axis; at least one linked side
        /// must be seen. Center x 0, plus neighbour x 2 and point x 1.2 give a limit of 1, so the
        /// point is outside.
        /// </summary>
        internal bool ContainsPoint(float x, float y, float z, bool useFullArmLengths = false, bool considerInternalBoundaries = false)
        {
            CFDNode node;
            bool isPositiveSide;
            float centerPosition, coordPosition, multiplier;

            bool hasNode = false;

            for (int direction = XDirection; direction <= ZDirection; direction++)
            {
                centerPosition = CenterNode.Position[direction];

                if (direction == 0)
                {
                    coordPosition = x;
                }
                else if (direction == 1)
                {
                    coordPosition = y;
                }
                else
                {
                    coordPosition = z;
                }

                // Points exactly at the center coordinate are tested against the plus side.
                isPositiveSide = coordPosition >= centerPosition;

                node = isPositiveSide ? GetPlusNode(direction) : GetMinusNode(direction);

                if (node == null)
                {
                    if (!considerInternalBoundaries || !CenterNode.IsInternalBoundary)
                    {
                        return false;
                    }
                }
                else
                {
                    hasNode = true;

                    multiplier = (node.IsBoundaryNode || useFullArmLengths) ? 1f : 0.5f;

                    if (isPositiveSide)
                    {
                        if (coordPosition > centerPosition + multiplier * (node.Position[direction] - centerPosition))
                        {
                            return false;
                        }
                    }
                    else if (coordPosition < centerPosition - multiplier * (centerPosition - node.Position[direction]))
                    {
                        return false;
                    }
                }
            }

            return hasNode;
        }

        /// <summary>
        /// One edge entity per linked slot, coloured from StencilEdgeColors in slot order, plus
        /// gray lines from each ghost neighbour to its value nodes; every entity is rotated about Z
        /// by domainAngleFromX degrees.
        /// </summary>
        internal List<Entity> GetEntities(double domainAngleFromX = 0)
        {
            List<Entity> entities = new List<Entity>();

            CFDNode stencilNode;
            Color gray = Color.Gray;

            for (int direction = 0; direction < NumberOfNodesPerVoxel; direction++)
            {
                stencilNode = GetNode(direction);
                if (stencilNode != null)
                {
                    entities.Add(CFDEdge.GetEntity(StencilEdgeColors[direction], CenterNode, stencilNode, 3));

                    if (stencilNode is GhostNode)
                    {
                        entities.AddRange((stencilNode as GhostNode).GetValueNodeConnectionEntities(CenterNode, gray));
                    }
                }
            }

            foreach (Entity entity in entities)
            {
                if (entity != null)
                {
                    double angleRads = deg2rad(domainAngleFromX);
                    if (angleRads != 0f)
                    {
                        entity.Rotate(angleRads, devDept.Geometry.Vector3D.AxisZ);
                    }
                }
            }

            return entities;
        }

        /// <summary>
        /// Box whose faces reach halfway to each neighbour, or all the way when that neighbour is a
        /// boundary node; a missing neighbour puts the face on the center. Returns null when not
        /// initialized.
        /// </summary>
        internal Entity GetSolverVolumeBox(Color color, double domainAngleFromX = 0)
        {
            if (!Initialized) { return null; }

            double[] plus = new double[3];
            double[] minus = new double[3];

            CFDNode minusNode, plusNode;
            double scale;

            for (int i = 0; i < 3; ++i)
            {
                if (!Initialized)
                {
                    minus[i] = 0.5 * MinusLength[i];
                    plus[i] = 0.5 * PlusLength[i];
                }
                else
                {
                    minusNode = GetMinusNode(i);
                    plusNode = GetPlusNode(i);

                    if (minusNode != null)
                    {
                        scale = minusNode.IsBoundaryNode ? 1.0 : 0.5;
                        minus[i] = scale * (CenterNode.Position[i] - minusNode.Position[i]);
                    }
                    else
                    {
                        minus[i] = 0;
                    }

                    if (plusNode != null)
                    {
                        scale = plusNode.IsBoundaryNode ? 1.0 : 0.5;
                        plus[i] = scale * (plusNode.Position[i] - CenterNode.Position[i]);
                    }
                    else
                    {
                        plus[i] = 0;
                    }
                }
            }

            // Extents add both sides; the box is created at the origin and then moved so its
            // minimum corner sits at the center minus the minus extent.
            double xLength = minus[0] + plus[0];
            double yLength = minus[1] + plus[1];
            double zLength = minus[2] + plus[2];

            var mesh = Mesh.CreateBox(xLength, yLength, zLength);

            mesh.Translate(
                CenterNode.Position.X - minus[0],
                CenterNode.Position.Y - minus[1],
                CenterNode.Position.Z - minus[2]);

            mesh.Color = color;
            mesh.ColorMethod = colorMethodType.byLayer;

            double angleRads = deg2rad(domainAngleFromX);
            if (angleRads != 0)
                mesh.Rotate(angleRads, devDept.Geometry.Vector3D.AxisZ);

            return mesh;
        }

        /// <summary>
        /// Box from half the arms on each side, cached or recomputed from X, Y and Z; returns null
        /// when any extent is zero, so a stencil with both links missing on an axis draws nothing.
        /// </summary>
        internal Entity GetVolumeBox(Color color, double domainAngleFromX = 0)
        {
            double xMinus = Initialized ? 0.5 * MinusLength.X : MinusINode == null ? 0 : 0.5 * (CenterNode.X - MinusINode.X);
            double yMinus = Initialized ? 0.5 * MinusLength.Y : MinusJNode == null ? 0 : 0.5 * (CenterNode.Y - MinusJNode.Y);
            double zMinus = Initialized ? 0.5 * MinusLength.Z : MinusKNode == null ? 0 : 0.5 * (CenterNode.Z - MinusKNode.Z);

            double xPlus = Initialized ? 0.5 * PlusLength.X : PlusINode == null ? 0 : 0.5 * (PlusINode.X - CenterNode.X);
            double yPlus = Initialized ? 0.5 * PlusLength.Y : PlusJNode == null ? 0 : 0.5 * (PlusJNode.Y - CenterNode.Y);
            double zPlus = Initialized ? 0.5 * PlusLength.Z : PlusKNode == null ? 0 : 0.5 * (PlusKNode.Z - CenterNode.Z);

            double xLength = xMinus + xPlus;
            double yLength = yMinus + yPlus;
            double zLength = zMinus + zPlus;

            if (xLength * yLength * zLength > 0)
            {
                Mesh mesh = Mesh.CreateBox(xLength, yLength, zLength);

                mesh.Translate(
                        CenterNode.Position.X - xMinus,
                        CenterNode.Position.Y - yMinus,
                        CenterNode.Position.Z - zMinus);

                mesh.Color = color;
                mesh.ColorMethod = colorMethodType.byLayer;

                double angleRads = deg2rad(domainAngleFromX);
                if (angleRads != 0)
                    mesh.Rotate(angleRads, devDept.Geometry.Vector3D.AxisZ);

                return mesh;
            }

            return null;
        }

        internal void Show(CFDOctree octree)
        {
            Show(octree.Settings.AngleFromX);
        }
        /// <summary>
        /// Adds the edge entities to the shared application viewport.
        /// </summary>
        internal void Show(double domainAngleFromX = 0d)
        {
            Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(GetEntities(domainAngleFromX), true, true);
        }

        /// <summary>
        /// Adds the half-arm volume box to the viewport; GetVolumeBox may hand over null for a flat
        /// cell.
        /// </summary>
        internal void ShowBox(Color color, double domainAngleFromX = 0d)
        {
            Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(GetVolumeBox(color, domainAngleFromX), true, true);
        }

        internal void ShowSolverBox(Color color, double domainAngleFromX = 0d)
        {
            Insight.ViewModels.AppViewModel.Viewport.AddRemoveEntities(GetSolverVolumeBox(color, domainAngleFromX), true, true);
        }

        /// <summary>
        /// Indexed like GetNode: pale colours for the minus slots, stronger ones for the plus slots
        /// of X, Y and Z.
        /// </summary>
        internal static Color[] StencilEdgeColors = new Color[]
        {
            Color.LightPink, Color.LightGreen, Color.LightBlue,
            Color.Red, Color.DarkGreen, Color.DarkBlue
        };

        #endregion

        #region Interpolation

        /// <summary>
        /// Pure diffusion coefficients from the second-derivative weights, negated so the neighbour
        /// coefficients are non-positive; on a uniform spacing of 1 each is −1 and
        /// CalcCentralCoefficient then gives ap 6.
        /// </summary>
        internal void SetDiffusionCoefficients()
        {
            aiM = -b0.X;

            ajM = -b0.Y;

            akM = -b0.Z;

            aiP = -b1.X;

            ajP = -b1.Y;

            akP = -b1.Z;
        }

        /// <summary>
        /// Scales each axis by the reciprocal of its full span (both arms), normalised so the three
        /// factors average to 1. Equal spans make every factor 1, matching
        /// SetDiffusionCoefficients; spans 1, 1 and 2 give deltaInv 1, 1 and 0.5, deltaSum 1.2 and
        /// factors 1.2, 1.2 and 0.6.
        /// </summary>
        internal void SetLengthWeightedDiffusionCoefficients()
        {
            float deltaXInv = 1.0f / (PlusLength.X + MinusLength.X);

            float deltaYInv = 1.0f / (PlusLength.Y + MinusLength.Y);

            float deltaZInv = 1.0f / (PlusLength.Z + MinusLength.Z);

            float deltaSum = 3.0f / (deltaXInv + deltaYInv + deltaZInv);

            aiM = -b0.X * deltaXInv * deltaSum;

            ajM = -b0.Y * deltaYInv * deltaSum;

            akM = -b0.Z * deltaZInv * deltaSum;

            aiP = -b1.X * deltaXInv * deltaSum;

            ajP = -b1.Y * deltaYInv * deltaSum;

            akP = -b1.Z * deltaZInv * deltaSum;
        }

        /// <summary>
        /// Signed distances along the plane's AxisZ decide the test: true once the center and
        /// linked neighbours include points strictly on both sides; points lying on the plane count
        /// for neither side.
        /// </summary>
        internal bool Intersects(devDept.Geometry.Plane plane)
        {
            double value = (CenterNode.X - plane.Origin.X) * plane.AxisZ.X +
                (CenterNode.Y - plane.Origin.Y) * plane.AxisZ.Y +
                (CenterNode.Z - plane.Origin.Z) * plane.AxisZ.Z;
            bool negative = value < 0;
            bool positive = value > 0;
            for (int direction = 0; direction < NumberOfNodesPerVoxel; direction++)
            {
                CFDNode node = GetNode(direction);
                if (node != null)
                {
                    value = (node.X - plane.Origin.X) * plane.AxisZ.X +
                        (node.Y - plane.Origin.Y) * plane.AxisZ.Y +
                        (node.Z - plane.Origin.Z) * plane.AxisZ.Z;

                    negative = negative || value < 0;
                    positive = positive || value > 0;

                    if (negative && positive)
                    { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the axis whose component of the plane normal exceeds 0.99 in magnitude, treating
        /// any other plane as normal to Z.
        /// </summary>
        internal bool HalfVolumeIntersects(devDept.Geometry.Plane planeInOctree)
        {
            int normalDirection;
            if (Math.Abs(planeInOctree.AxisZ.X) > .99)
            {
                normalDirection = 0;
            }
            else if (Math.Abs(planeInOctree.AxisZ.Y) > .99)
            {
                normalDirection = 1;
            }
            else
            {
                normalDirection = 2;
            }
            return HalfVolumeIntersects(planeInOctree.Origin, normalDirection);
        }

        /// <summary>
        /// Checks whether the plane normal to normalDirection through origin cuts the part of the
        /// cell facing it. The neighbour toward the plane is chosen, the face lies at half its arm
        /// or at the full arm in the internal-boundary cases below, and the result is true when
        /// that face reaches or passes the plane, or when the center lies on it. Center 0, origin 1
        /// and neighbour 4 put the face at 2, so true; a neighbour at 1.5 puts it at 0.75, so
        /// false.
        /// </summary>
        internal bool HalfVolumeIntersects(devDept.Geometry.Point3D origin, int normalDirection)
        {
            double value = CenterNode.Position[normalDirection] - origin[normalDirection];
            // True means the plane lies on the plus side of the center.
            bool positive = value < 0;
            if (value != 0)
            {
                CFDNode node = GetNode(normalDirection, positive);

                // a hack for interpolated internal boundaries
                if (node == null && CenterNode.IsInternalBoundary)
                {
                    CFDNode stenNode = null;
                    // Each linked slot's stencil is asked in turn for its neighbour on the same
                    // side, so the last linked slot in GetNode order decides, even when it answers
                    // null.
                    for (int i = 0; i < NumberOfNodesPerVoxel; i++)
                    {
                        stenNode = GetNode(i);
                        if (stenNode != null && stenNode != CenterNode)
                        {
                            node = stenNode.Stencil.GetNode(normalDirection, positive);
                        }
                    }
                }

                if (node != null)
                {
                    double multiplier = 0.5;

                    // A full arm is used when only the neighbour is an internal boundary, or when
                    // the center is one and the neighbour links back to it.
                    if (node.IsInternalBoundary && !CenterNode.IsInternalBoundary)
                    {
                        multiplier = 1;
                    }
                    else if (CenterNode.IsInternalBoundary && node.Stencil.IsConnectedTo(CenterNode))
                    {
                        multiplier = 1;
                    }

                    value = CenterNode.Position[normalDirection] + multiplier * (node.Position[normalDirection] - CenterNode.Position[normalDirection]) - origin[normalDirection];

                    return !(positive == (value < 0));
                }
                // No neighbour toward the plane means no cut.
                return false;
            }
            return true;
        }

        #endregion

        public override string ToString()
        {
            return CenterNode.ToString();
        }

        /// <summary>
        /// New stencil on the same center carrying only the six neighbour coefficients, ap and su;
        /// it has no links and is not initialized.
        /// </summary>
        internal CFDStencil MatrixCopy()
        {
            return new CFDStencil(CenterNode)
            {
                aiM = aiM,
                aiP = aiP,
                ajM = ajM,
                ajP = ajP,
                akM = akM,
                akP = akP,

                ap = ap,
                su = su,
            };
        }

        /// <summary>
        /// Order is aiM, aiP, ajM, ajP, akM, akP, ap, su, which differs from GetCoefficient's slot
        /// order; the clipboard call goes through the WPF dispatcher so it runs on the UI thread.
        /// </summary>
        internal void CopyCoefficientsToClipboard()
        {
            float[] values = new float[] { aiM, aiP, ajM, ajP, akM, akP, ap, su };

            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                System.Windows.Clipboard.SetText(string.Join(",", values),
                    System.Windows.TextDataFormat.CommaSeparatedValue);
            });
        }
        /// <summary>
        /// One line per node, the center first and then slots 0 to 5, holding position followed by
        /// U, V and W.
        /// </summary>
        internal void CopyVelocityComponentsToClipboard(CFDOctree octree)
        {
            CFDNode node = CenterNode;
            string outputStr = "";
            for (int i = -1; i < NumberOfNodesPerVoxel; ++i)
            {
                if (i >= 0)
                    node = CenterNode.Stencil.GetNode(i);

                outputStr += node.X + "," + node.Y + "," + node.Z + "," + node.U + "," + node.V + "," + node.W + System.Environment.NewLine;
            }

            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                System.Windows.Clipboard.SetText(outputStr,
                    System.Windows.TextDataFormat.CommaSeparatedValue);
            });
        }

        #endregion

        #region Consistency

        /// <summary>
        /// True when every linked neighbour has the same IsExternal value as the center.
        /// </summary>
        internal bool IsConsistent()
        {
            for (int i = XDirection; i < NumberOfNodesPerVoxel; ++i)
            {
                CFDNode node = GetNode(i);
                if (node != null && node.IsExternal != CenterNode.IsExternal)
                    return false;
            }
            return true;
        }

        internal bool HasGhostNodeConnection()
        {
            for (int i = 0; i < NumberOfNodesPerVoxel; ++i)
            {
                if (GetNode(i).IsGhostNode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ghost neighbours in slot order; a ghost linked in two slots appears twice.
        /// </summary>
        internal List<GhostNode> ConnectedGhostNodes()
        {
            List<GhostNode> ghostNodes = new List<GhostNode>();
            GhostNode node;

            for (int i = 0; i < NumberOfNodesPerVoxel; ++i)
            {
                node = GetNode(i) as GhostNode;
                if (node != null)
                    ghostNodes.Add(node);
            }

            return ghostNodes;
        }

        #endregion

        /// <summary>
        /// Throws an exception naming the first differing neighbour position or weight vector, so
        /// it either returns true or throws and never returns false.
        /// </summary>
        internal static bool StencilComparer(CFDStencil s0, CFDStencil s1)
        {
            if (!Point3F.Equals(s0.PlusINode.Position, s1.PlusINode.Position))
            {
                throw new Exception("Plus I is unequal.");
            }

            if (!Point3F.Equals(s0.PlusJNode.Position, s1.PlusJNode.Position))
            {
                throw new Exception("Plus J is unequal.");
            }

            if (!Point3F.Equals(s0.PlusKNode.Position, s1.PlusKNode.Position))
            {
                throw new Exception("Plus K is unequal.");
            }

            if (!Point3F.Equals(s0.MinusINode.Position, s1.MinusINode.Position))
            {
                throw new Exception("Minus I is unequal.");
            }

            if (!Point3F.Equals(s0.MinusJNode.Position, s1.MinusJNode.Position))
            {
                throw new Exception("Minus J is unequal.");
            }

            if (!Point3F.Equals(s0.MinusKNode.Position, s1.MinusKNode.Position))
            {
                throw new Exception("Minus K is unequal.");
            }

            if (!Vector3F.Vector3FComparer(s0.a0, s1.a0))
            {
                throw new Exception("a0 is unequal.");
            }

            if (!Vector3F.Vector3FComparer(s0.a1, s1.a1))
            {
                throw new Exception("a1 is unequal.");
            }

            if (!Vector3F.Vector3FComparer(s0.b0, s1.b0))
            {
                throw new Exception("b0 is unequal.");
            }

            if (!Vector3F.Vector3FComparer(s0.b1, s1.b1))
            {
                throw new Exception("b1 is unequal.");
            }

            return true;
        }
    }
}
