/*
 * Selected-object types for crossing or window, pick-point and fence selections, plus a
 * class-filter record and an enumerator over a selection set. The selected objects keep
 * PickPointDescriptor values and format them in parentheses after the base object's text.
 * toPointArray decodes native vertex records of 56 bytes each into such descriptors. Crossing or
 * window objects start with no pick points and receive them later through SetPickPoints.
 */
using Teigha.DatabaseServices;
using Teigha.EditorServices;
using Teigha.Geometry;
using Teigha.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Teigha.EditorInput
{
  using Teigha.GraphicsSystem;

  public sealed class CrossingOrWindowSelectedObject : SelectedObject
  {
    /// <summary>
    /// Null until SetPickPoints runs. GetPickPoints returns this array itself, so a caller that
    /// changes an element changes this object.
    /// </summary>
    internal PickPointDescriptor[] m_PickPoints;

    public CrossingOrWindowSelectedObject(ObjectId id, SelectionMethod method, int gsMarker)
      : base(id, method, gsMarker)
    {
      this.m_PickPoints = (PickPointDescriptor[]) null;
    }

    public CrossingOrWindowSelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker)
      : base(id, method, gsMarker)
    {
      this.m_PickPoints = (PickPointDescriptor[]) null;
    }

    public PickPointDescriptor[] GetPickPoints()
    {
      return this.m_PickPoints;
    }

    public sealed override string ToString()
    {
      return this.ToString((IFormatProvider) null);
    }

    /// <summary>
    /// With base text "X" and no pick points the result is "(X)"; with two it is
    /// "(X,(k,p,d),(k,p,d))". The base text itself is formatted without the provider.
    /// </summary>
    public string ToString(IFormatProvider provider)
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(string.Format(provider, "({0}", (object) base.ToString()));
      if (this.m_PickPoints != null)
      {
        foreach (PickPointDescriptor pickPoint in this.m_PickPoints)
        {
          stringBuilder.Append(",");
          stringBuilder.Append(pickPoint.ToString(provider));
        }
      }
      stringBuilder.Append(")");
      return stringBuilder.ToString();
    }

    internal void SetPickPoints(PickPointDescriptor[] value)
    {
      this.m_PickPoints = value;
    }
  }

  public sealed class CrossingOrWindowSelectedSubObject : SelectedSubObject
  {
    internal object pImpl;

    /// <summary>
    /// Under the default unchecked context the long marker keeps only its low 32 bits.
    /// </summary>
    public CrossingOrWindowSelectedSubObject(FullSubentityPath path, SelectionMethod method, long gsMarker)
      : base(path, method, (int) gsMarker)
    {
    }

    public PickPointDescriptor[] GetPickPoints()
    {
      return null;
    }

    public sealed override string ToString()
    {
      return null;
    }

    public string ToString(IFormatProvider provider)
    {
      return null;
    }

    protected void SetPickPoints(PickPointDescriptor[] value)
    {
    }
  }

  public sealed class PickPointSelectedObject : SelectedObject
  {
    /// <summary>
    /// Stored by value, so later changes to the caller's descriptor do not affect this object.
    /// </summary>
    internal PickPointDescriptor m_PickPointDescriptor;

    /// <summary>
    /// Under the default unchecked context the long marker keeps only its low 32 bits.
    /// </summary>
    public PickPointSelectedObject(ObjectId id, SelectionMethod method, long gsMarker, PickPointDescriptor descriptor)
      : base(id, method, (int) gsMarker)
    {
      this.m_PickPointDescriptor = descriptor;
    }

    /// <summary>
    /// Converting IntPtr to int throws OverflowException on a 64-bit process when the value does
    /// not fit in 32 bits.
    /// </summary>
    public PickPointSelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker, PickPointDescriptor descriptor)
      : base(id, method, (int) gsMarker)
    {
      this.m_PickPointDescriptor = descriptor;
    }

    public PickPointDescriptor PickPoint
    {
      get
      {
        return this.m_PickPointDescriptor;
      }
    }

    public sealed override string ToString()
    {
      return this.ToString((IFormatProvider) null);
    }

    public string ToString(IFormatProvider provider)
    {
      object[] objArray = new object[2]
      {
        (object) base.ToString(provider),
        (object) this.m_PickPointDescriptor.ToString(provider)
      };
      return string.Format(provider, "({0},{1})", objArray);
    }
  }

  public class FenceSelectedObject : SelectedObject
  {
    /// <summary>
    /// Stored as given, with no copy and no null check.
    /// </summary>
    private PickPointDescriptor[] m_FencePts;

    public FenceSelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker, PickPointDescriptor[] pickPoints)
       : base(id, method, gsMarker)
    {
      this.m_FencePts = pickPoints;
    }

    public FenceSelectedObject(ObjectId id, SelectionMethod method, int gsMarker, PickPointDescriptor[] pickPoints)
      : base(id, method, gsMarker)
    {
      this.m_FencePts = pickPoints;
    }

    public PickPointDescriptor[] GetIntersectionPoints()
    {
      return this.m_FencePts;
    }

    public string ToString(IFormatProvider provider)
    {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append("(");
      stringBuilder.Append(base.ToString());
      // Unlike the crossing or window variant there is no null check, so a null array makes this
      // throw NullReferenceException.
      foreach (PickPointDescriptor fencePt in this.m_FencePts)
      {
        stringBuilder.Append(",");
        stringBuilder.Append(fencePt.ToString(provider));
      }
      stringBuilder.Append(")");
      return stringBuilder.ToString();
    }

    public override string ToString()
    {
      return this.ToString((IFormatProvider) null);
    }
  }

  /// <summary>
  /// Pairs an RXClass with a flag that says whether only that exact class matches.
  /// </summary>
  internal class AllowedClass
  {
    public RXClass ClassToMatch;
    public bool ExactMatch;

    public AllowedClass(RXClass classToMatch, [MarshalAs(UnmanagedType.U1)] bool exactMatch)
    {
      this.ClassToMatch = classToMatch;
      this.ExactMatch = exactMatch;
    }
  }

  internal partial class SelectedObjectEnumerator :  IEnumerator, IDisposable
  {
    private SelectionSetDelayMarshalled m_pSSet;
    /// <summary>
    /// -1 means positioned before the first element; Reset returns to that position.
    /// </summary>
    private int m_iCurIndex;

    public SelectedObjectEnumerator(SelectionSetDelayMarshalled pSSet)
    {
      this.m_pSSet = pSSet;
      this.m_iCurIndex = -1;
    }
    
    /// <summary>
    /// Each record is 56 bytes: an int kind at offset 0, point X, Y, Z doubles at 8, 16 and 24, and
    /// direction X, Y, Z doubles at 32, 40 and 48. Record 2 therefore starts at byte 112, and its
    /// point X is at byte 120. A count of 0 gives an empty array.
    /// </summary>
    public static unsafe PickPointDescriptor[] toPointArray(uint nCount, CFxSelectionData.CFxVertexData* pData)
    {
      PickPointDescriptor[] pickPointDescriptorArray = new PickPointDescriptor[(int) nCount];
      byte* vertexData = (byte*) pData;
      for (uint data = 0; data < nCount; ++data)
      {
        // The reads go through a byte pointer, so the offsets are byte offsets and bytes 4 to 7 of
        // each record are not read.
        var point = new Point3d(*(double*)(vertexData + 8), *(double*)(vertexData + 16), *(double*)(vertexData + 24));
        var vector = new Vector3d(*(double*)(vertexData + 32), *(double*)(vertexData + 40), *(double*)(vertexData + 48));
        pickPointDescriptorArray[data] = new PickPointDescriptor((PickPointKind) (*(int*)vertexData), point, vector);
        // Advancing by the fixed stride keeps each read aligned with the start of the next record.
        vertexData += 56;
      }
      return pickPointDescriptorArray;
    }
    
    public virtual void Reset()
    {
      this.m_iCurIndex = -1;
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
	    // An explicit Dispose runs OnDispose; a finalizer call runs OnFinalize instead.
	    if (disposing)
		    OnDispose();
	    else
		    OnFinalize();
    }

    public void Dispose()
    {
	    Dispose(true);
	    GC.SuppressFinalize(this);
    }
  }
}
