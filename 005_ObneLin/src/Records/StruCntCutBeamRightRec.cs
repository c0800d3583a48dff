/*
 * A cut member record with the same fields and layout, keyed CUT_BEAM_RIGHT.
 */
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntCutBeamRightRec : StruCntCutMemberRec
    {
        public override string KeyWord { get { return "CUT_BEAM_RIGHT"; } }
    }
}
