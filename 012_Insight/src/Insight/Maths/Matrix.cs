/*
 * A small dense matrix stored as a flat array in column-major order, with entry (i, j) at i + j *
 * numRows. Constructors build one from a column vector, a point in homogeneous form, a row-major
 * 2D array, a copy or transpose of another matrix, or zeros. The operators return new matrices.
 * The static Add, Multiply, Reset and CopyValues change their first argument in place, which lets
 * the mesh code reuse Q matrices. RotationMatrix builds the 3x3 matrix that turns one direction
 * into another.
 */
using devDept.Geometry;

namespace Insight.Maths
{
    class Matrix
    {
        /// <summary>
        /// Column-major storage. For a 4x4 matrix, entry (1, 2) is at 1 + 2 * 4 = 9.
        /// </summary>
        internal double[] values;

        internal double this[int n]
        {
            get { return values[n]; }
            set { values[n] = value; }
        }

        internal double this[int i, int j]
        {
            get { int n = i + j * numRows; return values[n]; }
            set { int n = i + j * numRows; values[n] = value; }
        }

        internal int numRows { get; set; }
        internal int numCols { get; set; }
        internal int numValues { get; set; }

        /// <summary>
        /// The array is used directly rather than copied, so later writes through this matrix
        /// change the caller's array.
        /// </summary>
        internal Matrix(double[] v)
        {
            values = v;
            numRows = v.Length;
            numCols = 1;
            numValues = numRows * numCols;
        }

        /// <summary>
        /// Holds the point as the homogeneous column (x, y, z, 1), which is 4x1.
        /// </summary>
        internal Matrix(Point3D p) : this(new double[] { p.X, p.Y, p.Z, 1 }) { }

        internal Matrix(double[,] v)
        {
            //v is in Eyeshot's format: 
            // numRows = no. of rows
            // numCols = no. of cols
            // v index: row, col

            //this is in `LAPACK` format, where internal elements are column major:
            // numValues = numRows * numCols

            numRows = v.GetLength(0);
            numCols = v.GetLength(1);
            numValues = numRows * numCols;
            values = new double[numValues];

            for (int j = 0; j < numCols; j++)
            {
                for (int i = 0; i < numRows; i++)
                {
                    // The loops read row-major input and write column-major output. For a 2x3
                    // input, v[1, 2] goes to 1 + 2 * 2 = 5.
                    int n = i + j * numRows; values[n] = v[i, j];
                }
            }
        }

        //copy ctor
        internal Matrix(Matrix m, bool transpose = false)
        {
            numRows = transpose ? m.numCols : m.numRows;
            numCols = transpose ? m.numRows : m.numCols;

            numValues = numRows * numCols;
            values = new double[numValues];

            // A single row or column has the same flat layout before and after transposing, so its
            // values are copied straight across.
            if(!transpose || numRows == 1 || numCols == 1)
            {
                for(int n=0; n<numValues; n++)
                {
                    values[n] = m[n];
                }

                return;
            }

            for (int j = 0; j < numCols; j++)
            {
                for (int i = 0; i < numRows; i++)
                {
                    int n = i + j * numRows;
                    //copy!
                    values[n] = transpose ? m[j, i] : m[i, j];
                }
            }
        }

        internal Matrix(int si, int sj)
        {
            numRows = si;
            numCols = sj;

            numValues = numRows * numCols;
            // Every entry starts at 0.
            values = new double[numValues];
        }

        internal Matrix Transpose()
        {
            return new Matrix(this, true);
        }

        /// <summary>
        /// Fills each entry uniformly in [min, max). For example, min 2 and max 5 give 3 *
        /// NextDouble() + 2.
        /// </summary>
        internal static Matrix Random(int ni, int nj, double min=0.0, double max=1.0)
        {
            Matrix m = new Matrix(ni, nj);
            System.Random rand = new System.Random();

            for (int i = 0; i < ni; i++)
            {
                for(int j=0; j<nj; j++)
                {
                    m[i, j] = rand.NextDouble() * (max - min) + min;
                }
            }

            return m;
        }

        public static Matrix operator +(Matrix A, Matrix B)
        {
            // The size comes from A, and B is read by flat index. B must have at least as many
            // values as A, and the same shape if entries are to line up.
            Matrix res = new Matrix(A.numRows, A.numCols);

            for (int n = 0; n < A.numValues; n++)
            {
                res[n] = A[n] + B[n];
            }

            return res;
        }

        public static Matrix operator -(Matrix A, Matrix B)
        {
            Matrix res = new Matrix(A.numRows, A.numCols);

            for (int n = 0; n < A.numValues; n++)
            {
                res[n] = A[n] - B[n];
            }

            return res;
        }

        /// <summary>
        /// A standard product: the result is A.numRows x B.numCols, and A.numCols must equal
        /// B.numRows.
        /// </summary>
        public static Matrix operator *(Matrix A, Matrix B)
        {
            int ni = A.numRows;

            int nj = B.numCols;

            Matrix res = new Matrix(ni, nj);

            for (int i = 0; i < ni; i++)
            {
                for (int j = 0; j < nj; j++)
                {
                    res[i, j] = 0;

                    for (int k = 0; k < A.numCols; k++)
                    {
                        res[i, j] += A[i, k] * B[k, j];
                    }
                }
            }

            return res;
        }

        public static Matrix operator *(Matrix A, double s)
        {
            Matrix res = new Matrix(A.numRows, A.numCols);

            for (int i = 0; i < A.numRows; i++)
            {
                for (int j = 0; j < A.numCols; j++)
                {
                    res[i, j] = A[i, j] * s;
                }
            }

            return res;
        }

        public static Matrix operator *(double s, Matrix A)
        {
            return A * s;
        }

        public static Matrix operator /(Matrix A, double s)
        {
            Matrix res = new Matrix(A.numRows, A.numCols);

            for (int i = 0; i < A.numRows; i++)
            {
                for (int j = 0; j < A.numCols; j++)
                {
                    res[i, j] = A[i, j] / s;
                }
            }

            return res;
        }

        internal static void Add(Matrix A, Matrix B)
        {
            // Accumulates into A and allocates nothing. B must hold at least A.numValues entries.
            for (int n = 0; n < A.numValues; n++)
            {
                A.values[n] += B.values[n];
            }
        }

        internal static void Add(Matrix A, Matrix B0, Matrix B1)
        {
            for (int n = 0; n < A.numValues; n++)
            {
                A.values[n] += B0.values[n] + B1.values[n];
            }
        }

        internal static void Add(Matrix A, Matrix B0, Matrix B1, Matrix B2, Matrix B3)
        {
            for (int n = 0; n < A.numValues; n++)
            {
                A.values[n] += B0.values[n] + B1.values[n] + B2.values[n] + B3.values[n];
            }
        }

        internal static void Multiply(Matrix A, double s)
        {
            for (int n = 0; n < A.numValues; n++)
            {
                A.values[n] *= s;
            }
        }

        internal static void Reset(Matrix A)
        {
            for (int n = 0; n < A.numValues; n++)
            {
                A.values[n] = 0;
            }
        }

        internal static void CopyValues(Matrix from, Matrix to)
        {
            // The length of to sets how many values are copied; from must be at least that long.
            for (int n = 0; n < to.numValues; n++)
            {
                to.values[n] = from.values[n];
            }
        }

        internal static Matrix RotationMatrix(Vector3D fromV, Vector3D toV)
        {
            //M = I + [v]x + [v]x^2 * 1/(1+cos(theta))
            Vector3D v = Vector3D.Cross(fromV, toV);
            // For unit inputs, v has length sin(theta) and cost is cos(theta).
            double cost = Vector3D.Dot(fromV, toV);

            Matrix I = new Matrix(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } });

            Matrix skv = new Matrix(new double[,] { { 0, -v.Z, v.Y }, { v.Z, 0, -v.X }, { -v.Y, v.X, 0 } });

            // skv is the cross-product matrix of v, so skv times w equals v × w.
            return I + skv + (skv * skv) * (1 / (1 + cost));
        }

    }
}
