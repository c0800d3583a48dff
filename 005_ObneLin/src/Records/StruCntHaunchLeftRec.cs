/*
 * Left haunch record that reuses all haunch data, with keyword HAUNCH_LEFT.
 */
namespace ObneLin.Records
{
	public class StruCntHaunchLeftRec : StruCntHaunchRec
	{
		public override string KeyWord
		{
			get
			{
				return "HAUNCH_LEFT";
			}
		}
	}
}
