/*
 * Plain data holders for building sphere meshes: a MeshQuad stores a level, four integers and
 * three flags, and a MeshQuadParent keeps a list of quads that starts with one level-0 quad.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Detect3D.FireMapping
{
    // A private class to hold internal information for building and drawing
    // sphere meshes.
    class MeshQuad
    {
        internal int Level { get; set; }
        internal int[] V { get; set; }
        internal bool IsSubdivided { get; set; }
        internal bool IsSeam { get; set; }
        internal bool IsCenter { get; set; }

        internal MeshQuad() : this(0, 0, 0, 0, 0) { }
        internal MeshQuad(int level, int v0, int v1, int v2, int v3)
        {
            V = new int[] { v0, v1, v2, v3 };
            Level = level;
            IsSubdivided = false;
            IsSeam = false;
            IsCenter = false;
        }
    }

    class MeshQuadParent : MeshQuad
    {
        internal List<MeshQuad> ContainedQuads { get; set; }

        internal MeshQuadParent() : this(0, 0, 0, 0) { }
        /// <summary>
        /// This calls the base parameterless constructor, so the parent's own V is all zeros; the
        /// four given integers are kept only in the first contained quad.
        /// </summary>
        internal MeshQuadParent(int v0, int v1, int v2, int v3)
        {
            ContainedQuads = new List<MeshQuad>() { new MeshQuad(0, v0, v1, v2, v3) };
        }
    }
}
