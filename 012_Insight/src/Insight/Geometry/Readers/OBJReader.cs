/*
 * Loads a Wavefront OBJ file into lightweight mesh entities, one layer per material name, and
 * colours them from the matching MTL file. Read scans the file twice: GetDataSize counts vertices
 * and face runs to size the lists, then the main pass buffers 'v' and 'f' lines and turns the
 * buffered faces into a new entity whenever a 'g' or 'usemtl' line follows them. Face chunks keep
 * the file's 1-based global vertex indices. ConstructEntities runs only after every vertex is
 * parsed, and it gives each entity its own compact vertex list and renumbers its triangles.
 * SetColors runs last, since it needs the finished Entities and Layers lists.
 */
using Insight.Common;
using Insight.Maths;
using devDept.Eyeshot;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace Insight.Geometry.Readers
{
    internal class OBJReader : IGeometryReader
    {
        public string Path { get; set; } // Path to the file
        public bool Result { get; set; } // True indicates that the file was successfully read
        public List<LiteEntity> Entities { get; set; }
        public List<Layer> Layers { get; set; }
        /// <summary>
        /// Always reports meters and discards any value assigned to it.
        /// </summary>
        public unitSystemType Units { get => unitSystemType.unitMeters; set { } }
        public Point3D MinBoundingPoint { get; set; }
        public Point3D MaxBoundingPoint { get; set; }

        /// <summary>
        /// Every parsed vertex in file order, so the OBJ vertex index n (1-based) is allVertices[n
        /// - 1]; the list is released at the end of ConstructEntities.
        /// </summary>
        private List<Point3DLite> allVertices = new List<Point3DLite>();
        /// <summary>
        /// Triangle lists parallel to Entities: AddToEntities appends to both together, so
        /// entityTriangles[k] belongs to Entities[k] until ConstructEntities moves it across.
        /// </summary>
        private List<List<TriangleLite>> entityTriangles = new List<List<TriangleLite>>();
        /// <summary>
        /// Raw 'v' lines waiting to be parsed by ProcessVertexChunk.
        /// </summary>
        private List<string> vertexData = new List<string>();
        /// <summary>
        /// Raw face lines, including continuation lines, for the current group/material run;
        /// ProcessFaceChunk turns them into one entity.
        /// </summary>
        private List<string> faceData = new List<string>();
        /// <summary>
        /// Left null, which makes string.Split split on any whitespace.
        /// </summary>
        private char[] nullChar;
        /// <summary>
        /// Name taken from the first 'mtllib' line; SetColors resolves it against the OBJ file's
        /// folder.
        /// </summary>
        private string MaterialsFileName;
        private string currentGroup = "";
        /// <summary>
        /// Material in effect for the faces being buffered; ProcessFaceChunk uses it both as the
        /// layer name and as the entity's material name.
        /// </summary>
        private string currentMaterial = "";
        /// <summary>
        /// True once a face line has been seen and no vertex line has followed it; it lets
        /// IsFaceData accept space-led continuation lines and tells Read when a vertex line ends a
        /// face run.
        /// </summary>
        private bool readingFaces;
        private const string DefaultLayerName = "Default Layer";
        /// <summary>
        /// Progress state: numProcessed counts ProcessData calls, numEntitiesInv is 1 divided by
        /// the entity count from GetDataSize, and reportedProgress is the last percentage sent to
        /// the notification window.
        /// </summary>
        private int numProcessed;
        private double actualprogress;
        private double reportedProgress;
        private double numEntitiesInv;

        /// <summary>
        /// OBJReader's constructor
        /// </summary>
        /// <param name="path"> Full path to the .obj file to read </param>
        internal OBJReader(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Read the file contents
        /// </summary>
        /// <param name="serial"> Process the file in a single thread </param>
        public bool Read(bool serial = false)
        {
            bool foundMaterial = false;
            int numVertices, numEntities;
            // First pass over the file; its counts are used only to size the lists below and to
            // scale progress.
            GetDataSize(out numVertices, out numEntities);
            Entities = new List<LiteEntity>(numEntities);
            Layers = new List<Layer>();
            allVertices = new List<Point3DLite>(numVertices);
            entityTriangles = new List<List<TriangleLite>>(numEntities);
            serial = true;
            numEntitiesInv = 1.0 / (numEntities);
            using (var fs = File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var bs = new BufferedStream(fs))
                {
                    using (var sr = new StreamReader(bs))
                    {
                        InsightApp.Current.NotificationWindow.UpdateText("Processing " + System.IO.Path.GetFileName(Path));
                        InsightApp.Current.NotificationWindow.SetProgressBar(0);
                        string line;
                        // Second pass. Each line is tested as vertex, face, group and material
                        // data in that order; an 'mtllib' line matches none of these and only sets
                        // the material file name.
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (HasData(line))
                            {
                                // Only the first mtllib line is kept. GetStringFromArray rejoins
                                // everything after the keyword, so 'mtllib my mats.mtl' gives 'my
                                // mats.mtl'.
                                if (!foundMaterial && line.Length >= 6 && line.Substring(0, 6) == "mtllib")
                                {
                                    MaterialsFileName = GetStringFromArray(Split(line));
                                    foundMaterial = true;
                                }
                                if (IsVertexData(line))
                                {
                                    // A vertex line after faces ends the face run. The vertices
                                    // buffered so far are parsed now, and the buffered faces stay
                                    // until a 'g' line, a 'usemtl' line or the end of the file
                                    // flushes them. Faces store only indices, so they need not
                                    // wait for their vertices.
                                    if (readingFaces)
                                    {
                                        ProcessVertexChunk();
                                        readingFaces = false;
                                    }
                                    vertexData.Add(line);
                                }
                                else if (IsFaceData(line))
                                {
                                    readingFaces = true;
                                    faceData.Add(line);
                                }
                                else if (IsGroupNameData(line))
                                {
                                    // Pending faces are flushed under the old group before
                                    // currentGroup changes.
                                    if (faceData.Count > 0)
                                    {
                                        ProcessFaceChunk();
                                    }
                                    currentGroup = GetStringFromArray(Split(line));
                                }
                                else if (IsMaterialName(line))
                                {
                                    // The flush has to come before currentMaterial is reassigned.
                                    // ProcessFaceChunk names the layer and the entity after
                                    // currentMaterial, so flushing afterwards would file these
                                    // faces under the new material.
                                    if (faceData.Count > 0)
                                    {
                                        ProcessFaceChunk();
                                    }
                                    currentMaterial = GetStringFromArray(Split(line));
                                }
                            }
                        }
                        // Parses whatever vertex and face lines are still buffered after the last
                        // line.
                        ProcessData();
                    }
                }
            }
            InsightApp.Current.NotificationWindow.UpdateText("Finalizing processing...");
            InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate();
            // At this point the entities exist but hold no geometry. ConstructEntities attaches
            // their vertices and triangles, and SetColors then needs the final Entities and
            // Layers.
            ConstructEntities();
            SetColors();
            // Read returns true whenever it gets this far; a missing file or a malformed number
            // throws out of Read instead.
            Result = true;
            return true;
        }

        /// <summary>
        /// Process the read data
        /// </summary>
        private void ProcessData()
        {
            // Check if there is any unprocessed data
            if (vertexData.Count > 0)
            {
                ProcessVertexChunk();
            }
            if (faceData.Count > 0)
            {
                ProcessFaceChunk();
            }
            vertexData = new List<string>();
            faceData = new List<string>();
            readingFaces = false;
            numProcessed++;
            // Percentage of entities handled. For example, with 4 counted entities one call gives
            // 100 * 1 * 0.25 = 25, which is at least 1 above the last report, so 25 is sent.
            actualprogress = 100 * numProcessed * numEntitiesInv;
            if (actualprogress - reportedProgress >= 1) // Report progress every percentage
            {
                reportedProgress = Math.Round(actualprogress);
                InsightApp.Current.NotificationWindow.SetProgressBar(reportedProgress);
            }
        }

        /// <summary>
        /// Checks whether the line has any data (i.e. the line is not a comment)
        /// </summary>
        /// <param name="line"> Line from file </param>
        private bool HasData(string line)
        {
            // Empty lines, one-character lines and '#' comments are all skipped, which also
            // guarantees that line[1] exists for the checks below.
            return line.Length > 1 && line[0] != '#';
        }

        /// <summary>
        /// Checks whether the line contains vertex data
        /// </summary>
        /// <param name="line"> Line from file </param>
        private bool IsVertexData(string line)
        {
            // A space is required after 'v', so 'vt' and 'vn' lines are not treated as vertices.
            return line[0] == 'v' && line[1] == ' ';
        }

        /// <summary>
        /// Checks whether the line contains face data
        /// </summary>
        /// <param name="line"> Line from file </param>
        private bool IsFaceData(string line)
        {
            // A line starting with a space counts as face data only while a face run is open; this
            // is how continuation lines after a trailing '\' are picked up.
            return (line[0] == 'f' && line[1] == ' ') || (readingFaces && line[0] == ' ');
        }

        /// <summary>
        /// Checks whether the line contains groupname data
        /// </summary>
        /// <param name="line"> Line from file </param>
        private bool IsGroupNameData(string line)
        {
            return line[0] == 'g' && line[1] == ' ';
        }

        /// <summary>
        /// Checks whether the line contains the name of the current material
        /// </summary>
        /// <param name="line"> Line from file </param>
        private bool IsMaterialName(string line)
        {
            // Length > 6 guards the read of line[6], and the space check rejects longer keywords
            // that begin with 'usemtl'.
            return line.Length > 6 && line.Substring(0, 6) == "usemtl" && line[6] == ' ';
        }

        /// <summary>
        /// Splits the line at white spaces
        /// </summary>
        /// <param name="line"> Line from file </param>
        private string[] Split(string line)
        {
            // Empty entries are dropped, so runs of whitespace act as one separator: 'f  1   2 3'
            // gives the four tokens f, 1, 2 and 3.
            return line.Split(nullChar, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Get the total number of vertices and number of entities in the file
        /// </summary>
        /// <param name="numVertices"> Total number of vertices </param>
        /// <param name="numEntities"> Total number of entities </param>
        private void GetDataSize(out int numVertices, out int numEntities)
        {
            // Follows Read's line classification to predict the entity count. An entity is counted
            // when a 'g' or 'usemtl' line ends a run that contains at least one face, and once
            // more at the end if such a run is still open. For example, the lines f, usemtl, f
            // give 2.
            numEntities = 0;
            numVertices = 0;
            bool foundFaceInCurrent = false; // Material/group
            using (var fs = File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var bs = new BufferedStream(fs))
                {
                    using (var sr = new StreamReader(bs))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (HasData(line))
                            {
                                if (IsVertexData(line))
                                {
                                    if (readingFaces)
                                    {
                                        readingFaces = false;
                                        foundFaceInCurrent = false;
                                    }
                                    numVertices++;
                                }
                                else if (IsFaceData(line))
                                {
                                    readingFaces = true;
                                    foundFaceInCurrent = true;
                                }
                                else if (IsGroupNameData(line))
                                {
                                    if (readingFaces & foundFaceInCurrent)
                                    {
                                        numEntities++;
                                        foundFaceInCurrent = false;
                                    }
                                }
                                else if (IsMaterialName(line) && (readingFaces & foundFaceInCurrent))
                                {
                                    numEntities++;
                                    foundFaceInCurrent = false;
                                }
                            }
                        }
                        // A run still open at the end of the file becomes the last entity,
                        // matching the final flush in ProcessData.
                        if (foundFaceInCurrent)
                        {
                            numEntities++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process the stored vertex data
        /// </summary>
        private void ProcessVertexChunk()
        {
            // Parses the buffered lines into a local list and then appends it to allVertices, so
            // chunk order keeps the global numbering. A 'v' line with fewer than three numbers
            // throws IndexOutOfRangeException, and a malformed number throws FormatException.
            List<Point3DLite> newVertices = new List<Point3DLite>(vertexData.Count);
            char[] nullChar = null; // Split on white space
            string[] splitLine;
            for (int i = 0; i < vertexData.Count; i++)
            {
                splitLine = vertexData[i].Split(nullChar, StringSplitOptions.RemoveEmptyEntries);
                // Only "v" lines become vertices. They need at least x, y and z; any further
                // tokens are ignored. double.Parse uses the invariant culture's number format.
                if (splitLine.Length > 0 && splitLine[0] == "v")
                {
                    newVertices.Add(new Point3DLite(double.Parse(splitLine[1], CultureInfo.InvariantCulture), double.Parse(splitLine[2], CultureInfo.InvariantCulture), double.Parse(splitLine[3], CultureInfo.InvariantCulture)));
                }
            }
            allVertices.AddRange(newVertices);
            // Cleared so the next run of vertex lines starts empty.
            vertexData = new List<string>();
        }

        /// <summary>
        /// Process the stored face data
        /// </summary>
        private void ProcessFaceChunk()
        {
            // Triangulates every buffered face and, if any triangle results, adds one entity on
            // the layer named after currentMaterial.
            List<TriangleLite> newTriangles = new List<TriangleLite>(faceData.Count);
            string[] splitLine;
            List<int> vertices = new List<int>();
            bool started = false;
            bool continuation = false; // Face-vertex data finishes with a '\' character
            int layerIndex = 0;
            char[] nullChar = null; // Split on white space
            for (int i = 0; i < faceData.Count; i++)
            {
                splitLine = faceData[i].Split(nullChar, StringSplitOptions.RemoveEmptyEntries);
                if (splitLine.Length != 0)
                {
                    // A line is handled if it starts with 'f' or if the previous face line ended
                    // with '\'; a space-led line with no pending continuation is ignored.
                    if ((continuation && started) || splitLine[0] == "f")
                    {
                        started = true;
                        // An 'f' line starts a new index list, while a continuation line keeps
                        // adding to the current one. A continuation line's first token is an index
                        // rather than the keyword, so it is taken here, before the loop that
                        // starts at j = 1.
                        if (!continuation)
                        {
                            vertices = new List<int>();
                        }
                        else if (splitLine.Length > 0)
                        {
                            vertices.Add(GetFaceVertex(splitLine[0]));
                        }
                        // A final '\' token means the face continues on the next buffered line, so
                        // the face is not triangulated yet.
                        continuation = splitLine[splitLine.Length - 1] == "\\";
                        for (int j = 1; j < splitLine.Length; j++)
                        {
                            if (continuation && j == splitLine.Length - 1) { break; } // Ignore the '\' character
                            vertices.Add(GetFaceVertex(splitLine[j]));
                        }
                        if (!continuation)
                        {
                            // Fan triangulation around the first index: the face 1 2 3 4 5 gives
                            // (1,2,3), (1,3,4) and (1,4,5). A face with fewer than three indices
                            // adds nothing.
                            for (int j = 2; j < vertices.Count; j++)
                            {
                                newTriangles.Add(new TriangleLite(vertices[0], vertices[j - 1], vertices[j]));
                            }
                        }
                    }
                }
            }
            // Add if there are any triangles to show
            if (newTriangles.Count > 0)
            {
                // Layers are looked up by material name and created on first use, so all groups
                // sharing a material share one layer. If no usemtl line has been seen, the layer
                // name is the empty string.
                string layerName = currentMaterial;
                layerIndex = Layers.FindIndex(l => l.Name == layerName);
                if (layerIndex == -1)
                {
                    Layers.Add(new Layer(layerName));
                    layerIndex = Layers.Count - 1;
                }
                AddToEntities(newTriangles, layerIndex, currentMaterial);
                faceData = new List<string>();
            }
        }

        /// <summary>
        /// Get the vertex index from face data
        /// </summary>
        /// <param name="data"> Vertex index data (assumes no grouping or vertex normals) </param>
        private int GetFaceVertex(string data)
        {
            // '7/3/2' and '7//2' both give 7, the position index, and a plain '7' is parsed whole.
            // The index stays 1-based.
            int i = data.IndexOf('/'); // Face columns start with index of the vertex
            if (i != -1)
            {
                return int.Parse(data.Substring(0, i));
            }
            else
            {
                return int.Parse(data);
            }
        }

        /// <summary>
        /// Build a string from a list of strings
        /// </summary>
        /// <param name="data"> Full set of line data </param>
        /// <param name="first"> Index of first column containing name data </param>
        private string GetStringFromArray(string[] data, int first = 1)
        {
            // Joins the tokens from index first onward with single spaces, so
            // ['usemtl','red','paint'] gives 'red paint'. A keyword with no name after it throws
            // IndexOutOfRangeException at data[first].
            string s = data[first];
            for (int i = first + 1; i < data.Length; i++)
            {
                s += " " + data[i];
            }
            return s;
        }

        /// <summary>
        /// Constructs entities and stores them in its entity list
        /// </summary>
        private void ConstructEntities()
        {
            Insight.Common.Utilities.CreatePartitioner(entityTriangles.Count, (int)Math.Ceiling(0.25 * entityTriangles.Count), 100);
            // Flag marks vertices that have already been handed to an entity; clearing it first
            // means the first entity to use a vertex gets that object itself.
            allVertices.ForEach(v => v.Flag = false);
            // Per-entity 'already added' marks, indexed by 0-based vertex. They are reset after
            // each entity, so every entity builds its own list.
            bool[] storedVertices = new bool[allVertices.Count];
            Dictionary<int, int> vertexMap;
            List<Point3DLite> newVertices;
            TriangleLite newTri;
            List<TriangleLite> currentTriangles;
            int v1, v2, v3;
            for (int k = 0; k < entityTriangles.Count; k++)
            {
                currentTriangles = entityTriangles[k];
                if (currentTriangles.Count > 0)
                {
                    newVertices = new List<Point3DLite>(currentTriangles.Count * 3);
                    vertexMap = new Dictionary<int, int>(currentTriangles.Count * 3);
                    // Update vertex list and vertex maps
                    for (int j = 0; j < currentTriangles.Count; j++)
                    {
                        newTri = currentTriangles[j];
                        // Face indices are 1-based, and a value outside 1..allVertices.Count
                        // throws on the array access below.
                        v1 = newTri.V1 - 1;
                        v2 = newTri.V2 - 1;
                        v3 = newTri.V3 - 1;
                        if (!storedVertices[v1])
                        {
                            storedVertices[v1] = true;
                            // A vertex flagged by an earlier entity is replaced by a new
                            // Point3DLite built from it, so two entities never hold the same
                            // vertex object; an unflagged vertex is reused directly.
                            newVertices.Add(allVertices[v1].Flag ? new Point3DLite(allVertices[v1]) : allVertices[v1]);
                            // vertexMap maps the file's 1-based index to a position in
                            // newVertices. For example, the triangles (5,7,9) and (5,9,12) give
                            // newVertices [v5, v7, v9, v12] and the map 5→0, 7→1, 9→2, 12→3.
                            vertexMap.Add(newTri.V1, newVertices.Count - 1);
                        }
                        if (!storedVertices[v2])
                        {
                            storedVertices[v2] = true;
                            newVertices.Add(allVertices[v2].Flag ? new Point3DLite(allVertices[v2]) : allVertices[v2]);
                            vertexMap.Add(newTri.V2, newVertices.Count - 1);
                        }
                        if (!storedVertices[v3])
                        {
                            storedVertices[v3] = true;
                            newVertices.Add(allVertices[v3].Flag ? new Point3DLite(allVertices[v3]) : allVertices[v3]);
                            vertexMap.Add(newTri.V3, newVertices.Count - 1);
                        }
                    }
                    // Second pass over the same triangles, because the marks can be cleared only
                    // once the whole entity is done. The triangles are renumbered in place, so the
                    // example above becomes (0,1,2) and (0,2,3).
                    for (int j = 0; j < currentTriangles.Count; j++)
                    {
                        newTri = currentTriangles[j];
                        storedVertices[newTri.V1 - 1] = false; // Since we duplicated any vertex in multiple entities
                        storedVertices[newTri.V2 - 1] = false;
                        storedVertices[newTri.V3 - 1] = false;
                        newTri.V1 = vertexMap[newTri.V1]; // Transition to new vertex list
                        newTri.V2 = vertexMap[newTri.V2];
                        newTri.V3 = vertexMap[newTri.V3];
                    }
                    // The renumbered list moves to Entities[k], and flagging its vertices makes
                    // later entities get their own instances.
                    Entities[k].Vertices = newVertices;
                    Entities[k].Triangles = currentTriangles;
                    newVertices.ForEach(v => v.Flag = true);
                    // Drops this entity's reference from entityTriangles; Entities[k] keeps the
                    // list.
                    entityTriangles[k] = new List<TriangleLite>();
                }
                // Every entity, including one with no triangles, ends with GroupIndex -1.
                Entities[k].GroupIndex = -1;
            }
            // Flags on the shared objects are cleared before allVertices is released.
            allVertices.ForEach(v => v.Flag = false);
            allVertices = new List<Point3DLite>();
        }

        /// <summary>
        /// Adds data to the entity list
        /// </summary>
        /// <param name="triangles"> List of triangles (indexes of vertices) </param>
        /// <param name="layerIndex"> Index of the corresponding layer </param>
        /// <param name="materialName"> Name of the corresponding material </param>
        private void AddToEntities(List<TriangleLite> triangles, int layerIndex, string materialName)
        {
            // Appends the entity and its triangle list together, which keeps Entities and
            // entityTriangles index-aligned for ConstructEntities; an empty triangle list adds
            // nothing.
            if (triangles.Count > 0)
            {
                LiteEntity newEntity = new LiteEntity();
                Entities.Add(newEntity);
                entityTriangles.Add(triangles);
                newEntity.LayerIndex = layerIndex;
                newEntity.MaterialName = materialName;
            }
        }

        /// <summary>
        /// Sets entity colors to corresponding material colors
        /// </summary>
        internal void SetColors()
        {
            try
            {
                // The mtllib name is resolved against the OBJ file's folder. If there is no name
                // or that file is absent, a .mtl file with the OBJ's own name is tried; if that is
                // absent too, every layer and entity gets a random color.
                string dirName = System.IO.Path.GetDirectoryName(Path);
                string materialsFilePath = !string.IsNullOrEmpty(MaterialsFileName) ? System.IO.Path.Combine(dirName, MaterialsFileName) : "";
                if (string.IsNullOrEmpty(materialsFilePath) || !System.IO.File.Exists(materialsFilePath))
                {
                    materialsFilePath = System.IO.Path.ChangeExtension(Path, ".mtl");
                    if (!System.IO.File.Exists(materialsFilePath))
                    {
                        SetRandomLayerColors();
                        SetRandomEntityColors();
                        return;
                    }
                }
                string[] mtlFile = System.IO.File.ReadAllLines(materialsFilePath);
                string mtlName = "";
                System.Drawing.Color diffuseColor = new System.Drawing.Color();
                Dictionary<string, System.Drawing.Color> materialColors = new Dictionary<string, System.Drawing.Color>();
                // alpha and diffuseColor describe the material currently being read and are reset
                // by each 'newmtl', so a 'd' line affects only a 'Kd' line that comes after it.
                int alpha = 255;
                string[] split;
                foreach (string line in mtlFile)
                {
                    split = line.Split(nullChar, StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length != 0)
                    {
                        if (split[0] == "newmtl")
                        {
                            mtlName = GetStringFromArray(split);
                            alpha = 255;
                            diffuseColor = System.Drawing.Color.Black;
                        }
                        else if (split[0] == "d") // Dissolve
                        {
                            // For example, 'd 0.5' gives Math.Round(127.5) = 128, because the
                            // rounding is half to even.
                            alpha = (int)Math.Round(double.Parse(split[1], CultureInfo.InvariantCulture) * 255);
                        }
                        else if (split[0] == "Kd") // Diffuse reflectivity
                        {
                            // Channels in 0..1 are scaled to 0..255, so 'Kd 0.5 0.25 1' gives
                            // (128, 64, 255). A value outside 0..1 makes FromArgb throw, and the
                            // catch then falls back to random colors.
                            diffuseColor = System.Drawing.Color.FromArgb(alpha,
                                                                         (int)Math.Round(double.Parse(split[1], CultureInfo.InvariantCulture) * 255),
                                                                         (int)Math.Round(double.Parse(split[2], CultureInfo.InvariantCulture) * 255),
                                                                         (int)Math.Round(double.Parse(split[3], CultureInfo.InvariantCulture) * 255));
                            // Only the first Kd of each material name is kept, and a Kd line
                            // before any newmtl is ignored.
                            if (!string.IsNullOrEmpty(mtlName) && !materialColors.ContainsKey(mtlName))
                            {
                                materialColors.Add(mtlName, diffuseColor);
                            }
                        }
                    }
                }
                foreach (LiteEntity e in Entities)
                {
                    // Entities whose material has no Kd entry keep their current color.
                    if (e.MaterialName != null && materialColors.ContainsKey(e.MaterialName))
                    {
                        e.Color = materialColors[e.MaterialName];
                    }
                }
                // Each layer takes the color of the first entity in Entities that uses it.
                bool[] colorSetLayers = new bool[Layers.Count];
                foreach (LiteEntity e in Entities)
                {
                    if (!colorSetLayers[e.LayerIndex])
                    {
                        Layers[e.LayerIndex].Color = e.Color;
                        colorSetLayers[e.LayerIndex] = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading or parsing the MTL file replaces all colors with
                // random ones, including any already assigned above.
                SetRandomLayerColors();
                SetRandomEntityColors();
            }
        }

        /// <summary>
        /// Asigns a random color to each layer
        /// </summary>
        private void SetRandomLayerColors()
        {
            // Picks uniformly from every KnownColor value, system UI colors included, so two
            // layers can get the same color.
            Random randNum = new Random();
            System.Drawing.KnownColor[] knownColors = (System.Drawing.KnownColor[])Enum.GetValues(typeof(System.Drawing.KnownColor));
            foreach (Layer l in Layers)
            {
                System.Drawing.KnownColor c = knownColors[randNum.Next(knownColors.Length)];
                l.Color = System.Drawing.Color.FromKnownColor(c);
            }
        }

        /// <summary>
        /// Asigns a random color to each entity
        /// </summary>
        private void SetRandomEntityColors()
        {
            Random randNum = new Random();
            System.Drawing.KnownColor[] knownColors = (System.Drawing.KnownColor[])Enum.GetValues(typeof(System.Drawing.KnownColor));
            foreach (LiteEntity e in Entities)
            {
                System.Drawing.KnownColor c = knownColors[randNum.Next(knownColors.Length)];
                e.Color = System.Drawing.Color.FromKnownColor(c);
            }
        }

        /// <summary>
        /// Sets entity colors to corresponding layer colors
        /// </summary>
        private void SetEntityColorToLayerColor()
        {
            // Copies each entity's layer color. For an entity whose LayerIndex is past the end of
            // Layers, it instead appends a layer named 'Default Layer N' (N being the new layer
            // count) with a random color and leaves that entity's color unchanged.
            Random randNum = new Random();
            System.Drawing.KnownColor[] knownColors = (System.Drawing.KnownColor[])Enum.GetValues(typeof(System.Drawing.KnownColor));
            foreach (LiteEntity e in Entities)
            {
                if (e.LayerIndex < Layers.Count)
                {
                    e.Color = Layers[e.LayerIndex].Color;
                }
                else
                {
                    System.Drawing.KnownColor c = knownColors[randNum.Next(knownColors.Length)];
                    Layers.Add(new Layer(DefaultLayerName + " " + (Layers.Count + 1), System.Drawing.Color.FromKnownColor(c)));
                }
            }
        }
    }
}
