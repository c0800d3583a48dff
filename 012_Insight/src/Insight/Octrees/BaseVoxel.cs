/*
 * Defines the generic base voxel of an octree: an axis-aligned box whose corners come from
 * subclasses, linked to a Parent, Children, the Root octree and a Level that supplies grid counts
 * and standard sizes. Divide creates the children through ConstructVoxel, and RelateVoxelFaces,
 * which needs those children, then wires the six face objects so that neighbouring voxels share
 * one face whose MinusVoxel and PlusVoxel name the voxels on its low and high sides. FindNextVoxel
 * and SearchDown walk those faces and children for ray tracing and point location, while recursive
 * box, plane and triangle tests collect matching voxels. Display methods turn voxels into Eyeshot
 * meshes and hand them to the application viewport.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CFD;
using Insight.Common;
using Insight.Maths;
using Insight.ViewModels;
using Color = System.Drawing.Color;
namespace Insight.Octrees
{
    /// <summary>
    /// Basic unit of the Voxel Octree. (Note: pointer to Voxel can be Null)
    /// </summary>
    public abstract class BaseVoxel<V, F, C, O> where F : BaseVoxelFace<F, V, C, O>, new() where V : BaseVoxel<V, F, C, O>, new() where O : Octree<V, F, C, O>, new()
    {
        /// <summary>
        /// The faces of a voxel (should always be 6)
        /// </summary>
        private F[] faces = new F[6];
        /// <summary>
        /// All Contained Objects
        /// </summary>
        private List<C> containedObjects = new List<C>();

        #region Properties

        /// <summary>
        /// Gets the minimum point of the voxel
        /// </summary>
        internal abstract Point3F MinPoint { get; }
        /// <summary>
        /// Gets the maximum point of the voxel
        /// </summary>
        internal abstract Point3F MaxPoint { get; }
        /// <summary>
        /// Voxel Parent, unless it is a root Voxel.
        /// </summary>
        internal V Parent { get; set; }
        /// <summary>
        /// Voxel Children, if they exist
        /// </summary>
        internal V[] Children { get; set; }
        /// <summary>
        /// Voxel Root, if available
        /// </summary>
        internal virtual O Root { get; set; }
        /// <summary>
        /// This Voxel
        /// </summary>
        internal V ThisVoxel
        {
            // Because V is constrained to derive from BaseVoxel<V, F, C, O>, this cast gives the
            // concrete voxel type when the subclass passes itself as V, so this voxel can be
            // stored in V-typed children, faces and lists; any other V makes it null.
            get { return this as V; }
        }
        /// <summary>
        /// Faces of the Voxel
        /// </summary>
        internal F[] Faces
        {
            // ClearFaces sets this array to null, so after a clear every method that indexes Faces
            // (RelateVoxelFaces, FindNextVoxel, MakeInwardFaceAssignments) throws until a new
            // array is assigned.
            get { return faces; }
            set { faces = value; }
        }
        /// <summary>
        /// Level of Detail of the Voxel
        /// </summary>
        internal Level<V, F, C, O> Level { get; set; }
        /// <summary>
        /// List of All Contained Objects
        /// </summary>
        internal List<C> ContainedObjects
        {
            // Divide and ConstructVoxel replace this list with a new empty one rather than
            // emptying it, so a reference taken earlier keeps its old contents.
            get { return containedObjects; }
            set { containedObjects = value; }
        }
        /// <summary>
        /// The order at which it is placed within the parents voxels (not always in order with respect to space if order is > 1), only valid for voxels not at the base level 
        /// </summary>
        internal int N { get; set; }
        /// <summary>
        /// Whether the Voxel Should be Smoothed at the Base Level
        /// </summary>
        internal bool RequiresSmoothing { get; set; }
        /// <summary>
        /// General purpose flag
        /// </summary>
        internal bool Flag { get; set; }
        /// <summary>
        /// Whether the Voxel has been designated as a voxel that needs to be divided 
        /// </summary>
        internal bool DivideConditionTrue { get; set; }
        /// <summary>
        /// Returns true if the voxel has any children
        /// </summary>
        internal bool HasChildren
        {
            get
            {
                // An empty Children array counts as having no children here, while several methods
                // below test only Children != null or the isDivided flag instead.
                return Children != null && Children.Length > 0;
            }
        }

        #endregion Properties

        /// <summary>
        /// True if the voxel was divided
        /// </summary>
        protected bool isDivided;
        /// <summary>
        /// Tolerance added to every bound in the triangle and plane overlap tests, so a triangle
        /// lying within 0.0001 of the box, or just touching it, is reported as overlapping.
        /// </summary>
        protected const double triangleTestBuffer = 0.0001;

        #region Constructor

        /// <summary>
        /// Parameterless so that the new() constraint on V can create voxels; a child gets its
        /// parent, level and index later, in ConstructVoxel.
        /// </summary>
        protected BaseVoxel()
        {

        }

        internal virtual bool DivideCondition()
        {
            // Base voxels never ask to be divided; subclasses override this to decide when
            // DivideConditionTrue should be set.
            return false;
        }

        #endregion Constructor

        #region Division

        /// <summary>
        /// Divide calls this after every child exists but before this voxel's list is replaced, so
        /// an override can still read ContainedObjects and hand its entries down to Children.
        /// </summary>
        internal abstract void PopulateContainedObjects();

        /// <summary>
        /// Builds one child per cell of this voxel's Level grid; each child is created with new V()
        /// and then attached through ConstructVoxel with its index n, which RelateVoxelFaces and
        /// SearchDown later decode as i + j * ni + k * ni * nj.
        /// </summary>
        internal virtual void Divide(Level<V, F, C, O> childrenLevel)
        {
            // The flag is set before any child exists; Count, GetBaseChildren and the box queries
            // test isDivided rather than Children to decide whether to descend.
            isDivided = true;
            Children = new V[this.Level.NumChildren];
            // Only the split of the level-0 grid into level-1 voxels with more than 100 cells runs
            // in parallel; octree-style splits further down stay serial.
            if (childrenLevel.NumLevel == 1 && this.Level.NumChildren > 100)
            {
                // Each partition is a (start, end) range with end exclusive, and every n is
                // written by exactly one task, so the tasks fill disjoint slots of the shared
                // Children array.
                Parallel.ForEach(Common.Utilities.CreatePartitioner(this.Level.NumChildren), partRange =>
                {
                    for (int n = partRange.Item1; n < partRange.Item2; n++)
                    {
                        Children[n] = new V();
                        // ConstructVoxel copies Root from this voxel, so the voxel being divided
                        // must already have its Root set.
                        Children[n].ConstructVoxel(ThisVoxel, childrenLevel, n);
                    }
                });
            }
            else
            {
                for (int n = 0; n < this.Level.NumChildren; n++)
                {
                    Children[n] = new V();
                    Children[n].ConstructVoxel(ThisVoxel, childrenLevel, n);
                }
            }
            // Contained objects are handed to the children first and only then dropped from this
            // voxel, so after division only leaves hold objects, which
            // GetContainedObjectsFromChildren relies on.
            PopulateContainedObjects();
            ContainedObjects = new List<C>();
        }

        internal virtual void ConstructVoxel(V parent, Level<V, F, C, O> level, int n)
        {
            // Parent, Root, Level and N are all set before CalculateVoxelProperties runs, so an
            // override can derive the voxel's bounds from its parent, level and index.
            ContainedObjects = new List<C>();
            Parent = parent;
            Root = parent.Root;
            Level = level;
            N = n;
            CalculateVoxelProperties();
        }

        /// <summary>
        /// Empty hook; subclasses compute derived data such as bounds here once ConstructVoxel has
        /// linked the voxel.
        /// </summary>
        internal virtual void CalculateVoxelProperties()
        {

        }
        #endregion Division

        #region ConnecRelate

        internal virtual void ConnectVoxels()
        {
            // Virtual so subclasses can add their own linking around face relation.
            RelateVoxelFaces();
        }

        /// <summary>
        /// Requires Children to be filled by Divide and this voxel's six Faces to exist. Faces 0
        /// and 1 lie on the low and high x sides (ii), 2 and 3 on y (jj), 4 and 5 on z (kk);
        /// boundary children take pieces of the parent's faces, interior children share one new
        /// face object with their neighbour.
        /// </summary>
        internal virtual void RelateVoxelFaces()
        {
            // A level-0 voxel has no parent to call MakeInwardFaceAssignments on it, so it
            // registers itself on its own faces here.
            if (this.Level.NumLevel == 0)
            {
                MakeInwardFaceAssignments();
            }
            // relate faces in increasing Level
            int n;
            // Iterating kk, then jj, then ii in increasing order guarantees that the neighbours at
            // n - 1, n - ni and n - ni * nj were already processed and own the faces 1, 3 and 5
            // reused below.
            for (int kk = 0; kk < Level.nk; kk++)
            {
                int k = kk * Level.ni * Level.nj;
                for (int jj = 0; jj < Level.nj; jj++)
                {
                    int j = jj * Level.ni;
                    for (int ii = 0; ii < Level.ni; ii++)
                    {
                        n = ii + j + k;
                        V ch = Children[n];
                        if (ii == 0)
                        {
                            // The parent's low-x face is split once into nj * nk pieces, one per
                            // child on that side, indexed jj + kk * nj; with a 2 x 2 x 2 grid the
                            // child at jj = 1, kk = 1 takes piece 3.
                            if (!ThisVoxel.Faces[0].IsSplit)
                            {
                                ThisVoxel.Faces[0].Split(Level.njnk);
                            }
                            ch.Faces[0] = ThisVoxel.Faces[0].Children[jj + kk * Level.nj];
                        }
                        else
                        {
                            // Reusing the previous child's high-x face makes both voxels hold the
                            // same face object, which is what lets FindNextVoxel cross from one to
                            // the other.
                            ch.Faces[0] = Children[n - 1].Faces[1];
                        }
                        if (ii == Level.ni - 1)
                        {
                            if (!ThisVoxel.Faces[1].IsSplit)
                            {
                                ThisVoxel.Faces[1].Split(Level.njnk);
                            }
                            ch.Faces[1] = ThisVoxel.Faces[1].Children[jj + kk * Level.nj];
                        }
                        else
                        {
                            // Interior high faces start as fresh faces; the next child in the row
                            // picks this object up as its own low face.
                            ch.Faces[1] = new F();
                        }
                        if (jj == 0)
                        {
                            if (!ThisVoxel.Faces[2].IsSplit)
                            {
                                // The y faces are split into ni * nk pieces indexed ii + kk * ni,
                                // mirroring the x case with i in place of j.
                                ThisVoxel.Faces[2].Split(Level.nink);
                            }
                            ch.Faces[2] = ThisVoxel.Faces[2].Children[ii + kk * Level.ni];
                        }
                        else
                        {
                            // The neighbour one row back in y sits ni slots earlier in Children.
                            ch.Faces[2] = Children[n - Level.ni].Faces[3];
                        }
                        if (jj == Level.nj - 1)
                        {
                            if (!ThisVoxel.Faces[3].IsSplit)
                            {
                                ThisVoxel.Faces[3].Split(Level.nink);
                            }
                            ch.Faces[3] = ThisVoxel.Faces[3].Children[ii + kk * Level.ni];
                        }
                        else
                        {
                            ch.faces[3] = new F();
                        }
                        if (kk == 0)
                        {
                            // The z faces are split only when the x–y grid has more than one cell;
                            // with ni * nj = 1 the single child uses the parent's face directly
                            // instead of a piece of it.
                            if (!ThisVoxel.Faces[4].IsSplit && Level.ninj > 1)
                            {
                                ThisVoxel.Faces[4].Split(Level.ninj);
                            }
                            ch.Faces[4] = ThisVoxel.Faces[4].IsSplit ? ThisVoxel.Faces[4].Children[ii + jj * Level.ni] : ThisVoxel.Faces[4];
                        }
                        else
                        {
                            // The neighbour one layer back in z sits ni * nj slots earlier in
                            // Children.
                            ch.Faces[4] = Children[n - Level.ninj].Faces[5];
                        }
                        if (kk == Level.nk - 1)
                        {
                            if (!ThisVoxel.Faces[5].IsSplit && Level.ninj > 1)
                            {
                                ThisVoxel.Faces[5].Split(Level.ninj);
                            }
                            ch.Faces[5] = ThisVoxel.Faces[5].IsSplit ? ThisVoxel.Faces[5].Children[ii + jj * Level.ni] : ThisVoxel.Faces[5];
                        }
                        else
                        {
                            ch.Faces[5] = new F();
                        }
                        // Runs after all six faces are assigned; on a shared interior face the
                        // earlier child has already set itself as MinusVoxel, and this call sets
                        // the later one as PlusVoxel.
                        ch.MakeInwardFaceAssignments();
                    }
                }
            }
        }

        internal virtual void MakeInwardFaceAssignments()
        {
            // A voxel lies on the plus side of its low faces 0, 2 and 4 and on the minus side of
            // its high faces 1, 3 and 5; FindNextVoxel reads the opposite slot to reach the
            // neighbour.
            Faces[0].PlusVoxel = ThisVoxel;
            Faces[2].PlusVoxel = ThisVoxel;
            Faces[4].PlusVoxel = ThisVoxel;
            Faces[1].MinusVoxel = ThisVoxel;
            Faces[3].MinusVoxel = ThisVoxel;
            Faces[5].MinusVoxel = ThisVoxel;
        }
        #endregion ConnecRelate

        #region Cleanup

        /// <summary>
        /// Only a non-empty list is replaced; the following face clearing walks every descendant as
        /// well as this voxel.
        /// </summary>
        internal virtual void Clear()
        {
            // clear objects
            if (ContainedObjects != null && ContainedObjects.Count > 0)
            { ContainedObjects = new List<C>(); }

            // clear faces
            ClearFaces(false);
        }

        /// <summary>
        /// Depth first: children clear their faces before this voxel clears its own six and drops
        /// the array, so the whole subtree ends with Faces null. A face shared by two voxels
        /// receives Clear from each voxel holding it.
        /// </summary>
        internal void ClearFaces(bool recursive = true)
        {
            if (Children != null)
            {
                for (int n = 0; n < Children.Length; n++)
                {
                    if (Children[n] != null)
                    {
                        Children[n].ClearFaces();
                    }
                }
            }
            if (Faces != null)
            {
                for (int n = 0; n < 6; n++)
                {
                    if (Faces[n] != null)
                    {
                        Faces[n].Clear();
                    }
                }
            }
            Faces = null;
        }

        #endregion Cleanup

        #region Visual

        public void Highlight()
        {
            // The box spans this voxel's actual corners, unlike GetEntities which sizes it from
            // the level's standard size.
            Vector3F size = Vector3F.Subtract(MaxPoint, MinPoint);
            Mesh box = Mesh.CreateBox(size.X, size.Y, size.Z);
            box.Translate(MinPoint.X, MinPoint.Y, MinPoint.Z);
            box.ColorMethod = colorMethodType.byEntity;
            // Alpha 20 of 255 gives a faint, mostly transparent highlight.
            box.Color = Color.FromArgb(20, Color.CadetBlue);
            // Added to the main entity collection rather than the preview layer used by Show, so
            // it is not handled by AddRemoveEntities.
            AppViewModel.Viewport.Entities.Add(box);
            AppViewModel.InvalidateViewport();
        }
        #endregion Visual

        internal int Count()
        {
            // Counts undivided voxels in this subtree; an undivided voxel counts itself, so the
            // result is at least 1.
            int count = 0;
            RecursiveCount(ref count);
            return count;
        }

        #region Others

        /// <summary>
        /// Find All Children
        /// </summary>
        internal List<V> GetDescendents()
        {
            // Preorder: each child is listed before its own descendants, and this voxel itself is
            // not included; an undivided voxel returns an empty list.
            List<V> descendents = new List<V>();
            if (Children != null)
            {
                foreach (V v in Children)
                {
                    if (v != null)
                    {
                        v.AddDescendentsRecursive(descendents);
                    }
                }
            }

            return descendents;
        }

        internal void AddDescendentsRecursive(List<V> descendents)
        {
            // Unlike GetDescendents, this adds the voxel it is called on before its children.
            descendents.Add(ThisVoxel);
            if (Children != null)
            {
                foreach (V v in Children)
                {
                    if (v != null)
                    {
                        v.AddDescendentsRecursive(descendents);
                    }
                }
            }
        }

        internal void Show(System.Windows.Media.Color baseColor, int alpha, bool wireFrame = false, bool showChildren = false)
        {
            // The Show overloads only convert Media colours to Drawing colours and default alpha
            // to 255; the angle-free ones draw without rotation and the wrapper or octree ones
            // pass a rotation angle to Show(color, angleFromX).
            Show(Common.Utilities.ColorConversion(baseColor), alpha, wireFrame, showChildren);
        }
        internal void Show(System.Windows.Media.Color color, bool wireFrame = false, bool showChildren = false)
        {
            Show(color, 255, wireFrame, showChildren);
        }
        internal void Show(System.Drawing.Color baseColor, int alpha, bool wireFrame = false, bool showChildren = false)
        {
            // The alpha replaces the alpha of baseColor; entities are drawn in voxel coordinates
            // with no rotation.
            List<Entity> entities = GenerateEntities(Color.FromArgb(alpha, baseColor), wireFrame, showChildren);
            AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer);
        }
        internal void Show(System.Drawing.Color color, bool wireFrame = false, bool showChildren = false)
        {
            Show(color, 255, wireFrame, showChildren);
        }

        internal void Show(System.Windows.Media.Color color, int alpha, CFDSimulationWrapper wrapper, bool wireFrame = false, bool showChildren = false)
        {
            Show(Common.Utilities.ColorConversion(color), alpha, wrapper, wireFrame, showChildren);
        }
        internal void Show(System.Windows.Media.Color color, CFDSimulationWrapper wrapper, bool wireFrame = false, bool showChildren = false)
        {
            Show(color, 255, wrapper, wireFrame, showChildren);
        }
        internal void Show(System.Drawing.Color baseColor, int alpha, CFDSimulationWrapper wrapper, bool wireFrame = false, bool showChildren = false)
        {
            // The simulation wrapper supplies the domain's angle from the x axis for the rotation.
            Show(Color.FromArgb(alpha, baseColor), wrapper.DomainAngleFromX, wireFrame, showChildren);
        }
        internal void Show(System.Drawing.Color color, CFDSimulationWrapper wrapper, bool wireFrame = false, bool showChildren = false)
        {
            Show(color, wrapper.DomainAngleFromX, wireFrame, showChildren);
        }
        internal void Show(System.Windows.Media.Color color, int alpha, CFDOctree octree, bool wireFrame = false, bool showChildren = false)
        {
            Show(Common.Utilities.ColorConversion(color), alpha, octree, wireFrame, showChildren);
        }
        internal void Show(System.Windows.Media.Color color, CFDOctree octree, bool wireFrame = false, bool showChildren = false)
        {
            Show(color, 255, octree, wireFrame, showChildren);
        }
        internal void Show(System.Drawing.Color baseColor, int alpha, CFDOctree octree, bool wireFrame = false, bool showChildren = false)
        {
            // Here the angle comes from the octree's settings rather than from a simulation
            // wrapper.
            Show(Color.FromArgb(alpha, baseColor), octree.Settings.AngleFromX, wireFrame, showChildren);
        }
        internal void Show(System.Drawing.Color color, CFDOctree octree, bool wireFrame = false, bool showChildren = false)
        {
            Show(color, octree.Settings.AngleFromX, wireFrame, showChildren);
        }
        internal void Show( System.Drawing.Color color,double angleFromX, bool wireFrame = false,bool showChildren = false)
        {
            // Entities are built in the voxel frame and then rotated about the z axis by
            // angleFromX, converted from degrees, to display them in the domain's orientation;
            // TriangleOverlap with an angle applies the inverse rotation.
            List<Entity> entities = GenerateEntities(color, wireFrame, showChildren);
            double rot = Common.Utilities.deg2rad(angleFromX);
            foreach (Entity entity in entities)
            {
                if (entity != null)
                {
                    entity.Rotate(rot, Vector3D.AxisZ);
                }
            }
            AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer);
        }
        internal virtual List<Entity> GenerateEntities(System.Drawing.Color color, bool wireFrame = true, bool showChildren = false, float lineWidth = 1.0f)
        {
            // With showChildren the undivided voxels under this one are drawn, otherwise only this
            // voxel's own box; either way every entity then gets the same colour and line weight.
            List<Entity> entities = new List<Entity>();
            if (showChildren)
            {
                PopulateEntityList(ThisVoxel, color, entities, wireFrame);
            }
            else
            {
                GetEntities(entities, wireFrame);
            }
            foreach (var entity in entities)
            {
                // In wireframe mode the entity colour keeps its RGB but gets alpha 0.
                entity.Color = wireFrame ? Color.FromArgb(0, color) : color;
                entity.ColorMethod = colorMethodType.byEntity;
                entity.LineWeight = lineWidth;
                entity.LineWeightMethod = colorMethodType.byEntity;
            }
            return entities;
        }

        /// <summary>
        /// Transfroms this voxel and each of its children
        /// </summary>
        internal virtual void Transform(Transformation xform)
        {
            // The base implementation only passes the transformation down; each child is visited
            // without a null check, and any change to this voxel's own geometry has to come from
            // an override.
            if (Children != null)
            {
                foreach (V v in Children)
                {
                    v.Transform(xform);
                }
            }
        }

        /// <summary>
        /// Gets all <see cref="Voxel"/> base Voxels that are either inside or intersecting this box, including this voxel
        /// <para>Inclusive on Boundaries</para>
        /// </summary>
        internal List<V> GetAllInOrIntersectingBox(Point3D boxMin, Point3D boxMax)
        {
            // Starts at this voxel and adds undivided voxels that lie fully inside the box or
            // overlap it.
            List<V> voxelsInBox = new List<V>();
            RecursiveInOrIntersectingBox(ThisVoxel, boxMin, boxMax, voxelsInBox);
            return voxelsInBox;
        }

        internal void GetAllInOrIntersectingBox(Point3D boxMin, Point3D boxMax, List<V> completelyInBox, List<V> intersectingBox)
        {
            // Fills two caller-owned lists: undivided voxels fully inside the box, and undivided
            // voxels that BoxesIntersectOnly accepts with touching disallowed.
            RecursiveCompletelyWithinBox(ThisVoxel, boxMin, boxMax, completelyInBox);
            RecursiveIntersectingBox(ThisVoxel, boxMin, boxMax, intersectingBox, false);
        }

        internal List<V> GetAllInBox(Point3D boxMin, Point3D boxMax)
        {
            List<V> voxelsInBox = new List<V>();
            // Only undivided voxels lying entirely inside the box are collected; partly
            // overlapping ones are left out.
            RecursiveCompletelyWithinBox(ThisVoxel, boxMin, boxMax, voxelsInBox);
            return voxelsInBox;
        }

        internal List<V> GetBaseChildren()
        {
            List<V> baseChildren = new List<V>();
            // An undivided voxel returns a list holding only itself.
            RecursiveGetBaseChildren(ThisVoxel, baseChildren);
            return baseChildren;
        }

        internal List<V> GetAllOutsideBox(Point3D boxMin, Point3D boxMax)
        {
            List<V> voxelsOutsideBox = new List<V>();
            // Collects into a new list whatever RecursiveOutsideBox adds, starting from this
            // voxel.
            RecursiveOutsideBox(ThisVoxel, boxMin, boxMax, voxelsOutsideBox);
            return voxelsOutsideBox;
        }
        private void RecursiveGetBaseChildren(V v, List<V> baseChildren)
        {
            // Descends by the isDivided flag and visits every child without a null check.
            if (v.isDivided)
            {
                for (int n = 0; n < v.Children.Length; n++)
                {
                    RecursiveGetBaseChildren(v.Children[n], baseChildren);
                }
            }
            else
            {
                baseChildren.Add(v);
            }
        }
        private void RecursiveCompletelyWithinBox(V v, Point3D boxMin, Point3D boxMax, List<V> voxelsInBox)
        {
            // A voxel fully inside the box needs no further tests, because all its descendants lie
            // inside it too, so all its undivided voxels are added at once.
            if (Common.Utilities.BoxesCompletelyWithin(v.MinPoint, v.MaxPoint, boxMin, boxMax))
            {
                voxelsInBox.AddRange(v.GetBaseChildren());
            }
            else if (Common.Utilities.BoxesIntersect(v.MinPoint, v.MaxPoint, boxMin, boxMax) && v.isDivided)
            {
                for (int n = 0; n < v.Children.Length; n++)
                {
                    RecursiveCompletelyWithinBox(v.Children[n], boxMin, boxMax, voxelsInBox);
                }
            }
        }
        private void RecursiveInOrIntersectingBox(V v, Point3D boxMin, Point3D boxMax, List<V> voxelsInBox)
        {
            // Same descent as RecursiveCompletelyWithinBox, except that a partly overlapping
            // undivided voxel is kept; a leaf spanning [0.5,1.5] in x against a box [0,1]^3 is
            // added.
            if (Common.Utilities.BoxesCompletelyWithin(v.MinPoint, v.MaxPoint, boxMin, boxMax))
            {
                voxelsInBox.AddRange(v.GetBaseChildren());
            }
            else if (Common.Utilities.BoxesIntersect(v.MinPoint, v.MaxPoint, boxMin, boxMax))
            {
                if (v.isDivided)
                {
                    for (int n = 0; n < v.Children.Length; n++)
                    {
                        RecursiveInOrIntersectingBox(v.Children[n], boxMin, boxMax, voxelsInBox);
                    }
                }
                else
                {
                    voxelsInBox.Add(v);
                }
            }
        }

        private void RecursiveOutsideBox(V v, Point3D boxMin, Point3D boxMax, List<V> voxelsOutsideBox)
        {
            // Adds every undivided voxel under v when v's box is not completely within the query
            // box; otherwise descends into a divided v.
            if (!Common.Utilities.BoxesCompletelyWithin(v.MinPoint, v.MaxPoint, boxMin, boxMax))
            {
                voxelsOutsideBox.AddRange(v.GetBaseChildren());
            }
            else if (Common.Utilities.BoxesIntersect(v.MinPoint, v.MaxPoint, boxMin, boxMax) && v.isDivided)
            {
                for (int n = 0; n < v.Children.Length; n++)
                {
                    RecursiveOutsideBox(v.Children[n], boxMin, boxMax, voxelsOutsideBox);
                }
            }
        }

        private void RecursiveIntersectingBox(V v, Point3D boxMin, Point3D boxMax, List<V> voxelsIntersectingBox,bool acceptTouching = true)
        {
            // The query box is passed first and the voxel second, and acceptTouching is carried
            // unchanged to every child.
            if (Common.Utilities.BoxesIntersectOnly(boxMin, boxMax, v.MinPoint, v.MaxPoint, acceptTouching))
            {
                if (v.isDivided)
                {
                    for (int n = 0; n < v.Children.Length; n++)
                    {
                        RecursiveIntersectingBox(v.Children[n], boxMin, boxMax, voxelsIntersectingBox,acceptTouching);
                    }
                }
                else
                {
                    voxelsIntersectingBox.Add(v);
                }
            }
        }

        /// <summary>
        /// Calculates the exit point for a voxel along a ray direction.
        /// </summary>
        /// <param name="p0">The origin point exterior to the Voxel on the face that will be exited from.</param>
        /// <param name="d">The trajectory direction.</param>
        /// <param name="infiniteRay">if set to <c>true</c> [infinite ray means that the returned value does not need to be within the voxel.] .</param>
        /// <returns>The maximum value of t at which the ray will exit the voxel, will return Zero if ray does not exit the voxel in the positive direction. All values of d are >= 0</returns>
        internal double GetExitT(Point3D p0, Vector3D d,bool infiniteRay = false)
        {
            // Unpacks the point and direction and forwards to the coordinate overload.
            return GetExitT(p0.X, p0.Y, p0.Z, d.X, d.Y, d.Z,infiniteRay);
        }

        /// <summary>
        /// Calculates the exit point for a voxel along a ray direction.
        /// </summary>
        /// <param name="p0">The origin point exterior to the Voxel on the face that will be exited from.</param>
        /// <param name="d">The trajectory direction.</param>
        /// <param name="infiniteRay">if set to <c>true</c> [infinite ray means that the returned value does not need to be within the voxel.] .</param>
        /// <returns>The maximum value of t at which the ray will exit the voxel, will return Zero if ray does not exit the voxel in the positive direction. All values of d are >= 0</returns>
        internal double GetExitT((double x, double y, double z) p0, (double x, double y, double z) d, bool infiniteRay = false)
        {
            // Tuple form of the same call, forwarded to the coordinate overload.
            return GetExitT(p0.x, p0.y, p0.z, d.x, d.y, d.z, infiniteRay);
        }

        /// <summary>
        /// Calculates the exit point for a voxel along a ray direction.
        /// </summary>
        /// <param name="p0x">The origin point x-coordinate value exterior to the Voxel on the face that will be exited from.</param>
        /// <param name="p0y">The origin point y-coordinate value exterior to the Voxel on the face that will be exited from.</param>
        /// <param name="p0z">The origin point z-coordinate value exterior to the Voxel on the face that will be exited from.</param>
        /// <param name="dx">The Ray's x-component trajectory direction.</param>
        /// <param name="dy">The Ray's y-component trajectory direction.</param>
        /// <param name="dz">The Ray's z-component trajectory direction.</param>
        /// <param name="infiniteRay">if set to <c>true</c> [infinite ray means that the returned value does not need to be within the voxel.] .</param>
        /// <returns>The maximum value of t at which the ray will exit the voxel, will return Zero if ray does not exit the voxel in the positive direction. All values of d are >= 0</returns>
        internal double GetExitT(double p0x, double p0y, double p0z, double dx, double dy, double dz, bool infiniteRay = false)
        {
            double tExit = 1;
            double largeValue = 10000000000;
            double invdx = dx != 0 ? 1 / dx : largeValue;
            double invdy = dy != 0 ? 1 / dy : largeValue;
            double invdz = dz != 0 ? 1 / dz : largeValue;
            bool xzero = dx == 0;
            bool yzero = dy == 0;
            bool zzero = dz == 0;
            // These flags pick rays along a single axis: yzero && zzero means travel along x only,
            // xzero && zzero along y only, xzero && yzero along z only. A zero vector matches the
            // first case.
            bool oneDirectionZero = yzero && zzero;
            bool twoDirectionsZero = xzero && zzero;
            bool allDirectionsZero = xzero && yzero;

            if (oneDirectionZero || twoDirectionsZero || allDirectionsZero)
            {
                if (oneDirectionZero)
                {
                    // Example: voxel [0,1]^3, p0 = (0.2, 0.5, 0.5), d = (2, 0, 0): invdx = 0.5 and
                    // tExit = (1 - 0.2) * 0.5 = 0.4.
                    tExit = invdx > 0 ? (MaxPoint.X - p0x) * invdx : (MinPoint.X - p0x) * invdx;
                }
                else if (twoDirectionsZero)
                {
                    tExit = invdy > 0 ? (MaxPoint.Y - p0y) * invdy : (MinPoint.Y - p0y) * invdy;
                }
                else if (allDirectionsZero)
                {
                    tExit = invdz > 0 ? (MaxPoint.Z - p0z) * invdz : (MinPoint.Z - p0z) * invdz;
                }
            }
            else
            {
                Point3F minPt = MinPoint, maxPt = MaxPoint;
                double maxEntryX = invdx > 0 ? (maxPt.X - p0x) * invdx : (minPt.X - p0x) * invdx;
                double maxEntryY = invdy > 0 ? (maxPt.Y - p0y) * invdy : (minPt.Y - p0y) * invdy;
                double maxEntryZ = invdz > 0 ? (maxPt.Z - p0z) * invdz : (minPt.Z - p0z) * invdz;
                // A negative axis value means p0 is already past that axis's far plane, so
                // MaxValue keeps that axis from deciding the minimum.
                if (maxEntryX < 0)
                {
                    maxEntryX = Double.MaxValue;
                }
                if (maxEntryY < 0)
                {
                    maxEntryY = Double.MaxValue;
                }
                if (maxEntryZ < 0)
                {
                    maxEntryZ = Double.MaxValue;
                }
                // When one component is zero, only the two moving axes compete; the zero axis's
                // plane is never reached.
                if (zzero)
                {
                    tExit = maxEntryX < maxEntryY ? maxEntryX : maxEntryY;
                }
                else if(yzero)
                {
                    tExit = maxEntryX < maxEntryZ ? maxEntryX : maxEntryZ;
                }
                else if (xzero)
                {
                    tExit = maxEntryY < maxEntryZ ? maxEntryY : maxEntryZ;
                }
                else
                {
                    // Example: voxel [0,1]^3, p0 = (0.5, 0.2, 0.9), d = (1, 1, 1) gives 0.5, 0.8
                    // and 0.1, so the ray leaves through the top at t = 0.1.
                    tExit = Common.Utilities.Min3(maxEntryX, maxEntryY, maxEntryZ);
                }
            }
            if (!infiniteRay)
            {
                // For a finite segment t is capped at 1, the end point p0 + d; a segment ending
                // inside the voxel therefore returns 1.
                tExit = Math.Min(tExit, 1);
            }
            // Negative results, from a ray moving away from the voxel, become 0.
            return Math.Max(tExit, 0);
        }

        internal float OverlappingBoxVolume(Point3F boxMin, Point3F boxMax)
        {
            Point3F thisMinPoint = MinPoint, thisMaxPoint = MaxPoint;
            // Per axis the overlap is the smaller maximum minus the larger minimum, clamped to 0
            // when the intervals miss. Example: voxel [0,2]^3 and box [1,3] x [0,1] x [-1,5] give
            // 1 * 1 * 2 = 2; any disjoint axis makes the volume 0.
            float xOverlap = Math.Min(thisMaxPoint.X, boxMax.X) - Math.Max(thisMinPoint.X, boxMin.X);
            xOverlap = Common.Utilities.Limit(xOverlap, 0, Single.MaxValue);
            float yOverlap = Math.Min(thisMaxPoint.Y, boxMax.Y) - Math.Max(thisMinPoint.Y, boxMin.Y);
            yOverlap = Common.Utilities.Limit(yOverlap, 0, Single.MaxValue);
            float zOverlap = Math.Min(thisMaxPoint.Z, boxMax.Z) - Math.Max(thisMinPoint.Z, boxMin.Z);
            zOverlap = Common.Utilities.Limit(zOverlap, 0, Single.MaxValue);
            return xOverlap * yOverlap * zOverlap;
        }

        /// <summary>
        /// Tests whether the plane given by a normal and a point overlaps the voxel.
        /// </summary>
        /// <param name="normal">The Voxel-Triangle Normal.</param>
        /// <param name="p">A Point on the Triangle.</param>
        /// <returns></returns>
        internal bool VoxelTriangleOverlap(Vector3D normal, Point3D p)
        {
            // Relative to the point p on the plane, the n corner is the box corner with the
            // smallest projection on the normal and the p corner the one with the largest.
            double nx = normal.X > 0 ? MinPoint.X - p.X : MaxPoint.X - p.X;
            double ny = normal.Y > 0 ? MinPoint.Y - p.Y : MaxPoint.Y - p.Y;
            double nz = normal.Z > 0 ? MinPoint.Z - p.Z : MaxPoint.Z - p.Z;
            double px = normal.X > 0 ? MaxPoint.X - p.X : MinPoint.X - p.X;
            double py = normal.Y > 0 ? MaxPoint.Y - p.Y : MinPoint.Y - p.Y;
            double pz = normal.Z > 0 ? MaxPoint.Z - p.Z : MinPoint.Z - p.Z;
            double n = normal.X * nx + normal.Y * ny + normal.Z * nz;
            // Even the lowest corner lies on the positive side, so the whole box is off the plane.
            if (n > 0)
            {
                return false;
            }
            double p_ = normal.X * px + normal.Y * py + normal.Z * pz;
            // The lowest corner is at or below the plane and the highest at or above it, so the
            // plane crosses the box; otherwise the box lies wholly on the negative side.
            if (p_ >= 0)
            {
                return true;
            }
            return false;
        }

        internal bool ContainsPoint(Point3F p)
        {
            return ContainsPoint(p.X, p.Y, p.Z);
        }
        internal bool ContainsPoint(float x, float y, float z)
        {
            // Bounds are inclusive, so a point on a face shared by two voxels is contained by
            // both.
            return (x >= MinPoint.X && x <= MaxPoint.X && y >= MinPoint.Y && y <= MaxPoint.Y && z >= MinPoint.Z && z <= MaxPoint.Z);
        }
        internal bool ContainsPoint(Point3D p)
        {
            return ContainsPoint(p.X, p.Y, p.Z);
        }
        internal bool ContainsPoint(double x, double y, double z)
        {
            // Double coordinates are cast to float first, so the test runs at single precision
            // against the float corners.
            return ContainsPoint((float)x, (float)y, (float)z);
        }
        internal bool ContainsVoxel(Point3F minPoint, Point3F maxPoint)
        {
            // For axis-aligned boxes, having both corners inside means the whole box is inside.
            return ContainsPoint(minPoint) && ContainsPoint(maxPoint);
        }
        internal bool ContainsVoxel(V another)
        {
            return ContainsPoint(another.MinPoint) && ContainsPoint(another.MaxPoint);
        }
        internal (float x, float y, float z) GetCenterPointF()
        {

            Point3F min = MinPoint, max = MaxPoint;
            // Midpoint of each axis, kept in float for the float SearchDown.
            return (0.5f * (max.X + min.X), 0.5f * (max.Y + min.Y), 0.5f * (max.Z + min.Z));
        }
        internal (double x, double y, double z) GetCenterPoint()
        {
            Point3F min = MinPoint, max = MaxPoint;
            // Voxel centre in double; the triangle and plane tests measure everything relative to
            // this point.
            return (0.5 * (max.X + min.X), 0.5 * (max.Y + min.Y), 0.5 * (max.Z + min.Z));
        }
        internal (double x, double y, double z) GetHalfSize()
        {
            Point3F min = MinPoint, max = MaxPoint;
            // Half extents per axis; CalculateTriangleOverlap and PlaneIntersection treat the
            // voxel as the box [-h, h] around its centre.
            return (0.5 * (max.X - min.X), 0.5 * (max.Y - min.Y), 0.5 * (max.Z - min.Z));
        }
        internal (double x, double y, double z) GetFullSize()
        {
            Point3F min = MinPoint, max = MaxPoint;
            return ((max.X - min.X), (max.Y - min.Y), (max.Z - min.Z));
        }
        internal float Volume()
        {
            Point3F min = MinPoint, max = MaxPoint;
            // Product of the three edge lengths in float.
            return (max.X - min.X) * (max.Y - min.Y) * (max.Z - min.Z);
        }
        internal double Extent()
        {
            Point3F min = MinPoint, max = MaxPoint;
            // Length of the main diagonal; a 1 x 2 x 2 voxel gives sqrt(1 + 4 + 4) = 3.
            return Math.Sqrt(Common.Utilities.Squared(max.X - min.X) + Common.Utilities.Squared(max.Y - min.Y) + Common.Utilities.Squared(max.Z - min.Z));
        }
        internal float Area(int direction)
        {
            // The two rows of otherAxes name the axes perpendicular to direction, so the result is
            // the area of the face normal to that axis; direction 0 multiplies the y and z
            // lengths.
            var normals = otherAxes[direction, 0];
            var secondaryNormals = otherAxes[direction, 1];
            return Length(normals) * Length(secondaryNormals);
        }
        internal float Length(int direction)
        {
            // Edge length along axis 0, 1 or 2 through the point indexers.
            return MaxPoint[direction] - MinPoint[direction];
        }
        internal List<V> GetAllVoxelsAtLevel(int level)
        {
            List<V> voxels = new List<V>();
            // Collects descendants whose level number equals level; this voxel itself is never
            // included, so asking for its own level or a shallower one gives an empty list.
            GetAllVoxelsAtLevel(ref voxels, level);
            return voxels;
        }
        private void GetAllVoxelsAtLevel(ref List<V> voxels, int level)
        {
            // A voxel one level above the target contributes its non-null children directly,
            // without descending further.
            if (this.Level.NumLevel == level - 1)
            {
                if (Children != null)
                {
                    voxels.AddRange(Children.Where(v => v != null));
                }
            }
            else
            {
                if (Children != null)
                {
                    for (int n = 0; n < Children.Length; n++)
                    {
                        if (Children[n] != null)
                        {
                            Children[n].GetAllVoxelsAtLevel(ref voxels, level);
                        }
                    }
                }
            }
        }
        internal List<C> GetContainedObjectsFromChildren(bool distinct = false)
        {
            List<C> objects = new List<C>();
            // Only voxels with Children == null contribute their lists, so a voxel without
            // children returns its own objects.
            GetContainedObjectsFromChildrenRecursive(ref objects);
            if (!distinct)
            {
                return objects;
            }
            else
            {
                // An object held by several leaves appears once per leaf unless distinct is set,
                // which uses the default equality of C.
                return objects.Distinct().ToList();
            }
        }
        private void GetContainedObjectsFromChildrenRecursive(ref List<C> objects)
        {
            if (Children != null)
            {
                foreach (V v in Children)
                {
                    if (v != null)
                    {
                        v.GetContainedObjectsFromChildrenRecursive(ref objects);
                    }
                }
            }
            else
            {
                if (ContainedObjects != null && ContainedObjects.Count > 0)
                {
                    objects.AddRange(ContainedObjects);
                }
            }
        }

        /// <summary>
        /// Returns true if there are children but no grandchildren to this voxel
        /// </summary>
        internal bool HasChildrenButNoGrandchildren()
        {
            if (Children != null)
            {
                // A non-null but empty Children array also gives true, since no child has
                // children.
                return !Children.Any(v => v != null && v.Children != null);
            }
            else return false;
        }
        internal void SetFlag(bool value, bool includeDescendents = false, int maxLevel = int.MaxValue)
        {
            Flag = value;
            if (includeDescendents)
            {
                // maxLevel only decides whether this voxel's children are visited; they are called
                // with Int32.MaxValue, so once this voxel passes, its whole subtree is set. A
                // level-2 voxel with maxLevel 1 sets only itself.
                if (Level.NumLevel <= maxLevel)
                {
                    if (Children != null)
                    {
                        for (int n = 0; n < Children.Length; n++)
                        {
                            if (Children[n] != null)
                            {
                                Children[n].SetFlag(value, includeDescendents, Int32.MaxValue);
                            }
                        }
                    }
                }
            }
        }

        internal void SetChildrenFlag(bool value)
        {
            // Only immediate children change; deeper descendants and this voxel keep their flags.
            if (Children != null)
            {
                for (int n = 0; n < Children.Length; n++)
                {
                    if (Children[n] != null)
                    {
                        Children[n].Flag = value;
                    }
                }
            }
        }

        #endregion Others

        #region Line Tracing

        /// <summary>
        /// The primary and secondary Axes as a matrix
        /// </summary>
        internal static int[,] otherAxes = { { 1, 2 }, { 0, 2 }, { 0, 1 } };
        /// <summary>
        /// The increment required to seek the next space in line for a higher level [based on multigrid counts]
        /// </summary>
        internal static int[] increment = { 1, 2, 4 };

        /// <summary>
        /// Finds whether the voxel (and assumed line) intersects the ray.
        /// </summary>
        /// <param name="p">The xyz-point trajectory point.</param>
        /// <param name="d">The direction of trajectory.</param>
        /// <param name="tmin">The minimum value of "t" at which the point intersected the voxel.</param>
        /// <param name="tmax">The maximum value of "t" at which the point intersected the voxel.</param>
        /// <returns>True if the line intersects this voxel</returns>
        internal bool IntersectsRay(Point3D p, Vector3D d, out double tmin, out double tmax)
        {
            // Unpacks the point and direction and forwards to the coordinate overload.
            return IntersectsRay(p.X, p.Y, p.Z, d.X, d.Y, d.Z, out tmin, out tmax);
        }
        /// <summary>
        /// Finds whether the voxel (and assumed line) intersects the ray.
        /// </summary>
        /// <param name="p">The xyz-point trajectory point.</param>
        /// <param name="d">The direction of trajectory.</param>
        /// <param name="tmin">The minimum value of "t" at which the point intersected the voxel.</param>
        /// <param name="tmax">The maximum value of "t" at which the point intersected the voxel.</param>
        /// <returns>True if the line intersects this voxel</returns>
        internal bool IntersectsRay((double x, double y, double z) p, (double x, double y, double z) d, out double tmin, out double tmax)
        {
            // Tuple form of the same call, forwarded to the coordinate overload.
            return IntersectsRay(p.x, p.y, p.z, d.x, d.y, d.z, out tmin, out tmax);
        }

        internal bool IntersectsRay(double px, double py, double pz, double Dx, double Dy, double Dz, out double tmin, out double tmax)
        {
            // Passes this voxel's corners to the shared ray–box routine, which fills tmin and
            // tmax.
            return Common.Utilities.RayBoxIntersection(MinPoint, MaxPoint, px, py, pz, Dx, Dy, Dz, out tmin, out tmax);
        }
        internal void UpdateIncrement(Point3D point, ref double dx, ref double dy, ref double dz, ref double invdx, ref double invdy, ref double invdz)
        {
            // Overwrites dx, dy and dz with the ray parameter at which point reaches this voxel's
            // far plane on each axis, using the given inverse direction components; unlike
            // GetExitT, negative values are neither replaced nor clamped.
            Point3F minPoint = MinPoint, maxPoint = MaxPoint;
            dx = invdx > 0 ? (maxPoint.X - point.X) * invdx : (minPoint.X - point.X) * invdx;
            dy = invdy > 0 ? (maxPoint.Y - point.Y) * invdy : (minPoint.Y - point.Y) * invdy;
            dz = invdz > 0 ? (maxPoint.Z - point.Z) * invdz : (minPoint.Z - point.Z) * invdz;
        }
        /// <summary>
        /// Entry c of these three tables is the 0/1 offset along x, y and z of box corner c, so c =
        /// i + 2j + 4k; corner 5 is (1, 0, 1). PlaneIntersection uses them to build the eight
        /// corners.
        /// </summary>
        internal static int[] StandardMapI = { 0, 1, 0, 1, 0, 1, 0, 1 };
        internal static int[] StandardMapJ = { 0, 0, 1, 1, 0, 0, 1, 1 };
        internal static int[] StandardMapK = { 0, 0, 0, 0, 1, 1, 1, 1 };
        /// <summary>
        /// Face pairs 0/1, 2/3 and 4/5 map to axes x, y and z.
        /// </summary>
        internal static int[] FaceDirection = { 0, 0, 1, 1, 2, 2 };

        /// <summary>
        /// Finds the next voxel.
        /// </summary>
        /// <param name="point">The point below around below the face test point.</param>
        /// <param name="nFace">The nFace index</param>
        /// <param name="maxLevel">The maximum level.</param>
        /// <returns>The next connected adjacent voxel.</returns>
        internal virtual V FindNextVoxel(Point3D point, int nFace, int maxLevel = 1000)
        {
            // For low faces 0, 2 and 4 this voxel is the face's PlusVoxel, so the neighbour is the
            // MinusVoxel, and the reverse for high faces. The result can be null where no voxel
            // was assigned on that side.
            bool useZPlusFace = nFace == 0 || nFace == 2 || nFace == 4;
            F face = Faces[nFace];
            if (Level.NumLevel == maxLevel)
            {
                // Already at the requested level, the neighbour is taken straight from this face.
                return useZPlusFace ? face.MinusVoxel : face.PlusVoxel;
            }
            else if (Level.NumLevel > maxLevel)
            {
                // This voxel is finer than maxLevel, so the neighbour is lifted to maxLevel with
                // GoUpToLevel.
                V v = useZPlusFace ? face.MinusVoxel : face.PlusVoxel;
                if (v != null && v.Level.NumLevel > maxLevel)
                {
                    v = v.GoUpToLevel(maxLevel);
                }
                return v;
            }
            else
            {
                // A coarser voxel can border several finer neighbours through a split face, so the
                // face tree is followed down toward point to find the piece the ray crosses.
                if (face.IsSplit)
                {
                    int nDirection = BaseVoxelFace<F, V, C, O>.FaceDirection[nFace];
                    RecursiveFaceSearch(ref face, point, nDirection, useZPlusFace, maxLevel);
                }
                V nextVoxel = useZPlusFace ? face.MinusVoxel : face.PlusVoxel;
                if (nextVoxel != null && nextVoxel.Level.NumLevel > maxLevel)
                {
                    nextVoxel = nextVoxel.GoUpToLevel(maxLevel);
                }
                return nextVoxel;
            }
        }

        internal virtual void RecursiveFaceSearch(ref F currentFace, Point3D point, int direction, bool useMinusVoxel, int maxLevel)
        {
            // Stops at an unsplit face, when the far side has no voxel, or when that voxel is
            // already at maxLevel or deeper; the chosen face is returned through currentFace.
            if (currentFace.IsSplit)
            {
                V voxel = useMinusVoxel ? currentFace.MinusVoxel : currentFace.PlusVoxel;
                if (voxel == null || voxel.Level.NumLevel >= maxLevel)
                {
                    return;
                }
                int ib = otherAxes[direction, 0];
                int jb = otherAxes[direction, 1];
                // The point is compared with the midpoint of the far voxel, from its MinPoint plus
                // its level's standard half size, on the two axes lying in the face plane.
                int i = point[ib] <= voxel.MinPoint[ib] + voxel.Level.StandardHalfSize[ib] ? 0 : 1;
                int j = point[jb] <= voxel.MinPoint[jb] + voxel.Level.StandardHalfSize[jb] ? 0 : 1;
                // Quarter index i + 2j; for an x face (direction 0) a point above the midpoint in
                // y and below it in z gives i = 1, j = 0, so piece 1.
                int n = i + (j << 1);
                currentFace = currentFace.Children[n];
                RecursiveFaceSearch(ref currentFace, point, direction, useMinusVoxel, maxLevel);
            }
        }

        internal virtual V FindNextVoxel(double x, double y, double z, int nFace, int maxLevel = 1000)
        {
            // Same search as the Point3D overload, using separate coordinates.
            bool useZPlusFace = nFace == 0 || nFace == 2 || nFace == 4;
            F face = Faces[nFace];
            if (Level.NumLevel == maxLevel)
            {
                return useZPlusFace ? face.MinusVoxel : face.PlusVoxel;
            }
            else if (Level.NumLevel > maxLevel)
            {
                V v = useZPlusFace ? face.MinusVoxel : face.PlusVoxel;
                if (v != null && v.Level.NumLevel > maxLevel)
                {
                    v = v.GoUpToLevel(maxLevel);
                }
                return v;
            }
            else
            {
                if (face.IsSplit)
                {
                    int nDirection = BaseVoxelFace<F, V, C, O>.FaceDirection[nFace];
                    // Descends the split face toward (x, y, z) exactly as the Point3D version
                    // does.
                    RecursiveFaceSearch(ref face, x, y, z, nDirection, useZPlusFace, maxLevel);
                }
                V nextVoxel = useZPlusFace ? face.MinusVoxel : face.PlusVoxel;
                if (nextVoxel != null && nextVoxel.Level.NumLevel > maxLevel)
                {
                    nextVoxel = nextVoxel.GoUpToLevel(maxLevel);
                }
                return nextVoxel;
            }
        }

        internal virtual void RecursiveFaceSearch(ref F currentFace, double x, double y, double z, int direction, bool useMinusVoxel, int maxLevel)
        {
            // Same stopping rules as the Point3D version: unsplit face, no voxel on the far side,
            // or maxLevel reached.
            if (currentFace.IsSplit)
            {
                V voxel = useMinusVoxel ? currentFace.MinusVoxel : currentFace.PlusVoxel;
                if (voxel == null || voxel.Level.NumLevel >= maxLevel)
                {
                    return;
                }
                int i;
                int j;
                // The two in-plane axes are spelt out per direction: y and z for x faces, x and z
                // for y faces, x and y for z faces.
                if (direction == 0)
                {
                    i = y <= voxel.MinPoint.Y + voxel.Level.StandardHalfSize.Y ? 0 : 1;
                    j = z <= voxel.MinPoint.Z + voxel.Level.StandardHalfSize.Z ? 0 : 1;
                }
                else if (direction == 1)
                {
                    i = x <= voxel.MinPoint.X + voxel.Level.StandardHalfSize.X ? 0 : 1;
                    j = z <= voxel.MinPoint.Z + voxel.Level.StandardHalfSize.Z ? 0 : 1;
                }
                else
                {
                    i = x <= voxel.MinPoint.X + voxel.Level.StandardHalfSize.X ? 0 : 1;
                    j = y <= voxel.MinPoint.Y + voxel.Level.StandardHalfSize.Y ? 0 : 1;
                }
                // Quarter index i + 2j, as in the Point3D version.
                int n = i + (j << 1);
                currentFace = currentFace.Children[n];
                RecursiveFaceSearch(ref currentFace, x, y, z, direction, useMinusVoxel, maxLevel);
            }
        }

        internal V SearchDown(Point3D p, int maxLevel = 1000)
        {
            // Unpacks the point and forwards to the double overload.
            return SearchDown(p.X, p.Y, p.Z, maxLevel);
        }
        internal V SearchDown(double x, double y, double z, int maxLevel = 1000)
        {
            // Only the level-0 voxel checks the point against its own bounds; deeper calls have
            // already been routed into a containing voxel.
            if (Level.NumLevel == 0 && !ContainsPoint(x, y, z))
            {
                return null;
            }
            // Descent stops when there are no children or this voxel is already at or below
            // maxLevel, and this voxel is returned.
            if (Children != null && Level.NumLevel < maxLevel)
            {
                if (Level.NumLevel == 0)
                {
                    // The level-0 grid is not scanned here; the root octree picks the level-1
                    // voxel and the search continues from the voxel it returns.
                    return Root.GetLevel1ContainingVoxel(x, y, z).SearchDown(x, y, z, maxLevel);
                }
                // Children are scanned in index order with inclusive bounds, so a point on a
                // shared face goes to the lower-index child; null comes back if no child contains
                // it.
                for (int n = 0; n < Children.Length; n++)
                {
                    if (Children[n] != null && Children[n].ContainsPoint(x, y, z))
                    {
                        return Children[n].SearchDown(x, y, z, maxLevel);
                    }
                }
                return null;
            }
            return this as V;
        }

        internal V SearchDown(Point3F point, int maxLevel = 1000)
        {
            // Unpacks the float point and forwards to the float overload.
            return SearchDown(point.X, point.Y, point.Z, maxLevel);
        }
        internal virtual V SearchDown(float x, float y, float z, int maxLevel = 1000)
        {
            // Outside the root's bounds there is no containing voxel.
            if (Level.NumLevel == 0 && !ContainsPoint(x, y, z))
            {
                return null;
            }
            // This overload stops at exactly maxLevel; the double overload also stops when the
            // level is already deeper.
            if (Children != null && Level.NumLevel != maxLevel)
            {
                int n;
                if (Level.NumLevel == 0)
                {
                    Point3F min = MinPoint;
                    // Grid index by division instead of a scan. Example: min.X = 0, step 2, ni =
                    // 5: x = 9.99 gives 4, and x = 10 on the upper face gives 5, clamped to 4. The
                    // flat index matches the order Divide uses.
                    int i = Common.Utilities.Limit((int)((x - min.X) / Level.StandardStep.X), 0, Level.ni - 1);
                    int j = Common.Utilities.Limit((int)((y - min.Y) / Level.StandardStep.Y), 0, Level.nj - 1);
                    int k = Common.Utilities.Limit((int)((z - min.Z) / Level.StandardStep.Z), 0, Level.nk - 1);
                    n = i + j * Level.ni + k * Level.ninj;
                    return Children[n].SearchDown(x, y, z, maxLevel);
                }
                (float x, float y, float z) center = GetCenterPointF();
                // Below level 0 the children are treated as octants indexed x + 2y + 4z, matching
                // the StandardMap tables; a point on the centre plane goes to the lower octant.
                n = (x <= center.x ? 0 : 1) + (y <= center.y ? 0 : 2) + (z <= center.z ? 0 : 4);
                return Children[n].SearchDown(x, y, z, maxLevel);
            }
            return ThisVoxel;
        }

        internal V GoUpToLevel(int level)
        {
            // Climbs parents until the level number is at or below the target or the root is
            // reached; a voxel already at or above the target returns itself.
            if (Level.NumLevel <= level || Parent == null)
            {
                return this as V;
            }
            return Parent.GoUpToLevel(level);
        }

        internal int GetFaceNumber(F face)
        {
            // Returns the slot 0 to 5 holding this face, or -1 if it is none of this voxel's
            // faces.
            for (int n = 0; n < 6; n++)
            {
                if (face == Faces[n])
                {
                    return n;
                }
            }
            return -1;
        }

        internal bool IntersectsWith(V voxel)
        {
            // Overlap tests are inclusive on every axis, so voxels sharing only a face, edge or
            // corner count as intersecting.
            if (!(voxel.MinPoint.X <= MaxPoint.X && voxel.MaxPoint.X >= MinPoint.X))
            {
                return false;
            }
            if (!(voxel.MinPoint.Y <= MaxPoint.Y && voxel.MaxPoint.Y >= MinPoint.Y))
            {
                return false;
            }
            if (!(voxel.MinPoint.Z <= MaxPoint.Z && voxel.MaxPoint.Z >= MinPoint.Z))
            {
                return false;
            }
            return true;
        }

        internal virtual void GetEntities(List<Entity> EntityList, bool wireFrame = true)
        {
            List<Entity> entitiesList = new List<Entity>();
            // The box is sized from the level's standard full size rather than from this voxel's
            // own corners, then moved to MinPoint.
            Mesh box = Mesh.CreateBox(Level.StandardFullSize.X, Level.StandardFullSize.Y, Level.StandardFullSize.Z, meshNatureType.Smooth, meshEdgeStyleType.Free);
            entitiesList.Add(box);
            foreach (Entity e in entitiesList)
            {
                e.Translate(MinPoint.X, MinPoint.Y, MinPoint.Z);
            }
            // Appends to the caller's list instead of returning a new one, so PopulateEntityList
            // can gather many voxels in one list.
            EntityList.AddRange(entitiesList);
        }

        #endregion Line Tracing

        #region Private Mehods

        private void RecursiveCount(ref int count)
        {
            // Undivided voxels count as one each; divided ones add up their non-null children.
            if (isDivided)
            {
                for (int n = 0; n < Children.Length; n++)
                {
                    if (Children[n] != null)
                    {
                        Children[n].RecursiveCount(ref count);
                    }
                }
            }
            else
            {
                ++count;
            }
        }

        internal static void PopulateEntityList(V voxel, System.Drawing.Color color, List<Entity> EntityList, bool wireFrame = true)
        {
            // Walks divided voxels by isDivided and lets each undivided voxel add its own entities
            // through the virtual GetEntities.
            if (voxel != null)
            {
                if (voxel.isDivided)
                {
                    for (int n = 0; n < voxel.Children.Length; n++)
                    {
                        PopulateEntityList(voxel.Children[n], color, EntityList, wireFrame);
                    }
                }
                else
                {
                    voxel.GetEntities(EntityList, wireFrame);
                }
            }
        }
        internal static void ShowVoxels(List<V> voxels, System.Windows.Media.Color color, int alpha, bool wireFrame = true,float lineWidth = 1.0f)
        {
            // These overloads convert Media colours and apply alpha, then fall through to the
            // Drawing-colour version.
            ShowVoxels(voxels, Color.FromArgb(alpha, Common.Utilities.ColorConversion(color)), wireFrame ,lineWidth);
        }
        internal static void ShowVoxels(List<V> voxels, System.Windows.Media.Color color, bool wireFrame = true, float lineWidth = 1.0f)
        {
            ShowVoxels(voxels, Common.Utilities.ColorConversion(color), wireFrame ,lineWidth);
        }
        internal static void ShowVoxels(List<V> voxels, System.Drawing.Color color, int alpha, bool wireFrame = true,float lineWidth = 1.0f)
        {
            ShowVoxels(voxels, Color.FromArgb(alpha, color), wireFrame,lineWidth);
        }
        internal static void ShowVoxels(List<V> voxels, System.Drawing.Color color, bool wireFrame = true,float lineWidth = 1.0f)
        {
            // All voxels are drawn first and sent to the preview layer in one call; each is drawn
            // as its own single box even if it is divided.
            List<Entity> entities = GetEntitiesOfVoxels(voxels, color, wireFrame,lineWidth);
            AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer);
        }
        internal static List<Entity> GetEntitiesOfVoxels(List<V> voxels, System.Drawing.Color color, bool wireFrame = true, float lineWidth = 1.0f)
        {
            List<Entity> entities = new List<Entity>();
            foreach (V v in voxels)
            {
                // showChildren is false, so each listed voxel contributes only its own box.
                entities.AddRange(v.GenerateEntities(color, wireFrame,false,lineWidth));
            }
            return entities;
        }
        internal static List<Entity> GetEntitiesOfVoxel(V voxel, System.Drawing.Color color, bool wireFrame = true, float lineWidth = 1.0f)
        {
            List<Entity> entities = new List<Entity>();
            // Single-voxel form of GetEntitiesOfVoxels, returning the entities without displaying
            // them.
            entities.AddRange(voxel.GenerateEntities(color, wireFrame, false, lineWidth));
            return entities;
        }

        #endregion Private Mehods



        #region Tri-Voxel Intersection Tests

        private bool planeBoxOverlap(double NX, double NY, double NZ, double cV0X, double cV0Y, double cV0Z,
                                     double hx, double hy, double hz)
        {
            // The box is centred at the origin with half sizes h; these pick the box corner with
            // the lowest projection on the normal (n) and the highest (p).
            double nx = NX > 0 ? -hx : hx;
            double ny = NY > 0 ? -hy : hy;
            double nz = NZ > 0 ? -hz : hz;
            double px = NX > 0 ? hx : -hx;
            double py = NY > 0 ? hy : -hy;
            double pz = NZ > 0 ? hz : -hz;

            // NN is the signed projection of the lowest corner relative to the triangle vertex;
            // above the buffer the whole box lies on the positive side of the plane.
            double NN = NX * (nx - cV0X) + NY * (ny - cV0Y) + NZ * (nz - cV0Z);
            if (NN > triangleTestBuffer)
            {
                return false;
            }

            double nn = NX * (px - cV0X) + NY * (py - cV0Y) + NZ * (pz - cV0Z);
            // The highest corner reaches the plane within the buffer, so the plane crosses the
            // box. Example: normal (0,0,1), half size 1, vertex z 0.5 gives NN = -1.5 and nn =
            // 0.5, overlap; vertex z 1.5 gives nn = -0.5, none.
            if (nn > -triangleTestBuffer)
            {
                return true;
            }
            return false;
        }

        private bool AXISTEST_X01(double a, double b, double fa, double fb, double cV0Y, double cV0Z, double cV2Y, double cV2Z, double hy, double hz)
        {
            // Projects two vertices onto the cross product of an edge with the x axis; the edge's
            // two ends project to the same value, so two vertices give the triangle's whole
            // interval.
            double p0 = a * cV0Y - b * cV0Z;
            double p2 = a * cV2Y - b * cV2Z;
            double min;
            double max;
            if (p0 < p2)
            {
                min = p0;
                max = p2;
            }
            else
            {
                min = p2;
                max = p0;
            }
            // The box's projected radius on this axis is |ez| * hy + |ey| * hz, widened by the
            // buffer; the triangle is separated if its interval lies wholly outside [-r, r].
            double r = fa * hy + fb * hz + triangleTestBuffer;
            return !(min > r || max < -r);
        }

        private bool AXISTEST_X2(double a, double b, double fa, double fb, double cV0Y, double cV0Z, double cV1Y, double cV1Z, double hy, double hz)
        {
            // Same x-axis test as AXISTEST_X01, fed vertices 0 and 1 for the edge that runs
            // between vertices 2 and 0.
            double p0 = a * cV0Y - b * cV0Z;
            double p1 = a * cV1Y - b * cV1Z;
            double min;
            double max;
            if (p0 < p1)
            {
                min = p0;
                max = p1;
            }
            else
            {
                min = p1;
                max = p0;
            }
            double r = fa * hy + fb * hz + triangleTestBuffer;
            return !(min > r || max < -r);
        }

        private bool AXISTEST_Y02(double a, double b, double fa, double fb, double cV0X, double cV0Z, double cV2X, double cV2Z, double hx, double hz)
        {
            // Projection onto the cross product of an edge with the y axis; the sign flip only
            // mirrors the interval, which the symmetric radius check does not care about.
            double p0 = -a * cV0X + b * cV0Z;
            double p2 = -a * cV2X + b * cV2Z;
            double min;
            double max;
            if (p0 < p2)
            {
                min = p0;
                max = p2;
            }
            else
            {
                min = p2;
                max = p0;
            }
            // Projected radius of the box on this axis: |ez| * hx + |ex| * hz plus the buffer.
            double r = fa * hx + fb * hz + triangleTestBuffer;
            return !(min > r || max < -r);
        }

        private bool AXISTEST_Y1(double a, double b, double fa, double fb, double cV0X, double cV0Z, double cV1X, double cV1Z, double hx, double hz)
        {
            // Same y-axis test, fed vertices 0 and 1 for the edge between vertices 2 and 0.
            double p0 = -a * cV0X + b * cV0Z;
            double p1 = -a * cV1X + b * cV1Z;
            double min;
            double max;
            if (p0 < p1)
            {
                min = p0;
                max = p1;
            }
            else
            {
                min = p1;
                max = p0;
            }
            double r = fa * hx + fb * hz + triangleTestBuffer;
            return !(min > r || max < -r);
        }

        private bool AXISTEST_Z12(double a, double b, double fa, double fb, double cV1X, double cV1Y, double cV2X, double cV2Y, double hx, double hy)
        {
            // Projection onto the cross product of an edge with the z axis, using vertices 1 and
            // 2.
            double p1 = a * cV1X - b * cV1Y;
            double p2 = a * cV2X - b * cV2Y;
            double min;
            double max;
            if (p2 < p1)
            {
                min = p2;
                max = p1;
            }
            else
            {
                min = p1;
                max = p2;
            }
            // Projected radius of the box on this axis: |ey| * hx + |ex| * hy plus the buffer.
            double r = fa * hx + fb * hy + triangleTestBuffer;
            return !(min > r || max < -r);
        }

        private bool AXISTEST_Z0(double a, double b, double fa, double fb, double cV0X, double cV0Y, double cV1X, double cV1Y, double hx, double hy)
        {
            // Same z-axis test, fed vertices 0 and 1 for the edge between vertices 1 and 2.
            double p0 = a * cV0X - b * cV0Y;
            double p1 = a * cV1X - b * cV1Y;
            double min;
            double max;
            if (p0 < p1)
            {
                min = p0;
                max = p1;
            }
            else
            {
                min = p1;
                max = p0;
            }
            double r = fa * hx + fb * hy + triangleTestBuffer;
            return !(min > r || max < -r);
        }

        #endregion Tri-Voxel Intersection Tests

        #region Voxel-Triangle Intersection Tests

        /// <summary>
        /// Determines whether the voxel intersects the specified triangle.
        /// </summary>
        /// <param name="tri">The triangle to test.</param>
        /// <param name="useAccurateVoxelBoxIntersection">
        /// If set to <c>true</c> [use accurate voxel box intersection]
        /// </param>
        /// <returns>
        ///   <c>true</c> if the bounding box of the voxel overlaps the bounding box of the specified triangle; otherwise, <c>false</c>.
        /// </returns>
        internal bool VoxelTriangleIntersection(InsightTriangle tri, Point3F minPoint, Point3F maxPoint, bool useAccurateVoxelBoxIntersection = false)
        {
            // The accurate path runs the full separating axis test against this voxel's own
            // MinPoint and MaxPoint, not the corners passed in.
            if (useAccurateVoxelBoxIntersection)
            {
                return TriangleOverlap(tri);
            }
            else
            {
                // Bounding box check only: not definitive, but much faster
                if (tri.GetMinBound(0) > maxPoint.X || tri.GetMaxBound(0) < minPoint.X)
                {
                    return false;
                }
                else if (tri.GetMinBound(1) > maxPoint.Y || tri.GetMaxBound(1) < minPoint.Y)
                {
                    return false;
                }
                else if (tri.GetMinBound(2) > maxPoint.Z || tri.GetMaxBound(2) < minPoint.Z)
                {
                    return false;
                }
                return true;
            }
        }

        internal bool VoxelTriangleIntersection(InsightTriangle tri, bool useAccurateVoxelBoxIntersection = false)
        {
            // Uses this voxel's own corners for the bounding box check.
            return VoxelTriangleIntersection(tri, MinPoint, MaxPoint, useAccurateVoxelBoxIntersection);
        }

        internal bool TriangleOverlap(InsightTriangle t)
        {
            (Point3D p1, Point3D p2, Point3D p3) = t.GetPoints();
            // Splits the triangle into its three points for the point overload.
            return TriangleOverlap(p1, p2, p3);
        }

        /// <summary>
        /// Determines whether the voxel intersects any of the given triangles
        /// </summary>
        /// <param name="V0">Triangle vertex #1.</param>
        /// <param name="V1">Triangle vertex #2.</param>
        /// <param name="V2">Triangle vertex #3.</param>
        /// <returns>True if Voxel intersects triangle</returns>
        internal virtual bool TriangleOverlap(Point3D V0, Point3D V1, Point3D V2)
        {
            (double x, double y, double z) = GetCenterPoint();
            // The vertices are shifted so the voxel centre is the origin, which is the frame
            // CalculateTriangleOverlap expects.
            return CalculateTriangleOverlap(V0.X - x, V0.Y - y, V0.Z - z, V1.X - x, V1.Y - y, V1.Z - z, V2.X - x, V2.Y - y, V2.Z - z);
        }

        internal bool TriangleOverlap(Point3D V0, Point3D V1, Point3D V2, double angleFromX)
        {
            // Rotates the vertices by -angleFromX about z (x' = x cos + y sin, y' = -x sin + y
            // cos) into the voxel frame, the inverse of the display rotation. At 90 degrees the
            // point (1, 0) becomes (0, -1).
            var rot = Common.Utilities.deg2rad(angleFromX);
            var cos = Math.Cos(rot);
            var sin = Math.Sin(rot);
            (double x, double y, double z) = GetCenterPoint();
            double v0x = V0.X * cos + V0.Y * sin - x;
            double v0y = -V0.X * sin + V0.Y * cos - y;
            double v0z = V0.Z - z;
            double v1x = V1.X * cos + V1.Y * sin - x;
            double v1y = -V1.X * sin + V1.Y * cos - y;
            double v1z = V1.Z - z;
            double v2x = V2.X * cos + V2.Y * sin - x;
            double v2y = -V2.X * sin + V2.Y * cos - y;
            double v2z = V2.Z - z;
            return CalculateTriangleOverlap(v0x, v0y, v0z, v1x, v1y, v1z, v2x, v2y, v2z);
        }

        /// <summary>
        /// Expects vertices relative to the voxel centre and tests up to thirteen axes: nine
        /// edge-axis cross products, the three coordinate axes and the triangle normal. The first
        /// axis that separates the shapes returns false; true means none did, widened by the
        /// buffer.
        /// </summary>
        protected bool CalculateTriangleOverlap(double cV0X, double cV0Y, double cV0Z, double cV1X, double cV1Y, double cV1Z, double cV2X, double cV2Y, double cV2Z)
        {
            // Separating axis test of a triangle (relative to the voxel center) against the voxel box
            #region Step_1
            double Ex1 = cV1X - cV0X;
            double Ey1 = cV1Y - cV0Y; // pV1 - pV0
            double Ez1 = cV1Z - cV0Z;
            double Ex2 = cV2X - cV1X;
            double Ey2 = cV2Y - cV1Y; // pV2 - pV1
            double Ez2 = cV2Z - cV1Z;
            double Ex3 = cV0X - cV2X;
            double Ey3 = cV0Y - cV2Y; // pV0 - pV2
            double Ez3 = cV0Z - cV2Z;

            (double x, double y, double z) = GetHalfSize();
            // Half extents of this voxel; the box is [-hx, hx] x [-hy, hy] x [-hz, hz] in this
            // frame.
            double hx = x;
            double hy = y;
            double hz = z; // pBoundary
            #endregion Step_1

            #region Step_2 and 3

            // axis tests
            double fex = Ex1 < 0 ? -Ex1 : Ex1;
            double fey = Ey1 < 0 ? -Ey1 : Ey1;
            double fez = Ez1 < 0 ? -Ez1 : Ez1; // fe0 = absolute value of Ex1, Ey1, Ez1
            // Each edge gets three tests, against its cross products with the x, y and z axes;
            // every call passes one vertex of the edge plus the opposite vertex, because both ends
            // of the edge project to the same value.
            if (!AXISTEST_X01(Ez1, Ey1, fez, fey, cV0Y, cV0Z, cV2Y, cV2Z, hy, hz))
            {
                return false;
            }

            if (!AXISTEST_Y02(Ez1, Ex1, fez, fex, cV0X, cV0Z, cV2X, cV2Z, hx, hz))
            {
                return false;
            }
            if (!AXISTEST_Z12(Ey1, Ex1, fey, fex, cV1X, cV1Y, cV2X, cV2Y, hx, hy))
            {
                return false;
            }
            fex = Ex2 < 0 ? -Ex2 : Ex2;
            fey = Ey2 < 0 ? -Ey2 : Ey2;
            fez = Ez2 < 0 ? -Ez2 : Ez2; // do same, edge 2
            if (!AXISTEST_X01(Ez2, Ey2, fez, fey, cV0Y, cV0Z, cV2Y, cV2Z, hy, hz))
            {
                return false;
            }

            if (!AXISTEST_Y02(Ez2, Ex2, fez, fex, cV0X, cV0Z, cV2X, cV2Z, hx, hz))
            {
                return false;
            }

            if (!AXISTEST_Z0(Ey2, Ex2, fey, fex, cV0X, cV0Y, cV1X, cV1Y, hx, hy))
            {
                return false;
            }

            fex = Ex3 < 0 ? -Ex3 : Ex3;
            fey = Ey3 < 0 ? -Ey3 : Ey3;
            fez = Ez3 < 0 ? -Ez3 : Ez3; // and edge 3
            if (!AXISTEST_X2(Ez3, Ey3, fez, fey, cV0Y, cV0Z, cV1Y, cV1Z, hy, hz))
            {
                return false;
            }

            if (!AXISTEST_Y1(Ez3, Ex3, fez, fex, cV0X, cV0Z, cV1X, cV1Z, hx, hz))
            {
                return false;
            }

            if (!AXISTEST_Z12(Ey3, Ex3, fey, fex, cV1X, cV1Y, cV2X, cV2Y, hx, hy))
            {
                return false;
            }
            #endregion Axis tests || Step_2 and 3

            #region Step_4
            // find min, max of the triangle etc.
            double vMin = Common.Utilities.Min3(cV0X, cV1X, cV2X);
            double vMax = Common.Utilities.Max3(cV0X, cV1X, cV2X);
            // Example: hx = 1 and triangle x values 1.2, 1.5, 3 give vMin = 1.2 > 1.0001, so the
            // triangle lies wholly beyond the box's +x face.
            if (vMin > hx + triangleTestBuffer || vMax < -hx - triangleTestBuffer)
            {
                return false;
            }
            vMin = Common.Utilities.Min3(cV0Y, cV1Y, cV2Y);
            vMax = Common.Utilities.Max3(cV0Y, cV1Y, cV2Y);
            if (vMin > hy + triangleTestBuffer || vMax < -hy - triangleTestBuffer)
            {
                return false;
            }
            vMin = Common.Utilities.Min3(cV0Z, cV1Z, cV2Z);
            vMax = Common.Utilities.Max3(cV0Z, cV1Z, cV2Z);
            if (vMin > hz + triangleTestBuffer || vMax < -hz - triangleTestBuffer)
            {
                return false;
            }
            #endregion Step_4

            #region Step_5
            // UseSeparatingAxis theorem test for triangle plane with boXVoxel
            double Nx = Ey1 * Ez2 - Ez1 * Ey2;
            double Ny = Ez1 * Ex2 - Ex1 * Ez2;
            double Nz = Ex1 * Ey2 - Ey1 * Ex2;
            // The normal E1 x E2 is not normalised, so the buffer in planeBoxOverlap is compared
            // with a dot product scaled by the normal's length.
            if (!planeBoxOverlap(Nx, Ny, Nz, cV0X, cV0Y, cV0Z, hx, hy, hz))
            {
                return false;
            }
            #endregion Step_5
            return true;
        }

        /// <summary>
        /// Determines whether the voxel intersects the provided plane generally used for cross sections
        /// </summary>
        /// <param name="p">a plane object</param>
        /// <returns>
        ///   <c>true</c> if [voxel plane intersection] [the specified x]; otherwise, <c>false</c>.
        /// </returns>
        internal virtual bool PlaneIntersection(Plane p)
        {
            (double x, double y, double z) = GetCenterPoint();
            // Quick reject: if the centre lies farther from the plane than the half diagonal, a
            // sphere around the box misses the plane. Comparing squares avoids the square root.
            double planePointDistance = Common.Utilities.DistanceFromPlaneToPoint(p, x, y, z);
            (x, y, z) = GetHalfSize();

            if (planePointDistance * planePointDistance > x * x + y * y + z * z)
            {
                return false;
            }
            int i;
            (x, y, z) = GetFullSize();
            // The corner loop needs DistanceFromPlaneToPoint to be signed: a corner whose distance
            // has the opposite sign to the centre's, or is zero, puts the plane inside the box.
            for (i = 0; i < 8; i++)
            {
                // Corner coordinates come from MinPoint plus the 0/1 offsets in the StandardMap
                // tables times the full size.
                double px = MinPoint.X + StandardMapI[i] * x;
                double py = MinPoint.Y + StandardMapJ[i] * y;
                double pz = MinPoint.Z + StandardMapK[i] * z;
                double vertexDist = Common.Utilities.DistanceFromPlaneToPoint(p, px, py, pz);
                // A centre exactly on the plane gives a zero product at the first corner, so it
                // counts as cut. Example: box [0,2]^3 and plane z = 2.5, every corner lies on the
                // centre's side, so false.
                if (vertexDist * planePointDistance <= 0) { return true; }
            }
            return false; // does not hit any
        }

        internal void GetVoxelsCutByPlaneRecursive(Plane p, List<V> voxels, int maxLevel)
        {
            // Descends only while the plane cuts the voxel, and adds the voxel where descent
            // stops, at maxLevel or at a voxel without children.
            if (PlaneIntersection(p))
            {
                if (Level.NumLevel < maxLevel && Children != null && Children.Length != 0)
                {
                    foreach (V v in Children)
                    {
                        if (v != null)
                        {
                            v.GetVoxelsCutByPlaneRecursive(p, voxels, maxLevel);
                        }
                    }
                }
                else
                {
                    voxels.Add(ThisVoxel);
                }
            }
        }
        #endregion Voxel-Triangle Intersection Tests

        #region Base

        public override string ToString()
        {
            // A voxel that has not been through ConstructVoxel and has no Level prints this
            // instead of a level number.
            if (Level == null)
            {
                return "No Level Assignment";
            }
            return "Level " + Level.NumLevel;
        }

        #endregion Base

    }
}
