/*
 * Holds an opaque native pointer in a HandleRef and exposes it only within this assembly, for
 * passing back to native calls.
 */
using System;
using System.Runtime.InteropServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Colors;

namespace PCAD_DOT_NET {
public class SWIGTYPE_p_QToolBar {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_QToolBar(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_QToolBar() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper maps to a zero pointer instead of throwing.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_QToolBar obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
