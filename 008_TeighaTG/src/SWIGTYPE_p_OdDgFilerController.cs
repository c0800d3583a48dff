/*
 * Wraps a raw native pointer in a HandleRef and offers no operations on it, so the pointer can be
 * carried between native calls as an opaque token.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdDgFilerController {
  private HandleRef swigCPtr;

  /// <summary>
  /// The bool argument is not used; the handle records this wrapper as the owner of cPtr.
  /// </summary>
  internal SWIGTYPE_p_OdDgFilerController(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdDgFilerController() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdDgFilerController obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
