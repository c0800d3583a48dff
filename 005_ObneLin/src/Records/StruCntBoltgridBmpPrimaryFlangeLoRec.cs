/*
 * Inherits every symmetric bolt grid field and stream step; only the keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntBoltgridBmpPrimaryFlangeLoRec : StruCntBoltgridSymmetricalRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "BOLTGRID_BEAM_PRIMARY_FLANGE_LO"; }
        }
        #endregion
    }
}
