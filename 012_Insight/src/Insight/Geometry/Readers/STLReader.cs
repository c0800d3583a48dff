/*
 * Loads an STL file, ASCII or binary, into a single LiteEntity on one white default layer. Read
 * counts the file's lines to size the entity and drive progress, asks FileIsAscii which layout to
 * parse, then appends three new vertices and one triangle per facet, so vertices shared between
 * facets are repeated. Results are left in Entities and Layers, and Units always reports
 * microinches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Drawing;

using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;

namespace Insight.Geometry.Readers
{
    internal class STLReader : IGeometryReader
    {
        private double actualprogress = 0;
        private double reportedProgress = 0;
        const string DefaultLayerName = "Default Layer";

        #region Public Members

        public string Path { get; set; }
        public bool Result { get; set; }
        public LiteEntity Entity { get; set; }

        public unitSystemType Units
        {
            get
            {
                return unitSystemType.unitMicroinches;
            }
            set
            {
                //Do nothing, Units is Read Only
            }
        }

        public Point3D MinBoundingPoint { get; set; }
        public Point3D MaxBoundingPoint { get; set; }

        #endregion

        internal GeometryFileReader Reader { get; set; }

        internal STLReader(string path)
        {
            this.Path = path;
        }

        internal STLReader(string path, GeometryFileReader reader = null) : this(path)
        {
            this.Reader = reader;
        }

        public List<LiteEntity> Entities { get; set; }

        public List<Layer> Layers { get; set; }

        public bool Read(bool serial = false)
        {
            // Lines are counted even for binary files. About 0.45 vertices per line matches an
            // ASCII facet's 7 lines holding 3 vertices, so 700 lines guess 315 vertices and 105
            // triangles.
            int lines = File.ReadLines(this.Path).Count();
            int vertGuess = (int)Math.Round((0.45) * lines);
            LiteEntity meshEntity = new LiteEntity(vertGuess, (int)Math.Round((vertGuess / 3.0)));
            bool isAscii = FileIsAscii();
            this.Entities = new List<LiteEntity>();
            this.Layers = new List<Layer>();

            using (FileStream fs = File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BufferedStream bs = new BufferedStream(fs))
            using (StreamReader sr = new StreamReader(bs))
            {
                InsightApp.Current.NotificationWindow.UpdateText("Processing " + System.IO.Path.GetFileName(Path));
                InsightApp.Current.NotificationWindow.SetProgressBar(0, true);
                string line;
                if (isAscii)
                {
                    double x;
                    double y;
                    double z;
                    int nextVertIndex;
                    int lineNo = 1;
                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        // The line is trimmed, so indented facet lines are found; the outer loop
                        // line that follows facet is skipped.
                        if (line.Length > 0 && line.Trim().StartsWith("facet"))
                        {
                            sr.ReadLine();
                            for (int i = 0; i < 3; i++)
                            {
                                // Each vertex line is split on spaces: token 0 is the keyword and
                                // tokens 1 to 3 are x, y and z, with any decimal comma turned into
                                // a point before invariant parsing.
                                string[] vertLine = sr.ReadLine().Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                x = double.Parse(vertLine[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture);
                                y = double.Parse(vertLine[2].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture);
                                z = double.Parse(vertLine[3].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture);
                                meshEntity.Vertices.Add(new Insight.Maths.Point3DLite(x, y, z));
                            }
                            nextVertIndex = meshEntity.Vertices.Count;
                            // The triangle indexes the three vertices just added: after the first
                            // facet the count is 3, giving 0, 1, 2.
                            meshEntity.Triangles.Add(new Insight.Maths.TriangleLite(nextVertIndex - 3, nextVertIndex - 2, nextVertIndex - 1));
                            // endloop and endfacet are skipped, and the counter advances by the 7
                            // lines of the whole facet block.
                            sr.ReadLine(); sr.ReadLine();
                            lineNo += 7;
                            // This is integer division: at lineNo 8 of 700 lines, 800 / 700 gives
                            // 1, and the bar moves only once this is a whole percent above the
                            // last report.
                            this.actualprogress = 100 * (lineNo) / lines;
                            if (this.actualprogress - this.reportedProgress >= 1)
                            {
                                reportedProgress = Math.Round(actualprogress);
                                InsightApp.Current.NotificationWindow.SetProgressBar(reportedProgress, true);
                            }
                        }
                    }
                }
                else
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(this.Path);
                    // Bytes 80 to 83 hold the triangle count, read in BitConverter's machine byte
                    // order; records start at byte 84.
                    int numTri = BitConverter.ToInt32(new byte[] { bytes[80], bytes[81], bytes[82], bytes[83] }, 0);
                    int b = 84;
                    double x;
                    double y;
                    double z;
                    int nextVertIndex;
                    for (int i = 0; i < numTri; i++)
                    {
                        //Don't read the normal
                        b += 12;
                        // Each 50-byte record holds a 12-byte normal, three vertices of three
                        // 4-byte floats widened to double, and a 2-byte attribute field that is
                        // skipped below.
                        for (int j = 0; j < 3; j++)
                        {
                            x = (double)BitConverter.ToSingle(new byte[] { bytes[b], bytes[b + 1], bytes[b + 2], bytes[b + 3] }, 0);
                            b += 4;
                            y = (double)BitConverter.ToSingle(new byte[] { bytes[b], bytes[b + 1], bytes[b + 2], bytes[b + 3] }, 0);
                            b += 4;
                            z = (double)BitConverter.ToSingle(new byte[] { bytes[b], bytes[b + 1], bytes[b + 2], bytes[b + 3] }, 0);
                            b += 4;
                            meshEntity.Vertices.Add(new Insight.Maths.Point3DLite(x, y, z));
                        }
                        nextVertIndex = meshEntity.Vertices.Count;
                        meshEntity.Triangles.Add(new Insight.Maths.TriangleLite(nextVertIndex - 3, nextVertIndex - 2, nextVertIndex - 1));
                        b += 2;
                        this.actualprogress = 100 * (i) / numTri;
                        if (this.actualprogress - this.reportedProgress >= 1)
                        {
                            reportedProgress = Math.Round(actualprogress);
                            InsightApp.Current.NotificationWindow.SetProgressBar(reportedProgress, true);
                        }
                    }
                }
            }
            InsightApp.Current.NotificationWindow.UpdateText("Finalizing processing...");
            InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true); 

            // Exactly one entity and one white layer are produced, whatever the facet count.
            this.Entities.Add(meshEntity);
            this.Layers.Add(new Layer(DefaultLayerName, Color.White));
            Result = true;
            return true;
        }

        private bool FileIsAscii()
        {
            long fileLength = new FileInfo(this.Path).Length;
            // A file of exactly 84 + 50 × count bytes is binary: 10 triangles make 584 bytes.
            // Shorter files and other sizes go on to the text test.
            if (fileLength >= 84)
            {
                using (BinaryReader br = new BinaryReader(File.Open(this.Path, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    br.ReadBytes(80);
                    uint triCount = br.ReadUInt32();
                    if (84L + 50L * triCount == fileLength)
                    {
                        return false;
                    }
                }
            }
            // Otherwise the first line decides: the file counts as ASCII only if that line starts
            // with solid, and an empty file throws from First.
            return File.ReadLines(this.Path).First().StartsWith("solid");
        }
    }
}
