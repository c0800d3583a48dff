/*
 * Writes a BrepSolid to a compact binary stream and rebuilds it, storing the topology as indices.
 * Data flows from solid to lumps to shells. Each shell is written as a vertex table, then an edge
 * table pointing into the vertex table, then faces whose loops list coedges as an edge index plus
 * an orientation. The writer or reader sits in a field only for the length of one public call, so
 * the private overloads work only inside SerializeBrepSolid or DeserializeBrepSolid. versionNumber
 * picks single or double precision for every coordinate and scalar and is not stored in the
 * stream, so reading must be given the same value used for writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    public class SolidModelSerializer
    {
        /// <summary>
        /// Each tag is written as the enum's byte value: 0 for the first member and 1 for the
        /// second. Reordering or inserting members changes the binary format.
        /// </summary>
        private enum CurveType : byte
        {
            Line,
            Arc
        };
        private enum SurfaceType : byte
        {
            Plane,
            Cone
        }

        /// <summary>
        /// Set by a public entry point, used by the private overloads, and reset to null
        /// afterwards.
        /// </summary>
        BinaryWriter mWriter;
        BinaryReader mReader;
        
        /// <summary>
        /// BinaryWriter.Close also closes the MemoryStream, so the returned stream is already
        /// closed. ToArray still returns its bytes, but reading or seeking on it fails.
        /// </summary>
        public MemoryStream SerializeBrepSolid(BrepSolid solid, byte versionNumber)
        {
            MemoryStream stream = new MemoryStream();
            mWriter = new BinaryWriter(stream);

            Serialize(solid, versionNumber);
            
            mWriter.Close();
            mWriter = null;

            return stream;
        }
        /// <summary>
        /// Reads from the stream's current position and adds each rebuilt lump to the solid passed
        /// in. Closing the reader also closes data.
        /// </summary>
        public void DeserializeBrepSolid(MemoryStream data, BrepSolid solid, byte versionNumber)
        {
            mReader = new BinaryReader(data);

            Deserialize(solid, versionNumber);

            mReader.Close();
            mReader = null;
        }
        private void Serialize(BrepSolid solid, byte versionNumber)
        {
            // Every count and index is written as a ushort, so it must stay at or below 65535. A
            // larger value is truncated by the cast, so a count of 70000 is written as 4464.
            mWriter.Write((ushort)solid.LumpList.Count);
            foreach (Lump lump in solid.LumpList)
            {
                Serialize(lump, versionNumber);
            }
        }
        private void Deserialize(BrepSolid solid, byte versionNumber)
        {
            // The read sequence mirrors the write sequence field for field. Any change to one side
            // must be matched on the other.
            int lumpCount = mReader.ReadUInt16();
            for (int i = 0; i < lumpCount; i++)
            {   
                solid.AddLump(DeserializeLump(versionNumber));
            }
        }

        private void Serialize(Lump lump, byte versionNumber)
        {
            mWriter.Write((ushort)lump.ShellList.Count);
            foreach (Shell shell in lump.ShellList)
            {
                Serialize(shell, versionNumber);
            }
        }
        private Lump DeserializeLump(byte versionNumber)
        {
            Lump lump = new Lump();
            int shellCount = mReader.ReadUInt16();
            for (int i = 0; i < shellCount; i++)
            {
                lump.AddShell(DeserializeShell(versionNumber));
            }

            return lump;
        }
        private void Serialize(Shell shell, byte versionNumber)
        {
            // The order of this snapshot defines the vertex indices that the edge table refers to.
            List<Vertex> vertexList = shell.VertexList.ToList();
            mWriter.Write((ushort)vertexList.Count);
            foreach (Vertex vertex in vertexList)
            {
                // Versions 3 and above write doubles, and versions 0 to 2 write singles.
                if (versionNumber > 2)
                {
                    mWriter.WriteDouble(vertex.Position);
                }
                else
                {
                    mWriter.WriteSingle(vertex.Position);
                }

            }            

            List<Edge> edgeList = shell.EdgeList.ToList();
            mWriter.Write((ushort)edgeList.Count);
            foreach (Edge edge in shell.EdgeList)
            {
                // Edges refer to their vertices by position in the snapshot rather than by value,
                // so shared vertices stay shared after reading.
                mWriter.Write((ushort)vertexList.IndexOf(edge.StartVertex));
                mWriter.Write((ushort)vertexList.IndexOf(edge.EndVertex));
                Serialize(edge.Curve, versionNumber);
            }

            mWriter.Write((ushort)shell.FaceList.Count());
            foreach (Face face in shell.FaceList)
            {
                Serialize(face.Surface, versionNumber);
                mWriter.Write((ushort)face.LoopList.Count);
                foreach (Loop loop in face.LoopList)
                {
                    mWriter.Write((ushort)loop.CoedgeList.Count);
                    foreach (Coedge coedge in loop.CoedgeList)
                    {
                        // A coedge is stored as its edge's index in the edge snapshot plus its
                        // orientation cast to sbyte, so the Direction values must fit in a signed
                        // byte.
                        mWriter.Write((ushort)edgeList.IndexOf(coedge.Edge));
                        mWriter.Write((sbyte)coedge.Orientation);
                    }
                }
            }
        }
        private Shell DeserializeShell(byte versionNumber)
        {
            Shell shell = new Shell();
            // Vertices are read first and edges second because edges and coedges refer back to
            // earlier tables by index. An index past the end makes the List indexer throw
            // ArgumentOutOfRangeException.
            int numVertices = mReader.ReadUInt16();
            List<Vertex> vertexList = new List<Vertex>(numVertices);
            for (int i = 0; i < numVertices; i++)
            {
                Vector3 position;
                if (versionNumber > 2)
                {
                    position = mReader.ReadVector3Double();
                }
                else
                {
                    position = mReader.ReadVector3Single();
                }

                Vertex vertex = new Vertex(position);
                vertexList.Add(vertex);
            }

            int numEdges = mReader.ReadUInt16();
            List<Edge> edgeList = new List<Edge>(numEdges);
            for (int i = 0; i < numEdges; i++)
            {
                int startVertIndex = mReader.ReadUInt16();
                int endVertIndex = mReader.ReadUInt16();
                Curve curve = DeserializeCurve(versionNumber);
                Edge edge = new Edge(vertexList[startVertIndex], vertexList[endVertIndex], curve);
                edgeList.Add(edge);
            }

            int numFaces = mReader.ReadUInt16();
            for (int i = 0; i < numFaces; i++)
            {
                Surface surface = DeserializeSurface(versionNumber);
                // Faces and loops are created through AddFace and AddLoop, and coedges are
                // attached with AddCoedge from the stored edge index and orientation.
                Face face = shell.AddFace(surface);
                int numLoops = mReader.ReadUInt16();
                for (int j = 0; j < numLoops; j++)
                {
                    Loop loop = face.AddLoop();
                    int numCoedges = mReader.ReadUInt16();
                    for (int k = 0; k < numCoedges; k++)
                    {
                        int edgeIndex = mReader.ReadUInt16();
                        Coedge.Direction orientation = (Coedge.Direction)mReader.ReadSByte();
                        loop.AddCoedge(edgeList[edgeIndex], orientation);
                    }
                }
            }

            return shell;
        }
        private void Serialize(Curve curve, byte versionNumber)
        {
            // A Line is stored as its tag alone and carries no geometry.
            if (curve is Line)
            {
                mWriter.Write((byte)CurveType.Line);
            }
            else if (curve is Arc)
            {
                mWriter.Write((byte)CurveType.Arc);
                Arc arc = (Arc)curve;
                // On the single-precision path values lose precision: a radius of 0.1 reads back
                // as 0.100000001490116.
                if (versionNumber > 2)
                {
                    mWriter.WriteDouble(arc.Centre);
                    mWriter.WriteDouble(arc.Normal);
                    mWriter.Write(arc.Radius);
                }
                else
                {
                    mWriter.WriteSingle(arc.Centre);
                    mWriter.WriteSingle(arc.Normal);
                    mWriter.Write((float)arc.Radius);
                }
            }
            else
            {
                // Any other curve type throws after earlier records have already been written to
                // the stream.
                throw new NotImplementedException(string.Format("Serialization of curve type {0} not implemented yet", curve.GetType()));
            }
        }
        private Curve DeserializeCurve(byte versionNumber)
        {
            CurveType type = (CurveType)mReader.ReadByte();
            switch (type)
            {
                case CurveType.Line:
                    // A Line tag comes back as a null curve, and the Edge is built with null as
                    // its curve.
                    return null;
                case CurveType.Arc:
                    if (versionNumber > 2)
                    {
                        Vector3 centre = mReader.ReadVector3Double();
                        Vector3 normal = mReader.ReadVector3Double();
                        double radius = mReader.ReadDouble();
                        return new Arc(centre, normal, radius);
                    }
                    else
                    {
                        Vector3 centre = mReader.ReadVector3Single();
                        Vector3 normal = mReader.ReadVector3Single();
                        // The stored single is widened to double. The rounding from the write
                        // stays in the value.
                        double radius = mReader.ReadSingle();
                        return new Arc(centre, normal, radius);
                    }
                default:
                    throw new NotImplementedException(string.Format("Deserialization of curve type {0} not implemented yet", type));
            }
        }
        private void Serialize(Surface surface, byte versionNumber)
        {
            // A plane is stored as its normal followed by its Distance, and a cone as centre,
            // axis, radius and angle, in that order.
            if (surface is Plane)
            {
                mWriter.Write((byte)SurfaceType.Plane);
                Plane plane = (Plane)surface;
                if (versionNumber > 2)
                {
                    mWriter.WriteDouble(plane.Normal);
                    mWriter.Write(plane.Distance);
                }
                else
                {
                    mWriter.WriteSingle(plane.Normal);
                    mWriter.Write((float)plane.Distance);
                }
            }
            else if (surface is Cone)
            {
                mWriter.Write((byte)SurfaceType.Cone);
                Cone cone = (Cone)surface;
                if (versionNumber > 2)
                {
                    mWriter.WriteDouble(cone.Centre);
                    mWriter.WriteDouble(cone.Axis);
                    mWriter.Write(cone.Radius);
                    mWriter.Write(cone.Angle);
                }
                else
                {
                    mWriter.WriteSingle(cone.Centre);
                    mWriter.WriteSingle(cone.Axis);
                    mWriter.Write((float)cone.Radius);
                    mWriter.Write((float)cone.Angle);
                }
            }
            else
            {
                throw new NotImplementedException(string.Format("Serialization of surface type {0} not implemented yet", surface.GetType()));
            }
        }
        private Surface DeserializeSurface(byte versionNumber)
        {
            SurfaceType type = (SurfaceType)mReader.ReadByte();
            switch (type)
            {
                case SurfaceType.Plane:
                    if (versionNumber > 2)
                    {
                        Vector3 normal = mReader.ReadVector3Double();
                        double distanceFromOrigin = mReader.ReadDouble();
                        return new Plane(normal, distanceFromOrigin);
                    }
                    else
                    {
                        Vector3 normal = mReader.ReadVector3Single();
                        double distanceFromOrigin = mReader.ReadSingle();
                        return new Plane(normal, distanceFromOrigin);
                    }
                case SurfaceType.Cone:
                    if (versionNumber > 2)
                    {
                        Vector3 centre = mReader.ReadVector3Double();
                        Vector3 axis = mReader.ReadVector3Double();
                        double radius = mReader.ReadDouble();
                        double angle = mReader.ReadDouble();
                        return new Cone(centre, axis, radius, angle);
                    }
                    else
                    {
                        Vector3 centre = mReader.ReadVector3Single();
                        Vector3 axis = mReader.ReadVector3Single();
                        double radius = mReader.ReadSingle();
                        double angle = mReader.ReadSingle();
                        return new Cone(centre, axis, radius, angle);
                    }
                default:
                    // An unknown tag throws, and the reader is left one byte past the tag.
                    throw new NotImplementedException(string.Format("Deserialization of surface type {0} not implemented yet", type));
            }
        }
    }
}
