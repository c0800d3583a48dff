/*
 * Opaque managed holder for a native pointer, kept in a HandleRef and reachable only through
 * getCPtr.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_OdDgCurveElement3d {
  private HandleRef swigCPtr;

  /// <summary>
  /// Tying the pointer to this wrapper stops it from being collected while a native call uses the
  /// handle.
  /// </summary>
  internal SWIGTYPE_p_p_OdDgCurveElement3d(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_OdDgCurveElement3d() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_OdDgCurveElement3d obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
}
