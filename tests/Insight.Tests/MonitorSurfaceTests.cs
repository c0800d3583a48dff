using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Maths;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The sun's share of the heating that a monitor surface reports.
    /// </summary>
    public class MonitorSurfaceTests
    {
        [Fact]
        public void SolarHeating_OfAFlatSquareMetre_IsIntensityTimesEmissivity()
        {
            using (new CurrentCFDProject())
            {
                CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity = 1000;
                var square = new InsightMesh(
                    new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0), new Point3D(0, 1, 0) },
                    new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
                var monitor = new MonitorSurface { Surface = square };

                // 1000 W/m² on 1 m² at the default emissivity 0.8 gives 0.8 kW.
                Assert.Equal(0.8, monitor.SolarTotalHeatFlux(), 9);
            }
        }
    }
}
