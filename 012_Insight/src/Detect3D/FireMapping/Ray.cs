using System;
using Insight.Rays;
using Insight.Common;
using static System.Math;

namespace Detect3D.FireMapping
{
	/// <summary>
	/// Basic ray for ray tracing.
	/// </summary>
	internal class Ray : Insight.Rays.Ray
	{
		private RayMesh level0Mesh;
		internal RayMesh Level0Mesh { get => level0Mesh; set => level0Mesh = value; }

		#region "Constructors"
		/// <summary>
		/// Without a level-0 mesh no spherical coordinates are computed, so Az, El and R keep their
		/// defaults.
		/// </summary>
		internal Ray() : this(null, 0, 0, 0) { }

		internal Ray(RayMesh level0Mesh, int i, int j, int level, bool calcSphericals = true, bool calcCartesians = false)
		{
			this.Level0Mesh = level0Mesh;
			this.Level = level;
			this.I = i;
			this.J = j;
			// Only compute spherical coordinates when passed a non-null level0 mesh to 
			// get spacing parameters
			if (Level0Mesh != null && calcSphericals)
				this.CalcSphericalCoordinates();

			// NaN marks both minimums as not yet computed.
			this.MinTrianglePlaneAngle = double.NaN;
			this.MinTriangleOffset = double.NaN;
			if (calcCartesians)
				this.CalcCartesianCoordinates();
		}

		internal Ray(RayMesh level0Mesh, int i, int j, int level, double az, double el, double r, bool calcCartesians = false)
		{
			this.Level0Mesh = level0Mesh;
			this.Level = level;
			this.I = i;
			this.J = j;

			this.Az = az;
			this.El = el;
			this.R = r;

			this.MinTrianglePlaneAngle = double.NaN;
			this.MinTriangleOffset = double.NaN;
			if (calcCartesians)
				this.CalcCartesianCoordinates();
		}
		#endregion

		#region "Coordinate Calculations"
		/// <summary>
		/// Calculate spherical coordinate representation of the ray
		/// (azimuth, elevation, and radius)
		/// </summary>
		internal void CalcSphericalCoordinates()
		{
			var level_powerTwo = 1d / Utilities.IntegerPower(2d, Level);
			int i_min = (int)Math.Floor(level_powerTwo * I);
			int j_min = (int)Math.Floor(level_powerTwo * J);
			double horHalfAngle = Level0Mesh.Model.FOVType == FOVType.Rotated ? 0 : -Level0Mesh.Model.HorizAngle;
			// Az is the azimuth of the ray, the angle measured relative to 
			// the base plane of the FOV, or the port sector of the FOV
			Az = horHalfAngle + I * Level0Mesh.DeltaAz * level_powerTwo;
			// The downward half angle is 0 for port sector, and -DownAngle for all
			// other FOV types
			double downHalfAngle = Level0Mesh.Model.FOVType == FOVType.Rotated ? 0 : -Level0Mesh.Model.DownAngle;
			// El is the elevation of the ray, measured above the down half-angle
			// plane of the FOV, or the downward/port directed plane of the FOV.
			El = (downHalfAngle) + J * Level0Mesh.DeltaEl[i_min] * level_powerTwo;

			// Handle some boundary conditions. In panoramic view, azimuth rays that are 
			// close to 2pi (with no pseudo-rays beyond), must set to exact values to
			// ensure azimuthal endpoints align
			if (level0Mesh.Model.FOVType == FOVType.Rotated)
			{
				// Summing I * DeltaAz can miss 2π by rounding, so the last column is pinned to
				// exactly 2π.
				if (i_min == Level0Mesh.naz - 1)
					Az = 2 * PI;

				// The top row outside the limiter azimuths is pinned to the CalcTheta0 bound.
				if (j_min == (Level0Mesh.nel - 1) && !Level0Mesh.Model.FOVLimiterWithinAzimuth(Az))
					El = Level0Mesh.Model.CalcTheta0(Az);
			}

			// Get the distance to the model surface along this azimuth and elevation
			R = Level0Mesh.Model.CalcFOVRadius(Az, El, false);
		}

		/// <summary>
		/// Calculates Cartesian coordinates for the ray.
		/// </summary>
		internal override void CalcCartesianCoordinates()
		{
			if (level0Mesh.Model.FOVType == FOVType.Rotated)
			{
				base.CalcCartesianCoordinates();
				return;
			}
			// Here Az turns from +z toward +x and El lifts toward +y, so Az = El = 0 gives (0, 0,
			// R).
			x = R * Math.Cos(El) * Math.Sin(Az);
			y = R * Math.Sin(El);
			z = R * Math.Cos(El) * Math.Cos(Az);
		}

		/// <summary>
		/// Converts the spherical coordinates of this ray into a set of cartesian coordinates
		/// in the back-transformed (i.e. not relative to the location and pointing of the detector) 
		/// coordinate space relative to a given detector.
		/// </summary>
		/// <param name="detector">Detector to be transformed to</param>
		internal void CalcCartesianCoordinates(FlameDetector detector)
		{
			if (level0Mesh.Model.FOVType == FOVType.Rotated)
			{
				Utilities.sph2cart(Az, El, R, out y, out z, out x);
			}
			else
			{
				// Az = El = 0 gives (R, 0, 0), so before rotation the boresight lies along +x and
				// El lifts toward +z.
				y = R * Math.Cos(El) * Math.Sin(Az);
				z = R * Math.Sin(El);
				x = R * Math.Cos(El) * Math.Cos(Az);
			}

			// Rotate cartesian coords to point estimator orientation
			double xtemp = x * detector.CosEl - z * detector.SinEl;
			double ytemp = y;
			double ztemp = x * detector.SinEl + z * detector.CosEl;
			x = xtemp * detector.CosAz - ytemp * detector.SinAz;
			y = xtemp * detector.SinAz + ytemp * detector.CosAz;
			z = ztemp;

			// Shift cartesian coords of point estimator to estimated location
			x += detector.Origin.X;
			y += detector.Origin.Y;
			z += detector.Origin.Z;
		}
		#endregion
	}
}
