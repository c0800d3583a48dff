/*
 * Holds one BrepSolid, given at construction; the internal Body field stays reassignable.
 */
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    internal class SolidDef
    {
        internal BrepSolid Body;
        
        public SolidDef(BrepSolid body)
        {
            Body = body;
        }
    }
}
