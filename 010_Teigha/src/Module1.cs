/*
 * Static helpers that bridge native memory and managed code. They read and write fields of native
 * structures at fixed byte offsets through 32-bit pointers, convert values between native and
 * managed enums and strings, and forward native application notifications to managed Application
 * events. One group keeps managed objects reachable from native storage by holding a GCHandle in
 * the first int of a structure. One method allocates the handle with a null target, others set or
 * read the target, and a last one frees it and zeroes the slot, so that order must be kept.
 * Reference-counted buffers are reached through a data pointer 16 bytes past their header. Nodes
 * of 24 bytes are allocated by dof and released by doh, which must receive the same count and size
 * so both take the same aligned or plain path.
 */
#pragma warning disable 1591

internal unsafe partial class Module1
{
    /// <summary>
    /// Copies the two 32-bit words of source into self, eight bytes in all, and returns self so
    /// calls chain like an assignment.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static ViewRefs.const_iterator *dgb(ViewRefs.const_iterator *self, ViewRefs.const_iterator *source)
    {
        *(int *)self = *(int *)source;
        *(int *)((byte *)self + 4) = *(int *)((byte *)source + 4);
        return self;
    }

    /// <summary>
    /// Reinterprets the int stored at val as the managed LineWeight enum and boxes it. No range
    /// check is made, so an unknown value stays an unnamed enum value.
    /// </summary>
    internal static object dgh(OdDb.LineWeight* val)
    {
        return (Teigha.DatabaseServices.LineWeight) (*(int *) val);
    }

    /// <summary>
    /// Builds a managed string from the UTF-16 characters dpo returns for val. The string
    /// constructor copies up to the first null character, so the result does not refer to native
    /// memory.
    /// </summary>
    internal static object dgi(OdString* val)
    {
        return new string((char *)dpo(val));
    }

    /// <summary>
    /// Boxes the raw int behind val as a plain int, not as an enum.
    /// </summary>
    internal static object dgj(OdDb.ProxyImage* val)
    {
        return *(int *) val;
    }

    /// <summary>
    /// Unboxes val as int before the enum cast, so val must hold a boxed int or an enum whose
    /// underlying type is int. Any other boxed type throws InvalidCastException.
    /// </summary>
    internal static OdDb.LineWeight dgk(object val)
    {
        return (OdDb.LineWeight) (int) val;
    }

    /// <summary>
    /// Same unbox-then-cast conversion as dgk, producing the native ProxyImage value.
    /// </summary>
    internal static OdDb.ProxyImage dgm(object val)
    {
        return (OdDb.ProxyImage) (int) val;
    }

    /// <summary>
    /// Forwards the quit-aborted notification as the managed QuitAborted event, with a new
    /// Application as sender and null event data.
    /// </summary>
    internal static void dgq(Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *self)
    {
        Teigha.ApplicationServices.Core.Application.raise_QuitAborted(new Teigha.ApplicationServices.Core.Application(), null);
    }

    /// <summary>
    /// Raises QuitWillStart with a fresh Application sender and no event data.
    /// </summary>
    internal static void dgr(Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *self)
    {
        Teigha.ApplicationServices.Core.Application.raise_QuitWillStart(new Teigha.ApplicationServices.Core.Application(), null);
        // The full collection runs only after every QuitWillStart handler has returned.
        System.GC.Collect();
    }

    /// <summary>
    /// Converts the native click point into a managed Point3d and raises BeginDoubleClick with it.
    /// </summary>
    internal static void dgs(Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *self, OdGePoint3d* clickPoint)
    {
        // Reads x, y and z as three consecutive doubles at byte offsets 0, 8 and 16 of the native
        // point.
        var __arg0 = new Teigha.Geometry.Point3d((*(double*) clickPoint), (*(double*) (((byte *) clickPoint) + 8)), (*(double*) (((byte *) clickPoint) + 16)));
        var __result0 = new Teigha.ApplicationServices.BeginDoubleClickEventArgs(__arg0);
        Teigha.ApplicationServices.Core.Application.raise_BeginDoubleClick(new Teigha.ApplicationServices.Core.Application(), __result0);
    }

    /// <summary>
    /// Raises EnterModal with a fresh sender and null data.
    /// </summary>
    internal static void dgv(Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *self)
    {
        Teigha.ApplicationServices.Core.Application.raise_EnterModal(new Teigha.ApplicationServices.Core.Application(), null);
    }

    /// <summary>
    /// Raises Idle with a fresh sender and null data.
    /// </summary>
    internal static void dgw(Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *self)
    {
        Teigha.ApplicationServices.Core.Application.raise_Idle(new Teigha.ApplicationServices.Core.Application(), null);
    }

    /// <summary>
    /// Raises LeaveModal with a fresh sender and null data.
    /// </summary>
    internal static void dgx(Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *self)
    {
        Teigha.ApplicationServices.Core.Application.raise_LeaveModal(new Teigha.ApplicationServices.Core.Application(), null);
    }

    /// <summary>
    /// Turns a native window message into PreTranslateMessageEventArgs, raises PreTranslateMessage,
    /// and reports whether the message was handled.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool dgy(Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *self, QByteArray* eventType, void* message_, int* result)
    {
        // Unpacks the 32-bit Win32 MSG layout: hwnd at 0, message at 4, wParam at 8, lParam at 12,
        // time at 16, and the cursor point at 20 and 24. wParam is widened through uint, so
        // 0xFFFFFFFF stays positive. hwnd and lParam are widened from int and keep their sign.
        var __msg0 = new System.Windows.Interop.MSG{hwnd = new System.IntPtr(*(int*)message_), lParam = new System.IntPtr(*(int*)((byte *) message_ + 12)), wParam = new System.IntPtr((long)(uint)*(int*)((byte *) message_ + 8)), message = *(int*)((byte *) message_ + 4), pt_x = *(int*)((byte *) message_ + 20), pt_y = *(int*)((byte *) message_ + 24), time = *(int*)((byte *) message_ + 16)};
        var t0 = new Teigha.ApplicationServices.PreTranslateMessageEventArgs(__msg0);
        Teigha.ApplicationServices.Core.Application.raise_PreTranslateMessage(new Teigha.ApplicationServices.Core.Application(), t0);
        // Returns the Handled flag as the event handlers left it.
        return t0.Handled;
    }

    /// <summary>
    /// Does no work for the document notification.
    /// </summary>
    internal static void dgz(Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *self, CFxDocument* document)
    {
    }

    /// <summary>
    /// Passes the object to gmj as its OdError base.
    /// </summary>
    internal static void dhd(OdEdCancel *self)
    {
        gmj((OdError*) self);
    }

    /// <summary>
    /// Copy-assigns the OdError base of source into self through gmk and returns self for chaining.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static OdEdCancel *dhe(OdEdCancel *self, OdEdCancel *source)
    {
        gmk((OdError*) self, (OdError*) source);
        return self;
    }

    /// <summary>
    /// Same base copy as dhe, applied to OdEdException.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static OdEdException *dhf(OdEdException *self, OdEdException *source)
    {
        gmk((OdError*) self, (OdError*) source);
        return self;
    }

    /// <summary>
    /// Same as dhd, for OdEdException.
    /// </summary>
    internal static void dhg(OdEdException *self)
    {
        gmj((OdError*) self);
    }

    /// <summary>
    /// Reinterprets self as the application reactor and passes it to dgo.
    /// </summary>
    internal static void dhj(gn *self)
    {
        dgo(((Teigha.ApplicationServices.Core.OdUnmgdApplicationReactor *) self));
    }

    /// <summary>
    /// Reports whether obj can be serialized with BinaryFormatter by serializing it into a
    /// throwaway MemoryStream whose bytes are never read. Any exception, such as
    /// SerializationException for a type without the Serializable attribute, yields false.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool dhl(Teigha.ApplicationServices.CFxManagedDragDropHandler *self, object obj)
    {
        var serializer = new global::System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        var memoryStream = new global::System.IO.MemoryStream();
        try
        {
            serializer.Serialize((global::System.IO.Stream) memoryStream, (global::System.Object) obj);
        }
        catch (global::System.Exception)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Passes the leave event to gmc as a plain QEvent.
    /// </summary>
    internal static void dhn(Teigha.ApplicationServices.CFxManagedDragDropHandler *self, QDragLeaveEvent* e)
    {
        gmc((QEvent*) e);
    }

    /// <summary>
    /// Maps a single Qt drop action to the matching Windows Forms effect. Only exact matches count:
    /// a combined value such as MoveAction|CopyAction matches no branch and gives None.
    /// </summary>
    internal static System.Windows.Forms.DragDropEffects dhr(Teigha.ApplicationServices.CFxManagedDragDropHandler *self, Qt.DropAction act)
    {
        var __ret = System.Windows.Forms.DragDropEffects.None;
        if ((act) == (Qt.DropAction.MoveAction))
            __ret = System.Windows.Forms.DragDropEffects.Move;
        else if ((act) == (Qt.DropAction.CopyAction))
            __ret = System.Windows.Forms.DragDropEffects.Copy;
        else if ((act) == (Qt.DropAction.LinkAction))
            __ret = System.Windows.Forms.DragDropEffects.Link;
        return __ret;
    }

    /// <summary>
    /// Reverse of the other dhr overload, with the same exact-match rule. For example,
    /// DragDropEffects.All or Copy|Move gives IgnoreAction.
    /// </summary>
    internal static Qt.DropAction dhr(Teigha.ApplicationServices.CFxManagedDragDropHandler *self, System.Windows.Forms.DragDropEffects effect)
    {
        var __ret = Qt.DropAction.IgnoreAction;
        if ((effect) == (System.Windows.Forms.DragDropEffects.Move))
            __ret = Qt.DropAction.MoveAction;
        else if ((effect) == (System.Windows.Forms.DragDropEffects.Copy))
            __ret = Qt.DropAction.CopyAction;
        else if ((effect) == (System.Windows.Forms.DragDropEffects.Link))
            __ret = Qt.DropAction.LinkAction;
        return __ret;
    }

    /// <summary>
    /// Wraps obj in a new Windows Forms DataObject.
    /// </summary>
    internal static System.Windows.Forms.IDataObject dhs(Teigha.ApplicationServices.CFxManagedDragDropHandler *self, object obj)
    {
        return new System.Windows.Forms.DataObject(obj);
    }

    /// <summary>
    /// Reads the GCHandle stored in the first int of self and returns its target. The slot must
    /// hold a handle from dhx that has not yet been freed.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal static object dhu(gp *self)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var t = ((global::System.Runtime.InteropServices.GCHandle) handle).Target;
        return t;
    }

    /// <summary>
    /// Replaces the target of the handle stored in self. GCHandle is a struct, but setting Target
    /// on the local copy changes the shared handle entry, so later reads of self see the new
    /// object.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static gp *dhv(gp *self, object t)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var instance = ((global::System.Runtime.InteropServices.GCHandle) handle);
        instance.Target = t;
        return self;
    }

    /// <summary>
    /// Frees the stored handle and writes 0 into the slot. Call this exactly once per allocation,
    /// because a zero slot no longer converts to a valid GCHandle.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecurityCritical]
    internal static void dhw(gp *self)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var instance = ((global::System.Runtime.InteropServices.GCHandle) handle);
        instance.Free();
        *(int*) (self) = 0;
    }

    /// <summary>
    /// Allocates a normal handle with a null target and stores its value as a 32-bit int in self.
    /// This must run before the target is set or read.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static gp *dhx(gp *self)
    {
        var __ret0 = (global::System.IntPtr) global::System.Runtime.InteropServices.GCHandle.Alloc((object) null);
        *(int*) (self) = (int) __ret0.ToPointer();
        return self;
    }

    /// <summary>
    /// Target setter like dhv, typed for a Windows Forms Control.
    /// </summary>
    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static gq *dhy(gq *self, System.Windows.Forms.Control t)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var instance = ((global::System.Runtime.InteropServices.GCHandle) handle);
        instance.Target = (global::System.Object) t;
        return self;
    }

    /// <summary>
    /// Free-and-zero like dhw, for the handle allocated by dia.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecurityCritical]
    internal static void dhz(gq *self)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var instance = ((global::System.Runtime.InteropServices.GCHandle) handle);
        instance.Free();
        *(int*) (self) = 0;
    }

    /// <summary>
    /// Allocates a null-target handle into self, as dhx does.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static gq *dia(gq *self)
    {
        var __ret0 = (global::System.IntPtr) global::System.Runtime.InteropServices.GCHandle.Alloc((object) null);
        *(int*) (self) = (int) __ret0.ToPointer();
        return self;
    }

    /// <summary>
    /// Returns the stored target cast to DropTarget. A null target yields null, and a target of any
    /// other type throws InvalidCastException.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal static Teigha.Windows.DropTarget dib(gr *self)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var __ret = (Teigha.Windows.DropTarget)((global::System.Runtime.InteropServices.GCHandle) handle).Target;
        return __ret;
    }

    /// <summary>
    /// Same read as dib.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal static Teigha.Windows.DropTarget dic(gr *self)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var __ret = (Teigha.Windows.DropTarget)((global::System.Runtime.InteropServices.GCHandle) handle).Target;
        return __ret;
    }

    /// <summary>
    /// Sets the DropTarget held by the stored handle.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecurityCritical]
    internal static gr *did(gr *self, Teigha.Windows.DropTarget t)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var instance = ((global::System.Runtime.InteropServices.GCHandle) handle);
        instance.Target = (global::System.Object) t;
        return self;
    }

    /// <summary>
    /// Frees the handle allocated by dif and zeroes the slot.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecurityCritical]
    internal static void die(gr *self)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var instance = ((global::System.Runtime.InteropServices.GCHandle) handle);
        instance.Free();
        *(int*) (self) = 0;
    }

    /// <summary>
    /// Allocates a null-target handle into self, as dhx does.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static gr *dif(gr *self)
    {
        var __ret0 = (global::System.IntPtr) global::System.Runtime.InteropServices.GCHandle.Alloc((object) null);
        *(int*) (self) = (int) __ret0.ToPointer();
        return self;
    }

    /// <summary>
    /// Empty; performs no work.
    /// </summary>
    internal static void dig(gn *self)
    {
    }

    /// <summary>
    /// Empty; performs no work.
    /// </summary>
    internal static void dih(gn *self)
    {
    }

    /// <summary>
    /// Frees the handle allocated by dij and zeroes the slot.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecurityCritical]
    internal static void dii(gs *self)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var instance = ((global::System.Runtime.InteropServices.GCHandle) handle);
        instance.Free();
        *(int*) (self) = 0;
    }

    /// <summary>
    /// Allocates a null-target handle into self.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecuritySafeCritical]
    internal static gs *dij(gs *self)
    {
        var __ret0 = (global::System.IntPtr) global::System.Runtime.InteropServices.GCHandle.Alloc((object) null);
        *(int*) (self) = (int) __ret0.ToPointer();
        return self;
    }

    /// <summary>
    /// Frees the handle held in self and zeroes the slot.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.Security.SecurityCritical]
    internal static void dik(go *self)
    {
        var handle = new global::System.IntPtr(*(int*) (self));
        var instance = ((global::System.Runtime.InteropServices.GCHandle) handle);
        instance.Free();
        *(int*) (self) = 0;
    }

    /// <summary>
    /// Copy constructor. It does not share the handle held by r; it allocates a new one to the same
    /// target, so self and r each own a handle and each must be freed with dik. If r points to
    /// object A, afterwards two distinct handles both point to A.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal static go *dil(go *self, go *r)
    {
        var handle = new global::System.IntPtr(*(int*) (r));
        var __ret = global::System.Runtime.InteropServices.GCHandle.Alloc(((global::System.Runtime.InteropServices.GCHandle)(handle)).Target);
        *(int*) (self) = (int) ((global::System.IntPtr) __ret).ToPointer();
        return self;
    }

    /// <summary>
    /// Allocates a normal handle to the WeakReference object itself. The WeakReference stays
    /// reachable while the handle lives, and its own target is still held only weakly.
    /// </summary>
    internal static go *dil(go *self, System.WeakReference t)
    {
        var __ret0 = (global::System.IntPtr) global::System.Runtime.InteropServices.GCHandle.Alloc((object) t);
        *(int*) (self) = (int) __ret0.ToPointer();
        return self;
    }

    /// <summary>
    /// Two iterators differ when the node pointers in their first int differ.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool dim(std.fa *self, std.fa *_Right)
    {
        return *(int*) (self) != *(int*) (_Right);
    }

    /// <summary>
    /// Equality counterpart of dim, comparing the same first word.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool din(std.fa *self, std.fa *_Right)
    {
        return *(int*) (self) == *(int*) (_Right);
    }

    /// <summary>
    /// Passes self to djp as the base iterator type and returns the same iterator.
    /// </summary>
    internal static std.fa *dio(std.fa *self)
    {
        djp(((std.iv *) self));
        return self;
    }

    /// <summary>
    /// Copies the node pointer of self into the caller-supplied result and returns that result
    /// pointer.
    /// </summary>
    internal static std.fl *dir(std.hh *self, std.fl *__ret)
    {
        *(int*) (__ret) = *(int*) (self);
        return __ret;
    }

    /// <summary>
    /// Zeroes both words, including the uint at offset 4 that djt exposes, then stores the dmg
    /// result in the first word. The offset-4 word therefore starts at 0 whatever the memory held.
    /// </summary>
    internal static std.fr *diu(std.fr *self)
    {
        *(int*) (self) = 0;
        *(int*) ((byte *) self + 4) = 0;
        *(int*) (self) = (int) dmg(((std.iz *) self));
        return self;
    }

    /// <summary>
    /// The data pointer in self sits 16 bytes past its buffer header, so the header handed to dkp
    /// is that pointer minus 16. For data at 0x2010, the header is at 0x2000.
    /// </summary>
    internal static void div(hi *self)
    {
        dkp((hi.Buffer*) (*(int*) (self) - 16));
    }

    /// <summary>
    /// Same header step as div, handing the header to dkz.
    /// </summary>
    internal static void diz(ho *self)
    {
        dkz((ho.Buffer*) (*(int*) (self) - 16));
    }

    /// <summary>
    /// Copy-assigns by storing the data pointer of source in self, then passing the header 16 bytes
    /// below it to gmg as an OdRefCounter. Source must therefore hold a valid buffer pointer.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal static ho *dja(ho *self, ho *source)
    {
        var ___ptr = *(int*) (source);
        *(int*) (self) = ___ptr;
        gmg((OdRefCounter*) (___ptr - 16));
        return self;
    }

    /// <summary>
    /// Returns the stored object pointer cast to a symbol table record, with no type check.
    /// </summary>
    internal static OdDbSymbolTableRecord* djb(ib *self)
    {
        return (OdDbSymbolTableRecord*) (*(int*) (self));
    }

    /// <summary>
    /// Clears self first so dlf starts from an empty slot, then hands it the object held by
    /// pObject.
    /// </summary>
    internal static ib *djd(ib *self, OdBaseObjectPtr* pObject)
    {
        *(int*) (self) = 0;
        dlf(self, ((OdRxObject*) (*(int*) (pObject))));
        return self;
    }

    internal static OdEditor* dje(ic *self)
    {
        return (OdEditor*) (*(int*) (self));
    }

    /// <summary>
    /// Same store-then-gmg copy as dja.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal static fo *djf(fo *self, fo *source)
    {
        var ___ptr = *(int*) (source);
        *(int*) (self) = ___ptr;
        gmg((OdRefCounter*) (___ptr - 16));
        return self;
    }

    /// <summary>
    /// Same store-then-gmg copy as dja.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal static fp *djg(fp *self, fp *source)
    {
        var ___ptr = *(int*) (source);
        *(int*) (self) = ___ptr;
        gmg((OdRefCounter*) (___ptr - 16));
        return self;
    }

    internal static OdResBuf* djh(il *self)
    {
        return (OdResBuf*) (*(int*) (self));
    }

    /// <summary>
    /// Hands the object held by pObject to dlj for self.
    /// </summary>
    internal static il *dji(il *self, il *pObject)
    {
        dlj(self, ((OdRxObject*) (*(int*) (pObject))));
        return self;
    }

    internal static OdDbObject* djj(im *self)
    {
        return (OdDbObject*) (*(int*) (self));
    }

    internal static int djl(fh *self)
    {
        return *(int*) (self);
    }

    internal static int djn(fi *self)
    {
        return *(int*) (self);
    }

    /// <summary>
    /// Returns the node pointer held in the first word of the iterator.
    /// </summary>
    internal static std.iw *djo(std.iv *self)
    {
        return (std.iw *) (*(int*) (self));
    }

    /// <summary>
    /// Points the iterator at _Pnode and returns it.
    /// </summary>
    internal static std.fl *djq(std.fl *self, std.iw *_Pnode, std.ix *_Plist)
    {
        *(int*) (self) = (int) _Pnode;
        return self;
    }

    internal static std.fa *djr(std.fa *self, std.iw *_Pnode, std.ix *_Plist)
    {
        *(int*) (self) = (int) _Pnode;
        return self;
    }

    /// <summary>
    /// Frees _Count nodes of 24 bytes each through doh. The count must match the allocation,
    /// because doh chooses its release path from count times 24.
    /// </summary>
    internal static void djs(std.iy *self, std.iw *_Ptr, uint _Count)
    {
        doh((void*) _Ptr, ((uint) _Count), ((uint) 24));
    }

    /// <summary>
    /// Returns the address of the uint at offset 4 of self.
    /// </summary>
    internal static uint* djt(std.iz *self)
    {
        return (uint*) ((byte *) self + 4);
    }

    /// <summary>
    /// This and the next few methods return self at offset 0 under another type, so the same memory
    /// is viewed as different parts.
    /// </summary>
    internal static std.iw **dju(std.iz *self)
    {
        return (std.iw **) (self);
    }

    internal static std.iw **gxc(std.iz *self)
    {
        return (std.iw **) (self);
    }

    internal static std.ix *djv(std.iz *self)
    {
        return (std.ix *) (self);
    }

    internal static std.ix *gxd(std.iz *self)
    {
        return (std.ix *) (self);
    }

    internal static std.iy *djw(std.iz *self)
    {
        return (std.iy *) (self);
    }

    /// <summary>
    /// Frees the single 24-byte node whose pointer is stored in self.
    /// </summary>
    internal static void djx(std.iz *self)
    {
        doh((void*) (*(int*) (self)), ((uint) 1), ((uint) 24));
    }

    /// <summary>
    /// Node layout used throughout: pointers at offsets 0, 4 and 8, flag bytes at 12 and 13, and
    /// the stored value at 16, 24 bytes per node.
    /// </summary>
    internal static std.hg *dka(std.iw *_Pnode)
    {
        return (std.hg *) ((byte *) _Pnode + 16);
    }

    internal static std.iw **dkb(std.iw *_Pnode)
    {
        return (std.iw **) ((byte *) _Pnode + 8);
    }

    internal static std.iw **dkc(std.iw *_Pnode)
    {
        return (std.iw **) ((byte *) _Pnode + 4);
    }

    internal static std.iw **dkd(std.iw *_Pnode)
    {
        return (std.iw **) ((byte *) _Pnode);
    }

    internal static sbyte* dke(std.iw *_Pnode)
    {
        return (sbyte*) ((byte *) _Pnode + 13);
    }

    internal static sbyte* dkf(std.iw *_Pnode)
    {
        return (sbyte*) ((byte *) _Pnode + 12);
    }

    /// <summary>
    /// Reads the node pointer stored in self, then returns the address of the pointer at offset 4
    /// inside that node.
    /// </summary>
    internal static std.iw **dki(std.hh *self)
    {
        return (std.iw **) ((byte *) (*(int*) (self)) + 4);
    }

    internal static std.iw **dkj(std.hh *self)
    {
        return (std.iw **) ((byte *) (*(int*) (self)) + 8);
    }

    internal static std.iw **dkl(std.hh *self)
    {
        return (std.iw **) ((byte *) (*(int*) (self)) + 0);
    }

    /// <summary>
    /// Frees every node reachable from _Rootnode. A node whose byte at offset 13 is nonzero ends
    /// the walk and is not freed. For each node it first frees what lies under the offset-8 pointer
    /// by recursion, then continues along the offset-0 pointer in the loop, so recursion depth
    /// follows only offset-8 links.
    /// </summary>
    internal static void dkm(std.hh *self, std.iw *_Rootnode)
    {
        var ___pnext = _Rootnode;
        if (*(sbyte*) ((byte *) _Rootnode + 13) == 0)
        {
            do
            {
                // The recursion finishes before this node is freed, since the offset-8 pointer is
                // read from the node itself.
                dkm(self, (std.iw *) (*(int*) ((byte *) ___pnext + 8)));
                // The next node is read from offset 0 before freeing, because the node's memory is
                // gone after doh.
                ___pnext = (std.iw *) (*(int*) (___pnext));
                // Passes the stored value at offset 16 to dnn, then returns the 24 bytes to doh
                // with a count of 1.
                dnn((std.hg *) ((byte *) _Rootnode + 16), 0u);
                doh((void*) _Rootnode, ((uint) 1), ((uint) 24));
                _Rootnode = ___pnext;
            }
            while (*(sbyte*) ((byte *) ___pnext + 13) == 0);
        }
    }

    /// <summary>
    /// Same zero-then-dmg sequence as diu.
    /// </summary>
    internal static std.hh *dkn(std.hh *self, std.ja *_Parg)
    {
        *(int*) (self) = 0;
        *(int*) ((byte *) self + 4) = 0;
        var ___Result = dmg(((std.iz *) self));
        *(int*) (self) = (int) ___Result;
        return self;
    }

    /// <summary>
    /// Passes the buffer header to gmg as an OdRefCounter.
    /// </summary>
    internal static void dko(hi.Buffer* self)
    {
        gmg(((OdRefCounter*) self));
    }

    /// <summary>
    /// Steps from the header to the data, 16 bytes further on; dks is the inverse.
    /// </summary>
    internal static fn* dkr(hi.Buffer* self)
    {
        return (fn*) ((byte *) self + 16);
    }

    internal static hi.Buffer* dks(hi* self)
    {
        return (hi.Buffer*) (*(int*) (self) - 16);
    }

    internal static CFxSubentPath* dkv(fm *self)
    {
        return (CFxSubentPath*) (*(int*) (self));
    }

    internal static void dky(ho.Buffer* self)
    {
        gmg(((OdRefCounter*) self));
    }

    /// <summary>
    /// Header-to-data step of dkr, for ViewProps.
    /// </summary>
    internal static ViewProps* dlb(ho.Buffer* self)
    {
        return (ViewProps*) ((byte *) self + 16);
    }

    internal static ho.Buffer* dlc(ho* self)
    {
        return (ho.Buffer*) (*(int*) (self) - 16);
    }

    /// <summary>
    /// Returns the data pointer itself, already at the first ViewProps, without going through the
    /// header.
    /// </summary>
    internal static ViewProps* dld(ho *self)
    {
        return (ViewProps*) (*(int*) (self));
    }

    internal static int* dlg(fo *self)
    {
        return (int*) (*(int*) (self));
    }

    internal static OdDbObjectId* dlh(fp *self)
    {
        return (OdDbObjectId*) (*(int*) (self));
    }

    internal static OdResBuf* dli(il *self)
    {
        return (OdResBuf*) (*(int*) (self));
    }

    /// <summary>
    /// Points the iterator at _Pnode, as djq does.
    /// </summary>
    internal static std.iv *dlk(std.iv *self, std.iw *_Pnode, std.ix *_Plist)
    {
        *(int*) (self) = (int) _Pnode;
        return self;
    }

    internal static std.jf *dll(std.je *self)
    {
        return (std.jf *) (self);
    }

    internal static std.jf *gxf(std.je *self)
    {
        return (std.jf *) (self);
    }

    internal static std.ix *dlm(std.jf *self)
    {
        return (std.ix *) (self);
    }

    internal static std.ix *gxg(std.jf *self)
    {
        return (std.ix *) (self);
    }

    internal static std.iy *dln(std.jf *self)
    {
        return (std.iy *) (self);
    }

    internal static std.hg *dlq(std.iw *_Pnode)
    {
        return (std.hg *) ((byte *) _Pnode + 16);
    }

    internal static std.iw **dlr(std.iw *_Pnode)
    {
        return (std.iw **) ((byte *) _Pnode + 8);
    }

    internal static std.iw **dls(std.iw *_Pnode)
    {
        return (std.iw **) ((byte *) _Pnode + 4);
    }

    internal static std.iw **dlt(std.iw *_Pnode)
    {
        return (std.iw **) ((byte *) _Pnode);
    }

    internal static sbyte* dlu(std.iw *_Pnode)
    {
        return (sbyte*) ((byte *) _Pnode + 13);
    }

    internal static sbyte* dlv(std.iw *_Pnode)
    {
        return (sbyte*) ((byte *) _Pnode + 12);
    }

    /// <summary>
    /// Same 24-byte node release as djs.
    /// </summary>
    internal static void dlw(std.jg *self, std.iw *_Ptr, uint _Count)
    {
        doh((void*) _Ptr, ((uint) _Count), ((uint) 24));
    }

    /// <summary>
    /// Frees exactly one 24-byte node.
    /// </summary>
    internal static void dlx(std.iz *self, std.iw *_Pnode)
    {
        doh((void*) _Pnode, ((uint) 1), ((uint) 24));
    }

    /// <summary>
    /// Zeroes both words, then stores the dmg result in the first.
    /// </summary>
    internal static std.iz *dly(std.iz *self, std.ja *_Parg)
    {
        *(int*) (self) = 0;
        *(int*) ((byte *) self + 4) = 0;
        var ___Result = dmg(self);
        *(int*) (self) = (int) ___Result;
        return self;
    }

    /// <summary>
    /// Returns the data pointer of self as an array of fn elements.
    /// </summary>
    internal static fn* dlz(hi *self)
    {
        return (fn*) (*(int*) (self));
    }

    /// <summary>
    /// Destroys numObjects 4-byte elements from last to first, calling the single-object dma
    /// overload on each. For 3 elements at base it visits base+8, base+4 and base. Zero elements
    /// does nothing.
    /// </summary>
    internal static void dma(fn* objects, uint numObjects)
    {
        if (numObjects != 0)
        {
            var __end = (fn*) ((byte *) objects + numObjects * 4);
            do
            {
                numObjects--;
                __end = (fn*) ((byte *) __end - 4);
                dma(__end);
            }
            while (numObjects != 0);
        }
    }

    /// <summary>
    /// Same reverse walk for 368-byte ViewProps, passing 0u to dme for each. For 2 elements at base
    /// it visits base+368, then base.
    /// </summary>
    internal static void dmb(ViewProps* objects, uint numObjects)
    {
        if (numObjects != 0)
        {
            var __end = (ViewProps*) ((byte *) objects + numObjects * 368);
            do
            {
                numObjects--;
                __end = (ViewProps*) ((byte *) __end - 368);
                dme(__end, 0u);
            }
            while (numObjects != 0);
        }
    }

    /// <summary>
    /// Stores the dmg result in the first word and leaves the word at offset 4 as it was.
    /// </summary>
    internal static void dmc(std.iz *self)
    {
        *(int*) (self) = (int) dmg(self);
    }

    internal static void dmb(ViewProps* pObject)
    {
        dme(pObject, 0u);
    }

    /// <summary>
    /// Allocates _Count 24-byte nodes through dof with aligned allocation allowed. 170 nodes (4080
    /// bytes) take the plain path; 171 nodes (4104 bytes) reach the 4096-byte threshold and get a
    /// 32-byte-aligned block.
    /// </summary>
    internal static std.iw *dmj(std.iy *self, uint _Count)
    {
        return (std.iw *) dof(_Count, ((uint) 24), true);
    }

    /// <summary>
    /// Returns the first stored pointer of the array as a CFxSubentRxPath.
    /// </summary>
    internal static CFxSubentRxPath* dmk(fn* objects_)
    {
        return (CFxSubentRxPath*) (*(int*) (objects_));
    }

    /// <summary>
    /// Same node allocation as dmj.
    /// </summary>
    internal static std.iw *dml(std.jg *self, uint _Count)
    {
        return (std.iw *) dof(_Count, ((uint) 24), true);
    }

    /// <summary>
    /// Stores the result of gjw on ch with 7 as the first word of the QString.
    /// </summary>
    internal static QString* dmm(QString* self, f.dn* ch)
    {
        *(int*) (self) = (int) gjw(((sbyte*) ch), ((int) 7));
        return self;
    }

    internal static std.hg *dmn(std.hg *_Val)
    {
        return _Val;
    }

    /// <summary>
    /// Passes the stored value to dnn with 0; the node memory itself is not freed here.
    /// </summary>
    internal static void dmo(std.iy *self, std.hg *_Ptr)
    {
        dnn(_Ptr, 0u);
    }

    internal static std.iw **dmp(std.iw **_Val)
    {
        return _Val;
    }

    internal static void dmq(std.iy *self, std.iw **_Ptr)
    {
    }

    internal static std.je *dmr(std.je *self, std._One_then_variadic_args_t __unnamed000, std.ja *_Val1, std._Zero_then_variadic_args_t* __0)
    {
        *(int*) (self) = 0;
        *(int*) ((byte *) self + 4) = 0;
        return self;
    }

    /// <summary>
    /// Writes the pointer held in t into *_Ptr, skipping the write when _Ptr is null.
    /// </summary>
    internal static void dms(std.iy *self, std.iw **_Ptr, std.iw **t)
    {
        if (_Ptr != null)
        {
            *(int*) (_Ptr) = *(int*) (t);
        }
    }

    internal static void dmu(std.jg *_Al, std.hg *_Ptr)
    {
        dnn(_Ptr, 0u);
    }

    internal static void dmv(std.jg *_Al, std.iw **_Ptr)
    {
    }

    internal static std.ja *dmw(std.ja *_Arg)
    {
        return _Arg;
    }

    internal static std._Zero_then_variadic_args_t* dmx(std._Zero_then_variadic_args_t* _Arg)
    {
        return _Arg;
    }

    internal static std.jf *dmy(std.jf *self, std._Zero_then_variadic_args_t __unnamed000)
    {
        *(int*) (self) = 0;
        *(int*) ((byte *) self + 4) = 0;
        return self;
    }

    internal static std.iw **dmz(std.iw **_Arg)
    {
        return _Arg;
    }

    internal static void dna(std.jg *_Al, std.iw **_Ptr, std.iw **t)
    {
        if (_Ptr != null)
        {
            *(int*) (_Ptr) = *(int*) (t);
        }
    }

    internal static void dnb(my *self)
    {
    }

    /// <summary>
    /// Zeroes both words of self.
    /// </summary>
    internal static std.ix *dnc(std.ix *self)
    {
        *(int*) (self) = 0;
        *(int*) ((byte *) self + 4) = 0;
        return self;
    }

    internal static std.iy *dnd(std.iy *self)
    {
        return self;
    }

    /// <summary>
    /// Same store-then-gmg copy as dja.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal static hi *dne(hi *self, hi *source)
    {
        var ___ptr = *(int*) (source);
        *(int*) (self) = ___ptr;
        gmg((OdRefCounter*) (___ptr - 16));
        return self;
    }

    internal static std.jg *dnf(std.jg *self)
    {
        return self;
    }

    internal static void dng(ni *self)
    {
    }

    internal static void dnj(std.jg *self, std.hg *_Ptr)
    {
        dnn(_Ptr, 0u);
    }

    internal static void dnk(std.jg *self, std.iw **_Ptr)
    {
    }

    internal static void dnl(std.jg *self, std.iw **_Ptr, std.iw **t)
    {
        if (_Ptr != null)
        {
            *(int*) (_Ptr) = *(int*) (t);
        }
    }

    /// <summary>
    /// Runs gma on self, then frees the 4-byte object only when bit 0 of __isHeapAllocated is set.
    /// With 0 only the cleanup runs; with 1 the memory is also released. The same address is
    /// returned in both cases.
    /// </summary>
    internal static void* dnm(QTouchEvent.TouchPoint* self, uint __isHeapAllocated)
    {
        gma(self);
        if ((__isHeapAllocated & 1) != 0)
            delete(((void*) self), 4u);
        return self;
    }

    /// <summary>
    /// Same conditional teardown as dnm, with gjq as the cleanup step.
    /// </summary>
    internal static void* dnq(QSslError* self, uint __isHeapAllocated)
    {
        gjq(self);
        if ((__isHeapAllocated & 1) != 0)
            delete(((void*) self), 4u);
        return self;
    }

    /// <summary>
    /// Allocates _Count elements of _Sz bytes. Large requests get a 32-byte-aligned pointer, with
    /// the real block address stored in the word just below it for doh to recover.
    /// </summary>
    internal static void* dof(uint _Count, uint _Sz, [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool _Try_aligned_allocation)
    {
        // A request for zero elements returns null without allocating.
        if (_Count == 0)
        {
            return (void*) 0;
        }
        // Checks the multiplication before it happens. With _Sz 24, any _Count above 178956970
        // would wrap, so gjx is called instead.
        if (uint.MaxValue / _Sz < _Count)
        {
            gjx();
        }
        var ___Bytes = _Count * _Sz;
        void* _Ptr = default(void*);
        // Blocks of 4096 bytes or more request 35 extra bytes: 4 for the stored block address plus
        // up to 31 bytes of padding to reach a 32-byte boundary.
        if (_Try_aligned_allocation && ((uint) 4096) <= ___Bytes)
        {
            var ____Bytes1 = ___Bytes + 32 + 3;
            // Detects wraparound of the padded size. For ___Bytes 0xFFFFFFF0 the sum wraps to
            // 0x13, which is not larger, so gjx is called.
            if (____Bytes1 <= ___Bytes)
            {
                gjx();
            }
            var ___Block = (uint) @new(____Bytes1);
            if (___Block == 0)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            // Rounds block+35 down to a multiple of 32. A block at 0x1000 gives 0x1023 & ~31 =
            // 0x1020, so the aligned pointer always lies 4 to 35 bytes past the block, leaving
            // room for the address stored just below it.
            _Ptr = (void*) ((___Block + 32 + 3) & ~((uint) 31));
            *(int*) ((byte *) _Ptr - 4) = (int) ___Block;
        }
        else
        {
            // Below the threshold, or when alignment is not requested, the block is returned as
            // allocated.
            _Ptr = @new(___Bytes);
            if (_Ptr == default(void*))
            {
                _invalid_parameter_noinfo_noreturn();
            }
        }
        return _Ptr;
    }

    /// <summary>
    /// Placement delete; nothing is released.
    /// </summary>
    internal static void delete(void *pointer, void *place)
    {
    }

    /// <summary>
    /// Placement new; returns the caller's storage unchanged.
    /// </summary>
    internal static void* @new(uint _Size, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Releases memory from dof. It recomputes count times size to pick the same path dof took, so
    /// callers must pass the original count and size.
    /// </summary>
    internal static void doh(void* _Ptr, uint _Count, uint _Sz)
    {
        // A count whose product with _Sz would wrap cannot have come from dof.
        if (_Count > uint.MaxValue / _Sz)
        {
            _invalid_parameter_noinfo_noreturn();
        }
        // A large block's pointer must be 32-byte aligned, and the word below it must hold a block
        // address 4 to 35 bytes lower, matching dof's layout; any other layout goes to
        // _invalid_parameter_noinfo_noreturn. Pointer 0x1020 reading 0x1000 gives diff 32 and
        // frees 0x1000.
        if (((uint) 4096) <= _Count * _Sz)
        {
            if ((((int) _Ptr) & 31) != 0)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            var ___Block = (uint) *(int*) ((byte *) _Ptr - 4);
            if (___Block >= (uint) _Ptr)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            var diff = (uint) _Ptr - ___Block;
            if (((uint) 4) > diff)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            if (diff > 32 + 3)
            {
                _invalid_parameter_noinfo_noreturn();
            }
            _Ptr = (void*) ___Block;
        }
        // Frees the original allocation, not the aligned pointer.
        delete(((void*) _Ptr));
    }

    internal static void doi(std._Iterator_base0 *self, void *container)
    {
    }

    /// <summary>
    /// Passes the buffer header to gmg as an OdRefCounter.
    /// </summary>
    internal static void dom(fp.Buffer* self)
    {
        gmg(((OdRefCounter*) self));
    }

    internal static OdRxObject* don(OdBaseObjectPtr* self)
    {
        return (OdRxObject*) (*(int*) (self));
    }

    internal static sbyte* doo(sbyte* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Swaps the two bytes through a temporary.
    /// </summary>
    internal static void dop(sbyte* _Left, sbyte* _Right)
    {
        var ___tmp1 = *_Left;
        *_Left = *_Right;
        *_Right = ___tmp1;
    }

    /// <summary>
    /// Stores the raw object pointer only; no other method is called.
    /// </summary>
    internal static OdBaseObjectPtr* doq(OdBaseObjectPtr* self, OdRxObject* pSource)
    {
        *(int*) (self) = (int) pSource;
        return self;
    }

    internal static OdDbObjectId* dor(OdDbObjectId* self, OdDbStub* objectId)
    {
        *(int*) (self) = (int) objectId;
        return self;
    }

    /// <summary>
    /// Writes x, y and z as doubles at offsets 0, 8 and 16, the same layout dgs reads.
    /// </summary>
    internal static OdGePoint3d* dos(OdGePoint3d* self, double xx, double yy, double zz)
    {
        *(double*) (self) = xx;
        *(double*) ((byte *) self + 8) = yy;
        *(double*) ((byte *) self + 16) = zz;
        return self;
    }

    /// <summary>
    /// Writes x and y as doubles at offsets 0 and 8.
    /// </summary>
    internal static OdGePoint2d* dot(OdGePoint2d* self, double xx, double yy)
    {
        *(double*) (self) = xx;
        *(double*) ((byte *) self + 8) = yy;
        return self;
    }

    /// <summary>
    /// Sets the stored object pointer to null.
    /// </summary>
    internal static OdRxObjectPtr* doe(OdRxObjectPtr* self)
    {
        *(int*) (self) = 0;
        return self;
    }

    /// <summary>
    /// An object id is null when its stored stub pointer is 0.
    /// </summary>
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool doy(OdDbObjectId* self)
    {
        return *(int*) (self) == 0;
    }

    internal static OdResBuf* doz(il* self)
    {
        return (OdResBuf*) (*(int*) (self));
    }

    /// <summary>
    /// Sets the stored pointer to null.
    /// </summary>
    internal static il* dpc(il* self)
    {
        *(int*) (self) = 0;
        return self;
    }

    internal static OdRxDictionary* dpg(os *self)
    {
        return (OdRxDictionary*) (*(int*) (self));
    }

    internal static OdRxObject* dph(OdRxObjectPtr* self)
    {
        return (OdRxObject*) (*(int*) (self));
    }

    /// <summary>
    /// Overload with no source, leaving the pointer null.
    /// </summary>
    internal static OdBaseObjectPtr* doq(OdBaseObjectPtr* self)
    {
        *(int*) (self) = 0;
        return self;
    }

    internal static OdRxObject* gxh(OdRxObjectPtr* self)
    {
        return (OdRxObject*) (*(int*) (self));
    }

    /// <summary>
    /// Clears self so dpk sees an empty slot, then hands it the object held by pObject.
    /// </summary>
    internal static os *dpl(os *self, OdRxObjectPtr* pObject)
    {
        *(int*) (self) = 0;
        dpk(self, ((OdRxObject*) (*(int*) (pObject))));
        return self;
    }

    /// <summary>
    /// Forwards the arguments unchanged to SendMessageW and returns its result.
    /// </summary>
    internal static int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
    {
        return SendMessageW(hWnd, Msg, wParam, lParam);
    }
}
