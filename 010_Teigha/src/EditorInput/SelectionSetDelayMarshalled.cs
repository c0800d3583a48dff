/*
 * Declares a selection set backed by a native selection set pointer, together with an array of
 * object ids and an auto-delete flag that starts as true. Enumeration goes through
 * SelectedObjectEnumerator. The indexer walks that enumerator from the beginning each time, so
 * looking up an item takes time linear in its index. Dispose(true) runs finalize, which calls
 * finalizeNative, and Dispose(false) calls finalizeNative directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Teigha.Runtime;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.DatabaseServices;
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
  partial class SelectionSetDelayMarshalled : SelectionSet, IDisposable
  {
    internal unsafe CFxSelectionSet* m_pImpl;

    internal ObjectId[] m_ids;

    /// <summary>
    /// Initialised to true for every new instance.
    /// </summary>
    internal bool m_bAutoDelete = true;

    unsafe private void finalize() {
      this.finalizeNative();
    }

    public sealed override IEnumerator GetEnumerator() {
      return new SelectedObjectEnumerator(this);
    }

    /// <summary>
    /// Counts items in num1 as it enumerates. For index 2, the first two MoveNext calls pass items
    /// 0 and 1, and the third returns item 2. A negative index, or an index past the last item,
    /// exhausts the enumerator and throws IndexOutOfRangeException.
    /// </summary>
    public sealed override SelectedObject this[int index] {
      get {
        int num1 = 0;
        IEnumerator enumerator = this.GetEnumerator();
        try {
          while (enumerator.MoveNext()) {
            int num2 = index;
            int num3 = num1;
            num1 = num3 + 1;
            int num4 = num3;
            if (num2 == num4)
              return (SelectedObject)enumerator.Current;
          }
        }
        finally {
          // Runs whether the item was found, the loop ended, or an exception escaped, so the
          // enumerator is always released.
          if (enumerator is IDisposable)
            ((IDisposable)enumerator).Dispose();
        }
        throw new IndexOutOfRangeException();
      }
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0) {
      // Both branches end in finalizeNative, the true branch by way of finalize.
      if (A_0)
        this.finalize();
      else
        this.finalizeNative();
    }

    public void Dispose() {
      this.Dispose(true);
      GC.SuppressFinalize((object)this);
    }
  }
}
