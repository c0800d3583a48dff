using System;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetAngle method on the Editor instance to specify required input.
	/// </summary>
	public class PromptAngleOptions : PromptEditorOptions
	{
		private Point3d     m_basePoint;
		private bool        m_useAngleBase;
		private bool        m_useBasePoint;

		/// <summary>
		/// Constructs a PromptAngleOptions instance from the specified message and keywords.
		/// </summary>
		/// <param name="messageAndKeywords">Specifies the text of the prompt and list of keywords.
		/// The list of keywords are appended to the end of the message with appropriate software-specific word delimiters. Keywords can be empty.</param>
		/// <param name="globalKeywords">Specifies list of keywords that are global. That is, they are 
		/// valid inputs in response to almost any prompt. Keywords can be empty.</param>
		public PromptAngleOptions(string messageAndKeywords, string globalKeywords)
			: base(messageAndKeywords, globalKeywords)
		{
			m_useBasePoint = false;
			// Angle base is on by default, unlike the base point, which starts off.
			m_useAngleBase = true;
		}

		/// <summary>
		/// Constructs a PromptAngleOptions instance from the specified message.
		/// </summary>
		/// <param name="message">Specifies text of prompt.</param>
		public PromptAngleOptions(string message)
			: base (message)
		{
			m_useBasePoint = false;
			m_useAngleBase = true;
		}

		internal unsafe PromptAngleOptions(OdGePoint3d* pointIn, char* promptString, int initGetFlags, 
			char* pKeywords, bool useAngleBase)
			: base (promptString, initGetFlags, pKeywords)
		{
			// A null native point means no base point was supplied, so UseBasePoint stays false
			// and BasePoint keeps its default.
			bool flag = (IntPtr)pointIn != IntPtr.Zero;
			m_useBasePoint = flag;
			m_useAngleBase = useAngleBase;

			if (flag)
			{
				// Copies the coordinates out of native memory so the option does not hold the
				// pointer after construction.
				Point3d point3d = new Point3d(pointIn->x, pointIn->y, pointIn->z);
				m_basePoint = point3d;
			}
		}

		/// <summary>
		/// Set to true to permit users to enter a distance without movement from the rubber-banded
		/// reference point to cursor.
		/// </summary>
		public new bool AllowArbitraryInput
		{
			get { return base.AllowArbitraryInput; }
			set { base.AllowArbitraryInput = value; }
		}

		/// <summary>
		/// Set to true to permit a return value from GetAngle when no angle is entered. 
		/// </summary>
		public new bool AllowNone
		{
			get { return base.AllowNone; }
			set { base.AllowNone = value; }
		}

		/// <summary>
		/// Set to true to permit a 0 or void return if this is called from within another command,
		/// if the command was run from the command line, or if the command was run from a menu.
		/// </summary>
		public new bool AllowZero
		{
			get { return base.AllowZero; }
			set { base.AllowZero = value; }
		}

		/// <summary>
		/// Set to true to display a dashed rubber band line during dragging operations. 
		/// </summary>
		public new bool UseDashedLine
		{
			get { return base.UseDashedLine; }
			set { base.UseDashedLine = value; }
		}

		/// <summary>
		/// Set to true to return the inputted value in the dynamic input tooltip during dragging operations.
		/// </summary>
		public new bool UseDefaultValue
		{

			get { return base.UseDefaultValue; }
			set { base.UseDefaultValue = value; }
		}

		/// <summary>
		/// Sets the default angle. 
		/// </summary>
		/// <remarks>The default angle is the angle Teigha.NET returns if no points are picked in response to 
		/// the prompt.</remarks>
		public new double DefaultValue
		{
			set
			{
				throwIfReadOnly();

				DefaultValueWorker = value; 
			}
		}

		/// <summary>
		/// The default base point to use for prompts when UseBasePoint is true.
		/// </summary>
		public Point3d BasePoint
		{
			get { return m_basePoint; }
			set 
			{ 
				throwIfReadOnly();

				m_basePoint = value; 
			}
		}

		/// <summary>
		/// Set to true to base subsequent angles from the user-specified base point.
		/// </summary>
		public bool UseAngleBase
		{
			get { return m_useAngleBase; }
			set 
			{ 
				throwIfReadOnly();

				m_useAngleBase = value; }
		}

		/// <summary>
		/// Set to true to use the user-specified reference point as the initial rubber band point.
		/// </summary>
		public bool UseBasePoint
		{
			get { return m_useBasePoint; }
			set 
			{ 
				throwIfReadOnly();

				m_useBasePoint = value; 
			}
		}
	}
}
