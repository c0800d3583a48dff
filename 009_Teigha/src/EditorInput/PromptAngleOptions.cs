/*
 * Configures a prompt for an angle by re-exposing five flags held by the PromptEditorOptions base
 * and adding an optional base point and an angle-base switch. The options start with UseBasePoint
 * false and UseAngleBase true. The setters added here, and the DefaultValue setter, call
 * throwIfReadOnly before storing, so they refuse changes once the options are read-only. The
 * forwarded flags go straight to the base properties.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;



namespace Teigha.EditorInput
{
	public class PromptAngleOptions : PromptEditorOptions
	{
		private Point3d m_basePoint;
		
		private bool m_useAngleBase;
		
		private bool m_useBasePoint;
		
		/// <summary>
		/// Both constructors set the same defaults; this one also hands the keyword strings to the
		/// base.
		/// </summary>
		public PromptAngleOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords)
		{
			m_useBasePoint = false;
			m_useAngleBase = true;
		}
		
		public PromptAngleOptions(string message) : base(message)
		{
			m_useBasePoint = false;
			m_useAngleBase = true;
		}
		
		public bool AllowArbitraryInput
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.AllowArbitraryInput;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.AllowArbitraryInput = value;
			}
		}
		
		public bool AllowNone
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.AllowNone;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.AllowNone = value;
			}
		}
		
		public bool AllowZero
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.AllowZero;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.AllowZero = value;
			}
		}
		
		public bool UseDashedLine
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.UseDashedLine;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.UseDashedLine = value;
			}
		}
		
		public bool UseDefaultValue
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.UseDefaultValue;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.UseDefaultValue = value;
			}
		}
		
		public double DefaultValue
		{
			// Write-only: the value lands in the base's DefaultValueWorker, and nothing in this
			// class reads it back.
			set
			{
				throwIfReadOnly();
				DefaultValueWorker = value;
			}
		}
		
		/// <summary>
		/// BasePoint is stored even while UseBasePoint is false; the two are set independently.
		/// </summary>
		public Point3d BasePoint
		{
			get
			{
				return m_basePoint;
			}
			set
			{
				throwIfReadOnly();
				m_basePoint = value;
			}
		}
		
		public bool UseAngleBase
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_useAngleBase;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				throwIfReadOnly();
				m_useAngleBase = value;
			}
		}
		
		public bool UseBasePoint
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_useBasePoint;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				throwIfReadOnly();
				m_useBasePoint = value;
			}
		}
	}
}
