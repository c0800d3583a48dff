/*
 * Turns a line-based macro script into merged meshes grouped by object. Read classifies each kept
 * line by its leading keyword. MACRO RUN, OPTIONS and EDIT MATERIAL lines act at once. A shape or
 * material keyword first flushes the pending buffer through ProcessData, then sets currentPartType
 * so that later lines accumulate in partData. Each flushed shape adds a mesh to
 * currentPartEntities, and a DATABASE NEW OBJECT line or the end of the file hands those meshes to
 * AddToEntities, which merges them into one LiteEntity on its own layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using System.Globalization;
using System.IO;
using System.Drawing;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.CFD;

namespace Insight.Geometry.Readers
{
    /// <summary>
    /// Reads a text model script line by line. Lines after a shape keyword are buffered in
    /// partData, and that buffer is only turned into geometry when the next shape, material or
    /// object keyword or the end of the file is reached.
    /// </summary>
    internal class MCRReader : IGeometryReader
    {
        /// <summary>
        /// Lines gathered for the block being read: for a material, entry 0 is its keyword line;
        /// for a shape, only the lines after the keyword are kept.
        /// </summary>
        private List<string> partData = new List<string>();
        private PartType currentPartType = PartType.Undefined;
        /// <summary>
        /// Meshes of the object being read; AddToEntities merges them into one entity and then
        /// starts a new list.
        /// </summary>
        List<LiteEntity> currentPartEntities;
        List<PorousRegion> currentPorousRegions;
        const string DefaultLayerName = "Default Layer";

        /// <summary>
        /// Color given to the layer of each new object in ProcessPartData; no code in this class
        /// assigns it after initialization.
        /// </summary>
        Color activeColor = Color.Gray;
        /// <summary>
        /// Layer of the object being read. Shapes met before the first DATABASE NEW OBJECT line
        /// land on this Geometry layer. SetLayerColor recolors it and ProcessPartData replaces it.
        /// </summary>
        Layer activeLayer = new Layer("Geometry", Color.Gray);

        int numParts;
        double progress;

        #region Public Members

        /// <summary>
        /// This class never creates the list, so the caller has to set it before a material block
        /// is flushed; SetLayerColor simply returns while it is null.
        /// </summary>
        public List<Layer> materialLayers;
        public string Path { get; set; }
        public bool Result { get; set; }
        /// <summary>
        /// Macro file names from MACRO RUN lines, in the order they are met; stays null if the
        /// script has none.
        /// </summary>
        public List<string> FileOrder { get; set; }
        public List<LiteEntity> Entities { get; set; }
        public List<PorousRegion> PorousRegions { get; set; }

        public List<Layer> Layers { get; set; }

        /// <summary>
        /// Stays meters unless an OPTIONS line sets another unit.
        /// </summary>
        unitSystemType units = unitSystemType.unitMeters;

        public unitSystemType Units
        {
            get
            {
                return units;
            }
            set
            {
                units = value;
            }
        }

        public Point3D MinBoundingPoint { get; set; }
        public Point3D MaxBoundingPoint { get; set; }

        #endregion

        internal GeometryFileReader Reader { get; set; }

        internal MCRReader(string path)
        {
            this.Path = path;
        }

        internal MCRReader(string path, GeometryFileReader reader = null) : this(path)
        {
            this.Reader = reader;
        }

        public bool Read(bool serial = false)
        {
            // Every result list is recreated, so a second Read starts from empty results; partData
            // and currentPartType are not reset here.
            this.Entities = new List<LiteEntity>();
            this.Layers = new List<Layer>();
            PorousRegions = new List<PorousRegion>();
            currentPartEntities = new List<LiteEntity>();
            currentPorousRegions = new List<PorousRegion>();
            
            // Opened read-only with FileShare.Read, so other readers can have the file open at the
            // same time.
            using (FileStream fs = System.IO.File.Open(this.Path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BufferedStream bs = new BufferedStream(fs))
            using (StreamReader sr = new StreamReader(bs))
            {
                InsightApp.Current.NotificationWindow.UpdateText("Processing " + System.IO.Path.GetFileName(this.Path));
                InsightApp.Current.NotificationWindow.SetProgressBar(0, true);
                string line;
                // Each kept line takes the first keyword test it matches, in this order; a line
                // matching none is buffered as data for the current shape or material.
                while ((line = sr.ReadLine()) != null)
                {
                    if(HasData(line))
                    {
                        if(IsMacro(line))
                        {
                            AddToFileOrder(line);
                        }
                        else if(IsOptionsData(line))
                        {
                            SetUnits(line);
                        }
                        else if (IsMaterialData(line))
                        {
                            // Flush first so the previous block is built with its own type, then
                            // store the keyword line itself, since CreateNewMaterialLayer reads
                            // the material name from it.
                            ProcessData();
                            partData.Add(line);
                            currentPartType = PartType.Material;
                        }
                        else if (IsPartMaterialData(line))
                        {
                            SetLayerColor(line);
                        }
                        else if (IsPartData(line))
                        {
                            ProcessPartData(line);
                        }
                        else if(IsBoxData(line))
                        {
                            // The shape keyword line is not buffered; only the parameter lines
                            // that follow it reach partData.
                            ProcessData();
                            currentPartType = PartType.Box;
                        }
                        else if (IsCylinderData(line))
                        {
                            ProcessData();
                            currentPartType = PartType.Cylinder;
                        }
                        else if (IsEllipsoidData(line))
                        {
                            ProcessData();
                            currentPartType = PartType.Ellipsoid;
                        }
                        else if (IsCP8Data(line))
                        {
                            ProcessData();
                            currentPartType = PartType.CP8;
                        }
                        else
                        {
                            partData.Add(line);
                        }
                    }
                }
                if (this.partData.Count > 0)
                {
                    this.ProcessData();
                }
                // Entities of the last object go onto whichever layer is active at the end of the
                // file.
                AddToEntities();
            }
            // Read returns true whenever it completes; a malformed number or a line with too few
            // tokens throws out of it instead of returning false.
            Result = true;
            return true;
        }

        private bool IsMacro(string lineData)
        {
            return lineData.StartsWith("MACRO RUN");
        }

        private void AddToFileOrder(string lineData)
        {
            // Whitespace split, third token, quotes trimmed: MACRO RUN "wing.mcr" gives wing.mcr.
            string directory = lineData.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[2].Trim(new char[] { '"' });
            if(FileOrder == null)
            {
                FileOrder = new List<string>();
            }

            FileOrder.Add(directory);
        }

        private bool IsOptionsData(string lineData)
        {
            return lineData.StartsWith("OPTIONS");
        }

        private bool IsMaterialData(string lineData)
        {
            return lineData.StartsWith("DATABASE NEW MATERIAL");
        }

        private bool IsPartMaterialData(string lineData)
        {
            return lineData.StartsWith("EDIT MATERIAL");
        }

        private void SetLayerColor(string lineData)
        {
            // Without material layers an EDIT MATERIAL line has no effect.
            if(materialLayers == null)
            {
                return;
            }
            string[] data = lineData.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // EDIT MATERIAL "steel" looks up steel; an unknown name leaves the color unchanged.
            string materialName = data[2].Trim(new char[] { '"' });

            Layer l = materialLayers.FirstOrDefault(x => x.Name == materialName);
            if(l != null)
            {
                // Only the current object's layer changes color. AddToEntities copies that color
                // onto the merged entity, so the material applies to the object that is open when
                // the line is read.
                this.activeLayer.Color = l.Color;
            }
        }

        private void CreateNewMaterialLayer()
        {
            // partData[0] is the DATABASE NEW MATERIAL line, whose fourth token is the quoted
            // name. partData[1] is parsed as the number passed first to GetColorFromHSL, with 0.5
            // and 1.0 as the other two arguments.
            var name = partData[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[3].Trim(new char[] { '"' });
            Color materialColor = Insight.Common.Utilities.GetColorFromHSL(Parse(partData[1]), 0.5, 1.0);
            materialLayers.Add(new Layer(name, materialColor));
        }

        private void SetUnits(string lineData)
        {
            // The third whitespace-separated token must match one of the upper-case names exactly;
            // any other word falls back to meters.
            string unitData = lineData.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[2];
            switch(unitData)
            {
                case "METERS":
                    Units = unitSystemType.unitMeters;
                    break;
                case "CENTIMETERS":
                    Units = unitSystemType.unitCentimeters;
                    break;
                case "MILLIMETERS":
                    Units = unitSystemType.unitMillimeters;
                    break;
                case "FEET":
                    Units = unitSystemType.unitFeet;
                    break;
                case "INCHES":
                    Units = unitSystemType.unitInches;
                    break;
                case "MILES":
                    Units = unitSystemType.unitMiles;
                    break;
                case "KILOMETERS":
                    Units = unitSystemType.unitKilometers;
                    break;
                default:
                    Units = unitSystemType.unitMeters;
                    break;
            }
        }

        private bool IsPartData(string lineData)
        {
            return lineData.StartsWith("DATABASE NEW OBJECT");
        }

        private void ProcessPartData(string lineData)
        {
            // The pending shape must be flushed before AddToEntities, otherwise it would be merged
            // into the next object instead of the one it belongs to.
            ProcessData();
            AddToEntities();
            string[] data = lineData.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // The fourth token of DATABASE NEW OBJECT "name", with its quotes removed, names the
            // new layer.
            string partName = data[3].Trim(new char[] { '"' });
            this.activeLayer = new Layer(partName);
            this.activeLayer.Color = activeColor;
        }

        private void ProcessData()
        {
            // Nothing is built for an empty buffer, and the current type is kept.
            if (this.partData.Count == 0)
            {
                return;
            }
            // An Undefined type returns before the reset below, so the buffer and type are left as
            // they are.
            switch (this.currentPartType)
            {
                case PartType.Box:
                    this.ProcessBoxData();
                    break;
                case PartType.Cylinder:
                    this.ProcessCylinderData();
                    break;
                case PartType.Ellipsoid:
                    this.ProcessEllipsoidData();
                    break;
                case PartType.CP8:
                    this.ProcessCP8Data();
                    break;
                case PartType.Material:
                    this.CreateNewMaterialLayer();
                    break;
                default:
                    //Do nothing
                    return;
            }
            // The reset ensures that each buffered block is built only once.
            this.currentPartType = PartType.Undefined;
            this.partData = new List<string>();
        }

        private bool IsCoordinates(string lineData)
        {
            string[] data = lineData.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if(data.Length == 3)
            {
                return data.All(d => { double temp; return double.TryParse(d, out temp);});
            }
            else
            {
                return false;
            }
        }

        private bool HasData(string line)
        {
            // Empty lines, lines starting with #, and lines starting with any listed keyword are
            // dropped. The test runs on the raw line, so an indented keyword is not recognised.
            if(line.Length > 0)
            {
                return line[0] != '#' &&
                    !line.StartsWith("UNION") &&
                    !line.StartsWith("ADD") &&
                    !line.StartsWith("VIEW") &&
                    !line.StartsWith("DATABASE NEW PROJECT") &&
                    !line.StartsWith("NEW") &&
                    !line.StartsWith("GEOMETRY");
            }
            else
            {
                return false;
            }
        }

        #region Box Functions
        private bool IsBoxData(string lineData)
        {
            return lineData.StartsWith("BOX");
        }

        private bool IsCylinderData(string lineData)
        {
            return lineData.StartsWith("CYLINDER");
        }

        private bool IsEllipsoidData(string lineData)
        {
            return lineData.StartsWith("ELLIPSOID");
        }

        private bool IsCP8Data(string lineData)
        {
            return lineData.StartsWith("CP8");
        }

        /// <summary>
        /// Uses NumberStyles.Any with the invariant culture.
        /// </summary>
        private double Parse(string str)
        {
            // With the invariant culture, '.' is the decimal mark on every machine; text that is
            // not a number throws FormatException.
            return double.Parse(str, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        private void ProcessBoxData()
        {
            // A block whose first line is exactly 0 produces nothing.
            if (this.partData[0] == "0")
            {
                return;
            }

            // Four rows are expected: the start corner, the three dimensions, three distances and
            // a corners value. Fewer rows throw.
            string[] coordinates = this.partData[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] dRow = this.partData[1].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] distRow = this.partData[2].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] corners = this.partData[3].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            double[] startCoordinates =  { Parse(coordinates[0]), Parse(coordinates[1]), Parse(coordinates[2]) };
            double[] dimensions = { Parse(dRow[0]), Parse(dRow[1]), Parse(dRow[2]) };
            double[] distances = { Parse(distRow[0]), Parse(distRow[1]), Parse(distRow[2]) };

            // Geometry is built only when the corners value is at most 0 and no distance is
            // positive; other boxes are read but add nothing. The mesh is made at the origin and
            // then moved to the start corner.
            if (Parse(corners[0]) <= 0 && !distances.Any(d => d > 0))
            {
                Mesh boxMesh = this.GetBoxMesh(dimensions);
                boxMesh.Translate(startCoordinates[0], startCoordinates[1], startCoordinates[2]);
                this.currentPartEntities.Add(new LiteEntity(boxMesh));
            }
        }

        private Mesh GetBoxMesh(double[] dim)
        {
            Mesh boxMesh = new Mesh(meshNatureType.Smooth);
            // Exactly two positive dimensions give a flat quad in the plane of those two axes. {2,
            // 3, 0} yields corners (0,0,0), (2,0,0), (2,3,0), (0,3,0), and {0, 3, 4} yields
            // (0,0,0), (0,3,0), (0,3,4), (0,0,4).
            if (dim.Count(d => d > 0) == 2) //Rectangle
            {
                Quad quad = null;
                if (dim[2] == 0)
                {
                    quad = new Quad(0, 0, 0, dim[0], 0, 0, dim[0], dim[1], dim[2], 0, dim[1], dim[2]);
                }
                else if (dim[1] == 0)
                {
                    quad = new Quad(0, 0, 0, dim[0], 0, 0, dim[0], dim[1], dim[2], 0, dim[1], dim[2]);
                }
                else if (dim[0] == 0)
                {
                    quad = new Quad(0, 0, 0, 0, dim[1], 0, dim[0], dim[1], dim[2], dim[0], 0, dim[2]);
                }
                boxMesh.Vertices = quad.Vertices;
                boxMesh.Triangles = quad.Triangles;
            }
            else
            {
                // With two zero dimensions, each zero becomes 0.000001, so {5, 0, 0} is built as a
                // 5 by 0.000001 by 0.000001 box. The values are written back into the caller's
                // array.
                if (dim.Count(d => d == 0) == 2) //Line
                {
                    for (var i = 0; i < 3; i++ )
                    {
                        //Adding small change to dimension to create 3D
                        dim[i] = (dim[i] == 0) ? (0.000001) : dim[i]; //Vector3D constructor has an epsilon check
                    }
                }
                boxMesh = Mesh.CreateBox(dim[0], dim[1], dim[2], meshNatureType.Smooth);
            }
            return boxMesh;
        }

        private void ProcessCylinderData()
        {
            if (this.partData[0] == "0")
            {
                return;
            }

            Mesh mesh = null;

            string[] startRow = this.partData[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // The second row holds the diameter, halved to the radius, and the length. The third
            // row is the axis direction, one of X, -X, Y, -Y, Z or -Z.
            string[] mRow = this.partData[1].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            double[] startCoordinates = { Parse(startRow[0]), Parse(startRow[1]), Parse(startRow[2]) };
            double radius = (Parse(mRow[0]) / 2.0);
            double length = Parse(mRow[1]);

            // A zero length gives a flat disc centred at the start point, in the plane normal to
            // the axis, meshed with a tolerance of 1% of the radius.
            if(length == 0)
            {
                mesh = Mesh.CreatePlanar(
                    new Circle(
                        GetCirclePlane(this.partData[2]),
                        new Point3D(startCoordinates[0], startCoordinates[1], startCoordinates[2]), 
                        radius),
                    radius * 0.01,
                    meshNatureType.Smooth);
            }
            else
            {
                double[] endPoint = { startCoordinates[0], startCoordinates[1], startCoordinates[2] };
                // Start (1, 2, 3), direction -Z and length 4 give the end point (1, 2, -1).
                this.SetCylinderEndPoint(this.partData[2], endPoint, length);
                mesh = Mesh.CreateCylinder(
                    radius,
                    new Point3D(startCoordinates[0], startCoordinates[1], startCoordinates[2]),
                    new Point3D(endPoint[0], endPoint[1], endPoint[2]),
                    20);
            }
            this.currentPartEntities.Add(new LiteEntity(mesh));
        }

        private void ProcessEllipsoidData()
        {
            if (this.partData[0] == "0")
            {
                return;
            }

            Mesh mesh = null;

            string[] startRow = this.partData[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] radiusRow = this.partData[1].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            double[] startCoordinates = { Parse(startRow[0]), Parse(startRow[1]), Parse(startRow[2]) };
            // The second row holds the three diameters along X, Y and Z, halved to radii.
            double radiusX = (Parse(radiusRow[0]) / 2.0);
            double radiusY = (Parse(radiusRow[1]) / 2.0);
            double radiusZ = (Parse(radiusRow[2]) / 2.0);

            // Equal radii make a sphere at the origin; in both branches the mesh is moved to the
            // start point at the end.
            if (radiusX == radiusY && radiusY == radiusZ)
            {
                mesh = Mesh.CreateSphere(radiusX, 20, 20, meshNatureType.Smooth);
            }
            else
            {
                // The axis of the largest radius is chosen, with ties going to X, then Y: radii 2,
                // 1, 1 choose X, and radii 1, 2, 2 choose Y.
                Vector3D rotationAxis = radiusX >= radiusY ? (radiusX >= radiusZ ? Vector3D.AxisX : Vector3D.AxisZ) : (radiusY >= radiusZ ? Vector3D.AxisY : Vector3D.AxisZ);

                // A half profile of 51 points at angles from linspace between 0 and π is revolved
                // a full turn about the chosen axis through the origin. For axis X and radii 2, 1,
                // 1 the profile runs from (2,0,0) through (0,1,0) toward (-2,0,0).
                double[] angles = Insight.Common.Utilities.linspace(0, Math.PI, 51, true);
                Point3D[] points = new Point3D[angles.Length];
                if (rotationAxis.X == 1) {
                    for (int i = 0; i < angles.Length; i++) {
                        points[i] = new Point3D(radiusX * Math.Cos(angles[i]), radiusY * Math.Sin(angles[i]), 0);
                    }
                } else if (rotationAxis.Y == 1) {
                    for (int i = 0; i < angles.Length; i++) {
                        points[i] = new Point3D(radiusX * Math.Sin(angles[i]), radiusY * Math.Cos(angles[i]), 0);
                    }
                } else if (rotationAxis.Z == 1) {
                    for (int i = 0; i < angles.Length; i++) {
                        points[i] = new Point3D(0, radiusY * Math.Sin(angles[i]), radiusZ * Math.Cos(angles[i]));
                    }
                }

                mesh = Mesh.Revolve(points, 0, 2 * Math.PI, rotationAxis, Point3D.Origin, 40, true, meshNatureType.Smooth);
            }
            mesh.Translate(new Vector3D(startCoordinates[0], startCoordinates[1], startCoordinates[2]));
            this.currentPartEntities.Add(new LiteEntity(mesh));
        }

        private void ProcessCP8Data()
        {
            // Eight rows are read: row 0 is the absolute corner P1, and rows 1 to 7 are offsets
            // from P1. For example, P1 (1,1,1) with offset (2,0,0) gives P2 (3,1,1).
            string[] startCoordinatesRow = this.partData[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            double[] startCoordinates = { Parse(startCoordinatesRow[0]), Parse(startCoordinatesRow[1]), Parse(startCoordinatesRow[2]) };
            
            string[] dRow;
            //P2 = P1+offset
            LiteEntity prism = new LiteEntity(8, 12);
            prism.Vertices.Add(new Insight.Maths.Point3DLite(startCoordinates[0], startCoordinates[1], startCoordinates[2])); //P1:0
            // The 8 and 12 passed above match the vertex and triangle counts added here and below.
            for(var i = 1; i < 8; i++)
            {
                dRow = this.partData[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                prism.Vertices.Add(new Insight.Maths.Point3DLite(startCoordinates[0] + Parse(dRow[0]), 
                                                                 startCoordinates[1] + Parse(dRow[1]), 
                                                                 startCoordinates[2] + Parse(dRow[2]))); //P2:1 P3:2 P4:3 P5:4 P6:5 P7:6 P8:7
            }

            //This is for a 4 sided prism
            prism.Triangles.Add(new Insight.Maths.TriangleLite(0, 3, 1));
            // Each quad face is split into two triangles. Vertices 0 to 3 form one end face and 4
            // to 7 the other, with 4 joined to 0, 5 to 1, 6 to 2 and 7 to 3, giving six faces and
            // twelve triangles.
            prism.Triangles.Add(new Insight.Maths.TriangleLite(1, 3, 2));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(4, 7, 0));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(0, 7, 3));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(4, 0, 1));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(4, 1, 5));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(5, 6, 4));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(4, 6, 7));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(1, 2, 6));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(1, 6, 5));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(3, 7, 2));
            prism.Triangles.Add(new Insight.Maths.TriangleLite(2, 7, 6)); 

            this.currentPartEntities.Add(prism);
        }

        #region Cylinder Functions
        private void SetCylinderEndPoint(string dir, double[] endPoint, double length)
        {
            // The direction must match exactly; any other string leaves endPoint at the start
            // point.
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
                //No else, shouldn't happen
            }
        }
        #endregion

        private Plane GetCirclePlane(string direction)
        {
            Plane circlePlane = null;
            // A direction and its negative map to the same plane; any other string returns null.
            switch (direction)
            {
                case "X":
                    circlePlane = Plane.YZ;
                    break;
                case "-X":
                    circlePlane = Plane.YZ;
                    break;
                case "Y":
                    circlePlane = Plane.ZX;
                    break;
                case "-Y":
                    circlePlane = Plane.ZX;
                    break;
                case "Z":
                    circlePlane = Plane.XY;
                    break;
                case "-Z":
                    circlePlane = Plane.XY;
                    break;
                //No else, shouldn't happen
            }
            return circlePlane;
        }
        #endregion

        private void AddToEntities()
        {
            // An object with no shapes and no porous regions adds no layer, so each layer in
            // Layers belongs to an object that produced output.
            if(currentPartEntities.Count == 0 && currentPorousRegions.Count == 0)
            {
                return;
            }

            //Add current layer to layers list, then all entities created share the same layer index (current)
            this.Layers.Add(this.activeLayer);

            if(currentPorousRegions.Count > 0)
            {
                PorousRegions.Add(new PorousRegionGroup(currentPorousRegions, activeLayer.Name));
            }

            if(currentPartEntities.Count > 0)
            {
                // All shapes of the object become one entity. Its LayerIndex is the position of
                // the layer just appended. Its color is copied from that layer now, so EDIT
                // MATERIAL lines read later do not recolor it.
                LiteEntity l = LiteEntity.Merge(currentPartEntities);
                l.Color = this.activeLayer.Color;
                l.LayerIndex = Layers.Count - 1;
                this.Entities.Add(l);
            }

            // The bar rises by at most one step per call, whenever the entity count relative to
            // numParts, as a percentage, exceeds progress by more than one.
            if(((double)Entities.Count/numParts)*100 > progress + 1)
            {
                progress++;
                InsightApp.Current.NotificationWindow.SetProgressBar(progress, true);
            }

            // Fresh lists start the next object.
            currentPartEntities = new List<LiteEntity>();
            currentPorousRegions = new List<PorousRegion>();
        }
    }
}
