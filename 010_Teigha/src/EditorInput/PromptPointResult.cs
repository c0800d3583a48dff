using System;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetPoint method on the Editor object, which returns a point. 
	/// </summary>
	public sealed class PromptPointResult : PromptResult
	{
		private Point3d m_value;
		internal PromptPointResult(PromptStatus status, string result, Point3d value)
			: base (status, result)
		{
			m_value = value;
		}

		internal sealed override void SetValue(object value)
		{
			// The object must box a Point3d exactly or the cast throws.
			m_value = (Point3d)value;
		}

		/// <summary>
		/// Converts the PromptPointResult to its String representation using the specified format
		/// provider. 
		/// </summary>
		/// <param name="provider">format provider.</param>
		/// <returns>A string containing the name of the value and the string that would be returned
		/// if GetString was called on the Editor object directly.</returns>
		public string ToString(IFormatProvider provider)
		{
            // Gives "((Status,Text),point)", with the point formatted by its own ToString.
            return String.Format(provider, "({0},{1})", base.ToString(provider),
                                 m_value);
        }

		/// <summary>
		/// Converts the PromptPointResult to its String representation.
		/// </summary>
		/// <returns>A string containing the name of the value and the String that would be returned
		/// if GetString was called on the Editor object directly.</returns>
		public sealed override string ToString()
		{
			return ToString(null);
		}

		/// <summary>
		/// Gets the point selected from a GetPoint call in user space.
		/// </summary>
		public Point3d Value 
		{
			get { return m_value; }
		}

	}
}
