/*
 * Low-level helpers that read and write native objects at fixed byte offsets, treating pointers as
 * 4-byte ints. One group serves list-style containers whose nodes are 12 bytes: allocation and
 * release pass that size to dof and doh, elements are pointer slots filled by null-guarded
 * Construct overloads, and MaxSize returns a bound tied to that node size. Other helpers copy or
 * destroy editor-input errors through their OdError base, index object id arrays, and map
 * reference-counted buffers to a header 16 bytes before their data. The reactor handlers that do
 * work turn native prompt callbacks into managed events. Each looks up an EditorEventImpl and an
 * Editor through GCHandle values kept in 4-byte slots, which must hold live targets when a handler
 * runs and are zeroed when freed.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Teigha.EditorInput;
using Teigha.Geometry;

internal partial class Module1
{
    /// <summary>
    /// The std.sc value begins with the std.rw layout, so the same address serves as both and no
    /// offset is added.
    /// </summary>
    internal unsafe static std.rw* ListBaseOf(std.sc* self)
    {
        return (std.rw*)self;
    }
    /// <summary>
    /// Every node is 12 bytes, three 4-byte slots; the count, that size and true go to dof.
    /// FreeNode and DeallocateNodes pass the same 12 to doh, so the sizes on both sides must stay
    /// matched.
    /// </summary>
    internal unsafe static std.rv* AllocateNodes(std.se* self, uint _Count)
    {
        return (std.rv*)Module1.dof(_Count, 12U, true);
    }
    /// <summary>
    /// Releases exactly one node: doh gets count 1 and the same 12-byte size AllocateNodes used.
    /// </summary>
    internal unsafe static void FreeNode(std.sn* self, std.sk* _Pnode)
    {
        Module1.doh((void*)_Pnode, 1U, 12U);
    }
    internal unsafe static std.rv* AllocateNodes(std.sj* self, uint _Count)
    {
        return (std.rv*)Module1.dof(_Count, 12U, true);
    }
    /// <summary>
    /// The first 4-byte slot of std.sp holds the head node address; it is read as an int and turned
    /// back into a pointer, so this layout depends on 4-byte pointers.
    /// </summary>
    internal unsafe static std.sk* GetHead(std.sp* self)
    {
        return (std.sk*)*(int*)self;
    }
    internal unsafe static void DeallocateNodes(std.sq* self, std.sk* _Ptr, uint _Count)
    {
        Module1.doh((void*)_Ptr, _Count, 12U);
    }
    /// <summary>
    /// The size count lives in the second 4-byte slot, right after the slot at offset 0 that
    /// GetValueBase and GetNodeAllocator alias.
    /// </summary>
    internal unsafe static uint* GetSizeField(std.sm* self)
    {
        return (uint*)((int)self + 4);
    }
    internal unsafe static std.sl* GetValueBase(std.sm* self)
    {
        return (std.sl*)self;
    }
    internal unsafe static std.sq* GetNodeAllocator(std.sm* self)
    {
        return (std.sq*)self;
    }
    /// <summary>
    /// Node layout: offset 4 holds the previous-node link and offset 8 the stored Fx.qq* value,
    /// which fills the 12-byte node. For a node at 0x2000 the value slot is 0x2008.
    /// </summary>
    internal unsafe static Fx.qq** NodeValue(std.sk* _Pnode)
    {
        return (Fx.qq**)((int)_Pnode + 8);
    }
    internal unsafe static std.sk** NodePrev(std.sk* _Pnode)
    {
        return (std.sk**)((int)_Pnode + 4);
    }
    internal unsafe static std.sl* GetValueBase(std.so* self)
    {
        return (std.sl*)self;
    }
    internal unsafe static std.sq* GetNodeAllocator(std.so* self)
    {
        return (std.sq*)self;
    }
    /// <summary>
    /// Same offset as NodePrev; both give the address of one link slot, so writing through either
    /// changes the same field.
    /// </summary>
    internal unsafe static std.sk** NodePrevLink(std.sk* _Pnode)
    {
        return (std.sk**)((int)_Pnode + 4);
    }
    internal unsafe static void DeallocateNodes(std.sr* self, std.sk* _Ptr, uint _Count)
    {
        Module1.doh((void*)_Ptr, _Count, 12U);
    }
    /// <summary>
    /// Forward and MoveValue hand back the pointer unchanged; element values are plain pointers, so
    /// there is nothing to move.
    /// </summary>
    internal unsafe static Fx.qr** Forward(Fx.qr** _Val)
    {
        return _Val;
    }
    internal unsafe static Fx.qr** MoveValue(Fx.qr** _Val)
    {
        return _Val;
    }
    internal unsafe static std.rv** Forward(std.rv** _Val)
    {
        return _Val;
    }
    /// <summary>
    /// Elements are raw pointers that own nothing here, so destroying one does nothing; node memory
    /// itself is released only through FreeNode or DeallocateNodes.
    /// </summary>
    internal unsafe static void Destroy(std.se* self, std.rv** _Ptr)
    {
    }
    /// <summary>
    /// Zeroes both 4-byte slots of the pair; the tag argument only selects this overload and is
    /// never read.
    /// </summary>
    internal unsafe static std.sc* InitPair(std.sc* self, std._Zero_then_variadic_args_t tag)
    {
        *(int*)self = 0;
        *(int*)((int)self + 4) = 0;
        return self;
    }
    internal unsafe static void Destroy(std.se* self, Fx.qr** _Ptr)
    {
    }
    internal unsafe static Fx.qq** Forward(Fx.qq** _Val)
    {
        return _Val;
    }
    internal unsafe static Fx.qq** MoveValue(Fx.qq** _Val)
    {
        return _Val;
    }
    /// <summary>
    /// Copies one 4-byte pointer value into the slot. A null destination makes the call a no-op,
    /// and value is then not read at all.
    /// </summary>
    internal unsafe static void Construct(std.se* self, std.rv** _Ptr, std.rv** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static std.sk** Forward(std.sk** _Val)
    {
        return _Val;
    }
    internal unsafe static void Destroy(std.sq* self, std.sk** _Ptr)
    {
    }
    internal unsafe static void Destroy(std.sq* self, Fx.qq** _Ptr)
    {
    }
    internal unsafe static std.rw* InitPair(std.rw* self)
    {
        *(int*)self = 0;
        *(int*)((int)self + 4) = 0;
        return self;
    }
    internal unsafe static std.se* InitAllocator(std.se* self)
    {
        return self;
    }
    internal unsafe static std.sj* InitAllocator(std.sj* self)
    {
        return self;
    }
    /// <summary>
    /// 357913941 is the largest count whose product with the 12-byte node size fits in a uint:
    /// 357913941 × 12 = 4294967292, while one more would pass 4294967295. Every MaxSize and
    /// MaxSizeOf overload here returns this same fixed bound.
    /// </summary>
    internal unsafe static uint MaxSize(std.rd* self)
    {
        return 357913941U;
    }
    internal unsafe static uint MaxSize(std.rx* self)
    {
        return 357913941U;
    }
    internal unsafe static uint MaxSize(std.se* self, std._Nil nil)
    {
        return 357913941U;
    }
    /// <summary>
    /// The allocator sits at offset 0 of std.rq, so the container address is reinterpreted
    /// directly.
    /// </summary>
    internal unsafe static std.se* GetAllocator(std.rq* self)
    {
        return (std.se*)self;
    }
    internal unsafe static uint MaxSize(std.sq* self, std._Nil nil)
    {
        return 357913941U;
    }
    internal unsafe static std.sq* GetAllocator(std.sm* self)
    {
        return (std.sq*)self;
    }
    internal unsafe static std.se* GetAllocator(std.sc* self)
    {
        return (std.se*)self;
    }
    internal unsafe static uint MaxSizeOf(std.sj* _Al)
    {
        return 357913941U;
    }
    internal unsafe static std.sq* GetAllocator(std.so* self)
    {
        return (std.sq*)self;
    }
    internal unsafe static uint MaxSizeOf(std.sr* _Al)
    {
        return 357913941U;
    }
    internal unsafe static uint MaxSize(std.sj* self)
    {
        return 357913941U;
    }
    internal unsafe static uint MaxSize(std.sr* self)
    {
        return 357913941U;
    }
    internal unsafe static Fx.qr** ForwardArg(Fx.qr** _Arg)
    {
        return _Arg;
    }
    internal unsafe static Fx.qq** ForwardArg(Fx.qq** _Arg)
    {
        return _Arg;
    }
    internal unsafe static void DestroyWith(std.sj* _Al, std.rv** _Ptr)
    {
    }
    internal unsafe static void DestroyWith(std.sj* _Al, Fx.qr** _Ptr)
    {
    }
    internal unsafe static std.rv** ForwardArg(std.rv** _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Performs the same null-guarded pointer copy as Construct; _Al is accepted for the call shape
    /// but never read.
    /// </summary>
    internal unsafe static void ConstructWith(std.sj* _Al, std.rv** _Ptr, std.rv** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void DestroyWith(std.sr* _Al, std.sk** _Ptr)
    {
    }
    internal unsafe static void DestroyWith(std.sr* _Al, Fx.qq** _Ptr)
    {
    }
    /// <summary>
    /// The std.sq and std.sr overloads type the same 12-byte allocation as std.sk* nodes, matching
    /// the layout NodePrev and NodeValue read.
    /// </summary>
    internal unsafe static std.sk* AllocateNodes(std.sq* self, uint _Count)
    {
        return (std.sk*)Module1.dof(_Count, 12U, true);
    }
    internal unsafe static std.sk* AllocateNodes(std.sr* self, uint _Count)
    {
        return (std.sk*)Module1.dof(_Count, 12U, true);
    }
    /// <summary>
    /// Same null-guarded 4-byte copy as the other Construct overloads, here for Fx.qr* elements.
    /// </summary>
    internal unsafe static void Construct(std.se* self, Fx.qr** _Ptr, Fx.qr** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void Construct(std.sq* self, Fx.qq** _Ptr, Fx.qq** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void Destroy(std.sj* self, std.rv** _Ptr)
    {
    }
    internal unsafe static void Destroy(std.sj* self, Fx.qr** _Ptr)
    {
    }
    internal unsafe static void Construct(std.sj* self, std.rv** _Ptr, std.rv** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void Destroy(std.sr* self, std.sk** _Ptr)
    {
    }
    internal unsafe static void Destroy(std.sr* self, Fx.qq** _Ptr)
    {
    }
    internal unsafe static void Construct(std.sq* self, std.sk** _Ptr, std.sk** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void ConstructWith(std.sj* _Al, Fx.qr** _Ptr, Fx.qr** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void ConstructWith(std.sr* _Al, Fx.qq** _Ptr, Fx.qq** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static std.sk** ForwardArg(std.sk** _Arg)
    {
        return _Arg;
    }
    internal unsafe static void ConstructWith(std.sr* _Al, std.sk** _Ptr, std.sk** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void Construct(std.sj* self, Fx.qr** _Ptr, Fx.qr** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void Construct(std.sr* self, Fx.qq** _Ptr, Fx.qq** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    internal unsafe static void Construct(std.sr* self, std.sk** _Ptr, std.sk** value)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)value;
        }
    }
    /// <summary>
    /// Each Destruct casts to OdError* and hands the object to gmj, so OdEdEmptyInput, OdEdKeyword
    /// and OdEdOtherInput must start with an OdError layout at offset 0.
    /// </summary>
    internal unsafe static void Destruct(OdEdEmptyInput* self)
    {
        Module1.gmj((OdError*)self);
    }
    internal unsafe static void Destruct(OdEdKeyword* self)
    {
        Module1.gmj((OdError*)self);
    }
    internal unsafe static void Destruct(OdEdOtherInput* self)
    {
        Module1.gmj((OdError*)self);
    }
    /// <summary>
    /// Copy-assignment hands the whole copy to gmk with self first and source second, then returns
    /// self so calls can be chained.
    /// </summary>
    [SpecialName]
    internal unsafe static OdEdEmptyInput* Assign(OdEdEmptyInput* self, OdEdEmptyInput* source)
    {
        Module1.gmk((OdError*)self, (OdError*)source);
        return self;
    }
    [SpecialName]
    internal unsafe static OdEdKeyword* Assign(OdEdKeyword* self, OdEdKeyword* source)
    {
        Module1.gmk((OdError*)self, (OdError*)source);
        return self;
    }
    [SpecialName]
    internal unsafe static OdEdOtherInput* Assign(OdEdOtherInput* self, OdEdOtherInput* source)
    {
        Module1.gmk((OdError*)self, (OdError*)source);
        return self;
    }
    /// <summary>
    /// Identical to the OdEdKeyword Assign overload; both go through gmk.
    /// </summary>
    internal unsafe static OdEdKeyword* CopyAssign(OdEdKeyword* self, OdEdKeyword* source)
    {
        Module1.gmk((OdError*)self, (OdError*)source);
        return self;
    }
    internal unsafe static OdEdException* Assign(OdEdException* self, OdEdException* source)
    {
        Module1.gmk((OdError*)self, (OdError*)source);
        return self;
    }
    /// <summary>
    /// The layer record pointer is the single 4-byte slot at offset 0; InitLayerPtr clears that
    /// slot to zero.
    /// </summary>
    internal unsafe static OdDbLayerTableRecord* GetLayerRecord(adn* self)
    {
        return (OdDbLayerTableRecord*)*(int*)self;
    }
    internal unsafe static adn* InitLayerPtr(adn* self)
    {
        *(int*)self = 0;
        return self;
    }
    internal unsafe static OdDbEntity* GetEntity(uq* self)
    {
        return (OdDbEntity*)*(int*)self;
    }
    /// <summary>
    /// The slot is zeroed before fdd runs, so fdd sees an empty value instead of leftover memory;
    /// pObject is dereferenced to get the object address passed on.
    /// </summary>
    internal unsafe static uq* InitEntityPtr(uq* self, OdBaseObjectPtr* pObject)
    {
        *(int*)self = 0;
        Module1.fdd(self, (OdRxObject*)*(int*)pObject);
        return self;
    }
    /// <summary>
    /// Element address is base + index × 4, where base is the pointer stored in the first slot of
    /// fp; index 3 yields base + 12. evl receives the index, and fda runs before the base is read,
    /// so the base reflects anything fda changes.
    /// </summary>
    internal unsafe static OdDbObjectId* IdAt(fp* self, uint index)
    {
        Module1.evl(self, index);
        Module1.fda(self);
        return (OdDbObjectId*)((int)(index * 4U) + *(int*)self);
    }
    /// <summary>
    /// Differs from IdAt only by not calling fda, so the base address is read as it stands after
    /// evl.
    /// </summary>
    internal unsafe static OdDbObjectId* IdAtReadOnly(fp* self, uint arrayIndex)
    {
        Module1.evl(self, arrayIndex);
        return (OdDbObjectId*)((int)(arrayIndex * 4U) + *(int*)self);
    }
    [SpecialName]
    internal unsafe static std.adf* Assign(std.adf* self, std.adf* source)
    {
        return self;
    }
    /// <summary>
    /// Both tolerance doubles, at offsets 0 and 8, get the same value t; EqualVector reads back the
    /// one at offset 8.
    /// </summary>
    internal unsafe static OdGeTol* InitTolerance(OdGeTol* self, double t)
    {
        *(double*)self = t;
        *(double*)((int)self + 8) = t;
        return self;
    }
    internal unsafe static double EqualVector(OdGeTol* self)
    {
        return *(double*)((int)self + 8);
    }
    /// <summary>
    /// Each row spans 32 bytes, four doubles, so row 2 begins 64 bytes in; the row is not
    /// range-checked here.
    /// </summary>
    internal unsafe static double* MatrixRow(OdGeMatrix3d* self, int row)
    {
        return (double*)(row * 32 + (int)self);
    }
    /// <summary>
    /// The object id array occupies offset 0 of the path, so the path address is reused as fp*.
    /// </summary>
    internal unsafe static fp* ObjectIds(OdDbFullSubentPath* self)
    {
        return (fp*)self;
    }
    /// <summary>
    /// The subentity type is the int at offset 4 of OdDbSubentId.
    /// </summary>
    internal unsafe static int SubentType(OdDbSubentId* self)
    {
        return *(int*)((int)self + 4);
    }
    /// <summary>
    /// Passes the caller's objectIdsArg first and the path's own id array second to fds.
    /// </summary>
    internal unsafe static void CopyObjectIds(OdDbFullSubentPath* self, fp* objectIdsArg)
    {
        Module1.fds(objectIdsArg, (fp*)self);
    }
    internal unsafe static OdDbHandle* AssignHandle(OdDbHandle* self, ulong value)
    {
        *(long*)self = (long)value;
        return self;
    }
    /// <summary>
    /// The stored pointer points 16 bytes past the buffer start; subtracting 16 reaches the
    /// OdRefCounter header, and only a count above 1 returns true. A count of exactly 1 returns
    /// false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsShared(adu* self)
    {
        return Module1.gms((OdRefCounter*)(*(int*)self - 16)) > 1;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AlwaysTrue()
    {
        return true;
    }
    internal unsafe static void ReleaseBuffer(adu.Buffer* self)
    {
        Module1.gmg((OdRefCounter*)self);
    }
    internal unsafe static void FreeBytes(byte* data, uint size)
    {
    }
    /// <summary>
    /// BufferData and GetBuffer are inverses: data sits 16 bytes after the header, so a buffer at
    /// 0x3000 has data at 0x3010, and a stored data pointer 0x3010 maps back to 0x3000.
    /// </summary>
    internal unsafe static byte* BufferData(adu.Buffer* self)
    {
        return (byte*)((int)self + 16);
    }
    internal unsafe static adu.Buffer* GetBuffer(adu* self)
    {
        return (adu.Buffer*)(*(int*)self - 16);
    }
    /// <summary>
    /// Stores the raw pointer only; mode is ignored and no reference-count call is made here.
    /// </summary>
    internal unsafe static il* InitResBufPtr(il* self, OdResBuf* pObject, OdRxObjMod mode)
    {
        *(int*)self = (int)pObject;
        return self;
    }
    internal unsafe static void AddRef(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self)
    {
    }
    internal unsafe static void Release(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self)
    {
    }
    /// <summary>
    /// Copies the three floats at offsets 0, 4 and 8 one by one and returns self for chaining.
    /// </summary>
    [SpecialName]
    internal unsafe static CFxVector3d* Assign(CFxVector3d* self, CFxVector3d* source)
    {
        *(float*)self = *(float*)source;
        *(float*)((int)self + 4) = *(float*)((int)source + 4);
        *(float*)((int)self + 8) = *(float*)((int)source + 8);
        return self;
    }
    internal unsafe static boost.none_t* Assign(boost.none_t* self, boost.none_t.init_tag tag)
    {
        return self;
    }
    internal unsafe static boost.optional_ns.in_place_init_t* Assign(boost.optional_ns.in_place_init_t* self, boost.optional_ns.in_place_init_t.init_tag tag)
    {
        return self;
    }
    internal unsafe static boost.optional_ns.in_place_init_if_t* Assign(boost.optional_ns.in_place_init_if_t* self, boost.optional_ns.in_place_init_if_t.init_tag tag)
    {
        return self;
    }
    /// <summary>
    /// The optional lives at offset 16; only its leading flag byte is cleared, and the stored value
    /// bytes are left as they were.
    /// </summary>
    internal unsafe static void ResetOptional(CFxLineTypeTraitsInfo* self)
    {
        boost.aei* optional = (boost.aei*)((int)self + 16);
        if (*(byte*)optional != 0)
        {
            *(sbyte*)optional = 0;
        }
    }
    internal unsafe static void ResetOptional(boost.aei* self)
    {
        if (*(byte*)self != 0)
        {
            *(sbyte*)self = 0;
        }
    }
    /// <summary>
    /// SetEditorTarget retargets the handle at offset 40 rather than allocating, so that slot must
    /// already hold a handle from AllocEditorHandle. The document's implementation pointer is then
    /// read back through that handle and stored at offset 48, so editor must not be null.
    /// </summary>
    internal unsafe static void SetEditor(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, Teigha.EditorInput.Editor editor)
    {
        afm* handle = (afm*)((int)self + 40);
        Module1.SetEditorTarget(handle, editor);
        *(int*)((int)self + 48) = (int)Module1.GetEditor(handle).Document.GetImpObj();
    }
    internal unsafe static void MarkChanged(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self)
    {
        *(sbyte*)((int)self + 32) = 1;
    }
    /// <summary>
    /// Passes index 0 and id to eoe on the id array held at offset 16.
    /// </summary>
    internal unsafe static void InsertObjectId(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, OdDbObjectId* id)
    {
        Module1.eoe((fp*)((int)self + 16), 0U, id);
    }
    /// <summary>
    /// Nothing is built unless a delegate is attached to m_pPromptedForStringEvent on the
    /// EditorEventImpl behind the handle at offset 20. fff receives self − 4; measured from there,
    /// self + 36 is offset 40, where SetEditor keeps its handle, and it supplies the sender. The
    /// text from glz is read up to its terminating null.
    /// </summary>
    internal unsafe static void OnPromptedForString(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, CFxString* outString)
    {
        if (Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForStringEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, returnStatus);
            promptResult.SetStringResult(new string(Module1.glz(outString)));
            PromptStringResultEventArgs e = new PromptStringResultEventArgs(promptResult);
            Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForStringEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    /// <summary>
    /// Quiescent-state events pass null event args; only the sender editor is supplied.
    /// </summary>
    internal unsafe static void OnEnteringQuiescentState(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self)
    {
        acp* events = (acp*)((int)self + 20);
        if (Module1.NativeHandleToObject(events).m_pEnteringQuiescentStateEvent != null)
        {
            Module1.NativeHandleToObject(events).m_pEnteringQuiescentStateEvent(Module1.EditorOf((afm*)((int)self + 36)), null);
        }
    }
    internal unsafe static void OnLeavingQuiescentState(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self)
    {
        acp* events = (acp*)((int)self + 20);
        if (Module1.NativeHandleToObject(events).m_pLeavingQuiescentStateEvent != null)
        {
            Module1.NativeHandleToObject(events).m_pLeavingQuiescentStateEvent(Module1.EditorOf((afm*)((int)self + 36)), null);
        }
    }
    /// <summary>
    /// The point is read as three doubles at offsets 0, 8 and 16 of pointOut. Status and
    /// StringResult come from the PromptResult that fff builds and are combined with the point in a
    /// new PromptPointResult.
    /// </summary>
    internal unsafe static void OnPromptedForPoint(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, OdGePoint3d* pointOut)
    {
        if (Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForPointEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, returnStatus);
            Teigha.Geometry.Point3d point = new Teigha.Geometry.Point3d(*(double*)pointOut, *(double*)((int)pointOut + 8), *(double*)((int)pointOut + 16));
            PromptPointResultEventArgs e = new PromptPointResultEventArgs(new PromptPointResult(promptResult.Status, promptResult.StringResult, point));
            Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForPointEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    /// <summary>
    /// The angle arrives by value and is wrapped unchanged in a PromptDoubleResult; the events
    /// object is looked up twice through the same handle.
    /// </summary>
    internal unsafe static void OnPromptedForAngle(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, double dAngle)
    {
        acp* events = (acp*)((int)self + 20);
        if (Module1.NativeHandleToObject(events).m_pPromptedForAngleEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, returnStatus);
            PromptDoubleResultEventArgs e = new PromptDoubleResultEventArgs(new PromptDoubleResult(promptResult.Status, promptResult.StringResult, dAngle));
            Module1.NativeHandleToObject(events).m_pPromptedForAngleEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    /// <summary>
    /// Same pattern as OnPromptedForAngle, with dDistance as the wrapped value.
    /// </summary>
    internal unsafe static void OnPromptedForDistance(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, double dDistance)
    {
        acp* events = (acp*)((int)self + 20);
        if (Module1.NativeHandleToObject(events).m_pPromptedForDistanceEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, returnStatus);
            PromptDoubleResultEventArgs e = new PromptDoubleResultEventArgs(new PromptDoubleResult(promptResult.Status, promptResult.StringResult, dDistance));
            Module1.NativeHandleToObject(events).m_pPromptedForDistanceEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    internal unsafe static void OnPromptingForOrientation(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, CFxUserIO* userIO)
    {
    }
    internal unsafe static void OnPromptedForOrientation(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, double dAngle)
    {
    }
    /// <summary>
    /// Handled like OnPromptedForPoint, reading the second corner's three doubles at offsets 0, 8
    /// and 16.
    /// </summary>
    internal unsafe static void OnPromptedForCorner(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, OdGePoint3d* secondPoint)
    {
        if (Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForCornerEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, returnStatus);
            Teigha.Geometry.Point3d point = new Teigha.Geometry.Point3d(*(double*)secondPoint, *(double*)((int)secondPoint + 8), *(double*)((int)secondPoint + 16));
            PromptPointResultEventArgs e = new PromptPointResultEventArgs(new PromptPointResult(promptResult.Status, promptResult.StringResult, point));
            Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForCornerEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    internal unsafe static void OnPromptingForScale(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, CFxUserIO* userIO)
    {
    }
    internal unsafe static void OnPromptedForScale(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, double dScale)
    {
    }
    /// <summary>
    /// As in OnPromptedForString, the keyword text is copied into a new managed string before it is
    /// set on the result.
    /// </summary>
    internal unsafe static void OnPromptedForKeyword(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, CFxString* outKeyword)
    {
        if (Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForKeywordEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, returnStatus);
            promptResult.SetStringResult(new string(Module1.glz(outKeyword)));
            PromptStringResultEventArgs e = new PromptStringResultEventArgs(promptResult);
            Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForKeywordEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    /// <summary>
    /// retValue is passed through unchanged; status and text come from the result fff builds.
    /// </summary>
    internal unsafe static void OnPromptedForInteger(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, int retValue)
    {
        if (Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForIntegerEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, returnStatus);
            PromptIntegerResultEventArgs e = new PromptIntegerResultEventArgs(new PromptIntegerResult(promptResult.Status, promptResult.StringResult, retValue));
            Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pPromptedForIntegerEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    internal unsafe static void OnPromptingForText(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, CFxUserIO* userIO)
    {
    }
    internal unsafe static void OnPromptedForText(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, CFxString* retValue)
    {
    }
    internal unsafe static void OnPromptingForSelection(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, CFxUserIO* userIO)
    {
    }
    internal unsafe static void OnPromptedForSelection(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, std.aaq* retValue)
    {
    }
    internal unsafe static void OnPromptingForNumber(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int* pDefault, CFxUserIO* userIO)
    {
    }
    internal unsafe static void OnPromptedForNumber(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, int retValue)
    {
    }
    /// <summary>
    /// Same as the angle and distance handlers, but raising m_pPromptedForDoubleEvent.
    /// </summary>
    internal unsafe static void OnPromptedForDouble(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int returnStatus, CFxUserIO* userIO, double retValue)
    {
        acp* events = (acp*)((int)self + 20);
        if (Module1.NativeHandleToObject(events).m_pPromptedForDoubleEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, returnStatus);
            PromptDoubleResultEventArgs e = new PromptDoubleResultEventArgs(new PromptDoubleResult(promptResult.Status, promptResult.StringResult, retValue));
            Module1.NativeHandleToObject(events).m_pPromptedForDoubleEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    /// <summary>
    /// The vector and pick point are each read as three doubles at offsets 0, 8 and 16.
    /// DraggingEndedEventArgs takes only the status from the PromptResult, not its string.
    /// </summary>
    internal unsafe static void OnDraggingEnded(Teigha.EditorInput.CFxUnmdgEditorEventReactor* self, int iResult, OdGePoint3d* pickPoint, OdGeVector3d* vector, CFxUserIO* userIO)
    {
        if (Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pDraggingEndedEvent != null)
        {
            PromptResult promptResult = Module1.fff((Teigha.EditorInput.CFxUnmdgEditorEventReactor*)((int)self - 4), userIO, iResult);
            Teigha.Geometry.Vector3d vector2 = new Teigha.Geometry.Vector3d(*(double*)vector, *(double*)((int)vector + 8), *(double*)((int)vector + 16));
            Teigha.Geometry.Point3d pt = new Teigha.Geometry.Point3d(*(double*)pickPoint, *(double*)((int)pickPoint + 8), *(double*)((int)pickPoint + 16));
            DraggingEndedEventArgs e = new DraggingEndedEventArgs(promptResult.Status, pt, vector2);
            Module1.NativeHandleToObject((acp*)((int)self + 20)).m_pDraggingEndedEvent(Module1.EditorOf((afm*)((int)self + 36)), e);
        }
    }
    /// <summary>
    /// Iterators are equal when their stored 4-byte addresses match; the pointed-to classes are not
    /// compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool NotEqual(std.aeq* self, std.aeq* _Right)
    {
        return *(int*)self != *(int*)_Right;
    }
    /// <summary>
    /// Steps one OdRxClass* slot, 4 bytes; from 0x1000 the next position is 0x1004.
    /// </summary>
    internal unsafe static std.aeq* Increment(std.aeq* self)
    {
        *(int*)self = *(int*)self + 4;
        return self;
    }
    internal unsafe static OdRxClass** Dereference(std.aeq* self)
    {
        return (OdRxClass**)*(int*)self;
    }
    internal unsafe static void ResetOptional(boost.optional_detail.aew* self)
    {
        if (*(byte*)self != 0)
        {
            *(sbyte*)self = 0;
        }
    }
    /// <summary>
    /// The flag is cleared first, so self reads as empty unless rhs holds a value; only then is the
    /// double at offset 8 copied and the flag set to 1. An empty rhs leaves self empty with its old
    /// value bytes untouched.
    /// </summary>
    [SpecialName]
    internal unsafe static boost.aei* Assign(boost.aei* self, boost.aei* rhs)
    {
        *(sbyte*)self = 0;
        if (*(byte*)rhs != 0)
        {
            double* pValue = (double*)((int)self + 8);
            if (pValue != null)
            {
                *pValue = *(double*)((int)rhs + 8);
            }
            *(sbyte*)self = 1;
        }
        return self;
    }
    /// <summary>
    /// Reads the 4-byte slot as a GCHandle and returns its target cast to Editor; a slot zeroed by
    /// FreeEditorHandle makes the GCHandle cast throw InvalidOperationException.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static Teigha.EditorInput.Editor GetEditor(afm* handle)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)handle);
        return (Teigha.EditorInput.Editor)gcHandle.Target;
    }
    /// <summary>
    /// Identical to GetEditor; the event handlers use this one for the sender.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static Teigha.EditorInput.Editor EditorOf(afm* handle)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)handle);
        return (Teigha.EditorInput.Editor)gcHandle.Target;
    }
    /// <summary>
    /// Only changes the target of an existing handle, so AllocEditorHandle must have filled the
    /// slot first.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static afm* SetEditorTarget(afm* handle, Teigha.EditorInput.Editor t)
    {
        GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)handle);
        gcHandle.Target = t;
        return handle;
    }
    /// <summary>
    /// Zeroing the slot after Free keeps it from holding a freed handle value.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeEditorHandle(afm* handle)
    {
        ((GCHandle)new IntPtr(*(int*)handle)).Free();
        *(int*)handle = 0;
    }
    /// <summary>
    /// Allocates a handle whose target is null and stores its value in the 4-byte slot; the editor
    /// is attached later through SetEditorTarget.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static afm* AllocEditorHandle(afm* handle)
    {
        *(int*)handle = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
        return handle;
    }
    /// <summary>
    /// Returns the EditorEventImpl target of the handle in the slot; the handlers read fields on it
    /// directly, so the target must be set before any of them runs.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static Teigha.EditorInput.EditorEventImpl NativeHandleToObject(acp* handle)
    {
        return (Teigha.EditorInput.EditorEventImpl)((GCHandle)new IntPtr(*(int*)handle)).Target;
    }
    /// <summary>
    /// Same free-then-zero order as FreeEditorHandle, for the events handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeNativeHandle(acp* handle)
    {
        ((GCHandle)new IntPtr(*(int*)handle)).Free();
        *(int*)handle = 0;
    }
    /// <summary>
    /// Allocated with a null target, like AllocEditorHandle.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static acp* AllocNativeHandle(acp* handle)
    {
        *(int*)handle = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
        return handle;
    }
    /// <summary>
    /// Begin copies offset 0 and End offset 4 of std.afn, giving a half-open range; with begin
    /// 0x1000 and end 0x100C, Increment and NotEqual visit three entries.
    /// </summary>
    internal unsafe static std.aeq* End(std.afn* self, std.aeq* result)
    {
        *(int*)result = *(int*)((int)self + 4);
        return result;
    }
    internal unsafe static std.aeq* Begin(std.afn* self, std.aeq* result)
    {
        *(int*)result = *(int*)self;
        return result;
    }
    /// <summary>
    /// fit is called before gzf, so the end pointer is taken first; fig then receives the array,
    /// gzf's result and that end pointer, in that order.
    /// </summary>
    internal unsafe static void ClearIds(fp* self)
    {
        OdDbObjectId* end = Module1.fit(self);
        Module1.fig(self, Module1.gzf(self), end);
    }
    /// <summary>
    /// Zeroes three consecutive 4-byte slots at offsets 0, 4 and 8.
    /// </summary>
    internal unsafe static std.aaq* InitTriple(std.aaq* self)
    {
        *(int*)self = 0;
        *(int*)((int)self + 4) = 0;
        *(int*)((int)self + 8) = 0;
        return self;
    }
    /// <summary>
    /// fiw runs first; the result is the address 4 bytes before the pointer gjt returns, so a
    /// return of 0x5010 yields 0x500C.
    /// </summary>
    internal unsafe static QString* Last(afw* self)
    {
        Module1.fiw(self);
        return (QString*)((int)Module1.gjt((QListData*)self) - 4);
    }
    /// <summary>
    /// Same three-slot zeroing as the std.aaq overload.
    /// </summary>
    internal unsafe static std.aas* InitTriple(std.aas* self)
    {
        *(int*)self = 0;
        *(int*)((int)self + 4) = 0;
        *(int*)((int)self + 8) = 0;
        return self;
    }
}
