/*
 * Exercises private parsing steps of the STL, OBJ, KFX and MCR readers by reflection, plus the
 * conversion of loaded entities to meshes. Tests fill private fields with prepared input, invoke
 * the step and read the results back. The decimal tests run under de-DE through InCommaCulture,
 * where a culture-sensitive parse of 1.5 yields 15, so the expected values show that the parse
 * ignores the thread culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Geometry;
using Insight.Geometry.Readers;
using Insight.Maths;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The geometry files the readers parse (STL, OBJ, KFX, MCR), through the steps that need no
    /// progress window: telling binary STL from text, reading OBJ vertex lines and KFX boxes under
    /// a comma-decimal culture, and an MCR script's material edit lines.
    /// </summary>
    public class GeometryFileTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void BinarySTL_WhoseHeaderBeginsWithSolid_IsReadAsBinary()
        {
            // Many exporters write "solid <name>" into the 80-byte header of a binary file.
            var path = Path.Combine(Path.GetTempPath(), "solidheader.stl");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // BinaryWriter's default UTF-8 writes one byte per ASCII character, so the header
                // is exactly 80 bytes. A 4-byte count of 1 and one 50-byte facet (twelve 4-byte
                // floats and a 2-byte attribute) follow, giving the 134 bytes of a one-triangle
                // binary file.
                w.Write("solid part".PadRight(80).ToCharArray());
                w.Write(1u);
                w.Write(new byte[50]);
            }

            var isAscii = (bool)typeof(STLReader).GetMethod("FileIsAscii", Private).Invoke(new STLReader(path), null);

            Assert.False(isAscii);
        }

        [Fact]
        public void OBJVertices_AreReadWithADecimalPoint_UnderACommaCulture()
        {
            var reader = new OBJReader("part.obj");
            typeof(OBJReader).GetField("vertexData", Private).SetValue(reader, new List<string> { "v 1.5 -2.25 0.125" });

            var vertices = InCommaCulture(() =>
            {
                typeof(OBJReader).GetMethod("ProcessVertexChunk", Private).Invoke(reader, null);
                return (List<Point3DLite>)typeof(OBJReader).GetField("allVertices", Private).GetValue(reader);
            });

            var v = Assert.Single(vertices);
            Assert.Equal(new[] { 1.5, -2.25, 0.125 }, new[] { v.X, v.Y, v.Z });
        }

        [Fact]
        public void KFXBox_IsReadWithADecimalPoint_UnderACommaCulture()
        {
            var reader = new KFXReader("plant.kfx");
            typeof(KFXReader).GetField("currentPartEntities", Private).SetValue(reader, new List<LiteEntity>());

            // Corner 0 0 0, size 1500.5 × 1000 × 1000 mm.
            InCommaCulture(() => typeof(KFXReader).GetMethod("ProcessBoxData", Private).Invoke(reader, new object[] { "BOX: 0 0 0 1500.5 1000 1000" }));

            var box = Assert.Single((List<LiteEntity>)typeof(KFXReader).GetField("currentPartEntities", Private).GetValue(reader));
            // 1500.5 mm is read as 1.5005, so box sizes are divided by 1000 into metres.
            Assert.Equal(1.5005, box.Vertices.Max(p => p.X), 9);
            Assert.Equal(1.0, box.Vertices.Max(p => p.Y), 9);
        }

        [Fact]
        public void KFXSurface_IsReadInMillimetres_LikeABox()
        {
            var reader = new KFXReader("plant.kfx");
            typeof(KFXReader).GetField("currentPartEntities", Private).SetValue(reader, new List<LiteEntity>());
            // A 2 × 2 grid: one cell 1000 mm square.
            typeof(KFXReader).GetField("surfaceData", Private).SetValue(reader, new List<string> { "PARA 2 2", "0 0 0", "1000 0 0", "0 1000 0", "1000 1000 0" });

            typeof(KFXReader).GetMethod("ProcessSurfaceChunk", Private).Invoke(reader, null);

            var surface = Assert.Single((List<LiteEntity>)typeof(KFXReader).GetField("currentPartEntities", Private).GetValue(reader));
            Assert.Equal(1.0, surface.Vertices.Max(p => p.X), 9);
        }

        [Fact]
        public void MCREditMaterial_NamingNoListedMaterial_KeepsTheLayerColour()
        {
            var reader = new MCRReader("plant.mcr");
            reader.materialLayers = new List<Layer> { new Layer("STEEL", System.Drawing.Color.Red) };
            // The active layer is fetched once, before both calls, so each call must recolour this
            // same object in place.
            var layer = (Layer)typeof(MCRReader).GetField("activeLayer", Private).GetValue(reader);
            var setLayerColor = typeof(MCRReader).GetMethod("SetLayerColor", Private);

            setLayerColor.Invoke(reader, new object[] { "EDIT MATERIAL \"CONCRETE\"" });
            // Colours are compared by ARGB because System.Drawing.Color equality also compares
            // names, so a named Red and the same ARGB value made another way would differ.
            Assert.Equal(System.Drawing.Color.Gray.ToArgb(), layer.Color.ToArgb());

            setLayerColor.Invoke(reader, new object[] { "EDIT MATERIAL \"STEEL\"" });
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), layer.Color.ToArgb());
        }

        [Fact]
        public void LoadedQuad_IsConvertedToAMeshOfItsOwnColour()
        {
            using (new CurrentCFDProject())
            {
                var quad = new Quad(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0), new Point3D(0, 1, 0))
                { Color = System.Drawing.Color.Orange, ColorMethod = colorMethodType.byEntity };
                var entities = new List<Entity> { quad };

                // The list is changed in place: the quad's entry is replaced by a two-triangle
                // mesh that keeps the orange entity colour.
                InsightMesh.ConvertToInsightMeshParallel(entities);

                var mesh = Assert.IsType<InsightMesh>(Assert.Single(entities));
                Assert.Equal(2, mesh.Triangles.Length);
                Assert.Equal(System.Drawing.Color.Orange.ToArgb(), mesh.Color.ToArgb());
            }
        }

        static T InCommaCulture<T>(Func<T> read)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The old culture is restored in finally, so a failing step, which reaches here as an
            // exception from Invoke, cannot leave later tests under de-DE.
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                return read();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
