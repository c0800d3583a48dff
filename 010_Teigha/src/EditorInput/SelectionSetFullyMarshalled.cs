/*
 * Implements a selection set held entirely in a managed array of SelectedObject. Count, the
 * indexer and enumeration all read that array directly. GetObjectIds builds a new array of each
 * object's m_id, in array order.
 */
using Teigha.DatabaseServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using Teigha.Runtime;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.DatabaseServices.TransactionManager;
using Teigha.Colors;
using Teigha.ApplicationServices;
using FLT = System.Single;
using WORD = System.UInt16;
using DWORD = System.UInt32;
using UINT = System.UInt32;
using INT32 = System.Int32;
using UINT32 = System.UInt32;
using LONG = System.Int32;
using INT64 = System.Int64;
using BYTE = System.Byte;
using DWORDLONG = System.UInt64;
using HANDLE = System.IntPtr;
using Gs;

namespace Teigha.EditorInput
{
  sealed class SelectionSetFullyMarshalled : SelectionSet
  {
    private SelectedObject[] m_imp;

    public sealed override IEnumerator GetEnumerator() {
      return ((IEnumerable)this.m_imp).GetEnumerator();
    }

    /// <summary>
    /// Allocates Count slots up front and fills them in enumeration order. That order matches array
    /// order because GetEnumerator returns the array's own enumerator, and an empty set yields an
    /// empty array.
    /// </summary>
    public sealed override ObjectId[] GetObjectIds() {
      ObjectId[] objectIdArray = new ObjectId[this.Count];
      int num = 0;
      IEnumerator enumerator = this.GetEnumerator();
      try {
        while (enumerator.MoveNext())
          objectIdArray[num++] = ((SelectedObject)enumerator.Current).m_id;
      }
      finally {
        if (enumerator is IDisposable)
          ((IDisposable)enumerator).Dispose();
      }
      return objectIdArray;
    }

    public sealed override int Count {
      get {
        return this.m_imp.Length;
      }
    }

    public sealed override SelectedObject this[int index] {
      get {
        // Reads the array directly, so any index outside 0 to Count-1 throws
        // IndexOutOfRangeException from the array access.
        return this.m_imp[index];
      }
    }
  }
}
