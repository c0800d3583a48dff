using System;
using TALLENEX.Shared.Clash;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.SolidModel;

namespace SolidClash
{
    /// <summary>
    /// Builds a plate and a pin, drills a hole through the plate, checks the two for a clash
    /// before and after drilling, and writes the drilled plate as SAT text (first argument, or
    /// plate.sat).
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : "plate.sat";

            Face face;
            BrepSolid plate, pin;
            Construct.MakeRectangleFace(100, 60, out face);
            Sweep.SweepFace(face, new Vector3(0, 0, 10), out plate);
            Construct.MakeCircleFace(8, out face);
            Transform.LocalToGlobal(face, new CoordinateSystem(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, new Vector3(0, 0, -5)));
            Sweep.SweepFace(face, new Vector3(0, 0, 20), out pin);

            Vector3 point;
            Console.WriteLine("before drilling: clash {0} at {1}", ClashEngine.CheckClash(plate, pin, false, out point), point);

            bool drilled = Drill.DrillHole(plate, new Drill.Hole('O', new Vector3(0, 0, 10), Vector3.ZAxis, 10),
                                                  new Drill.Hole('O', Vector3.Zero, Vector3.ZAxis, 10));
            Console.WriteLine("drilled a hole of radius 10: {0}", drilled);
            Console.WriteLine("after drilling: clash {0}", ClashEngine.CheckClash(plate, pin, false, out point));

            new AcisExport().Export(plate, file);
            Console.WriteLine("SAT text written to {0}", file);
            return drilled ? 0 : 1;
        }
    }
}
