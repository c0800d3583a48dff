/*
 * Wraps two native pointers, an input point and a monitor result, and exposes read-only views of
 * the input point. Each property calls a Module1 function on the pointer every time it is read,
 * and nothing is cached. Nothing in this class frees the pointers, so the native objects must stay
 * alive while the context is in use. Disposal follows the usual pattern: Dispose() calls
 * Dispose(true) and then suppresses finalization.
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
  public sealed class InputPointContext : IDisposable
  {
    /// <summary>
    /// The native input point that every property below reads from. It is set once, by the
    /// constructor.
    /// </summary>
    internal unsafe CFxInputPoint* m_input;

    /// <summary>
    /// The native monitor result that is stored alongside the input point. It is set once, by the
    /// constructor.
    /// </summary>
    internal unsafe CFxInputPointMonitorResult* m_result;

    internal unsafe InputPointContext(CFxInputPoint* input, CFxInputPointMonitorResult* result) {
      this.m_input = input;
      this.m_result = result;
    }

    public unsafe string ToolTipText {
      get {
        // Module1.gnq returns a native character pointer from the input point, and Module1.glz is
        // applied to it before the string constructor reads up to the null terminator. Each read
        // therefore allocates a new string.
        return new string(Module1.glz(Module1.gnq(this.m_input)));
      }
    }

    public unsafe ObjectSnapMasks ObjectSnapOverrides {
      get {
        // The native value is cast straight to ObjectSnapMasks, so its bits must line up with the
        // enum's members.
        return (ObjectSnapMasks)Module1.gno(this.m_input);
      }
    }

    public unsafe ObjectSnapMasks ObjectSnapMask {
      get {
        return (ObjectSnapMasks)Module1.gnn(this.m_input);
      }
    }

    public unsafe PointHistoryBits History {
      get {
        Module1.gnh(this.m_input);
        return (PointHistoryBits)Module1.gnh(this.m_input);
      }
    }

    public unsafe bool PointComputed {
      // U1 marshals the result as a single byte across the native boundary.
      [return: MarshalAs(UnmanagedType.U1)]
      get {
        return Module1.gng(this.m_input);
      }
    }

    public ViewportDraw DrawContext {
      get {
        return null;
      }
    }

    public unsafe Document Document {
      get {
        // Document.Create receives the native pointer that Module1.gnf returns for this input
        // point. A new call is made on every read.
        return Document.Create(Module1.gnf(this.m_input));
      }
    }

    [HandleProcessCorruptedStateExceptions]
    unsafe private void finalize() {
    }

    public CustomObjectSnapMode[] GetCustomObjectSnapOverrides() {
      return (CustomObjectSnapMode[])null;
    }

    public FullSubentityPath[] GetKeyPointEntities() {
      return (FullSubentityPath[])null;
    }

    public Curve3d[] GetAlignmentPaths() {
      return (Curve3d[])null;
    }

    /// <summary>
    /// finalize runs only when the argument is true. A false argument does nothing.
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
