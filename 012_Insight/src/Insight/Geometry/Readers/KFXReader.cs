/*
 * Parses a line-based geometry file into LiteEntity meshes, building one merged entity per part,
 * each with its own layer. Read makes two passes over the file. GetDataSize first counts PART
 * lines to size the entity list and scale progress. The main loop then sends each data line, by
 * its leading keyword, to a shape builder that appends a mesh to currentPartEntities. Surface
 * blocks span several lines, so their header and coordinate lines are buffered and built when the
 * next keyword or the end of the file closes them. A new PART line or the end of the file merges
 * the buffered shapes through AddToEntities, and every coordinate is read in millimetres and
 * divided by 1000.
 */
using Insight.CFD;
using Insight.Maths;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Quad = devDept.Eyeshot.Entities.Quad;

namespace Insight.Geometry.Readers
{
    internal class KFXReader : IGeometryReader
    {
        internal KFXReader(string path)
        {
            Path = path;
        }

        internal KFXReader(string path, GeometryFileReader reader = null) : this(path)
        {
            Reader = reader;
        }

        public string Path { get; set; }
        public bool Result { get; set; }
        public List<LiteEntity> Entities { get; set; }
        public List<PorousRegion> PorousRegions { get; set; }
        public List<Layer> Layers { get; set; }
        /// <summary>
        /// Backed by units, which defaults to metres, matching the 0.001 scaling applied to every
        /// parsed coordinate.
        /// </summary>
        public unitSystemType Units { get => units; set => units = value; }
        public Point3D MinBoundingPoint { get; set; }
        public Point3D MaxBoundingPoint { get; set; }

        internal GeometryFileReader Reader { get; set; }

        /// <summary>
        /// Holds the PARA header line followed by its coordinate lines until ProcessSurfaceChunk
        /// consumes it and replaces the list.
        /// </summary>
        private List<string> surfaceData = new List<string>();
        /// <summary>
        /// True while a PARA block is open; each new keyword checks it so the open surface is built
        /// before the next shape or part.
        /// </summary>
        private bool readingSurfaceData = false;

        /// <summary>
        /// Set by each colour line and copied into the layer of the next PART, so a colour line
        /// must come before the part it colours.
        /// </summary>
        private Color activeColor = Color.Gray;
        /// <summary>
        /// Fallback layer for shapes that appear before any PART line; AddToEntities registers it
        /// when Layers is still empty.
        /// </summary>
        private Layer activeLayer = new Layer("Geometry", Color.Gray);
        private const string DefaultLayerName = "Default Layer";

        private unitSystemType units = unitSystemType.unitMeters;

        /// <summary>
        /// Shapes of the part being read; merged into one entity and replaced with new lists on
        /// each flush.
        /// </summary>
        private List<LiteEntity> currentPartEntities;
        private List<PorousRegion> currentPorousRegions;
        /// <summary>
        /// Number of PART lines found by the first pass; used as the list capacity and as the
        /// denominator of the progress percentage.
        /// </summary>
        private int numParts;
        /// <summary>
        /// Last whole percentage shown on the progress bar.
        /// </summary>
        private double progress;

        public bool Read(bool serial = false)
        {
            // The first pass only counts parts, so the file is opened and read twice.
            GetDataSize();
            Entities = new List<LiteEntity>(numParts);
            Layers = new List<Layer>();
            PorousRegions = new List<PorousRegion>();
            currentPorousRegions = new List<PorousRegion>();
            currentPartEntities = new List<LiteEntity>();

            using (FileStream file = File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BufferedStream bs = new BufferedStream(file))
            using (StreamReader sr = new StreamReader(bs))
            {
                InsightApp.Current.NotificationWindow.UpdateText("Processing " + System.IO.Path.GetFileName(Path));
                InsightApp.Current.NotificationWindow.SetProgressBar(0, true);

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (HasData(line))
                    {
                        // Colour is tested first; its test reads two characters, which HasData
                        // guarantees exist.
                        if (IsColorData(line)) { activeColor = ColorFromData(line); }
                        else if (IsPartData(line))
                        {
                            if (readingSurfaceData) { ProcessSurfaceChunk(); }
                            ProcessPartData(line);
                        }
                        else if (IsBoxData(line))
                        {
                            // Coordinate lines carry no keyword, so a surface only ends when the
                            // next shape or part keyword arrives. Each of those branches closes
                            // any open surface first.
                            if (readingSurfaceData) { ProcessSurfaceChunk(); }
                            ProcessBoxData(line);
                        }
                        else if (IsSkewBoxData(line))
                        {
                            if (readingSurfaceData) { ProcessSurfaceChunk(); }
                            ProcessSkewBox(line);
                        }
                        else if (IsCylinderData(line))
                        {
                            if (readingSurfaceData) { ProcessSurfaceChunk(); }
                            ProcessCylinder(line);
                        }
                        else if (IsSkewCylinderData(line))
                        {
                            if (readingSurfaceData) { ProcessSurfaceChunk(); }
                            ProcessSkewCylinder(line);
                        }
                        else if (IsSurfaceData(line))
                        {
                            if (readingSurfaceData) { ProcessSurfaceChunk(); }
                            // The PARA line becomes the first buffered line, which
                            // ProcessSurfaceChunk reads for the grid size.
                            readingSurfaceData = true;
                            surfaceData.Add(line);
                        }
                        else if (IsCoordinates(line))
                        {
                            // Three-number lines are buffered without parsing and become vertices
                            // in file order.
                            surfaceData.Add(line);
                        }
                    }
                }

                // The last surface has no following keyword to close it, so it is built here.
                if (surfaceData.Count > 0) { ProcessSurfaceChunk(); }

                // Flushes the final part, which no later PART line would flush.
                AddToEntities();
            }

            // Result is set to true whenever the loop finishes; a malformed number throws from
            // Parse instead of returning false.
            Result = true;
            return true;
        }

        private bool IsCoordinates(string lineData)
        {
            // A null separator array splits on any whitespace, so with RemoveEmptyEntries "1.0
            // 2.5 -3" yields three fields.
            string[] dim = lineData.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            if (dim.Length == 3)
            {
                // Each field must parse as a float in the invariant culture, so a decimal comma
                // makes the line count as non-coordinates.
                return dim.All(d => { double v; return double.TryParse(d, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v); });
            }
            else
                return false;
        }


        private void GetDataSize()
        {
            numParts = 0;
            using (FileStream file = File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BufferedStream bs = new BufferedStream(file))
            using (StreamReader sr = new StreamReader(bs))
            {
                InsightApp.Current.NotificationWindow.UpdateText("Processing " + System.IO.Path.GetFileName(Path));
                InsightApp.Current.NotificationWindow.SetProgressBar(0, true);

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Include-file parts, which ProcessPartData later skips, are counted here too.
                    if (HasData(line) && IsPartData(line)) { numParts++; }
                }

            }

        }

        /// <summary>
        /// Skips lines shorter than two characters, lines starting with '#', and any line starting
        /// with 'L'.
        /// </summary>
        private bool HasData(string line) => line.Length > 1 && line[0] != '#' && line[0] != 'L';

        private bool IsColorData(string lineData) => lineData[0] == 'C' && lineData[1] == 'O';
        private Color ColorFromData(string lineData)
        {
            char[] entityDelimiters = null;
            string[] colorData = lineData.Split(entityDelimiters, StringSplitOptions.RemoveEmptyEntries);
            // Fields 1 to 3 are fractions scaled to 0–255; for example 0.5 gives 127.5, which
            // Math.Round takes to the even value 128.
            return Color.FromArgb((int)Math.Round(Parse(colorData[1]) * 255), (int)Math.Round(Parse(colorData[2]) * 255), (int)Math.Round(Parse(colorData[3]) * 255));
        }
        private bool IsPartData(string lineData) => lineData.StartsWith("PART");
        private void ProcessPartData(string lineData)
        {
            // When characters 6 to 8 are "..\" the part comes from an include file; returning
            // before the flush leaves the following shapes in the previous part's buffer.
            if (lineData.Length > 8 && lineData.Substring(6, 3) == "..\\")
            {
                // Exclude parts from include files.
                return;
            }
            // When the previous part collected nothing, no entity is created for it, although its
            // layer stays in Layers.
            if (currentPartEntities.Count + currentPorousRegions.Count > 0)
            {
                AddToEntities();
            }
            // The layer name is the trimmed text after the first colon, so "PART: Wing " gives
            // "Wing", and the layer takes the last colour read.
            activeLayer = new Layer(GetStringAfter(lineData, ':', true)) { Color = activeColor };
            Layers.Add(activeLayer);
        }

        private string GetStringAfter(string s, char c, bool trim = false)
        {
            // With no colon, IndexOf returns -1 and Max lifts it to 0, so only the first character
            // is dropped: "abc" gives "bc".
            string result = s.Substring(Math.Max(s.IndexOf(c), 0) + 1);
            if (trim) { result = result.Trim(); }
            return result;
        }
        /// <summary>
        /// "SBOX" and "SCYL" do not start with "BOX" or "CYL", so these prefix tests never match
        /// the same line.
        /// </summary>
        private bool IsBoxData(string lineData) => lineData.StartsWith("BOX");
        private bool IsSkewBoxData(string lineData) => lineData.StartsWith("SBOX");
        private bool IsCylinderData(string lineData) => lineData.StartsWith("CYL");
        private bool IsSkewCylinderData(string lineData) => lineData.StartsWith("SCYL");
        private bool IsSurfaceData(string lineData) => lineData.StartsWith("PARA");

        /// <summary>
        /// NumberStyles.Any with the invariant culture accepts signs, exponents and thousands
        /// separators; text that is not a number throws FormatException.
        /// </summary>
        private double Parse(string str) => double.Parse(str, NumberStyles.Any, CultureInfo.InvariantCulture);

        private void ProcessBoxData(string lineData)
        {
            // After the colon, fields 0–2 are a corner, 3–5 the extents, and an optional "P" at 6
            // is followed by directional porosity in 7–9 and scalar porosity in 10.
            string[] data = GetStringAfter(lineData, ':', false).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            double[] dim = new double[] { Parse(data[3]) * 0.001, Parse(data[4]) * 0.001, Parse(data[5]) * 0.001 };
            double[] pos = new double[] { Parse(data[0]) * 0.001, Parse(data[1]) * 0.001, Parse(data[2]) * 0.001 };

            // Adjust the dimensions/position if they were passed as negative (we require positive corner to corner dimensions).
            for (int i = 0; i < 3; i++)
            {
                // A negative extent is flipped: corner 10 with extent −4 becomes corner 6 with
                // extent 4, so the box spans the same interval.
                if (dim[i] < 0) { pos[i] += dim[i]; dim[i] *= -1; }
            }

            double porosity = 0;
            Vector3F anisotropicPorosity = null;

            if (data.Length == 11 && data[6] == "P")
            {
                double porXX = Parse(data[7]), porYY = Parse(data[8]), porZZ = Parse(data[9]);
                porosity = Parse(data[10]);
                // The directional values are kept only when their sum is positive.
                if (porXX + porYY + porZZ > 0)
                {
                    anisotropicPorosity = new Vector3F(porXX, porYY, porZZ);
                }
            }

            // Only boxes without porosity become meshes; a porous box adds nothing to the part.
            if (!(porosity > 0 || anisotropicPorosity != null))
            {
                Mesh boxMesh = GetBoxMesh(dim);
                // GetBoxMesh builds the box at the origin, so this translation moves it to the
                // parsed corner.
                boxMesh.Translate(pos[0], pos[1], pos[2]);
                currentPartEntities.Add(new LiteEntity(boxMesh));
            }
        }

        private void ProcessSkewBox(string lineData)
        {
            // Fields 0–2 are the start point, 3–5 the end point, and 6 and 7 the base sizes, each
            // floored at 1 mm.
            string[] data = GetStringAfter(lineData, ':', false).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Point3D start = new Point3D(Parse(data[0]) * 0.001, Parse(data[1]) * 0.001, Parse(data[2]) * 0.001);
            Point3D end = new Point3D(Parse(data[3]) * 0.001, Parse(data[4]) * 0.001, Parse(data[5]) * 0.001);

            Vector3D extrusionVector = new Vector3D(end[0] - start[0], end[1] - start[1], end[2] - start[2]);

            Vector3D newZDirection = new Vector3D(extrusionVector.X, extrusionVector.Y, extrusionVector.Z);
            newZDirection.Normalize();
            // Horizontal heading of the axis, used for the second rotation.
            Vector3D eyeshotXDirection = new Vector3D(newZDirection.X, newZDirection.Y, 0);
            eyeshotXDirection.Normalize();
            List<Point3D> boxBase = GetBoxBase(Math.Max(Parse(data[7]) * 0.001, 0.001), Math.Max(Parse(data[6]) * 0.001, 0.001));

            // Rotating about X by −acos(z) tilts the base's +Z normal to (0, sin θ, cos θ),
            // matching the axis's vertical part; an axis along +Z gives 0 and no tilt.
            double rotationAbout3 = -Math.Acos(newZDirection.Z);
            Transformation rRot1 = new Rotation(rotationAbout3, Vector3D.AxisX);
            boxBase.ForEach(p => p.TransformBy(rRot1));

            // Rotating about Z then swings the normal onto the heading. For an axis along +X, the
            // tilted normal is (0,1,0) and −acos(0) = −π/2 turns it to (1,0,0); the sign follows
            // the heading's X so both sides are reached.
            double rotationAbout2 = eyeshotXDirection.X < 0 ? Math.Acos(eyeshotXDirection.Y) : -Math.Acos(eyeshotXDirection.Y);
            Transformation rRot2 = new Rotation(rotationAbout2, Vector3D.AxisZ);
            boxBase.ForEach(p => p.TransformBy(rRot2));

            // Translating after both rotations places the centre of the base on the start point.
            Transformation translation = new Translation(start.X, start.Y, start.Z);
            boxBase.ForEach(p => p.TransformBy(translation));

            // Extruding by the full start-to-end vector puts the far face at the end point.
            Mesh extrudedMesh = Mesh.Extrude(boxBase, extrusionVector, true, meshNatureType.Smooth);
            currentPartEntities.Add(new LiteEntity(extrudedMesh));
        }

        private List<Point3D> GetBoxBase(double xdim, double ydim)
        {
            // A zero size becomes 1E-6 so the outline keeps a non-zero area.
            xdim = xdim == 0 ? 1E-6 : xdim;
            ydim = ydim == 0 ? 1E-6 : ydim;

            // The fifth point repeats the first to close the rectangle, which is centred on the
            // origin.
            List<Point3D> pntList = new List<Point3D>(5)
            {
                new Point3D(-xdim * 0.5, -ydim * 0.5, 0), new Point3D(xdim * 0.5, -ydim * 0.5, 0),
                new Point3D(xdim * 0.5, ydim * 0.5, 0), new Point3D(-xdim * 0.5, ydim * 0.5, 0),
                new Point3D(-xdim * 0.5, -ydim * 0.5, 0)
            };


            return pntList;
        }

        private Mesh GetBoxMesh(double[] dim)
        {
            Mesh boxMesh = new Mesh(meshNatureType.Smooth);
            // Exactly two positive extents mean a flat box, so a quad replaces the solid, and the
            // zero extent decides which axes the quad spans.
            if (dim.Count(d => d > 0) == 2)
            {
                Quad q = null;
                if (dim[2] == 0) { q = new Quad(0, 0, 0, dim[0], 0, 0, dim[0], dim[1], dim[2], 0, dim[1], dim[2]); }
                else if (dim[1] == 0) { q = new Quad(0, 0, 0, dim[0], 0, 0, dim[0], dim[1], dim[2], 0, dim[1], dim[2]); }
                else if (dim[0] == 0) { q = new Quad(0, 0, 0, 0, dim[1], 0, dim[0], dim[1], dim[2], dim[0], 0, dim[2]); }
                boxMesh.Vertices = q.Vertices;
                boxMesh.Triangles = q.Triangles;
            }
            else
            {
                boxMesh = Mesh.CreateBox(dim[0], dim[1], dim[2], meshNatureType.Smooth);
            }
            return boxMesh;
        }

        private void ProcessCylinder(string lineData)
        {
            string[] data = GetStringAfter(lineData, ':', false).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            Mesh cylinder = null;

            // Fields 0–2 are the centre, 3 the diameter, 4 the length, and 5 an axis label such as
            // "X" or "-Z".
            double[] centre = new double[] { Parse(data[0]) * 0.001, Parse(data[1]) * 0.001, Parse(data[2]) * 0.001 };
            double diameter = Parse(data[3]) * 0.001;
            double length = Parse(data[4]) * 0.001;

            if (length == 0)
            {
                // A zero length gives a flat disc in the plane normal to the labelled axis, with
                // 1% of the diameter as the meshing tolerance.
                cylinder = Mesh.CreatePlanar(new devDept.Eyeshot.Entities.Circle(GetCirclePlane(data[5]), new Point3D(centre[0], centre[1], centre[2]), diameter), diameter * 0.01, meshNatureType.Smooth);
            }
            else
            {
                // The end point starts as a copy of the centre and moves along the labelled axis;
                // for example "-Y" with length 0.5 lowers its y by 0.5.
                double[] end = new double[] { Parse(data[0]) * 0.001, Parse(data[1]) * 0.001, Parse(data[2]) * 0.001 };
                SetCylinderEndPoint(data[5], end, length);
                // The cylinder runs from the centre point to the shifted end point, using 20
                // slices around its axis.
                cylinder = Mesh.CreateCylinder(diameter, new Point3D(centre[0], centre[1], centre[2]), new Point3D(end[0], end[1], end[2]), 20);
            }
            currentPartEntities.Add(new LiteEntity(cylinder));
        }

        /// <summary>
        /// Changes the array in place; an unrecognised label leaves the end point equal to the
        /// start.
        /// </summary>
        private void SetCylinderEndPoint(string dir, double[] endPoint, double length)
        {
            switch (dir)
            {
                case "X":
                    endPoint[0] += length;
                    break;
                case "-X":
                    endPoint[0] -= length;
                    break;
                case "Y":
                    endPoint[1] += length;
                    break;
                case "-Y":
                    endPoint[1] -= length;
                    break;
                case "Z":
                    endPoint[2] += length;
                    break;
                case "-Z":
                    endPoint[2] -= length;
                    break;
                default:
                    break;
            }
        }

        private Plane GetCirclePlane(string direction)
        {
            // Both signs of an axis share one plane, since a disc lies in the same plane whichever
            // way its axis points.
            switch (direction)
            {
                case "X":
                    return Plane.YZ;
                case "-X":
                    return Plane.YZ;
                case "Y":
                    return Plane.ZX;
                case "-Y":
                    return Plane.ZX;
                case "Z":
                    return Plane.XY;
                case "-Z":
                    return Plane.XY;
                default:
                    return null;
            }

        }

        private void ProcessSkewCylinder(string lineData)
        {
            string[] data = GetStringAfter(lineData, ':', false).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Point3D start = new Point3D(Parse(data[0]) * 0.001, Parse(data[1]) * 0.001, Parse(data[2]) * 0.001);
            Point3D end = new Point3D(Parse(data[3]) * 0.001, Parse(data[4]) * 0.001, Parse(data[5]) * 0.001);

            // When the two ends coincide, the end point is raised 1 mm in Z so the cone has a
            // non-zero axis.
            if (start.X == end.X && start.Y == end.Y && start.Z == end.Z) { end.Z += 0.001; }

            // Fields 6 and 7 are the sizes at the start and end points, passed to CreateCone in
            // that order.
            double small = Parse(data[6]) * 0.001;
            double large = Parse(data[7]) * 0.001;

            Mesh cone = Mesh.CreateCone(small, large, start, end, 20);
            currentPartEntities.Add(new LiteEntity(cone));
        }

        /// <summary>
        /// Header field 1 is the row count and field 2 the points per row. Coordinates are in
        /// millimetres and divided by 1000, like every other shape. Example: wid 4, len 3 gives 12
        /// vertices and 3·2·2 = 12 triangles.
        /// </summary>
        private void ProcessSurfaceChunk()
        {
            string[] dim = surfaceData[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int wid = Int32.Parse(dim[2]), len = Int32.Parse(dim[1]);
            int numVertices = wid * len;
            int numTriangles = (wid - 1) * (len - 1) * 2;
            LiteEntity surface = new LiteEntity(numVertices, numTriangles);

            string[] xy;
            // Lines after the header become vertices in order, so line i is vertex i−1; the
            // triangle loop relies on this row-major order.
            for (int i = 1; i < surfaceData.Count; i++)
            {
                xy = surfaceData[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                surface.Vertices.Add(new Point3DLite(Parse(xy[0]) * 0.001, Parse(xy[1]) * 0.001, Parse(xy[2]) * 0.001));
            }
            int offset; int tlVertNum;

            // Surface numbering (wid = 4, len = 3):
            // 0  1  2  3
            // 4  5  6  7
            // 8  9  10 11
            for (int row = 0; row < len - 1; row++)
            {
                offset = row * wid;
                for (int col = 0; col < wid - 1; col++)
                {
                    tlVertNum = col + offset;
                    // Each grid cell splits into two triangles; for wid 4 at row 0, col 0 they are
                    // (0,1,4) and (1,5,4), which share the 1–4 diagonal.
                    surface.Triangles.Add(new TriangleLite(tlVertNum, tlVertNum + 1, (row + 1) * wid + col));
                    surface.Triangles.Add(new TriangleLite(tlVertNum + 1, (row + 1) * wid + col + 1, (row + 1) * wid + col));
                }
            }
            currentPartEntities.Add(surface);

            // Resetting the list and the flag lets the next PARA block start empty.
            surfaceData = new List<string>();
            readingSurfaceData = false;
        }

        private void AddToEntities()
        {
            // Shapes read before any PART go to the default layer, which is added here so that
            // layer index 0 exists.
            if (Layers.Count == 0) { Layers.Add(activeLayer); }
            // The part's porous regions are grouped under the current layer's name.
            if (currentPorousRegions.Count > 0) { PorousRegions.Add(new PorousRegionGroup(currentPorousRegions, activeLayer.Name)); }
            if (currentPartEntities.Count > 0)
            {
                // All shapes of a part merge into one entity, so each part adds at most one entry
                // to Entities.
                LiteEntity combined = LiteEntity.Merge(currentPartEntities);

                combined.Color = activeLayer.Color;
                // The index of the last added layer, which is the current part's layer.
                combined.LayerIndex = Layers.Count - 1;

                Entities.Add(combined);
            }

            // Progress rises by at most one point per flush: with 200 parts and 3 entities the
            // ratio is 1.5%, which exceeds 0 + 1, so progress becomes 1.
            if ((double)Entities.Count / numParts * 100 > progress + 1)
            {
                progress++;
                InsightApp.Current.NotificationWindow.SetProgressBar(progress, true);
            }

            // Resets both buffers so the next part starts empty.
            currentPartEntities = new List<LiteEntity>();
            currentPorousRegions = new List<PorousRegion>();
        }
    }
}
