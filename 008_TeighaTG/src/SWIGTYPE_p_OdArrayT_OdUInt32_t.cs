/*
 * Holds an opaque native pointer to an array of unsigned 32-bit values, so it can pass between
 * native calls; it neither reads nor frees that memory.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdUInt32_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdUInt32_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdUInt32_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdUInt32_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
