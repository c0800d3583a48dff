namespace Teigha.EditorInput
{
using System;
using Teigha.DatabaseServices;

/// <summary>
/// To be used in making up selection criteria in selection methods on the editor.
/// </summary>
public sealed class SelectionFilter
{
  private TypedValue[] m_value;

  /// <summary>
/// Constructs a SelectionFilter from the specified argument.
/// </summary>
/// <param name="value">The filter array.</param>
public SelectionFilter(TypedValue[] value)
  {
    m_value = value;
  }
  /// <summary>
  /// Takes ownership of the native result buffer via the auto-delete flag and copies its contents
  /// into a managed array.
  /// </summary>
  internal unsafe SelectionFilter(OdResBuf* filter)
  {
    Teigha.DatabaseServices.ResultBuffer buf;
    buf = Teigha.DatabaseServices.ResultBuffer.Create(new IntPtr(filter), true);
    m_value = buf.AsArray();
  }
  /// <summary>
  /// Returns an array of TypedValue objects which is used as a filter criteria for selection set creation.
  /// </summary>
  /// <returns> Filter array.</returns>
  public TypedValue[] GetFilter()
  {
    return m_value;
  }
}

}
