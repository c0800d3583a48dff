/*
 * Gathers the numeric, geometric, serialization, file, SQLite and zip-archive helpers used by the
 * CFD code. A project archive is a zip file whose entry names are built from a folder name and a
 * file name; most archive operations come in two forms. The path form opens the file, calls the
 * ZipArchive form and disposes it, so each call reopens the file, and Update-mode changes are
 * written only when the archive is disposed. Writers delete an existing entry before creating its
 * replacement. Many file and archive helpers return the caught Exception, or null on success,
 * instead of throwing.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Maths;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Insight.Common
{
    /// <summary>
    /// Helpers of the CFD solver and its project files: radiation constants and sphere sampling,
    /// rotations, profiles, the monitor database (SQL), and the project archive (a zip file whose
    /// entries sit in folders named after the simulations).
    /// </summary>
    public partial class Utilities
    {
        #region Numbers and geometry

        /// <summary>Stefan–Boltzmann constant, W/(m²·K⁴).</summary>
        internal const double sigma = 5.670374419e-8;

        internal static float Cubed(float x) { return x * x * x; }

        /// <summary>The value of the highest set bit (280 gives 256); 0 for 0.</summary>
        internal static uint HighestBit(uint value)
        {
            uint bit = 0;
            // value & ~(value − 1) isolates the lowest set bit and value &= value − 1 clears it,
            // so the last bit isolated is the highest. For 280 (binary 100011000) the loop
            // isolates 8, then 16, then 256, and returns 256.
            while (value != 0) { bit = value & ~(value - 1); value &= value - 1; }
            return bit;
        }

        /// <summary>Rounds to the nearest multiple of increment (increment 0 leaves the value).</summary>
        internal static double RoundSpecific(double value, double increment)
        {
            // Math.Round rounds midpoints to even, so 7.3 with increment 0.5 gives 7.5, while 7.25
            // gives 14.5 → 14 → 7.0.
            return increment == 0 ? value : Math.Round(value / increment) * increment;
        }

        internal static double RoundToSignificantFigures(double value, int figures)
        {
            // Zero, NaN and infinity are returned unchanged because Log10 of them gives no usable
            // exponent.
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value)) return value;
            // For 12345 with 2 figures: floor(log10) is 4, so the scale is 10^(4 + 1 − 2) = 1000;
            // 12.345 rounds to 12, giving 12000.
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - figures);
            return Math.Round(value / scale) * scale;
        }

        /// <summary>Linear interpolation in a table (xs ascending), held constant beyond its ends.</summary>
        internal static double Interpolate(double[] xs, double[] ys, double x)
        {
            // xs must be ascending and non-empty. n uses the shorter of the two arrays, so extra
            // entries in the longer one are ignored.
            if (x <= xs[0]) return ys[0];
            int n = Math.Min(xs.Length, ys.Length) - 1;
            if (x >= xs[n]) return ys[n];
            int i = 0;
            while (xs[i + 1] < x) i++;
            return ys[i] + (ys[i + 1] - ys[i]) * (x - xs[i]) / (xs[i + 1] - xs[i]);
        }

        /// <summary>
        /// Returns the largest absolute coordinate, e.g. 3 for (1, −3, 2).
        /// </summary>
        internal static double Max3PointAbs(Point3D p) { return Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z))); }

        /// <summary>Rotates (x, y) by angle degrees, anticlockwise, about (cx, cy).</summary>
        internal static (double, double) RotatePoint(double x, double y, double angle, double cx, double cy)
        {
            double a = deg2rad(angle), c = Math.Cos(a), s = Math.Sin(a);
            double dx = x - cx, dy = y - cy;
            // This is the standard 2D rotation of the offset (dx, dy). Rotating (1, 0) by 90°
            // about (0, 0) gives (0, 1), up to rounding.
            return (cx + c * dx - s * dy, cy + s * dx + c * dy);
        }

        /// <summary>The rotation matrix that turns unit vector u onto unit vector d.</summary>
        internal static double[,] RotationMatrix(double ux, double uy, double uz, double dx, double dy, double dz)
        {
            // v is u × d and c is u · d, the cosine of the angle between them. Both vectors must
            // be of unit length for c to be that cosine.
            double vx = uy * dz - uz * dy, vy = uz * dx - ux * dz, vz = ux * dy - uy * dx;
            double c = ux * dx + uy * dy + uz * dz;
            // Near c = −1 the general formula divides by almost zero, so opposite vectors take
            // their own branch.
            if (c < -1 + 1e-12)
            {
                // Opposite vectors: a half turn about any axis normal to u.
                double ax = Math.Abs(ux) < 0.9 ? 1 : 0, ay = 1 - ax;
                // n = u × a, where the helper axis a is x, or y when u lies close to x, so n is
                // never near zero.
                double nx = uy * 0 - uz * ay, ny = uz * ax - ux * 0, nz = ux * ay - uy * ax;
                double l = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                nx /= l; ny /= l; nz /= l;
                // This is 2nnᵀ − I, the half turn about n.
                return new double[,] { { 2 * nx * nx - 1, 2 * nx * ny, 2 * nx * nz }, { 2 * ny * nx, 2 * ny * ny - 1, 2 * ny * nz }, { 2 * nz * nx, 2 * nz * ny, 2 * nz * nz - 1 } };
            }
            // This is the Rodrigues form cI + [v]× + vvᵀ/(1 + c). For u = (1, 0, 0) and d = (0, 1,
            // 0): v = (0, 0, 1), c = 0 and k = 1, which gives rows {0, −1, 0}, {1, 0, 0}, {0, 0,
            // 1}, taking u to (0, 1, 0).
            double k = 1 / (1 + c);
            return new double[,]
            {
                { c + vx * vx * k, vx * vy * k - vz, vx * vz * k + vy },
                { vy * vx * k + vz, c + vy * vy * k, vy * vz * k - vx },
                { vz * vx * k - vy, vz * vy * k + vx, c + vz * vz * k }
            };
        }

        internal static (double, double, double) RotateVector(double x, double y, double z, double[,] m)
        {
            // Multiplies m by the column vector (x, y, z), which is the form RotationMatrix's
            // result expects.
            return (m[0, 0] * x + m[0, 1] * y + m[0, 2] * z, m[1, 0] * x + m[1, 1] * y + m[1, 2] * z, m[2, 0] * x + m[2, 1] * y + m[2, 2] * z);
        }

        internal static void cart2sph(double x, double y, double z, out double azimuth, out double elevation, out double r)
        {
            // The Point3D overload of cart2sph does the work, and the angle units follow it.
            cart2sph(new Point3D(x, y, z), out azimuth, out elevation, out r);
        }

        internal static Point3D sph2cart(double azimuth, double elevation, double r)
        {
            // The out-parameter overload of sph2cart does the work; this one only packs its result
            // into a Point3D.
            sph2cart(azimuth, elevation, r, out double x, out double y, out double z);
            return new Point3D(x, y, z);
        }

        internal static Vector3D sph2cartV(double azimuth, double elevation, double r)
        {
            sph2cart(azimuth, elevation, r, out double x, out double y, out double z);
            return new Vector3D(x, y, z);
        }

        /// <summary>Solid angle of a spherical cap of the given half angle (radians): 2π(1 − cos θ).</summary>
        internal static double SphericalCapSolidAngle(double halfAngle) { return 2 * Math.PI * (1 - Math.Cos(halfAngle)); }

        /// <summary>
        /// n points spread evenly over a sphere of the given radius (Fibonacci lattice) and the
        /// solid angle each stands for (4π/n).
        /// </summary>
        internal static (List<Point3D>, List<double>) EquallySpacedPointsOnSphere(int n, double radius = 1)
        {
            var points = new List<Point3D>(n);
            // This is the golden angle, about 2.4 rad. Each point turns by it, which keeps
            // neighbouring points apart.
            double golden = Math.PI * (3 - Math.Sqrt(5));
            for (int i = 0; i < n; i++)
            {
                // z steps through the centres of n bands of equal area, from 1 − 1/n to −1 + 1/n;
                // for n = 2 that gives 0.5 and −0.5.
                double z = 1 - (2 * i + 1) / (double)n;
                double rxy = Math.Sqrt(1 - z * z);
                double phi = golden * i;
                points.Add(new Point3D(radius * rxy * Math.Cos(phi), radius * rxy * Math.Sin(phi), radius * z));
            }
            // Every point gets the same weight, so the weights sum to 4π. With n = 0 both lists
            // are empty; a negative n makes the List constructor throw.
            return (points, Enumerable.Repeat(4 * Math.PI / n, n).ToList());
        }

        internal static Vector3F FromGlobalToOctree(Vector3F global, double angle)
        {
            // The float form goes through FromGlobalToOctreeTF and the double form through
            // FromGlobalToOctreeT.
            var (x, y, z) = FromGlobalToOctreeTF(global.X, global.Y, global.Z, angle);
            return new Vector3F(x, y, z);
        }

        internal static Vector3D FromGlobalToOctree(Vector3D global, double angle)
        {
            var (x, y, z) = FromGlobalToOctreeT(global.X, global.Y, global.Z, angle);
            return new Vector3D(x, y, z);
        }

        internal static bool IsPointInBox(Point3D min, Point3D max, double x, double y, double z)
        {
            // Min and Max let the two corners be given in either order. Points on the boundary
            // count as inside.
            return x >= Math.Min(min.X, max.X) && x <= Math.Max(min.X, max.X) && y >= Math.Min(min.Y, max.Y) && y <= Math.Max(min.Y, max.Y)
                && z >= Math.Min(min.Z, max.Z) && z <= Math.Max(min.Z, max.Z);
        }

        /// <summary>
        /// Length of the ray x0 + t·d, t in [0, 1], that lies inside the box (slab method).
        /// </summary>
        internal static double RayBoxOverlapLength(double minX, double minY, double minZ, double maxX, double maxY, double maxZ,
            double x0, double y0, double z0, double dx, double dy, double dz)
        {
            // Limiting t to [0, 1] clips the line to the segment from x0 to x0 + d.
            double t0 = 0, t1 = 1;
            double[] o = { x0, y0, z0 }, d = { dx, dy, dz }, lo = { minX, minY, minZ }, hi = { maxX, maxY, maxZ };
            for (int i = 0; i < 3; i++)
            {
                // A zero component means the segment runs parallel to that slab: it is either
                // always inside the slab or misses the box.
                if (d[i] == 0)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return 0;
                    continue;
                }
                double a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
                // Touching the box at a single t also gives 0.
                if (t1 <= t0) return 0;
            }
            // The overlapping fraction of t is scaled by |d|. For the box [0,1]³, x0 = (−1, 0.5,
            // 0.5) and d = (3, 0, 0), t runs from 1/3 to 2/3, so the length is 1/3 · 3 = 1.
            return (t1 - t0) * Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>A box solid from corner (x, y, z) spanning (dx, dy, dz); negative spans run the other way.</summary>
        internal static Solid SharpBox(double x, double y, double z, double dx, double dy, double dz)
        {
            Solid box = Solid.CreateBox(Math.Abs(dx), Math.Abs(dy), Math.Abs(dz));
            // Adding min(0, d) shifts the box back when a span is negative. With x = 5 and dx = −2
            // the shift is 3, so the box covers 3 to 5.
            box.Translate(x + Math.Min(0, dx), y + Math.Min(0, dy), z + Math.Min(0, dz));
            return box;
        }

        internal static float[] GetFloatArray(int count, float value) { return Enumerable.Repeat(value, count).ToArray(); }

        /// <summary>The most frequent value; the first reached of equally frequent ones.</summary>
        internal static T GetMode<T>(List<T> values)
        {
            // GroupBy keeps groups in the order their keys first appear, and OrderByDescending is
            // stable, which makes ties go to the first value reached. An empty list makes First
            // throw InvalidOperationException.
            return values.GroupBy(v => v).OrderByDescending(g => g.Count()).First().Key;
        }

        internal static void Replace<T>(IList<T> list, T old, T replacement)
        {
            // Only the first occurrence is replaced; if old is absent, nothing changes.
            int i = list.IndexOf(old);
            if (i >= 0) list[i] = replacement;
        }

        internal static int GetHashCode(int seed, params object[] values)
        {
            // unchecked lets the products wrap on overflow instead of throwing.
            unchecked
            {
                int hash = seed;
                // A null value adds 0, and the order of the values changes the result. With seed
                // 17 and values (1, 2): 17·31 + 1 = 528, then 528·31 + 2 = 16370.
                foreach (var v in values) hash = hash * 31 + (v?.GetHashCode() ?? 0);
                return hash;
            }
        }

        internal static readonly Dictionary<Inequalities, string> InequalitySigns = new Dictionary<Inequalities, string>
        {
            { Inequalities.GreaterThan, ">" }, { Inequalities.LessThan, "<" }, { Inequalities.EqualTo, "=" }, { Inequalities.Between, "" }
        };

        internal static System.Drawing.Color GetRandomColor(ColorScheme scheme, int alpha)
        {
            // Each call seeds from a new Guid's hash, so calls in quick succession do not share a
            // seed.
            var random = new Random(Guid.NewGuid().GetHashCode());
            double h = random.NextDouble() * 360;
            // Muted schemes use saturation 0.4 and value 0.7; the others use 0.9 and 0.95.
            double s = scheme == ColorScheme.Muted || scheme == ColorScheme.MutedWithGray ? 0.4 : 0.9;
            double v = scheme == ColorScheme.Muted || scheme == ColorScheme.MutedWithGray ? 0.7 : 0.95;
            // The gray schemes drop saturation to zero.
            if (scheme == ColorScheme.GrayScale || scheme == ColorScheme.BlackToWhite) s = 0;
            // This is the standard HSV to RGB conversion: c is the chroma, xx the second-largest
            // component and m the offset added to all three.
            double c = v * s, xx = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
            double r = 0, g = 0, b = 0;
            // The 60° sector of the hue picks which channels take c and xx. For h = 200 with s =
            // 0.9 and v = 0.95: c = 0.855, xx ≈ 0.570 and m = 0.095, which gives RGB (24, 169,
            // 242).
            if (h < 60) { r = c; g = xx; } else if (h < 120) { r = xx; g = c; } else if (h < 180) { g = c; b = xx; }
            else if (h < 240) { g = xx; b = c; } else if (h < 300) { r = xx; b = c; } else { r = c; b = xx; }
            if (s == 0) r = g = b = random.NextDouble() * v;
            return System.Drawing.Color.FromArgb(alpha, (int)(255 * (r + m)), (int)(255 * (g + m)), (int)(255 * (b + m)));
        }

        /// <summary>
        /// Both conversions copy the four 8-bit channels unchanged.
        /// </summary>
        internal static System.Drawing.Color ColorConversion(System.Windows.Media.Color c) { return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B); }

        internal static System.Windows.Media.Color ColorConversion(System.Drawing.Color c) { return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B); }

        #endregion

        #region Objects and files

        internal static T DeepClone<T>(T obj)
        {
            // For a null input, default is returned without serializing.
            if (obj == null) return default;
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                // Every object in the graph must be serializable, or Serialize throws a
                // SerializationException.
                bf.Serialize(ms, obj);
                // The stream is rewound so Deserialize reads from the first byte written.
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }

        internal static byte[] ObjectToByteArray(object obj, bool compress)
        {
            using (var ms = new MemoryStream())
            {
                if (compress)
                    using (var gz = new GZipStream(ms, CompressionLevel.Fastest, true)) new BinaryFormatter().Serialize(gz, obj);
                else
                    new BinaryFormatter().Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        internal static object ByteArrayToObject(byte[] bytes, bool compressed)
        {
            using (var ms = new MemoryStream(bytes))
            {
                // compressed must match how the bytes were written. SavedFileBinder makes
                // deserialization throw on any type it does not allow.
                if (!compressed) return new BinaryFormatter { Binder = new SavedFileBinder() }.Deserialize(ms);
                using (var gz = new GZipStream(ms, CompressionMode.Decompress)) return new BinaryFormatter { Binder = new SavedFileBinder() }.Deserialize(gz);
            }
        }

        /// <summary>Splits a file into parts of equal size named by namer(file name, part number).</summary>
        internal static List<string> SplitFile(string path, int parts, Func<string, int, string> namer)
        {
            var result = new List<string>(parts);
            byte[] data = File.ReadAllBytes(path);
            // The part size is rounded up, so the last part can be shorter: 10 bytes in 3 parts
            // are written as 4, 4 and 2.
            int size = (int)Math.Ceiling(data.Length / (double)parts);
            for (int i = 0; i < parts; i++)
            {
                // Each part is written next to the source file, under the name namer builds.
                string partPath = Path.Combine(Path.GetDirectoryName(path), namer(Path.GetFileName(path), i));
                using (var fs = File.Create(partPath))
                    fs.Write(data, i * size, Math.Max(0, Math.Min(size, data.Length - i * size)));
                result.Add(partPath);
            }
            return result;
        }

        internal static void CombineFiles(List<string> parts, string path)
        {
            // Parts are appended in list order and an existing file at path is overwritten, so the
            // list that SplitFile returned rebuilds the original file.
            using (var fs = File.Create(path))
                foreach (var part in parts)
                {
                    byte[] data = File.ReadAllBytes(part);
                    fs.Write(data, 0, data.Length);
                }
        }

        internal static Exception CreateDirectory(string path)
        {
            // The error is returned instead of thrown; null means success.
            try { Directory.CreateDirectory(path); return null; }
            catch (Exception e) { return e; }
        }

        internal static Exception CopyDirectory(DirectoryInfo source, DirectoryInfo destination)
        {
            try
            {
                Directory.CreateDirectory(destination.FullName);
                // Existing files at the destination are overwritten.
                foreach (var file in source.GetFiles()) file.CopyTo(Path.Combine(destination.FullName, file.Name), true);
                foreach (var dir in source.GetDirectories())
                {
                    var e = CopyDirectory(dir, new DirectoryInfo(Path.Combine(destination.FullName, dir.Name)));
                    // Copying stops at the first failing subdirectory, and whatever was already
                    // copied stays.
                    if (e != null) return e;
                }
                return null;
            }
            catch (Exception e) { return e; }
        }

        internal static Exception MoveDirectory(string source, string destination)
        {
            try { Directory.Move(source, destination); return null; }
            catch (Exception e) { return e; }
        }

        #endregion

        #region Monitor database

        /// <summary>Joins the non-empty conditions with AND.</summary>
        internal static string ChainSQLConditions(params string[] conditions)
        {
            // ("a > 1", "", "b < 2") gives "a > 1 AND b < 2". If no condition is non-blank, the
            // result is "".
            return string.Join(" AND ", conditions.Where(c => !string.IsNullOrWhiteSpace(c)));
        }

        /// <summary>The column as a float, whether stored as a number or as text; NaN for a database NULL.</summary>
        internal static float ParseSQLFloat(SQLiteDataReader reader, int column)
        {
            if (reader.IsDBNull(column)) return float.NaN;
            object value = reader.GetValue(column);
            // Text is parsed with the invariant culture, so "1.5" reads the same whatever the
            // locale; text that is not a number throws FormatException.
            return value is string text ? float.Parse(text, System.Globalization.CultureInfo.InvariantCulture) : Convert.ToSingle(value);
        }

        internal static string ValidateJSON(string json)
        {
            // Returns the input unchanged when it parses as JSON, and null when parsing throws a
            // JsonException.
            try { JToken.Parse(json); return json; }
            catch (JsonException) { return null; }
        }

        #endregion

        #region Project archive

        /// <summary>Held by every change to a project archive, so one change runs at a time.</summary>
        internal static readonly object ArchiveLock = new object();

        /// <summary>
        /// Path.Combine joins with the platform separator, so on Windows "Sim1" and "data" become
        /// "Sim1\data".
        /// </summary>
        static string EntryName(string folder, string name) { return string.IsNullOrEmpty(folder) ? name : Path.Combine(folder, name); }

        static bool InFolder(string entryName, string folder)
        {
            // Both separators are accepted, and the separator is required, so folder "Sim1" does
            // not match "Sim10/…".
            return entryName.StartsWith(folder + Path.DirectorySeparatorChar) || entryName.StartsWith(folder + "/") || entryName.StartsWith(folder + "\\");
        }

        internal static bool IsZipFile(string path)
        {
            try
            {
                if (!File.Exists(path)) return false;
                using (var fs = File.OpenRead(path))
                    return fs.ReadByte() == 'P' && fs.ReadByte() == 'K';
            }
            catch (Exception) { return false; }
        }

        /// <summary>The first folder of an entry name ("" for an entry at the root).</summary>
        internal static string GetRootFolder(string entryName)
        {
            int i = entryName.IndexOfAny(new[] { '/', '\\' });
            // "Sim1/results/a.bin" gives "Sim1".
            return i < 0 ? "" : entryName.Substring(0, i);
        }

        internal static List<string> GetAllEntryNames(string path)
        {
            using (var zip = ZipFile.OpenRead(path)) return zip.Entries.Select(e => e.FullName).ToList();
        }

        internal static List<string> GetAllEntryNamesInFolder(ZipArchive zip, string folder)
        {
            return zip.Entries.Select(e => e.FullName).Where(n => InFolder(n, folder)).ToList();
        }

        internal static List<string> GetAllEntryNamesInFolder(string path, string folder)
        {
            using (var zip = ZipFile.OpenRead(path)) return GetAllEntryNamesInFolder(zip, folder);
        }

        internal static List<string> GetAllFolders(string path)
        {
            // Root entries are dropped and each folder is listed once, in the order it first
            // appears.
            return GetAllEntryNames(path).Select(GetRootFolder).Where(f => f != "").Distinct().ToList();
        }

        internal static bool ContainsFolder(string path, string folder)
        {
            // A missing file gives false without being opened.
            return File.Exists(path) && GetAllEntryNames(path).Any(n => InFolder(n, folder));
        }

        internal static ZipArchiveEntry GetArchiveEntry(ZipArchive zip, string folder, string name)
        {
            return zip.GetEntry(EntryName(folder, name));
        }

        /// <summary>The entry; when missing and create is set (archive open for update), a new empty one.</summary>
        internal static ZipArchiveEntry GetArchiveEntry(ZipArchive zip, string folder, string name, CompressionLevel level, bool create)
        {
            // create must be false for an archive opened read-only, because CreateEntry is not
            // supported in Read mode.
            return GetArchiveEntry(zip, folder, name) ?? (create ? zip.CreateEntry(EntryName(folder, name), level) : null);
        }

        internal static bool HasEntry(ZipArchive zip, string folder, string name) { return GetArchiveEntry(zip, folder, name) != null; }

        internal static bool HasEntry(string path, string folder, string name)
        {
            if (!File.Exists(path)) return false;
            using (var zip = ZipFile.OpenRead(path)) return HasEntry(zip, folder, name);
        }

        internal static T GetEntry<T>(ZipArchiveEntry entry, IFormatter formatter)
        {
            // A null entry and any failure (a corrupt entry, a type a binder refuses, a wrong
            // cast) both give default, so callers cannot tell a missing entry from an unreadable
            // one.
            if (entry == null) return default;
            try
            {
                using (var s = entry.Open()) return (T)formatter.Deserialize(s);
            }
            catch (Exception) { return default; }
        }

        internal static T GetEntry<T>(string path, string folder, string name, IFormatter formatter)
        {
            if (!File.Exists(path)) return default;
            // The archive is disposed only after deserializing, so the returned object has already
            // been fully read.
            using (var zip = ZipFile.OpenRead(path)) return GetEntry<T>(GetArchiveEntry(zip, folder, name), formatter);
        }

        internal static string GetJSONEntry(string path, string folder, string name)
        {
            if (!File.Exists(path)) return null;
            using (var zip = ZipFile.OpenRead(path))
            {
                var entry = GetArchiveEntry(zip, folder, name);
                if (entry == null) return null;
                // The entry is read as text with StreamReader's default encoding detection.
                using (var r = new StreamReader(entry.Open())) return r.ReadToEnd();
            }
        }

        /// <summary>Replaces the entry with the serialized object. Returns the error, or null.</summary>
        internal static Exception WriteData(ZipArchive zip, string folder, string name, object data, CompressionLevel level, IFormatter formatter = null)
        {
            try
            {
                // ZipArchive allows two entries with the same name, so the old entry is deleted
                // first to keep only one.
                GetArchiveEntry(zip, folder, name)?.Delete();
                using (var s = zip.CreateEntry(EntryName(folder, name), level).Open()) (formatter ?? new BinaryFormatter()).Serialize(s, data);
                return null;
            }
            catch (Exception e) { return e; }
        }

        internal static Exception WriteData(string path, string folder, string name, object data, CompressionLevel level, IFormatter formatter = null)
        {
            try
            {
                // Update mode writes the changes when the archive is disposed, so the outer catch
                // also reports errors raised while closing.
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Update)) return WriteData(zip, folder, name, data, level, formatter);
            }
            catch (Exception e) { return e; }
        }

        internal static Exception WriteJSONData(ZipArchive zip, string folder, string name, object data)
        {
            try
            {
                GetArchiveEntry(zip, folder, name)?.Delete();
                // JSON entries are always stored with Fastest compression.
                using (var w = new StreamWriter(zip.CreateEntry(EntryName(folder, name), CompressionLevel.Fastest).Open())) w.Write(JsonConvert.SerializeObject(data));
                return null;
            }
            catch (Exception e) { return e; }
        }

        internal static Exception WriteJSONData(string path, string folder, string name, object data)
        {
            try
            {
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Update)) return WriteJSONData(zip, folder, name, data);
            }
            catch (Exception e) { return e; }
        }

        /// <summary>
        /// A missing entry is ignored.
        /// </summary>
        internal static void RemoveEntry(ZipArchive zip, string folder, string name) { GetArchiveEntry(zip, folder, name)?.Delete(); }

        internal static void RemoveEntry(string path, string folder, string name)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update)) RemoveEntry(zip, folder, name);
        }

        internal static void RemoveEntries(ZipArchive zip, List<string> entryNames)
        {
            // These are full entry names, folder included, not folder and name pairs.
            foreach (var name in entryNames) zip.GetEntry(name)?.Delete();
        }

        internal static void RemoveEntries(ZipArchive zip, List<ZipArchiveEntry> entries)
        {
            // The entries must belong to an archive opened for update.
            foreach (var entry in entries) entry.Delete();
        }

        internal static void RemoveEntries(string path, List<string> entryNames)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update)) RemoveEntries(zip, entryNames);
        }

        internal static void RemoveEntryFolders(string path, List<string> folders)
        {
            // ToList takes a snapshot first, because deleting entries changes zip.Entries while it
            // is enumerated.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
                foreach (var entry in zip.Entries.Where(e => folders.Any(f => InFolder(e.FullName, f))).ToList()) entry.Delete();
        }

        static void CopyEntryTo(ZipArchiveEntry source, ZipArchive destination, string entryName, CompressionLevel level)
        {
            // Any entry already under entryName is replaced. The source may be in the same
            // archive.
            destination.GetEntry(entryName)?.Delete();
            using (var from = source.Open())
            using (var to = destination.CreateEntry(entryName, level).Open())
                from.CopyTo(to);
        }

        internal static void RenameEntry(ZipArchive zip, string folder, string oldName, string newName)
        {
            var entry = GetArchiveEntry(zip, folder, oldName);
            if (entry == null) return;
            // Zip entries cannot be renamed, so the entry is copied under the new name, stored
            // without compression, and the old one is then deleted. An entry that already has
            // newName is replaced.
            CopyEntryTo(entry, zip, EntryName(folder, newName), CompressionLevel.NoCompression);
            entry.Delete();
        }

        internal static void RenameEntry(string path, string folder, string oldName, string newName)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update)) RenameEntry(zip, folder, oldName, newName);
        }

        /// <summary>Copies an entry of the source archive into the destination archive.</summary>
        internal static void CopyEntry(string destinationPath, string sourcePath, string folder, string name, string destinationFolder = "", CompressionLevel level = CompressionLevel.Fastest)
        {
            using (var src = ZipFile.OpenRead(sourcePath))
            {
                var entry = GetArchiveEntry(src, folder, name);
                if (entry == null) return;
                using (var dst = ZipFile.Open(destinationPath, ZipArchiveMode.Update))
                    CopyEntryTo(entry, dst, EntryName(string.IsNullOrEmpty(destinationFolder) ? folder : destinationFolder, name), level);
            }
        }

        internal static void CopyFolderInArchive(string path, string folder, string newFolder)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
                foreach (var entry in zip.Entries.Where(e => InFolder(e.FullName, folder)).ToList())
                    CopyEntryTo(entry, zip, newFolder + entry.FullName.Substring(folder.Length), CompressionLevel.Fastest);
        }

        internal static Exception AddFileToArchive(ZipArchive zip, string filePath, CompressionLevel level)
        {
            try
            {
                // The file goes to the archive root under its own file name, replacing any entry
                // with that name.
                zip.GetEntry(Path.GetFileName(filePath))?.Delete();
                zip.CreateEntryFromFile(filePath, Path.GetFileName(filePath), level);
                return null;
            }
            catch (Exception e) { return e; }
        }

        internal static Exception AddFileToArchive(string path, string filePath, CompressionLevel level)
        {
            // Goes through the list form, so the archive is opened once.
            return AddFilesToArchive(path, new List<string> { filePath }, level);
        }

        internal static Exception AddFilesToArchive(string path, List<string> filePaths, CompressionLevel level)
        {
            try
            {
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
                    foreach (var file in filePaths)
                    {
                        var e = AddFileToArchive(zip, file, level);
                        // Adding stops at the first failing file; files added before it are still
                        // written when the archive is disposed.
                        if (e != null) return e;
                    }
                return null;
            }
            catch (Exception e) { return e; }
        }

        internal static void ExtractFileFromArchive(string path, string folder, string name, string destinationPath)
        {
            using (var zip = ZipFile.OpenRead(path))
                GetArchiveEntry(zip, folder, name)?.ExtractToFile(destinationPath, true);
        }

        #endregion
    }

    /// <summary>
    /// Extension forms of the CFD helpers.
    /// </summary>
    internal static class CFDUtilityExtensions
    {
        /// <summary>
        /// Each extension only passes its arguments on to the Utilities method of the same name.
        /// </summary>
        internal static T DeepClone<T>(this T obj) => Utilities.DeepClone(obj);
        internal static bool IsZipFile(this string path) => Utilities.IsZipFile(path);
        internal static List<string> GetAllEntryNames(this string path) => Utilities.GetAllEntryNames(path);
        internal static string GetRootFolder(this string entryName) => Utilities.GetRootFolder(entryName);
        internal static string MakeNameUnique(this string name, IEnumerable<string> existing, bool ignoreCase = false) => Utilities.MakeNameUnique(name, existing, ignoreCase);
        internal static OrderablePartitioner<Tuple<int, int>> CreatePartitioner<T>(this List<T> list, int numPartitions = -1, int minRange = 1) => Utilities.CreatePartitioner(list, numPartitions, minRange);
        internal static float ParseSQLFloat(this SQLiteDataReader reader, int column) => Utilities.ParseSQLFloat(reader, column);
        internal static System.Drawing.Color ColorConversion(this System.Windows.Media.Color c) => Utilities.ColorConversion(c);
        internal static System.Windows.Media.Color ColorConversion(this System.Drawing.Color c) => Utilities.ColorConversion(c);

        internal static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // The items are copied to a list first, so they can come from the collection itself.
            // Each Add raises its own change notification.
            foreach (var item in items.ToList()) collection.Add(item);
        }
    }
}
