/*
 * Passes an InputPointContext to point-monitor handlers and is disposable. It only holds the
 * context it was given. Dispose calls Dispose(true) and then suppresses finalization, and it does
 * not dispose the held context.
 */
using System;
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
  public sealed class PointMonitorEventArgs : IDisposable
  {
    /// <summary>
    /// Supplied by the internal constructor and returned unchanged by Context. It holds whatever
    /// the caller passed, including null.
    /// </summary>
    private InputPointContext m_pContext;

    internal PointMonitorEventArgs(InputPointContext pContext) {
      this.m_pContext = pContext;
    }

    [HandleProcessCorruptedStateExceptions]
    unsafe private void finalize() {
    }

    public InputPointContext Context {
      get {
        return this.m_pContext;
      }
    }

    /// <summary>
    /// finalize runs only for a true argument.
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
