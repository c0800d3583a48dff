/*
 * Holds a native pointer in a HandleRef so it can be passed back to native calls without being
 * read.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdUInt8 {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdUInt8(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdUInt8() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdUInt8 obj) {
    // A null wrapper gives a zero-pointer handle.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
