/*
 * Carries a numeric prompt answer alongside the base status and text, and formats as
 * ((status,text),value).
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public sealed class PromptDoubleResult : PromptResult
	{
		private double m_value;
		
		internal PromptDoubleResult(PromptStatus status, string result, double value) : base(status, result)
		{
			m_value = value;
		}
		
		/// <summary>
		/// Unboxes the object, so only a boxed double is accepted; a boxed int or a string throws
		/// InvalidCastException.
		/// </summary>
		internal sealed override void SetValue(object value)
		{
			m_value = (double)value;
		}
		
		public string ToString(IFormatProvider provider)
		{
			return string.Format(provider, "({0},{1})", new object[] { base.ToString(provider), m_value });
		}
		
		public sealed override string ToString()
		{
			return ToString(null);
		}
		
		public double Value
		{
			get
			{
				return m_value;
			}
		}
	}
}
