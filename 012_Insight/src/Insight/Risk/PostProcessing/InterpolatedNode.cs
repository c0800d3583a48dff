/*
 * Tightens a pair of risk nodes around a cutting plane along one grid direction, passing nodes,
 * plane, direction and value function to the generic base.
 */
namespace Insight.Risk.PostProcessing
{
    using System;

    using Insight.Maths;
    using Insight.Octrees;
    using Insight.PostProcessing;
    using Insight.UserInterface;

    using devDept.Geometry;

    internal class InterpolatedNode : InterpolatedNode<RiskNode, RiskEdge>
    {
        internal InterpolatedNode(RiskNode n1, RiskNode n2, Plane p, int d, Func<RiskNode, float> getValue)
            : base(n1, n2, p, d, getValue)
        { }

        internal override void SetInterpolatingNodes()
        {
            // Node1 advances along plus edges while the next node is still on the plane's negative
            // side, stopping at null or at either end node.
            var testNode = this.Node1.GetPlusEdge(this.direction).EndNode;
            while (testNode != null && testNode != this.Node1 && testNode != this.Node2 && this.plane.DistanceTo((Point3D)testNode.Position) < 0)
            {
                this.Node1 = testNode;
                testNode = this.Node1.GetPlusEdge(this.direction).EndNode;
            }
            // Node2 likewise steps back along minus edges while the previous node is on the
            // positive side.
            testNode = this.Node2.GetMinusEdge(this.direction).StartNode;
            while (testNode != null && testNode != this.Node2 && testNode != this.Node1 && this.plane.DistanceTo((Point3D)testNode.Position) > 0)
            {
                this.Node2 = testNode;
                testNode = this.Node2.GetMinusEdge(this.direction).StartNode;
            }
        }
    }
}
