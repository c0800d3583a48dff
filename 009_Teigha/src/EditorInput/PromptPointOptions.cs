/*
 * Point-prompt options that add a UseBasePoint flag to the corner options; both constructors are
 * internal and take native strings.
 */
using Teigha.Geometry;

namespace Teigha.EditorInput
{
  /// <summary>
  /// Point options class
  /// </summary>
  public class PromptPointOptions : PromptCornerOptions
   {
    private bool m_useBasePoint;

    unsafe internal PromptPointOptions(char* promptString, int initGetFlags,
      char* pKeywords, object defVal, Point3d basePoint) : base(
        promptString, initGetFlags, pKeywords, defVal, basePoint)
     {
      // A non-null default value turns the flag on, and a null one leaves it off.
      m_useBasePoint = defVal != null;
    }

    unsafe internal PromptPointOptions(char* promptString, int initGetFlags,
      char* pKeywords, Point3d basePoint) : base(
        promptString, initGetFlags, pKeywords, basePoint)
    {
      m_useBasePoint = false;
    }


    /// <summary>
    /// UseBasePoint flag header
    /// </summary>
    public bool UseBasePoint
    {
      get
      {
        return m_useBasePoint;
      }
      set
      {
        // Throws InvalidOperationException when the instance is read-only.
        throwIfReadOnly();
        m_useBasePoint = value;
      }
    }
  }

   
}
