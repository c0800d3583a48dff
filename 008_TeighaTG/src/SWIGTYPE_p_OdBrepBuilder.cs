/*
 * Holds an opaque native pointer in a HandleRef for passing to native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdBrepBuilder {
  private HandleRef swigCPtr;

  /// <summary>
  /// Passing this as the owner keeps the wrapper alive during native calls, and futureUse is
  /// ignored.
  /// </summary>
  internal SWIGTYPE_p_OdBrepBuilder(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdBrepBuilder() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdBrepBuilder obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
