using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Insight.Rays;
using Insight.Maths;
using Insight.Common;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using static System.Math;

namespace Detect3D.FireMapping
{
	/// <summary>
	/// Within an InsightRayParameters, mesh of rays conforming to the FOV defined by the associated
	/// FlameDetector.
	/// </summary>
	internal class RayMesh
	{
		/// <summary>
		/// List of rays contained by this mesh, which describe the FOV of the detector corresponding to this
		/// mesh. If random-access ordered access is needed, use the associated ray matrix.
		/// </summary>
		internal List<Ray> Rays { get; set; }
		/// <summary>
		/// Number of rays along the azimuthal direction.
		/// </summary>
		internal int naz { get; set; }
		/// <summary>
		/// Number of rays along the elevational direction.
		/// </summary>
		internal int nel { get; set; }
		/// <summary>
		/// Ray matrix size
		/// </summary>
		internal int[] Size { get { return new int[] { naz, nel }; } }
		/// <summary>
		/// Number of rays in the matrix
		/// </summary>
		internal int NumRays { get { return naz * nel; } }
		/// <summary>
		/// List of quads contained in this ray mesh
		/// </summary>
		internal List<MeshQuadParent> Quads { get; set; }
		/// <summary>
		/// Number of quads along azimuthal direction
		/// </summary>
		internal int ni { get => naz - 1; }
		/// <summary>
		/// Number of quads along elevational direction.
		/// </summary>
		internal int nj { get => nel - 1; }
		/// <summary>
		/// Number of quads in the mesh.
		/// </summary>
		internal int NumQuads { get; set; }
		/// <summary>
		/// Quad matrix size (not including pseudorays)
		/// </summary>
		internal int[] SizeQuads { get; set; }
		/// <summary>
		/// Inverse of the number of elevation sub-intervals, used to calculate elevation angles
		/// </summary>
		private double nelInv;
		/// <summary>
		/// Inverse of the number of azimuth sub-intervals, used to calculate azimuth angles.
		/// </summary>
		private double nazInv;
		/// <summary>
		/// Flame detector FOV model
		/// </summary>
		internal FlameDetectorModel Model { get; set; }
		/// <summary>
		/// Regular intervals in elevation angle to form the elevation angles of the mesh.
		/// </summary>
		internal double[] DeltaEl { get; set; }

		/// <summary>
		/// Regular intervals in azimuth angle to form the azimuth angles of the mesh.
		/// </summary>
		internal double DeltaAz { get; set; }
		#region "Constructors"
		/// <summary>
		/// Default grid of 100 azimuth by 30 elevation rays.
		/// </summary>
		internal RayMesh() : this(Detect3D.Project.Current.ProjectSettings.DefaultFlameDetectorModel, 100, 30) { }
		/// <summary>
		/// Capacities come from the detector's current base grid. Without a mesh they are 0 and
		/// fall back to this grid's own counts.
		/// </summary>
		internal RayMesh(FlameDetector detector) : this(detector.Model, detector.NumAz, detector.NumEl,
														detector.RayMesh == null ? 0 : detector.RayMesh.NumRays,
														detector.RayMesh == null ? 0 : detector.RayMesh.NumQuads)
		{ }
		internal RayMesh(FlameDetectorModel model, int numAz, int numEl, 
							int raysCapacity = 0, int quadsCapacity = 0, bool blank = false)
		{
			this.naz = numAz;
			this.nel = numEl;
			this.Model = model;
			// Quads span neighbouring rays. Example: 100 by 30 rays give 99 * 29 = 2871 quads.
			this.SizeQuads = new int[] { ni, nj };
			this.NumQuads = ni * nj;

			// Must run before any Ray is built, because CalcSphericalCoordinates reads DeltaAz and
			// DeltaEl.
			this.CalculateDeltaAngles();

			// Handle single capacity
			if (raysCapacity == 0)
				raysCapacity = this.NumRays;
			if (quadsCapacity == 0)
				quadsCapacity = this.NumQuads;
			// A blank mesh holds rays with indices only: angles, radius and coordinates stay unset
			// and no quads are built.
			if (!blank)
			{
				createRayMesh(raysCapacity, quadsCapacity);
			}
			else
			{
				Rays = new List<Ray>(this.NumRays);
				Quads = new List<MeshQuadParent>(this.NumQuads);
				for (int j = 0; j < nel; j++)
				{
					for (int i = 0; i < naz; i++)
					{
						Rays.Add(new Ray(this, i, j, 0, false, false));
					}
				}
			}

			// Rays obstructed by the FOV limiter get a zero t-value
			foreach (var ray in Rays)
			{
				// Runs after either branch, so every ray whose direction the limiter blocks starts
				// with T = 0.
				if (Model.ObstructedByLimiter(ray.Az, ray.El))
					ray.T = 0;
			}
		}
		#endregion
		
		/// <summary>
		/// Calculates the delta intervals for the azimuth and elevation angles of the mesh.
		/// </summary>
		internal void CalculateDeltaAngles()
		{
			// Precalculate elevation angular intervals
			nelInv = 1.0 / (nel - 1);
			// Example: naz = 100 gives 1/99, so column i sits i/99 of the way across the span.
			nazInv = 1.0 / (naz - 1);

			// One elevation step per azimuth column, since the span can vary with azimuth.
			DeltaEl = new double[naz];
			FOVType type = Model.FOVType;
			double t = type == FOVType.Rotated ? 0 : -Model.HorizAngle;
			// Type Rotated covers 0 to 2π. Other types cover -HorizAngle to +HorizAngle. Example:
			// HorizAngle = π/4 spans π/2, and with naz = 100, DeltaAz = (π/2)/99.
			double HorzFOV = (type == FOVType.Rotated ? 2 * Math.PI : Model.HorizAngle) - t;
			// Azimuthal angular interval needs nothing special
			DeltaAz = HorzFOV * nazInv;

			// Determine the limiter elevation ray, to be used as the limiting azimuth/elevation for discretized
			// coordinate calculation
			var rayLimiterElevation = nelInv * Model.CalcTheta0(Model.LimiterRayAzimuth + Math.PI / 2);
			// Number of uniform steps needed to reach the limiter elevation, capped at nel - 1.
			// Example: a step of 1/29 rad and a limiter elevation of 0.5 rad give ceil(14.5) = 15.
			int maxElevationIndex = (int)Math.Min(Math.Ceiling(Model.FOVLimiterElevation(Model.LimiterRayAzimuth + Math.PI / 2) / rayLimiterElevation) , nel-1);

			double azimuthAngle, halfAngleLower, halfAngleUpper;
			for (int i = 0; i < naz; i++)
			{
				azimuthAngle = t + i * DeltaAz;
				// Calculate elevation angles relative to down half-angle and spatial shifts
				if (type == FOVType.Rotated)
				{
					// For port direction, halfAngleLower is always 0, and the XY plane provides the port direction
					// limiting ray
					halfAngleLower = 0;
					halfAngleUpper = Model.CalcTheta0(azimuthAngle);
				}
				else
				{
					// For panoramic and rotated detectors 0 is DownAngle, with the XY plane it the downward direction
					// limiting ray
					halfAngleLower = -Model.DownAngle;
					halfAngleUpper = Model.UpAngle;
				}
				var angularSpan = halfAngleUpper - halfAngleLower;
				// Uniform step across this column's span. Example: span 1.2 rad and nel = 30 give
				// 1.2/29.
				DeltaEl[i] = nelInv * angularSpan;

				// Check if this azimuth angle is within the FOV. If it is not, we cannot use uniform intervals to create
				// our array, so we keep the interval as- is. This azimuth will be later assigned with vertices such that
				// they hug the limiter rays either before or after.
				if (Model.UsesLimiter && Model.FOVLimiterWithinAzimuth(azimuthAngle) && maxElevationIndex > 0)
					DeltaEl[i] = Math.Min(DeltaEl[i], Model.FOVLimiterElevation(azimuthAngle) / maxElevationIndex);
			}
		}
		#region "Initial mesh creation (called only once by constructor)"
		private void createRayMesh(int rayCapacity, int quadCapacity)
		{
			// Create rays
			Rays = new List<Ray>(rayCapacity);
			// Rays are stored elevation-major, at index j * naz + i. The quad vertex arithmetic
			// below depends on this layout.
			for (int j = 0; j < nel; j++)
			{
				for (int i = 0; i < naz; i++)
					Rays.Add(new Ray(this, i, j, 0, true, true));
			}


			// Create quads
			CreateBaseQuadList(quadCapacity);
		}

		/// <summary>
		/// Builds one seed quad per grid cell from corners (i,j), (i+1,j), (i+1,j+1), (i,j+1).
		/// Example: naz = 100, cell (0,0) gives 0, 1, 101, 100.
		/// </summary>
		private void CreateBaseQuadList(int quadCapacity)
		{
			Quads = new List<MeshQuadParent>(quadCapacity);
			int v0, v1, v2, v3, rij_start;
			bool isRotated = Model.FOVType == FOVType.Rotated;
			for (int j = 0; j < nel - 1; j++)
			{
				// Starting index of ray at this azimuth node
				rij_start = j * naz;
				for (int i = 0; i < naz - 1; i++)
				{
					// Local ray indices
					v0 = rij_start + i;
					v1 = rij_start + (i + 1);
					v2 = rij_start + (i + 1) + naz;
					v3 = rij_start + i + naz;

					// Create our quad parent to hold our seed quad
					Quads.Add(new MeshQuadParent(v0, v1, v2, v3));

					// We track whether this quad is part of the azimuthal seam and the center
					// of the mesh for special handling at triangulation.
					if(isRotated)
					{
						// ContainedQuads[0] is the seed quad. The last azimuth column is the seam,
						// and row 0 is the center.
						Quads[Quads.Count - 1].ContainedQuads[0].IsSeam = (i == ni - 1);
						Quads[Quads.Count - 1].ContainedQuads[0].IsCenter = (j == 0);
					}
				}
			}
		}

		/// <summary>
		/// Adds a single quad to this ray mesh
		/// </summary>
		internal void AddQuad(int i, int j)
		{
			// Local ray indices
			var start = j * naz;
			// Same corner layout as CreateBaseQuadList.
			var v0 = start + i;
			var v1 = start + (i + 1);
			var v2 = start + (i + 1) + naz;
			var v3 = start + i + naz;

			// Create a new quad parent to hold our seed quad
			Quads.Add(new MeshQuadParent(v0, v1, v2, v3));

			// We track whether this quad is part of the azimuthal seam and the center
			// of the mesh for special handling at triangulation.
			if (Model.FOVType == FOVType.Rotated)
			{
				// The flags are set only for type Rotated here, as in the seed quads.
				Quads[Quads.Count - 1].ContainedQuads[0].IsSeam = (i == ni - 1);
				Quads[Quads.Count - 1].ContainedQuads[0].IsCenter = (j == 0);
			}
		}
		#endregion

		#region "Meshing"
		/// <summary>
		/// Returns an Eyeshot triangle mesh using the rays and quads stored in this ray mesh.
		/// </summary>
		internal InsightMesh Triangulate(Point3D origin, bool includeTValue = false, double multiplier = 1d)
		{
			// One vertex per base ray plus the origin appended at the end.
			var numVertices = (NumRays) + 1;
			var pseudoRayIndices = new int[4];

			var mesh = new InsightMesh((meshNatureType)5);
			var vertices = new List<Point3D>(numVertices);
			var triangles = new List<SmoothTriangle>();
			double tNorm = 1;

			var tValues = new double[Rays.Count];
			
			for (int i = 0; i < Rays.Count; i++)
			{
				if (includeTValue)
				{
					// With the default multiplier of 1, each vertex is pulled toward the origin by
					// min(T, 1). Example: T = 0.4 places the vertex 40% of the way out, and T = 0
					// collapses it onto the origin.
					tNorm = Math.Min(Rays[i].T, multiplier);
					if (tNorm != 1)
						tNorm /= multiplier;
				}

				vertices.Add(new Point3D(tNorm * multiplier * (Rays[i].X - origin.X) + origin.X,
											tNorm * multiplier * (Rays[i].Y - origin.Y) + origin.Y,
											tNorm * multiplier * (Rays[i].Z - origin.Z) + origin.Z));
				tValues[i] = tNorm;
			}
			// Only base parents are walked, but each parent holds every refinement level. Only
			// quads that are not subdivided emit triangles.
			for (int i = 0; i < NumQuads; i++)
			{
				foreach (var q in Quads[i].ContainedQuads)
				{
					if (!q.IsSubdivided)
					{
						if (!q.IsSeam)
						{
							// Triangle at the base of the FOV
							if (!q.IsCenter)
							{
								triangles.Add(new InsightTriangle(q.V[0], q.V[2], q.V[1]));
								triangles.Add(new InsightTriangle(q.V[0], q.V[3], q.V[2]));
							}
							else
								triangles.Add(new InsightTriangle(0, q.V[3], q.V[2]));
						}
						else
						{
							// Seam corners in the last azimuth column are replaced by column 0, so
							// the mesh closes around the wrap.
							pseudoRayIndices = GetVerticesAtSeam(q);
							if (!q.IsCenter)
							{
								triangles.Add(new InsightTriangle(pseudoRayIndices[0], pseudoRayIndices[2], pseudoRayIndices[1]));
								triangles.Add(new InsightTriangle(pseudoRayIndices[0], pseudoRayIndices[3], pseudoRayIndices[2]));
							}
							else
								triangles.Add(new InsightTriangle(0, pseudoRayIndices[3], pseudoRayIndices[2]));
						}
					}
				}
			}
			// Add the user-defined origin as the last index in the vertex list. This also acts
			// as the base for the quads added in the seam loop (i=naz-1).
			vertices.Add(new Point3D(origin.X, origin.Y, origin.Z));
			int ulQuad;

			// Wrap up the seam quads (these are all those not containing any pseudo-rays)
			for (int i = 0; i < naz - 1; i++)
			{
				// Get upper-left-most seam ray of the seam (first element may be a different quad that contains pseudo rays)
				ulQuad = ((nel - 2) * (naz - 1)) + i;
				// Top row of quads (j = nel - 2). Example: naz = 100 and nel = 30 give ulQuad = 28
				// * 99 + i = 2772 + i. The vertex list is not changed after the origin is
				// appended, so vertices.Count() - 1 is the origin.
				pseudoRayIndices = GetVerticesAtSeam(Quads[ulQuad].ContainedQuads[0]);
				// Use the actual last vertex as our origin, and use the two seam rays
				// in upper-left-most column of the quad.
				triangles.Add(new InsightTriangle(pseudoRayIndices[2], pseudoRayIndices[3], vertices.Count() - 1));
			}

			mesh.Vertices = vertices.ToArray();
			mesh.Triangles = triangles.ToArray();
			return mesh;
		}

		/// <summary>
		/// Returns the vertices at the seam location. If the quad is not a seam quad, returns the same
		/// vertices.
		/// </summary>
		/// <param name="quad"></param>
		/// <returns></returns>
		internal int[] GetVerticesAtSeam(MeshQuad quad)
		{
			var pseudoRayIndices = new int[4];
			int i, j;
			for (int v = 0; v < 4; v++)
			{
				// Only replace indices for actual rays (these are never greater than NumRays).
				if (quad.V[v] > NumRays - 1)
					pseudoRayIndices[v] = quad.V[v];
				else
				{
					Utilities.ind2sub(Size, quad.V[v], out i, out j);
					// Example: naz = 100 maps column 99 to column 0 at the same j.
					i = i == naz - 1 ? 0 : i;
					pseudoRayIndices[v] = Utilities.sub2ind(Size, i, j);
				}
			}

			return pseudoRayIndices;
		}

		/// <summary>
		/// Returns a mesh that's rotated in the given azimuthal and elevation amounts. For rotation, use
		/// Exposure.Camera.ProjectionProperties.Rotation.
		/// </summary>
		/// <param name="az">Amount in radians to rotate about the Z-axis</param>
		/// <param name="el">Amount in radians to rotate the azimuthal axis of rotation</param>
		internal InsightMesh Rotated(double az, double el, bool obstructed = false)
		{
			// The obstructed flag is passed as includeTValue, so obstructed rays are shortened by
			// their T.
			var mesh = Triangulate(Point3D.Origin, obstructed);
			mesh.Rotate(Math.PI / 2, new Vector3D(0, 0, 1));
			mesh.Rotate(Math.PI / 2, new Vector3D(0, 1, 0));
			mesh.Rotate(az, new Vector3D(0, 0, 1));
			// The tilt axis lies horizontal and perpendicular to the azimuth direction, so it must
			// follow the azimuth turn. Example: az = 0 tilts about (0, -1, 0).
			mesh.Rotate(el, new Vector3D(Math.Sin(az), -Math.Cos(az), 0));
			return mesh;
		}

		/// <summary>
		/// Returns count of quads within this mesh that have been subdivided. This can be used
		/// to consolidate redundant code for estimation of the number of subdivided quads.
		/// </summary>
		internal int GetQuadCount()
		{
			int subdividedQuadCount = 0;
			for (int i = 0; i < NumQuads; i++)
				subdividedQuadCount += Quads[i].ContainedQuads.Count(q => q.IsSubdivided);
			return subdividedQuadCount;
		}
		#endregion
		#region "Answer Generation and Parsing"
		/// <summary>
		/// Returns the t-values of this ray mesh in a float array.
		/// </summary>
		/// <returns></returns>
		internal float[] GetFloatingT()
		{
			var rayTs = new float[Rays.Count];
			for (int ray = 0; ray < Rays.Count; ray++)
				rayTs[ray] = (float)Rays[ray].T;
			return rayTs;
		}

		/// <summary>
		/// Returns a multidimensional array populated to allow reconstruction of this ray mesh,
		/// given known estimate sensors.
		/// </summary>
		/// <param name="quadCount"></param>
		/// <returns></returns>
		internal int[,] GetQuadRecord(int quadCount)
		{
			MeshQuad quad;
			// quadCount must be at least the number of subdivided quads, or the row index
			// overruns.
			var quadRecord = new int[quadCount, 7];
			MeshQuadParent meshQuad;
			List<MeshQuad> children;
			int childStartPosition;
			int recordIndex = 0;
			for (int q = 0; q < NumQuads; q++)
			{
				meshQuad = Quads[q];
				for (int c = 0; c < meshQuad.ContainedQuads.Count; c++)
				{
					quad = meshQuad.ContainedQuads[c];
					// For quads that are still alive after subdivision, we have to save some data to
					// be able to rebuild the quad hierarchy upon loading.
					//  0) The quad parent index
					//  1) The quad child index
					//  2) The new midpoint that is generated for the subdivided quad
					//  3-5) The midpoint vertex indices of the four new quads
					//  6) The new center index
					if (quad.IsSubdivided)
					{
						// Grab all kids for this quad parent
						children = meshQuad.ContainedQuads.Where(v => v.Level == quad.Level + 1).ToList();
						// If we have all four kids, we are at the case where we'll want to look at the central
						// vertex. Otherwise we are on the right edge of the seam so we want to look for where the
						// new edges should be.
						childStartPosition = children.Count() == 4 ? 0 : children.FindIndex(v => v.V[0] == quad.V[0]);

						quadRecord[recordIndex, 0] = q;
						quadRecord[recordIndex, 1] = c;
						// Column 2 holds the v0-v1 edge midpoint, 3 the v0-v3 midpoint, 4 the quad
						// center, 5 the v1-v2 midpoint and 6 the v3-v2 midpoint.
						quadRecord[recordIndex, 2] = children[childStartPosition].V[1];
						quadRecord[recordIndex, 3] = children[childStartPosition].V[3];
						quadRecord[recordIndex, 4] = children[childStartPosition].V[2];
						quadRecord[recordIndex, 5] = children[childStartPosition + 1].V[2];
						quadRecord[recordIndex, 6] = children[childStartPosition + 2].V[3];
						recordIndex++;
					}
				}
			}
			return quadRecord;
		}

		/// <summary>
		/// Populates a ray mesh based on a precalculated t-values array and quad record.
		/// Because the Ray itself contains all its necessary metric parameters, we can populate a
		/// stored ray mesh from its saved data without recalculation.
		/// </summary>
		/// <param name="t"></param>
		/// <param name="quadRecord"></param>
		/// <param name="quadCount"></param>
		internal void PopulateFromRecord(float[] t, int[,] quadRecord, int quadCount)
		{
			// No need to recalculate t values. They're already calculated, so we just set them onto
			// our newly recreated ray mesh. Rays beyond the base mesh are appended, because the
			// subdivided rays will be in quad order based on this record.
			int num;
			// Set or add rays first
			var tlength = t.Length;
			// Rays must hold exactly NumRays entries on entry. Each index past that is appended as
			// a placeholder, and its geometry is set below.
			for (int i = 0; i < tlength; i++)
			{
				if (i > NumRays - 1)
				{
					Rays.Add(new Ray(this, 0, 0, 0, false, false));
				}
				Rays[i].T = t[i];
			}
			// Per record column 2 to 6, the fraction across the quad in azimuth and in elevation.
			// Example: column 4 is (0.5, 0.5), the center.
			var quadCenterPlacementAz = new double[] { 0.5, 0.0, 0.5, 1.0, 0.5 };
			var quadCenterPlacementEl = new double[] { 0.0, 0.5, 0.5, 0.5, 1.0 };
			// Then add additional rays for subdivided quads
			Ray ray0, ray1, ray2, ray3;
			MeshQuadParent quadParent;
			double azOverdrive;
			// Records are in parent-before-child order, so ContainedQuads[quadRecord[i, 1]]
			// already exists when it is read.
			for (int i = 0; i < quadCount; i++)
			{
				quadParent = Quads[quadRecord[i, 0]];
				var quad = quadParent.ContainedQuads[quadRecord[i, 1]];
				quad.IsSubdivided = true;

				quadParent.ContainedQuads.Add(new MeshQuad(quad.Level + 1, quad.V[0], quadRecord[i, 2], quadRecord[i, 4], quadRecord[i, 3]));
				quadParent.ContainedQuads.Add(new MeshQuad(quad.Level + 1, quadRecord[i, 2], quad.V[1], quadRecord[i, 5], quadRecord[i, 4]));
				quadParent.ContainedQuads.Add(new MeshQuad(quad.Level + 1, quadRecord[i, 4], quadRecord[i, 5], quad.V[2], quadRecord[i, 6]));
				quadParent.ContainedQuads.Add(new MeshQuad(quad.Level + 1, quadRecord[i, 3], quadRecord[i, 4], quadRecord[i, 6], quad.V[3]));

				ray0 = Rays[quad.V[0]];
				ray1 = Rays[quad.V[1]];
				ray2 = Rays[quad.V[2]];
				ray3 = Rays[quad.V[3]];
				// Az is linear along the v0-v1 edge. El and R are bilinear over the four corners.
				// Example: the center takes 0.25 of each corner, and the v0-v1 midpoint takes half
				// of ray0 and half of ray1.
				azOverdrive = (ray1.Az - ray0.Az);

				// Set the 4 additional quad (and 5 rays) vertices into our mesh
				for (int p = 0; p < 5; p++)
				{
					num = quadRecord[i, 2 + p];
					// Intentional rewrite and unification of set format for all 5 rays
					Rays[num].Level = quad.Level + 1;
					Rays[num].Az = ray0.Az + quadCenterPlacementAz[p] * (azOverdrive);
					Rays[num].El = ((1 - quadCenterPlacementAz[p]) * (1 - quadCenterPlacementEl[p]) * ray0.El +
									(0 + quadCenterPlacementAz[p]) * (1 - quadCenterPlacementEl[p]) * ray1.El +
									(0 + quadCenterPlacementAz[p]) * (0 + quadCenterPlacementEl[p]) * ray2.El +
									(1 - quadCenterPlacementAz[p]) * (0 + quadCenterPlacementEl[p]) * ray3.El);
					// R is interpolated rather than recomputed from the model, and Cartesian
					// coordinates are not recomputed here.
					Rays[num].R = ((1 - quadCenterPlacementAz[p]) * (1 - quadCenterPlacementEl[p]) * ray0.R +
									(0 + quadCenterPlacementAz[p]) * (1 - quadCenterPlacementEl[p]) * ray1.R +
									(0 + quadCenterPlacementAz[p]) * (0 + quadCenterPlacementEl[p]) * ray2.R +
									(1 - quadCenterPlacementAz[p]) * (0 + quadCenterPlacementEl[p]) * ray3.R);
				}
			}
		}
		#endregion
	}
}
