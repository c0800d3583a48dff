/*
 * Inherits every symmetric bolt grid field and stream step; only the keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntBoltgridBmRightFlangeLoRec : StruCntBoltgridSymmetricalRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "BOLTGRID_BEAM_RIGHT_FLANGE_LO"; }
        }
        #endregion
    }
}
