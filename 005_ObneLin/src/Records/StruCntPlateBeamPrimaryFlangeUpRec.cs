/*
 * Primary flange plate record unchanged except for the keyword it reports.
 */
namespace ObneLin.Records
{
    public class StruCntPlateBeamPrimaryFlangeUpRec : StruCntPlateBeamPrimaryFlangeRec
    {
        public override string KeyWord
        {
            get { return "PLATE_BEAM_PRIMARY_FLANGE_UP"; }
        }
    }
}
