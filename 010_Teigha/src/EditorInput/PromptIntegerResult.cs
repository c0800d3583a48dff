using System;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetInteger, GetFace and GetVertex/Edge methods on the Editor object, which return
	/// an integer. 
	/// </summary>
	public sealed class PromptIntegerResult : PromptResult
	{
		private int m_value;
		internal PromptIntegerResult(PromptStatus status, string result, int value)
			: base (status, result)
		{
			m_value = value;
		}

		/// <summary>
		/// Converts the PromptIntegerResult to its String representation using the specified format
		/// provider. 
		/// </summary>
		/// <param name="provider">format provider.</param>
		/// <returns>A string containing the name of the value and the string that would be returned
		/// if GetString was called on the Editor object directly.</returns>
		public string ToString(IFormatProvider provider)
		{
			// Gives "((Status,Text),value)", e.g. "((OK,3),3)".
			return String.Format(provider, "({0},{1})", base.ToString(provider), m_value);
		}

		/// <summary>
		/// Converts the PromptIntegerResult to its String representation.
		/// </summary>
		/// <returns>A string containing the name of the value and the String that would be returned
		/// if GetString was called on the Editor object directly.</returns>
		public sealed override string ToString()
		{
			return ToString(null);
		}

		/// <summary>
		/// Gets the value of the integer result.
		/// </summary>
		public int Value 
		{
			get { return m_value; }
		}	

	}
}
