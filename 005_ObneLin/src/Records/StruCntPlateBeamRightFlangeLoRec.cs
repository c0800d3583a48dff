using ObneLin.Entities;

namespace ObneLin.Records
{
    /// <summary>
    /// Lower right flange plate. Passing true selects the old lower-flange layout for version 1.2
    /// and older.
    /// </summary>
    public class StruCntPlateBeamRightFlangeLoRec : StruCntPlateBeamFlangeRec
    {
        public StruCntPlateBeamRightFlangeLoRec() : base(true) { }
 
        public override string KeyWord { get { return "PLATE_BEAM_RIGHT_FLANGE_LO"; } }
    }
}
