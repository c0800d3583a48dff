// Stand-in for the outside recognition library RecognizeLib: paper formats, the file-format check
// and block transformations. Called members only.
using System.IO;
using System.Text;
using Teigha.Core;

namespace RecognizeLib
{
    /// <summary>A paper format in 1/100 inch with the tolerance for matching it.</summary>
    public class GOSTPaperFormat
    {
        public int Width { get; }
        public int Height { get; }
        public int Error { get; }

        public GOSTPaperFormat(int _width, int _height, int _error)
        {
            Width = _width; Height = _height; Error = _error;
        }
    }

    public static class ReaderFileFormat
    {
        /// <summary>A DWG file starts with its version tag "AC10nn".</summary>
        public static bool isFormatDWG(string _fileName)
        {
            if (string.IsNullOrEmpty(_fileName) || !File.Exists(_fileName)) return false;
            byte[] head = new byte[4];
            using (FileStream f = File.OpenRead(_fileName))
            {
                if (f.Read(head, 0, 4) < 4) return false;
            }
            return Encoding.ASCII.GetString(head) == "AC10";
        }
    }

    /// <summary>The product of the block transforms from a nested block up to its layout.</summary>
    public class Transformation
    {
        readonly OdGeMatrix3d matrix;

        public Transformation() { matrix = new OdGeMatrix3d(); }

        public Transformation(Transformation _outer, OdGeMatrix3d _inner)
        {
            matrix = new OdGeMatrix3d().setToProduct(_outer.matrix, _inner);
        }

        /// <summary>Extents of the eight transformed corners.</summary>
        public OdGeExtents3d apply(OdGeExtents3d _extents)
        {
            OdGePoint3d a = _extents.minPoint(), b = _extents.maxPoint();
            OdGeExtents3d result = new OdGeExtents3d();
            foreach (double x in new[] { a.x, b.x })
                foreach (double y in new[] { a.y, b.y })
                    foreach (double z in new[] { a.z, b.z })
                        result.addPoint(new OdGePoint3d(x, y, z).transformBy(matrix));
            return result;
        }
    }
}
