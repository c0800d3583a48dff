/*
 * Carries a raw native byte pointer in a HandleRef, with no way to read or free the bytes it
 * points to.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_unsigned_char {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_unsigned_char(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_unsigned_char() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_unsigned_char obj) {
    // Null turns into a zero-pointer HandleRef with no wrapper attached.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
