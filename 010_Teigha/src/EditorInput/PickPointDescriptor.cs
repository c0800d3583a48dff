/*
 * Value describing one pick: its kind, a point on the pick line and the line's direction. Equality
 * compares the kind exactly and the direction and point with a tolerance. The == and != operators
 * pass Tolerance.Global, while Equals and the one-argument IsEqualTo use the Vector3d and Point3d
 * comparison without a tolerance argument.
 */
using System;
using System.Runtime.InteropServices;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
  public struct PickPointDescriptor
  {
    internal Point3d m_PointOnLine;
    internal Vector3d m_Direction;
    internal PickPointKind m_PickKind;

    public PickPointDescriptor(PickPointKind kind, Point3d pointOnLine, Vector3d direction)
    {
      this.m_PickKind = kind;
      this.m_PointOnLine = pointOnLine;
      this.m_Direction = direction;
    }

    public Vector3d Direction
    {
      get
      {
        return this.m_Direction;
      }
    }

    public Point3d PointOnLine
    {
      get
      {
        return this.m_PointOnLine;
      }
    }

    public PickPointKind Kind
    {
      get
      {
        return this.m_PickKind;
      }
    }

    /// <summary>
    /// The output has the form "(kind,point,direction)".
    /// </summary>
    public override string ToString()
    {
      return this.ToString((IFormatProvider) null);
    }

    public string ToString(IFormatProvider provider)
    {
      object[] objArray = new object[3]
      {
        (object) this.m_PickKind,
        (object) this.m_PointOnLine,
        (object) this.m_Direction
      };
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      // Each of the three parts is formatted with the given provider, so a null provider means
      // current-culture formatting.
      stringBuilder.Append(string.Format(provider, "({0},{1},{2})", objArray));
      return stringBuilder.ToString();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool Equals(object obj)
    {
      // Unboxing throws InvalidCastException for any other type and NullReferenceException for
      // null.
      return this.IsEqualTo((PickPointDescriptor) obj);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsEqualTo(PickPointDescriptor a, Tolerance tolerance)
    {
      int num1;
      // The direction and point are compared only when the kinds match; a kind mismatch gives
      // false at once.
      if (this.m_PickKind == a.m_PickKind && this.m_Direction.IsEqualTo(a.m_Direction, tolerance))
        num1 = this.m_PointOnLine.IsEqualTo(a.m_PointOnLine, tolerance) ? 1 : 0;
      else
        num1 = 0;
      return num1 != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsEqualTo(PickPointDescriptor a)
    {
      int num1;
      if (this.m_PickKind == a.m_PickKind && this.m_Direction.IsEqualTo(a.m_Direction))
        num1 = this.m_PointOnLine.IsEqualTo(a.m_PointOnLine) ? 1 : 0;
      else
        num1 = 0;
      return num1 != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool operator !=(PickPointDescriptor a, PickPointDescriptor b)
    {
      return !a.IsEqualTo(b, Tolerance.Global);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool operator ==(PickPointDescriptor a, PickPointDescriptor b)
    {
      return a.IsEqualTo(b, Tolerance.Global);
    }

    public override int GetHashCode()
    {
      // A constant hash stays consistent with the tolerance-based equality, because descriptors
      // that compare equal can still differ slightly in their coordinates.
      return 0;
    }
  }
}
