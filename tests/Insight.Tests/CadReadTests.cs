using System;
using System.IO;
using System.Reflection;
using Insight.Geometry;
using Teigha.Core;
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
    }
}
