/*
 * Writes one or more boundary-representation solids to an ACIS text file, and separately writes a
 * plain-text debug dump of one solid. Export works in two passes over shared state. First it walks
 * each solid's lumps, shells, faces, loops, coedges, edges and vertices, and gives every record an
 * integer index in mIndexer, reserving extra slots for attribute and point lines. Then it
 * enumerates mIndexer's keys and writes one record per entry, turning object links into $index
 * pointers. The Next, Prev, Partner and FirstLoop helpers read those indices, so they only work
 * during the write pass, after indexing is complete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    public class AcisExport
    {
        /// <summary>
        /// Maps each exported object (solid, SolidDef, lump, shell, face, surface, loop, coedge,
        /// edge, curve and vertex) to its record index. Its key order also decides the order in
        /// which records are written.
        /// </summary>
        Dictionary<Object, int> mIndexer;
        /// <summary>
        /// Links each input solid to the SolidDef created for it during indexing, so the solid and
        /// lump branches can find the body record's index.
        /// </summary>
        Dictionary<BrepSolid, SolidDef> mSolidDefIndexer;


        /// <summary>
        /// Returns the index of the lump after this one in its solid's LumpList, or -1 (written as
        /// $-1, the null pointer used throughout the records) when it is the last lump or is
        /// missing from the list. For lumps A and B, A gives B's index and B gives -1. The shell,
        /// face and loop overloads below use the same pattern.
        /// </summary>
        private int Next(Lump lump)
        {
            int nextLumpIndex = -1;

            List<Lump> lumpList = lump.ParentSolid.LumpList.ToList();
            int index = lumpList.IndexOf(lump);

            if ((index >= 0) && (index < (lumpList.Count - 1)))
            {
                nextLumpIndex = mIndexer[lumpList[index + 1]];
            }

            return nextLumpIndex;
        }

        private int Next(Shell shell)
        {
            int nextShellIndex = -1;

            List<Shell> shellList = shell.ParentLump.ShellList.ToList();
            int index = shellList.IndexOf(shell);

            if ((index >= 0) && (index < (shellList.Count - 1)))
            {
                nextShellIndex = mIndexer[shellList[index + 1]];
            }

            return nextShellIndex;
        }

        private int Next(Face face)
        {
            int nextFaceIndex = -1;

            List<Face> faceList = face.ParentShell.FaceList.ToList();
            int index = faceList.IndexOf(face);

            if ((index >= 0) && (index < (faceList.Count - 1)))
            {
                nextFaceIndex = mIndexer[faceList[index + 1]];
            }

            return nextFaceIndex;
        }

        private int Next(Loop loop)
        {
            int nextLoopIndex = -1;

            List<Loop> loopList = loop.ParentFace.LoopList;
            int index = loopList.IndexOf(loop);

            if ((index >= 0) && (index < (loopList.Count - 1)))
            {
                nextLoopIndex = mIndexer[loopList[index + 1]];
            }

            return nextLoopIndex;
        }

        /// <summary>
        /// Unlike the sibling chains, the coedges of a loop form a ring, so the previous of the
        /// first coedge wraps to the last. With coedges at list positions 0, 1 and 2, Prev of
        /// position 0 gives position 2's index, and a loop with one coedge points to itself. The
        /// result is -1 only when the coedge is missing from its parent loop.
        /// </summary>
        private int Prev(Coedge coedge)
        {
            int prevCoedgeIndex = -1;

            List<Coedge> coedgeList = coedge.ParentLoop.CoedgeList;
            int index = coedgeList.IndexOf(coedge);

            if (index > -1)
            {
                if (index > 0)
                {
                    index--;
                }
                else
                {
                    index = coedgeList.Count - 1;
                }

                prevCoedgeIndex = mIndexer[coedgeList[index]];
            }

            return prevCoedgeIndex;
        }

        /// <summary>
        /// Works like Prev in the other direction, with the same wrap: with three coedges, Next of
        /// position 2 gives position 0's index.
        /// </summary>
        private int Next(Coedge coedge)
        {
            int nextCoedgeIndex = -1;

            List<Coedge> coedgeList = coedge.ParentLoop.CoedgeList;
            int index = coedgeList.IndexOf(coedge);

            if (index > -1)
            {
                if (index == (coedgeList.Count - 1))
                {
                    index = 0;
                }
                else
                {
                    index++;
                }

                nextCoedgeIndex = mIndexer[coedgeList[index]];
            }

            return nextCoedgeIndex;
        }

        /// <summary>
        /// Finds the coedge on the same edge with the opposite orientation. A forward coedge pairs
        /// with the edge's ReversedCoedge, and any other coedge pairs with its ForwardCoedge. The
        /// result is -1 when that side of the edge has no coedge.
        /// </summary>
        private int Partner(Coedge coedge)
        {
            int partnerIndex = -1;

            Coedge partner = null;

            if (coedge.Orientation == Coedge.Direction.Forward)
            {
                partner = coedge.Edge.ReversedCoedge;
            }
            else
            {
                partner = coedge.Edge.ForwardCoedge;
            }

            if (partner != null)
            {
                partnerIndex = mIndexer[partner];
            }

            return partnerIndex;
        }

        /// <summary>
        /// Returns the index of the face's first loop, or -1 when the face has no loops.
        /// </summary>
        private int FirstLoop(Face face)
        {
            int loopIndex = -1;

            if (face.LoopList.Count > 0)
            {
                loopIndex = mIndexer[face.LoopList[0]];
            }

            return loopIndex;
        }

        public AcisExport()
        {
            mIndexer = new Dictionary<Object, int>();
            mSolidDefIndexer = new Dictionary<BrepSolid, SolidDef>();
        }

        public void Export(BrepSolid solid, string fileName)
        {
            Export(new List<BrepSolid>() { solid }, fileName);
        }

        /// <summary>
        /// Every input solid is indexed first, from 0 to n-1, so all solid records come before any
        /// body data. After that, each solid's SolidDef and the whole topology below it are indexed
        /// in turn.
        /// </summary>
        public void Export(List<BrepSolid> solidList, string fileName)
        {
            // Clearing both maps lets one instance export again; without this, Add would throw on
            // objects left over from an earlier export.
            mIndexer.Clear();
            mSolidDefIndexer.Clear();

            StreamWriter writer = new StreamWriter(fileName);

            // entityCount holds only the number of input solids; it goes into the first header
            // line.
            int entityCount = solidList.Count;
            int entityIndex = 0;

            // index solid
            foreach (BrepSolid s in solidList)
            {
                mIndexer.Add(s, entityIndex++);
            }

            SolidDef solidDef;

            foreach (BrepSolid solid in solidList)
            {
                // The SolidDef is indexed directly before the solid's first lump, which the body
                // record's ptr + 1 depends on.
                solidDef = new SolidDef(solid);
                mSolidDefIndexer.Add(solid, solidDef);

                // index body
                mIndexer.Add(solidDef, entityIndex++);

                // index lumps
                foreach (Lump lump in solid.LumpList)
                {
                    // index lump
                    mIndexer.Add(lump, entityIndex++);

                    // index shell
                    foreach (Shell shell in lump.ShellList)
                    {
                        // index shell
                        mIndexer.Add(shell, entityIndex++);

                        // index face, pointer to acis surface, skip one index for the surface definition
                        foreach (Face face in shell.FaceList)
                        {
                            // Each face takes three slots: the face record at i, the colour
                            // attribute line written right after it at i+1, and its surface at
                            // i+2. Add throws on a duplicate key, so two faces cannot share one
                            // Surface object.
                            mIndexer.Add(face, entityIndex);
                            entityIndex += 2;
                            mIndexer.Add(face.Surface, entityIndex++);

                            // index loop
                            foreach (Loop loop in face.LoopList)
                            {
                                mIndexer.Add(loop, entityIndex++);

                                // index coedge
                                foreach (Coedge coedge in loop.CoedgeList)
                                {
                                    mIndexer.Add(coedge, entityIndex++);

                                    // index edge and the space occupied by the pointer to the acis curve
                                    Edge edge = coedge.Edge;
                                    // An edge is reached by the coedges on both of its sides, so
                                    // only the first coedge to reach it indexes it, and its curve
                                    // takes the next slot. A Curve object shared by two edges
                                    // would make Add throw.
                                    if (!mIndexer.ContainsKey(edge))
                                    {
                                        mIndexer.Add(edge, entityIndex++);

                                        // index curve
                                        mIndexer.Add(edge.Curve, entityIndex++);
                                    }
                                }
                            }
                        }
                    }
                }

                // index vertex, pointer to acis point, skip one index for the point definition
                foreach (Vertex vertex in solid.VertexList)
                {
                    // Each solid's vertices come after all of its loops and take two slots each:
                    // the vertex at k and its point line at k+1. For one solid with one lump,
                    // shell and face and a loop of three coedges on three edges, the indices are:
                    // solid 0, body 1, lump 2, shell 3, face 4, face attribute 5, surface 6, loop
                    // 7; coedge, edge and curve at 8-10, 11-13 and 14-16; vertices 17, 19 and 21
                    // with points 18, 20 and 22.
                    mIndexer.Add(vertex, entityIndex);
                    entityIndex += 2;
                }
            }

            {
                // write the header

                DateTime t = DateTime.Now;
                // The timestamp uses local time and the current culture, and it is written with
                // its character length in front of it.
                string s = t.ToLongDateString() + " " + t.ToLongTimeString();

                writer.WriteLine("300 0 {0} 0", entityCount);
                writer.WriteLine("7 Unknown 11 ACIS 3.0 NT {0} {1}", s.Length, s);
                writer.WriteLine("1 1e-006 1e-010"); // model size
                // write data
                foreach (Object o in mIndexer.Keys)
                {
                    if (o is BrepSolid)
                    {
                        BrepSolid brepSolid = o as BrepSolid;
                        solidDef = mSolidDefIndexer[brepSolid];
                        // The body points to its SolidDef's index p as its attribute and to p + 1,
                        // which is its first lump when the solid has one. In the worked example,
                        // solid 0 writes $1 and $2.
                        int ptr = mIndexer[solidDef];
                        writer.WriteLine("body ${0} ${1} $-1 $-1 #", ptr, ptr + 1);
                    }
                    else if (o is SolidDef)
                    {
                        solidDef = o as SolidDef;
                        int ptr = mIndexer[solidDef];
                        // The attribute's owner pointer is the index of solidDef.Body.
                        int bodyPtr = mIndexer[solidDef.Body];

                        // include color to tell Autocad that the solid is OPEN
                        writer.WriteLine("rgb_color-st-attrib $-1 $-1 $-1 ${0} 0 1 1 #", bodyPtr);
                    }
                    else if (o is Lump)
                    {
                        Lump lump = o as Lump;
                        solidDef = mSolidDefIndexer[lump.ParentSolid];

                        // Lump and shell records point to their next sibling, their first child
                        // and their owner. Taking element [0] means each lump needs at least one
                        // shell and each shell at least one face.
                        writer.WriteLine("lump $-1 ${0} ${1} ${2} #", Next(lump), mIndexer[lump.ShellList[0]], mIndexer[solidDef.Body]);
                    }
                    else if (o is Shell)
                    {
                        Shell shell = o as Shell;

                        writer.WriteLine("shell $-1 ${0} $-1 ${1} $-1 ${2} #", Next(shell), mIndexer[shell.FaceList[0]], mIndexer[shell.ParentLump]);
                    }
                    else if (o is Face)
                    {
                        Face face = o as Face;
                        int ptr = mIndexer[o];

                        // The first pointer is ptr + 1, the colour line written just below; it is
                        // followed by the next face, the first loop, the owning shell and, after a
                        // null slot, the surface.
                        writer.WriteLine("face ${0} ${1} ${2} ${3} $-1 ${4} forward single #", ptr + 1, Next(face), FirstLoop(face), mIndexer[face.ParentShell], mIndexer[face.Surface]);

                        // include color to tell Autocad that the face is BACK ONLY
                        writer.WriteLine("color-adesk-attrib $-1 $-1 $-1 ${0} 4 #", ptr);
                    }
                    else if (o is Plane)
                    {
                        Plane plane = o as Plane;
                        // A reference direction is built from the normal and the X axis. If that
                        // normalizes to a length under 1e-3, the Y axis is used instead, so a
                        // degenerate result is replaced.
                        Vector3 ref0 = plane.Normal * Vector3.XAxis;
                        ref0.Normalize();

                        if (ref0.Length() < 1e-3)
                        {
                            ref0 = plane.Normal * Vector3.YAxis;
                            ref0.Normalize();
                        }

                        // The local origin is the normal scaled by -Distance; for example, normal
                        // (0, 0, 1) with Distance 5 gives (0, 0, -5).
                        Vector3 centreOfLocalCoordSys = -plane.Distance * plane.Normal;

                        // an I makes the plane extend infinitely; otherwise, extent
                        // is determined by parent face bounds
                        writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "plane-surface $-1 {0} {1} {2} {3} {4} {5} {6} {7} {8} forward_v I I I I #",
                            centreOfLocalCoordSys.X, centreOfLocalCoordSys.Y, centreOfLocalCoordSys.Z,
                            plane.Normal.X, plane.Normal.Y, plane.Normal.Z,
                            ref0.X, ref0.Y, ref0.Z));
                    }
                    else if (o is Cone)   // i.e. cylinder
                    {
                        Cone cone = o as Cone;
                        Vector3 ref0 = cone.Axis * Vector3.XAxis;
                        ref0.Normalize();

                        if (ref0.Length() < 1e-3)
                        {
                            ref0 = cone.Axis * Vector3.YAxis;
                            ref0.Normalize();
                        }

                        // The reference vector carries the radius as its length, so a unit
                        // direction with radius 2 gives length 2. The ratio written after it is
                        // fixed at 1.
                        ref0 = (cone.Radius * ref0);
                        double ratio = 1;

                        // Angle is in degrees from the radius and converted to radians. Angle -90 or 90
                        // writes cos 0 and sin -1 or 1, which is a cylinder.
                        writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "cone-surface $-1 {0} {1} {2} {3} {4} {5} {6} {7} {8} {9} I I {10} {11} forward I I I I #",
                            cone.Centre[0], cone.Centre[1], cone.Centre[2],
                            cone.Axis[0], cone.Axis[1], cone.Axis[2],
                            ref0[0], ref0[1], ref0[2],
                            ratio, Math.Cos(cone.Angle * Math.PI / 180.0), Math.Sin(cone.Angle * Math.PI / 180.0)));
                    }
                    else if (o is Loop)
                    {
                        Loop loop = o as Loop;

                        // A loop points to its next loop on the face, its first coedge and its
                        // face; taking CoedgeList[0] means each loop needs at least one coedge.
                        writer.WriteLine("loop $-1 ${0} ${1} ${2} #", Next(loop), mIndexer[loop.CoedgeList[0]], mIndexer[loop.ParentFace]);
                    }
                    else if (o is Coedge)
                    {
                        Coedge coedge = o as Coedge;
                        // Any orientation other than Forward is written as reversed.
                        string orientation = coedge.Orientation == Coedge.Direction.Forward ? "forward" : "reversed";

                        // The fields are the next and previous coedge in the ring, the partner on
                        // the other side of the edge, the edge, the orientation and the owning
                        // loop.
                        writer.WriteLine("coedge $-1 ${0} ${1} ${2} ${3} {4} ${5} $-1 #", Next(coedge), Prev(coedge), Partner(coedge), mIndexer[coedge.Edge], orientation, mIndexer[coedge.ParentLoop]);
                    }
                    else if (o is Edge)
                    {
                        Edge edge = o as Edge;
                        // The edge's coedge pointer prefers the forward coedge, falls back to the
                        // reversed one, and stays -1 when the edge has neither.
                        int coedgePtr = -1;
                        if (edge.ForwardCoedge != null)
                        {
                            coedgePtr = mIndexer[edge.ForwardCoedge];
                        }
                        else if (edge.ReversedCoedge != null)
                        {
                            coedgePtr = mIndexer[edge.ReversedCoedge];
                        }

                        // Both end vertices must be in the solid's VertexList, or the lookup
                        // throws KeyNotFoundException.
                        writer.WriteLine("edge $-1 ${0} ${1} ${2} ${3} forward #", mIndexer[edge.StartVertex], mIndexer[edge.EndVertex], coedgePtr, mIndexer[edge.Curve]);
                    }
                    else if (o is Line)
                    {
                        Line line = o as Line;

                        // Only a position and a direction are written for a line.
                        writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "straight-curve $-1 {0} {1} {2} {3} {4} {5} I I #",
                            line.Position.X, line.Position.Y, line.Position.Z,
                            line.Direction.X, line.Direction.Y, line.Direction.Z));
                    }
                    else if (o is Arc)
                    {
                        Arc arc = o as Arc;
                        Vector3 ref0 = arc.Normal * Vector3.XAxis;
                        ref0.Normalize();

                        if (ref0.Length() < 1e-3)
                        {
                            ref0 = arc.Normal * Vector3.YAxis;
                            ref0.Normalize();
                        }

                        // As with the cone, the reference vector takes the radius as its length
                        // and the ratio is fixed at 1. Only the centre, normal and this vector are
                        // written, not the arc's endpoints.
                        ref0 = (arc.Radius * ref0);
                        double ratio = 1;

                        writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "ellipse-curve $-1 {0} {1} {2} {3} {4} {5} {6} {7} {8} {9} I I #",
                            arc.Centre[0], arc.Centre[1], arc.Centre[2],
                            arc.Normal[0], arc.Normal[1], arc.Normal[2],
                            ref0[0], ref0[1], ref0[2],
                            ratio));
                    }
                    else if (o is Vertex)
                    {
                        Vertex vertex = o as Vertex;
                        int edgePtr = -1;

                        // The vertex points to its first edge if that edge was indexed, and to -1
                        // otherwise; reading EdgeList[0] means each vertex needs at least one
                        // edge.
                        if (mIndexer.ContainsKey(vertex.EdgeList[0]))
                        {
                            edgePtr = mIndexer[vertex.EdgeList[0]];
                        }

                        // mIndexer[vertex] + 1 is the reserved slot, which the point line written
                        // next fills.
                        writer.WriteLine("vertex $-1 ${0} ${1} #", edgePtr, mIndexer[vertex] + 1);
                        writer.WriteLine(String.Format(CultureInfo.InvariantCulture, "point $-1 {0} {1} {2} #", vertex.Position.X, vertex.Position.Y, vertex.Position.Z));
                    }
                }

                // terminate
                writer.WriteLine("End-of-ACIS-data");

                // Closing flushes the buffered output, so the terminator is the last record in the
                // file.
                writer.Close();
            }
        }

        /// <summary>
        /// Writes a readable listing of one solid for debugging, separate from Export. Faces, edges
        /// and vertices are named by their position in the solid's lists. Loops, coedges, surfaces
        /// and the solid are named by GetHashCode, so those names can differ between runs. The
        /// sections are faces, plane details, edges, vertices, and then loops with their coedges.
        /// </summary>
        public void Dump(BrepSolid solid, string fileName)
        {
            StreamWriter writer = new StreamWriter(fileName);

            writer.WriteLine("Solid {0}", solid.GetHashCode());

            writer.WriteLine();

            // The lists are materialized once so IndexOf gives fixed positions; IndexOf returns -1
            // for an item that is not in the list.
            List<Vertex> vertexList = solid.VertexList.ToList();
            List<Edge> edgeList = solid.EdgeList.ToList();
            List<Face> faceList = solid.FaceList.ToList();

            foreach (Face f in faceList)
            {
                int faceIndex = faceList.IndexOf(f);
                string loops = String.Empty;
                foreach (Loop l in f.LoopList)
                {
                    loops += l.GetHashCode() + " ";
                }
                writer.WriteLine("Face {0}: Solid = {1} Surface = {2} Loops = {3}", faceIndex, f.ParentSolid.GetHashCode(), f.Surface.GetHashCode(), loops);
            }

            writer.WriteLine();

            foreach (Face f in faceList)
            {
                Surface s = f.Surface;

                // Only Plane surfaces get a detail line; other surface types are skipped.
                if (s is Plane)
                {
                    Plane p = s as Plane;

                    writer.WriteLine("Plane = {0} Normal = {1} {2} {3} Distance = {4}", p.GetHashCode(),
                                        p.Normal[0], p.Normal[1], p.Normal[2], p.Distance);
                }
            }

            writer.WriteLine();

            foreach (Edge e in edgeList)
            {
                int edgeIndex = edgeList.IndexOf(e);
                int startVertexIndex = vertexList.IndexOf(e.StartVertex);
                int endVertexIndex = vertexList.IndexOf(e.EndVertex);
                int forwardCoedgeHash = -1;

                if (e.ForwardCoedge != null)
                {
                    forwardCoedgeHash = e.ForwardCoedge.GetHashCode();
                }

                int reversedCoedgeHash = -1;

                if (e.ReversedCoedge != null)
                {
                    reversedCoedgeHash = e.ReversedCoedge.GetHashCode();
                }

                writer.WriteLine("Edge = {0} Start = {1} End = {2} Forward = {3} Reversed = {4}", edgeIndex, startVertexIndex, endVertexIndex, forwardCoedgeHash, reversedCoedgeHash);
            }

            writer.WriteLine();

            foreach (Vertex v in vertexList)
            {
                int vertexIndex = vertexList.IndexOf(v);
                int[] edgeIndex = new int[] { -1, -1, -1 };

                // Only the first three edges are listed; missing ones stay -1.
                for (int i = 0; i < Math.Min(3, v.EdgeList.Count); i++)
                    edgeIndex[i] = edgeList.IndexOf(v.EdgeList[i]);

                Vector3 p = v.Position;

                writer.WriteLine("Vertex = {0} Position = {1} {2} {3} Edges = {4} {5} {6}", vertexIndex, p[0], p[1], p[2], edgeIndex[0], edgeIndex[1], edgeIndex[2]);
            }

            writer.WriteLine();

            foreach (Face ff in faceList)
            {
                foreach (Loop l in ff.LoopList)
                {
                    int faceIndex = faceList.IndexOf(l.ParentFace);

                    writer.WriteLine("Loop = {0} Face = {1}", l.GetHashCode(), faceIndex);

                    foreach (Coedge c in l.CoedgeList)
                    {
                        // The '-' stays when the orientation is neither Forward nor Reversed.
                        char orientation = '-';

                        if (c.Orientation == Coedge.Direction.Forward)
                            orientation = 'F';

                        if (c.Orientation == Coedge.Direction.Reversed)
                            orientation = 'R';

                        writer.WriteLine("\tCoedge = {0} Edge = {1} Orientation = {2}", c.GetHashCode(), edgeList.IndexOf(c.Edge), orientation);
                    }

                    writer.WriteLine();
                }
            }

            writer.Close();
        }
    }
}
