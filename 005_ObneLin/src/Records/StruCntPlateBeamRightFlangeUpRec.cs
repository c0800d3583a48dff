using ObneLin.Entities;

namespace ObneLin.Records
{
    /// <summary>
    /// Upper right flange plate. Passing false makes every version read through the common flange
    /// layout.
    /// </summary>
    public class StruCntPlateBeamRightFlangeUpRec : StruCntPlateBeamFlangeRec
    {
        public StruCntPlateBeamRightFlangeUpRec() : base(false) { }
 
        public override string KeyWord { get { return "PLATE_BEAM_RIGHT_FLANGE_UP"; } }
    }
}
