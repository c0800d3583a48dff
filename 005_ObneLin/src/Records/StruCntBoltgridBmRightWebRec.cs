/*
 * Inherits each symmetric bolt grid field and stream step; only its keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntBoltgridBmRightWebRec: StruCntBoltgridSymmetricalRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "BOLTGRID_BEAM_RIGHT_WEB"; }
        }
        #endregion
    }
}
