/*
 * Test shape for CFD cases: a cylinder whose radius is stored as ReferenceLength, meshed with
 * height H along the Y axis and centred on the origin.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;

namespace Insight.CFD.TestCases
{
    internal class Cylinder : Shape
    {
        float H;

        internal Cylinder(float radius, float height = 1)
        {
            ReferenceLength = radius;
            H = height;
        }

        internal override InsightMesh GenerateEntity()
        {
            return new InsightMesh(Mesh.CreateCylinder(ReferenceLength, new Point3D(0, -0.5 * H, 0), new Point3D(0, 0.5 * H, 0), 37), true);
        }
    }
}
