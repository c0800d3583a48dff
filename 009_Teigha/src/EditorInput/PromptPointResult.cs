/*
 * Carries a picked Point3d with the base status and text, formatting as ((status,text),point).
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.Geometry;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	/// <summary>
	/// Represents the result of a user input of a point (Point3d) in a drawing.
	/// </summary>
	public sealed class PromptPointResult : PromptResult
	{
		private Point3d m_value;
		
		internal PromptPointResult(PromptStatus status, string result, Point3d value) : base(status, result)
		{
			m_value = value;
		}
		
		/// <summary>
		/// Unboxes to Point3d, so any other boxed type throws InvalidCastException; the string
		/// result is left as it was.
		/// </summary>
		internal sealed override void SetValue(object value)
		{
			m_value = (Point3d)value;
		}
		
		/// <summary>
		/// A null provider, which ToString() passes, means the current culture formats the point.
		/// </summary>
		public string ToString(IFormatProvider provider)
		{
			return string.Format(provider, "({0},{1})", new object[] { base.ToString(provider), m_value });
		}
		
		public sealed override string ToString()
		{
			return ToString(null);
		}
		
		public Point3d Value
		{
			get
			{
				return m_value;
			}
		}
	}
}
