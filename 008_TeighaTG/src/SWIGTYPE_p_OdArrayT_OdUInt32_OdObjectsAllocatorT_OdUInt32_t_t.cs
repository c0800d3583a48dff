/*
 * Carries an opaque native pointer in a HandleRef, with getCPtr returning a zero pointer for a
 * null wrapper; nothing is freed here.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdUInt32_OdObjectsAllocatorT_OdUInt32_t_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdUInt32_OdObjectsAllocatorT_OdUInt32_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdUInt32_OdObjectsAllocatorT_OdUInt32_t_t() {
    // The protected constructor starts with a zero pointer and no owning wrapper.
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdUInt32_OdObjectsAllocatorT_OdUInt32_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
