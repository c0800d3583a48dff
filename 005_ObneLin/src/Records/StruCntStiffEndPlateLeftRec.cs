/*
 * Left end plate stiffener record with keyword STIFF_END_PLATE_LEFT.
 */
namespace ObneLin.Records
{
	public class StruCntStiffEndPlateLeftRec : StruCntStiffEndPlateRec
	{
		public override string KeyWord
		{
			get
			{
				return "STIFF_END_PLATE_LEFT";
			}
		}
	}
}
