using System;
using System.ComponentModel;
using Insight.CFD;
using Insight.Common;
using System.Linq;

namespace Insight.Octrees
{
    /// <summary>
    /// Represents the stats information of the octree
    /// </summary>
    public class CFDOctreeStats : INotifyPropertyChanged
    {
        public int NumNodes { get; set; }
        public int NumGhostNodes { get; set; }
        public int NumBoundaryNodes { get; set; }
        public int NumSolverNodes { get; set; }
        public int NumInternalNodes { get; set; }
        /// <summary>
        /// Hangingness[h] counts nodes with h ghost neighbours among the six stencil directions.
        /// Nodes with 3 or more all fall in slot 3.
        /// </summary>
        public int[] Hangingness { get; set; }

        #region Notification methods

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Update stats information
        /// </summary>
        /// <param name="octree"> Octree > to obtain the data</param>
        /// <param name="calcHangingNess">Compute the hangingness values too or not</param>
        internal void RefreshOctreeStats(CFDOctree octree, bool calcHangingNess = true)
        {
            // The properties raise no change events themselves; NotifyChanged at the end raises
            // all six after the bulk update.
            NumNodes = octree.AllNodes.Count;
            NumGhostNodes = octree.GhostNodes.Count;
            NumBoundaryNodes = octree.AllNodes.Where(n => n.IsBoundaryNode).Count();
            NumSolverNodes = octree.AllNodes.Where(n => n.isSolverNode).Count();
            NumInternalNodes = octree.AllNodes.Where(n => !n.IsBoundaryNode && !n.IsExternal).Count();
            // Always four zeroed slots, so callers see zeros rather than null when calcHangingNess
            // is false.
            Hangingness = new int[4];

            if (calcHangingNess)
            {
                int hangingness;
                // Only nodes that are external and not boundary nodes are counted.
                foreach (CFDNode node in octree.AllNodes.Where(n => !n.IsBoundaryNode && n.IsExternal))
                {
                    hangingness = 0;
                    for (int i = 0; i < 6; i++)
                        if (node.Stencil.GetNode(i) is GhostNode)
                            hangingness++;
                    // For example, a node with 5 ghost neighbours lands in slot 3.
                    if (hangingness > 3)
                        hangingness = 3;
                    Hangingness[hangingness]++;  // Use the number of ghosts to set in which group to register this node
                }
            }
            NotifyChanged();
        }

        /// <summary>
        /// Notify when a property has been changed
        /// </summary>
        internal void NotifyChanged()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "NumNodes");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "NumGhostNodes");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "NumBoundaryNodes");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "NumSolverNodes");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "NumInternalNodes");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Hangingness");
        }

        #endregion Notification methods

        #region Constructor and construction methods

        internal CFDOctreeStats() { }

        /// <summary>
        /// Create an octree stats object based another clone the information only
        /// </summary>
        /// <param name="another"></param>
        internal CFDOctreeStats(CFDOctreeStats another, bool includeHangingNess = true)
        {
            // No change event is raised for the copy.
            NumNodes = another.NumNodes;
            NumGhostNodes = another.NumGhostNodes;
            NumBoundaryNodes = another.NumBoundaryNodes;
            NumSolverNodes = another.NumSolverNodes;
            NumInternalNodes = another.NumInternalNodes;
            // The array is shared, not copied, so element changes show in both objects.
            // Hangingness stays null when includeHangingNess is false.
            if (includeHangingNess)
                Hangingness = another.Hangingness;
        }
        #endregion Constructor and construction methods

        /// <summary>
        /// Apply the differece between s1 and s2
        /// </summary>
        /// <param name="s1">Element to the left side of the +,- operator</param>
        /// <param name="s2">Element to the right side of the +,- operator</param>
        internal void DifferenceBetween(CFDOctreeStats s1, CFDOctreeStats s2)
        {
            // Both Hangingness arrays must be set, with s2's at least as long as s1's. Results can
            // be negative.
            NumNodes = s1.NumNodes - s2.NumNodes;
            NumGhostNodes = s1.NumGhostNodes - s2.NumGhostNodes;
            NumBoundaryNodes = s1.NumBoundaryNodes - s2.NumBoundaryNodes;
            NumSolverNodes = s1.NumSolverNodes - s2.NumSolverNodes;
            NumInternalNodes = s1.NumInternalNodes - s2.NumInternalNodes;
            Hangingness = new int[s1.Hangingness.Length];
            
            for (int i = 0; i < Hangingness.Length; i++)
                Hangingness[i] = s1.Hangingness[i] - s2.Hangingness[i];

            NotifyChanged();
        }
    }
}
