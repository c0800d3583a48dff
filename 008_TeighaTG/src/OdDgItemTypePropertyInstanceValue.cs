/*
 * Wraps a native item-type property value in a C# object that holds a pointer to it and forwards
 * its operations to TG_DbPINVOKE entry points. A value starts from one of the overloaded
 * constructors, one for each kind of payload. Each of them allocates the native object and marks
 * this wrapper as its owner. getType reports which kind the native side holds, and the matching
 * get/set pair reads or replaces the payload. After every native call the wrapper checks
 * TG_DbPINVOKE.SWIGPendingException and rethrows anything recorded during that call. Dispose, or
 * else the finalizer, deletes an owned native object once.
 */
namespace Teigha.TG {
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Copying a C# reference to this class shares the same native object. Only a wrapper whose
    /// swigCMemOwn is true deletes it.
    /// </summary>
    public class OdDgItemTypePropertyInstanceValue : IDisposable {
        /// <summary>
        /// Native pointer paired with this wrapper. HandleRef keeps the wrapper reachable while a
        /// P/Invoke call that receives it is still running. Dispose resets it to a zero handle, and
        /// that zero is what makes later Dispose calls skip the delete.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True when this wrapper must delete the native object. Every public constructor passes
        /// true, while the pointer constructor lets its caller decide. The field is protected, so
        /// subclasses can read or clear it.
        /// </summary>
        protected bool swigCMemOwn;
        /// <summary>
        /// Per-instance lock used only by Dispose, so two threads disposing the same wrapper cannot
        /// both reach the native delete.
        /// </summary>
        private object locker = new object();
        
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public OdDgItemTypePropertyInstanceValue(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }
        
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static HandleRef getCPtr(OdDgItemTypePropertyInstanceValue obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        
        /// <summary>
        /// Runs when the wrapper is collected without an explicit Dispose, so an owned native
        /// object is still released. Dispose suppresses this finalizer once it has run.
        /// </summary>
        ~OdDgItemTypePropertyInstanceValue() {
            Dispose();
        }
        
        /// <summary>
        /// Frees the native object at most once. For example, an owning wrapper disposed twice
        /// deletes on the first call, clears the flag and zeroes the handle; the second call finds
        /// the zero handle and only suppresses finalization. A non-owning wrapper just forgets its
        /// pointer. Any member used after Dispose passes a zero handle to native code.
        /// </summary>
        public virtual void Dispose() {
            if(swigCPtr.Handle != IntPtr.Zero) {
              if (swigCMemOwn) {
                lock(locker) {
                  // The outer checks run without the lock, so they are repeated inside it. A
                  // thread that lost the race sees the flag already false and skips the delete.
                  if(swigCPtr.Handle != IntPtr.Zero && swigCMemOwn) {
                    // The flag is cleared before the native delete, so the object no longer counts
                    // as owned even if that call throws.
                    swigCMemOwn = false;
                    TG_DbPINVOKE.delete_OdDgItemTypePropertyInstanceValue(swigCPtr);
                  }
                }
                swigCMemOwn = false;
              }
              swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
            // Runs on every path, including when the handle was already zero, so a disposed
            // wrapper is not finalized.
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Allocates a native value with no payload argument and owns it. The suffix numbers of the
        /// constructor entry points run in the same order as the members of
        /// OdDgItemTypePropertyInstanceValueType: this one calls _SWIG_0 (kUndefined is 0), and the
        /// int overload calls _SWIG_7 (kInt32 is 7).
        /// </summary>
        public OdDgItemTypePropertyInstanceValue() : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_0(), true) {
            // The check comes after allocation, so the pointer is already stored and owned when a
            // pending exception is thrown.
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        /// <summary>
        /// Scalar overloads pass their argument by value. C# picks the overload from the argument's
        /// static type, so a plain literal such as 5 selects the int form and 5L the long form.
        /// </summary>
        public OdDgItemTypePropertyInstanceValue(bool bValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_1(bValue), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        /// <summary>
        /// Array and struct overloads pass only the argument's handle. The argument's own ownership
        /// flag is not touched, so the caller still disposes it. A null array reaches native code
        /// as a zero handle through getCPtr.
        /// </summary>
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdBoolValuesArray arrBoolValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_2(Teigha.Core.OdBoolValuesArray.getCPtr(arrBoolValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        /// <summary>
        /// Calling with (sbyte)5 selects this form; without the cast, the int overload wins.
        /// </summary>
        public OdDgItemTypePropertyInstanceValue(sbyte iValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_3(iValue), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdInt8ValuesArray arrByteValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_4(Teigha.Core.OdInt8ValuesArray.getCPtr(arrByteValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(short iValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_5(iValue), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdInt16ValuesArray arrShortValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_6(Teigha.Core.OdInt16ValuesArray.getCPtr(arrShortValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(int iValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_7(iValue), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdInt32ValuesArray arrIntValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_8(Teigha.Core.OdInt32ValuesArray.getCPtr(arrIntValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(long iValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_9(iValue), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdInt64ValuesArray arrInt64Value) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_10(Teigha.Core.OdInt64ValuesArray.getCPtr(arrInt64Value)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        /// <summary>
        /// A float argument widens implicitly and lands in this overload, for example 1.5f arrives
        /// as 1.5.
        /// </summary>
        public OdDgItemTypePropertyInstanceValue(double dValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_11(dValue), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdDoubleValuesArray arrDoubleValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_12(Teigha.Core.OdDoubleValuesArray.getCPtr(arrDoubleValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(string strValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_13(strValue), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdStringArray arrStrValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_14(Teigha.Core.OdStringArray.getCPtr(arrStrValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        /// <summary>
        /// A single point is passed by handle, not by value, in the same way as the array
        /// overloads.
        /// </summary>
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdGePoint3d ptValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_15(Teigha.Core.OdGePoint3d.getCPtr(ptValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdGePoint3dArraySt arrPt3dValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_16(Teigha.Core.OdGePoint3dArraySt.getCPtr(arrPt3dValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdTimeStamp timeValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_17(Teigha.Core.OdTimeStamp.getCPtr(timeValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(Teigha.Core.OdTimeStampArray arrDateTimeValue) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_18(Teigha.Core.OdTimeStampArray.getCPtr(arrDateTimeValue)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        /// <summary>
        /// Both complex overloads take collection types from this namespace, whose own getCPtr
        /// supplies the handle, instead of Teigha.Core arrays.
        /// </summary>
        public OdDgItemTypePropertyInstanceValue(OdDgItemTypePropertyInstanceArray compelxProperty) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_19(OdDgItemTypePropertyInstanceArray.getCPtr(compelxProperty)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        public OdDgItemTypePropertyInstanceValue(OdDgItemTypeComplexPropertyArrayInstance arrComplexProperty) : this(TG_DbPINVOKE.new_OdDgItemTypePropertyInstanceValue__SWIG_20(OdDgItemTypeComplexPropertyArrayInstance.getCPtr(arrComplexProperty)), true) {
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        
        /// <summary>
        /// Forwards the property definition's handle to native setByDefault. Nothing is returned,
        /// so a failure shows up only through the pending-exception check.
        /// </summary>
        public void setByDefault(OdDgItemTypeProperty pProperty) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setByDefault(swigCPtr, OdDgItemTypeProperty.getCPtr(pProperty));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }
        

        /// <summary>
        /// Native type codes in declaration order, so each member's value is its position:
        /// kUndefined 0, kByte 3, kDouble 11, kComplexPropertyArray 20. Every scalar kind is
        /// followed by its array kind, so each array kind equals its scalar kind plus one.
        /// Reordering members changes the values that getType's cast produces.
        /// </summary>
        public enum OdDgItemTypePropertyInstanceValueType {
            kUndefined,                
            kBool,
            kBoolArray,
            kByte,
            kByteArray,
            kShort,
            kShortArray,
            kInt32,
            kInt32Array,
            kInt64,
            kInt64Array,
            kDouble,
            kDoubleArray,
            kString,
            kStringArray,
            kPoint3d,
            kPoint3dArray,
            kDateAndTime,
            kDateTimeArray,
            kComplexProperty,
            kComplexPropertyArray,
          };

        public OdDgItemTypePropertyInstanceValue.OdDgItemTypePropertyInstanceValueType getType() {
            // The native integer is cast without a range check. A code outside 0..20 becomes an
            // unnamed enum value instead of an exception, so a switch over the result needs a
            // default branch.
            OdDgItemTypePropertyInstanceValue.OdDgItemTypePropertyInstanceValueType ret = (OdDgItemTypePropertyInstanceValue.OdDgItemTypePropertyInstanceValueType)TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getType(swigCPtr);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Scalar getters return the native result directly. Nothing in this wrapper checks that
        /// the stored kind matches the getter, so consult getType before choosing one.
        /// </summary>
        public bool getBoolValue() {
            bool ret = TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getBoolValue(swigCPtr);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Scalar setters pass the new value by value, and no type check happens in this wrapper.
        /// </summary>
        public void setBoolValue(bool bValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setBoolValue(swigCPtr, bValue);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Array getters wrap the returned pointer with ownership set to true. Each call therefore
        /// yields a separate wrapper that deletes its native object when disposed, and disposing it
        /// promptly in loops avoids waiting on the finalizer.
        /// </summary>
        public Teigha.Core.OdBoolValuesArray getBoolArrayValue() {
            Teigha.Core.OdBoolValuesArray ret = new Teigha.Core.OdBoolValuesArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getBoolArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Array setters pass only the argument's handle, and the argument's wrapper stays with the
        /// caller. A null argument becomes a zero handle.
        /// </summary>
        public void setBoolArrayValue(Teigha.Core.OdBoolValuesArray arrBoolValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setBoolArrayValue(swigCPtr, Teigha.Core.OdBoolValuesArray.getCPtr(arrBoolValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The byte kind uses sbyte, so values range from -128 to 127; 200 needs an explicit cast,
        /// and (sbyte)200 yields -56 in an unchecked context.
        /// </summary>
        public sbyte getByteValue() {
            sbyte ret = TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getByteValue(swigCPtr);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setByteValue(sbyte iValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setByteValue(swigCPtr, iValue);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The element type is OdInt8ValuesArray, signed like getByteValue.
        /// </summary>
        public Teigha.Core.OdInt8ValuesArray getByteArrayValue() {
            Teigha.Core.OdInt8ValuesArray ret = new Teigha.Core.OdInt8ValuesArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getByteArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setByteArrayValue(Teigha.Core.OdInt8ValuesArray arrByteValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setByteArrayValue(swigCPtr, Teigha.Core.OdInt8ValuesArray.getCPtr(arrByteValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public short getShortValue() {
            short ret = TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getShortValue(swigCPtr);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setShortValue(short iValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setShortValue(swigCPtr, iValue);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public Teigha.Core.OdInt16ValuesArray getShortArrayValue() {
            Teigha.Core.OdInt16ValuesArray ret = new Teigha.Core.OdInt16ValuesArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getShortArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setShortArrayValue(Teigha.Core.OdInt16ValuesArray arrShortValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setShortArrayValue(swigCPtr, Teigha.Core.OdInt16ValuesArray.getCPtr(arrShortValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public int getIntValue() {
            int ret = TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getIntValue(swigCPtr);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setIntValue(int iValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setIntValue(swigCPtr, iValue);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public Teigha.Core.OdInt32ValuesArray getIntArrayValue() {
            Teigha.Core.OdInt32ValuesArray ret = new Teigha.Core.OdInt32ValuesArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getIntArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setIntArrayValue(Teigha.Core.OdInt32ValuesArray arrIntValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setIntArrayValue(swigCPtr, Teigha.Core.OdInt32ValuesArray.getCPtr(arrIntValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Integers are split by width: the int pair uses 32 bits and this pair uses 64 bits.
        /// Reading through the other width's getter is not converted on this side.
        /// </summary>
        public long getInt64Value() {
            long ret = TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getInt64Value(swigCPtr);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setInt64Value(long iValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setInt64Value(swigCPtr, iValue);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public Teigha.Core.OdInt64ValuesArray getInt64ArrayValue() {
            Teigha.Core.OdInt64ValuesArray ret = new Teigha.Core.OdInt64ValuesArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getInt64ArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setInt64ArrayValue(Teigha.Core.OdInt64ValuesArray arrInt64Value) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setInt64ArrayValue(swigCPtr, Teigha.Core.OdInt64ValuesArray.getCPtr(arrInt64Value));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public double getDoubleValue() {
            double ret = TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getDoubleValue(swigCPtr);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setDoubleValue(double dValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setDoubleValue(swigCPtr, dValue);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public Teigha.Core.OdDoubleValuesArray getDoubleArrayValue() {
            Teigha.Core.OdDoubleValuesArray ret = new Teigha.Core.OdDoubleValuesArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getDoubleArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setDoubleArrayValue(Teigha.Core.OdDoubleValuesArray arrDoubleValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setDoubleArrayValue(swigCPtr, Teigha.Core.OdDoubleValuesArray.getCPtr(arrDoubleValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The result is a managed string straight from the P/Invoke call, not a wrapper, so there
        /// is nothing to dispose.
        /// </summary>
        public string getStringValue() {
            string ret = TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getStringValue(swigCPtr);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setStringValue(string strValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setStringValue(swigCPtr, strValue);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Returned as an owning OdStringArray wrapper, the same way as the other array getters.
        /// </summary>
        public Teigha.Core.OdStringArray getStringArrayValue() {
            Teigha.Core.OdStringArray ret = new Teigha.Core.OdStringArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getStringArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setStringArrayValue(Teigha.Core.OdStringArray arrStringValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setStringArrayValue(swigCPtr, Teigha.Core.OdStringArray.getCPtr(arrStringValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Unlike the scalar getters, even a single point comes back as an owning wrapper around a
        /// native OdGePoint3d. It needs disposing like the arrays.
        /// </summary>
        public Teigha.Core.OdGePoint3d getPoint3dValue() {
            Teigha.Core.OdGePoint3d ret = new Teigha.Core.OdGePoint3d(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getPoint3dValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setPoint3dValue(Teigha.Core.OdGePoint3d ptValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setPoint3dValue(swigCPtr, Teigha.Core.OdGePoint3d.getCPtr(ptValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public Teigha.Core.OdGePoint3dArraySt getPoint3dArrayValue() {
            Teigha.Core.OdGePoint3dArraySt ret = new Teigha.Core.OdGePoint3dArraySt(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getPoint3dArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setPoint3dArrayValue(Teigha.Core.OdGePoint3dArraySt arrPoint3dValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setPoint3dArrayValue(swigCPtr, Teigha.Core.OdGePoint3dArraySt.getCPtr(arrPoint3dValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Date and time use OdTimeStamp rather than System.DateTime in both the single and array
        /// forms, and the getters return owning wrappers.
        /// </summary>
        public Teigha.Core.OdTimeStamp getDateTimeValue() {
            Teigha.Core.OdTimeStamp ret = new Teigha.Core.OdTimeStamp(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getDateTimeValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setDateTimeValue(Teigha.Core.OdTimeStamp timeValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setDateTimeValue(swigCPtr, Teigha.Core.OdTimeStamp.getCPtr(timeValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        public Teigha.Core.OdTimeStampArray getDateTimeArrayValue() {
            Teigha.Core.OdTimeStampArray ret = new Teigha.Core.OdTimeStampArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getDateTimeArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setDateTimeArrayValue(Teigha.Core.OdTimeStampArray arrDateTimeValue) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setDateTimeArrayValue(swigCPtr, Teigha.Core.OdTimeStampArray.getCPtr(arrDateTimeValue));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Returns the same collection type that the complex constructor and setter accept, wrapped
        /// as owned.
        /// </summary>
        public OdDgItemTypePropertyInstanceArray getComplexPropertyValue() {
            OdDgItemTypePropertyInstanceArray ret = new OdDgItemTypePropertyInstanceArray(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getComplexPropertyValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setComplexPropertyValue(OdDgItemTypePropertyInstanceArray complexProperty) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setComplexPropertyValue(swigCPtr, OdDgItemTypePropertyInstanceArray.getCPtr(complexProperty));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Returns an owning wrapper of the complex-array type used by the _SWIG_20 constructor and
        /// by setComplexPropertyArrayValue.
        /// </summary>
        public OdDgItemTypeComplexPropertyArrayInstance getComplexPropertyArrayValue() {
            OdDgItemTypeComplexPropertyArrayInstance ret = new OdDgItemTypeComplexPropertyArrayInstance(TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_getComplexPropertyArrayValue(swigCPtr), true);
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void setComplexPropertyArrayValue(OdDgItemTypeComplexPropertyArrayInstance arrComplexProperty) {
            TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_setComplexPropertyArrayValue(swigCPtr, OdDgItemTypeComplexPropertyArrayInstance.getCPtr(arrComplexProperty));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Compares this value with val2 on the native side and returns the native answer. Passing
        /// null sends a zero handle through getCPtr, and passing this object sends the same handle
        /// twice.
        /// </summary>
        public bool isEqualTo(OdDgItemTypePropertyInstanceValue val2) {
            bool ret = TG_DbPINVOKE.OdDgItemTypePropertyInstanceValue_isEqualTo(swigCPtr, OdDgItemTypePropertyInstanceValue.getCPtr(val2));
            if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

    }
}
