using System;

using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	/// <summary>
	/// Represents the result of a user input of a selection set in a drawing.
	/// </summary>
	public sealed class PromptSelectionResult
	{
		private PromptStatus m_status;
		
		private SelectionSet m_value;
		
		public string ToString(IFormatProvider provider)
		{
			return string.Format(provider, "({0},{1})", new object[] { m_status, m_value });
		}
		
		public sealed override string ToString()
		{
			return ToString(null);
		}
		
		public PromptStatus Status
		{
			get
			{
				return m_status;
			}
		}
		
		public SelectionSet Value
		{
			get
			{
				return m_value;
			}
		}
	}
}
