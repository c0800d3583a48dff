using System;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.DatabaseServices;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Returned as the result of a Get method. 
	/// </summary>
	/// <remarks>This class provides the Status and StringResult properties.  These properties 
	/// are consistent across all derived classes and provide all of the information necessary
	/// for most simple cases.
	/// 
	/// Derived classes provide Value properties which return the result as a typed value.  This
	/// results in a more application like appearance for scripts and also provides the ability to
	/// avoid parsing the string result of the call or requiring potentially expensive conversions of
	/// the StringResult to a typed value.</remarks>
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

		/// <summary>
		/// The base class stores the value as the string result; a non-string argument makes the
		/// cast throw.
		/// </summary>
		internal virtual void SetValue(object value)
		{
		    m_stringResult = (string)value;
		}

		/// <summary>
		/// Converts the PromptResult to its String representation using the specified format provider.
		/// </summary>
		/// <param name="provider">Format provider.</param>
		/// <returns>A string containing the name of the value and the String that would be returned 
		/// if GetString was called on the Editor object directly.</returns>
		public String ToString(System.IFormatProvider provider)
		{
			// Produces "(Status,StringResult)", e.g. "(OK,abc)"; a null StringResult shows as
			// empty.
			return String.Format(provider, "({0},{1})", Status, StringResult);
		}

		/// <summary>
		/// Converts the PromptResult to its String representation.
		/// </summary>
		/// <returns>A string containing the name of the value and the String that would be returned
		/// if GetString was called on the Editor object directly.</returns>
		public override String ToString()
		{
			return ToString(null);
		}

		/// <summary>
		/// Gets the status of the operation.
		/// </summary>
		public PromptStatus Status
		{
			get { return m_status; }
		}

		/// <summary>
		/// Gets the string value return from the operation.
		/// </summary>
		/// <remarks>May be an empty string.</remarks>
		public String StringResult
		{
			get { return m_stringResult; }
		}
	}
}
