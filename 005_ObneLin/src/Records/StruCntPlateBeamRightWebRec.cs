/*
 * Right beam web plate record, with the web layout under its own keyword.
 */
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateBeamRightWebRec : StruCntPlateBeamWebRec
    {
        public override string KeyWord { get { return "PLATE_BEAM_RIGHT_WEB"; } }
    }
}
