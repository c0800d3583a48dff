/*
 * Pairs the picked entity's ObjectId with the point where it was picked, on top of the base status
 * and text. It keeps the inherited SetValue, which writes only the string result. ToString gives
 * ((status,text),id,point).
 */
using System;

using System.Runtime;
using System.Runtime.CompilerServices;


using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptEntityResult : PromptResult
	{
		private Point3d m_pickPoint;
		
		private ObjectId m_value;
		
		internal PromptEntityResult(PromptStatus status, string result, ObjectId value, Point3d pickPoint) : base(status, result)
		{
			m_pickPoint = pickPoint;
			m_value = value;
		}
		
		public string ToString(IFormatProvider provider)
		{
			return string.Format(provider, "({0},{1},{2})", new object[] { base.ToString(provider), m_value, m_pickPoint });
		}
		
		public override string ToString()
		{
			return ToString(null);
		}
		
		public ObjectId ObjectId
		{
			get
			{
				return m_value;
			}
		}
		
		public Point3d PickedPoint
		{
			get
			{
				return m_pickPoint;
			}
		}
	}
}
