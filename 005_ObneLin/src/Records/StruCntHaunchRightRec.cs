/*
 * Right haunch record that reuses all haunch data, with keyword HAUNCH_RIGHT.
 */
namespace ObneLin.Records
{
	public class StruCntHaunchRightRec : StruCntHaunchRec
	{
		public override string KeyWord
		{
			get
			{
				return "HAUNCH_RIGHT";
			}
		}
	}
}
