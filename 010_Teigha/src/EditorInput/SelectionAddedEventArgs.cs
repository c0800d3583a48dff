/*
 * Describes a selection being extended by holding the whole selection and the set of objects just
 * added. It also records the indexes a handler asks to remove from that added set. Remove checks
 * each index against AddedObjects.Count and stores the valid ones as shorts in m_RemovedIndexes,
 * which code in the same assembly can read afterwards. Flags always reports SelectionFlags.Normal.
 */
using Teigha.GraphicsInterface;
using Teigha.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Teigha.Runtime;
using Teigha.Geometry;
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
  public sealed class SelectionAddedEventArgs : EventArgs, IDisposable
  {
    internal SelectionSet m_SelectionSet;

    internal SelectionSet m_AddedSelectionSet;

    /// <summary>
    /// Null until the first Remove call creates it. Remove does not check for repeats, so the same
    /// index can appear more than once.
    /// </summary>
    internal List<short> m_RemovedIndexes;

    internal SelectionAddedEventArgs(SelectionSet Selection, SelectionSet appended) {
      this.m_SelectionSet = Selection;
      this.m_AddedSelectionSet = appended;
    }

    /// <summary>
    /// Leaves both sets null, so AddedObjects and Selection return null. Remove then throws
    /// NullReferenceException when it reads Count.
    /// </summary>
    internal SelectionAddedEventArgs() {
      this.m_SelectionSet = (SelectionSet)null;
      this.m_AddedSelectionSet = (SelectionSet)null;
    }

    [HandleProcessCorruptedStateExceptions]
    unsafe private void finalize() {
    }

    public SelectionSet AddedObjects {
      get {
        return this.m_AddedSelectionSet;
      }
    }

    public SelectionSet Selection {
      get {
        return this.m_SelectionSet;
      }
    }

    public SelectionFlags Flags {
      get {
        return SelectionFlags.Normal;
      }
    }

    public void Add(SelectedObject value) {
    }

    public void AddSubEntity(SelectedSubObject value) {
    }

    /// <summary>
    /// Example: with three added objects, Remove(2) records 2, while Remove(3) or Remove(-1)
    /// returns without recording anything. The list is created before the range check, so it exists
    /// after any call.
    /// </summary>
    public void Remove(int index) {
      if (this.m_RemovedIndexes == null)
        this.m_RemovedIndexes = new List<short>();
      if (index < 0 || index >= this.m_AddedSelectionSet.Count)
        return;
      // The conversion to short is unchecked by default, so an index above 32767 would be stored
      // as a negative value; for example, 40000 becomes -25536.
      this.m_RemovedIndexes.Add((short)index);
    }

    public void RemoveSubEntity(int entityIndex, int subEntityIndex) {
    }

    public void Highlight(int subSelectionIndex, FullSubentityPath path) {
    }

    /// <summary>
    /// finalize runs only when the argument is true.
    /// </summary>
    protected void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0) {
      if (A_0)
        this.finalize();
    }

    public void Dispose() {
      this.Dispose(true);
      GC.SuppressFinalize((object)this);
    }
  }
}
