/*
 * Carries an integer prompt answer with the base status and text, formatting as
 * ((status,text),value). Unlike the double and point results, it keeps the inherited SetValue,
 * which changes only the string result.
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public sealed class PromptIntegerResult : PromptResult
	{
		private int m_value;
		
		internal PromptIntegerResult(PromptStatus status, string result, int value) : base(status, result)
		{
			m_value = value;
		}
		
		public string ToString(IFormatProvider provider)
		{
			return string.Format(provider, "({0},{1})", new object[] { base.ToString(provider), m_value });
		}
		
		public sealed override string ToString()
		{
			return ToString(null);
		}
		
		public int Value
		{
			get
			{
				return m_value;
			}
		}
	}
}
