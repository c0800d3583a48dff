/*
 * Wraps a TypedValue array used as a selection filter; GetFilter returns that same array, not a
 * copy.
 */
using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.DatabaseServices;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public sealed class SelectionFilter
	{
		private TypedValue[] m_value;
		
		public SelectionFilter(TypedValue[] value)
		{
			m_value = value;
		}
		
		public TypedValue[] GetFilter()
		{
			return m_value;
		}
	}
}
