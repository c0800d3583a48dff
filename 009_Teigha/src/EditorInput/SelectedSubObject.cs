/*
 * Describes one picked sub-entity: its full sub-entity path, selection method, graphics system
 * marker and optional details, formatted as (path,method,marker,details).
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;



using Teigha.DatabaseServices;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class SelectedSubObject
	{
		private SelectionDetails m_details;
		
		private int m_gsMarker;
		
		private SelectionMethod m_method;
		
		private FullSubentityPath m_path;
		
		public SelectedSubObject(FullSubentityPath path, SelectionMethod method, int gsMarker)
		{
			m_path = path;
			m_method = method;
			m_gsMarker = gsMarker;
		}
		
		public string ToString(IFormatProvider provider)
		{
			return string.Format(provider, "({0},{1},{2},{3})", new object[] { m_path, m_method, m_gsMarker, m_details });
		}
		
		public override string ToString()
		{
			return ToString(null);
		}
		
		/// <summary>
		/// Typed as ValueType, so the path struct is boxed on each read and callers must cast it
		/// back to FullSubentityPath.
		/// </summary>
		public ValueType FullSubentityPath
		{
			get
			{
				return m_path;
			}
		}
		
		public int GraphicsSystemMarker
		{
			get
			{
				return m_gsMarker;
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
