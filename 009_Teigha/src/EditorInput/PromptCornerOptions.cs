using Teigha.Geometry;

namespace Teigha.EditorInput
{
  /// <summary>
  /// Corner options class
  /// </summary>
	public class PromptCornerOptions : PromptEditorOptions
	{
		private Point3d m_basePoint;
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="messageAndKeywords"></param>
    /// <param name="globalKeywords"></param>
    /// <param name="basePoint"></param>
		public PromptCornerOptions(string messageAndKeywords, string globalKeywords, Point3d basePoint)
			: base(messageAndKeywords, globalKeywords)
		{
			// The base point is stored without any check; any Point3d is accepted.
			m_basePoint = basePoint;
		}
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="message"></param>
    /// <param name="basePoint"></param>
		public PromptCornerOptions(string message, Point3d basePoint)
			: base(message)
		{
			m_basePoint = basePoint;
		}

    /// <summary>
    /// AllowArbitraryInput header
    /// </summary>
		public bool AllowArbitraryInput
		{
			get
			{
				return base.AllowArbitraryInput;
			}
			set
			{
				base.AllowArbitraryInput = value;
			}
		}

    /// <summary>
    /// AllowNone header
    /// </summary>
    public bool AllowNone
		{
			get
			{
				return base.AllowNone;
			}
			set
			{
				base.AllowNone = value;
			}
		}

    /// <summary>
    /// BasePoint header
    /// </summary>
    public Point3d BasePoint
		{
			get
			{
				return m_basePoint;
			}
			set
			{
				// Throws on read-only options, as the other setters do.
				throwIfReadOnly();
				m_basePoint = value;
			}
		}

    /// <summary>
    /// LimitsChecked flag header
    /// </summary>
    public bool LimitsChecked
		{
			get
			{
				return base.LimitsChecked;
			}
			set
			{
				// The base ignores this value, so LimitsChecked always reads true.
				base.LimitsChecked = value;
			}
		}

    /// <summary>
    /// UseDashedLine flag header
    /// </summary>
    public bool UseDashedLine
		{
			get
			{
				return base.UseDashedLine;
			}
			set
			{
				base.UseDashedLine = value;
			}
		}
	}
}
