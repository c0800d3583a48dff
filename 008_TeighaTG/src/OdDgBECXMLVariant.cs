/*
 * Wraps a native variant value that can hold one of many scalar or array kinds, and reaches it
 * from managed code only through P/Invoke calls in TG_DbPINVOKE. The static create*Value factories
 * each build a new native variant from one input and return a wrapper that owns it. The m_*
 * properties read or write one native field per access, with nothing cached on the managed side.
 * After every native call the code checks SWIGPendingException, so an error recorded by the native
 * layer is thrown as a managed exception right after that call. All members share the handle in
 * swigCPtr: Dispose or the finalizer deletes the native object only if this wrapper owns it, then
 * zeroes the handle.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class OdDgBECXMLVariant : global::System.IDisposable {
  /// <summary>
  /// Native pointer for this variant, wrapped in a HandleRef so that this wrapper stays reachable
  /// while a P/Invoke call uses the pointer. Dispose sets it to IntPtr.Zero, and any later property
  /// access then passes a null handle to native code.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper must delete the native object. Dispose clears it before deleting,
  /// so the delete runs at most once per wrapper.
  /// </summary>
  protected bool swigCMemOwn;
  private object locker = new object();

    /// <summary>
    /// Wraps an existing native pointer. Pass cMemoryOwn true only if no other wrapper or native
    /// owner will free the same pointer, because Dispose or the finalizer will delete it. Every
    /// factory in this class passes true, and every object-valued property getter passes false.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  public OdDgBECXMLVariant(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

    /// <summary>
    /// Gets the handle that is passed to native calls. A null wrapper gives a HandleRef with
    /// IntPtr.Zero, so native code receives a null pointer instead of the caller getting a
    /// NullReferenceException.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
  public static HandleRef getCPtr(OdDgBECXMLVariant obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only if Dispose was never called, because Dispose suppresses finalization. Passing false
  /// still frees an owned native variant.
  /// </summary>
  ~OdDgBECXMLVariant() {
    Dispose(false);
  }

  /// <summary>
  /// The order matters: the native object is freed first, and then the finalizer is suppressed so
  /// it cannot run Dispose a second time. Calling Dispose again is harmless, because the handle is
  /// already zero.
  /// </summary>
  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Both disposal paths end here. The disposing flag does not change what this method does; owned
  /// and non-owned wrappers differ only in whether the native delete runs.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle means the wrapper was already disposed or was made around a null pointer. In
      // either case there is nothing to release.
      if (swigCPtr.Handle != IntPtr.Zero) {
        // A non-owning wrapper, such as one returned by a property getter, skips the delete and
        // only drops its handle. This leaves the native data to its real owner.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TG_DbPINVOKE.delete_OdDgBECXMLVariant(swigCPtr);
        }
        // The handle is reset even when nothing was deleted. This makes the wrapper unusable for
        // further native calls and turns a repeated Dispose into a no-op.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Creates an empty native variant that this wrapper owns. If the native side records an error,
  /// the throw comes after the base constructor has already set ownership. The caller then gets no
  /// reference, and the finalizer is left to delete the native object.
  /// </summary>
  public OdDgBECXMLVariant() : this(TG_DbPINVOKE.new_OdDgBECXMLVariant(), true) {
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each factory below follows the same pattern: one native create call, then wrapping with
  /// ownership set to true, so the caller must dispose the result or leave it to the finalizer. If
  /// a pending native exception is thrown, the already-built wrapper is dropped unreturned and is
  /// freed only by finalization.
  /// </summary>
  public static OdDgBECXMLVariant createBoolValue(bool value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createBoolValue(value), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createByteValue(byte value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createByteValue(value), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createShortValue(short value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createShortValue(value), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createInt32Value(int value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createInt32Value(value), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createInt64Value(long value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createInt64Value(value), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createDoubleValue(double value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createDoubleValue(value), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createStringValue(string value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createStringValue(value), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Object-valued inputs are passed as their native handles through getCPtr. A null argument
  /// therefore reaches native code as a null pointer rather than failing in managed code.
  /// </summary>
  public static OdDgBECXMLVariant createPoint3dValue(Teigha.Core.OdGePoint3d value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createPoint3dValue(Teigha.Core.OdGePoint3d.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createDateTimeValue(Teigha.Core.OdTimeStamp value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createDateTimeValue(Teigha.Core.OdTimeStamp.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A null value reaches native code as IntPtr.Zero, because getCPtr(null).Handle is zero.
  /// </summary>
  public static OdDgBECXMLVariant createBinDataValue(Teigha.Core.OdBinaryData value) {
    // Unlike the other factories, this passes the raw IntPtr, not the HandleRef. The HandleRef is
    // what keeps the managed wrapper reachable for the length of the call. So value is kept alive
    // explicitly until the call returns, so its finalizer cannot free the native data mid-call.
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createBinDataValue(Teigha.Core.OdBinaryData.getCPtr(value).Handle), true);
    global::System.GC.KeepAlive(value);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The array factories hand over the array wrapper's handle. The managed array object stays owned
  /// by the caller, and disposing the returned variant does not dispose the array wrapper.
  /// </summary>
  public static OdDgBECXMLVariant createStringArrayValue(Teigha.Core.OdStringArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createStringArrayValue(Teigha.Core.OdStringArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createBoolArrayValue(Teigha.Core.OdBoolValuesArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createBoolArrayValue(Teigha.Core.OdBoolValuesArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createByteArrayValue(Teigha.Core.OdSignedCharArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createByteArrayValue(Teigha.Core.OdSignedCharArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createShortArrayValue(Teigha.Core.OdShortArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createShortArrayValue(Teigha.Core.OdShortArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The Int32 array kind takes an OdLongArray, just as m_varInt32Array returns one, so callers
  /// must build that type and not an int[].
  /// </summary>
  public static OdDgBECXMLVariant createInt32ArrayValue(Teigha.Core.OdLongArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createInt32ArrayValue(Teigha.Core.OdLongArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createInt64ArrayValue(Teigha.Core.OdInt64ValuesArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createInt64ArrayValue(Teigha.Core.OdInt64ValuesArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createDoubleArrayValue(Teigha.Core.OdDoubleValuesArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createDoubleArrayValue(Teigha.Core.OdDoubleValuesArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createPoint3dArrayValue(Teigha.Core.OdGePoint3dArraySt value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createPoint3dArrayValue(Teigha.Core.OdGePoint3dArraySt.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createDateTimeArrayValue(Teigha.Core.OdTimeStampArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createDateTimeArrayValue(Teigha.Core.OdTimeStampArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static OdDgBECXMLVariant createBinDataArrayValue(Teigha.Core.OdBinaryDataArray value) {
    OdDgBECXMLVariant ret = new OdDgBECXMLVariant(TG_DbPINVOKE.OdDgBECXMLVariant_createBinDataArrayValue(Teigha.Core.OdBinaryDataArray.getCPtr(value)), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads and writes the raw flag word natively. In managed code, setting any m_var* property does
  /// not update it, and setting it does not change any m_var* field, so keeping the two in
  /// agreement is up to the caller or the native side.
  /// </summary>
  public uint m_uFlags {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_uFlags_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      uint ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_uFlags_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The scalar properties from here through m_varDouble copy a value across on every get or set.
  /// Reading twice makes two native calls, and a value read earlier does not follow later native
  /// changes.
  /// </summary>
  public bool m_varBool {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varBool_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      bool ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_varBool_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public byte m_varByte {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varByte_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      byte ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_varByte_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public short m_varShort {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varShort_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      short ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_varShort_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public int m_varInt32 {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varInt32_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      int ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_varInt32_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public long m_varInt64 {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varInt64_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      long ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_varInt64_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public double m_varDouble {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varDouble_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      double ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_varDouble_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The string is marshalled by the P/Invoke layer on each access, so each get returns a new
  /// managed string.
  /// </summary>
  public string m_varString {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varString_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      string ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_varString_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Kept apart from m_varString as its own native field. Setting one does not change the other
  /// here.
  /// </summary>
  public uint m_varStringIndex {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varStringIndex_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      uint ret = TG_DbPINVOKE.OdDgBECXMLVariant_m_varStringIndex_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The getter returns null when the native pointer is zero. Otherwise it returns a non-owning
  /// wrapper, so disposing the result never frees native data, and the result holds no reference
  /// that keeps this variant alive. Keep the variant alive, and do not dispose it, while the result
  /// is in use.
  /// </summary>
  public Teigha.Core.OdBinaryData m_varBinaryData {
    set {
      // The setter passes the argument's handle, so a null value is sent as a null pointer. What
      // native code does with that pointer is not visible here.
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varBinaryData_set(swigCPtr, Teigha.Core.OdBinaryData.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varBinaryData_get(swigCPtr);
      Teigha.Core.OdBinaryData ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdBinaryData(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The point getter follows the same rule as m_varBinaryData: null on a zero pointer, otherwise a
  /// wrapper that does not own the pointer.
  /// </summary>
  public Teigha.Core.OdGePoint3d m_varPoint3d {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varPoint3d_set(swigCPtr, Teigha.Core.OdGePoint3d.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varPoint3d_get(swigCPtr);
      Teigha.Core.OdGePoint3d ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdGePoint3d(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Same non-owning getter and handle-passing setter as the other object-valued fields, here for
  /// the time stamp.
  /// </summary>
  public Teigha.Core.OdTimeStamp m_varDateTime {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varDateTime_set(swigCPtr, Teigha.Core.OdTimeStamp.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varDateTime_get(swigCPtr);
      Teigha.Core.OdTimeStamp ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdTimeStamp(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Each array property below returns a non-owning wrapper over the pointer the native getter
  /// hands back, or null for a zero pointer. Disposing that wrapper leaves the array in place, and
  /// its validity depends on this variant staying undisposed.
  /// </summary>
  public Teigha.Core.OdStringArray m_varStringArray {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varStringArray_set(swigCPtr, Teigha.Core.OdStringArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varStringArray_get(swigCPtr);
      Teigha.Core.OdStringArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdStringArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public Teigha.Core.OdBoolValuesArray m_varBoolArray {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varBoolArray_set(swigCPtr, Teigha.Core.OdBoolValuesArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varBoolArray_get(swigCPtr);
      Teigha.Core.OdBoolValuesArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdBoolValuesArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public Teigha.Core.OdSignedCharArray m_varByteArray {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varByteArray_set(swigCPtr, Teigha.Core.OdSignedCharArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varByteArray_get(swigCPtr);
      Teigha.Core.OdSignedCharArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdSignedCharArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public Teigha.Core.OdShortArray m_varShortArray {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varShortArray_set(swigCPtr, Teigha.Core.OdShortArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varShortArray_get(swigCPtr);
      Teigha.Core.OdShortArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdShortArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The Int32 array is typed as OdLongArray, the same type createInt32ArrayValue accepts.
  /// </summary>
  public Teigha.Core.OdLongArray m_varInt32Array {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varInt32Array_set(swigCPtr, Teigha.Core.OdLongArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varInt32Array_get(swigCPtr);
      Teigha.Core.OdLongArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdLongArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public Teigha.Core.OdInt64ValuesArray m_varInt64Array {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varInt64Array_set(swigCPtr, Teigha.Core.OdInt64ValuesArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varInt64Array_get(swigCPtr);
      Teigha.Core.OdInt64ValuesArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdInt64ValuesArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public Teigha.Core.OdDoubleValuesArray m_varDoubleArray {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varDoubleArray_set(swigCPtr, Teigha.Core.OdDoubleValuesArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varDoubleArray_get(swigCPtr);
      Teigha.Core.OdDoubleValuesArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdDoubleValuesArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The date-time array property follows the same non-owning getter and handle-passing setter
  /// pattern as the other array fields.
  /// </summary>
  public Teigha.Core.OdTimeStampArray m_varDateTimeArray {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varDateTimeArray_set(swigCPtr, Teigha.Core.OdTimeStampArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varDateTimeArray_get(swigCPtr);
      Teigha.Core.OdTimeStampArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdTimeStampArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public Teigha.Core.OdGePoint3dArraySt m_varPoint3dArray {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varPoint3dArray_set(swigCPtr, Teigha.Core.OdGePoint3dArraySt.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varPoint3dArray_get(swigCPtr);
      Teigha.Core.OdGePoint3dArraySt ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdGePoint3dArraySt(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// The last of the object-valued fields. It works exactly like the other array properties: a null
  /// pointer comes back as null, and a non-null one comes back as a wrapper that does not own it.
  /// </summary>
  public Teigha.Core.OdBinaryDataArray m_varBinaryDataArray {
    set {
      TG_DbPINVOKE.OdDgBECXMLVariant_m_varBinaryDataArray_set(swigCPtr, Teigha.Core.OdBinaryDataArray.getCPtr(value));
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      global::System.IntPtr cPtr = TG_DbPINVOKE.OdDgBECXMLVariant_m_varBinaryDataArray_get(swigCPtr);
      Teigha.Core.OdBinaryDataArray ret = (cPtr == global::System.IntPtr.Zero) ? null : new Teigha.Core.OdBinaryDataArray(cPtr, false);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  /// <summary>
  /// Bit values for the variant kinds. Every member is a distinct power of two, so members can be
  /// OR-ed together and tested with a bitwise AND after casting to uint. The enum has no Flags
  /// attribute, so ToString on a combined value prints the number.
  /// </summary>
  public enum OdDgBECXMLVariantFlags {
    kBool = 1,
    /// <summary>
    /// This member has no explicit value, so it takes kBool plus one, which is 2.
    /// </summary>
    kByte,
    /// <summary>
    /// Set to 4 explicitly, so it is its own bit and not kBool | kByte, which would be 3. Testing
    /// for kByteOrBool does not match a value that has only kBool or only kByte set.
    /// </summary>
    kByteOrBool = 4,
    kShort = 8,
    kInt32 = 16,
    kInt64 = 32,
    kDouble = 64,
    kString = 128,
    kBinary = 256,
    kPoint3d = 512,
    kDateAndTime = 1024,
    kStringArray = 2048,
    kBoolArray = 4096,
    kByteArray = 8192,
    kShortArray = 16384,
    kInt32Array = 32768,
    kInt64Array = 65536,
    kDoubleArray = 131072,
    kDateTimeArray = 262144,
    kPoint3dArray = 524288,
    kBinaryDataArray = 1048576
  }

}
}
