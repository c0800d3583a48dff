// Stand-in for devDept.Geometry (Eyeshot's geometry value types): points, vectors, planes,
// transformations and triangles, with their maths done for real. Only the members 012_Insight calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    public enum unitSystemType { unitless, unitMicroinches, unitMils, unitInches, unitFeet, unitMiles, unitMillimeters, unitCentimeters, unitMeters, unitKilometers, unitYards, unitFeetInches }

    [Serializable]
    public class Point3D : Point2D, IComparable<Point3D>
    {
        public double Z;
        public Point3D() { }
        public Point3D(double x, double y) { X = x; Y = y; }
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3D(double[] xyz) { X = xyz[0]; Y = xyz[1]; if (xyz.Length > 2) Z = xyz[2]; }
        public Point3D(Point3D p) { X = p.X; Y = p.Y; Z = p.Z; }
        public static Point3D Origin => new Point3D();
        public double this[int i]
        {
            get => i == 0 ? X : i == 1 ? Y : Z;
            set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; }
        }
        public double DistanceTo(Point3D p) => Distance(this, p);
        /// <summary>Distance to the nearest point of a segment.</summary>
        public double DistanceTo(Segment3D s)
        {
            var d = s.P1 - s.P0; double l2 = Vector3D.Dot(d, d);
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, Vector3D.Dot(this - s.P0, d) / l2));
            return Distance(this, s.P0 + t * d);
        }
        public Point3D Rounded(int digits) => new Point3D(Math.Round(X, digits), Math.Round(Y, digits), Math.Round(Z, digits));
        public static double Distance(Point3D a, Point3D b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        public static Point3D MidPoint(Point3D a, Point3D b) => new Point3D((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
        public virtual void TransformBy(Transformation t) { var p = t * this; X = p.X; Y = p.Y; Z = p.Z; }
        public override object Clone() => new Point3D(X, Y, Z);
        public double[] ToArray() => new[] { X, Y, Z };
        public virtual int CompareTo(Point3D other)
        {
            int c = X.CompareTo(other.X);
            if (c == 0) c = Y.CompareTo(other.Y);
            return c == 0 ? Z.CompareTo(other.Z) : c;
        }
        public override bool Equals(object obj) => obj is Point3D p && p.X == X && p.Y == Y && p.Z == Z;
        public new bool IsValid() => base.IsValid() && !double.IsNaN(Z) && !double.IsInfinity(Z);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => $"{X}, {Y}, {Z}";
        public static Vector3D operator -(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3D operator -(Point3D a) => new Point3D(-a.X, -a.Y, -a.Z);
        public static Point3D operator +(Point3D a, Point3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3D operator +(Point3D a, Vector3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3D operator -(Point3D a, Vector3D b) => new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3D operator *(double s, Point3D a) => new Point3D(s * a.X, s * a.Y, s * a.Z);
        public static Point3D operator *(Point3D a, double s) => new Point3D(s * a.X, s * a.Y, s * a.Z);
        public static Point3D operator /(Point3D a, double s) => new Point3D(a.X / s, a.Y / s, a.Z / s);
    }

    [Serializable]
    public class Vector3D : Point3D
    {
        public Vector3D() { }
        public Vector3D(double x, double y, double z) : base(x, y, z) { }
        public Vector3D(double[] xyz) : base(xyz) { }
        public Vector3D(Point3D p) : base(p) { }
        public Vector3D(Point3D from, Point3D to) : base(to.X - from.X, to.Y - from.Y, to.Z - from.Z) { }
        public static Vector3D AxisX => new Vector3D(1, 0, 0);
        public static Vector3D AxisY => new Vector3D(0, 1, 0);
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);
        /// <summary>Setting it scales the vector to that length.</summary>
        public double Length { get => Math.Sqrt(X * X + Y * Y + Z * Z); set { double l = Length; if (l > 0) { X *= value / l; Y *= value / l; Z *= value / l; } } }
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool Normalize()
        {
            double l = Length;
            if (l == 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public void Negate() { X = -X; Y = -Y; Z = -Z; }
        public void Reverse() => Negate();
        public Vector3D Reversed() => new Vector3D(-X, -Y, -Z);
        /// <summary>Angle between the vector and the XY plane, in radians.</summary>
        public double AngleFromXY => Math.Atan2(Z, Math.Sqrt(X * X + Y * Y));
        public Vector3D PerpendicularVector() => Math.Abs(X) < Math.Abs(Z) ? Cross(this, AxisX) : Cross(this, AxisZ);
        public override void TransformBy(Transformation t)
        {
            var m = t.Matrix;
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z, y = m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z, z = m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z;
            X = x; Y = y; Z = z;
        }
        public override object Clone() => new Vector3D(X, Y, Z);
        public static double Dot(Point3D a, Point3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3D Cross(Vector3D a, Vector3D b) => new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3D Subtract(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D Add(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            double d = Dot(a, b) / (a.Length * b.Length);
            return Math.Acos(Math.Max(-1, Math.Min(1, d)));
        }
        public static Vector3D operator +(Vector3D a, Vector3D b) => Add(a, b);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator -(Vector3D a) => a.Reversed();
        public static Vector3D operator *(double s, Vector3D a) => new Vector3D(s * a.X, s * a.Y, s * a.Z);
        public static Vector3D operator *(Vector3D a, double s) => new Vector3D(s * a.X, s * a.Y, s * a.Z);
        public static double operator *(Vector3D a, Vector3D b) => Dot(a, b);
        public static Vector3D operator /(Vector3D a, double s) => new Vector3D(a.X / s, a.Y / s, a.Z / s);
    }

    [Serializable]
    public class Point2D : IComparable<Point2D>, ICloneable
    {
        public double X, Y;
        public Point2D() { }
        public Point2D(double x, double y) { X = x; Y = y; }
        public static Point2D Origin => new Point2D();
        public static Vector2D Subtract(Point2D a, Point2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);
        public bool IsValid() => !(double.IsNaN(X) || double.IsNaN(Y) || double.IsInfinity(X) || double.IsInfinity(Y));
        public double DistanceTo(Point2D p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
        public virtual object Clone() => new Point2D(X, Y);
        public int CompareTo(Point2D o) { int c = X.CompareTo(o.X); return c == 0 ? Y.CompareTo(o.Y) : c; }
        public override bool Equals(object obj) => obj is Point2D p && p.X == X && p.Y == Y;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => $"{X}, {Y}";
        public static Vector2D operator -(Point2D a, Point2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);
        public static Point2D operator +(Point2D a, Point2D b) => new Point2D(a.X + b.X, a.Y + b.Y);
        public static Point2D operator *(double s, Point2D a) => new Point2D(s * a.X, s * a.Y);
        public static Point2D operator *(Point2D a, double s) => new Point2D(s * a.X, s * a.Y);
        public static Point2D operator /(Point2D a, double s) => new Point2D(a.X / s, a.Y / s);
    }

    [Serializable]
    public class Vector2D : Point2D
    {
        public Vector2D() { }
        public Vector2D(double x, double y) : base(x, y) { }
        public Vector2D(Point2D from, Point2D to) : base(to.X - from.X, to.Y - from.Y) { }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public bool Normalize() { double l = Length; if (l == 0) return false; X /= l; Y /= l; return true; }
        public static double Dot(Vector2D a, Vector2D b) => a.X * b.X + a.Y * b.Y;
        public static double Cross(Vector2D a, Vector2D b) => a.X * b.Y - a.Y * b.X;
        public override object Clone() => new Vector2D(X, Y);
        public static Vector2D operator *(double s, Vector2D a) => new Vector2D(s * a.X, s * a.Y);
        public static Vector2D operator +(Vector2D a, Vector2D b) => new Vector2D(a.X + b.X, a.Y + b.Y);
    }

    public class PlaneEquation
    {
        readonly Plane plane;
        public PlaneEquation(Plane plane) { this.plane = plane; }
        public double A => plane.AxisZ.X;
        public double B => plane.AxisZ.Y;
        public double C => plane.AxisZ.Z;
        public double D
        {
            get => -(A * plane.Origin.X + B * plane.Origin.Y + C * plane.Origin.Z);
            set { double t = D - value; plane.Origin = new Point3D(plane.Origin.X + t * A, plane.Origin.Y + t * B, plane.Origin.Z + t * C); }
        }
    }

    /// <summary>A frame: origin and three axes; AxisZ is the normal.</summary>
    [Serializable]
    public class Plane : ICloneable
    {
        public Point3D Origin;
        public Vector3D AxisX, AxisY, AxisZ;
        public Plane() : this(new Point3D(), Vector3D.AxisZ) { }
        public Plane(Vector3D normal) : this(new Point3D(), normal) { }
        public Plane(Point3D origin, Vector3D normal)
        {
            Origin = new Point3D(origin);
            AxisZ = new Vector3D(normal); AxisZ.Normalize();
            // arbitrary-axis rule: a stable X axis for any normal
            AxisX = Math.Abs(AxisZ.X) < 1.0 / 64 && Math.Abs(AxisZ.Y) < 1.0 / 64 ? Vector3D.Cross(Vector3D.AxisY, AxisZ) : Vector3D.Cross(Vector3D.AxisZ, AxisZ);
            AxisX.Normalize();
            AxisY = Vector3D.Cross(AxisZ, AxisX); AxisY.Normalize();
        }
        public Plane(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            Origin = new Point3D(origin);
            AxisX = new Vector3D(xAxis); AxisX.Normalize();
            AxisZ = Vector3D.Cross(xAxis, yAxis); AxisZ.Normalize();
            AxisY = Vector3D.Cross(AxisZ, AxisX); AxisY.Normalize();
        }
        public Plane(Point3D p1, Point3D p2, Point3D p3) : this(p1, p2 - p1, p3 - p1) { }
        public Plane(double a, double b, double c, double d) : this(new Point3D(-a * d / (a * a + b * b + c * c), -b * d / (a * a + b * b + c * c), -c * d / (a * a + b * b + c * c)), new Vector3D(a, b, c)) { }
        public static Plane XY => new Plane(new Point3D(), Vector3D.AxisX, Vector3D.AxisY);
        public static Plane YZ => new Plane(new Point3D(), Vector3D.AxisY, Vector3D.AxisZ);
        public static Plane ZX => new Plane(new Point3D(), Vector3D.AxisZ, Vector3D.AxisX);
        public Vector3D Normal => AxisZ;
        /// <summary>a, b, c, d of a·x + b·y + c·z + d = 0.</summary>
        /// <summary>The plane as A·x + B·y + C·z + D = 0 (A, B, C its unit normal); setting D moves the plane along its normal.</summary>
        public PlaneEquation Equation => new PlaneEquation(this);
        public double DistanceTo(Point3D p) => AxisZ.X * (p.X - Origin.X) + AxisZ.Y * (p.Y - Origin.Y) + AxisZ.Z * (p.Z - Origin.Z);
        internal Point3D PointAt(double u, double v) => Origin + u * AxisX + v * AxisY;
        internal Point3D PointAt(Point2D uv) => PointAt(uv.X, uv.Y);
        internal Point2D Project(Point3D p) { var d = p - Origin; return new Point2D(Vector3D.Dot(d, AxisX), Vector3D.Dot(d, AxisY)); }
        public void Translate(double dx, double dy, double dz) { Origin = new Point3D(Origin.X + dx, Origin.Y + dy, Origin.Z + dz); }
        public void Translate(Vector3D v) => Translate(v.X, v.Y, v.Z);
        public Plane Offset(double d) { var p = (Plane)Clone(); p.Translate(d * AxisZ); return p; }
        public void Rotate(double angle, Vector3D axis) => TransformBy(new Rotation(angle, axis));
        public void Rotate(double angle, Vector3D axis, Point3D center) => TransformBy(new Rotation(angle, axis, center));
        public void Flip() { AxisZ = AxisZ.Reversed(); AxisY = AxisY.Reversed(); }
        public void TransformBy(Transformation t) { Origin = t * Origin; AxisX.TransformBy(t); AxisY.TransformBy(t); AxisZ.TransformBy(t); }
        public object Clone() => new Plane { Origin = new Point3D(Origin), AxisX = new Vector3D(AxisX), AxisY = new Vector3D(AxisY), AxisZ = new Vector3D(AxisZ) };
        public override string ToString() => $"Origin {Origin}, Normal {AxisZ}";
    }

    /// <summary>4x4 affine matrix acting on column vectors [x y z 1].</summary>
    [Serializable]
    public class Transformation
    {
        public double[,] Matrix = Identity();
        public Transformation() { }
        public Transformation(double[,] m) { Matrix = (double[,])m.Clone(); }
        public Transformation(double[] rowMajor) { for (int i = 0; i < 16; i++) Matrix[i / 4, i % 4] = rowMajor[i]; }
        public Transformation(double scale) { Matrix[0, 0] = Matrix[1, 1] = Matrix[2, 2] = scale; }
        public Transformation(Point3D origin, Vector3D xAxis, Vector3D yAxis, Vector3D zAxis) { SetFrame(origin, xAxis, yAxis, zAxis); }
        static double[,] Identity() => new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };
        public double this[int r, int c] { get => Matrix[r, c]; set => Matrix[r, c] = value; }
        void SetFrame(Point3D o, Vector3D x, Vector3D y, Vector3D z)
        {
            Matrix = new double[,] { { x.X, y.X, z.X, o.X }, { x.Y, y.Y, z.Y, o.Y }, { x.Z, y.Z, z.Z, o.Z }, { 0, 0, 0, 1 } };
        }
        /// <summary>Maps each point given in the second frame onto the point with the same coordinates in the first: frame1 · frame2⁻¹.</summary>
        public void ChangeBasis(Point3D o1, Vector3D x1, Vector3D y1, Vector3D z1, Point3D o2, Vector3D x2, Vector3D y2, Vector3D z2)
        {
            var f1 = new Transformation(o1, x1, y1, z1);
            var f2 = new Transformation(o2, x2, y2, z2);
            f2.Invert();
            Matrix = (f1 * f2).Matrix;
        }
        public void ChangeBasis(Plane p1, Plane p2) => ChangeBasis(p1.Origin, p1.AxisX, p1.AxisY, p1.AxisZ, p2.Origin, p2.AxisX, p2.AxisY, p2.AxisZ);
        public void Translation(double dx, double dy, double dz) { Matrix = Identity(); Matrix[0, 3] = dx; Matrix[1, 3] = dy; Matrix[2, 3] = dz; }
        public void Translation(Vector3D v) => Translation(v.X, v.Y, v.Z);
        public void Rotation(double angle, Vector3D axis) => Rotation(angle, axis, new Point3D());
        public void Rotation(double angle, Vector3D axis, Point3D center) { Matrix = Rotate(angle, axis, center); }
        /// <summary>The rotation about the centre that turns the first direction onto the second.</summary>
        public void Rotation(Vector3D from, Vector3D to, Point3D center)
        {
            var f = new Vector3D(from); f.Normalize(); var t = new Vector3D(to); t.Normalize();
            var axis = Vector3D.Cross(f, t);
            double angle = Vector3D.AngleBetween(f, t);
            if (axis.Length < 1e-12) axis = angle > 1 ? f.PerpendicularVector() : Vector3D.AxisZ;
            Rotation(angle, axis, center);
        }
        public void Scale(double s) => Scale(new Point3D(), s, s, s);
        public void Scale(double sx, double sy, double sz) => Scale(new Point3D(), sx, sy, sz);
        public void Scale(Point3D fixedPoint, double sx, double sy, double sz)
        {
            Matrix = Identity(); Matrix[0, 0] = sx; Matrix[1, 1] = sy; Matrix[2, 2] = sz;
            Matrix[0, 3] = fixedPoint.X * (1 - sx); Matrix[1, 3] = fixedPoint.Y * (1 - sy); Matrix[2, 3] = fixedPoint.Z * (1 - sz);
        }
        public double ScaleFactorX => Math.Sqrt(Matrix[0, 0] * Matrix[0, 0] + Matrix[1, 0] * Matrix[1, 0] + Matrix[2, 0] * Matrix[2, 0]);
        public double ScaleFactorY => Math.Sqrt(Matrix[0, 1] * Matrix[0, 1] + Matrix[1, 1] * Matrix[1, 1] + Matrix[2, 1] * Matrix[2, 1]);
        public double ScaleFactorZ => Math.Sqrt(Matrix[0, 2] * Matrix[0, 2] + Matrix[1, 2] * Matrix[1, 2] + Matrix[2, 2] * Matrix[2, 2]);
        /// <summary>Right-handed rotation matrix by an angle in radians about an axis through a centre.</summary>
        protected static double[,] Rotate(double angle, Vector3D axis, Point3D center)
        {
            var u = new Vector3D(axis); u.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new double[,] {
                { t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y },
                { t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X },
                { t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c } };
            var m = Identity();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) m[i, j] = r[i, j];
                m[i, 3] = center[i] - (r[i, 0] * center.X + r[i, 1] * center.Y + r[i, 2] * center.Z);
            }
            return m;
        }
        public bool IsIdentity() { var id = Identity(); for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) if (Matrix[i, j] != id[i, j]) return false; return true; }
        public void Invert()
        {
            var a = (double[,])Matrix.Clone(); var inv = Identity();
            for (int c = 0; c < 4; c++)
            {
                int piv = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
                if (a[piv, c] == 0) throw new InvalidOperationException("Transformation is singular");
                for (int k = 0; k < 4; k++) { (a[c, k], a[piv, k]) = (a[piv, k], a[c, k]); (inv[c, k], inv[piv, k]) = (inv[piv, k], inv[c, k]); }
                double d = a[c, c];
                for (int k = 0; k < 4; k++) { a[c, k] /= d; inv[c, k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c || a[r, c] == 0) continue;
                    double f = a[r, c];
                    for (int k = 0; k < 4; k++) { a[r, k] -= f * a[c, k]; inv[r, k] -= f * inv[c, k]; }
                }
            }
            Matrix = inv;
        }
        public Transformation Inverse() { var t = new Transformation(Matrix); t.Invert(); return t; }
        public Point3D Apply(Point3D p) => this * p;
        public static Transformation operator *(Transformation a, Transformation b)
        {
            var m = new double[4, 4];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) for (int k = 0; k < 4; k++) m[i, j] += a.Matrix[i, k] * b.Matrix[k, j];
            return new Transformation { Matrix = m };
        }
        public static Point3D operator *(Transformation t, Point3D p)
        {
            var m = t.Matrix;
            return new Point3D(m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3], m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3], m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);
        }
        public static Vector3D operator *(Transformation t, Vector3D v) { var r = new Vector3D(v); r.TransformBy(t); return r; }
    }

    [Serializable]
    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz) { Translation(dx, dy, dz); }
        public Translation(Vector3D v) : this(v.X, v.Y, v.Z) { }
    }

    [Serializable]
    public class Rotation : Transformation
    {
        public Rotation(double angle, Vector3D axis) : this(angle, axis, new Point3D()) { }
        public Rotation(double angle, Vector3D axis, Point3D center) { Matrix = Rotate(angle, axis, center); }
    }

    [Serializable]
    public class Scaling : Transformation
    {
        public Scaling(double s) : this(s, s, s) { }
        public Scaling(double sx, double sy, double sz) { Scale(sx, sy, sz); }
        public Scaling(Point3D center, double s) { Scale(center, s, s, s); }
    }

    [Serializable]
    public class IndexTriangle : ICloneable
    {
        public int V1, V2, V3;
        public IndexTriangle() { }
        public IndexTriangle(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int[] ToArray() => new[] { V1, V2, V3 };
        public void Flip() { (V2, V3) = (V3, V2); }
        public virtual object Clone() => new IndexTriangle(V1, V2, V3);
        public override string ToString() => $"{V1}, {V2}, {V3}";
    }

    /// <summary>Triangle with per-vertex normal indices N1–N3.</summary>
    [Serializable]
    public class SmoothTriangle : IndexTriangle
    {
        public int N1, N2, N3;
        public SmoothTriangle() { }
        public SmoothTriangle(int v1, int v2, int v3) : base(v1, v2, v3) { N1 = v1; N2 = v2; N3 = v3; }
        public SmoothTriangle(int v1, int v2, int v3, int n1, int n2, int n3) : base(v1, v2, v3) { N1 = n1; N2 = n2; N3 = n3; }
        public override object Clone() => new SmoothTriangle(V1, V2, V3, N1, N2, N3);
    }

    [Serializable]
    public class IndexLine
    {
        public int V1, V2;
        public IndexLine() { }
        public IndexLine(int v1, int v2) { V1 = v1; V2 = v2; }
    }

    [Serializable]
    public class Segment3D
    {
        public Point3D P0, P1;
        public Segment3D(Point3D p0, Point3D p1) { P0 = p0; P1 = p1; }
        public double Length => Point3D.Distance(P0, P1);
        public Point3D MidPoint => Point3D.MidPoint(P0, P1);
    }

    public static class Utility
    {
        public static double DegToRad(double deg) => deg * Math.PI / 180.0;
    }
}
