/*
 * Holds one selection result: the object id, how it was picked, a graphics system marker stored as
 * IntPtr, an optional subentity array and optional SelectionDetails. The two marker constructors
 * leave the subentity array null. The subentity constructor fixes the method to SubEntity and the
 * marker to zero. No constructor sets the details; SetOptinalDetails fills them in afterwards, and
 * ToString nests each subentity's own text inside the object's text.
 */
namespace Teigha.EditorInput
{
using System;
using Teigha.DatabaseServices;

using System.Text;
/// <summary>
/// This class represents a single object with its subentity paths.
/// </summary>
public class SelectedObject
{
  public SelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker)
  {
    m_id = id;
    m_method = method;
    m_gsMarker = gsMarker;
  }
  public SelectedObject(ObjectId id, SelectionMethod method, int gsMarker)
  {
    m_id = id;
    m_method = method;
    // The int marker is widened to IntPtr, so GraphicsSystemMarker gives the same int back.
    m_gsMarker = new IntPtr(gsMarker);
  }
  public SelectedObject(ObjectId id, SelectedSubObject[] subSelections)
  {
    m_id = id;
    m_method = SelectionMethod.SubEntity;
    m_subentities = subSelections;
    m_gsMarker = System.IntPtr.Zero;
  }
  public SelectedSubObject[] GetSubentities()
  {
    // Returns the stored array itself rather than a copy, and null for objects built with a marker
    // constructor.
    return m_subentities;
  }
  public string ToString(IFormatProvider provider)
  {
    object[] args = new object[] { m_id, m_method, m_gsMarker, m_details };
    StringBuilder stringBuilder = new StringBuilder();
    // Example with null details and no subentities: id, method and marker 5 produce
    // ((id),method,5, and the parenthesis appended below completes ((id),method,5,). Each
    // subentity adds a comma and its own text before that final parenthesis.
    stringBuilder.Append(string.Format(provider, "(({0}),{1},{2},{3}", args));
    if (m_subentities != null)
    {
      SelectedSubObject[] subentities = m_subentities;
      int i = 0;
      while (i < subentities.Length)
      {
        SelectedSubObject selectedSubObject = subentities[i];
        stringBuilder.Append(",");
        stringBuilder.Append(selectedSubObject.ToString(provider));
        i++;
      }
    }
    stringBuilder.Append(")");
    return stringBuilder.ToString();
  }
  public override string ToString()
  {
    return this.ToString(null);
  }
  public int GraphicsSystemMarker
  {
    get
    {
      // The explicit IntPtr-to-int conversion throws OverflowException in a 64-bit process when
      // the stored marker lies outside the int range; GraphicsSystemMarkerPtr returns it
      // unconverted.
      return ((int)m_gsMarker);
    }
  }
  public IntPtr GraphicsSystemMarkerPtr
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
  /// <summary>
  /// The constructors leave m_details null, and this internal setter supplies it afterwards.
  /// </summary>
  internal void SetOptinalDetails(SelectionDetails details)
  {
    m_details = details;
  }
  internal SelectionMethod m_method;
  internal ObjectId m_id;
  internal SelectedSubObject[] m_subentities;
  internal SelectionDetails m_details;
  internal IntPtr m_gsMarker;
}

}
