/*
 * Holds a transform matrix and the container ids that go with a selection, handing the container
 * array out as is.
 */
using System;

using System.Text;
using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class SelectionDetails
	{
		private ObjectId[] m_containers;
		
		private Matrix3d m_mat;
		
		public ObjectId[] GetContainers()
		{
			return m_containers;
		}
		
		public string ToString(IFormatProvider provider)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("(");
			stringBuilder.Append(m_mat.ToString(provider));
			ObjectId[] containers = m_containers;
			// Ids follow the matrix with no separator, and each uses its own ToString rather than
			// the provider, so the output reads (matrixid1id2).
			for (int i = 0; i < containers.Length; i++)
			{
				ObjectId objectId = containers[i];
				stringBuilder.Append(objectId.ToString());
			}
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}
		
		public override string ToString()
		{
			return ToString(null);
		}
		
		public Matrix3d Transform
		{
			get
			{
				return m_mat;
			}
		}
	}
}
