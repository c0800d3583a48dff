using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.Maths;
using devDept.Geometry;

namespace Insight.Geometry
{
	public partial class Geometry
	{
		/// <summary>
		/// Gets the minimum and maximum coordinate for a bounding box.
		/// Entities without a bounding box are skipped.
		/// </summary>
		/// <param name="entities">list of entities</param>
		/// <param name="minPoint">the minimum point </param>
		/// <param name="maxPoint">the maximum point </param>
		/// <param name="angleFromX">the angle from the x-axis (useful for rotating bounding box, etc)</param>
		internal static void CalcBoundingBox(List<Entity> entities, out Point3D minPoint, out Point3D maxPoint, double angleFromX = 0.0)
		{
			#region Check For Unset Entities and Assign Bounding Box
			// A null or empty list yields the unit box from (0,0,0) to (1,1,1).
			if (entities != null && entities.Count > 0)
			{
				Entity e = entities[0];
				// Starts at infinities. If no entity has a box, the infinities are returned.
				minPoint = new Point3D(Double.PositiveInfinity, Double.PositiveInfinity, Double.PositiveInfinity);
				maxPoint = new Point3D(Double.NegativeInfinity, Double.NegativeInfinity, Double.NegativeInfinity);

				#region Check For Geometry With Angular Offset From X-Axis (Rotate About Z)

				// extract the rotation matrix about the z-axis
				double cosA = Math.Cos(Utilities.deg2rad(angleFromX));
				// This rotates points by -angleFromX about Z. At 90 degrees, x' = y and y' = -x.
				double sinA = Math.Sin(Utilities.deg2rad(angleFromX));

				double xmin, xmax, ymin, ymax;
				// rotate the bounding box about the z axis
				Point2D[] rotatedPointMin_Max = new Point2D[4] { new Point2D(), new Point2D(), new Point2D(), new Point2D() };

				for (int i = 0; i < entities.Count; i++)
				{
					e = entities[i];

					// Entities without a box do not contribute.
					if (e.BoxMax != null)
					{
						// All four XY corners are rotated because any of them can give an extreme
						// of the rotated box. Z is not affected.
						rotatedPointMin_Max[0].X = (e.BoxMin.X * cosA) + (e.BoxMin.Y * sinA);
						rotatedPointMin_Max[1].X = (e.BoxMax.X * cosA) + (e.BoxMin.Y * sinA);
						rotatedPointMin_Max[2].X = (e.BoxMin.X * cosA) + (e.BoxMax.Y * sinA);
						rotatedPointMin_Max[3].X = (e.BoxMax.X * cosA) + (e.BoxMax.Y * sinA);

						rotatedPointMin_Max[0].Y = (0 - e.BoxMin.X * sinA) + (e.BoxMin.Y * cosA);
						rotatedPointMin_Max[1].Y = (0 - e.BoxMax.X * sinA) + (e.BoxMin.Y * cosA);
						rotatedPointMin_Max[2].Y = (0 - e.BoxMin.X * sinA) + (e.BoxMax.Y * cosA);
						rotatedPointMin_Max[3].Y = (0 - e.BoxMax.X * sinA) + (e.BoxMax.Y * cosA);

						xmin = Utilities.Min4(rotatedPointMin_Max[0].X, rotatedPointMin_Max[1].X, rotatedPointMin_Max[2].X, rotatedPointMin_Max[3].X);
						xmax = Utilities.Max4(rotatedPointMin_Max[0].X, rotatedPointMin_Max[1].X, rotatedPointMin_Max[2].X, rotatedPointMin_Max[3].X);
						ymin = Utilities.Min4(rotatedPointMin_Max[0].Y, rotatedPointMin_Max[1].Y, rotatedPointMin_Max[2].Y, rotatedPointMin_Max[3].Y);
						ymax = Utilities.Max4(rotatedPointMin_Max[0].Y, rotatedPointMin_Max[1].Y, rotatedPointMin_Max[2].Y, rotatedPointMin_Max[3].Y);

						if (xmin < minPoint.X)
							minPoint.X = xmin;

						if (xmax > maxPoint.X)
							maxPoint.X = xmax;

						if (ymin < minPoint.Y)
							minPoint.Y = ymin;

						if (ymax > maxPoint.Y)
							maxPoint.Y = ymax;
						if (e.BoxMin.Z < minPoint.Z)
							minPoint.Z = e.BoxMin.Z;

						if (e.BoxMax.Z > maxPoint.Z)
							maxPoint.Z = e.BoxMax.Z;
					}
				}
				#endregion
			}
			#endregion
			#region Else Create Default Bounding Box (Unit Box)
			// Assign a default bounding box between 0 and 1
			else
			{
				minPoint = new Point3D(0.0, 0.0, 0.0);
				maxPoint = new Point3D(1.0, 1.0, 1.0);
			}
			#endregion
		}

        /// <summary>
        ///	Gets the minimum and maximum bounding box coordinate for ALL geometry in the list "geometries". Serves as a helper function and assigns the bounding boxes to references MinPoint & MaxPoint
        /// </summary>
        /// <param name="minPoint">the reference minimum point</param>
        /// <param name="maxPoint">the reference maximum point</param>
        /// <param name="angleFromX">the angle from the x-axis (useful for rotating bounding box, etc, default = 0)</param>
        /// <param name="geometries">The geometries that need to be contained in the bounding box (optional parameter)</param>
        internal static void AllGeometryBoundingBox(out Point3D minPoint, out Point3D maxPoint, double angleFromX = 0.0, List<Geometry> geometries = null)
        {
            minPoint = new Point3D();
            maxPoint = new Point3D();

            if (geometries == null)
                geometries = Project.Current.Geometry.ToList();

            if (geometries.Count > 0)
            {
                // At angle 0 the cached MinPoint/MaxPoint are used; other angles recompute from
                // entities. The first geometry is always included; later ones only when they have
                // entities.
                if (angleFromX == 0.0)
                {
                    minPoint = new Point3D(geometries[0].MinPoint.X, geometries[0].MinPoint.Y, geometries[0].MinPoint.Z);
                    maxPoint = new Point3D(geometries[0].MaxPoint.X, geometries[0].MaxPoint.Y, geometries[0].MaxPoint.Z);

                    for (int i = 1; i < geometries.Count; i++)
                    {
                        if (geometries[i].Entities.Count > 0)
                        {
                            minPoint = Utilities.GetMinPoint(minPoint, geometries[i].MinPoint);
                            maxPoint = Utilities.GetMaxPoint(maxPoint, geometries[i].MaxPoint);
                        }
                    }
                }
                else
                {
                    BoundingBox box = geometries[0].CalcBoundingBox(angleFromX);
                    minPoint = box.MinPoint;
                    maxPoint = box.MaxPoint;

                    for (int i = 1; i < geometries.Count; i++)
                    {
                        if (geometries[i].Entities.Count > 0)
                        {
                            box = geometries[i].CalcBoundingBox(angleFromX);
                            minPoint = Utilities.GetMinPoint(minPoint, box.MinPoint);
                            maxPoint = Utilities.GetMaxPoint(maxPoint, box.MaxPoint);
                        }
                    }
                }
            }
        }
	}
}
