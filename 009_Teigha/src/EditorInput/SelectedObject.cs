/*
 * Describes one selected object: its id, how it was selected, a graphics system marker, optional
 * details and, for sub-entity picks, the picked sub-objects. The two constructors cover the plain
 * case and the sub-entity case. ToString flattens everything, sub-objects included, into one
 * parenthesised list.
 */
using System;

using System.Text;
using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.DatabaseServices;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class SelectedObject
	{
		private SelectionDetails m_details;
		
		private int m_gsMarker;
		
		private ObjectId m_id;
		
		private SelectionMethod m_method;
		
		private SelectedSubObject[] m_subentities;
		
		public SelectedObject(ObjectId id, SelectionMethod method, int gsMarker)
		{
			m_id = id;
			m_method = method;
			m_gsMarker = gsMarker;
		}
		
		/// <summary>
		/// Sub-entity form: the method is fixed to SubEntity and the marker stays 0.
		/// </summary>
		public SelectedObject(ObjectId id, SelectedSubObject[] subSelections)
		{
			m_id = id;
			m_method = SelectionMethod.SubEntity;
			m_subentities = subSelections;
		}
		
		/// <summary>
		/// Returns the stored array itself, not a copy; it is null for objects built with the first
		/// constructor.
		/// </summary>
		public SelectedSubObject[] GetSubentities()
		{
			return m_subentities;
		}
		
		public string ToString(IFormatProvider provider)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// The opening parenthesis is closed only after the sub-objects, giving for example
			// (id,SubEntity,0,,(sub1),(sub2)); null details format as empty.
			stringBuilder.Append(string.Format(provider, "({0},{1},{2},{3}", new object[] { m_id, m_method, m_gsMarker, m_details }));
			SelectedSubObject[] subentities = m_subentities;
			if (subentities != null)
			{
				for (int i = 0; i < subentities.Length; i++)
				{
					SelectedSubObject selectedSubObject = subentities[i];
					stringBuilder.Append(",");
					stringBuilder.Append(selectedSubObject.ToString(provider));
				}
			}
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}
		
		public override string ToString()
		{
			return ToString(null);
		}
		
		public int GraphicsSystemMarker
		{
			get
			{
				return m_gsMarker;
			}
		}
		
		public ObjectId ObjectId
		{
			get
			{
				return m_id;
			}
		}
		
		public SelectionDetails OptionalDetails
		{
			get
			{
				return m_details;
			}
		}
		
		public SelectionMethod SelectionMethod
		{
			get
			{
				return m_method;
			}
		}
	}
}
