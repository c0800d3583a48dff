/*
 * Estimates a scalar at a point on a radiation voxel face from the face's four corner nodes, using
 * only nodes marked IsExternal. It finds the face's index on the plus-side voxel, or else on the
 * minus-side one, and maps the point into fractions along the face's two in-plane axes. A split
 * face hands the point to the quarter child that holds it. Otherwise the corners are blended
 * bilinearly, and the method fails when no corner is external.
 */
using Insight.Common;
using Insight.Maths;
using System;


namespace Insight.Octrees
{
    /// <summary>
    /// A wrapper for a BaseVoxel face that holds RadiationNodes
    /// </summary>
    public class RadiationFace : NodeFace<RadiationNode, RadiationEdge, RadiationFace, RadiationVoxel, CFDVoxel, RadiationOctree>
    {
        /// <summary>
        /// Attempts to interpolates a value within a bilinear region bounded by external nodes. Fails if no external nodes can be found on the face.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="getValue"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        internal bool TryInterpolate(Point3F point, Func<RadiationNode, float> getValue, out float val)
        {
            val = 0f;
            // The plus-side voxel is tried first; a null voxel or a negative face number sends the
            // lookup to the minus side below.
            int thisPlusFace = PlusVoxel != null ? PlusVoxel.GetFaceNumber(ThisFace) : -1;
            int thisMinusFace;

            RadiationVoxel parent;

            if (thisPlusFace >= 0)
            {
                // Whichever side found the face, its index is kept in thisMinusFace so the code
                // below reads one variable.
                thisMinusFace = thisPlusFace;
                parent = PlusVoxel;
            }
            else
            {
                thisMinusFace = MinusVoxel != null ? MinusVoxel.GetFaceNumber(ThisFace) : -1;
                parent = MinusVoxel;
            }
            // Neither neighbouring voxel reports this face, so there are no corner nodes to read.
            if (thisMinusFace < 0)
                return false;

            int faceAxis = FaceDirection[thisMinusFace];
            int indep = BaseVoxel<RadiationVoxel, RadiationFace, CFDVoxel, RadiationOctree>.otherAxes[faceAxis, 0];
            int dep = BaseVoxel<RadiationVoxel, RadiationFace, CFDVoxel, RadiationOctree>.otherAxes[faceAxis, 1];

            RadiationNode a = parent.Nodes[NodeVoxel<RadiationNode, RadiationEdge, RadiationFace, RadiationVoxel, CFDVoxel, RadiationOctree>.FaceNodes[thisMinusFace, 0]];
            RadiationNode b = parent.Nodes[NodeVoxel<RadiationNode, RadiationEdge, RadiationFace, RadiationVoxel, CFDVoxel, RadiationOctree>.FaceNodes[thisMinusFace, 1]];
            RadiationNode c = parent.Nodes[NodeVoxel<RadiationNode, RadiationEdge, RadiationFace, RadiationVoxel, CFDVoxel, RadiationOctree>.FaceNodes[thisMinusFace, 2]];
            RadiationNode d = parent.Nodes[NodeVoxel<RadiationNode, RadiationEdge, RadiationFace, RadiationVoxel, CFDVoxel, RadiationOctree>.FaceNodes[thisMinusFace, 3]];

            // Fraction of the way from corner a to corner d on each axis, e.g. point 2.5 with a at
            // 2 and d at 3 gives 0.5.
            float p = (point[indep] - a.Position[indep]) / (d.Position[indep] - a.Position[indep]);
            float q = (point[dep] - a.Position[dep]) / (d.Position[dep] - a.Position[dep]);

            // Clamping puts a point just outside the face onto its nearest edge.
            p = Utilities.Limit(p, 0f, 1f);
            q = Utilities.Limit(q, 0f, 1f);


            if(IsSplit)
            {
                // Bit 0 picks the upper half along indep and bit 1 the upper half along dep, so p
                // = 0.7 and q = 0.2 give child 1.
                int child = 0;
                if (p > .5)
                    child++;
                if (q > .5)
                    child += 2;
                return Children[child].TryInterpolate(point, getValue, out val);
            }

            bool topExternal = a.IsExternal || b.IsExternal;
            bool bottomExternal = c.IsExternal || d.IsExternal;

            if (!topExternal && !bottomExternal)
                return false;

            float topVal = 0f;
            float bottomVal = 0f;

            // When only one of a and b is external, its value is used alone, with no weighting by
            // p.
            if (a.IsExternal && b.IsExternal)
            {
                topVal = (1 - p) * getValue(a) + p * getValue(b);
            }
            else if (topExternal)
            {
                topVal = (a.IsExternal) ? getValue(a) : getValue(b);
            }

            if(c.IsExternal && d.IsExternal)
            {
                bottomVal = (1 - p) * getValue(c) + p * getValue(d);
            }
            else if (bottomExternal)
            {
                bottomVal = (c.IsExternal) ? getValue(c) : getValue(d);
            }

            // Only rows with an external node contribute; a single such row is used as is, without
            // weighting by q.
            if (topExternal && bottomExternal)
            {
                val = (1 - q) * topVal + q * bottomVal;
            }
            else if (topExternal)
            {
                val = topVal;
            }
            else if (bottomExternal)
            {
                val = bottomVal;
            }

            return true;
        }
    }
}
