/*
 * Uses the weld member layout unchanged; only the reported record keyword is different.
 */
namespace ObneLin.Records
{
    public class StruCntWeldBeamLeftFlangeRec : StruCntWeldMemberRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "WELD_BEAM_LEFT_FLANGE"; }
        }
        #endregion    
    }
}
