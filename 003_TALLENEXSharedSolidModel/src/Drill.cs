/*
 * Cuts holes through a BrepSolid by adding new topology to it. DrillHole finds the faces nearest
 * the two hole centres, snaps the centres onto those surfaces, and picks a round, countersunk,
 * round-slot or rectangular cutter from the Hole shape, slot vector and radii. Each cutter builds
 * vertices and edges at both ends of the hole, adds an inner loop to the start and end faces, and
 * adds side faces whose loops reuse those same edges. Every new edge is added once as Forward and
 * once as Reversed, so each one bounds two loops in opposite senses.
 */
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
	/// <summary>
	/// Drill is a static class which has methods to drill
	/// round, countersunk, slotted and rectangular holes
	/// in BrepSolids.
	/// </summary>
	public static class Drill
	{
		#region Nested class Hole ---

		/// <summary>
		/// One end of a hole. DrillHole reads Shape, Centre, Radius and SlotVector; Normal is
		/// stored but not read there. Shape is matched against the characters 'O' and 'S'.
		/// </summary>
		public struct Hole
		{
			public char Shape;
			public Vector3 Centre;
			public Vector3 Normal;
			public double Radius;
			/// <summary>
			/// Null selects a plain round hole. When set, its direction orients the slot and its
			/// length sets the slot length.
			/// </summary>
			public Vector3? SlotVector;

			public Hole(char shape, Vector3 centre, Vector3 normal, double radius)
			{
				Shape = shape;
				Centre = centre;
				Normal = normal;
				Radius = radius;
				// A struct constructor must assign every field, so the slot is cleared here and
				// must be set afterwards to drill a slot.
				SlotVector = null;
			}

			public override string ToString()
			{
				return string.Format("Shape = {0}; Centre = {1}; Normal = {2}, Radius = {3}",
					Shape, Centre, Normal, Radius);
			}
		}

		#endregion

		/// <summary>
		/// Serves as the tolerance for treating two radii as equal, and for deciding whether a
		/// countersink takes up the whole depth.
		/// </summary>
		private const double HoleDepthTol = 0.001;
		/// <summary>
		/// Drill a hole in a Brep
		/// </summary>
		/// <param name="brep">A Brep with holes</param>
		/// <param name="startHole">A description of the start hole</param>
		/// <param name="endHole">A description of the end hole</param>
		/// <returns><c><i>true</i></c> if successful, or <c><i>false</i></c> otherwise</returns>
		public static bool DrillHole(BrepSolid brep, Hole startHole, Hole endHole)
		{
			bool ok = false;

			// The hole runs from the start centre towards the end centre. Faces are looked for
			// outward from each centre: backwards from the start, forwards from the end.
			Vector3 vecZ = endHole.Centre - startHole.Centre;
			vecZ = vecZ.GetNormalizedCopy();
			double testDist = 0.1;
			Face startFace = null;
			// Widens the search distance in steps of 0.1 while it stays below 3.0. If either
			// search finds nothing, ok stays false and the brep is left untouched.
			while (startFace == null && testDist < 3.0)
			{
				startFace = brep.FindFace(startHole.Centre, -vecZ, testDist);
				testDist += 0.1;
			}
			testDist = 0.1;
			Face endFace = null;
			while (endFace == null && testDist < 3.0)
			{
				endFace = brep.FindFace(endHole.Centre, vecZ, testDist);
				testDist += 0.1;
			}
			if (startFace != null && endFace != null)
			{
				// Projects each centre to surface parameters and back, so the hole ends lie
				// exactly on the found surfaces.
				Vector2 paramStart = startFace.Surface.NearParameters(startHole.Centre);
				Vector3 startPos = startFace.Surface.EvaluatePosition(paramStart);
				Vector2 paramEnd = endFace.Surface.NearParameters(endHole.Centre);
				Vector3 endPos = endFace.Surface.EvaluatePosition(paramEnd);
				if (startHole.SlotVector == null)
				{
					if (startHole.Shape == 'O')
					{
						// Builds a reference direction perpendicular to the hole axis. If the X
						// axis is nearly parallel to the axis, the cross product is short (squared
						// length under 0.2), so the Y axis is used instead.
						Vector3 vecHole = Vector3.XAxis * vecZ;
						if (vecHole.LengthSquared() < 0.2)	// 0.447^2
							vecHole = Vector3.YAxis * vecZ;
						vecHole = vecHole.GetNormalizedCopy();

						// Radii equal within tolerance give a straight hole. Unequal radii give a
						// countersink at the larger end. Another shape with no slot vector leaves
						// ok false.
						if (System.Math.Abs(startHole.Radius - endHole.Radius) < HoleDepthTol)
						{
							ok = DrillRoundHole(brep, startPos, endPos, vecZ, startHole.Radius,
								startFace, endFace, vecHole);
						}
						else if (startHole.Radius > endHole.Radius)
						{
							// The countersunk cutter doubles this value to get the mouth radius. A
							// start radius of 6 passes 3, which gives a mouth of 6 narrowing to a
							// bore of 3.
							double countersink = 0.5 * startHole.Radius;
							ok = DrillCountersunkHole(brep, startPos, endPos, vecZ, countersink,
								startFace, endFace, vecHole);
						}
						else
						{
							double countersink = 0.5 * endHole.Radius;
							// The end radius is larger, so the axis, positions and faces are
							// swapped and the countersink is cut from the end face.
							vecZ = -vecZ;
							Vector3 pos = startPos; startPos = endPos; endPos = pos;
							Face face = startFace; startFace = endFace; endFace = face;
							ok = DrillCountersunkHole(brep, startPos, endPos, vecZ, countersink,
								startFace, endFace, vecHole);
						}
					}
				}
				else
				{
					Vector3 slotVector = (Vector3)startHole.SlotVector;
					// The slot's local frame: vecX runs along the slot and vecY lies across it,
					// perpendicular to the hole axis.
					Vector3 vecX = slotVector.GetNormalizedCopy();
					Vector3 vecY = vecX * vecZ;
					vecY = vecY.GetNormalizedCopy();
					// The slot is handed on as its length along the X axis. The cutters map (x, y)
					// to x·vecX + y·vecY, so a length of 10 gives (10, 0) and the slot lies along
					// vecX. Only the start radius is used.
					Vector3 slotVect = (startHole.SlotVector.Value.Length()) * Vector3.XAxis;
					if (startHole.Shape == 'O')
					{
						ok = DrillRoundSlot(brep, startPos, endPos, startHole.Radius,
							startFace, endFace, vecX, vecY, slotVect, 0.0);
					}
					else if (startHole.Shape == 'S')
					{
						ok = DrillRectangularHole(brep, startPos, endPos, startHole.Radius,
							startFace, endFace, vecX, vecY, slotVect, 0.0);
					}
				}
			}
			return ok;
		}

		/// <summary>
		/// Drill a round hole
		/// </summary>
		/// <returns><c><i>true</i></c> if successful, or <c><i>false</i></c> otherwise</returns>
		public static bool DrillRoundHole(BrepSolid brep, Vector3 startPos, Vector3 endPos,
			Vector3 vecHole, double radius, Face startFace, Face endFace, Vector3 vecX)
		{
			bool ok = false;
			if (startFace != null && endFace != null)
			{
				Vertex[] vertex = new Vertex[2];
				// One seam vertex per end circle, offset by the radius along vecX. Each circular
				// edge starts and ends at that vertex.
				vertex[0] = new Vertex(startPos + radius * vecX, Vertex.Whereabouts.Internal);
				vertex[1] = new Vertex(endPos + radius * vecX, Vertex.Whereabouts.Internal);
				Edge[] edge = new Edge[2];
				// The start arc takes the reversed axis as its normal and the end arc the forward
				// axis, giving the two circles opposite senses.
				edge[0] = new Edge(vertex[0], vertex[0], new Arc(startPos, -vecHole, radius));
				edge[1] = new Edge(vertex[1], vertex[1], new Arc(endPos, vecHole, radius));

				// Find loops bounding hole
				Loop loop = startFace.AddLoop();
				Loop endLoop = endFace.AddLoop();
				// Each circle becomes an inner loop of the face it pierces, added Reversed. The
				// same edge is added Forward to the hole face below.
				loop.AddCoedge(edge[0], Coedge.Direction.Reversed);
				endLoop.AddCoedge(edge[1], Coedge.Direction.Reversed);

				// Create face and cylinder along hole
				Face face = new Face(new Cone(startPos, vecHole, radius, -90.0));
				brep.AddFace(face);
				loop = face.AddLoop();
				endLoop = face.AddLoop();
				loop.AddCoedge(edge[0], Coedge.Direction.Forward);
				endLoop.AddCoedge(edge[1], Coedge.Direction.Forward);
				ok = true;
			}
			return ok;
		}

		/// <summary>
		/// Drill a round slot
		/// </summary>
		public static bool DrillRoundSlot(BrepSolid brep, Vector3 startPos, Vector3 endPos, double radius,
			Face startFace, Face endFace, Vector3 vecX, Vector3 vecY, Vector3 slotVector, double slotOffset)
		{
			bool ok = false;
			if (startFace != null && endFace != null)
			{
				Vector3 vecZ = (endPos - startPos);
				vecZ = vecZ.GetNormalizedCopy();
				double x = slotVector.X;
				double y = slotVector.Y;
				double length = slotVector.Length();

				// Turns the 2D slot vector into 3D directions along and across the slot. For (10,
				// 0), vecSlotX becomes vecX and vecSlotY becomes vecY once normalized.
				Vector3 vecSlotX = x * vecX + y * vecY;
				Vector3 vecSlotY = (-y * vecX + x * vecY);
				vecSlotX.Normalize();
				vecSlotY.Normalize();

				// slotOffset moves the slot along its length. With length 10 and offset 0 both
				// ends sit 5 from the centre; with offset 1 they sit at +6 and -4.
				double xLow = 0.5 * length + slotOffset, xHigh = 0.5 * length - slotOffset;
				// Create a rectangular slot with 4 vertices for each face of slot
				Vertex[] startVertex = new Vertex[4];
				// Corners in the order (+x,+y), (-x,+y), (-x,-y), (+x,-y). The edge and face
				// indices below all rely on this order.
				Vector3[] startPosn = {startPos + xLow * vecSlotX + radius * vecSlotY,
									   startPos - xHigh * vecSlotX + radius * vecSlotY,
									   startPos - xHigh * vecSlotX - radius * vecSlotY,
									   startPos + xLow * vecSlotX - radius * vecSlotY};
				for (int i = 0; i < 4; i++)
				{
					startVertex[i] = new Vertex(startPosn[i], Vertex.Whereabouts.Boundary);
				}
				Vertex[] endVertex = new Vertex[4];
				Vector3[] endPosn = {endPos + xLow * vecSlotX + radius * vecSlotY,
									 endPos - xHigh * vecSlotX + radius * vecSlotY,
									 endPos - xHigh * vecSlotX - radius * vecSlotY,
									 endPos + xLow * vecSlotX - radius * vecSlotY};
				for (int i = 0; i < 4; i++)
				{
					endVertex[i] = new Vertex(endPosn[i], Vertex.Whereabouts.Boundary);
				}

				Edge[] rectEdge = new Edge[4];
				for (int i = 0; i < 4; i++)
				{
					// Runs from each start corner to the matching end corner. No curve object is
					// given.
					rectEdge[i] = new Edge(startVertex[i], endVertex[i], null);
				}

				// Create 8 external ribs: 4 straight and 4 circular
				Edge[] startEdge = new Edge[4];
				startEdge[0] = new Edge(startVertex[0], startVertex[1], null);
				// Edges 0 and 2 are the straight sides. Edges 1 and 3 are semicircular arcs of the
				// slot radius, centred on the two ends of the slot.
				startEdge[1] = new Edge(startVertex[1], startVertex[2], new Arc(startPos - xHigh * vecSlotX, -vecZ, radius));
				startEdge[2] = new Edge(startVertex[2], startVertex[3], null);
				startEdge[3] = new Edge(startVertex[3], startVertex[0], new Arc(startPos + xLow * vecSlotX, -vecZ, radius));

				Edge[] endEdge = new Edge[4];
				endEdge[0] = new Edge(endVertex[0], endVertex[1], null);
				endEdge[1] = new Edge(endVertex[1], endVertex[2], new Arc(endPos - xHigh * vecSlotX, -vecZ, radius));
				endEdge[2] = new Edge(endVertex[2], endVertex[3], null);
				endEdge[3] = new Edge(endVertex[3], endVertex[0], new Arc(endPos + xLow * vecSlotX, -vecZ, radius));

				// Create 4 surfaces bounding the sides of the slot
				Face[] slotFace = new Face[4];
				// Side face i lies under start edge i: planes for the straight sides, and -90
				// degree cones (cylinders) for the rounded ends.
				slotFace[0] = new Face(new Plane(startPosn[0], -vecSlotY));
				slotFace[1] = new Face(new Cone(startPos - xHigh * vecSlotX, vecZ, radius, -90.0));
				slotFace[2] = new Face(new Plane(startPosn[2], vecSlotY));
				slotFace[3] = new Face(new Cone(startPos + xLow * vecSlotX, vecZ, radius, -90.0));

				brep.AddFaces(slotFace);

				// Find loops bounding slot
				Loop startLoop = startFace.AddLoop();
				Loop endLoop = endFace.AddLoop();
				for (int i = 0; i < 4; i++)
				{
					// The start loop takes the rim edges in reverse order, each Reversed; the end
					// loop takes them in order, each Forward. The side faces then use the opposite
					// sense for each edge.
					startLoop.AddCoedge(startEdge[3 - i], Coedge.Direction.Reversed);
					endLoop.AddCoedge(endEdge[i], Coedge.Direction.Forward);
				}
				for (int i = 0; i < 4; i++)
				{
					// Each side loop runs down end edge i, back along connecting edge i, and
					// across start edge i. It is closed below by connecting edge i+1, wrapping
					// from 3 to 0.
					Loop loop = slotFace[i].AddLoop();
					loop.AddCoedge(endEdge[i], Coedge.Direction.Reversed);
					loop.AddCoedge(rectEdge[i], Coedge.Direction.Reversed);
					loop.AddCoedge(startEdge[i], Coedge.Direction.Forward);
				}

				// Close the loop of each side face with the next straight edge
				slotFace[0].LoopList[0].AddCoedge(rectEdge[1], Coedge.Direction.Forward);
				slotFace[1].LoopList[0].AddCoedge(rectEdge[2], Coedge.Direction.Forward);
				slotFace[2].LoopList[0].AddCoedge(rectEdge[3], Coedge.Direction.Forward);
				slotFace[3].LoopList[0].AddCoedge(rectEdge[0], Coedge.Direction.Forward);
				ok = true;
			}
			return ok;
		}

		/// <summary>
		/// Drill a rectangular hole
		/// </summary>
		public static bool DrillRectangularHole(BrepSolid brep, Vector3 startPos, Vector3 endPos, double radius,
			Face startFace, Face endFace, Vector3 vecX, Vector3 vecY, Vector3 slotVector, double slotOffset)
		{
			bool ok = false;
			if (startFace != null && endFace != null)
			{
				Vector3 vecZ = (endPos - startPos);
				// vecZ is not used again in this method.
				vecZ.GetNormalizedCopy();
				Vector3 vecSlotX = vecX, vecSlotY = vecY;
				double xLow = radius, xHigh = radius;
				double x = slotVector.X;
				double y = slotVector.Y;
				double length = slotVector.Length();
				// A zero slot vector gives a square of half-side radius aligned with vecX and
				// vecY. With radius 2, the corners sit at ±2 along each direction.
				if (slotVector.LengthSquared() > 0.0)
				{
					// slotVector is given as a 2D vector in the xy-plane of this face
					vecSlotX = x * vecX + y * vecY;
					vecSlotY = (-y * vecX + x * vecY);
					vecSlotX.Normalize();
					vecSlotY.Normalize();
					xLow = 0.5 * length + slotOffset;
					xHigh = 0.5 * length - slotOffset;
				}

				// Create a rectangular slot With 4 vertices For Each Face Of slot
				Vertex[] startVertex = new Vertex[4];
				Vector3[] startPosn = {startPos + xLow * vecSlotX + radius * vecSlotY,
										startPos - xHigh * vecSlotX + radius * vecSlotY,
										startPos - xHigh * vecSlotX - radius * vecSlotY,
										startPos + xLow * vecSlotX - radius * vecSlotY};
				for (int i = 0; i < 4; i++)
				{
					startVertex[i] = new Vertex(startPosn[i], Vertex.Whereabouts.Boundary);
				}
				Vertex[] endVertex = new Vertex[4];
				Vector3[] endPosn = {endPos + xLow * vecSlotX + radius * vecSlotY,
										endPos - xHigh * vecSlotX + radius * vecSlotY,
										endPos - xHigh * vecSlotX - radius * vecSlotY,
										endPos + xLow * vecSlotX - radius * vecSlotY};
				for (int i = 0; i < 4; i++)
				{
					endVertex[i] = new Vertex(endPosn[i], Vertex.Whereabouts.Boundary);
				}

				Edge[] vertEdge = new Edge[4];
				for (int i = 0; i < 4; i++)
				{
					vertEdge[i] = new Edge(startVertex[i], endVertex[i], null);
				}

				// Create 8 external ribs, all straight
				Edge[] startEdge = new Edge[4];
				startEdge[0] = new Edge(startVertex[0], startVertex[1], null);
				startEdge[1] = new Edge(startVertex[1], startVertex[2], null);
				startEdge[2] = new Edge(startVertex[2], startVertex[3], null);
				startEdge[3] = new Edge(startVertex[3], startVertex[0], null);

				Edge[] endEdge = new Edge[4];
				endEdge[0] = new Edge(endVertex[0], endVertex[1], null);
				endEdge[1] = new Edge(endVertex[1], endVertex[2], null);
				endEdge[2] = new Edge(endVertex[2], endVertex[3], null);
				endEdge[3] = new Edge(endVertex[3], endVertex[0], null);

				// Create 4 surfaces bounding the sides of the slot
				Face[] slotFace = new Face[4];
				// Normals for side faces 0 to 3. Each plane passes through start corner i, and its
				// normal points away from the opposite side of the rectangle.
				Vector3[] faceVec = { -vecSlotY, vecSlotX, vecSlotY, -vecSlotX };
				for (int i = 0; i < 4; i++)
				{
					slotFace[i] = new Face(new Plane(startPosn[i], faceVec[i]));
				}

				brep.AddFaces(slotFace);

				// Find loops bounding slot
				Loop startLoop = startFace.AddLoop();
				Loop endLoop = endFace.AddLoop();
				for (int i = 0; i < 4; i++)
				{
					startLoop.AddCoedge(startEdge[3 - i], Coedge.Direction.Reversed);
					endLoop.AddCoedge(endEdge[i], Coedge.Direction.Forward);
				}
				Loop loop = null;
				// The first three side loops are built here. Face 3 is written out below because
				// it must wrap back to vertEdge[0].
				for (int i = 0; i < 3; i++)
				{
					loop = slotFace[i].AddLoop();
					loop.AddCoedge(vertEdge[i], Coedge.Direction.Reversed);
					loop.AddCoedge(startEdge[i], Coedge.Direction.Forward);
					loop.AddCoedge(vertEdge[i + 1], Coedge.Direction.Forward);
					loop.AddCoedge(endEdge[i], Coedge.Direction.Reversed);
				}
				loop = slotFace[3].AddLoop();
				loop.AddCoedge(vertEdge[3], Coedge.Direction.Reversed);
				loop.AddCoedge(startEdge[3], Coedge.Direction.Forward);
				loop.AddCoedge(vertEdge[0], Coedge.Direction.Forward);
				loop.AddCoedge(endEdge[3], Coedge.Direction.Reversed);
				ok = true;
			}
			return ok;
		}

		/// <summary>
		/// Drill a countersunk round hole
		/// </summary>
		/// <returns><c><i>true</i></c> if successful, or <c><i>false</i></c> otherwise</returns>
		public static bool DrillCountersunkHole(BrepSolid brep, Vector3 startPos, Vector3 endPos,
			Vector3 vecHole, double radius, Face startFace, Face endFace, Vector3 vecX)
		{
			bool ok = false;
			if (startFace != null && endFace != null)
			{
				// l is the hole depth. radius is half the mouth radius, and the 45 degree cone
				// narrows by one unit of radius per unit of depth.
				double l = (startPos - endPos).Length();
				// If the cone reaches the far face before narrowing to radius, the whole hole is
				// conical. With radius 3 and depth 2, the mouth is 6 and the exit is 4.
				if (radius > l - HoleDepthTol)
				{
					// only the countersink will be made
					double bigRadius = 2.0 * radius;
					double smallRadius = bigRadius - l;
					Vertex[] vertex = new Vertex[2];
					vertex[0] = new Vertex(startPos + bigRadius * vecX, Vertex.Whereabouts.Internal);
					vertex[1] = new Vertex(endPos + smallRadius * vecX, Vertex.Whereabouts.Internal);
					Edge[] edge = new Edge[2];
					edge[0] = new Edge(vertex[0], vertex[0], new Arc(startPos, -vecHole, bigRadius));
					edge[1] = new Edge(vertex[1], vertex[1], new Arc(endPos, vecHole, smallRadius));

					// Find loops bounding hole
					Loop loop = startFace.AddLoop();
					Loop endLoop = endFace.AddLoop();
					loop.AddCoedge(edge[0], Coedge.Direction.Reversed);
					endLoop.AddCoedge(edge[1], Coedge.Direction.Reversed);

					// Create cone along hole
					Face face = new Face(new Cone(startPos, vecHole, bigRadius, -45.0));
					brep.AddFace(face);
					loop = face.AddLoop();
					endLoop = face.AddLoop();
					loop.AddCoedge(edge[0], Coedge.Direction.Forward);
					endLoop.AddCoedge(edge[1], Coedge.Direction.Forward);
				}
				else
				{
					// Otherwise a cone narrows from 2·radius to radius over a depth of radius, and
					// a cylinder runs on to the end face. With radius 3 and depth 10, the cone
					// goes 6 to 3 over 3 units, then the cylinder runs 7.
					double bigRadius = 2.0 * radius;
					double smallRadius = radius;
					double extraRadius = radius;
					Vector3 centrePos = startPos + radius * vecHole;
					Vertex[] vertex = new Vertex[3];
					vertex[0] = new Vertex(startPos + bigRadius * vecX, Vertex.Whereabouts.Internal);
					vertex[1] = new Vertex(endPos + smallRadius * vecX, Vertex.Whereabouts.Internal);
					vertex[2] = new Vertex(centrePos + extraRadius * vecX, Vertex.Whereabouts.Internal);

					Edge[] edge = new Edge[3];
					edge[0] = new Edge(vertex[0], vertex[0], new Arc(startPos, -vecHole, bigRadius));
					edge[1] = new Edge(vertex[1], vertex[1], new Arc(endPos, vecHole, smallRadius));
					// This middle circle is shared by the two faces: Forward on the cone and
					// Reversed on the cylinder, joining them without an entry on either drilled
					// face.
					edge[2] = new Edge(vertex[2], vertex[2], new Arc(centrePos, vecHole, extraRadius));

					// Find loops bounding hole
					Loop loop = startFace.AddLoop();
					Loop endLoop = endFace.AddLoop();
					loop.AddCoedge(edge[0], Coedge.Direction.Reversed);
					endLoop.AddCoedge(edge[1], Coedge.Direction.Reversed);

					// Create 2 cones along hole
					Face[] face = new Face[2];
					face[0] = new Face(new Cone(startPos, vecHole, bigRadius, -45.0));
					loop = face[0].AddLoop();
					endLoop = face[0].AddLoop();
					loop.AddCoedge(edge[0], Coedge.Direction.Forward);
					endLoop.AddCoedge(edge[2], Coedge.Direction.Forward);

					// Axis reversed from the hole, starting at centrePos. Only the loops built
					// from edges 2 and 1 bound it.
					face[1] = new Face(new Cone(centrePos, -vecHole, radius, -90.0));
					loop = face[1].AddLoop();
					endLoop = face[1].AddLoop();
					loop.AddCoedge(edge[2], Coedge.Direction.Reversed);
					endLoop.AddCoedge(edge[1], Coedge.Direction.Forward);
					brep.AddFaces(face);
				}
				ok = true;
			}
			return ok;
		}
	}
}
