/*
 * Uses the weld member layout unchanged; only the reported record keyword is different.
 */
namespace ObneLin.Records
{
    public class StruCntWeldColumnAboveFlangeRec : StruCntWeldMemberRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "WELD_COLUMN_ABOVE_FLANGE"; }
        }
        #endregion        
    }
}
