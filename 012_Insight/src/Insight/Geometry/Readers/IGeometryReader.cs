/*
 * Contract for geometry readers: a settable Path, result properties for entities, layers, units
 * and the bounding points, and a Read method.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Geometry.Readers;
using devDept.Geometry;
using devDept.Eyeshot;

namespace Insight.Geometry.Readers
{
    interface IGeometryReader
    {
        string Path { get; set; }
        bool Result { get; set; }
        List<LiteEntity> Entities { get; set; }
        List<Layer> Layers { get; set; }
        unitSystemType Units { get; set; }

        Point3D MinBoundingPoint { get; set; }
        Point3D MaxBoundingPoint { get; set; }

        /// <summary>
        /// serial defaults to false when callers omit it, and Read returns its outcome as a bool.
        /// </summary>
        bool Read(bool serial = false);
    }
}
