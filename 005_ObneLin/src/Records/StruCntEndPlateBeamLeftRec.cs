/*
 * Inherits every end plate field and stream step; only the keyword differs.
 */
namespace ObneLin.Records
{
    public class StruCntEndPlateBeamLeftRec : StruCntEndPlateRec
    {
        #region StruCntRecord Members
        public override string KeyWord
        {
            get { return "END_PLATE_BEAM_LEFT"; }
        }


        #endregion
    }
}
