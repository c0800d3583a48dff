/*
 * Inherits every bolt grid table field and stream step; only the keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntBoltgridTableEndPlateRightRec : StruCntBoltgridTableRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "BOLTGRIDTABLE_END_PLATE_RIGHT"; }
        }
        #endregion
    }
}
