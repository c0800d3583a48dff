using Insight.Maths;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Insight.Octrees {
    /// <summary>
    /// One level of the grid. It holds that level's voxels, its per-axis cell counts, and the node
    /// numbering and step sizes derived from them.
    /// </summary>
    public class Level<V, F, C, O> : INotifyPropertyChanged
        where V : BaseVoxel<V, F, C, O>, new()
        where F : BaseVoxelFace<F, V, C, O>, new()
        where O : Octree<V, F, C, O>, new() {

        #region Properties
        private List<V> voxels;

        public List<V> Voxels {
            get {
                return voxels;
            }
            set {
                voxels = value;
            }
        }

        /// <summary>
        /// The number of this level from the root (starting at zero).
        /// </summary>
        public int NumLevel { get; set; }

        /// <summary>
        /// Local direction numbering in index notation. i = 0, j = 1, k = 2.
        /// </summary>
        internal int[] ndirection {
            get {
                // A new array is built on each call, so writes to it do not change ni, nj or nk.
                return new int[] { ni, nj, nk };
            }
        }

        /// <summary>
        /// Total number of numbering.
        /// </summary>
        internal int[] totNDirection {
            get {
                // For each axis, the product of the other two counts. For example, ni=2, nj=3,
                // nk=4 gives {12, 8, 6}.
                return new int[] { njnk, nink, ninj };
            } 
        }

        /// <summary>
        /// Total number of Voxels in the X direction.
        /// </summary>
        internal int ni { get; set; }

        /// <summary>
        /// Total number of Voxels in the Y direction.
        /// </summary>
        internal int nj { get; set; }

        /// <summary>
        /// Total number of Voxels in the Z direction.
        /// </summary>
        internal int nk { get; set; }

        /// <summary>
        /// ninj = ni * nj.
        /// </summary>
        internal int ninj {
            get {
                return ni * nj;
            }
        }

        /// <summary>
        /// nink = ni * nk.
        /// </summary>
        internal int nink {
            get {
                return ni * nk;
            }
        }

        /// <summary>
        /// njnk = nj * nk.
        /// </summary>
        internal int njnk {
            get {
                return nj * nk;
            }
        }

        /// <summary>
        /// Number of child nodes to this voxel.
        /// </summary>
        internal int NumChildren { get; set; }

        /// <summary>
        /// One half of the total size of each voxel in the level.
        /// </summary>
        internal Vector3F StandardHalfSize { get; set; }

        /// <summary>
        /// The step (distance spanned) of each voxel in each of the indexing directions.
        /// </summary>
        internal Vector3F StandardStep { get; set; }

        /// <summary>
        /// The full size of each voxel in the level.
        /// </summary>
        internal Vector3F StandardFullSize { get; set; }

        /// <summary>
        /// The full size of each voxel in the level. A constant no matter the direction.
        /// </summary>
        internal double StandardFullSizeLength { get; set; }

        /// <summary>
        /// I direction edge starting numbers.
        /// </summary>
        internal int[] IEdgeCornerStartNodeNumbering { get; set; }

        /// <summary>
        /// J direction edge starting numbers.
        /// </summary>
        internal int[] JEdgeCornerStartNodeNumbering { get; set; }

        /// <summary>
        /// K direction edge starting numbers.
        /// </summary>
        internal int[] KEdgeCornerStartNodeNumbering { get; set; }

        /// <summary>
        /// Distance to step for I direction.
        /// </summary>
        internal int istep { get; set; }

        /// <summary>
        /// Distance to step for J direction.
        /// </summary>
        internal int jstep { get; set; }

        /// <summary>
        /// Distance to step for K direction.
        /// </summary>
        internal int kstep { get; set; }

        /// <summary>
        /// The time taken to divide a level.
        /// </summary>
        internal TimeSpan TimeToDivide { get; set; }

        /// <summary>
        /// Number of objects contained in this level.
        /// </summary>
        internal int NumContainedObjects { get; set; }

        internal O Root { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Divided out root voxel along each direction into proper number of voxel.
        /// This allows for a level of voxels to be created from the root.
        /// </summary>
        /// <param name="newLevel">New level being set in array.</param>
        /// <param name="inParallel">Whether or not voxels should be divided in parallel.</param>
        internal void Divide(Level<V, F, C, O> newLevel, bool inParallel = true) {
            DateTime startTime = DateTime.UtcNow;
            // This level's object count is taken before dividing. The new level's count is taken
            // afterwards even when nothing was divided.
            this.NumContainedObjects = this.Voxels.Sum(v => v.ContainedObjects.Count);
            if (this.Voxels.Count > 0) {
                this.Root.DivideLevel(this, newLevel,  inParallel);
            }
            newLevel.NumContainedObjects = newLevel.Voxels.Sum(v => v.ContainedObjects.Count);
            this.TimeToDivide = DateTime.UtcNow - startTime;
        }

        /// <summary>
        /// Takes all sub-voxels on the level below and creates an iteratable voxel list.
        /// </summary>
        internal void CreateVoxelList() {
            // Only valid for NumLevel of 1 or more, because level 0 would index the list at -1.
            Level<V, F, C, O> parent = this.Root.Levels[this.NumLevel - 1];
            // Null child slots are skipped. The exact count is used as the list capacity.
            int totalVoxelCount = parent.Voxels.Sum(v => { if (v.Children == null) return 0; else return v.Children.Count(child => child != null); });

            this.Voxels = new List<V>(totalVoxelCount);

            foreach (V pv in parent.Voxels) {
                if (pv.Children != null) {
                    this.Voxels.AddRange(pv.Children.Where(child => child != null));
                }
            }

            // Children inherit the octree root from this level.
            this.Voxels.ForEach(v => v.Root = this.Root);
        }

        /// <summary>
        /// Builds and sets the faces for all of the voxels in the voxel list on this level.
        /// </summary>
        internal void BuildConnectivity() {
            foreach (V v in this.Voxels) {
                if (v.Children != null) {
                    v.ConnectVoxels();
                }
            }
        }

        /// <summary>
        /// Determines the number of nodes spanned along each direction.
        /// The root level's sizing is taken from the octree.
        /// </summary>
        internal virtual void SetNumberOfChildren() {
            
            // Non-root levels keep any preset count and default unset ones to 2, giving 2*2*2 = 8
            // children.
            if (NumLevel > 0) {
                if (ni == 0)
                    ni = 2;

                if (nj == 0)
                    nj = 2;

                if (nk == 0)
                    nk = 2;
            }
            else {
                (int, int, int ) size = Root.SetLevel0Children(this);
                // The root level's counts come from the octree instead.
                this.ni = size.Item1;
                this.nj = size.Item2;
                this.nk = size.Item3;
            }

            NumChildren = ni * nj * nk;

            // This needs StandardFullSize, so sizing must already be set.
            SetStep();
        }

        /// <summary>
        /// Sets the node numberings for each of the edges where faces intersect.
        /// </summary>
        internal void SetEdgeNumbering() {
            // This is nk * kstep, the node offset of the far k layer. With ni=nj=nk=2 it is 3*3*2
            // = 18.
            int faceisidecount = (ni + 1) * (nj + 1) * nk;

            // The four I-edge starts combine j offsets {0, nj*jstep} with k offsets {0, nk*kstep}.
            // With 2x2x2 this gives {0, 6, 18, 24}.
            IEdgeCornerStartNodeNumbering = new int[] {
                0,
                (ni + 1) * nj,
                faceisidecount,
                faceisidecount + (ni + 1) * nj
            };

            // J-edge starts combine i offsets {0, ni} with the same k offsets. With 2x2x2 this
            // gives {0, 2, 18, 20}.
            JEdgeCornerStartNodeNumbering = new int[] {
                0,
                ni,
                faceisidecount,
                faceisidecount + ni
            };

            // K-edge starts combine i offsets {0, ni} with j offsets {0, (ni+1)*nj}. With 2x2x2
            // this gives {0, 2, 6, 8}.
            KEdgeCornerStartNodeNumbering = new int[] {
                0,
                ni,
                (ni + 1) * nj,
                (ni + 1) * nj + ni
            };
        }

        /// <summary>
        /// Sets the level step along each of the index directions for this voxel.
        /// </summary>
        internal void SetStep() {
            // Nodes are numbered i*istep + j*jstep + k*kstep over (ni+1)*(nj+1)*(nk+1) nodes. With
            // ni=nj=2, jstep is 3 and kstep is 9.
            istep = 1;
            jstep = ni + 1;
            kstep = (ni + 1) * (nj + 1);

            // This is the span of one child cell along each axis, equal to the full size divided
            // by that axis's count.
            StandardStep = new Vector3F(StandardFullSize.X / ni, StandardFullSize.Y / nj, StandardFullSize.Z / nk);
        }

        /// <summary>
        /// Sets the sizing of this level.
        /// </summary>
        internal void SetLevelSizing(Vector3F fullsize) {
            this.StandardFullSize = new Vector3F(fullsize);
            this.StandardHalfSize = new Vector3F(fullsize, 0.5f);
            this.StandardFullSizeLength = StandardFullSize.Length();
        }

        /// <summary>
        /// Use to constructor to create blank level to divided out.
        /// </summary>
        internal Level(int numLevel, O root) : this(numLevel, null, root) {
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Use this to create a level with a given size.
        /// </summary>
        /// <param name="numLevel">number zero index of root level</param>
        /// <param name="fullSize">full side length of root level</param>
        internal Level(int numLevel, Vector3F fullSize, O root) {
            this.Root = root;
            NumLevel = numLevel;
            this.voxels = new List<V>();

            // A blank level (null size) leaves its counts at zero and its numbering unset until it
            // is set up later.
            if(fullSize != null) {
                this.SetLevelSizing(fullSize);

                // Sizing must come before this call, because SetStep divides the full size by the
                // counts.
                SetNumberOfChildren();
                SetEdgeNumbering(); 
            }
        }

        internal double GetContainedObjectDensity() {
            // For an empty voxel list this is 0/0.0, which yields NaN rather than throwing.
            return this.Voxels.Sum(v => v.ContainedObjects.Count) / (double)this.Voxels.Count;
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString() {
            return "Level " + this.NumLevel + ", " + this.Voxels.Count + " Voxels";
        }
        #endregion
    }
}
