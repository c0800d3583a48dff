using System;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.DatabaseServices;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetEntity method on the Editor object, which returns an entity.
	/// </summary>
	/// <remarks>This class is not derivable as of AutoCAD 2008.</remarks>
	public sealed class PromptNestedEntityResult : PromptEntityResult
	{
		/// <summary>
		/// Stored as passed, and GetContainers returns the same array, so callers altering it
		/// change this result.
		/// </summary>
		private ObjectId[]  m_Containers;
		private Matrix3d    m_m2w;

		internal PromptNestedEntityResult(PromptStatus status, string result, ObjectId value,
			Point3d pickPoint, ObjectId[] containers, Matrix3d model2world)
			: base (status, result, value, pickPoint)
		{
			m_Containers = containers;
			m_m2w = model2world;
		}

		/// <summary>
		/// Return the Matrix3d from model space to container space.
		/// </summary>
		/// <remarks>This transform is an approximation if the containing block is non-uniformly scaled and contains a non-linear entity such as a circle.</remarks>
		public Matrix3d Transform
		{
			get { return m_m2w; }
		}

		/// <summary>
		/// Returns an array of ObjectId that represent the entity nesting, where 
		/// the first ObjectId is a BlockReference object in ModelSpace ( m_Containers[0] ).
		/// </summary>
		public ObjectId[] GetContainers()
		{
			return m_Containers;
		}

		/// <summary>
		/// Converts the PromptNestedEntityResult to its String representation.
		/// </summary>
		/// <returns>A string containing the name of the value and the String that would be returned if 
		/// GetString was called on the Editor object directly.</returns>
		public sealed override string ToString()
		{
			return ToString(null);
		}

		/// <summary>
		/// Converts the PromptNestedEntityResult to its String representation using the specified format provider.
		/// </summary>
		/// <param name="provider">Format provider.</param>
		/// <returns>A string containing the name of the value and the String that would be returned if 
		/// GetString was called on the Editor object directly.</returns>
		public string ToString(IFormatProvider provider)
		{
			// The array is formatted by its type name, not by its elements.
			return String.Format(provider, "({0},{1},{2})", base.ToString(provider), m_Containers, m_m2w);
		}

	}
}
