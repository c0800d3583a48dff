/*
 * Builds velocity glyphs on a cutting plane through a CFD simulation's octree. GenerateEntities
 * samples U, V and W from node pairs of the voxels the offset plane cuts, can project each vector
 * onto the plane, and stores the sample positions and vectors in two index-matched lists.
 * GenerateEntitiesFromPointData then builds one triangle, cone or arrow mesh per sample in
 * parallel, sized by magnitude within the colour map range and scaled by Factor. ColorByColorMap
 * later recolours by reading vectors at the same index as each entity, so the entity list must
 * stay aligned with the sample lists, null entries included. Property setters clear IsUpToDate so
 * that the visual is rebuilt with the new settings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using Insight.PostProcessing;
using Insight.UserInterface;
using devDept.Geometry;
using System.Drawing;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.ComponentModel;

namespace Insight.CFD.PostProcessing
{
	/// <summary>
	/// The CFDVector class stores vectors that can be associated with a CFD Dataset.
	/// </summary>
    [DisplayName("Vectors")]
    [Serializable]
    public class CFDVector : CFDPlaneVisual, INotifyPropertyChanged
    {
		/// <summary>
		/// Filled by GenerateEntities; an entry here and in vectors with the same index describes
		/// one sample, and each entity shares that index.
		/// </summary>
		private List<Point3D> points;
		private List<Vector3D> vectors;
		private VectorEntityType entityType = VectorEntityType.Arrow;
		private double factor = 1.0;
		private bool normalized;
		private bool flatten;

		/// <summary>
		/// Gets or sets an associated time record.
		/// </summary>
		[Browsable(false)]
		public override SimulationRecord TimeRecord
		{
			get { return base.TimeRecord; }
			set { base.TimeRecord = value; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the vectors should be normalized.
		/// </summary>
		[Category("CFD Parameters")]
		[DisplayName("Normalized")]
		[Description("Normalize the length of the vectors.")]
		[PropertyOrder(2)]
		public bool Normalized
		{
			get { return normalized; }
			set 
			{ 
				normalized = value; 
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "Normalized");
			}
		}

		/// <summary>
		/// Gets or sets the vector's entity type.
		/// </summary>
		[Category("CFD Parameters")]
		[DisplayName("Entity Type")]
		[Description("The type of the entity in the main window.")]
		[PropertyOrder(1)]
		public VectorEntityType EntityType
		{
			get { return entityType; }
			set
			{
				entityType = value;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "EntityType"); 
				
				IsUpToDate = false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the vector object is associated with a loaded simulation.
		/// </summary>
		[Browsable(false)]
		internal override bool InProject
		{
			get { return CFDProject.CurrentCFDProject.Vectors != null && CFDProject.CurrentCFDProject.Vectors.Contains(this); }
		}

		/// <summary>
		/// The layer of the vectors.
		/// </summary>
		internal override devDept.Eyeshot.Layer Layer
		{
			get
			{
				return AppViewModel.Viewport.VectorsLayer;
			}
		}
	
		/// <summary>
		/// Gets or sets a factor that adjusts the magnification of the vectors in the preview.
		/// </summary>
		[Category("CFD Parameters")]
		[DisplayName("Magnification")]
		[Description("A factor that adjusts the magnification of the vectors.")]
		[PropertyOrder(3)]
		public double Factor
		{
			get { return factor; }
			set
			{
				// Negative input is clamped, so -2 becomes 0, and a Factor of 0 makes
				// GenerateEntities return an empty list.
				factor = Math.Max(value,0.0);
				NotifyPropertyChanged.Raise(PropertyChanged, this, "Factor");
				IsUpToDate = false;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the vectors should be flattened to the plane.
		/// </summary>
		[Category("CFD Parameters")]
		[DisplayName("Flatten")]
		[Description("Vectors are projected onto the plane.")]
		[PropertyOrder(4)]
		public bool Flatten
		{
			get { return flatten; }
			set
			{
				flatten = value;
				IsUpToDate = false;
				NotifyPropertyChanged.Raise(PropertyChanged, this, "Flatten");
			}
		}
		
		/// <summary>
		/// Initializes a new instance of CFDVector.
		/// </summary>
		internal CFDVector()
		{
			InstantiatePreviewLabel("Preview: Vectors");
			// Variable is later passed to Map.SetVariableRange when glyphs are built.
			Variable = new PostVariable(Scalar.UMag, 1.0f, 0.0f, 1.0f, "", "");
		}
		
		/// <summary>
		/// Initializes a new instance of CFDVector as a copy of another.
		/// </summary>
		internal CFDVector(CFDVector another)
			: this(another.SimulationWrapper, new SimplePlane(another.Plane), another.PlaneOffset.Value, (float)another.Map.MinValue, (float)another.Map.MaxValue, another.Map.AutoLimit, another.EntityType, false)
		{}
		
		/// <summary>
		/// Initializes a new instance of CFDVector.
		/// </summary>
		internal CFDVector(CFDSimulationWrapper wrapper, SimplePlane p, double offset, bool useAutoRange = true, VectorEntityType type = VectorEntityType.Arrow, bool normalized = false)
			: this(wrapper, p, offset, wrapper.Simulation.GetMinValue(Scalar.UMag), wrapper.Simulation.GetMaxValue(Scalar.UMag), useAutoRange, type, normalized)
		{}
		
		/// <summary>
		/// Initializes a new instance of CFDVector.
		/// </summary>
		internal CFDVector(CFDSimulationWrapper wrapper, SimplePlane p, double offset, float mininmum, float maximum, 
		                   bool useAutoRange = true, VectorEntityType type = VectorEntityType.Arrow, bool normalized = false)
			: this()
		{
			SimulationWrapper = wrapper;
            // Only the normal of the given plane is kept; the offset is held separately in
            // PlaneOffset.
            Plane = new SimplePlane(p.AxisZ);
			PlaneOffset = new LengthPoint(offset);
			Map.MinValue = mininmum;
			Map.MaxValue = maximum;
			Map.AutoLimit = useAutoRange;
			EntityType = type;
			Normalized = normalized;
			// The setters above clear IsUpToDate, so generation runs after all settings are
			// applied and the flag is set back to true afterwards.
			Entities = GenerateEntities();
			IsUpToDate = true;
			AutoRegen = true;
		}

        /// <summary>
		/// Adds an instance of objct to the CFDProject.Vectors collection.
		/// </summary>
		internal override void AddToContainer()
		{
			CFDProject.CurrentCFDProject.Vectors.Add(this);
		}

		/// <summary>
		/// Removes the vectors from the CFDProject.Vectors collection.
		/// </summary>
		internal override void RemoveFromContainer()
		{
			CFDProject.CurrentCFDProject.Vectors.Remove(this);
		}
		
		/// <summary>
		/// Generates the entities.
		/// </summary>
		internal override List<InsightMesh> GenerateEntities()
        {
			List<InsightMesh> meshes = new List<InsightMesh>();
			// A missing plane or a zero factor gives an empty list rather than an error.
			if (Plane == null || Factor <= 0.0) { return meshes; }
			
			CFDOctree octree = SimulationWrapper.Simulation.Octree;
			if (octree == null) { return meshes; }

			// The shifted plane p is used to find cut voxels and to interpolate, while the
			// unshifted Plane supplies the normal coordinate and the axis used for flattening.
			Plane p = GetPlaneWithWrapperOffset; 
			p.Offset(7.63e-07);
			List<CFDVoxel> voxels = octree.GetVoxelsCutByPlane(p);

			// Node flags mark nodes already used by a sample, so they must start cleared before
			// the voxel loop.
			octree.AllNodes.ForEach(delegate(CFDNode n)
			{ n.Flag = false; });
			points = new List<Point3D>();
			vectors = new List<Vector3D>();
			CFDNode[] plnes, vlnes;
			InterpolatedNode iNode;

			float uMS;
			float vMS;
			float wMS;
			float kx;
			float ky;
			float kz;
			float dot;

			int i = Plane.NormalCoordinate;
            octree.SetAllNodeFlags(false, false);
			Func<CFDNode, float> getU = CFDSimulation.GetScalarValue[Scalar.U];
			Func<CFDNode, float> getV = CFDSimulation.GetScalarValue[Scalar.V];
			Func<CFDNode, float> getW = CFDSimulation.GetScalarValue[Scalar.W];

			foreach (CFDVoxel voxel in voxels)
			{
				// The two node arrays are paired by index, four pairs per voxel, and each pair
				// gives at most one interpolated sample.
				plnes = GetAllNodes(Plane.NormalCoordinate, false, voxel);
				vlnes = GetAllNodes(Plane.NormalCoordinate, true, voxel);

				for (int j = 0; j < 4; ++j)
				{
					// A pair is sampled only if neither node has been used; both are then flagged,
					// so a node shared by neighbouring voxels does not produce a second sample.
					if (!plnes[j].Flag && !vlnes[j].Flag)
					{
						iNode = new InterpolatedNode(plnes[j], vlnes[j], p, i, null);

						uMS = iNode.InterpolateValue(getU);
						vMS = iNode.InterpolateValue(getV);
						wMS = iNode.InterpolateValue(getW);

						// Subtracts the component along the plane normal, v minus (v·k)k; with k =
						// (0,0,1) and v = (1,2,3), dot is 3 and the result is (1,2,0), assuming
						// AxisZ has unit length.
						if (Flatten)
						{
							kx = (float)Plane.AxisZ.X;
							ky = (float)Plane.AxisZ.Y;
							kz = (float)Plane.AxisZ.Z;
							dot = (uMS * kx) + (vMS * ky) + (wMS * kz);
							uMS = uMS - (dot * kx);
							vMS = vMS - (dot * ky);
							wMS = wMS - (dot * kz);
						}

						points.Add((Point3D)iNode.Position);
						vectors.Add(new Vector3D(uMS, vMS, wMS));
						plnes[j].Flag = true;
						vlnes[j].Flag = true;
					}
				}
			}

			meshes = GenerateEntitiesFromPointData();
			// Flags are cleared again after use so that later octree users see them unset.
			octree.SetAllNodeFlags(false, false);

			SimulationWrapper.TransformEntitiesToGlobalSystem(meshes);
			
			return meshes;
		}
		
		/// <summary>
		/// Gets the vector entities from point data.
		/// </summary>
		private List<InsightMesh> GenerateEntitiesFromPointData()
		{
            Vector3D planeNormal = Plane.AxisZ;
			CFDOctree octree = SimulationWrapper.Simulation.Octree;
			float minLength = 0.0f;
			// The longest glyph is 30 percent of the largest voxel size before Factor is applied.
			float maxLength = octree.Settings.VoxelMaxSize * 0.30f;
			double lengthToWidthRatio = 0.50;
			double leftShift = 0.20000000298023224;
			double arrowStemLength = 1.0;
			int numSlices = 10;
			double smoothingAngle = Utilities.deg2rad(50.0);
			InsightMesh[] partMeshes = new InsightMesh[points.Count];
			Map.SetVariableRange(SimulationWrapper, Variable);
			// Chooses the project default map or this visual's own map, depending on ColorMethod,
			// to size and colour the glyphs.
			ColorMap map = new ColorMap((ColorMethod == ColorStyle.DefaultColorMap) ? CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap : Map);

            if (points.Count > 0)
            {
                // With more than 50 points the range is cut into chunks of Count/8, so 400 points
                // give eight chunks of 50; with 30 points there is one chunk of 30. The outer
                // check keeps the chunk size above zero.
                int maxPart = points.Count > 50 ? 8 : 1;
                var rangePartitioner = System.Collections.Concurrent.Partitioner.Create(0, points.Count, points.Count / maxPart);
                System.Threading.Tasks.Parallel.ForEach(rangePartitioner, (partRange) =>
                {
                    InsightMesh part;
                    Point3D pt;
                    Vector3D v;
                    // These locals live inside the lambda so each chunk has its own working
                    // vectors, and each iteration writes only its own slot of partMeshes.
                    Vector3D n = new Vector3D();
                    Vector3D h = new Vector3D();
                    Point3D pt3;
                    Point3D pt1;
                    Point3D pt2;
                    double mag;
                    double size;
                    Color col = Color.Black;

                    for (int i = partRange.Item1; i < partRange.Item2; ++i)
                    {
                        part = new InsightMesh(meshNatureType.ColorSmooth, meshEdgeStyleType.Free);
                        part.SmoothingAngle = smoothingAngle;

                        pt = points[i];
                        v = vectors[i];
                        mag = v.Length;
                        // A zero vector has no direction, so its slot is left null to keep indices
                        // aligned with vectors.
                        if (mag == 0.0)
                        {
                            partMeshes[i] = null;
                            continue;
                        }
                        n.X = v.X / mag; n.Y = v.Y / mag; n.Z = v.Z / mag;
                        // h is perpendicular to the plane normal, so it lies in the plane; its
                        // length is the sine of the angle between normal and direction, so
                        // unflattened vectors tilted out of the plane get narrower glyph bases.
                        h = Vector3D.Cross(planeNormal, n);

                        // Magnitude is clamped to the map limits before sizing, so values above
                        // MaxValue get the full maxLength. With MinValue 0 and Range 2, a
                        // magnitude of 1 gives half of maxLength; Normalized gives half of
                        // maxLength for every vector.
                        mag = Math.Min(Math.Max(map.MinValue, mag), map.MaxValue);
                        size = (Normalized) ? 0.50 * maxLength : minLength + ((maxLength - minLength) * (mag - map.MinValue) / map.Range);
                        // The cap is applied before Factor, so a Factor above 1 can make glyphs
                        // longer than maxLength.
                        if (size > maxLength) { size = maxLength; }
                        size *= Factor;
                        // Since minLength is 0, a magnitude at or below the map minimum gives size
                        // 0 and no glyph unless Normalized is set.
                        if (size <= 1e-06) { partMeshes[i] = null; continue; }
                        col = (ColorMethod == ColorStyle.Constant) ? Color : map.GetColorForValue(mag);

                        switch (EntityType)
                        {
                            case VectorEntityType.Triangle:
                                // The triangle base centre sits 0.2 size behind the sample point,
                                // its base spans 0.5 size along h, and its tip lies one size ahead
                                // of the base centre along the flow direction.
                                pt3 = pt - (leftShift * n * size);
                                pt1 = pt3 - (h * size * lengthToWidthRatio * 0.50);
                                pt2 = pt3 + (h * size * lengthToWidthRatio * 0.50);
                                part.Vertices = new[] { pt1, pt3 + (n * size), pt2 };
                                part.Triangles = new InsightTriangle[] { new InsightTriangle(0, 1, 2) };
                                break;
                            case VectorEntityType.Cone:
                            case VectorEntityType.Arrow:
                                Mesh m = null;
                                if (EntityType == VectorEntityType.Cone)
                                {
                                    // The cone has base radius 0.25 size at the sample point and
                                    // its apex one size ahead along the direction.
                                    m = Mesh.CreateCone(size * lengthToWidthRatio * 0.50, 0.0, pt, pt + (n * size), numSlices);
                                }
                                else if (EntityType == VectorEntityType.Arrow)
                                {
                                    // The arrow starts one stem length (equal to size) behind the
                                    // sample point and points along the direction.
                                    m = Mesh.CreateArrow(pt - (size * arrowStemLength * n), n, size * lengthToWidthRatio * 0.10, size * arrowStemLength, size * lengthToWidthRatio * 0.50, size, numSlices);
                                }
                                part.Vertices = m.Vertices;
                                part.Triangles = new InsightTriangle[m.Triangles.Length];
                                // Eyeshot triangles are copied index for index into
                                // InsightTriangle so the mesh keeps the library's vertex order.
                                for (int j = 0; j < m.Triangles.Length; ++j)
                                {
                                    part.Triangles[j] = new InsightTriangle(m.Triangles[j].V1, m.Triangles[j].V2, m.Triangles[j].V3);
                                }
                                break;
                            default:
                                break;
                        }
                        part.Color = col;
                        part.ColorMethod = colorMethodType.byLayer;
                        partMeshes[i] = part;
                    }
                });
            }

			// The list has one entry per sample point, with nulls where no glyph was made.
			return partMeshes.ToList();
		}
		
		/// <summary>
		/// Colors all the entities by the color map.
		/// </summary>
		internal override void ColorByColorMap()
		{
			InsightApp.InUIThread(
				delegate()
				{
			        ColorMap map = (ColorMethod == ColorStyle.DefaultColorMap) ? CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap : Map;
					map.Regen();
					if (Entities != null)
					{
						for (int i = 0; i < Entities.Count; ++i)
						{
							if (Entities[i] != null)
							{
								// Colour comes from the unclamped vector length at the same index
								// as the entity.
								Entities[i].Color = map.GetColorForValue(vectors[i].Length);
							}
						}
					}
					AppViewModel.InvalidateViewport();
				});
		}
		
		/// <summary>
		/// Sets the Name of the CFDVector.
		/// </summary>
		protected override void SetAutoName()
		{
			if (SimulationWrapper != null)
			{
				Name = "Vectors at " + GetPlaneString();
			}
			else
			{
				Name = "Vectors";
			}
		}

		/// <summary>
		/// Raised when a property on the ColorMap has changed.
		/// </summary>
		protected override void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!IsRegenActive)
			{
				if (InProject)
				{
					// Renames do not change the glyphs, so they are ignored.
					if (e.PropertyName != "Name") 
					{	
						// Glyph sizes depend on the map range, so a change to the user minimum or
						// maximum while auto limit is off, or a change to auto limit itself, forces
						// regeneration. Other map changes only recolour.
						if ((!Map.AutoLimit && (e.PropertyName == "UserMaxValue" || e.PropertyName == "UserMinValue")) || e.PropertyName == "AutoLimit")
						{
							IsUpToDate = false;
						}
						else
						{
							RecolorEntities();
						}
					}
				}
			}
		}

		/// <summary>
		/// Notifies that a certain property has changed.
		/// </summary>
		internal override void NotifyChanged(string propertyName)
		{
			NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
		}
		
		/// <summary>
		/// Occurs after a property value changes.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
