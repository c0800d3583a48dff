using System;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetDistance and GetAngle methods, which return a double.
	/// </summary>
	public sealed class PromptDoubleResult : PromptResult
	{
		private double m_value;
		internal PromptDoubleResult(PromptStatus status, string result, double value)
			: base (status, result)
		{
			m_value = value;
		}

		/// <summary>
		/// Typed results replace the value rather than the text, and the unboxing cast throws if a
		/// non-double is passed.
		/// </summary>
		internal sealed override void SetValue(object value)
		{
			m_value = (double)value;
		}

		/// <summary>
		/// Converts the PromptDoubleResult to its String representation using the specified format
		/// provider. 
		/// </summary>
		/// <param name="provider">format provider.</param>
		/// <returns>A string containing the name of the value and the string that would be returned
		/// if GetString was called on the Editor object directly.</returns>
		public string ToString(IFormatProvider provider)
		{
			// Nests the base text, e.g. "((OK,),1.5)".
			return String.Format(provider, "({0},{1})", base.ToString(provider), m_value);
		}

		/// <summary>
		/// Converts the PromptDoubleResult to its String representation.
		/// </summary>
		/// <returns>A string containing the name of the value and the String that would be returned
		/// if GetString was called on the Editor object directly.</returns>
		public sealed override string ToString()
		{
			return ToString(null);
		}

		/// <summary>
		/// Gets the result of a GetDistance or GetAngle method.
		/// </summary>
		public double Value 
		{
			get { return m_value; }
		}
	
	}
}
