/*
 * Models a porous region as a box given by two corner points and a rotation angle in degrees about
 * a vertical axis through Point1, with Point2 held in world coordinates. Changing a corner or the
 * angle rebuilds the boundary mesh: Point2 is turned back by the angle into the box's own frame,
 * an upright box is built there, and the mesh is rotated into place. Point containment and stencil
 * overlap use the same inverse rotation about Point1, so both tests run against an axis-aligned
 * box. Origin and MaxPoint are refreshed after every rebuild, transform and deserialization.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Insight.CFD
{
	[Serializable, DisplayName("Porous Region")]
	public class PorousRegionBox : PorousRegion, INotifyPropertyChanged, IDeserializationCallback
	{
		/// <summary>
		/// Angle in degrees about the vertical axis through Point1; UpdateBoundary converts it with
		/// deg2rad before rotating the mesh.
		/// </summary>
		private double rotation;
		private Insight.Maths.LengthPoint3D point1 = new Insight.Maths.LengthPoint3D();
		private Insight.Maths.LengthPoint3D point2 = new Insight.Maths.LengthPoint3D(10, 10, 10);
		/// <summary>
		/// When false after deserialization, OnDeserialization reads Point2 as being in the box's
		/// own frame and converts it to world coordinates once.
		/// </summary>
		private bool usesUpdatedRotationMethod = true;

		[Category("Position"), DisplayName("Point 1"), Description("The first defining point of the porous box."), ReadOnly(true)]
		public Insight.Maths.LengthPoint3D Point1
		{
			get => point1;
			set
			{
				point1 = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
				UpdateBoundary();
			}
		}

		[Category("Position"), DisplayName("Point 2"), Description("The second defining point of the porous box."), ReadOnly(true)]
		public Insight.Maths.LengthPoint3D Point2
		{
			get => point2;
			set
			{
				point2 = value;
				NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");
				UpdateBoundary();
			}
		}

		[Category("Position"), DisplayName("Rotation Angle"), Description("The rotation angle of the porous region."), ReadOnly(true)]
		public double Rotation
		{
			get => rotation;
			set
			{
				if (!double.IsNaN(value))
				{
					// A NaN value is ignored and the old angle kept. The change notification is
					// raised even for an equal value, but the mesh is only rebuilt when the angle
					// actually differs.
					bool differenceFound = (value != rotation);
					rotation = value;
					NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Rotation");
					if (differenceFound) { UpdateBoundary(); }
				}
			}
		}

		[field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Min and max of the two corners as stored, padded by SetOriginAndExtents so that no axis
		/// has zero extent.
		/// </summary>
		internal Point3D Origin { get; set; }
		internal Point3D MaxPoint { get; set; }

		internal PorousRegionBox() : base()
		{
			UpdateBoundary();
		}

		internal PorousRegionBox(double porosity) : base(porosity, new Insight.Maths.Vector3F(1f, 1f, 1f))
		{
			UpdateBoundary();
		}

		internal PorousRegionBox(double porosity, Point3D min, Point3D max) : this(porosity, min.X, min.Y, min.Z, max.X, max.Y, max.Z) { }

		internal PorousRegionBox(double porosity, double x0, double y0, double z0, double x1, double y1, double z1) : base(porosity, new Insight.Maths.Vector3F(1f, 1f, 1f))
		{
			Point1 = new Insight.Maths.LengthPoint3D(x0, y0, z0);
			Point2 = new Insight.Maths.LengthPoint3D(x1, y1, z1);
			UpdateBoundary();
		}

		internal PorousRegionBox(double porosity, double x0, double y0, double z0, double x1, double y1, double z1, string name) : this(porosity, x0, y0, z0, x1, y1, z1)
		{
			if (!string.IsNullOrEmpty(name)) { Name = name; }
		}

		internal PorousRegionBox(double porosity, Insight.Maths.Vector3F areaPorosity, double x0, double y0, double z0, double x1, double y1, double z1, double rotation, string name) : base(porosity, areaPorosity)
		{
			Point1 = new Insight.Maths.LengthPoint3D(x0, y0, z0);
			Point2 = new Insight.Maths.LengthPoint3D(x1, y1, z1);
			Rotation = rotation;
			UpdateBoundary();
			if (!string.IsNullOrEmpty(name)) { Name = name; }
		}

		internal override bool ContainsPoint(double gx, double gy, double gz)
		{
			// With no rotation the world frame is the box frame, so a plain box test suffices.
			if (Rotation == 0) { return Common.Utilities.IsPointInBox(Point1, Point2, gx, gy, gz); }
			// Rotation is about the vertical axis, so Z never changes and can be checked first
			// against the raw corners.
			if (Common.Utilities.InRange(gz, Point1.Z, Point2.Z))
			{
				(double x0, double y0) = Common.Utilities.RotatePoint(gx, gy, -Rotation, Point1.X, Point1.Y);
				(double x1, double y1) = Common.Utilities.RotatePoint(Point2.X, Point2.Y, -Rotation, Point1.X, Point1.Y);
				// Point1 is the pivot, so it stays fixed in the box frame, and the box spans from
				// Point1 to the back-rotated Point2 on X and Y.
				return Common.Utilities.InRange(x0, Point1.X, x1) && Common.Utilities.InRange(y0, Point1.Y, y1);
			}
			return false;
		}

		internal override float StencilOverlapLength(CFDNode n, int direction, bool plus, CFDOctree octree)
		{
			var lowerNeighbour = n.Stencil.GetNode(direction, plus);
			// When the node and its neighbour are both inside the region, the whole stencil length
			// counts and the ray test is skipped.
			if (ContainsNode(n, octree.Settings.AngleFromX) && ContainsNode(lowerNeighbour, octree.Settings.AngleFromX)) { return n.Stencil.GetLength(direction, plus); }
			//unrotated coordinates
			(double x0, double y0, double z0) = octree.FromOctreeToGlobalT(n.Position.X, n.Position.Y, n.Position.Z);
			(double x1, double y1, double z1) = octree.FromOctreeToGlobalT(lowerNeighbour.Position.X, lowerNeighbour.Position.Y, lowerNeighbour.Position.Z);

			//find intercepts of ray passing through x0 and x1 perpendicular to porous region rotation
			(double px1, double py1) = Common.Utilities.RotatePoint(Point2.X, Point2.Y, -Rotation, Point1.X, Point1.Y);
			(x0, y0) = Common.Utilities.RotatePoint(x0, y0, -Rotation, Point1.X, Point1.Y);
			(x1, y1) = Common.Utilities.RotatePoint(x1, y1, -Rotation, Point1.X, Point1.Y);

			//calculate ray direction
			var dx = x1 - x0;
			// The ray runs from the node toward its neighbour, both already turned into the box
			// frame.
			var dy = y1 - y0;
			var dz = z1 - z0;

			var minX = Math.Min(Point1.X, px1);
			var minY = Math.Min(Point1.Y, py1);
			var minZ = Math.Min(Point1.Z, Point2.Z);
			var maxX = Math.Max(Point1.X, px1);
			var maxY = Math.Max(Point1.Y, py1);
			var maxZ = Math.Max(Point1.Z, Point2.Z);

			// A box that is flat on any axis has no volume, so the overlap is 0 and the ray test
			// is not run.
			if (minX == maxX || minY == maxY || minZ == maxZ) { return 0; }

			return (float)Common.Utilities.RayBoxOverlapLength(minX, minY, minZ, maxX, maxY, maxZ, x0, y0, z0, dx, dy, dz);
		}

		internal override void CompleteDeserialization()
		{
			base.CompleteDeserialization();
			SetOriginAndExtents();
		}

		internal void UpdateBoundary()
		{
			Boundary = new Maths.InsightMesh();
			(double x, double y) = Common.Utilities.RotatePoint(Point2.X, Point2.Y, -Rotation, Point1.X, Point1.Y);
			// The box is built upright in the box frame, its sizes measured from Point1 to the
			// back-rotated Point2 before the mesh is turned by Rotation.
			var solid = Common.Utilities.SharpBox(Point1.X, Point1.Y, Point1.Z, x - Point1.X, y - Point1.Y, Point2.Z - Point1.Z);
			// Turns the solid about the line through Point1 parallel to Z, so Point1 stays put and
			// Point2 lands back at its world position.
			solid.Rotate(Common.Utilities.deg2rad(Rotation), Point1, Point1 + new Vector3D(0, 0, 1));
			solid.Color = Color;
			solid.ColorMethod = colorMethodType.byLayer;
			Boundary = new Maths.InsightMesh(solid.ConvertToMesh(), true);
			SetOriginAndExtents();
			HandleChangeToBoundary();
		}

		internal override void Transform(Transformation xform, bool fullUpdate = false)
		{
			Point1.TransformBy(xform);
			Point2.TransformBy(xform);
			// Adds the transform's turn about Z to the angle. For a pure 30 degree rotation, [0,0]
			// is cos 30 and [1,0] is sin 30, so Atan2 gives 30 degrees.
			rotation += Math.Atan2(xform[1, 0], xform[0, 0]) * 180.0 / Math.PI;
			NotifyPropertyChanged.Raise(PropertyChanged, this, "Point1");
			NotifyPropertyChanged.Raise(PropertyChanged, this, "Point2");
			NotifyPropertyChanged.Raise(PropertyChanged, this, "Rotation");
			SetOriginAndExtents();
			base.Transform(xform, fullUpdate);
		}

		internal override List<Point3D> GetPickPoints() => Boundary.Vertices.ToList();

		private void SetOriginAndExtents()
		{
			Origin = Common.Utilities.GetMinPoint(Point1, Point2);
			MaxPoint = Common.Utilities.GetMaxPoint(Point1, Point2);
			// Example: corners (0,0,5) and (10,10,5) give Origin Z 5 and MaxPoint Z 5.01.
			float epsilon = 0.01f;
			if (Origin.X == MaxPoint.X) { MaxPoint.X += epsilon; }
			if (Origin.Y == MaxPoint.Y) { MaxPoint.Y += epsilon; }
			if (Origin.Z == MaxPoint.Z) { MaxPoint.Z += epsilon; }
		}

		internal override void NotifyChanged(string propertyName) => NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);

		public override void OnDeserialization(object sender)
		{
			// Rotating by +Rotation about Point1 undoes the -Rotation that UpdateBoundary and
			// ContainsPoint apply. Setting the flag afterwards stops the conversion from running
			// again on a later load.
			if (!usesUpdatedRotationMethod)
			{
				//fixes bug that was pushed and in older projects
				(double x, double y) = Common.Utilities.RotatePoint(Point2.X, Point2.Y, Rotation, Point1.X, Point1.Y);
				// The coordinates are written directly, so the Point2 setter's notification and
				// boundary rebuild do not run here.
				Point2.X = x;
				Point2.Y = y;
				usesUpdatedRotationMethod = true;
			}
			base.OnDeserialization(sender);
		}
	}
}
