/*
 * Keeps a native pointer-to-pointer value opaque in a HandleRef that only code in this assembly
 * can read back for native calls.
 */
using System;
using System.Runtime.InteropServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Colors;

namespace PCAD_DOT_NET {
public class SWIGTYPE_p_p_QWidget {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_QWidget(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_QWidget() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Passing null yields a zero pointer with no owning object.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_p_QWidget obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
