/*
 * Lower left flange plate. Passing true selects the old lower-flange layout for version 1.2 and
 * older.
 */
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateBeamLeftFlangeLoRec : StruCntPlateBeamFlangeRec
    {
        public StruCntPlateBeamLeftFlangeLoRec() : base(true) { }
 
        public override string KeyWord { get { return "PLATE_BEAM_LEFT_FLANGE_LO"; } }
    }
}
