/*
 * Holds an opaque native pointer as a HandleRef, with no members to read, copy or free the data
 * behind it.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdBinaryData_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdBinaryData_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdBinaryData_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdBinaryData_t obj) {
    // A null wrapper yields a zero pointer, so null can be handed straight through to native
    // calls.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
