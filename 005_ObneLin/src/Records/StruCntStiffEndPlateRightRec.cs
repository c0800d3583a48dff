/*
 * Right end plate stiffener record with keyword STIFF_END_PLATE_RIGHT.
 */
namespace ObneLin.Records
{
	public class StruCntStiffEndPlateRightRec : StruCntStiffEndPlateRec
	{
		public override string KeyWord
		{
			get
			{
				return "STIFF_END_PLATE_RIGHT";
			}
		}
	}
}
