/*
 * A composite porous region that acts as the union of its member regions. Its porosity is the
 * members' mean and its area porosity the vector average. Containment, pick points and Expand
 * delegate to the members. The boundary is one merged mesh built by UpdateBoundary, which must be
 * rerun after the Regions list changes, since the setter does not rebuild it.
 */
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;

namespace Insight.CFD
{
	[Serializable, DisplayName("Porous Region Group")]
	public class PorousRegionGroup : PorousRegion, INotifyPropertyChanged
	{
		#region Properties
		[Editor(typeof(AnalysisObjectListEditor), typeof(AnalysisObjectListEditor))]
		[ReadOnly(true), Category("Solution"), DisplayName("Regions")]
		public List<PorousRegion> Regions
		{
			get { return regions; }
			// Assigning a new list leaves Boundary stale until UpdateBoundary runs.
			set { regions = value; }
		}
		#endregion

		#region Private Fields
		private List<PorousRegion> regions = new List<PorousRegion>();
		#endregion

		#region Constructors
		internal PorousRegionGroup() { UpdateBoundary(); }
		/// <summary>
		/// porousRegions must be non-empty, because Enumerable.Average throws on an empty sequence.
		/// </summary>
		internal PorousRegionGroup(List<PorousRegion> porousRegions, string name)
			: base(porousRegions.Average(r => r.Porosity), Vector3F.Average(porousRegions.Select(v => v.AreaPorosity)))
		{
			Regions = porousRegions;
			UpdateBoundary();
			Name = name;
		}
		#endregion

		#region Internal Methods
		internal override bool ContainsPoint(double x, double y, double z)
		{
			return Regions.Any(r => r.ContainsPoint(x, y, z));
		}
		internal override float StencilOverlapLength(CFDNode n, int direction, bool plus, CFDOctree octree)
		{
			// Member overlaps are summed, then capped at the stencil length. For example, 0.3 +
			// 0.4 with a 0.5 stencil gives 0.5. Overlapping members are counted twice before the
			// cap.
			return (float)Math.Min(Regions.Sum(r => r.StencilOverlapLength(n, direction, plus, octree)), n.Stencil.GetLength(direction, plus));
		}
		internal override void NotifyChanged(string propertyName)
		{
			NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
		}
		internal void UpdateBoundary()
		{
			// Rebuilds the combined mesh from the members and triggers the base class's boundary
			// handling.
			this.Boundary = InsightMesh.Merge(Regions.Select(r => r.Boundary).ToList(), meshNatureType.MulticolorSmooth);
			HandleChangeToBoundary();
		}
		
		internal override List<Point3D> GetPickPoints()
		{
			var points = new List<Point3D>();
			Regions.ForEach(r => points.AddRange(r.GetPickPoints()));
			return points;
		}
		internal override List<PorousRegion> Expand()
		{
			var regions = new List<PorousRegion>();
			// Recursive, so nested groups flatten into their leaf regions.
			Regions.ForEach(r => regions.AddRange(r.Expand()));
			return regions;
		}
		#endregion

		#region Events
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
