using Teigha.Geometry;

namespace Teigha.EditorInput
{
  /// <summary>
  /// Class providing distance option for prompt
  /// </summary>
  public sealed class PromptDistanceOptions : PromptNumericalOptions
  {
    private Point3d m_basePoint;
    private bool m_useBasePoint;

    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="promptString"></param>
    /// <param name="initGetFlags"></param>
    /// <param name="pKeywords"></param>
    /// <param name="defVal"></param>
    /// <param name="basePoint"></param>
    unsafe internal PromptDistanceOptions(
      char* promptString,
      int initGetFlags,
      char* pKeywords,
      object defVal,
      Point3d basePoint)
      : base(promptString, initGetFlags, pKeywords, defVal)
    {
      // UseBasePoint is left false even when a base point is supplied.
      m_basePoint = basePoint;
    }

    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="promptString"></param>
    /// <param name="initGetFlags"></param>
    /// <param name="pKeywords"></param>
    /// <param name="basePoint"></param>
    unsafe internal PromptDistanceOptions(
      char* promptString,
      int initGetFlags,
      char* pKeywords,
      Point3d basePoint)
      : base(promptString, initGetFlags, pKeywords)
    {
      m_basePoint = basePoint;
    }

    /// <summary>
    /// Base point header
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

    /// <summary>
    /// DefaultValue header
    /// </summary>
    public double DefaultValue
    {
      // Write-only: reading a distance default here is not possible.
      set
      {
        throwIfReadOnly();
        // The read-only check is repeated here, since DefaultValueWorker checks it too.
        DefaultValueWorker = value;
      }
    }

    /// <summary>
    /// UseBasePoint header
    /// </summary>
    public bool UseBasePoint
    {
      get
      {
        return m_useBasePoint;
      }
      // Only stores the switch; BasePoint keeps its value whether or not it is used.
      set
      {
        throwIfReadOnly();
        m_useBasePoint = value;
      }
    }

    /// <summary>
    /// Only 2d flag header
    /// </summary>
    public bool Only2d
    {
      get
      {
        return base.Only2d;
      }
      set
      {
        // Goes to the base setter, which keeps nothing, so reading it back always gives true.
        base.Only2d = value;
      }
    }

    /// <summary>
    /// Dashed line flag header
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
