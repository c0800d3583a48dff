/*
 * Carries the container object ids and the transform matrix attached to a selection; its
 * constructor is internal, so it can only be built inside this assembly. ToString renders the
 * matrix followed by each container id in its own parentheses.
 */
namespace Teigha.EditorInput
{
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;

using System.Text;

public class SelectionDetails
{
  internal SelectionDetails(ObjectId[] containers, Matrix3d mat)
  {
    m_containers = containers;
    m_mat = mat;
  }
  public ObjectId[] GetContainers()
  {
    return m_containers;
  }
  public string ToString(IFormatProvider provider)
  {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append("(");
    // Example: matrix text M and containers a and b give (M(a)(b)); the provider reaches only the
    // matrix, because each ObjectId uses its parameterless ToString. A null container array makes
    // the Length read below throw NullReferenceException.
    stringBuilder.Append(m_mat.ToString(provider));
    ObjectId[] containers = m_containers;
    int i = 0;
    while (i < containers.Length)
    {
      ObjectId objectId = containers[i];
      stringBuilder.Append("(");
      stringBuilder.Append(objectId.ToString());
      stringBuilder.Append(")");
      i++;
    }
    stringBuilder.Append(")");
    return stringBuilder.ToString();
  }
  public override string ToString()
  {
    return this.ToString(null);
  }

  public Matrix3d Transform
  {
    get
    {
      return m_mat;
    }
  }
  private Matrix3d m_mat;
  private ObjectId[] m_containers;
}

}
