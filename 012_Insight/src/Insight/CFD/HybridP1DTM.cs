/*
 * Extends P1 by keeping the incident radiation G in G.OldValue between calls. Solve restores G
 * from OldValue, solves the P1 equation and stores the result back in OldValue, then runs a
 * DiscreteTransferModel only when RequiresDTM allows. The energy source term and GradQ both copy
 * OldValue into G before using it.
 */
namespace Insight.CFD
{
    class HybridP1DTM : P1
    {
        internal int NumRays { get; set; }

        internal HybridP1DTM(CFDSimulation simulation, int numRays = 1024) : base(simulation)
        {
            NumRays = numRays;
        }

        internal override void Solve()
        {
            CopyOldValuesToNew();
            base.Solve();

            CopyP1ValuesToOldValue();
            // RequiresDTM returns false, so Solve never reaches SolveDTM; it can still be called
            // directly.
            if (RequiresDTM())
                SolveDTM();
        }

        internal void CopyP1ValuesToOldValue()
        {
            Simulation.Octree.ForAllExternal(n => n.G.OldValue = n.G.Value, true);
        }

        internal void CopyOldValuesToNew()
        {
            Simulation.Octree.ForAllExternal(n => n.G.Value = n.G.OldValue, true);
        }

        internal void SolveDTM(Insight.Octrees.RadiationOctree radOctree = null)
        {
            if (radOctree == null)
                radOctree = new Octrees.RadiationOctree(Simulation);

            // The DTM's Solve clears the octree it is given at the end, so an octree passed in
            // cannot be reused afterwards.
            new DiscreteTransferModel(Simulation, NumRays) { Octree = radOctree }.Solve();
        }

        //USES OLD VALUE FOR DTM
        internal override void EnergySourceTerm()
        {
            Simulation.Octree.ForAllExternal(n => n.G.Value = n.G.OldValue, true);
            base.EnergySourceTerm();
        }

        //THE Q VALUE USED HERE IS THE OLD Q-VALUE
        internal override float GradQ(Octrees.CFDNode node)
        {
            // GradQ overwrites the node's current G with OldValue before delegating, changing node
            // state as a side effect.
            node.G.Value = node.G.OldValue;
            return base.GradQ(node);
        }

        //determines if the DTM must be run under current conditions.
        private bool RequiresDTM() { return false; }
    }
}
