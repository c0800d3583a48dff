/*
 * Adds an integer default and a lower and an upper limit to the numeric prompt options. The limits
 * are stored as given, and DefaultValue is write-only, feeding the base's DefaultValueWorker.
 */
using System.Runtime;
using System.Runtime.CompilerServices;


using Teigha.DatabaseServices;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptIntegerOptions : PromptNumericalOptions
	{
		private int m_lowerLimit;
		
		private int m_upperLimit;
		
		public int DefaultValue
		{
			set
			{
				DefaultValueWorker = value;
			}
		}
		
		public int LowerLimit
		{
			get
			{
				return m_lowerLimit;
			}
			set
			{
				m_lowerLimit = value;
			}
		}
		
		public int UpperLimit
		{
			get
			{
				return m_upperLimit;
			}
			set
			{
				m_upperLimit = value;
			}
		}
	}
}
