/*
 * Models a one-dimensional interval that can be halved repeatedly, with Level counting its splits.
 */
using devDept.Geometry;
using Insight.CFD;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Ionic.Zlib;
using Microsoft.VisualBasic.FileIO;
using MIConvexHull;
using MoreLinq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.IO.Compression;

namespace Insight.Octrees
{
    internal class MockEdge
    {
        internal float StartPosition { get; set; }
        internal float EndPosition { get; set; }
        internal int Level { get; set; }

        internal MockEdge(float start, float end)
        {
            StartPosition = start;
            EndPosition = end;
            Level = 1;
        }

        /// <summary>
        /// Halving 0 to 4 leaves this edge as 0 to 2 and returns a new edge from 2 to 4. Both get
        /// this edge's level plus one.
        /// </summary>
        internal MockEdge Split()
        {
            float midPoint = (StartPosition + EndPosition) / 2;
            MockEdge leftEdge = new MockEdge(midPoint, EndPosition);
            Level = Level + 1;
            leftEdge.Level = Level;
            EndPosition = midPoint;
            return leftEdge;
        }
    }
}
