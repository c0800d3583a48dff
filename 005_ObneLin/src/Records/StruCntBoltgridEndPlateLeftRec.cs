/*
 * Inherits each symmetric bolt grid field and stream step; only its keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntBoltgridEndPlateLeftRec : StruCntBoltgridSymmetricalRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "BOLTGRID_END_PLATE_LEFT"; }
        }
        #endregion
    }
}
