using devDept.Geometry;

namespace Insight.Maths
{
    /// <summary>
    /// Triangle serializable surragate
    /// </summary>
    class TriangleLite
    {
        /// <summary>
        /// First index of a triangle
        /// </summary>
        internal int V1
        {
            get;
            set;
        }

        /// <summary>
        /// Second index of a triangle
        /// </summary>
        internal int V2
        {
            get;
            set;
        }

        /// <summary>
        /// Third index of a triangle
        /// </summary>
        internal int V3
        {
            get;
            set;
        }

        /// <summary>
        /// Get value by index
        /// </summary>
        internal int this[int index]
        {
            get
            {
                // Any index other than 0 or 1 reads V3, including negative indices and values
                // above 2. Nothing throws.
                if (index == 0)
                    return V1;
                else if (index == 1)
                    return V2;
                else
                    return V3;
            }
            set
            {
                // As in the getter, any index other than 0 or 1 writes V3.
                if (index == 0)
                    V1 = value;
                else if (index == 1)
                    V2 = value;
                else
                    V3 = value;
            }
        }

        /// <summary>
        /// Copy other triangle
        /// </summary>
        /// <param name="t"></param>
        internal TriangleLite(IndexTriangle t) : this(t.V1, t.V2, t.V3)
        {
        }

        /// <summary>
        /// Copy another TriangleLite
        /// </summary>
        /// <param name="another"></param>
        internal TriangleLite(TriangleLite another) : this(another.V1, another.V2, another.V3)
        {
        }

        /// <summary>
        /// Init three indexes
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="v3"></param>
        internal TriangleLite(int v1, int v2, int v3)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        /// <summary>
        /// Keeps the triangle on the same vertices when its vertex list is placed after offset
        /// others. Example: (0, 1, 2) with offset 10 becomes (10, 11, 12). A negative offset shifts
        /// the other way.
        /// </summary>
        internal void OffsetBy(int offset)
        {
            V1 += offset;
            V2 += offset;
            V3 += offset;
        }

        /// <summary>
        /// Base string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "(" + V1.ToString() + ", " + V2.ToString() + ", " + V3.ToString() + ")";
        }
    }
}
