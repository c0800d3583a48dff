using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Geometry;
using Insight.Geometry.Readers;
using Teigha.Core;
using Teigha.TD;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// A drawing read through the CAD engine (GeometryFileReader's read step): the engine's
    /// services start first, and the engine refuses their activation.
    /// </summary>
    public class CadReadTests
    {
        [Fact]
        public void DwgRead_EndsAtTheRefusedActivation()
        {
            var reader = new GeometryFileReader(Path.Combine(Path.GetTempPath(), "plant.dwg"));

            typeof(GeometryFileReader).GetMethod("ReadFile_DoWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reader, new object[] { null, null });

            // The error the reader keeps for its report ("File reading failed with the following error.").
            var error = (Exception)typeof(GeometryFileReader).GetField("exception", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
            Assert.IsType<OdEdException>(error);
            Assert.Contains("Activation refused", error.Message);
            Assert.False(reader.Result);
            Assert.False(TeighaServices.IsInitialized);
        }

        [Fact]
        public void BlockTransformation_KeepsItsTranslation()
        {
            // A block placed at (10, 20, 30), unrotated.
            var placement = new OdGeMatrix3d().setCoordSystem(new OdGePoint3d(10, 20, 30), new OdGeVector3d(1, 0, 0), new OdGeVector3d(0, 1, 0), new OdGeVector3d(0, 0, 1));
            var reader = FormatterServices.GetUninitializedObject(typeof(AutoCADReader));

            var xform = (Transformation)typeof(TeighaReader).GetMethod("ConvertTransformation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reader, new object[] { placement });

            var corner = new Point3D(1, 2, 3);
            corner.TransformBy(xform);
            Assert.Equal(new[] { 11.0, 22.0, 33.0 }, new[] { corner.X, corner.Y, corner.Z });
        }

        [Fact]
        public void OldStylePolylineVertexWithBulge_IsReadAsAnArc()
        {
            // From (0, 0) to (2, 0) with bulge 1: a half circle of radius 1 through (1, -1).
            var poly = OdDb2dPolyline.createObject();
            var start = OdDb2dVertex.createObject();
            start.setBulge(1);
            poly.appendVertex(start);
            var end = OdDb2dVertex.createObject();
            end.setPosition(new OdGePoint3d(2, 0, 0));
            poly.appendVertex(end);
            var reader = new AutoCADReader2D("plan.dwg") { Layers = new List<Layer>() };

            var curve = (Entity)typeof(AutoCADReader2D).GetMethod("Convert2DPolyline", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reader, new object[] { poly });

            Assert.Equal(-1.0, curve.Vertices.Min(p => p.Y), 6);
        }
    }
}
