using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Utility;
using Debug = System.Diagnostics.Trace;

namespace TALLENEX.Shared.SolidModel
{
	/// <summary>
	/// Faceted Solid class
	/// </summary>
	public class FacetedSolid : ISolid
	{
		#region Structures and Enums
		private enum Integrity { ValidClosed, ValidOpen, NonManifold, Invalid }
		private enum StitchAlgorithm { VertexDictionary, AllEdges }
		
		/// <summary>
		/// Used to indicate whether to stitch or not.
		/// </summary>
		public enum StitchAction
		{
			NoStitch,
			PerformStitching,
		}
		
		/// <summary>
		/// Facet structure
		/// </summary>
		public struct Facet
		{
			public List<int> Indices;
			public Vector3 Normal;
		}
		
		#endregion
		
		#region Fields
		private List<Vector3> mVertices;	// All the vertices in the solid
		private List<Facet> mFaces;			// All the faces in the solid
		
		/// <summary>
		/// Dictionary of faces keyed against their indices (outer faces only)
		/// </summary>
		private Dictionary<int, List<int>> mOuterFaceDictionary;
		
		/// <summary>
		/// Dictionary of dictionaries: the outer dictionary is keyed by outerface index
		/// The inner dictionary is keyed by inner face index
		/// </summary>
		private Dictionary<int, Dictionary<int, List<int>>> mOuterInnerFacesDictionary;
		#endregion
		
		#region Constructor
		/// <summary>
		/// Used when parsing STL files
		/// </summary>
		/// <param name="vertices">All the vertices forming the solid</param>
		/// <param name="faces">(triangular) faces forming the solid</param>
		public FacetedSolid(List<Vector3> vertices, List<List<int>> faces)
		{
			mVertices = vertices;
			
			// Now to convert the face structure to Facet
			mFaces = new List<Facet>();
			foreach (List<int> indices in faces)
			{
				mFaces.Add(new Facet() { Indices = indices, Normal = Vector3.Zero });
			}
			CalculateFaceNormals();
		}
		
		/// <summary>
		/// Used when parsing the 3DXML files
		/// </summary>
		/// <param name="vertices">All the vertices.</param>
		/// <param name="outerFaceDictionary">Dictionary of all the faces that are NOT within another face.</param>
		/// <param name="outerInnerFacesDictionary">Dictionary of dictionaries. The outer queue ist keyed against all the faces that HAVE
		/// another face within them. The inner queue is keyed against all the faces that are contained within the first.
		/// </param>
		public FacetedSolid(List<Vector3> vertices, Dictionary<int, List<int>> outerFaceDictionary, Dictionary<int, Dictionary<int, List<int>>> outerInnerFacesDictionary)
		{
			mOuterFaceDictionary = outerFaceDictionary;
			mOuterInnerFacesDictionary = outerInnerFacesDictionary;
			mVertices = vertices;
		}
		
		/// <summary>
		/// Creates a new instance of the Faceted Solids.
		/// Used in serialisation
		/// </summary>
		public FacetedSolid()
		{
			mVertices = new List<Vector3>();
			mFaces = new List<Facet>();
		}
		#endregion
		
		#region Properties
		
		/// <summary>
		/// List of vertices
		/// </summary>
		public List<Vector3> Vertices
		{
			get { return mVertices; }
		}
		/// <summary>
		/// List of faces
		/// </summary>
		public List<Facet> Faces
		{
			get { return mFaces; }
		}
		
		#endregion
		
		/// <summary>
		/// Checks the orientation of the facets against the surface normals. Based on Jordan Curve Theorem
		/// </summary>
		/// <returns><c>true</c>, if facet orientation was checked, <c>false</c> otherwise.</returns>
		private bool CheckFacetOrientation(bool[] facetsDone, List<string> edgeList, bool starting)
		{
			bool orientated = true;
			
			// The count before this pass lets the recursive call tell whether the pass made
			// progress; if it did not, the next call starts a new seed from an unconnected part of
			// the mesh.
			int numDone = facetsDone.Count(x => x);
			
			for (int i = 0; i < mFaces.Count; i++)
			{
				if (!facetsDone[i])
				{
					Facet face = mFaces[i];
					int numVertices = face.Indices.Count;
					bool droppedEdge = false;
					bool createdEdge = false;
					
					for (int j = 0; j < numVertices; j++)
					{
						int start = face.Indices[j];
						int finish = face.Indices[(j + 1) % numVertices];
						
						string dropEdge = string.Format("{0} - {1}", start, finish);
						string addEdge = string.Format("{0} - {1}", finish, start);
						
						if (edgeList.Contains(addEdge))
						{
							droppedEdge = true;
						}
						else if (edgeList.Contains(dropEdge))
						{
							createdEdge = true;
						}
					}
					
					if (createdEdge && !droppedEdge)
					{
						List<int> orientedIndices = new List<int>();
						
						for (int j = 0; j < numVertices; j++)
						{
							int start = face.Indices[numVertices - j - 1];
							orientedIndices.Add(start);
						}
						
						face.Indices = orientedIndices;
						
						face.Normal = -face.Normal;
						
						mFaces[i] = face;
					}
					else if (droppedEdge)
					{
						if (createdEdge)
						{
							orientated = false;
						}
					}
					
					// A face is settled once exactly one of the two cases was seen, or when it
					// seeds the walk; faces touching no known edge wait for a later pass.
					if ((droppedEdge != createdEdge) || starting)
					{
						// Now we've figured out the orientation of the individual facet, add the edges into the array, as they can now be ignored for checking the orientation
						for (int j = 0; j < numVertices; j++)
						{
							int start = face.Indices[j];
							int finish = face.Indices[(j + 1) % numVertices];
							string dropEdge = string.Format("{0} - {1}", start, finish);
							string addEdge = string.Format("{0} - {1}", finish, start);
							
							// An edge already present in the opposite direction is now matched by
							// its second face and is removed; one in the same direction is also
							// removed; otherwise it waits for its partner.
							if (edgeList.Contains(addEdge))
							{
								edgeList.Remove(addEdge);
							}
							else if (edgeList.Contains(dropEdge))
							{
								edgeList.Remove(dropEdge);
							}
							else
							{
								edgeList.Add(dropEdge);
							}
						}
						
						facetsDone[i] = true;
						
						starting = false;
					}
				}
			}
			
			// Now if there are still facets left, recurse to check them
			if (facetsDone.Contains(false))
			{
				int newNumDone = facetsDone.Count(x => x);
				
				if (orientated)
				{
					// Recursion stops as soon as a conflict is found, so the facetsDone flags may
					// still hold false on return.
					orientated = CheckFacetOrientation(facetsDone, edgeList, numDone == newNumDone);
				}
			}
			
			return orientated;
		}
		
		/// <summary>
		/// Checks the integrity of the object: Done after parsing
		/// </summary>
		/// <returns>Integrity of the faceted solid</returns>
		/// <remarks>
		/// The algorithm takes the smallest of the vertices bordering the edge as the high vertex
		/// This is to facilitate checking for valid closed object: two edges with the same vertices in reverse order.
		/// 
		/// Open objects are not plausible with this Breps: so they are dropped.
		/// </remarks>
		private Integrity CheckIntegrity()
		{
			Dictionary<long, int> edgeDict = new Dictionary<long, int>();
			Dictionary<long, int> edgeOrientation = new Dictionary<long, int>();
			
			long numVertices = mVertices.Count;
			
			foreach (Facet face in mFaces)
			{
				int numInFace = face.Indices.Count;
				
				for (int i = 0; i < numInFace; i++)
				{
					int start = face.Indices[i];
					int finish = face.Indices[(i + 1) % numInFace];
					
					int maxIndex = Math.Max(start, finish);
					int minIndex = Math.Min(start, finish);
					
					// Packing the unordered edge into one long: with 10 vertices, edge 3-7 and
					// edge 7-3 both give 10 * 7 + 3 = 73, so both sides of a shared edge land on
					// one key.
					long key = numVertices * maxIndex + minIndex;
					// The ordered key keeps direction: 3-7 gives 37 and 7-3 gives 73, so two faces
					// walking an edge the same way collide here.
					long key2 = numVertices * start + finish;
					
					if (edgeDict.ContainsKey(key))
					{
						int value = edgeDict[key];
						edgeDict[key] = value + 1;
					}
					else
					{
						edgeDict.Add(key, 1);
					}
					
					if (edgeOrientation.ContainsKey(key2))
					{
						int direction = edgeOrientation[key2];
						edgeOrientation[key] = direction + 1;
					}
					else
					{
						edgeOrientation.Add(key2, 1);
					}
				}
			}
			
			Integrity solidIntegrity = Integrity.ValidClosed;
			
			// An edge met more than twice ends the scan as non-manifold; an edge met once only
			// downgrades a closed result to open, and never overrides non-manifold.
			foreach (long key in edgeDict.Keys)
			{
				if (edgeDict[key] > 2)
				{
					solidIntegrity = Integrity.NonManifold;
					break;
				}
				else if ((solidIntegrity == Integrity.ValidClosed) && (edgeDict[key] == 1))
				{
					solidIntegrity = Integrity.ValidOpen;
				}
			}
			
			bool edgeOriented = false;
			
			foreach (long key in edgeOrientation.Keys)
			{
				if (edgeOrientation[key] > 1)
				{
					edgeOriented = true;
				}
			}
			
			// Now check the orientation of the facets: they should be in an anti-clct direction
			bool facetsProperlyOriented = true;
			
			// The recursive orientation walk only runs for manifold meshes where some directed
			// edge was used twice, meaning at least two neighbouring faces disagree in winding.
			if (solidIntegrity == Integrity.ValidOpen || solidIntegrity == Integrity.ValidClosed)
			{
				if (edgeOriented)
				{
					bool[] facetsDone = new bool[mFaces.Count];
					
					List<string> edgeList = new List<string>();
					facetsProperlyOriented = CheckFacetOrientation(facetsDone, edgeList, true);
					
					if (!facetsProperlyOriented)
					{
						solidIntegrity = Integrity.Invalid;
					}
				}
			}
			
			return solidIntegrity;
		}
		
		/// <summary>
		/// Calculates the normals for all the faces. Also orientates them
		/// </summary>
		public void CalculateFaceNormals()
		{
			// Now calculate the normals
			for (int i = 0; i < mFaces.Count; i++)
			{
				Facet face = mFaces[i];
				
				// Every index must be within the vertex list, or the lookup throws.
				List<Vector3> vectors = face.Indices.Select(index => mVertices[index]).ToList();
				
				face.Normal = Functions.CalculateNormal(vectors);
				
				// Degenerate faces, such as collinear points, give a zero normal; a fixed axis is
				// used so later plane construction still gets a non-zero direction.
				if (face.Normal == Vector3.Zero)
				{
					face.Normal = Vector3.XAxis; // Won't upset surface evaluation
				}
				else
				{
					// Now check its orientation: make all of them face anti-clockwise
					double area = 0;
					// Rotating the normal onto Z turns the face into the XY plane, so the shoelace
					// sum gives its signed area; a negative area flips the normal to match
					// clockwise winding.
					Quaternion rotQuat = face.Normal.GetRotationTo(Vector3.ZAxis);
					
					for (int j = 0; j < vectors.Count; j++)
					{
						Vector3 c1 = vectors[j];
						Vector3 c2 = vectors[(j + 1) % vectors.Count];
						
						c1 = rotQuat * c1;
						c2 = rotQuat * c2;
						
						// Shoelace term: points (0,0), (1,0) and (0,1) add up to +0.5 for
						// anti-clockwise order.
						area += ((c1.X * c2.Y) - (c2.X * c1.Y)) / 2.0;
					}
					
					if (area < 0)
					{
						face.Normal = -face.Normal;
					}
				}
				
				mFaces[i] = face;
			}
		}
		
		/// <summary>
		/// Same per-face work as the loop above, applied in place through ref, for faces that are
		/// not held in mFaces.
		/// </summary>
		public void CalculateFaceNormals(ref Facet face)
		{
			List<Vector3> vectors = face.Indices.Select(index => mVertices[index]).ToList();
				
			face.Normal = Functions.CalculateNormal(vectors);
			
			if (face.Normal == Vector3.Zero)
			{
				face.Normal = Vector3.XAxis; // Won't upset surface evaluation
				return;
			}
			
			// Now check its orientation: make all of them face anti-clockwise
			double area = 0;
			Quaternion rotQuat = face.Normal.GetRotationTo(Vector3.ZAxis);
			
			for (int j = 0; j < vectors.Count; j++)
			{
				Vector3 c1 = vectors[j];
				Vector3 c2 = vectors[(j + 1) % vectors.Count];
				
				c1 = rotQuat * c1;
				c2 = rotQuat * c2;
				
				area += ((c1.X * c2.Y) - (c2.X * c1.Y)) / 2.0;
			}
			
			if (area < 0)
			{
				face.Normal = -face.Normal;
			}
		}
		
		/// <summary>
		/// Converts to the B Rep solid.
		/// </summary>
		/// <returns>The B Rep equivalent of the faceted solid</returns>
		/// <param name="state">
		/// Indicates whether the solid should be stitched for automatic edge cutting or not
		/// </param>
		public BrepSolid ConvertToBrepSolid(StitchAction state)
		{
			BrepSolid solid = new BrepSolid();
			
			// Must know beforehand if it is valid open or closed: cannot add the vertices on first run
			Integrity integrity = CheckIntegrity();
			
			// Connected open objects will be interpreted as closed!
			// Will need to change this when describing object sections
			if (integrity == Integrity.ValidOpen || integrity == Integrity.ValidClosed)
			{
				// Create the list of vertices
				List<Vertex> vertices = mVertices.Select(x => new Vertex(x)).ToList();
				
				Dictionary<long, Edge> unstitchedEdges = new Dictionary<long, Edge>();
				
				foreach (Facet face in mFaces)
				{
					AddFaceToBrepSolid(solid, vertices, face.Indices, face.Normal, unstitchedEdges);
					
					// Shared vertices and edges: now bound to fail! But it is required if there are no outer faces in the objectfile
					if ((integrity == Integrity.Invalid) || (integrity == Integrity.NonManifold))
					{
						unstitchedEdges.Clear();
					}
				}
				
				// For valid closed objects: stitching should enhance cutting accuracy
				if (state == StitchAction.PerformStitching)
				{
					StitchSolid(solid);
				}
				
				// Coplanar faces are merged last, so faces split into triangles can join after
				// stitching has settled the shared edges.
				Clean.MergeCoplanarFaces(solid, 0.001, 1e-06);
			}
			else
			{
				// Invalid or non-manifold.
				foreach (Facet face in mFaces)
				{
					// Broken meshes give every face its own vertices and edges, so nothing wrong
					// is shared between faces.
					AddFaceToBrepSolid(solid, face.Indices, face.Normal);
				}
			}
			
			return solid;
		}
		
		/// <summary>
		/// Converts to the brep solid, with allowances for voids.
		/// </summary>
		/// <returns>The brep solid with voids.</returns>
		public BrepSolid ConvertToBrepSolidWithVoids(StitchAction state)
		{
			// Outer faces
			Dictionary<int, Facet> outerFaces = new Dictionary<int, Facet>();
			
			// List of faces attached to outerfaces
			Dictionary<int, List<Facet>> outerInnerFaces = new Dictionary<int, List<Facet>>();
			
			// Otherwise do the other faces first
			foreach (KeyValuePair<int, List<int>> kvp in mOuterFaceDictionary)
			{
				Facet face = new Facet() { Indices = kvp.Value, Normal = Vector3.Zero };
				
				CalculateFaceNormals(ref face);
				outerFaces.Add(kvp.Key, face);
			}
			
			foreach (KeyValuePair<int, Dictionary<int, List<int>>> kvp in mOuterInnerFacesDictionary)
			{
				List<Facet> innerFacets = new List<Facet>();
				
				foreach (KeyValuePair<int, List<int>> innerFacet in kvp.Value)
				{
					Facet face = new Facet() { Indices = innerFacet.Value, Normal = Vector3.Zero };
					
					CalculateFaceNormals(ref face);
					
					innerFacets.Add(face);
				}
				
				outerInnerFaces.Add(kvp.Key, innerFacets);
			}
			
			BrepSolid solid = new BrepSolid();
			
			// Create the list of vertices
			List<Vertex> vertices = mVertices.Select(x => new Vertex(x)).ToList();
			
			Dictionary<long, Edge> unstitchedEdges = new Dictionary<long, Edge>();
			
			foreach (KeyValuePair<int, Facet> kvp in outerFaces)
			{
				Facet face = kvp.Value;
				// Each face plane goes through the face's first vertex, so the face needs at least
				// one index.
				Face brepFace = new Face(new Plane(vertices[face.Indices[0]].Position, face.Normal));
				Loop brepLoop = null;
				
				// Add face (in effect: vertices and edges and loops etc..) First create the face, loop, vertices
				AddFaceToBrepSolid(solid, vertices, face.Indices, face.Normal, unstitchedEdges, brepLoop, brepFace);
				
				if (outerInnerFaces.ContainsKey(kvp.Key))
				{
					foreach (Facet innerFace in outerInnerFaces[kvp.Key])
					{
						// Once more: reuse the vertexes created in the face below
						AddFaceToBrepSolid(solid, vertices, innerFace.Indices, innerFace.Normal, unstitchedEdges, brepLoop, brepFace);
					}
				}
				
				// Finally: now add the face to the solid
				solid.AddFace(brepFace);
			}
			
			// For valid closed objects: stitching should enhance cutting accuracy
			if (state == StitchAction.PerformStitching)
			{
				StitchSolid(solid);
			}

			Clean.MergeCoplanarFaces(solid, 0.001, 1e-06);
			
			return solid;
		}
		
		/// <summary>
		/// Stitches the solid. Involves first calculating the normals of the (planar) faces
		/// Then merging the relevant edges.
		/// </summary>
		/// <param name="solid">Solid.</param>
		public static void StitchSolid(BrepSolid solid)
		{
			// Calculate normals
			foreach(Face face in solid.FaceList)
			{
				// Take the coedges to determine the normal
				Loop loop = face.LoopList[0];
				
				// There can only be one outer loop
				List<Vector3> vectors = new List<Vector3>();
				
				foreach (Coedge coEdge in loop.CoedgeList)
				{
					vectors.Add(coEdge.StartVertex.Position);
				}
				
				Vector3 normal = Functions.CalculateNormal(vectors);
				
				Plane surface = face.Surface as Plane;
				
				if (surface != null)
				{
					// Plane faces are rebuilt from their current coedge positions, since stitching
					// compares positions and not vertex objects.
					face.Surface = new Plane(vectors[0], normal);
				}
			}
			
			// Collect the edges into equivalence 'buckets'. All the edges that are equivalent
			// should be stitched.
			#region Stitch everything
			List<Edge> unstitchedEdges = null;
			
			// The first pass matches edges whose end positions coincide exactly; leftover edges
			// are split where another open vertex lies on them, and then the whole list is matched
			// pair by pair.
			if (StitchEdges(solid.EdgeList.ToList(), out unstitchedEdges, solid, StitchAlgorithm.VertexDictionary))
			{
				// Quadratic, but can't be helped
				if (unstitchedEdges.Count > 0)
				{
					if (CreateStitchEdges(unstitchedEdges))
					{
						if (StitchEdges(unstitchedEdges, out unstitchedEdges, solid, StitchAlgorithm.AllEdges))
						{
							if (unstitchedEdges.Count == 0)
							{
								solid.Conditioning |= BrepSolid.ConditioningState.Stitched;
							}
						}
					}
				}
				else
				{
					solid.Conditioning |= BrepSolid.ConditioningState.Stitched;
				}
			}
			#endregion
		}
		
		/// <summary>
		/// Stitches the edges: collect the various edges into 'buckets' so to speak.
		/// </summary>
		/// <param name="edgesList">Complete list of edges.</param>
		/// <param name="unstitchedEdges">Edges that were not stitched together</param>
		/// <param name="solid">Brep solid.</param>
		/// <param name="algorithm">Algorithm to be used.</param>
		/// <returns>True if edges could be stitched properly</returns>
		private static bool StitchEdges(List<Edge> edgesList, out List<Edge> unstitchedEdges, BrepSolid solid, StitchAlgorithm algorithm)
		{
			// Entries in this array are set to null once stitched in the all-edges pass, so the
			// same edge is not matched twice.
			Edge[] edges = edgesList.ToArray();
			int total = edges.Count();
			
			// Create the dictionaries
			Dictionary<Vector3, List<Vertex>> vertexDictionary = new Dictionary<Vector3, List<Vertex>>();
			
			// Add all the edges into the dictionary
			if (algorithm == StitchAlgorithm.VertexDictionary)
			{
				edgesList.ForEach(edge =>
				{
					AddToPositionDictionary(vertexDictionary, edge.StartVertex, edge.EndVertex);
				});
			}
			
			unstitchedEdges = new List<Edge>();
			
			// Now to add all the coedges on them
			try
			{
				for (int i = 0; i < total; i++)
				{
					Edge inEdge = edges[i];
					
					// Should not be stitched twice
					if (inEdge != null)
					{
						// Only edges that still lack a coedge on one side take part.
						if ((inEdge.ForwardCoedge == null) || (inEdge.ReversedCoedge == null))
						{
							// We have two coedges in the bucket: one should definitely fit with the current edge
							List<Edge> potentialEdges = new List<Edge>();
							int limit = 0;
							
							if (algorithm == StitchAlgorithm.VertexDictionary)
							{
								// Use the dictionary to extract the edges... the same vertex could have a zillion edges coming off it
								// Coincident vertices do not give the same hash code and are not equal, thus we need to get the positions
								// of both the edges and extract the relevant vertices
								List<Vertex> startVertices = vertexDictionary[inEdge.StartVertex.Position];
								List<Vertex> endVertices = vertexDictionary[inEdge.EndVertex.Position];
								
								potentialEdges.AddRange(startVertices.SelectMany(vertex => vertex.EdgeList));
								potentialEdges.AddRange(endVertices.SelectMany(vertex => vertex.EdgeList));
								
								limit = potentialEdges.Count();
							}
							else
							{
								limit = total;
							}
							
							for (int j = 0; j < limit; j++)
							{
								Edge outEdge = null;
								
								// Get the edge we're going to stitch with
								if (algorithm == StitchAlgorithm.VertexDictionary)
								{
									outEdge = potentialEdges[j];
								}
								else
								{
									outEdge = edges[j];
								}
								
								// Still need to be non coincident edges
								if ((outEdge != null) && (outEdge != inEdge))
								{
									if ((outEdge.ForwardCoedge == null) || (outEdge.ReversedCoedge == null))
									{
										// A match means both ends coincide, either in the same or
										// the opposite order; flip records the opposite order.
										bool flip = (outEdge.StartVertex.Position == inEdge.EndVertex.Position) && (outEdge.EndVertex.Position == inEdge.StartVertex.Position);
										
										if ( ((outEdge.StartVertex.Position == inEdge.StartVertex.Position) && (outEdge.EndVertex.Position == inEdge.EndVertex.Position)) || flip)
										{
											// Need to change the start/end vertices/edges of the adjacent loops
											Coedge.Direction outEdgeDir = inEdge.ForwardCoedge == null ? Coedge.Direction.Forward : Coedge.Direction.Reversed;
											Coedge coedge = outEdge.ForwardCoedge;
											
											if (outEdge.ForwardCoedge == null)
											{
												coedge = outEdge.ReversedCoedge;
											}
											
											Coedge inner = null;
											
											if (inEdge.ForwardCoedge == null)
											{
												inEdge.ForwardCoedge = coedge;
												inner = inEdge.ForwardCoedge;
											}
											else
											{
												inEdge.ReversedCoedge = coedge;
												inner = inEdge.ReversedCoedge;
											}
											
											coedge.Edge = inEdge;
											
											// Check there is a loop on either side
											Coedge prevCoedge = coedge.PreviousCoedge;
											Coedge nextCoedge = coedge.NextCoedge;
											
											if ((prevCoedge != null) && (nextCoedge != null))
											{
												// The neighbouring coedges in the loop are made to
												// use inEdge's vertices instead of outEdge's, so the
												// loop stays connected after outEdge is emptied.
												Vertex prevEnd = prevCoedge.Orientation == Coedge.Direction.Forward ? prevCoedge.Edge.EndVertex : prevCoedge.Edge.StartVertex;
												Vertex otherVertex = null;
												
												// Fix vertices
												if (outEdge.StartVertex == prevEnd)
												{
													otherVertex = flip ? inEdge.EndVertex : inEdge.StartVertex;
												}
												else
												{
													otherVertex = flip ? inEdge.StartVertex : inEdge.EndVertex;
												}
												
												if (otherVertex.EdgeList.Contains(outEdge))
												{
													otherVertex.EdgeList.Remove(outEdge);
												}
												
												foreach (Edge nextEdge in prevEnd.EdgeList)
												{
													if (nextEdge != outEdge)
													{
														Vertex vertex = null;
														
														if (nextEdge.StartVertex == prevEnd)
														{
															nextEdge.StartVertex = otherVertex;
															vertex = nextEdge.StartVertex;
														}
														else
														{
															nextEdge.EndVertex = otherVertex;
															vertex = nextEdge.EndVertex;
														}
														
														if (!vertex.EdgeList.Contains(nextEdge))
														{
															vertex.EdgeList.Add(nextEdge);
														}
													}
												}
												
												Vertex nextStart = nextCoedge.Orientation == Coedge.Direction.Forward ? nextCoedge.Edge.StartVertex : nextCoedge.Edge.EndVertex;
												
												// Fix vertices
												if (outEdge.StartVertex == nextStart)
												{
													otherVertex = flip ? inEdge.EndVertex : inEdge.StartVertex;
												}
												else
												{
													otherVertex = flip ? inEdge.StartVertex : inEdge.EndVertex;
												}
												
												if (otherVertex.EdgeList.Contains(outEdge))
												{
													otherVertex.EdgeList.Remove(outEdge);
												}
												
												foreach (Edge nextEdge in nextStart.EdgeList)
												{
													if (nextEdge != outEdge)
													{
														Vertex vertex = null;
														
														if (nextEdge.StartVertex == nextStart)
														{
															nextEdge.StartVertex = otherVertex;
															vertex = nextEdge.StartVertex;
														}
														else
														{
															nextEdge.EndVertex = otherVertex;
															vertex = nextEdge.EndVertex;
														}
														
														if (!vertex.EdgeList.Contains(nextEdge))
														{
															vertex.EdgeList.Add(nextEdge);
														}
													}
												}
											}
											else
											{
												// A coedge without both neighbours stops the whole
												// pass as failed.
												return false;
											}
											
											inner.Orientation = outEdgeDir;
											
											// Break out of this loop
											outEdge.ForwardCoedge = null;
											outEdge.ReversedCoedge = null;
											
											if (algorithm == StitchAlgorithm.VertexDictionary)
											{
												break;
											}
											else
											{
												// Remove these edges: so as to speed up the process
												edges[j] = null;
												break;
											}
										}
									}
								}
							}
						}
					}
				}
				
				// Create a list of unstitched edges
				foreach (Edge edge in solid.EdgeList)
				{
					if (edge != null)
					{
						if ((edge.ForwardCoedge == null) || (edge.ReversedCoedge == null))
						{
							unstitchedEdges.Add(edge);
						}
					}
				}
			}
			catch
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Adds to position dictionary: dictionary is keyed by vector. There can be multiple entries for the same position: i.e.
		/// co-incident vertices in core model terms.
		/// </summary>
		/// <param name="vertexDictionary">Vertex dictionary.</param>
		/// <param name="startVertex">Start vertex.</param>
		/// <param name="endVertex">End vertex.</param>
		private static void AddToPositionDictionary(Dictionary<Vector3, List<Vertex>> vertexDictionary, Vertex startVertex, Vertex endVertex)
		{
			if (vertexDictionary.ContainsKey(startVertex.Position))
			{
				List<Vertex> first = vertexDictionary[startVertex.Position];
				
				if (!first.Contains(startVertex))
				{
					first.Add(startVertex);
				}
			}
			else
			{
				List<Vertex> list = new List<Vertex>();
				list.Add(startVertex);
				vertexDictionary.Add(startVertex.Position, list);
			}
			
			if (vertexDictionary.ContainsKey(endVertex.Position))
			{
				List<Vertex> second = vertexDictionary[endVertex.Position];
				
				if (!second.Contains(endVertex))
				{
					second.Add(endVertex);
				}
			}
			else
			{
				List<Vertex> list = new List<Vertex>();
				list.Add(endVertex);
				vertexDictionary.Add(endVertex.Position, list);
			}
		}
		
		/// <summary>
		/// If an edge has no stitching: but only within another edge..
		/// To handle case when the coincident edge is broken into two: e.g. coincident edges
		/// on the top and bottom faces of a solid..
		/// </summary>
		/// <returns><c>true</c>, if stitch edges was created, <c>false</c> otherwise.</returns>
		/// <param name="unstitchedEdges">Unstitched edges.</param>
		private static bool CreateStitchEdges(List<Edge> unstitchedEdges)
		{
			bool stitched = true;
			
			try
			{
				// Distinct open end positions; each one is tested against every open edge.
				List<Vector3> unstitchedVertices = unstitchedEdges.Select(edge => edge.StartVertex.Position).Union(unstitchedEdges.Select(edge => edge.EndVertex.Position)).Distinct().ToList();
				
				// Because we're adding edges, in a foreach loop we get an error:
				for (int j = 0; j < unstitchedEdges.Count(); j++)
				{
					Edge inEdge = unstitchedEdges[j];
					
					if (inEdge != null)
					{
						if (((inEdge.ReversedCoedge != null) && (inEdge.ForwardCoedge == null)) ||
						    ((inEdge.ReversedCoedge == null) && (inEdge.ForwardCoedge != null)))
						{
							int count = unstitchedVertices.Count();
							
							for (int i = 0; i < count; i++)
							{
								Vector3 presentVertex = unstitchedVertices[i];
								double parameter = 0.0;
								
								// Check with both the edge startVertex and endVertex
								if (Functions.PointOnLine(presentVertex, inEdge.StartVertex.Position, inEdge.EndVertex.Position, Intersect.DistanceTolerance, out parameter))
								{
									// Points at either end of the edge, within a parameter
									// tolerance of 0.001, are skipped, so only interior points
									// split the edge.
									if ((Math.Abs(1.0 - parameter) < 0.001) || (Math.Abs(parameter) < 0.001))
									{
										continue;
									}
									
									// We have the unstitched edge and the 'coincident' vertex: need a new edge
									Vertex newVertex = new Vertex(presentVertex);
									
									Vertex oldEnd = inEdge.EndVertex;
									
									Coedge coedge = inEdge.ForwardCoedge;
									
									if (inEdge.ForwardCoedge == null)
									{
										coedge = inEdge.ReversedCoedge;
									}
									
									int index = coedge.ParentLoop.CoedgeList.IndexOf(coedge);
									
									// Now add a coedge
									inEdge.EndVertex = newVertex;
									inEdge.RecalculateLine();
									
									Edge newEdge = new Edge(newVertex, oldEnd);
									
									newVertex.EdgeList.Insert(0, inEdge);
									oldEnd.EdgeList.Remove(inEdge);
									
									Coedge newCoedge = new Coedge(coedge.ParentLoop, newEdge, coedge.Orientation);
									
									// The new coedge goes after the old one for forward order and
									// before it for reversed order, keeping the loop's walking
									// order.
									if (coedge.Orientation == Coedge.Direction.Forward)
									{
										coedge.ParentLoop.CoedgeList.Insert(index + 1, newCoedge);
									}
									else
									{
										coedge.ParentLoop.CoedgeList.Insert(index, newCoedge);
									}
									
									// Add the new edge into the collection
									unstitchedEdges.Add(newEdge);
								}
							}
						}
					}
				}
			}
			catch
			{
				stitched = false;
			}
			
			return stitched;
		}
		
		/// <summary>
		/// Adds the face to brep solid.
		/// </summary>
		/// <param name="solid">The Brep Solid to add it to.</param>
		/// <param name="faceIndices">The face: defined by a series of indices(vectors).</param>
		/// <param name="normal">Normal to the surface.</param>
		/// <remarks>
		/// Anti-clct orientation should be prohibited: it cannot distinguish the face or vertices
		/// </remarks>
		private void AddFaceToBrepSolid(BrepSolid solid, List<int> faceIndices, Vector3 normal)
		{
			Face face = new Face(new Plane(mVertices[faceIndices[0]], normal));
			
			Loop loop = face.AddLoop();
			
			// Each face gets its own vertices, so no edge or vertex is shared with another face.
			Vertex[] vertices = new Vertex[faceIndices.Count];
			
			for (int i = 0; i < faceIndices.Count; i++)
			{
				vertices[i] = new Vertex(mVertices[faceIndices[i]]);
			}
			
			for (int i = 0; i < faceIndices.Count; i++)
			{
				Vertex startVertex = vertices[i];
				Vertex endVertex = vertices[(i + 1) % faceIndices.Count];
				
				Edge edge = new Edge(startVertex, endVertex);
				loop.AddCoedge(edge, Coedge.Direction.Forward);
			}
			
			solid.AddFace(face);
		}
		
		/// <summary>
		/// Adds the face to brep solid.
		/// </summary>
		/// <param name="solid">The solid to add the face to.</param>
		/// <param name="vertices">List of vertices.</param>
		/// <param name="faceIndices">Face indices.</param>
		/// <param name="normal">Normal to the face.</param>
		/// <param name="unstitchedEdges">Dictionary containing the edges that cannot be stitched.</param>
		/// <remarks>
		/// Anti-clct orientation should be prohibited: it cannot distinguish the face or vertices
		/// </remarks>
		private void AddFaceToBrepSolid(BrepSolid solid, List<Vertex> vertices, List<int> faceIndices, Vector3 normal, Dictionary<long, Edge> unstitchedEdges)
		{
			Face face = new Face(new Plane(vertices[faceIndices[0]].Position, normal));
			
			Loop loop = face.AddLoop();
			
			for (int i = 0; i < faceIndices.Count; i++)
			{
				int start = faceIndices[i];
				int finish = faceIndices[(i + 1) % faceIndices.Count];
				
				Vertex startVertex = vertices[start];
				Vertex endVertex = vertices[finish];
				
				// A third face on the same key finds no entry and creates a fresh edge, so
				// non-manifold edges are left unshared.
				long key = (long)vertices.Count * Math.Max(start, finish) + Math.Min(start, finish);
				
				Edge edge = null;
				Coedge.Direction coedgeDirection;
				
				if (unstitchedEdges.ContainsKey(key))
				{
					edge = unstitchedEdges[key];
					coedgeDirection = Coedge.Direction.Reversed;
					unstitchedEdges.Remove(key);
				}
				else
				{
					edge = new Edge(startVertex, endVertex, null);
					coedgeDirection = Coedge.Direction.Forward;
					
					unstitchedEdges.Add(key, edge);
				}
				
				loop.AddCoedge(edge, coedgeDirection);
			}
			
			solid.AddFace(face);
		}
		
		private void AddFaceToBrepSolid(BrepSolid solid, List<Vertex> vertices, List<int> faceIndices, Vector3 normal, Dictionary<long, Edge> unstitchedEdges,
		                                Loop loop, Face face)
		{
			// Add a loop: for outer faces, a new one needs to be created
			loop = face.AddLoop();
			
			for (int i = 0; i < faceIndices.Count; i++)
			{
				int start = faceIndices[i];
				int finish = faceIndices[(i + 1) % faceIndices.Count];
				
				Vertex startVertex = vertices[start];
				Vertex endVertex = vertices[finish];
				
				// Same edge key as CheckIntegrity: the first face to use an edge creates it as
				// forward, and the second reuses it as reversed and removes it from the
				// dictionary.
				long key = vertices.LongCount() * Math.Max(start, finish) + Math.Min(start, finish);
				
				Edge edge = null;
				Coedge.Direction coedgeDirection;
				
				if (unstitchedEdges.ContainsKey(key))
				{
					edge = unstitchedEdges[key];
					coedgeDirection = Coedge.Direction.Reversed;
					unstitchedEdges.Remove(key);
				}
				else
				{
					edge = new Edge(startVertex, endVertex, null);
					coedgeDirection = Coedge.Direction.Forward;
					
					unstitchedEdges.Add(key, edge);
				}
				
				loop.AddCoedge(edge, coedgeDirection);
			}
		}
		
		/// <summary>
		/// Serialize
		/// </summary>
		/// <param name="writer">The writer used to write the serialised geometry to</param>
		///
		/// Writes each array length as a UInt16
		/// Writes each vertex as single floats
		/// Writes each face as a series of ushorts
		public void Serialize(BinaryWriter writer)
		{
			// Counts and indices are cast to UInt16, so the format holds at most 65535 vertices
			// and faces and indices up to 65535; larger values wrap silently on write.
			writer.Write((UInt16)mVertices.Count);
			
			foreach (Vector3 vertex in mVertices)
			{
				Vector3SerialisationHelper.WriteSingle(writer, vertex);
			}
			
			writer.Write((UInt16)mFaces.Count);
			
			foreach (Facet face in mFaces)
			{
				writer.Write((UInt16)face.Indices.Count);
				
				foreach(int index in face.Indices)
				{
					writer.Write((UInt16)index);
				}
				
				Vector3SerialisationHelper.WriteSingle(writer, face.Normal);
			}
		}
		
		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="reader">The reader used to read the serialised geometry from</param>
		///
		/// Reads length of each array as a UInt16
		/// Reads vertices elements as singles
		/// Reads a Face as series of UInt16s
		public void Deserialize(BinaryReader reader)
		{
			// NB the existing object is overwritten, not appended.
			mVertices.Clear();
			mFaces.Clear();
			
			// Reading clears the existing lists first, so a failed read part way through leaves a
			// partly filled solid rather than the previous one.
			UInt16 verticesLength = reader.ReadUInt16();
			
			for (int i = 0; i < verticesLength; ++i)
			{
				mVertices.Add(Vector3SerialisationHelper.ReadVector3Single(reader));
			}
			
			UInt16 facesLength = reader.ReadUInt16();
			
			for (int i = 0; i < facesLength; ++i)
			{
				Facet face = new Facet();
				
				face.Indices = new List<int>();
				
				UInt16 indicesLength = reader.ReadUInt16();
				
				for(int j = 0; j < indicesLength; ++j)
				{
					// Indices come back in 0..65535 and are not checked against the vertex count,
					// so a face can refer to a vertex that was never read.
					face.Indices.Add(reader.ReadUInt16());
				}
				
				face.Normal = Vector3SerialisationHelper.ReadVector3Single(reader);
				
				mFaces.Add(face);
			}
		}
		
		public Box GetBoundingBox(Matrix4 transform)
		{
			// The box is built from every vertex after transform; with no vertices it stays as the
			// Box default.
			Box localBoundingBox = new Box();
			
			foreach (Vector3 vertex in mVertices)
			{
				localBoundingBox.Expand(transform * vertex);
			}
			
			return localBoundingBox;
		}
	}
}
