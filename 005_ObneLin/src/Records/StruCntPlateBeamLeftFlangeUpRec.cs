/*
 * Upper left flange plate. Passing false makes every version read through the common flange
 * layout.
 */
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateBeamLeftFlangeUpRec : StruCntPlateBeamFlangeRec
    {
        public StruCntPlateBeamLeftFlangeUpRec() : base(false) { }

        public override string KeyWord { get { return "PLATE_BEAM_LEFT_FLANGE_UP"; } }
    }
}
