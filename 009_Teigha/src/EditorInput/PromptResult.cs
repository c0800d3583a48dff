/*
 * Base result for most prompt results here: a status and the raw text the user entered, formatted
 * as (status,text). The internal setters let producing code fill a result in stages. SetValue is
 * the typed hook; here it casts to string, and the double and point results override it to store
 * their own value.
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptResult
	{
		private PromptStatus m_status;
		
		private string m_stringResult;
		
		internal PromptResult(PromptStatus status, string result)
		{
			m_status = status;
			m_stringResult = result;
		}
		
		internal void SetStatus(PromptStatus value)
		{
			m_status = value;
		}
		
		internal void SetStringResult(string value)
		{
			m_stringResult = value;
		}
		
		internal virtual void SetValue(object value)
		{
			m_stringResult = (string)value;
		}
		
		public string ToString(IFormatProvider provider)
		{
			return string.Format(provider, "({0},{1})", new object[] { m_status, m_stringResult });
		}
		
		public override string ToString()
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
		
		public string StringResult
		{
			get
			{
				return m_stringResult;
			}
		}
	}
}
