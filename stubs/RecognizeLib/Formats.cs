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
        /// <summary>Extensions (without the dot) of the drawing files to look for.</summary>
        public static readonly string[] DwgExtents = { "dwg" };

        /// <summary>
        /// A DWG file starts with its version tag "AC10nn"; a name with no file behind it (a
        /// storage object's name) is judged by its extension.
        /// </summary>
        public static bool isFormatDWG(string _fileName)
        {
            if (string.IsNullOrEmpty(_fileName)) return false;
            if (!File.Exists(_fileName))
                return System.Array.IndexOf(DwgExtents, Path.GetExtension(_fileName).TrimStart('.').ToLowerInvariant()) >= 0;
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

namespace RecognizeLib
{
    /// <summary>The content hash of a file, as hex text ("x2") and as bytes.</summary>
    public static class WrapperMD5
    {
        public static string GetMd5Hash(string _fileName)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            using (FileStream f = File.OpenRead(_fileName))
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(f)) hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        /// <summary>The bytes of a hash written as hex text.</summary>
        public static byte[] ConvetFromX2(string _hex)
        {
            byte[] bytes = new byte[_hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = System.Convert.ToByte(_hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
