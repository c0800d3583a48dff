using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight.CFD;
using Insight.Common;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The meta data of a saved inFlux project (CFDProject.SerializeToFile writes it with the
    /// project's formatter into the project's zip). Its geometry keeps its label.
    /// </summary>
    public class ProjectSaveTests
    {
        [Fact]
        public void MetaData_OfAProjectWithALabelledGeometry_IsWritten()
        {
            var path = Path.Combine(Path.GetTempPath(), "labelled.ifx");
            File.Delete(path);
            var project = new InFlux.Project();
            // Geometry's constructor needs the WPF viewport; its label is what the save must carry.
            var geometry = (Insight.Geometry.Geometry)FormatterServices.GetUninitializedObject(typeof(Insight.Geometry.Geometry));
            geometry.GeometryLabel = new LeaderAndText(new Point3D(1, 2, 3), "Box", new Font("Tahoma", 8.25f), Color.Black, new Vector2D());
            project.Geometry.Add(geometry);

            var error = Utilities.WriteData(path, "", CFDProject.MetaDataName, project, System.IO.Compression.CompressionLevel.Fastest, project.GetBinaryFormatter());

            Assert.Null(error);
            Assert.True(Utilities.HasEntry(path, "", CFDProject.MetaDataName));
        }

        [Fact]
        public void LegacyDictionaryKeyedByARenamedType_IsReadAsTheRenamedType()
        {
            // The type name an older file gives a zone's point visibility (CommonZone.PointVisibility).
            var type = new TypeNameConverter().BindToType("mscorlib",
                "System.Collections.Generic.Dictionary`2[[Detect3D.CoverageReference, Detect3D, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]," +
                "[System.SByte[], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]");

            Assert.Equal(typeof(Dictionary<Detect3D.CoverageReference, sbyte[]>), type);
        }

        [Fact]
        public void ProjectFileHoldingAnotherType_IsRefused()
        {
            var path = Path.Combine(Path.GetTempPath(), "foreign.d3d");
            using (var fs = File.Create(path))
                new BinaryFormatter().Serialize(fs, new Hashtable { { "key", 1 } });

            Project.DeserializeFromFile(path, out var error, false);

            Assert.IsType<SerializationException>(error);
        }
    }
}
