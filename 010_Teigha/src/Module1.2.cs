internal partial class Module1
{
    /// <summary>
    /// Reads the first 4-byte word of the OdString as an address and returns it typed as
    /// OdStringData*. Nothing is copied, so the result stays valid only while that word is
    /// unchanged.
    /// </summary>
    internal static unsafe OdStringData* dpn(OdString* self)
    {
        return (OdStringData*)(*(int*)self);
    }

    /// <summary>
    /// Forwards to dpo and retypes its result as a char pointer, without checking for null.
    /// </summary>
    internal static unsafe char* dpp(OdString* self)
    {
        return (char*)dpo(self);
    }

    /// <summary>
    /// Overwrites the whole 4-byte value of the QFlag with value. It returns the same pointer so
    /// calls can be chained; dpr reads the value back.
    /// </summary>
    internal static unsafe QFlag* dpq(QFlag* self, int value)
    {
        *(int*)self = value;
        return self;
    }

    internal static unsafe int dpr(QFlag* self)
    {
        return *(int*)self;
    }

    /// <summary>
    /// Copies the 4-byte word from source into self, so both hold the same address. It then passes
    /// the block 16 bytes before that address to gmg, the same header offset that dqt subtracts.
    /// For a word of 0x2010, gmg receives 0x2000.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe fk* dpw(fk* self, fk* source)
    {
        int num = *(int*)source;
        *(int*)self = num;
        Module1.gmg((OdRefCounter*)(num - 16));
        return self;
    }

    /// <summary>
    /// Has an empty body, so the count items are neither read nor written.
    /// </summary>
    internal static unsafe void dpy(OdDbObjectId* items, uint count)
    {
    }

    /// <summary>
    /// Skips a 16-byte header and returns the address of the first OdDbObjectId after it. For a
    /// buffer at 0x3000, the items begin at 0x3010. dqb applies the reverse offset.
    /// </summary>
    internal static unsafe OdDbObjectId* dpz(fp.Buffer* self)
    {
        return (OdDbObjectId*)(void*)((int)self + 16);
    }

    /// <summary>
    /// Reads the first word of self as a data address and steps back 16 bytes to the start of its
    /// block. This is the inverse of dpz: a word of 0x3010 gives a buffer at 0x3000.
    /// </summary>
    internal static unsafe fp.Buffer* dqb(fp* self)
    {
        return (fp.Buffer*)(*(int*)self - 16);
    }

    /// <summary>
    /// Passes the buffer pointer to gmg unchanged. It must be the block start that dqt returns, not
    /// the data address held by fk.
    /// </summary>
    internal static unsafe void dqd(fk.Buffer* self)
    {
        Module1.gmg((OdRefCounter*)self);
    }

    internal static unsafe void dqf(OdDbStub** items, uint count)
    {
    }

    /// <summary>
    /// Returns the first OdDbStub* slot, 16 bytes past the start of the buffer, matching the header
    /// size used by dqt and dpw.
    /// </summary>
    internal static unsafe OdDbStub** dqg(fk.Buffer* self)
    {
        return (OdDbStub**)(void*)((int)self + 16);
    }

    /// <summary>
    /// Returns true only when the first 4-byte word of the object is zero, meaning no address is
    /// stored.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dqj(OdBaseObjectPtr* self)
    {
        return *(int*)self == 0;
    }

    /// <summary>
    /// Returns the stored word itself as the OdDbStub* array. This is the data address, not the
    /// block start that dqt computes.
    /// </summary>
    internal static unsafe OdDbStub** dqk(fk* self)
    {
        return (OdDbStub**)(*(int*)self);
    }

    /// <summary>
    /// Leaves the copy to gmk, passing both objects as their OdError base. It returns self so the
    /// call works like an assignment that can be chained.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe OdError_InvalidIndex* dql(OdError_InvalidIndex* self, OdError_InvalidIndex* source)
    {
        Module1.gmk((OdError*)self, (OdError*)source);
        return self;
    }

    /// <summary>
    /// Steps 16 bytes back from the stored data address to the start of the block. dqg adds those
    /// 16 bytes again, so dqg(dqt(x)) equals dqk(x).
    /// </summary>
    internal static unsafe fk.Buffer* dqt(fk* self)
    {
        return (fk.Buffer*)(*(int*)self - 16);
    }

    internal static unsafe void dqu(int* items, uint count)
    {
    }

    internal static unsafe int* dqx(fo.Buffer* self)
    {
        // Returns the int items that follow the 16-byte header of the buffer.
        return (int*)(void*)((int)self + 16);
    }

    internal static unsafe void dqz(fo.Buffer* self)
    {
        // Passes the block start, as computed by dra, to gmg.
        Module1.gmg((OdRefCounter*)self);
    }

    internal static unsafe fo.Buffer* dra(fo* self)
    {
        // Same 16-byte step back as dqt, here for fo. The result is the header that dqz expects.
        return (fo.Buffer*)(*(int*)self - 16);
    }

    /// <summary>
    /// Passes p straight to odrxFree. drc, dut and dwe have identical bodies.
    /// </summary>
    internal static unsafe void drb(void* p)
    {
        Module1.odrxFree(p);
    }

    internal static unsafe void drc(void* p)
    {
        Module1.odrxFree(p);
    }

    /// <summary>
    /// Dereferences _q_value. A null pointer is not checked and would fault.
    /// </summary>
    internal static unsafe int drf(int* _q_value)
    {
        return *_q_value;
    }

    /// <summary>
    /// Reads the first 4-byte word of the object as an int.
    /// </summary>
    internal static unsafe int drg(ov* self)
    {
        return *(int*)self;
    }

    internal static unsafe int* drh(int* t)
    {
        return t;
    }

    /// <summary>
    /// Puts a WeakReference to pDoc into the handle stored 4 bytes into the reactor, so the reactor
    /// does not strongly keep the document alive. That handle must already have been allocated,
    /// because dtv converts its stored word back into a GCHandle.
    /// </summary>
    internal static unsafe void dri(CFxDocLockReactor* self, Teigha.ApplicationServices.Document pDoc)
    {
        Module1.dtv((go*)((int)self + 4), new System.WeakReference(pDoc));
    }

    /// <summary>
    /// Same as dri, but the handle sits 16 bytes into the command reactor.
    /// </summary>
    internal unsafe static void drk(Teigha.ApplicationServices.OdMgdCmdReactor* self, Teigha.ApplicationServices.Document doc)
    {
        Module1.dtv((go*)((int)self + 16), new System.WeakReference(doc));
    }

    internal static unsafe void drt(Teigha.ApplicationServices.OdMgdCmdReactor* self, OdEdCommand* command)
    {
    }

    internal static unsafe void dru(Teigha.ApplicationServices.OdMgdCmdReactor* self, OdEdCommand* command)
    {
    }

    /// <summary>
    /// Retypes self as CFxDatabaseReactor and forwards it to gna. Callers must pass an object laid
    /// out as that type.
    /// </summary>
    internal static unsafe void dsl(qg* self)
    {
        Module1.gna((CFxDatabaseReactor*)self);
    }

    /// <summary>
    /// Clears the document link only when it refers to the native document being reported. The
    /// handle 4 bytes into self is read as a Document. If that Document exists and its GetImpObj
    /// address equals pDoc, the handle target is set to null. A null target, or a different
    /// document, leaves the handle untouched.
    /// </summary>
    internal static unsafe void dso(Teigha.ApplicationServices.OdMgdDocCmdReactor* self, CFxDocument* pDoc)
    {
        Teigha.ApplicationServices.OdMgdDocCmdReactor* impObj = (Teigha.ApplicationServices.OdMgdDocCmdReactor*)((int)self + 4);
        Teigha.ApplicationServices.Document doc = Module1.dti((qo*)impObj);
        if (doc != null && (System.IntPtr)pDoc == doc.GetImpObj())
        {
            Module1.dtj((qo*)impObj, null);
        }
    }

    /// <summary>
    /// Loads the address held in self and adds 16, giving the value stored 16 bytes into the
    /// pointed block. The same +16 offset is used by dvx, dwx, dui and ebb.
    /// </summary>
    internal static unsafe std.qk* dst(std.qj* self)
    {
        return (std.qk*)(*(int*)self + 16);
    }

    /// <summary>
    /// Returns true when the two stored words differ. dud is its exact complement.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dsu(std.qa* self, std.qa* _Right)
    {
        return ((*(int*)self != *(int*)_Right ? 1 : 0) == 0 ? 0 : 1) != 0;
    }

    /// <summary>
    /// Copies the first word of self into result and returns result.
    /// </summary>
    internal static unsafe std.qj* dsw(std.ql* self, std.qj* result)
    {
        *(int*)result = *(int*)self;
        return result;
    }

    /// <summary>
    /// Zeroes both 4-byte words first, so the object holds defined values before dxz runs. dxz's
    /// result then becomes the first word. The second word stays 0; ecc, dxy and gxw read it at
    /// offset 4.
    /// </summary>
    internal static unsafe std.qi* dsz(std.qi* self)
    {
        *(int*)self = 0;
        *(int*)(void*)((int)self + 4) = 0;
        *(int*)self = (int)Module1.dxz((std.qz*)self);
        return self;
    }

    /// <summary>
    /// Forwards to dun, which lowers the counter at offset 16.
    /// </summary>
    internal static unsafe void dta(std.qm* self)
    {
        Module1.dun((std.rc*)self);
    }

    internal static unsafe void dtb(std.qm* self, int* _Val)
    {
        Module1.duo((std.rc*)self, _Val);
    }

    internal static unsafe int* dtc(std.qm* self)
    {
        return Module1.dup((std.rc*)self);
    }

    /// <summary>
    /// Forwards the field 8 bytes into the object to gms and returns its int result. dth passes the
    /// same field to gmg.
    /// </summary>
    internal static unsafe int dtf(qn* self)
    {
        return Module1.gms((OdRefCounter*)((int)self + 8));
    }

    internal static unsafe void dth(qn* self)
    {
        Module1.gmg((OdRefCounter*)((int)self + 8));
    }

    /// <summary>
    /// Rebuilds the GCHandle from the stored word and casts its Target to Document. The result is
    /// null if the target was cleared by dso or dtj, or if the handle was allocated with a null
    /// target. A zero word, such as after dwf, cannot be converted to a GCHandle and throws.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe Teigha.ApplicationServices.Document dti(qo* self)
    {
        System.IntPtr intPtr = new System.IntPtr(*(int*)self);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (Teigha.ApplicationServices.Document)gCHandle.Target;
    }

    /// <summary>
    /// Replaces the target of the existing handle rather than allocating a new one. So dwg must
    /// have run first, and dwf must not have run yet.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal unsafe static qo* dtj(qo* self, Teigha.ApplicationServices.Document t)
    {
        System.IntPtr intPtr = new System.IntPtr(*(int*)self);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        gCHandle.Target = t;
        return self;
    }

    /// <summary>
    /// Returns the stored word as the reactor pointer. dtl and gxi have the same body.
    /// </summary>
    internal static unsafe Teigha.ApplicationServices.OdMgdDocCmdReactor* dtk(qh* self)
    {
        return (Teigha.ApplicationServices.OdMgdDocCmdReactor*)(*(int*)self);
    }

    internal static unsafe Teigha.ApplicationServices.OdMgdDocCmdReactor* dtl(qh* self)
    {
        return (Teigha.ApplicationServices.OdMgdDocCmdReactor*)(*(int*)self);
    }

    /// <summary>
    /// Returns the first word as the CFxFileData pointer. dtp is identical.
    /// </summary>
    internal static unsafe CFxFileData* dto(qp* self)
    {
        return (CFxFileData*)(*(int*)self);
    }

    internal static unsafe CFxFileData* dtp(qp* self)
    {
        return (CFxFileData*)(*(int*)self);
    }

    /// <summary>
    /// Stores pObject and, when it is non-null, allocates a 4-byte block with odrxAlloc, puts its
    /// address at offset 4 and sets it to 1. The offset-4 word is cleared first, so a null pObject
    /// leaves both words zero and allocates nothing.
    /// </summary>
    internal static unsafe qp* dtr(qp* self, CFxFileData* pObject)
    {
        *(int*)(void*)((int)self + 4) = 0;
        *(int*)self = (int)pObject;
        if (pObject != null)
        {
            void* obj = Module1.odrxAlloc(4u);
            *(int*)(void*)((int)self + 4) = (int)obj;
            *(int*)obj = 1;
        }
        return self;
    }

    internal static unsafe void dts(qf* self)
    {
    }

    internal static unsafe void dtt(qf* self)
    {
    }

    /// <summary>
    /// Reads the WeakReference stored as the handle target, as placed by dtv, dri or drk. The same
    /// zero-word rule as dti applies.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.WeakReference dtu(go* self)
    {
        System.IntPtr intPtr = new System.IntPtr(*(int*)self);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (System.WeakReference)gCHandle.Target;
    }

    /// <summary>
    /// Sets the target of an already allocated handle. The first word must have been filled by dil.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal unsafe static go* dtv(go* self, System.WeakReference t)
    {
        System.IntPtr intPtr = new System.IntPtr(*(int*)self);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        gCHandle.Target = t;
        return self;
    }

    /// <summary>
    /// Allocates a GCHandle whose target is null and stores its address in the first word. This
    /// prepares self for dtv and dtu.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static go* dil(go* self)
    {
        System.IntPtr intPtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)self = (int)intPtr.ToPointer();
        return self;
    }

    internal static unsafe void dtw(qg* self)
    {
    }

    internal static unsafe void dtx(qg* self)
    {
    }

    /// <summary>
    /// Resets the first word to zero and returns self.
    /// </summary>
    internal static unsafe og* dty(og* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe std.qk* dtz(std.qk* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Returns the first word as the pointer.
    /// </summary>
    internal static unsafe std.qx* dua(std.qw* self)
    {
        return (std.qx*)(*(int*)self);
    }

    /// <summary>
    /// Same body as dst: the value 16 bytes past the address held in self.
    /// </summary>
    internal static unsafe std.qk* dub(std.qj* self)
    {
        return (std.qk*)(*(int*)self + 16);
    }

    /// <summary>
    /// Stores _Pnode as the first word. _Plist is not read. dvu and dwv have the same form.
    /// </summary>
    internal static unsafe std.qj* duc(std.qj* self, std.qx* _Pnode, std.qy* _Plist)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    /// <summary>
    /// Returns true only when both stored words are equal.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dud(std.qa* self, std.qa* _Right)
    {
        return (*(int*)self == *(int*)_Right ? 1 : 0) != 0;
    }

    /// <summary>
    /// Returns the same address under a different pointer type. duf and dug do the same, so no
    /// offset is applied.
    /// </summary>
    internal static unsafe std.qx** due(std.qz* self)
    {
        return (std.qx**)self;
    }

    internal static unsafe std.qy* duf(std.qz* self)
    {
        return (std.qy*)self;
    }

    internal static unsafe std.ra* dug(std.qz* self)
    {
        return (std.ra*)self;
    }

    /// <summary>
    /// Passes the block whose address is the first word to doh with count 1 and size 24. This
    /// matches the 24-byte units that dyu and dyv obtain from dof.
    /// </summary>
    internal static unsafe void duh(std.qz* self)
    {
        Module1.doh((void*)(*(int*)self), 1u, 24u);
    }

    /// <summary>
    /// Returns the CFxDatabase* slot 16 bytes into the given node. self is not read.
    /// </summary>
    internal static unsafe CFxDatabase** dui(std.ql* self, std.qx* _Pnode)
    {
        return (CFxDatabase**)(void*)((int)_Pnode + 16);
    }

    /// <summary>
    /// Stores the address that dyz finds for _Keyval into result.
    /// </summary>
    internal static unsafe std.qj* duk(std.ql* self, std.qj* result, CFxDatabase** _Keyval)
    {
        *(int*)result = (int)Module1.dyz(self, _Keyval);
        return result;
    }

    /// <summary>
    /// Zeroes both words before dxz runs, as dsz does. _Parg is not read.
    /// </summary>
    internal static unsafe std.ql* dul(std.ql* self, std.ra* _Parg)
    {
        *(int*)self = 0;
        *(int*)(void*)((int)self + 4) = 0;
        *(int*)self = (int)Module1.dxz((std.qz*)self);
        return self;
    }

    /// <summary>
    /// Orders the two stored CFxDatabase pointers as unsigned addresses, strictly. For example,
    /// 0x1000 against 0x2000 gives true, and equal addresses give false. dzx uses the same rule.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dum(std.ra* self, CFxDatabase** _Left, CFxDatabase** _Right)
    {
        return ((uint)(*(int*)_Left) < (uint)(*(int*)_Right) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Lowers the int at offset 16 by one. When it reaches zero, it also clears the word at offset
    /// 12. A counter of 1 thus ends at 0 with offset 12 cleared. dxh later reports true for that
    /// zero counter.
    /// </summary>
    internal static unsafe void dun(std.rc* self)
    {
        int* num = (int*)((int)self + 16);
        *num = *num - 1;
        int* num2 = (int*)((int)self + 16);
        if (*num2 == 0)
        {
            int* num3 = (int*)((int)self + 12);
            *num3 = 0;
        }
    }

    internal static unsafe void dut(void* p)
    {
        Module1.odrxFree(p);
    }

    internal static unsafe Teigha.ApplicationServices.OdMgdDocCmdReactor* gxi(qh* self)
    {
        return (Teigha.ApplicationServices.OdMgdDocCmdReactor*)(*(int*)self);
    }

    /// <summary>
    /// Stores pObject without using mode, and returns self.
    /// </summary>
    internal static unsafe qh* dtn(qh* self, Teigha.ApplicationServices.OdMgdDocCmdReactor* pObject, OdRxObjMod mode)
    {
        *(int*)self = (int)pObject;
        return self;
    }

    internal static unsafe void dux(std.re* self)
    {
    }

    internal static unsafe void dvc(std.rg* self)
    {
    }

    /// <summary>
    /// Retypes self and returns dwm's result.
    /// </summary>
    internal static unsafe int* dvf(std.re* self)
    {
        return Module1.dwm((std.rg*)self);
    }

    /// <summary>
    /// Asks dof for _Count units of 4 bytes each. The paired release is dwr, which passes the same
    /// 4-byte size to doh.
    /// </summary>
    internal static unsafe int* dvg(std.ri* self, uint _Count)
    {
        return (int*)Module1.dof(_Count, 4u, true);
    }

    /// <summary>
    /// These accessors return the fields at offsets 16, 12, 8 and 4 of self, down to dvk. dvl
    /// returns self itself.
    /// </summary>
    internal static unsafe uint* dvh(std.rm* self)
    {
        return (uint*)(void*)((int)self + 16);
    }

    internal static unsafe uint* dvi(std.rm* self)
    {
        return (uint*)(void*)((int)self + 12);
    }

    internal static unsafe uint* dvj(std.rm* self)
    {
        return (uint*)(void*)((int)self + 8);
    }

    internal static unsafe int*** dvk(std.rm* self)
    {
        return (int***)(void*)((int)self + 4);
    }

    internal static unsafe std.ri* dvl(std.rm* self)
    {
        return (std.ri*)self;
    }

    internal static unsafe void dvm(std.rm* self)
    {
    }

    /// <summary>
    /// Shifts the byte offset right by 2 to get a 4-byte slot index, then masks it with the value
    /// at offset 8 minus one. With 8 at offset 8 and _Off 20: 20 &gt;&gt; 2 is 5, and 5 &amp; 7 is
    /// 5. With _Off 36: 9 &amp; 7 is 1, so the index wraps. dwo repeats this for std.rs.
    /// </summary>
    internal static unsafe uint dvp(std.rm* self, uint _Off)
    {
        return (uint)(*(int*)(void*)((int)self + 8) - 1) & (_Off >> 2 & 1073741823u);
    }

    internal static unsafe std.ro* dvq(std.rn* self)
    {
        return (std.ro*)self;
    }

    internal static unsafe std.ra* dvr(std.rn* self)
    {
        return (std.ra*)self;
    }

    internal static unsafe std.qy* dvs(std.ro* self)
    {
        return (std.qy*)self;
    }

    /// <summary>
    /// Adds 16 to the stored address, as in dst and dub.
    /// </summary>
    internal static unsafe std.qk* dvt(std.qa* self)
    {
        return (std.qk*)(*(int*)self + 16);
    }

    internal static unsafe std.qa* dvu(std.qa* self, std.qx* _Pnode, std.qy* _Plist)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    /// <summary>
    /// Releases one 24-byte node through doh. self is not read.
    /// </summary>
    internal static unsafe void dvv(std.qz* self, std.qx* _Pnode)
    {
        Module1.doh(_Pnode, 1u, 24u);
    }

    /// <summary>
    /// Same zeroing before dxz as dsz, applied directly to std.qz.
    /// </summary>
    internal static unsafe std.qz* dvw(std.qz* self, std.ra* _Parg)
    {
        *(int*)self = 0;
        *(int*)(void*)((int)self + 4) = 0;
        *(int*)self = (int)Module1.dxz(self);
        return self;
    }

    /// <summary>
    /// Address of the value 16 bytes into the node. dwx has the same body.
    /// </summary>
    internal static unsafe std.qk* dvx(std.qx* _Pnode)
    {
        return (std.qk*)(void*)((int)_Pnode + 16);
    }

    internal static unsafe CFxDatabase** dvy(std.ql* self, std.qk* _Val)
    {
        return (CFxDatabase**)_Val;
    }

    internal static unsafe void dwe(void* p)
    {
        Module1.odrxFree(p);
    }

    /// <summary>
    /// Frees the handle and zeroes the stored word. After this, dti or dtj on the same object would
    /// try to convert a zero value and throw.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal unsafe static void dwf(qo* self)
    {
        System.IntPtr intPtr = new System.IntPtr(*(int*)self);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        gCHandle.Free();
        *(int*)self = 0;
    }

    /// <summary>
    /// Allocates a handle with a null target and stores its address in the first word. This must
    /// run before dti, dtj or dwf use the handle.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static qo* dwg(qo* self)
    {
        System.IntPtr intPtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)self = (int)intPtr.ToPointer();
        return self;
    }

    internal static unsafe void dwi(std.rr* self)
    {
    }

    internal static unsafe void dwk(std.rs* self)
    {
    }

    internal static unsafe std.ri* dwl(std.rr* self)
    {
        return (std.ri*)self;
    }

    /// <summary>
    /// Moves the counter at offset 8 back by _Off. dxo moves it forward by the same amount.
    /// </summary>
    internal static unsafe std.re* dwn(std.re* self, int _Off)
    {
        *(int*)(void*)((int)self + 8) = *(int*)(void*)((int)self + 8) - _Off;
        return self;
    }

    internal static unsafe uint dwo(std.rs* self, uint _Off)
    {
        return (uint)(*(int*)(void*)((int)self + 8) - 1) & (_Off >> 2 & 1073741823u);
    }

    /// <summary>
    /// Releases _Count 4-byte units at _Ptr through doh. This pairs with dwq, which obtains them
    /// through dof.
    /// </summary>
    internal static unsafe void dwp(std.rt* self, int** _Ptr, uint _Count)
    {
        Module1.doh(_Ptr, _Count, 4u);
    }

    internal static unsafe int** dwq(std.rt* self, uint _Count)
    {
        return (int**)Module1.dof(_Count, 4u, true);
    }

    internal static unsafe void dwr(std.ri* self, int* _Ptr, uint _Count)
    {
        Module1.doh(_Ptr, _Count, 4u);
    }

    /// <summary>
    /// Pointer retype only. gxs is the same.
    /// </summary>
    internal static unsafe std.rs* dws(std.rm* self)
    {
        return (std.rs*)self;
    }

    internal static unsafe std.rs* gxs(std.rm* self)
    {
        return (std.rs*)self;
    }

    /// <summary>
    /// Releases the block addressed by the first word as one 8-byte unit, then zeroes that word. So
    /// a second call passes a zero address instead of the freed one.
    /// </summary>
    internal static unsafe void dwt(std.rm* self)
    {
        Module1.doh((void*)(*(int*)self), 1u, 8u);
        *(int*)self = 0;
    }

    internal static unsafe std.qw* dwv(std.qw* self, std.qx* _Pnode, std.qy* _Plist)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    internal static unsafe std.qk* dwx(std.qx* _Pnode)
    {
        return (std.qk*)(void*)((int)_Pnode + 16);
    }

    /// <summary>
    /// Releases _Count 24-byte nodes, matching dyu's allocation size.
    /// </summary>
    internal static unsafe void dwy(std.ru* self, std.qx* _Ptr, uint _Count)
    {
        Module1.doh(_Ptr, _Count, 24u);
    }

    internal static unsafe std.ru* dwz(std.qz* self)
    {
        return (std.ru*)self;
    }

    /// <summary>
    /// Recomputes the first word from dxz and leaves the second word unchanged.
    /// </summary>
    internal static unsafe void dxa(std.qz* self)
    {
        *(int*)self = (int)Module1.dxz(self);
    }

    /// <summary>
    /// Returns the link fields of a node at offsets 8, 4 and 0: dxb, dxc and dxd. dxu, dxv and dxw
    /// repeat them. dyi walks the links at offsets 8 and 0.
    /// </summary>
    internal static unsafe std.qx** dxb(std.qx* _Pnode)
    {
        return (std.qx**)(void*)((int)_Pnode + 8);
    }

    internal static unsafe std.qx** dxc(std.qx* _Pnode)
    {
        return (std.qx**)(void*)((int)_Pnode + 4);
    }

    internal static unsafe std.qx** dxd(std.qx* _Pnode)
    {
        return (std.qx**)_Pnode;
    }

    /// <summary>
    /// Returns the address held in self, typed as a pointer to the node link at offset 0 of that
    /// block.
    /// </summary>
    internal static unsafe std.qx** dxe(std.ql* self)
    {
        return (std.qx**)(*(int*)self);
    }

    /// <summary>
    /// Returns true when the counter at offset 16 is zero. dun is the method that brings it to
    /// zero.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dxh(std.rc* self)
    {
        return (*(int*)(void*)((int)self + 16) == 0 ? 1 : 0) != 0;
    }

    /// <summary>
    /// Returns a fixed constant, without reading self. dxr, dyo and dyw return the same value.
    /// </summary>
    internal static unsafe uint dxi(std.rc* self)
    {
        return 1073741823u;
    }

    internal static unsafe int* dxj(std.ry* self, uint _Count)
    {
        return (int*)Module1.dof(_Count, 4u, true);
    }

    /// <summary>
    /// 8-byte units go through doh here, and through dof in dxl, so the sizes match.
    /// </summary>
    internal static unsafe void dxk(std.rz* self, std._Container_proxy* _Ptr, uint _Count)
    {
        Module1.doh(_Ptr, _Count, 8u);
    }

    internal static unsafe std._Container_proxy* dxl(std.rz* self, uint _Count)
    {
        return (std._Container_proxy*)Module1.dof(_Count, 8u, true);
    }

    internal static unsafe std._Container_proxy* dxm(std.rz* self, std._Container_proxy* _Val)
    {
        return _Val;
    }

    internal static unsafe std.rs* dxn(std.rr* self)
    {
        return (std.rs*)self;
    }

    internal static unsafe std.rs* gxu(std.rr* self)
    {
        return (std.rs*)self;
    }

    /// <summary>
    /// Adds _Off to the int at offset 8 and returns self for chaining.
    /// </summary>
    internal static unsafe std.re* dxo(std.re* self, int _Off)
    {
        *(int*)(void*)((int)self + 8) = *(int*)(void*)((int)self + 8) + _Off;
        return self;
    }

    internal static unsafe int** dxp(std.sa* self, uint _Count)
    {
        return (int**)Module1.dof(_Count, 4u, true);
    }

    internal static unsafe void dxq(std.sa* self, int** _Ptr, uint _Count)
    {
        Module1.doh(_Ptr, _Count, 4u);
    }

    internal static unsafe uint dxr(std.ri* self, std._Nil nil)
    {
        return 1073741823u;
    }

    internal static unsafe uint* gxm(std.rm* self)
    {
        return (uint*)(void*)((int)self + 16);
    }

    internal static unsafe std.ri* gxn(std.rm* self)
    {
        return (std.ri*)self;
    }

    internal static unsafe std._Container_proxy** dxs(std.rm* self)
    {
        return (std._Container_proxy**)self;
    }

    internal static unsafe std.ru* dxt(std.ro* self)
    {
        return (std.ru*)self;
    }

    /// <summary>
    /// Calls dyp on the same address and returns self.
    /// </summary>
    internal static unsafe std.qa* dww(std.qa* self)
    {
        Module1.dyp((std.qw*)self);
        return self;
    }

    internal static unsafe std.qx** dxu(std.qx* _Pnode)
    {
        return (std.qx**)(void*)((int)_Pnode + 8);
    }

    internal static unsafe std.qx** dxv(std.qx* _Pnode)
    {
        return (std.qx**)(void*)((int)_Pnode + 4);
    }

    internal static unsafe std.qx** dxw(std.qx* _Pnode)
    {
        return (std.qx**)_Pnode;
    }

    internal static unsafe void dxx(std.sb* self, std.qx* _Ptr, uint _Count)
    {
        Module1.doh(_Ptr, _Count, 24u);
    }

    /// <summary>
    /// Pointer to the uint at offset 4, the same field that ecc reads and that dsz sets to 0.
    /// </summary>
    internal static unsafe uint* dxy(std.qz* self)
    {
        return (uint*)(void*)((int)self + 4);
    }

    internal static unsafe std.qx** gxj(std.qz* self)
    {
        return (std.qx**)self;
    }

    /// <summary>
    /// Returns the byte flag at offset 13, which dyi checks to decide where to stop. dyd returns
    /// the byte at offset 12. dys and dyt repeat these.
    /// </summary>
    internal static unsafe sbyte* dyc(std.qx* _Pnode)
    {
        return (sbyte*)(void*)((int)_Pnode + 13);
    }

    internal static unsafe sbyte* dyd(std.qx* _Pnode)
    {
        return (sbyte*)(void*)((int)_Pnode + 12);
    }

    /// <summary>
    /// Loads the address held in self, then points 4 bytes into that block. dyg points 8 bytes in.
    /// </summary>
    internal static unsafe std.qx** dyf(std.ql* self)
    {
        return (std.qx**)(*(int*)self + 4);
    }

    internal static unsafe std.qx** dyg(std.ql* self)
    {
        return (std.qx**)(*(int*)self + 8);
    }

    /// <summary>
    /// Releases every node reachable from _Rootnode whose byte at offset 13 is zero. A start node
    /// with that byte nonzero is left alone. For each node, the chain at offset 8 is cleared first
    /// by recursion. The link at offset 0 is read before the node's 24-byte block is handed to doh,
    /// because the freed block must not be read afterwards. The loop then continues with that
    /// linked node. Recursion depth grows with the length of the offset-8 chains.
    /// </summary>
    internal static unsafe void dyi(std.ql* self, std.qx* _Rootnode)
    {
        std.qx* ptr = _Rootnode;
        if (*(sbyte*)(void*)((int)_Rootnode + 13) == 0)
        {
            while (true)
            {
                Module1.dyi(self, (std.qx*)(*(int*)(void*)((int)ptr + 8)));
                ptr = (std.qx*)(*(int*)ptr);
                Module1.doh(_Rootnode, 1u, 24u);
                _Rootnode = ptr;
                if (*(sbyte*)(void*)((int)ptr + 13) != 0)
                {
                    break;
                }
            }
        }
    }

    internal static unsafe void dyj(std.ry* self, int* _Ptr, uint _Count)
    {
        Module1.doh(_Ptr, _Count, 4u);
    }

    internal static unsafe std._Container_proxy* dyk(std._Container_proxy* _Val)
    {
        return _Val;
    }

    internal static unsafe std._Container_proxy* dyl(std.sh* self, uint _Count)
    {
        return (std._Container_proxy*)Module1.dof(_Count, 8u, true);
    }

    internal static unsafe void dym(std.sh* self, std._Container_proxy* _Ptr, uint _Count)
    {
        Module1.doh(_Ptr, _Count, 8u);
    }

    internal static unsafe std.ri* gxr(std.rr* self)
    {
        return (std.ri*)self;
    }

    /// <summary>
    /// Copies the first word of _Pdeque only when it is non-null. Otherwise self is unchanged.
    /// </summary>
    internal static unsafe void dyn(std.rg* self, std.rs* _Pdeque)
    {
        if (_Pdeque != null)
        {
            *(int*)self = *(int*)_Pdeque;
        }
    }

    internal static unsafe uint dyo(std.ry* _Al)
    {
        return 1073741823u;
    }

    internal static unsafe sbyte* dys(std.qx* _Pnode)
    {
        return (sbyte*)(void*)((int)_Pnode + 13);
    }

    internal static unsafe sbyte* dyt(std.qx* _Pnode)
    {
        return (sbyte*)(void*)((int)_Pnode + 12);
    }

    /// <summary>
    /// Obtains _Count 24-byte units through dof. dwy and dxx release them with the same size.
    /// </summary>
    internal static unsafe std.qx* dyu(std.ru* self, uint _Count)
    {
        return (std.qx*)Module1.dof(_Count, 24u, true);
    }

    internal static unsafe std.qy* gxk(std.qz* self)
    {
        return (std.qy*)self;
    }

    internal static unsafe std.ro* gxo(std.rn* self)
    {
        return (std.ro*)self;
    }

    internal static unsafe std.qy* gxq(std.ro* self)
    {
        return (std.qy*)self;
    }

    internal static unsafe std.qx* dyv(std.sb* self, uint _Count)
    {
        return (std.qx*)Module1.dof(_Count, 24u, true);
    }

    internal static unsafe uint dyw(std.ry* self)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Leaves the lookup of _Keyval to dzz, which fills result, and then returns result.
    /// </summary>
    internal static unsafe std.st* dyx(std.qi* self, std.st* result, CFxDatabase** _Keyval)
    {
        Module1.dzz(self, result, _Keyval);
        return result;
    }

    internal unsafe static std.qk* dyy(std.qk* _Val)
    {
        return _Val;
    }

    internal static unsafe int* dza(int* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe void dzb(std.ri* self, int* _Ptr)
    {
    }

    /// <summary>
    /// Copies *value into *_Ptr only when _Ptr is non-null. value is not checked. dzt, eac, eau,
    /// ebf and ebn follow the same rule.
    /// </summary>
    internal static unsafe void dzc(std.ri* self, int* _Ptr, int* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe std.qx** dze(std.qx** _Val)
    {
        return _Val;
    }

    internal static unsafe void dzf(std.ru* self, std.qx** _Ptr)
    {
    }

    /// <summary>
    /// Clears the first two words. tag, _Val1 and args are not read.
    /// </summary>
    internal static unsafe std.rn* dzg(std.rn* self, std._One_then_variadic_args_t tag, std.ra* _Val1, std._Zero_then_variadic_args_t* args)
    {
        *(int*)self = 0;
        *(int*)(void*)((int)self + 4) = 0;
        return self;
    }

    internal static unsafe CFxDatabase** dzh(std.qk* _Val)
    {
        return (CFxDatabase**)_Val;
    }

    internal static unsafe std.rt* dzi(std.rt* self, std.ri* _Right)
    {
        return self;
    }

    internal static unsafe int** dzj(int** _Val)
    {
        return _Val;
    }

    internal static unsafe void dzk(std.ri* self, int** _Ptr)
    {
    }

    /// <summary>
    /// Moves the bytes between _First and _Last to _Dest and returns the address just past the last
    /// one written. For _First 0x100 and _Last 0x10C, 12 bytes (three 4-byte entries) move, and the
    /// result is _Dest + 12. memmove keeps this correct even when the ranges overlap. eak, ebj and
    /// ebx share this body.
    /// </summary>
    internal static unsafe int** dzl(int** _First, int** _Last, int** _Dest, std.rt* _Al)
    {
        uint num = (uint)_Last - (uint)_First;
        Module1.memmove(_Dest, _First, num);
        return (int**)(void*)((int)num + (int)_Dest);
    }

    internal static unsafe void dzn(int** _First, int** _Last, std.rt* _Al)
    {
    }

    internal static unsafe std.rz* dzo(std.rz* self, std.ri* _Right)
    {
        return self;
    }

    internal static unsafe void dzp(std.rz* self, std._Container_proxy* _Ptr)
    {
    }

    internal static unsafe std._Container_proxy* dzq(std._Container_proxy* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe void dzs(std.ru* self, std.qk* _Ptr)
    {
    }

    internal static unsafe void dzt(std.ru* self, std.qx** _Ptr, std.qx** value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe std._Container_proxy* dzu(std._Container_proxy* _Val)
    {
        return _Val;
    }

    internal static unsafe std.ri* dzw(std.ri* self)
    {
        return self;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dzx(std.ql* self, CFxDatabase** _Left, CFxDatabase** _Right)
    {
        return ((uint)(*(int*)_Left) < (uint)(*(int*)_Right) ? 1 : 0) != 0;
    }

    internal static unsafe std.ra* gxl(std.qz* self)
    {
        return (std.ra*)self;
    }

    internal static unsafe std.ry* dzy(std.ry* self)
    {
        return self;
    }

    internal static unsafe std.ra* gxp(std.rn* self)
    {
        return (std.ra*)self;
    }

    internal static unsafe void eaa(std.ry* _Al, int* _Ptr)
    {
    }

    internal static unsafe int* eab(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void eac(std.ry* _Al, int* _Ptr, int* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe void ead(std.sb* _Al, std.qx** _Ptr)
    {
    }

    internal static unsafe std.ra* eae(std.ra* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Zeroes two words and ignores tag, like dzg and eav.
    /// </summary>
    internal static unsafe std.ro* eaf(std.ro* self, std._Zero_then_variadic_args_t tag)
    {
        *(int*)self = 0;
        *(int*)(void*)((int)self + 4) = 0;
        return self;
    }

    internal static unsafe std.ri* eag(std.ri* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.sa* eah(std.sa* self, std.ry* allocator)
    {
        return self;
    }

    internal static unsafe void eai(std.ry* _Al, int** _Ptr)
    {
    }

    internal static unsafe int** eaj(int** _Src)
    {
        return _Src;
    }

    internal static unsafe int** eak(int** _First, int** _Last, int** _Dest, std.rt* _Al)
    {
        uint num = (uint)_Last - (uint)_First;
        Module1.memmove(_Dest, _First, num);
        return (int**)(void*)((int)num + (int)_Dest);
    }

    /// <summary>
    /// Writes _Src into the slot at _Dest and returns _Dest.
    /// </summary>
    internal static unsafe int*** eal(int*** _Dest, int** _Src)
    {
        *(int*)_Dest = (int)_Src;
        return _Dest;
    }

    internal static unsafe void ean(int** first, int** last, std.rt* allocator, std.cq tag)
    {
    }

    internal unsafe static std.sh* eao(std.sh* self, std.ry* allocator)
    {
        return self;
    }

    internal static unsafe void eap(std.sh* _Al, std._Container_proxy* _Ptr)
    {
    }

    internal static unsafe std._Container_proxy* eaq(std._Container_proxy* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void eas(std.sb* _Al, std.qk* _Ptr)
    {
    }

    internal static unsafe std.qx** eat(std.qx** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void eau(std.sb* _Al, std.qx** _Ptr, std.qx** value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal unsafe static std.qy* eav(std.qy* self)
    {
        *(int*)self = 0;
        *(int*)(void*)((int)self + 4) = 0;
        return self;
    }

    internal static unsafe std.ru* eaw(std.ru* self)
    {
        return self;
    }

    internal unsafe static std.sb* eax(std.sb* self)
    {
        return self;
    }

    internal static unsafe CFxDatabase** eay(CFxDatabase** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Records the address of keyval in the first word. ebo does the same.
    /// </summary>
    internal static unsafe std.tb* eaz(std.tb* self, CFxDatabase** keyval)
    {
        *(int*)self = (int)keyval;
        return self;
    }

    internal static unsafe std.tc* eba(std.tc* self)
    {
        return self;
    }

    /// <summary>
    /// Has ebs build a node from piecewise, keyArgs and valueArgs. It then gives ebt the node
    /// together with the address of the value 16 bytes into it, and _Where. ebt fills result.
    /// </summary>
    internal static unsafe std.qj* ebb(std.ql* self, std.qj* result, std.qa _Where, std.piecewise_construct_t* piecewise, std.tb* keyArgs, std.tc* valueArgs)
    {
        std.qx* ptr = Module1.ebs((std.qz*)self, piecewise, keyArgs, valueArgs);
        Module1.ebt(self, result, _Where, (std.qk*)(void*)((int)ptr + 16), ptr);
        return result;
    }

    internal static unsafe void ebe(std.ry* self, int* _Ptr)
    {
    }

    internal static unsafe void ebf(std.ry* self, int* _Ptr, int* value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe void ebg(std.sb* self, std.qx** _Ptr)
    {
    }

    internal static unsafe void ebh(std.ry* self, int** _Ptr)
    {
    }

    internal unsafe static std._Really_trivial_ptr_iterator_tag* ebi(std._Really_trivial_ptr_iterator_tag* self, int*** first, int*** last)
    {
        return self;
    }

    internal static unsafe int** ebj(int** _First, int** _Last, int** _Dest, std.rt* allocator, std._Really_trivial_ptr_iterator_tag iteratorTag, std.cq tag)
    {
        uint num = (uint)_Last - (uint)_First;
        Module1.memmove(_Dest, _First, num);
        return (int**)(void*)((int)num + (int)_Dest);
    }

    internal static unsafe void ebk(std.sh* self, std._Container_proxy* _Ptr)
    {
    }

    internal static unsafe void ebm(std.sb* self, std.qk* _Ptr)
    {
    }

    internal static unsafe void ebn(std.sb* self, std.qx** _Ptr, std.qx** value)
    {
        if (_Ptr != null)
        {
            *_Ptr = *value;
        }
    }

    internal static unsafe std.tb* ebo(std.tb* self, CFxDatabase** _This_arg)
    {
        *(int*)self = (int)_This_arg;
        return self;
    }

    internal static unsafe std.piecewise_construct_t* ebp(std.piecewise_construct_t* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.tb* ebq(std.tb* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.tc* ebr(std.tc* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.qj* ebu(std.qj* _Arg)
    {
        return _Arg;
    }

    internal static unsafe bool* ebv(bool* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.qj* ebw(std.qj* _Arg)
    {
        return _Arg;
    }

    internal static unsafe int** ebx(int** _First, int** _Last, int** _Dest)
    {
        uint num = (uint)_Last - (uint)_First;
        Module1.memmove(_Dest, _First, num);
        return (int**)(void*)((int)num + (int)_Dest);
    }

    /// <summary>
    /// Runs ecd on the same address and returns self.
    /// </summary>
    internal static unsafe std.qa* eby(std.qa* self)
    {
        Module1.ecd((std.qw*)self);
        return self;
    }

    /// <summary>
    /// This overload of dvu takes no node and sets the first word to zero. dwv has a matching
    /// overload.
    /// </summary>
    internal static unsafe std.qa* dvu(std.qa* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe void ebz(std.qz* self, std.qx* _Pnode)
    {
        Module1.doh(_Pnode, 1u, 24u);
    }

    internal static unsafe void ecb(std.ql* self, std.qx* _Newnode)
    {
        Module1.doh(_Newnode, 1u, 24u);
    }

    /// <summary>
    /// Returns the uint at offset 4, which dsz and dul start at 0.
    /// </summary>
    internal static unsafe uint ecc(std.ql* self)
    {
        return (uint)(*(int*)(void*)((int)self + 4));
    }

    internal static unsafe std.qw* dwv(std.qw* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe uint* gxw(std.qz* self)
    {
        return (uint*)(void*)((int)self + 4);
    }

    /// <summary>
    /// Ignores tag and returns self unchanged.
    /// </summary>
    internal static unsafe std.tc* ece(std.tc* self, std._Exact_args_t tag)
    {
        return self;
    }
}
