using Insight.Maths;
using System.Collections.Generic;
namespace Insight.Octrees {
    /// <summary>
    /// A face lying between two voxels along one axis. It can be split into child faces that keep
    /// the same minus and plus voxels and point back to it as their parent.
    /// </summary>
    public abstract class BaseVoxelFace<F, V, C, O>
        where F : BaseVoxelFace<F, V, C, O>, new()
        where V : BaseVoxel<V, F, C, O>, new()
        where O : Octree<V, F, C, O>, new() {

        #region Parameters

        /// <summary>
        /// The index of the direction of the face (x=0,y=1,z=2).
        /// </summary> 
        internal static int[] FaceDirection = new int[] { 0, 0, 1, 1, 2, 2 };

        /// <summary>
        /// Voxel face interfaces on the minus side along the index direction.
        /// </summary>
        internal V MinusVoxel { get; set; }

        /// <summary>
        /// Voxel face interfaces on the plus side the index direction.
        /// </summary>
        internal V PlusVoxel { get; set; }

        /// <summary>
        /// This face's parent.
        /// </summary>
        internal F Parent { get; set; }

        /// <summary>
        /// Whether or not this face has children.
        /// </summary>
        internal bool HasChildren {

            get {
                // Split(0) leaves an empty child list, so this stays false even though IsSplit
                // becomes true.
                return (Children != null && Children.Count > 0);
            }
        }

        /// <summary>
        /// This face's children.
        /// </summary>
        internal List<F> Children { get; set; }

        private bool isSplit = false;

        /// <summary>
        /// Whether or not this face is divided into separate children.
        /// </summary>
        internal virtual bool IsSplit {

            get {
                return isSplit;
            }

            set {
                isSplit = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Divides this face into N separate children.
        /// </summary>
        /// <param name="n">Number of child faces.</param>
        internal void Split(int n) {
            // Any earlier child list is replaced, not merged, so repeated calls drop the previous
            // children.
            Children = new List<F>(n);

            for(int i = 0; i < n; i++) {
                Children.Add(new F());
                Children[i].MinusVoxel = this.MinusVoxel;
                Children[i].PlusVoxel = this.PlusVoxel;
                // Every child shares this face's two voxels, so a child face always separates the
                // same pair of voxels as its parent.
                Children[i].Parent = this.ThisFace;
            }

            IsSplit = true;
        }

        /// <summary>
        /// Clears out all values for dereferencing.
        /// </summary>
        internal virtual void Clear() {
            this.Children = null;
            this.PlusVoxel = null;
            this.MinusVoxel = null;
            this.Parent = null;
        }

        /// <summary>
        /// Returns this object as its derived face type.
        /// </summary>
        internal F ThisFace {
            get {
                // Yields null if the runtime type is not F.
                return this as F;
            }
        }
        #endregion

        #region constructors
        protected BaseVoxelFace() { 
        }
        #endregion
    }
}
