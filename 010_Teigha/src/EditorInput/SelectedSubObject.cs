/*
 * Holds one selected subentity: its full path, pick method, int graphics system marker and
 * optional details, with ToString producing a four-part tuple. SelectedObject.ToString appends
 * this text after a comma for each entry of its subentity array.
 */
namespace Teigha.EditorInput
{
using System;
using Teigha.DatabaseServices;

/// <summary>
/// This class represents a single object with its subentity paths.
/// </summary>
public class SelectedSubObject
{
  public SelectedSubObject(FullSubentityPath path, SelectionMethod method, int gsMarker)
  {
    m_path = path;
    m_method = method;
    m_gsMarker = gsMarker;
  }
  public string ToString(IFormatProvider provider)
  {
    object[] args = new object[]
      {
        m_path,
        m_method,
        m_gsMarker,
        m_details
      };
    // Example: path P, method M and marker 7 with null details give (P,M,7,), because
    // string.Format writes a null argument as an empty string.
    return string.Format(provider, "({0},{1},{2},{3})", args);
  }
  public override string ToString()
  {
    return this.ToString(null);
  }

  public System.ValueType FullSubentityPath
  {
    get
    {
      // The path is exposed typed as System.ValueType, so callers must cast it back to
      // FullSubentityPath to use its members.
      return (System.ValueType)m_path;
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

  private FullSubentityPath m_path;
  private SelectionMethod m_method;
  private int m_gsMarker;
  private SelectionDetails m_details;
}

}
