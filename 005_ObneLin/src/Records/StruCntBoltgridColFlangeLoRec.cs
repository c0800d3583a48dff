/*
 * Inherits each symmetric bolt grid field and stream step; only its keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntBoltgridColFlangeLoRec : StruCntBoltgridSymmetricalRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "BOLTGRID_COLUMN_FLANGE_LO"; }
        }
        #endregion
    }
}
