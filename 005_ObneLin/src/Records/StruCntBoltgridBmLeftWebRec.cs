/*
 * Inherits each symmetric bolt grid field and stream step; only its keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntBoltgridBmLeftWebRec : StruCntBoltgridSymmetricalRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "BOLTGRID_BEAM_LEFT_WEB"; }
        }
        #endregion
    }
}
