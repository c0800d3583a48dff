/*
 * Inherits every symmetric bolt grid field and stream step; only the keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntBoltgridBmLeftFlangeLoRec : StruCntBoltgridSymmetricalRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "BOLTGRID_BEAM_LEFT_FLANGE_LO"; }
        }
        #endregion
    }
}
