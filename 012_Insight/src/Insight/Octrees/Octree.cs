/*
 * Builds and queries a generic octree whose levels each keep a flat list of voxels. Create copies
 * the bounds into Settings and seeds level 0 with the preassigned root Voxel. It then lets the
 * subclass set up level zero and keeps dividing the newest level into a fresh one until MaxLevel
 * or LevelDivideCondition stops it, building connectivity on each parent once its children exist.
 * Counting, listing and per-voxel actions walk the Levels lists, while point location and plane
 * cuts descend from the root. Ray traversal finds a starting voxel and then steps from face to
 * face in parametric t, where t from 0 to 1 spans p0 to p0 + d unless the ray is infinite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Maths;
using Insight.ViewModels;
using ValueTuple = System.ValueTuple;
using Point3F = Insight.Maths.Point3F;

namespace Insight.Octrees
{
    /// <summary>
    /// V is the voxel, F the face, C the element type of each voxel's ContainedObjects list, and O
    /// the concrete octree; a subclass must pass itself as O, because levels are built with `this
    /// as O`.
    /// </summary>
    public abstract class Octree<V, F, C, O> 
        where V : BaseVoxel<V,F,C,O>, new()
        where F : BaseVoxelFace<F, V, C, O>, new()
        where O : Octree<V, F, C, O>, new()
    {
    
        
        // Properties
        internal V Voxel { get; set; }
        /// <summary>
        /// Total voxel count over all levels; it is refreshed only by UpdateNumVoxels and zeroed by
        /// Clear, so it goes stale if voxels are added or removed in between.
        /// </summary>
        internal int NumVoxels { get; set; }
        /// <summary>
        /// Virtual so a subclass can supply its own settings object; Create writes the bounds into
        /// whatever object this getter returns.
        /// </summary>
        internal virtual OctreeSettings Settings
        {
            get { return settings; }
            set { settings = value;}
        }

        private OctreeSettings settings = new OctreeSettings();

        /// <summary>
        /// Index equals depth: Create appends each level right after dividing its predecessor, so
        /// Levels[i] is level i.
        /// </summary>
        public List<Level<V, F, C, O>> Levels { get; set; }
    
    
        /// <summary>
        /// Optional gate tested before each division; returning false for Levels[i] ends Create
        /// with i as the deepest level, and null means divide all the way to Settings.MaxLevel.
        /// </summary>
        internal Func<Level<V,F,C,O>,bool> LevelDivideCondition { get; set; }

         


        // Methods
        internal virtual void Create(Point3D minPoint, Point3D maxPoint, bool inParallel = true) 
        {
            // Fresh Point3D objects are made so that later changes to the caller's points do not
            // move the octree bounds.
            Settings.MaxPoint = new Point3D(maxPoint.X,maxPoint.Y,maxPoint.Z);
            Settings.MinPoint = new Point3D(minPoint.X, minPoint.Y, minPoint.Z);
            
            // Capacity MaxLevel + 1 covers level 0 plus at most MaxLevel divisions; level 0 is
            // sized to the whole box, MaxPoint minus MinPoint.
            Levels = new List<Level<V, F, C, O>>(Settings.MaxLevel+1) {new Level<V, F, C, O>(0, Insight.Maths.Vector3F.Subtract(Settings.MaxPoint, Settings.MinPoint), this as O) };

            // The root Voxel must be assigned before Create; it becomes the only voxel of level 0
            // and is linked back to that level before CreateLevelZero runs.
            Levels[0].Voxels.Add(Voxel);
            Voxel.Level = Levels[0];
            
            CreateLevelZero();

            // Each pass divides level i into level i + 1; with MaxLevel 3 and no stopping
            // condition, levels 1, 2 and 3 are made, four entries in all.
            for (var i = 0; i < Settings.MaxLevel; i++)
            {
                if (LevelDivideCondition != null && !LevelDivideCondition(Levels[i]))
                    break;

                // The new level takes its step size from the parent level's StandardStep.
                var newLevel = new Level<V, F, C, O>(i + 1, Levels[i].StandardStep, this as O);
                Levels[i].Divide(newLevel, inParallel);
                
                newLevel.CreateVoxelList();
                Levels.Add(newLevel);

                // Connectivity for level i is built only after its children sit in the new level,
                // so the deepest level created is never passed to BuildConnectivity by this loop.
                Levels[i].BuildConnectivity();
            }

            // The base version only recounts voxels; overrides can add further work once all
            // levels exist.
            FinalizeOctreeCreation();
        }


        internal abstract void CreateLevelZero();

        internal abstract void Transform(Transformation xform);

        /// <summary>
        /// Chooses per-axis split counts that keep sub-cells near cubic: each axis gets its full
        /// size divided by the smallest half-size, rounded, with at least 2, and no axis may exceed
        /// three times the smallest count. For half-sizes (5, 2, 1): minH is 1, the raw counts are
        /// 10, 4 and 2, the cap is 2 × 3 = 6, and the result is (6, 4, 2).
        /// </summary>
        internal virtual ValueTuple<int, int, int> SetLevel0Children(Level<V,F,C,O> level)
        {
            // The 1e-10 floor keeps a flat box with a zero half-size from causing a division by
            // zero.
            float minH = Math.Max(Insight.Common.Utilities.Min3(level.StandardHalfSize.X, level.StandardHalfSize.Y, level.StandardHalfSize.Z), 1e-10f);

            int numSubVoxelsX = (int)Math.Round(Math.Max((2.0 * (level.StandardHalfSize.X)) / minH, 2.0));
            int numSubVoxelsY = (int)Math.Round(Math.Max((2.0 * (level.StandardHalfSize.Y)) / minH, 2.0));
            int numSubVoxelsZ = (int)Math.Round(Math.Max((2.0 * (level.StandardHalfSize.Z)) / minH, 2.0));

            int maxSubVoxels = Insight.Common.Utilities.Min3(numSubVoxelsX, numSubVoxelsY, numSubVoxelsZ) * 3;

            var cappedNumSubVoxelsX = Math.Min(numSubVoxelsX, maxSubVoxels);
            numSubVoxelsY = Math.Min(numSubVoxelsY, maxSubVoxels);
            numSubVoxelsZ = Math.Min(numSubVoxelsZ, maxSubVoxels);


            return new ValueTuple<int, int, int>(cappedNumSubVoxelsX, numSubVoxelsY, numSubVoxelsZ);
        }

        internal void UpdateNumVoxels()
        {
            NumVoxels = Levels.Sum(level => level.Voxels.Count);
        }

        /// <summary>
        /// Counts leaves, meaning voxels with no Children, on every level; the value is computed on
        /// each call and is not stored.
        /// </summary>
        internal int GetNumVoxelsUndivided()
        {
            return Levels.Sum(level => level.Voxels.Count(v=>v.Children == null));
        }

        internal List<V> GetAllVoxels() => GetAllVoxels(Settings.MaxLevel);


        /// <summary>
        /// maxLevel is clamped to the levels that exist, so asking for 10 with three levels returns
        /// the voxels of levels 0, 1 and 2, in level order.
        /// </summary>
        internal List<V> GetAllVoxels(int maxLevel)
        {
            maxLevel = Insight.Common.Utilities.Limit(maxLevel, 0, Levels.Count - 1);
            return Levels.GetRange(0, maxLevel + 1).SelectMany(lvl => lvl.Voxels).ToList();
         
        }

        internal List<V> GetUndividedVoxels() => GetUndividedVoxels(Settings.MaxLevel);


        /// <summary>
        /// Same clamping as GetAllVoxels, but only voxels with null Children are kept, giving the
        /// leaves down to maxLevel.
        /// </summary>
        internal List<V> GetUndividedVoxels(int maxLevel)
        {
            maxLevel = Insight.Common.Utilities.Limit(maxLevel, 0, Levels.Count - 1);
            
            return Levels.GetRange(0, maxLevel+1).SelectMany(lvl => lvl.Voxels.Where(v => v.Children == null)).ToList();
        }

        internal void ForAllVoxels(Action<V> func, bool parallel = false) => ForAllVoxels(func, Settings.MaxLevel, parallel);

        /// <summary>
        /// Levels run one after another; within one level the parallel mode calls action
        /// concurrently, so action must tolerate that, and empty levels always take the sequential
        /// path.
        /// </summary>
        internal void ForAllVoxels(Action<V> action, int maxLevel, bool parallel = false)
        {
            maxLevel = Insight.Common.Utilities.Limit(maxLevel, 0, Levels.Count-1);

            for (int i = 0; i <= maxLevel; i++)
            {
                if (parallel && Levels[i].Voxels.Count > 0)
                    Parallel.ForEach(Levels[i].Voxels, (v) => action(v));
                else
                    Levels[i].Voxels.ForEach((v) => action(v));
            }
        }

        internal void ForAllUndividedVoxels(Action<V> func, bool parallel = false) => ForAllUndividedVoxels(func, Settings.MaxLevel, parallel);

        /// <summary>
        /// The parallel path filters out divided voxels before scheduling, while the sequential
        /// path tests Children inside the lambda; both call action only for leaves.
        /// </summary>
        internal void ForAllUndividedVoxels(Action<V> action, int maxLevel, bool parallel = false)
        {
            maxLevel = Insight.Common.Utilities.Limit(maxLevel, 0, Levels.Count - 1);

            for (int i = 0; i <= maxLevel; i++)
            {
                if (parallel && Levels[i].Voxels.Count > 0)
                    Parallel.ForEach(Levels[i].Voxels.Where(v => v.Children == null), (v) => action(v));
                else
                    Levels[i].Voxels.ForEach((v) =>
                    {
                        if (v.Children == null)
                            action(v);
                    });
            }
        }


        /// <summary>
        /// Reaches voxels only down to Settings.MaxLevel, through the clamped ForAllVoxels.
        /// </summary>
        internal void SetAllVoxelFlags(bool flag)
        {
            ForAllVoxels(v => v.Flag = flag);
        }

        /// <summary>
        /// Each voxel is cleared first, then every level's list is replaced with an empty one
        /// before Levels itself is dropped, so code still holding an old Level sees no voxels. The
        /// root Voxel property is left as it is.
        /// </summary>
        internal virtual void Clear()
        {
            ForAllVoxels(v => v.Clear());

            
            foreach (Level<V, F, C, O> level in Levels)
            {
                level.Voxels = new List<V>();
            }

            Levels = new List<Level<V, F, C, O>>();
            NumVoxels = 0;
        }


        internal virtual void DivideLevel(Level<V,F,C,O> currentLevel, Level<V,F,C,O> newLevel, bool inParallel = true)
        {
            // With inParallel false, MaxDegreeOfParallelism 1 runs the same loop on one thread;
            // otherwise the shared ProjectOptions.parallelOptions are used.
            var levelOption = !inParallel ? new ParallelOptions() { MaxDegreeOfParallelism = 1 } : ProjectOptions.parallelOptions;

            // Divide is called for each voxel that passes DivideCondition, possibly concurrently,
            // with all calls sharing the same newLevel.
            Parallel.ForEach(currentLevel.Voxels, levelOption, v =>
            {
                // Check if maximum resolution
                if (v.DivideCondition())
                    v.Divide(newLevel);
            });
        }


        internal virtual void FinalizeOctreeCreation()
        {
            UpdateNumVoxels();
        }

        /// <summary>
        /// The descent starts at the root and is limited to Settings.MaxLevel; matching voxels are
        /// gathered into the list passed down.
        /// </summary>
        internal List<V> GetVoxelsCutByPlane(Plane p)
        {
            var voxelList = new List<V>();
            Voxel.GetVoxelsCutByPlaneRecursive(p, voxelList, Settings.MaxLevel);
            return voxelList;
        }

        /// <summary>
        /// Leaves lose their lists, so they become null, while divided voxels keep theirs unless
        /// reset is set. With reset, every voxel down to MaxLevel, leaves included, gets a new
        /// empty list.
        /// </summary>
        internal void RemoveContainedObjects(bool reset = false)
        {
            ForAllUndividedVoxels(v => v.ContainedObjects = null);

            if (reset)
                ForAllVoxels(v => v.ContainedObjects = new List<C>());
        }


        /// <summary>
        /// The descent starts at the root, and maxLevel caps how deep it goes; the default is 1000.
        /// </summary>
        internal V GetContainingVoxel(Point3D p, int maxLevel = 1000)
        {
            return Voxel.SearchDown(p, maxLevel);
        }

        internal V GetContainingVoxel(Point3F p, int maxLevel = 1000)
        {
            return GetContainingVoxel(p.X, p.Y, p.Z, maxLevel);
        }
    
    
        internal V GetContainingVoxel(float x, float y, float z, int maxLevel = 1000)
        {
            return Voxel.SearchDown(x, y, z, maxLevel);
        }

        internal V FindStartingVoxel(Point3D p0, Vector3D d, out double t, bool infiniteRay = false, int maxLevel = 1000)
        {
            return FindStartingVoxel(p0.X, p0.Y, p0.Z, d.X, d.Y, d.Z, out t, infiniteRay, maxLevel);
        }

        internal V FindStartingVoxel(ValueTuple<double, double, double> p0, ValueTuple<double, double, double> d, out double t, bool infiniteRay = false, int maxLevel = 1000)
        {
            return FindStartingVoxel(p0.Item1, p0.Item2, p0.Item3, d.Item1, d.Item2, d.Item3, out t, infiniteRay, maxLevel);
        }

        /// <summary>
        /// If the point lies in the tree, that voxel is returned with t = 0. Otherwise the ray is
        /// intersected with the root box and sampled just past the entry point. For a segment, an
        /// entry t outside [0, 1] yields null.
        /// </summary>
        internal V FindStartingVoxel(double x, double y, double z, double dx, double dy, double dz, out double t, bool infiniteRay = false, int maxLevel = 1000)
        {
            t = 0;
            V v = Voxel.SearchDown(x, y, z, maxLevel );
            if (v == null)
            {
                Voxel.IntersectsRay(x, y, z, dx, dy, dz, out var t0, out _);
                // The 1e-10 nudge moves the sample just inside the box. Example: p0.x = -5, dx =
                // 10 and a box from 0 to 1 give t0 = 0.5, so the sample lands at x ≈ 1e-9 instead
                // of exactly on the face.
                t = t0 + 1e-10;

                if (!infiniteRay)
                {
                    if (t < 0.0 || t > 1.0)
                    {
                        return null;
                    }
                }

                v = Voxel.SearchDown(x + t * dx, y + t * dy, z + t * dz, maxLevel );
            }

            return v;
        }


        /// <summary>
        /// Finds the direct child of the root by arithmetic instead of a search, and needs the root
        /// to be divided. Each coordinate becomes a fraction q of the level-0 size, is scaled by
        /// the cell count on that axis and is floored; the cells are indexed x-first as i + j·ni +
        /// k·ninj.
        /// </summary>
        internal virtual V GetLevel1ContainingVoxel(double x, double y, double z)
        {
            if (Voxel == null || Voxel.Children == null)
            {
                return null;
            }

            double ksi = 0.9999999999;


            double qi = (x - Voxel.MinPoint.X) / Levels[0].StandardFullSize.X;
            double qj = (y - Voxel.MinPoint.Y) / Levels[0].StandardFullSize.Y;
            double qk = (z - Voxel.MinPoint.Z) / Levels[0].StandardFullSize.Z;

            // A point on the max face gives q = 1, which would index one past the last cell;
            // replacing it with ksi maps it into the last cell. For example, ni = 4 gives
            // floor(0.9999999999 × 4) = 3.
            if (qi >= 1.0)
                qi = ksi;
            if (qj >= 1.0)
                qj = ksi;
            if (qk >= 1.0)
                qk = ksi;

            double i = System.Math.Floor(qi * Levels[0].ni);
            double j = System.Math.Floor(qj * Levels[0].nj);
            double k = System.Math.Floor(qk * Levels[0].nk);



            return Voxel.Children[(int)(i + j * Levels[0].ni + k * Levels[0].ninj)];
        }

     

        

        internal List<V> GetTraversedVoxels(Point3D p0, Point3D p1)
        {
            // The end point becomes the direction p1 − p0, so t = 1 lands exactly on p1.
            return GetTraversedVoxels(p0, Vector3D.Subtract(p1,p0));
        }

        /// <summary>
        /// The result starts with the starting voxel, followed by at most numLimit further voxels.
        /// maxLevel is raised to at least 1 before the search.
        /// </summary>
        internal List<V> GetTraversedVoxels(Point3D p0, Vector3D d, int numLimit = 1000, bool infiniteRay = false, int maxLevel = 1000)
        {
            var voxels = new List<V>();
            if (maxLevel < 1) maxLevel = 1;

            V startingVoxel = FindStartingVoxel(p0, d, out var t, infiniteRay, maxLevel: maxLevel);
            
            if (startingVoxel == null)
            {
                return voxels;
            }
                
            voxels.Add(startingVoxel);

            voxels.AddRange(IncrementTraversal(ref startingVoxel, ref t, p0, d, ref numLimit, infiniteRay, maxLevel));

            return voxels;
        }


        /// <summary>
        /// Advances currentVoxel and currentT by one cell, in segment mode and without an exit t;
        /// the list of voxels passed is discarded.
        /// </summary>
        internal void IncrementTraversalByOne(ref V currentVoxel, ref double currentT, Point3D p0, Vector3D d, int maxLevel = 1000)
        {
            var numLimit = 1;
            IncrementTraversal(ref currentVoxel, ref currentT, p0, d, ref numLimit, false, maxLevel: maxLevel);
        }

        internal void IncrementTraversalByOne(ref V currentVoxel, ref double currentT, ref double exitT, Point3D p0, Vector3D d, bool infiniteRay = false, int maxLevel = 1000)
        {
            IncrementTraversalByOne(ref currentVoxel, ref currentT, ref exitT, p0.X, p0.Y, p0.Z, d.X, d.Y, d.Z, infiniteRay, maxLevel);
        }

        internal void IncrementTraversalByOne(ref V currentVoxel, ref double currentT, ref double exitT, ValueTuple<double, double, double> p0, ValueTuple<double, double, double> d, bool infiniteRay = false, int maxLevel = 1000)
        {
            IncrementTraversalByOne(ref currentVoxel, ref currentT, ref exitT, p0.Item1, p0.Item2, p0.Item3, d.Item1, d.Item2, d.Item3, infiniteRay, maxLevel);
        }

        /// <summary>
        /// Single-step version that works on raw doubles: it moves currentT to where the ray leaves
        /// currentVoxel and picks the neighbour across that face. It then sets exitT to where the
        /// ray leaves that neighbour, or to currentT if there is none. Zero direction components
        /// get a reciprocal of 1e10 so nothing divides by zero.
        /// </summary>
        internal void IncrementTraversalByOne(ref V currentVoxel, ref double currentT, ref double exitT, double x, double y, double z, double dx, double dy, double dz, bool infiniteRay = false, int maxLevel = 1000)
        {
            double idx = (dx != 0) ? 1 / dx : 1E+10;
            double idy = (dy != 0) ? 1 / dy : 1E+10;
            double idz = (dz != 0) ? 1 / dz : 1E+10;

            double increment;
            double step;

            bool dxzero = dx == 0;
            bool dyzero = dy == 0;
            bool dzzero = dz == 0;


            bool dxdyzero = dxzero && dyzero;
            bool dxdzzero = dxzero && dzzero;
            bool dydzzero = dyzero && dzzero;


            int p;


            // At most one component is non-zero here, so only axis a moves. Face codes follow the
            // rule that odd means the max side and even the min side: x gives 1 and 0, y gives 3
            // and 2, z gives 5 and 4.
            if (dxdyzero || dxdzzero || dydzzero)
            {
                int a, b, c;
                if (dydzzero)
                {
                    a = 0;
                    c = 0;
                    b = 1;
                    increment = idx;
                }
                else if (dxdzzero)
                {
                    a = 1;
                    c = 2;
                    b = 3;
                    increment = idy;
                }
                else
                {
                    a = 2;
                    c = 4;
                    b = 5;
                    increment = idz;
                }
              

                if (a == 0)
                {
                    // Distance to the far face along the axis times the reciprocal gives the t
                    // step. Example: x = 0, currentT = 0, dx = 2 and a voxel max x of 0.5 give a
                    // step of 0.25.
                    step = (increment > 0) ? (currentVoxel.MaxPoint[a] - (x + currentT * dx)) * increment : (currentVoxel.MinPoint[a] - (x + currentT * dx)) * increment;
                }
                else if (a == 1)
                {
                    step = (increment > 0) ? (currentVoxel.MaxPoint[a] - (y + currentT * dy)) * increment : (currentVoxel.MinPoint[a] - (y + currentT * dy)) * increment;
                }
                else
                {
                    step = (increment > 0) ? (currentVoxel.MaxPoint[a] - (z + currentT * dz)) * increment : (currentVoxel.MinPoint[a] - (z + currentT * dz)) * increment;
                }

                currentT += step;
                p = (increment > 0) ? b : c;

                double hx = x + currentT * dx;
                double hy = y + currentT * dy;
                double hz = z + currentT * dz;

                // Once the segment end is reached, the traversal stops and no neighbour is looked
                // up.
                if (!infiniteRay && currentT >= 1)
                {
                    currentVoxel = null;
                }
                else
                {
                    currentVoxel = currentVoxel.FindNextVoxel(hx, hy, hz, p, maxLevel);
                }

                // The exit t of the new voxel is measured along the same single axis; with no
                // voxel the step is 0, so exitT equals currentT.
                if (currentVoxel != null)
                {
                    if (a == 0)
                    {
                        step = (increment > 0) ? (currentVoxel.MaxPoint[a] - (x + currentT * dx)) * increment : (currentVoxel.MinPoint[a] - (x + currentT * dx)) * increment;
                    }
                    else if (a == 1)
                    {
                        step = (increment > 0) ? (currentVoxel.MaxPoint[a] - (y + currentT * dy)) * increment : (currentVoxel.MinPoint[a] - (y + currentT * dy)) * increment;
                    }
                    else
                    {
                        step = (increment > 0) ? (currentVoxel.MaxPoint[a] - (z + currentT * dz)) * increment : (currentVoxel.MinPoint[a] - (z + currentT * dz)) * increment;
                    }
                }
                else
                {
                    step = 0;
                }

                exitT = currentT + step;
                return;
            }

            // General case: the t needed to reach each axis's exit plane is computed from the
            // current point, and the smallest one wins. Ties favour x, then y, because x is tested
            // with <= and y with <. For tx = 0.3, ty = 0.3 and tz = 0.5, the ray leaves through an
            // x face.
            double vx = x + currentT * dx;
            double vy = y + currentT * dy;
            double vz = z + currentT * dz;


            Point3F orig = currentVoxel.MinPoint;
            Point3F max = currentVoxel.MaxPoint;
            double tx = (idx > 0) ? (max.X - vx) * idx : (orig.X - vx) * idx;
            double ty = (idy > 0) ? (max.Y - vy) * idy : (orig.Y - vy) * idy;
            double tz = (idz > 0) ? (max.Z - vz) * idz : (orig.Z - vz) * idz;


            if (!dxzero && (dyzero || tx <= ty) && (dzzero || tx <= tz))
            {
                currentT += tx;
                p = (idx > 0) ? 1 : 0;
            }
            else if (!dyzero && (dxzero || ty < tx) && (dzzero || ty < tz))
            {
                currentT += ty;
                p = (idy > 0) ? 3 : 2;
            }
            else
            {
                currentT += tz;
                p = (idz > 0) ? 5 : 4;
            }

            vx = x + currentT * dx;
            vy = y + currentT * dy;
            vz = z + currentT * dz;

            if (!infiniteRay && currentT >= 1)
            {
                currentVoxel = null;
            }
            else
            {
                // p tells FindNextVoxel which face was crossed; the hit point lies on that face.
                currentVoxel = currentVoxel.FindNextVoxel(vx, vy, vz, p, maxLevel );
            }

            if (currentVoxel != null)
            {
                vx = x + currentT * dx;
                vy = y + currentT * dy;
                vz = z + currentT * dz;

                orig = currentVoxel.MinPoint;
                max = currentVoxel.MaxPoint;

                // The new voxel's per-axis exit distances are taken from the same entry point and
                // compared with strict < to set exitT.
                tx = (idx > 0) ? (max.X - vx) * idx : (orig.X - vx) * idx;
                ty = (idy > 0) ? (max.Y - vy) * idy : (orig.Y - vy) * idy;
                tz = (idz > 0) ? (max.Z - vz) * idz : (orig.Z - vz) * idz;

                if (!dxzero && (dyzero || tx < ty))
                {
                    if (dzzero || tx < tz)
                    {
                        exitT = currentT + tx;
                        return;
                    }
                }

                if (!dyzero && (dxzero || ty < tx))
                {
                    if (dzzero || ty < tz)
                    {
                        exitT = currentT + ty;
                        return;
                    }
                }

                exitT = currentT + tz;
                return;
            }

            exitT = currentT;
        }


        /// <summary>
        /// Single step through the list-based loop with calcExit left true, so exitT is updated for
        /// the voxel reached.
        /// </summary>
        internal void IncrementTraversalByOne(ref V currentVoxel, ref double currentT, ref double exitT, Point3D p0, Vector3D d)
        {
            int numLimit = 1;
            
            IncrementTraversal(ref currentVoxel, ref currentT, ref exitT, p0, d, ref numLimit);
        }

        internal List<V> IncrementTraversal(ref V currentVoxel, ref double currentT, Point3D p0, Vector3D d, ref int numLimit, bool infiniteRay = false, int maxLevel = 1000)
        {
            double exitT = 0;
            // calcExit is false, so the local exitT is never read back; only currentVoxel and
            // currentT move.
            return IncrementTraversal(ref currentVoxel, ref currentT, ref exitT, p0, d, ref numLimit, false, infiniteRay, maxLevel );
        }


        /// <summary>
        /// Repeats the face-to-face step, recording each voxel entered. It stops after numLimit
        /// voxels, when no neighbour is found, or once a segment reaches t = 1. currentVoxel and
        /// currentT are left at the last position so a later call can resume; numLimit is only
        /// read.
        /// </summary>
        internal List<V> IncrementTraversal(ref V currentVoxel, ref double currentT, ref double exitT, Point3D p0, Vector3D d, ref int numLimit, bool calcExit = true, bool infiniteRay = false, int maxLevel = 1000)
        {
            var voxels = new List<V>();


            double idx = (d.X != 0.0) ? 1 / d.X : 1E10;
            double idy = (d.Y != 0.0) ? 1 / d.Y : 1E10;
            double idz = (d.Z != 0.0) ? 1 / d.Z : 1E10;
            
            double tx = 0, ty = 0, tz = 0;
            double increment;
            double step;

            bool dxzero = d.X == 0.0;
            bool dyzero = d.Y == 0.0;
            bool dzzero = d.Z == 0.0;


            bool dxdyzero = dxzero && dyzero;
            bool dxdzzero = dxzero && dzzero;
            bool dydzzero = dyzero && dzzero;


            int cnt = 0;
            int p;

            Point3D pt = new Point3D(p0.X,p0.Y,p0.Z);
            while ((infiniteRay || currentT < 1) && cnt < numLimit)
            {
                if (dxdyzero || dxdzzero || dydzzero)
                {
                    int a, b, c;
                    if (dydzzero)
                    {
                        a = 0;
                        c = 0;
                        b = 1;
                        increment = idx;
                    }
                    else if (dxdzzero)
                    {
                        a = 1;
                        c = 2;
                        b = 3;
                        increment = idy;
                    }
                    else
                    {
                        a = 2;
                        c = 4;
                        b = 5;
                        increment = idz;
                    }

                    // The indexers select axis a on the points and the direction, and step is the
                    // t needed to reach the voxel's far side on that axis.
                    step = increment > 0 ? (currentVoxel.MaxPoint[a] - (p0[a] + currentT * d[a])) * increment : (currentVoxel.MinPoint[a] - (p0[a] + currentT * d[a])) * increment;

                    currentT += step;

                    p = (increment > 0) ? b : c;

                    pt.X = p0.X + currentT * d.X;
                    pt.Y = p0.Y + currentT * d.Y;
                    pt.Z = p0.Z + currentT * d.Z;

                    currentVoxel = currentVoxel.FindNextVoxel(pt, p, maxLevel );


                    if (calcExit && currentVoxel != null)
                    {
                        step = increment > 0 ? (currentVoxel.MaxPoint[a] - (p0[a] + currentT * d[a])) * increment : (currentVoxel.MinPoint[a] - (p0[a] + currentT * d[a])) * increment;

                        exitT = currentT + step;
                    }
                }
                else
                {
                    pt.X = p0.X + currentT * d.X;
                    pt.Y = p0.Y + currentT * d.Y;
                    pt.Z = p0.Z + currentT * d.Z;

                    // UpdateIncrement gets the current point and the reciprocals and supplies the
                    // per-axis t-distances tx, ty and tz that the tests below compare.
                    currentVoxel.UpdateIncrement(pt, ref tx, ref ty, ref tz, ref idx, ref idy, ref idz);

                    // Same tie rule as the single-step version: x is chosen on equality, then y.
                    if (!dxzero && (dyzero || tx <= ty) && (dzzero || tx <= tz))
                    {
                        currentT += tx;
                        p = (idx > 0) ? 1 : 0;
                    }
                    else if (!dyzero && (dxzero || ty < tx) && (dzzero || ty < tz))
                    {
                        currentT += ty;
                        p = (idy > 0) ? 3 : 2;
                    }
                    else
                    {
                        currentT += tz;
                        p = (idz > 0) ? 5 : 4;
                    }

                    pt.X = p0.X + currentT * d.X;
                    pt.Y = p0.Y + currentT * d.Y;
                    pt.Z = p0.Z + currentT * d.Z;


                    if (!infiniteRay && currentT >= 1)
                    {
                        currentVoxel = null;
                    }
                    else
                    {
                        currentVoxel = currentVoxel.FindNextVoxel(pt, p, maxLevel );
                    }

                    // exitT is recomputed from the entry point of the newly found voxel, and only
                    // when the caller asked for it.
                    if (calcExit && currentVoxel != null)
                    {
                        pt.X = p0.X + currentT * d.X;
                        pt.Y = p0.Y + currentT * d.Y;
                        pt.Z = p0.Z + currentT * d.Z;

                        currentVoxel.UpdateIncrement(pt, ref tx, ref ty, ref tz, ref idx, ref idy, ref idz);

                        if (!dxzero && (dyzero || tx < ty) && (dzzero || tx < tz))
                        {
                            exitT = currentT + tx;
                        }
                        else if (!dyzero && (dxzero || ty < tx) && (dzzero || ty < tz))
                        {
                            exitT = currentT + ty;
                        }
                        else
                        {
                            exitT = currentT + tz;
                        }
                    }
                }

                // A found voxel is recorded only while its entry t lies within the segment (at
                // most 1) or the ray is infinite; cnt counts only recorded voxels toward numLimit.
                if (currentVoxel == null)
                {
                    break;
                }
                else if (infiniteRay || currentT <= 1)
                {
                    voxels.Add(currentVoxel);
                    cnt++;
                }
            }


            return voxels;
        }


        /// <summary>
        /// Traverses up to 1000 voxels along the segment from P0 to P0 + D and merges the objects
        /// they hold.
        /// </summary>
        internal List<C> GetTraversedObjects(Point3D P0, Vector3D D, bool infiniteRay = false)
        {
            var voxels = GetTraversedVoxels(P0, D, 1000, false, 1000);
            return UniqueContainedObjects(voxels);
        }


        /// <summary>
        /// Capacity is preset to the total count; voxels with null lists are skipped. Distinct then
        /// keeps the first occurrence of each object, using C's default equality.
        /// </summary>
        internal virtual List<C> UniqueContainedObjects(List<V> voxels)
        {
            var objs = new List<C>(voxels.Sum(v => v.ContainedObjects?.Count ?? 0));
            foreach (var v in voxels)
            {
                if (v.ContainedObjects != null)
                {
                    objs.AddRange(v.ContainedObjects);
                }
            }

            return objs.Distinct().ToList();
        }

        /// <summary>
        /// Adds the traversed voxels and a blue line from P0 to P0 + D to the viewport's preview
        /// layer.
        /// </summary>
        public void HighlightTraversedVoxels(Point3D P0, Vector3D D, System.Drawing.Color color)
        {
            ShowVoxels(GetTraversedVoxels(P0, D, maxLevel: 1000), color);
            var traceRay = new Line(new Point3D(P0.X,P0.Y,P0.Z),P0 + D)
            { ColorMethod = colorMethodType.byLayer, Color = System.Drawing.Color.Blue, LineWeight = 2, LineWeightMethod = colorMethodType.byLayer };
            AppViewModel.Viewport.AddRemoveEntities(traceRay, AppViewModel.Viewport.PreviewLayer, true, true);
        }

        internal virtual void ShowVoxels(List<V> voxels, System.Drawing.Color color, bool wireFrame = true, float lineWidth = 1.0F)
        {
            var entities = GetVoxelEntities(voxels, color, wireFrame, lineWidth);
            AppViewModel.Viewport.AddRemoveEntities(entities, AppViewModel.Viewport.PreviewLayer, true, true);
        }

        /// <summary>
        /// Concatenates each voxel's generated entities in list order, and always passes true as
        /// the third argument of GenerateEntities.
        /// </summary>
        internal List<Entity> GetVoxelEntities(List<V> voxels, System.Drawing.Color color, bool wireFrame = true, float lineWidth = 1.0F)
        {
            var entities = new List<Entity>();


            foreach (var v in voxels)
            {
                entities.AddRange(v.GenerateEntities(color, wireFrame, true, lineWidth));
            }
            

            return entities;
        }

        /// <summary>
        /// Wraps the single voxel in a one-item list and reuses the list overload.
        /// </summary>
        internal List<Entity> GetVoxelEntities(V voxel, System.Drawing.Color color, bool wireFrame = true, float lineWidth = 1.0F)
        {
            return GetVoxelEntities(new List<V>(1){voxel}, color, wireFrame, lineWidth);
        }
    }
}
