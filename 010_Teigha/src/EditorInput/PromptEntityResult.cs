using System;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.DatabaseServices;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetEntity method on the Editor object, which returns an entity.
	/// </summary>
	public class PromptEntityResult : PromptResult
	{
		private Point3d		m_pickPoint;
		private ObjectId	m_value;
		
		internal PromptEntityResult(PromptStatus status, string result, ObjectId value, Point3d pickPoint)
			: base (status, result)
		{
			m_pickPoint = pickPoint;
			m_value = value;
		}

		/// <summary>
		/// Converts the PromptEntityResult to its String representation using the specified format provider.
		/// </summary>
		/// <param name="provider">Format provider.</param>
		/// <returns>A string containing the name of the value and the String that would be returned if 
		/// GetString was called on the Editor object directly.</returns>
		public String ToString(IFormatProvider provider)
		{
			// Gives "((Status,Text),id,pickPoint)".
			return String.Format(provider, "({0},{1},{2})", base.ToString(provider), m_value, m_pickPoint);
		}

		/// <summary>
		/// Converts the PromptEntityResult to its String representation.
		/// </summary>
		/// <returns>A string containing the name of the value and the String that would be returned if 
		/// GetString was called on the Editor object directly.</returns>
		public override String ToString()
		{
			return ToString(null);
		}

		/// <summary>
		/// Gets the entity identified from a GetEntity call.
		/// </summary>
		public ObjectId ObjectId 
		{
			get { return m_value; }
		}

		/// <summary>
		/// Get the point in user space coordinates used to select the entity in the GetEntity method.
		/// </summary>
		public Point3d PickedPoint
		{
			get { return m_pickPoint; }
		}
	}
}
