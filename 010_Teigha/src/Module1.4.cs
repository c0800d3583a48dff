/*
 * Gives the managed wrappers raw-memory access to native objects in a 32-bit layout, where
 * pointers and GCHandle values are 4-byte words. It covers smart-pointer accessors,
 * reference-counted arrays whose 16-byte buffer header sits just before the element data, an
 * ordered tree keyed by CFxDocument pointers, and tracker and monitor linked lists. Tree nodes are
 * 24 bytes: left, parent and right links at offsets 0, 4 and 8, colour and nil bytes at 12 and 13,
 * and the key at 16. Tracker list nodes are 12 bytes with next, prev and value at 0, 4 and 8. The
 * tree and the tracker list keep a head sentinel pointer at offset 0 and an element count at
 * offset 4, so end iterators are the head. The drag tracker and point monitor callbacks pass
 * native input to managed JigPrompts, PromptDragOptions and Editor objects held through GCHandle
 * weak references.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using Teigha.EditorInput;
using Teigha.Geometry;

internal partial class Module1
{
    /// <summary>
    /// Reads the interface pointer from the smart pointer's first field; no reference-count call is
    /// made.
    /// </summary>
    internal static unsafe OdAbstractViewPE* AbstractViewPEPtrGet(OdAbstractViewPEPtr* ptr)
    {
        return *(OdAbstractViewPE**)ptr;
    }

    /// <summary>
    /// Clears the held pointer first, so AbstractViewPEPtrQuery starts from an empty smart pointer.
    /// The query then asks the referenced object for the abstract-view protocol, and that call
    /// decides what is stored.
    /// </summary>
    internal static unsafe OdAbstractViewPEPtr* ConstructAbstractViewPEPtr(OdAbstractViewPEPtr* ptr, OdBaseObjectPtr* pObject)
    {
        *(OdAbstractViewPE**)ptr = null;
        AbstractViewPEPtrQuery(ptr, *(OdRxObject**)pObject);
        return ptr;
    }

    /// <summary>
    /// Stores the given pointer straight into the smart pointer's first field; nothing here touches
    /// a reference count.
    /// </summary>
    internal static unsafe OdAbstractViewPEPtr* ConstructAbstractViewPEPtr(OdAbstractViewPEPtr* ptr, OdAbstractViewPE* pObject, OdRxObjMod attach)
    {
        *(OdAbstractViewPE**)ptr = pObject;
        return ptr;
    }

    /// <summary>
    /// The array field points at element data, and the buffer header begins 16 bytes earlier. That
    /// header address goes to RxClassArrayBufferRelease, which decides what happens to the shared
    /// buffer.
    /// </summary>
    internal static unsafe void RxClassArrayDestroy(OdRxClassArray* array)
    {
        RxClassArrayBufferRelease((OdRxClassArray.Buffer*)(*(byte**)array - 16));
    }

    /// <summary>
    /// Shares the source's buffer instead of copying elements. The data pointer is copied, then the
    /// reference counter in the header 16 bytes before the data is incremented, so the count
    /// includes the new holder.
    /// </summary>
    internal static unsafe OdRxClassArray* RxClassArrayAssign(OdRxClassArray* array, OdRxClassArray* source)
    {
        byte* data = *(byte**)source;
        *(byte**)array = data;
        RefCounterIncrement((OdRefCounter*)(data - 16));
        return array;
    }

    /// <summary>
    /// Returns the raw database pointer held in the smart pointer's first field.
    /// </summary>
    internal static unsafe OdDbDatabase* DatabasePtrGet(OdDbDatabasePtr* ptr)
    {
        return *(OdDbDatabase**)ptr;
    }

    /// <summary>
    /// Frees the head sentinel as one element of 24 bytes, the node size that
    /// DocumentNodeAllocatorAllocate also uses.
    /// </summary>
    internal static unsafe void DocumentTreeBaseFreeHead(std.DocumentTreeBase* tree)
    {
        DeallocateElements(*(void**)tree, 1u, 24u);
    }

    /// <summary>
    /// Zeroes the head and size words before DocumentTreeBuyHead runs, so the tree is in a defined
    /// state during that call. The new head sentinel is then stored at offset 0, and the size
    /// starts at 0.
    /// </summary>
    internal static unsafe std.DocumentTree* ConstructDocumentTree(std.DocumentTree* tree, std.DocumentLess* comparator)
    {
        *(int*)tree = 0;
        *(int*)((byte*)tree + 4) = 0;
        *(std.DocumentTreeNode**)tree = DocumentTreeBuyHead((std.DocumentTreeBase*)tree);
        return tree;
    }

    internal static unsafe OdDbViewTableRecord* ViewTableRecordPtrGet(OdDbViewTableRecordPtr* ptr)
    {
        return *(OdDbViewTableRecord**)ptr;
    }

    /// <summary>
    /// The reference counter is the first field of the buffer header, so the buffer address itself
    /// is passed to RefCounterIncrement.
    /// </summary>
    internal static unsafe void RxClassArrayBufferAddRef(OdRxClassArray.Buffer* buffer)
    {
        RefCounterIncrement((OdRefCounter*)buffer);
    }

    /// <summary>
    /// Steps back from the data pointer to the header. For example, data at 0x2010 gives a header
    /// at 0x2000.
    /// </summary>
    internal static unsafe OdRxClassArray.Buffer* RxClassArrayBuffer(OdRxClassArray* array)
    {
        return (OdRxClassArray.Buffer*)(*(byte**)array - 16);
    }

    /// <summary>
    /// The array's first field is the element pointer itself, so it is returned without offset.
    /// </summary>
    internal static unsafe OdRxClass** RxClassArrayData(OdRxClassArray* array)
    {
        return *(OdRxClass***)array;
    }

    /// <summary>
    /// The head link is the tree's first field, so the tree address is also the address of its head
    /// pointer.
    /// </summary>
    internal static unsafe std.DocumentTreeNode** DocumentTreeBaseGetHead(std.DocumentTreeBase* tree)
    {
        return (std.DocumentTreeNode**)tree;
    }

    /// <summary>
    /// Releases one 24-byte node; the tree argument is only there to match the other node helpers.
    /// </summary>
    internal static unsafe void DocumentTreeBaseFreeNode(std.DocumentTreeBase* tree, std.DocumentTreeNode* node)
    {
        DeallocateElements(node, 1u, 24u);
    }

    /// <summary>
    /// Uses the same steps as ConstructDocumentTree: head and size are zeroed, then a head sentinel
    /// is allocated and stored.
    /// </summary>
    internal static unsafe std.DocumentTreeBase* ConstructDocumentTreeBase(std.DocumentTreeBase* tree, std.DocumentLess* comparator)
    {
        *(int*)tree = 0;
        *(int*)((byte*)tree + 4) = 0;
        *(std.DocumentTreeNode**)tree = DocumentTreeBuyHead(tree);
        return tree;
    }

    /// <summary>
    /// The end position is the head sentinel, so the end iterator holds the head pointer and never
    /// a stored key.
    /// </summary>
    internal static unsafe std.DocumentTreeIterator* DocumentTreeEnd(std.DocumentTree* tree, std.DocumentTreeIterator* result)
    {
        *(std.DocumentTreeNode**)result = *(std.DocumentTreeNode**)tree;
        return result;
    }

    /// <summary>
    /// Element data starts right after the 16-byte header, the inverse of RxClassArrayBuffer.
    /// </summary>
    internal static unsafe OdRxClass** RxClassArrayBufferData(OdRxClassArray.Buffer* buffer)
    {
        return (OdRxClass**)((byte*)buffer + 16);
    }

    internal static unsafe void DestroyRxClass(OdRxClass** objects, uint numObjects)
    {
    }

    /// <summary>
    /// Checks whether the id array's buffer has more than one holder. A count of 1 returns false,
    /// and 2 or more returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ObjectIdArrayReferenced(OdDbObjectIdArray* array)
    {
        return RefCounterValue((OdRefCounter*)(*(byte**)array - 16)) > 1;
    }

    /// <summary>
    /// Uses memmove, so overlapping source and destination ranges are allowed. Each id takes 4
    /// bytes: 5 ids shifted left by 2 give 20 bytes. No per-element code runs.
    /// </summary>
    internal static unsafe void CopyObjectIds(OdDbObjectId* pDestination, OdDbObjectId* pSource, uint numElements)
    {
        memmove(pDestination, pSource, numElements << 2);
    }

    /// <summary>
    /// Each point is three doubles, or 24 bytes, so copying 2 points moves 48 bytes; overlap is
    /// allowed through memmove.
    /// </summary>
    internal static unsafe void CopyPoints(OdGePoint3d* pDestination, OdGePoint3d* pSource, uint numElements)
    {
        memmove(pDestination, pSource, numElements * 24u);
    }

    /// <summary>
    /// An iterator is just the node pointer it holds, so construction writes that pointer into the
    /// first word.
    /// </summary>
    internal static unsafe std.DocumentTreeIterator* ConstructDocumentTreeIterator(std.DocumentTreeIterator* iterator, std.DocumentTreeNode* node, std.DocumentTreeValue* list)
    {
        *(std.DocumentTreeNode**)iterator = node;
        return iterator;
    }

    /// <summary>
    /// Iterators compare by node address alone, so they are equal only when they point at the same
    /// node, including the head used as end.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DocumentTreeConstIteratorNotEqual(std.DocumentTreeConstIterator* iterator, std.DocumentTreeConstIterator* right)
    {
        return *(std.DocumentTreeNode**)iterator != *(std.DocumentTreeNode**)right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DocumentTreeConstIteratorEqual(std.DocumentTreeConstIterator* iterator, std.DocumentTreeConstIterator* right)
    {
        return *(std.DocumentTreeNode**)iterator == *(std.DocumentTreeNode**)right;
    }

    /// <summary>
    /// Releases count nodes of 24 bytes each, for example 3 nodes span 72 bytes.
    /// </summary>
    internal static unsafe void DocumentNodeAllocatorDeallocate(std.DocumentNodeAllocator* allocator, std.DocumentTreeNode* node, uint count)
    {
        DeallocateElements(node, count, 24u);
    }

    /// <summary>
    /// The value, allocator and comparator views of the tree all start at offset 0, so these casts
    /// only change the pointer type.
    /// </summary>
    internal static unsafe std.DocumentTreeValue* DocumentTreeBaseGetVal(std.DocumentTreeBase* tree)
    {
        return (std.DocumentTreeValue*)tree;
    }

    internal static unsafe std.DocumentNodeAllocator* DocumentTreeBaseGetAllocator(std.DocumentTreeBase* tree)
    {
        return (std.DocumentNodeAllocator*)tree;
    }

    /// <summary>
    /// Overwrites the head pointer with a fresh sentinel and does not free the previous head, so an
    /// earlier head has to be released before this call.
    /// </summary>
    internal static unsafe void DocumentTreeBaseResetHead(std.DocumentTreeBase* tree)
    {
        *(std.DocumentTreeNode**)tree = DocumentTreeBuyHead(tree);
    }

    /// <summary>
    /// The right child link is at byte 8 of a node, after the left link at 0 and the parent link at
    /// 4.
    /// </summary>
    internal static unsafe std.DocumentTreeNode** DocumentNodeGetRight(std.DocumentTreeNode* node)
    {
        return (std.DocumentTreeNode**)((byte*)node + 8);
    }

    /// <summary>
    /// The parent link sits at byte 4; DocumentTreeRoot reads the same slot from the head sentinel.
    /// </summary>
    internal static unsafe std.DocumentTreeNode** DocumentNodeGetParent(std.DocumentTreeNode* node)
    {
        return (std.DocumentTreeNode**)((byte*)node + 4);
    }

    /// <summary>
    /// The left link is the node's first field, so the node address doubles as the address of that
    /// link.
    /// </summary>
    internal static unsafe std.DocumentTreeNode** DocumentNodeGetLeft(std.DocumentTreeNode* node)
    {
        return (std.DocumentTreeNode**)node;
    }

    /// <summary>
    /// Dereferences the tree once to get the head node, then reinterprets it as the address of its
    /// left link at offset 0, which names the leftmost node.
    /// </summary>
    internal static unsafe std.DocumentTreeNode** DocumentTreeLeftmost(std.DocumentTree* tree)
    {
        return (std.DocumentTreeNode**)*(std.DocumentTreeNode**)tree;
    }

    internal static unsafe void DestroyRxClass(OdRxClass** pObject)
    {
    }

    /// <summary>
    /// Returns true for every call; the result does not depend on any array.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ReturnTrueForRxClasses()
    {
        return true;
    }

    /// <summary>
    /// Extracts the node pointer that an unchecked iterator stores in its first word.
    /// </summary>
    internal static unsafe std.DocumentTreeNode* DocumentTreeUncheckedIteratorNode(std.DocumentTreeUncheckedIterator* iterator)
    {
        return *(std.DocumentTreeNode**)iterator;
    }

    /// <summary>
    /// The inner allocator/value pair starts at the outer pair's address, so the cast needs no
    /// offset.
    /// </summary>
    internal static unsafe std.DocumentTreeAllocPair* DocumentTreePairGetInner(std.DocumentTreePair* pair)
    {
        return (std.DocumentTreeAllocPair*)pair;
    }

    internal static unsafe std.DocumentTreeValue* DocumentTreeAllocPairGetVal(std.DocumentTreeAllocPair* pair)
    {
        return (std.DocumentTreeValue*)pair;
    }

    internal static unsafe std.DocumentNodeAllocator* DocumentTreeAllocPairGetAllocator(std.DocumentTreeAllocPair* pair)
    {
        return (std.DocumentNodeAllocator*)pair;
    }

    /// <summary>
    /// Delegates to the unchecked-iterator initialiser, since a const iterator has the same
    /// single-pointer layout.
    /// </summary>
    internal static unsafe std.DocumentTreeConstIterator* InitDocumentTreeConstIterator(std.DocumentTreeConstIterator* iterator)
    {
        InitDocumentTreeUncheckedIterator((std.DocumentTreeUncheckedIterator*)iterator);
        return iterator;
    }

    internal static unsafe std.DocumentTreeConstIterator* ConstructDocumentTreeConstIterator(std.DocumentTreeConstIterator* iterator, std.DocumentTreeNode* node, std.DocumentTreeValue* list)
    {
        *(std.DocumentTreeNode**)iterator = node;
        return iterator;
    }

    internal static unsafe std.DocumentTreeNode** DocumentNodeRight(std.DocumentTreeNode* node)
    {
        return (std.DocumentTreeNode**)((byte*)node + 8);
    }

    internal static unsafe std.DocumentTreeNode** DocumentNodeParent(std.DocumentTreeNode* node)
    {
        return (std.DocumentTreeNode**)((byte*)node + 4);
    }

    internal static unsafe std.DocumentTreeNode** DocumentNodeLeft(std.DocumentTreeNode* node)
    {
        return (std.DocumentTreeNode**)node;
    }

    internal static unsafe void DocumentNodeAllocDeallocate(std.DocumentNodeAlloc* allocator, std.DocumentTreeNode* node, uint count)
    {
        DeallocateElements(node, count, 24u);
    }

    /// <summary>
    /// Returns the address of the element count, the second 4-byte word of the tree.
    /// </summary>
    internal static unsafe uint* DocumentTreeBaseGetSize(std.DocumentTreeBase* tree)
    {
        return (uint*)((byte*)tree + 4);
    }

    internal static unsafe std.DocumentTreeNode** DocumentTreeBaseHead(std.DocumentTreeBase* tree)
    {
        return (std.DocumentTreeNode**)tree;
    }

    /// <summary>
    /// A node's stored entry begins at byte 16, after the three links and the colour and nil bytes.
    /// </summary>
    internal static unsafe std.DocumentTreeEntry* DocumentNodeGetValue(std.DocumentTreeNode* node)
    {
        return (std.DocumentTreeEntry*)((byte*)node + 16);
    }

    /// <summary>
    /// Byte 13 is the nil flag; DocumentTreeEraseSubtree treats a nonzero value as the end of a
    /// branch.
    /// </summary>
    internal static unsafe sbyte* DocumentNodeGetIsNil(std.DocumentTreeNode* node)
    {
        return (sbyte*)((byte*)node + 13);
    }

    /// <summary>
    /// Byte 12 holds the node colour as a single signed byte.
    /// </summary>
    internal static unsafe sbyte* DocumentNodeGetColor(std.DocumentTreeNode* node)
    {
        return (sbyte*)((byte*)node + 12);
    }

    /// <summary>
    /// The root is the head sentinel's parent link at offset 4, so it is read through the head
    /// pointer and not from the tree object.
    /// </summary>
    internal static unsafe std.DocumentTreeNode** DocumentTreeRoot(std.DocumentTree* tree)
    {
        return (std.DocumentTreeNode**)(*(byte**)tree + 4);
    }

    /// <summary>
    /// The rightmost node is kept in the head sentinel's right link at offset 8.
    /// </summary>
    internal static unsafe std.DocumentTreeNode** DocumentTreeRightmost(std.DocumentTree* tree)
    {
        return (std.DocumentTreeNode**)(*(byte**)tree + 8);
    }

    /// <summary>
    /// Frees rootNode and everything below it. Right subtrees are erased by recursion, and left
    /// children are handled by the loop, so recursion depth grows only with chains of right links.
    /// The loop stops at a node whose nil byte is nonzero, and the size word is not changed here.
    /// </summary>
    internal static unsafe void DocumentTreeEraseSubtree(std.DocumentTree* tree, std.DocumentTreeNode* rootNode)
    {
        while (*((sbyte*)rootNode + 13) == 0)
        {
            DocumentTreeEraseSubtree(tree, *(std.DocumentTreeNode**)((byte*)rootNode + 8));
            // The left link is read before DeallocateElements releases the node, because the
            // node's memory cannot be read afterwards.
            std.DocumentTreeNode* left = *(std.DocumentTreeNode**)rootNode;
            DeallocateElements(rootNode, 1u, 24u);
            rootNode = left;
        }
    }

    /// <summary>
    /// Same single-pointer construction as the other tree iterators.
    /// </summary>
    internal static unsafe std.DocumentTreeUncheckedIterator* ConstructDocumentTreeUncheckedIterator(std.DocumentTreeUncheckedIterator* iterator, std.DocumentTreeNode* node, std.DocumentTreeValue* list)
    {
        *(std.DocumentTreeNode**)iterator = node;
        return iterator;
    }

    internal static unsafe std.DocumentTreeEntry* DocumentNodeValue(std.DocumentTreeNode* node)
    {
        return (std.DocumentTreeEntry*)((byte*)node + 16);
    }

    internal static unsafe sbyte* DocumentNodeIsNil(std.DocumentTreeNode* node)
    {
        return (sbyte*)((byte*)node + 13);
    }

    internal static unsafe sbyte* DocumentNodeColor(std.DocumentTreeNode* node)
    {
        return (sbyte*)((byte*)node + 12);
    }

    /// <summary>
    /// Requests count nodes of 24 bytes each from AllocateElements.
    /// </summary>
    internal static unsafe std.DocumentTreeNode* DocumentNodeAllocatorAllocate(std.DocumentNodeAllocator* allocator, uint count)
    {
        return (std.DocumentTreeNode*)AllocateElements(count, 24u, true);
    }

    /// <summary>
    /// Another zero-offset view of the tree as its value part.
    /// </summary>
    internal static unsafe std.DocumentTreeValue* DocumentTreeBaseVal(std.DocumentTreeBase* tree)
    {
        return (std.DocumentTreeValue*)tree;
    }

    internal static unsafe std.DocumentTreeAllocPair* DocumentTreePairInner(std.DocumentTreePair* pair)
    {
        return (std.DocumentTreeAllocPair*)pair;
    }

    internal static unsafe std.DocumentTreeValue* DocumentTreeAllocPairVal(std.DocumentTreeAllocPair* pair)
    {
        return (std.DocumentTreeValue*)pair;
    }

    internal static unsafe std.DocumentTreeNode* DocumentNodeAllocAllocate(std.DocumentNodeAlloc* allocator, uint count)
    {
        return (std.DocumentTreeNode*)AllocateElements(count, 24u, true);
    }

    /// <summary>
    /// The Pass, Forward and Move helpers return their argument unchanged; nothing is copied and no
    /// ownership moves.
    /// </summary>
    internal static unsafe std.DocumentTreeNode** PassNodeLink(std.DocumentTreeNode** value)
    {
        return value;
    }

    internal static unsafe void DocumentNodeAllocatorDestroyLink(std.DocumentNodeAllocator* allocator, std.DocumentTreeNode** link)
    {
    }

    /// <summary>
    /// Zeroes the first two 4-byte words, the slots the tree uses for head and size.
    /// </summary>
    internal static unsafe std.DocumentTreePair* ConstructDocumentTreePair(std.DocumentTreePair* pair, std._One_then_variadic_args_t tag, std.DocumentLess* comparator, std._Zero_then_variadic_args_t* rest)
    {
        *(int*)pair = 0;
        *(int*)((byte*)pair + 4) = 0;
        return pair;
    }

    internal static unsafe std.DocumentTreeEntry* PassEntry(std.DocumentTreeEntry* value)
    {
        return value;
    }

    internal static unsafe void DocumentNodeAllocatorDestroyEntry(std.DocumentNodeAllocator* allocator, std.DocumentTreeEntry* entry)
    {
    }

    /// <summary>
    /// Copies a node link into the destination slot; a null destination is skipped, not written.
    /// </summary>
    internal static unsafe void DocumentNodeAllocatorConstructLink(std.DocumentNodeAllocator* allocator, std.DocumentTreeNode** link, std.DocumentTreeNode** value)
    {
        if (link != null)
        {
            *link = *value;
        }
    }

    internal static unsafe void DocumentNodeAllocDestroyLink(std.DocumentNodeAlloc* allocator, std.DocumentTreeNode** link)
    {
    }

    internal static unsafe std.DocumentLess* PassComparator(std.DocumentLess* comparator)
    {
        return comparator;
    }

    /// <summary>
    /// Clears the head and size words in the same way as ConstructDocumentTreePair.
    /// </summary>
    internal static unsafe std.DocumentTreeAllocPair* ConstructDocumentTreeAllocPair(std.DocumentTreeAllocPair* pair, std._Zero_then_variadic_args_t tag)
    {
        *(int*)pair = 0;
        *(int*)((byte*)pair + 4) = 0;
        return pair;
    }

    internal static unsafe void DocumentNodeAllocDestroyEntry(std.DocumentNodeAlloc* allocator, std.DocumentTreeEntry* entry)
    {
    }

    internal static unsafe std.DocumentTreeNode** ForwardNodeLink(std.DocumentTreeNode** value)
    {
        return value;
    }

    /// <summary>
    /// Same guarded link copy as DocumentNodeAllocatorConstructLink: a null link means nothing is
    /// written.
    /// </summary>
    internal static unsafe void DocumentNodeAllocConstructLink(std.DocumentNodeAlloc* allocator, std.DocumentTreeNode** link, std.DocumentTreeNode** value)
    {
        if (link != null)
        {
            *link = *value;
        }
    }

    /// <summary>
    /// Zeroes head and size; a head sentinel is attached only by the tree constructors.
    /// </summary>
    internal static unsafe std.DocumentTreeValue* ConstructDocumentTreeValue(std.DocumentTreeValue* value)
    {
        *(int*)value = 0;
        *(int*)((byte*)value + 4) = 0;
        return value;
    }

    internal static unsafe std.DocumentNodeAllocator* ConstructDocumentNodeAllocator(std.DocumentNodeAllocator* allocator)
    {
        return allocator;
    }

    internal static unsafe std.DocumentNodeAlloc* ConstructDocumentNodeAlloc(std.DocumentNodeAlloc* allocator)
    {
        return allocator;
    }

    internal static unsafe void DocumentNodeAllocTraitsDestroyLink(std.DocumentNodeAlloc* allocator, std.DocumentTreeNode** link)
    {
    }

    internal static unsafe void DocumentNodeAllocTraitsDestroyEntry(std.DocumentNodeAlloc* allocator, std.DocumentTreeEntry* entry)
    {
    }

    /// <summary>
    /// Same null-guarded link copy used by the allocator helpers.
    /// </summary>
    internal static unsafe void DocumentNodeAllocTraitsConstructLink(std.DocumentNodeAlloc* allocator, std.DocumentTreeNode** link, std.DocumentTreeNode** value)
    {
        if (link != null)
        {
            *link = *value;
        }
    }

    /// <summary>
    /// Same sharing test as ObjectIdArrayReferenced, applied to the point array header 16 bytes
    /// before the data.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Point3dArrayReferenced(OdGePoint3dArray* array)
    {
        return RefCounterValue((OdRefCounter*)(*(byte**)array - 16)) > 1;
    }

    /// <summary>
    /// Returns true for every call, whatever array it is used with.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ReturnTrueForPoints()
    {
        return true;
    }

    /// <summary>
    /// Writes x, y and z as three consecutive doubles at byte offsets 0, 8 and 16, the 24-byte
    /// layout CopyPoints also assumes.
    /// </summary>
    internal static unsafe OdGeVector3d* ConstructVector3d(OdGeVector3d* vector, double xx, double yy, double zz)
    {
        *(double*)vector = xx;
        *((double*)vector + 1) = yy;
        *((double*)vector + 2) = zz;
        return vector;
    }

    /// <summary>
    /// Leaves the point's memory as it was; no field is written.
    /// </summary>
    internal static unsafe OdGsDCPoint* ConstructDCPoint(OdGsDCPoint* point)
    {
        return point;
    }

    /// <summary>
    /// Clears only the first 4-byte slot of the holder.
    /// </summary>
    internal static unsafe OdRxObjectHolder* ConstructRxObjectHolder(OdRxObjectHolder* holder)
    {
        *(int*)holder = 0;
        return holder;
    }

    internal static unsafe OdDbObject* DbObjectPtrGet(OdDbObjectPtr* ptr)
    {
        return *(OdDbObject**)ptr;
    }

    /// <summary>
    /// Sets all three coordinates to 0, giving the origin.
    /// </summary>
    internal static unsafe OdGePoint3d* ConstructPoint3d(OdGePoint3d* point)
    {
        *(double*)point = 0d;
        *((double*)point + 1) = 0d;
        *((double*)point + 2) = 0d;
        return point;
    }

    /// <summary>
    /// Delegates to RxObjectPtrAssign, so any reference bookkeeping for the source happens there.
    /// </summary>
    internal static unsafe OdRxObjectPtr* ConstructRxObjectPtr(OdRxObjectPtr* ptr, OdRxObject* source)
    {
        RxObjectPtrAssign(ptr, source);
        return ptr;
    }

    /// <summary>
    /// Produces the zero vector by clearing all three doubles.
    /// </summary>
    internal static unsafe OdGeVector3d* ConstructVector3d(OdGeVector3d* vector)
    {
        *(double*)vector = 0d;
        *((double*)vector + 1) = 0d;
        *((double*)vector + 2) = 0d;
        return vector;
    }

    internal static unsafe void DestroyPoints(OdGePoint3d* points, uint count)
    {
    }

    /// <summary>
    /// The point buffer uses the same 16-byte header layout as the class array buffer, so data
    /// starts at buffer + 16.
    /// </summary>
    internal static unsafe OdGePoint3d* Point3dArrayBufferData(OdGePoint3dArray.Buffer* buffer)
    {
        return (OdGePoint3d*)((byte*)buffer + 16);
    }

    /// <summary>
    /// Increments the counter at the start of the point buffer header.
    /// </summary>
    internal static unsafe void Point3dArrayBufferAddRef(OdGePoint3dArray.Buffer* buffer)
    {
        RefCounterIncrement((OdRefCounter*)buffer);
    }

    /// <summary>
    /// For example, point data at 0x3010 gives the header at 0x3000.
    /// </summary>
    internal static unsafe OdGePoint3dArray.Buffer* Point3dArrayBuffer(OdGePoint3dArray* array)
    {
        return (OdGePoint3dArray.Buffer*)(*(byte**)array - 16);
    }

    /// <summary>
    /// The root stores a GCHandle as a 32-bit integer, which is turned back into a GCHandle through
    /// IntPtr before the target is cast to EditorEventImpl. A zero handle value makes the
    /// conversion throw InvalidOperationException.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe EditorEventImpl EditorEventImplRootGet(EditorEventImplRoot* root)
    {
        IntPtr handle = new IntPtr(*(int*)root);
        GCHandle gch = (GCHandle)handle;
        return (EditorEventImpl)gch.Target;
    }

    /// <summary>
    /// Replaces the target of the existing handle and does not allocate a new one, so the handle
    /// value in root stays the same and anyone reading it sees the new EditorEventImpl.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe EditorEventImplRoot* EditorEventImplRootSet(EditorEventImplRoot* root, EditorEventImpl t)
    {
        IntPtr handle = new IntPtr(*(int*)root);
        GCHandle gch = (GCHandle)handle;
        gch.Target = (object)t;
        return root;
    }

    /// <summary>
    /// An iterator dereference is the node address plus 16, where the entry begins.
    /// </summary>
    internal static unsafe std.DocumentTreeEntry* DocumentTreeIteratorGetValue(std.DocumentTreeIterator* iterator)
    {
        return (std.DocumentTreeEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe std.DocumentTreeEntry* ForwardEntry(std.DocumentTreeEntry* value)
    {
        return value;
    }

    internal static unsafe std.DocumentTreeEntry* DocumentTreeIteratorValue(std.DocumentTreeIterator* iterator)
    {
        return (std.DocumentTreeEntry*)(*(byte**)iterator + 16);
    }

    /// <summary>
    /// The comparator view also sits at offset 0 of the tree.
    /// </summary>
    internal static unsafe std.DocumentLess* DocumentTreeBaseGetComparator(std.DocumentTreeBase* tree)
    {
        return (std.DocumentLess*)tree;
    }

    /// <summary>
    /// A node's key is the first field of its entry, a CFxDocument pointer at byte 16.
    /// </summary>
    internal static unsafe CFxDocument** DocumentTreeNodeKey(std.DocumentTree* tree, std.DocumentTreeNode* node)
    {
        return (CFxDocument**)((byte*)node + 16);
    }

    /// <summary>
    /// Wraps the node pointer returned by DocumentTreeFindNode in the result iterator.
    /// </summary>
    internal static unsafe std.DocumentTreeIterator* DocumentTreeFind(std.DocumentTree* tree, std.DocumentTreeIterator* result, CFxDocument** key)
    {
        *(std.DocumentTreeNode**)result = DocumentTreeFindNode(tree, key);
        return result;
    }

    /// <summary>
    /// Orders documents by pointer address, not by content. For example, keys at 0x1000 and 0x2000
    /// put 0x1000 first, and one document object always gives the same key.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DocumentLessCompare(std.DocumentLess* comparator, CFxDocument** left, CFxDocument** right)
    {
        return *left < *right;
    }

    internal static unsafe std.DocumentLess* DocumentTreePairGetComparator(std.DocumentTreePair* pair)
    {
        return (std.DocumentLess*)pair;
    }

    internal static unsafe std.DocumentTreeEntry* DocumentTreeConstIteratorValue(std.DocumentTreeConstIterator* iterator)
    {
        return (std.DocumentTreeEntry*)(*(byte**)iterator + 16);
    }

    /// <summary>
    /// The entry begins with its key, so the entry address is also the key address.
    /// </summary>
    internal static unsafe CFxDocument** DocumentTreeEntryKey(std.DocumentTree* tree, std.DocumentTreeEntry* value)
    {
        return (CFxDocument**)value;
    }

    internal static unsafe CFxDocument** PassDocumentKey(CFxDocument** key)
    {
        return key;
    }

    /// <summary>
    /// DocumentTreeEqualRangeImpl fills result, which is then returned to the caller.
    /// </summary>
    internal static unsafe std.DocumentTreeRange* DocumentTreeEqualRange(std.DocumentSet* set, std.DocumentTreeRange* result, CFxDocument** key)
    {
        DocumentTreeEqualRangeImpl(set, result, key);
        return result;
    }

    internal static unsafe CFxDocument** DocumentEntryKey(std.DocumentTreeEntry* value)
    {
        return (CFxDocument**)value;
    }

    /// <summary>
    /// Same address ordering as DocumentLessCompare, used when the tree compares keys itself.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DocumentTreeKeyLess(std.DocumentTree* tree, CFxDocument** left, CFxDocument** right)
    {
        return *left < *right;
    }

    internal static unsafe std.DocumentLess* DocumentTreeBaseComparator(std.DocumentTreeBase* tree)
    {
        return (std.DocumentLess*)tree;
    }

    internal static unsafe std.DocumentLess* DocumentTreePairComparator(std.DocumentTreePair* pair)
    {
        return (std.DocumentLess*)pair;
    }

    internal static unsafe CFxDocument** ForwardDocumentKey(CFxDocument** key)
    {
        return key;
    }

    /// <summary>
    /// The tuple keeps only a pointer to the caller's key, so that key must stay valid until a node
    /// has been built from it.
    /// </summary>
    internal static unsafe std.DocumentKeyTuple* ConstructDocumentKeyTuple(std.DocumentKeyTuple* tuple, CFxDocument** key)
    {
        *(CFxDocument***)tuple = key;
        return tuple;
    }

    /// <summary>
    /// Builds the node from the key tuple first, then links it at the hint position through
    /// DocumentTreeInsertAt. That call receives the node's entry at offset 16 and the node itself,
    /// and it fills result.
    /// </summary>
    internal static unsafe std.DocumentTreeIterator* DocumentTreeEmplaceHint(std.DocumentTree* tree, std.DocumentTreeIterator* result, std.DocumentTreeConstIterator where, std.piecewise_construct_t* piecewise, std.DocumentKeyTuple* keyArgs, std.EmptyTuple* valueArgs)
    {
        std.DocumentTreeNode* node = DocumentTreeBuyNode((std.DocumentTreeBase*)tree, piecewise, keyArgs, valueArgs);
        DocumentTreeInsertAt(tree, result, where, (std.DocumentTreeEntry*)((byte*)node + 16), node);
        return result;
    }

    internal static unsafe std.DocumentKeyTuple* InitDocumentKeyTuple(std.DocumentKeyTuple* tuple, CFxDocument** key)
    {
        *(CFxDocument***)tuple = key;
        return tuple;
    }

    internal static unsafe std.DocumentKeyTuple* ForwardDocumentKeyTuple(std.DocumentKeyTuple* tuple)
    {
        return tuple;
    }

    internal static unsafe std.DocumentTreeIterator* ForwardDocumentTreeIterator(std.DocumentTreeIterator* iterator)
    {
        return iterator;
    }

    internal static unsafe std.DocumentTreeIterator* MoveDocumentTreeIterator(std.DocumentTreeIterator* iterator)
    {
        return iterator;
    }

    /// <summary>
    /// Resets through the unchecked-iterator routine, which shares the single-pointer layout.
    /// </summary>
    internal static unsafe std.DocumentTreeConstIterator* ResetDocumentTreeConstIterator(std.DocumentTreeConstIterator* iterator)
    {
        ResetDocumentTreeUncheckedIterator((std.DocumentTreeUncheckedIterator*)iterator);
        return iterator;
    }

    /// <summary>
    /// Stores a null node pointer, giving an iterator that refers to no node.
    /// </summary>
    internal static unsafe std.DocumentTreeConstIterator* ConstructDocumentTreeConstIterator(std.DocumentTreeConstIterator* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    /// <summary>
    /// Frees one 24-byte node; the same release is used for new nodes in DocumentTreeFreeNewNode.
    /// </summary>
    internal static unsafe void DocumentTreeBaseReleaseNode(std.DocumentTreeBase* tree, std.DocumentTreeNode* node)
    {
        DeallocateElements(node, 1u, 24u);
    }

    internal static unsafe void DocumentTreeFreeNewNode(std.DocumentTree* tree, std.DocumentTreeNode* newNode)
    {
        DeallocateElements(newNode, 1u, 24u);
    }

    /// <summary>
    /// The element count is read from the second 4-byte word of the tree.
    /// </summary>
    internal static unsafe uint DocumentTreeSize(std.DocumentTree* tree)
    {
        return *(uint*)((byte*)tree + 4);
    }

    internal static unsafe std.DocumentTreeUncheckedIterator* ConstructDocumentTreeUncheckedIterator(std.DocumentTreeUncheckedIterator* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    internal static unsafe uint* DocumentTreeBaseSize(std.DocumentTreeBase* tree)
    {
        return (uint*)((byte*)tree + 4);
    }

    /// <summary>
    /// Holds the key by address, as the key tuples do.
    /// </summary>
    internal static unsafe std.DocumentKeyHolder* ConstructDocumentKeyHolder(std.DocumentKeyHolder* holder, CFxDocument** key)
    {
        *(CFxDocument***)holder = key;
        return holder;
    }

    internal static unsafe std.DocumentTreeEntry* MoveEntry(std.DocumentTreeEntry* value)
    {
        return value;
    }

    internal static unsafe std.DocumentTreeIterator* ResetDocumentTreeIterator(std.DocumentTreeIterator* iterator)
    {
        ResetDocumentTreeUncheckedIterator((std.DocumentTreeUncheckedIterator*)iterator);
        return iterator;
    }

    /// <summary>
    /// Each max-size helper returns one fixed constant, independent of the tree or allocator state.
    /// </summary>
    internal static unsafe uint DocumentTreeMaxSize(std.DocumentTree* tree)
    {
        return 178956970u;
    }

    internal static unsafe uint DocumentNodeAllocatorMaxSize(std.DocumentNodeAllocator* allocator, std._Nil nil)
    {
        return 178956970u;
    }

    internal static unsafe std.DocumentNodeAllocator* DocumentTreeBaseAllocator(std.DocumentTreeBase* tree)
    {
        return (std.DocumentNodeAllocator*)tree;
    }

    internal static unsafe std.DocumentNodeAllocator* DocumentTreeAllocPairAllocator(std.DocumentTreeAllocPair* pair)
    {
        return (std.DocumentNodeAllocator*)pair;
    }

    internal static unsafe uint DocumentNodeAllocMaxSize(std.DocumentNodeAlloc* allocator)
    {
        return 178956970u;
    }

    internal static unsafe uint DocumentNodeAllocTraitsMaxSize(std.DocumentNodeAlloc* allocator)
    {
        return 178956970u;
    }

    /// <summary>
    /// Returns the node unchanged; the tree and value arguments are not used in the result.
    /// </summary>
    internal static unsafe std.DocumentTreeNode* DocumentTreeCheckNode(std.DocumentTree* tree, std.DocumentTreeNode* node, std.DocumentTreeEntry* value)
    {
        return node;
    }

    internal static unsafe std.DocumentKeyTuple* MoveDocumentKeyTuple(std.DocumentKeyTuple* tuple)
    {
        return tuple;
    }

    /// <summary>
    /// Reads back the key pointer stored in the tuple's first word.
    /// </summary>
    internal static unsafe CFxDocument** DocumentKeyTupleGet(std.DocumentKeyTuple* tuple)
    {
        return *(CFxDocument***)tuple;
    }

    internal static unsafe CFxDocument** MoveDocumentKey(CFxDocument** key)
    {
        return key;
    }

    /// <summary>
    /// Checks the index with ObjectIdArrayArrayCheckIndex before forming the address. Each element
    /// is 4 bytes, so index 3 lands at data + 12.
    /// </summary>
    internal static unsafe OdDbObjectIdArray* ObjectIdArrayArrayAt(OdDbObjectIdArrayArray* arrays, uint index)
    {
        ObjectIdArrayArrayCheckIndex(arrays, index);
        return (OdDbObjectIdArray*)(*(byte**)arrays + index * 4u);
    }

    /// <summary>
    /// Same pattern for int elements: index 5 gives data + 20, after IntArrayCheckIndex has seen
    /// the index.
    /// </summary>
    internal static unsafe int* IntArrayAt(OdIntArray* array, uint index)
    {
        IntArrayCheckIndex(array, index);
        return (int*)(*(byte**)array + index * 4u);
    }

    /// <summary>
    /// Object ids are 4 bytes here too, so index 2 resolves to data + 8 once
    /// ObjectIdArrayCheckIndex has run.
    /// </summary>
    internal static unsafe OdDbObjectId* ObjectIdArrayAt(OdDbObjectIdArray* array, uint index)
    {
        ObjectIdArrayCheckIndex(array, index);
        return (OdDbObjectId*)(*(byte**)array + index * 4u);
    }

    /// <summary>
    /// Steps back 16 bytes from the element data to the header of the array-of-arrays buffer.
    /// </summary>
    internal static unsafe OdDbObjectIdArrayArray.Buffer* ObjectIdArrayArrayBuffer(OdDbObjectIdArrayArray* arrays)
    {
        return (OdDbObjectIdArrayArray.Buffer*)(*(byte**)arrays - 16);
    }

    /// <summary>
    /// Destroys the invalid-index error through the general DestroyError routine on its OdError
    /// base.
    /// </summary>
    internal static unsafe void DestroyInvalidIndexError(OdError_InvalidIndex* error)
    {
        DestroyError((OdError*)error);
    }

    /// <summary>
    /// Sends the new sample point according to the mode word at offset 28. Mode 1 gives it to a
    /// JigPrompts reached through the weak reference at offset 20 and runs DoSampler. Mode 2 passes
    /// it to PromptDragOptions.Sampler through the weak reference at 24. Any other mode, or a
    /// collected target, leaves the tracker unchanged.
    /// </summary>
    internal static unsafe void DragTrackerSetValue(DragTracker* tracker, OdGePoint3d* value)
    {
        if (*(int*)((byte*)tracker + 28) == 1)
        {
            WeakReferenceRoot* promptsRoot = (WeakReferenceRoot*)((byte*)tracker + 20);
            if (WeakReferenceRootTarget(promptsRoot).IsAlive)
            {
                JigPrompts prompts = (JigPrompts)WeakReferenceRootTarget(promptsRoot).Target;
                // The native point is three consecutive doubles, which are copied into a managed
                // Point3d before it is handed on.
                Point3d current = new Point3d(*(double*)value, *((double*)value + 1), *((double*)value + 2));
                prompts.m_currentPt = current;
                prompts.DoSampler();
                return;
            }
        }
        if (*(int*)((byte*)tracker + 28) == 2)
        {
            WeakReferenceRoot* optionsRoot = (WeakReferenceRoot*)((byte*)tracker + 24);
            if (WeakReferenceRootTarget(optionsRoot).IsAlive)
            {
                Point3d point = new Point3d(*(double*)value, *((double*)value + 1), *((double*)value + 2));
                PromptDragOptions options = (PromptDragOptions)WeakReferenceRootTarget(optionsRoot).Target;
                Matrix3d matrix = default(Matrix3d);
                // Only SamplerStatus.OK stores the matrix at offset 32; any other status keeps the
                // transform stored earlier.
                if (options.Sampler(point, ref matrix) == SamplerStatus.OK)
                {
                    *(Matrix3d*)((byte*)tracker + 32) = matrix;
                }
            }
        }
    }

    /// <summary>
    /// This entry receives a pointer 4 bytes into the tracker, so it steps back 4 bytes to the
    /// tracker start before calling DragTrackerDraw.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DragTrackerWorldDraw(DragTracker* tracker, OdGiWorldDraw* pWorldDraw)
    {
        return DragTrackerDraw((DragTracker*)((byte*)tracker - 4), (OdGiCommonDraw*)pWorldDraw);
    }

    /// <summary>
    /// Makes the same 4-byte adjustment as DragTrackerWorldDraw, so both draw paths share
    /// DragTrackerDraw.
    /// </summary>
    internal static unsafe void DragTrackerViewportDraw(DragTracker* tracker, OdGiViewportDraw* pViewportDraw)
    {
        DragTrackerDraw((DragTracker*)((byte*)tracker - 4), (OdGiCommonDraw*)pViewportDraw);
    }

    /// <summary>
    /// Sets root's existing handle to the same WeakReference instance that source holds, so both
    /// roots then track one object; no new handle is allocated.
    /// </summary>
    internal static unsafe WeakReferenceRoot* WeakReferenceRootAssign(WeakReferenceRoot* root, WeakReferenceRoot* source)
    {
        WeakReference reference = WeakReferenceRootGet(source);
        IntPtr handle = new IntPtr(*(int*)root);
        GCHandle gch = (GCHandle)handle;
        gch.Target = (object)reference;
        return root;
    }

    /// <summary>
    /// Decodes the 32-bit handle in root and returns its target as a WeakReference.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe WeakReference WeakReferenceRootGet(WeakReferenceRoot* root)
    {
        IntPtr handle = new IntPtr(*(int*)root);
        GCHandle gch = (GCHandle)handle;
        return (WeakReference)gch.Target;
    }

    /// <summary>
    /// Reports the geometry drawable type for every drawable passed in.
    /// </summary>
    internal static unsafe OdGiDrawable.DrawableType DrawableGetType(OdGiDrawable* drawable)
    {
        return OdGiDrawable.DrawableType.kGeometry;
    }

    /// <summary>
    /// Subtracts other from point component by component. For example, (5,2,1) minus (1,1,1) gives
    /// the vector (4,1,0), and result is also returned.
    /// </summary>
    internal static unsafe OdGeVector3d* Point3dSubtract(OdGePoint3d* point, OdGeVector3d* result, OdGePoint3d* other)
    {
        *(double*)result = *(double*)point - *(double*)other;
        *((double*)result + 1) = *((double*)point + 1) - *((double*)other + 1);
        *((double*)result + 2) = *((double*)point + 2) - *((double*)other + 2);
        return result;
    }

    /// <summary>
    /// Releases one use of the monitor only while the relay at offset 24 is active. The use count
    /// at offset 296 is decremented, and when it reaches zero the monitor at offset 12 is removed
    /// from the relay and monitoring is switched off. A count of 2 becomes 1 and stays registered;
    /// 1 becomes 0 and unregisters.
    /// </summary>
    internal static unsafe void PointMonitorRelease(CFxPointMonitor* monitor)
    {
        CFxInputPointTrackerRelay* relay = (CFxInputPointTrackerRelay*)((byte*)monitor + 24);
        if (TrackerRelayIsActive(relay))
        {
            int* useCount = (int*)((byte*)monitor + 296);
            *useCount = *useCount - 1;
            if (*useCount == 0)
            {
                TrackerRelayRemoveMonitor(relay, (CFxInputPointMonitor*)((byte*)monitor + 12));
                TrackerRelaySetMonitoring(relay, 0);
            }
        }
    }

    internal static unsafe void PointMonitorOnMessage(CFxPointMonitor* monitor, CFxInputPointTrackerRelay.MessageToken* token)
    {
    }

    /// <summary>
    /// Raises the editor's point monitor event when the Editor behind the weak reference at offset
    /// 4 is still alive. The native input and output pointers are wrapped in an InputPointContext.
    /// A collected editor skips the event, and both paths return eOk.
    /// </summary>
    internal static unsafe OdResult PointMonitorMonitorInput(CFxPointMonitor* monitor, CFxInputPoint* input, CFxInputPointMonitorResult* output)
    {
        WeakReferenceRoot* editorRoot = (WeakReferenceRoot*)((byte*)monitor + 4);
        if (WeakReferenceRootTarget(editorRoot).IsAlive)
        {
            PointMonitorEventArgs args = new PointMonitorEventArgs(new InputPointContext(input, output));
            ((Editor)WeakReferenceRootTarget(editorRoot).Target).m_pPointMonitor.Invoke(WeakReferenceRootTarget(editorRoot).Target, args);
        }
        return OdResult.eOk;
    }

    /// <summary>
    /// Zeroes head and count, then stores a head sentinel from TrackerListBuyNode, called with null
    /// next and prev links.
    /// </summary>
    internal static unsafe std.TrackerList* ConstructTrackerList(std.TrackerList* list)
    {
        *(int*)list = 0;
        *(int*)((byte*)list + 4) = 0;
        *(std.TrackerListNode**)list = TrackerListBuyNode((std.TrackerListBase*)list, null, null);
        return list;
    }

    /// <summary>
    /// Frees the head sentinel with the 12-byte list node size.
    /// </summary>
    internal static unsafe void TrackerListAltFreeHead(std.TrackerListAlt* list)
    {
        DeallocateElements(*(void**)list, 1u, 12u);
    }

    internal static unsafe void TrackerListBaseFreeHead(std.TrackerListBase* list)
    {
        DeallocateElements(*(void**)list, 1u, 12u);
    }

    internal static unsafe std.TrackerListAlt* ConstructTrackerListAlt(std.TrackerListAlt* list)
    {
        *(int*)list = 0;
        *(int*)((byte*)list + 4) = 0;
        *(std.TrackerListNode**)list = TrackerListBuyNode((std.TrackerListBase*)list, null, null);
        return list;
    }

    /// <summary>
    /// TrackerListTidy does the whole teardown of the list.
    /// </summary>
    internal static unsafe void DestroyTrackerList(std.TrackerList* list)
    {
        TrackerListTidy(list);
    }

    /// <summary>
    /// A monitor list node's value slot is at byte 8, after its links.
    /// </summary>
    internal static unsafe Fx.MonitorItem** MonitorListIteratorValue(std.MonitorListIterator* iterator)
    {
        return (Fx.MonitorItem**)(*(byte**)iterator + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MonitorListConstIteratorNotEqual(std.MonitorListConstIterator* iterator, std.MonitorListConstIterator* right)
    {
        return *(std.MonitorListNode**)iterator != *(std.MonitorListNode**)right;
    }

    /// <summary>
    /// The end iterator holds the head sentinel, the same rule the tree uses.
    /// </summary>
    internal static unsafe std.MonitorListIterator* MonitorListEnd(std.MonitorList* list, std.MonitorListIterator* result)
    {
        *(std.MonitorListNode**)result = *(std.MonitorListNode**)list;
        return result;
    }

    internal static unsafe Fx.TrackerItem** TrackerListIteratorValue(std.TrackerListIterator* iterator)
    {
        return (Fx.TrackerItem**)(*(byte**)iterator + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TrackerListConstIteratorNotEqual(std.TrackerListConstIterator* iterator, std.TrackerListConstIterator* right)
    {
        return *(std.TrackerListNode**)iterator != *(std.TrackerListNode**)right;
    }

    /// <summary>
    /// The head pointer is the list's first field, so the list address is also its head link
    /// address.
    /// </summary>
    internal static unsafe std.TrackerListNode** TrackerListBaseHead(std.TrackerListBase* list)
    {
        return (std.TrackerListNode**)list;
    }

    internal static unsafe void TrackerListBaseFreeNode(std.TrackerListBase* list, std.TrackerListNode* node)
    {
        DeallocateElements(node, 1u, 12u);
    }

    internal static unsafe std.TrackerListBase* ConstructTrackerListBase(std.TrackerListBase* list)
    {
        *(int*)list = 0;
        *(int*)((byte*)list + 4) = 0;
        *(std.TrackerListNode**)list = TrackerListBuyNode(list, null, null);
        return list;
    }

    /// <summary>
    /// The element count is the second 4-byte word.
    /// </summary>
    internal static unsafe uint TrackerListSize(std.TrackerList* list)
    {
        return *(uint*)((byte*)list + 4);
    }

    internal static unsafe std.TrackerListCheckedIterator* TrackerListEndChecked(std.TrackerList* list, std.TrackerListCheckedIterator* result)
    {
        *(std.TrackerListNode**)result = *(std.TrackerListNode**)list;
        return result;
    }

    internal static unsafe std.TrackerListIterator* TrackerListEnd(std.TrackerList* list, std.TrackerListIterator* result)
    {
        *(std.TrackerListNode**)result = *(std.TrackerListNode**)list;
        return result;
    }

    internal static unsafe std.MonitorListIterator* ConstructMonitorListIterator(std.MonitorListIterator* iterator, std.MonitorListNode* node, std.MonitorListVal* list)
    {
        *(std.MonitorListNode**)iterator = node;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MonitorListConstIteratorEqual(std.MonitorListConstIterator* iterator, std.MonitorListConstIterator* right)
    {
        return *(std.MonitorListNode**)iterator == *(std.MonitorListNode**)right;
    }

    internal static unsafe Fx.MonitorItem** MonitorListConstIteratorValue(std.MonitorListConstIterator* iterator)
    {
        return (Fx.MonitorItem**)(*(byte**)iterator + 8);
    }

    internal static unsafe std.MonitorListNode** MonitorListBaseHead(std.MonitorListBase* list)
    {
        return (std.MonitorListNode**)list;
    }

    internal static unsafe std.MonitorListVal* MonitorListBaseVal(std.MonitorListBase* list)
    {
        return (std.MonitorListVal*)list;
    }

    /// <summary>
    /// The next link is a monitor node's first field, at offset 0.
    /// </summary>
    internal static unsafe std.MonitorListNode** MonitorNodeGetNext(std.MonitorListNode* node)
    {
        return (std.MonitorListNode**)node;
    }

    internal static unsafe std.MonitorListCheckedIterator* MonitorListEndChecked(std.MonitorList* list, std.MonitorListCheckedIterator* result)
    {
        *(std.MonitorListNode**)result = *(std.MonitorListNode**)list;
        return result;
    }

    internal static unsafe std.TrackerListCheckedIterator* ConstructTrackerListCheckedIterator(std.TrackerListCheckedIterator* iterator, std.TrackerListNode* node, std.TrackerListVal* list)
    {
        *(std.TrackerListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe std.TrackerListIterator* ConstructTrackerListIterator(std.TrackerListIterator* iterator, std.TrackerListNode* node, std.TrackerListVal* list)
    {
        *(std.TrackerListNode**)iterator = node;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TrackerListConstIteratorEqual(std.TrackerListConstIterator* iterator, std.TrackerListConstIterator* right)
    {
        return *(std.TrackerListNode**)iterator == *(std.TrackerListNode**)right;
    }

    internal static unsafe Fx.TrackerItem** TrackerListConstIteratorValue(std.TrackerListConstIterator* iterator)
    {
        return (Fx.TrackerItem**)(*(byte**)iterator + 8);
    }

    /// <summary>
    /// Releases count tracker nodes of 12 bytes each; for example, 2 nodes span 24 bytes.
    /// </summary>
    internal static unsafe void TrackerNodeAllocatorDeallocate(std.TrackerNodeAllocator* allocator, std.TrackerListNode* node, uint count)
    {
        DeallocateElements(node, count, 12u);
    }

    internal static unsafe uint* TrackerListBaseGetSize(std.TrackerListBase* list)
    {
        return (uint*)((byte*)list + 4);
    }

    internal static unsafe uint* TrackerListBaseSize(std.TrackerListBase* list)
    {
        return (uint*)((byte*)list + 4);
    }

    internal static unsafe std.TrackerListVal* TrackerListBaseGetVal(std.TrackerListBase* list)
    {
        return (std.TrackerListVal*)list;
    }

    internal static unsafe std.TrackerNodeAllocator* TrackerListBaseAllocator(std.TrackerListBase* list)
    {
        return (std.TrackerNodeAllocator*)list;
    }

    /// <summary>
    /// Allocates a head sentinel through TrackerListBuyNode, passing null for both links.
    /// </summary>
    internal static unsafe std.TrackerListNode* TrackerListBaseBuyHead(std.TrackerListBase* list)
    {
        return TrackerListBuyNode(list, null, null);
    }

    /// <summary>
    /// The previous link sits at byte 4 of a tracker node, after next at 0.
    /// </summary>
    internal static unsafe std.TrackerListNode** TrackerNodeGetPrev(std.TrackerListNode* node)
    {
        return (std.TrackerListNode**)((byte*)node + 4);
    }

    internal static unsafe std.TrackerListNode** TrackerNodeGetNext(std.TrackerListNode* node)
    {
        return (std.TrackerListNode**)node;
    }

    internal static unsafe void TrackerListAltFreeNode(std.TrackerListAlt* list, std.TrackerListNode* node)
    {
        DeallocateElements(node, 1u, 12u);
    }

    internal static unsafe std.MonitorListVal* MonitorListPairVal(std.MonitorListPair* pair)
    {
        return (std.MonitorListVal*)pair;
    }

    internal static unsafe std.MonitorListCheckedIterator* ConstructMonitorListCheckedIterator(std.MonitorListCheckedIterator* iterator, std.MonitorListNode* node, std.MonitorListVal* list)
    {
        *(std.MonitorListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe std.MonitorListConstIterator* ConstructMonitorListConstIterator(std.MonitorListConstIterator* iterator, std.MonitorListNode* node, std.MonitorListVal* list)
    {
        *(std.MonitorListNode**)iterator = node;
        return iterator;
    }

    /// <summary>
    /// Returns the address of the stored monitor item pointer at byte 8.
    /// </summary>
    internal static unsafe Fx.MonitorItem** MonitorNodeValue(std.MonitorListNode* node)
    {
        return (Fx.MonitorItem**)((byte*)node + 8);
    }

    internal static unsafe std.MonitorListNode** MonitorNodeNext(std.MonitorListNode* node)
    {
        return (std.MonitorListNode**)node;
    }

    internal static unsafe std.TrackerListVal* TrackerListPairVal(std.TrackerListPair* pair)
    {
        return (std.TrackerListVal*)pair;
    }

    internal static unsafe std.TrackerNodeAllocator* TrackerListPairAllocator(std.TrackerListPair* pair)
    {
        return (std.TrackerNodeAllocator*)pair;
    }

    /// <summary>
    /// Extracts the node pointer from the iterator's first word.
    /// </summary>
    internal static unsafe std.TrackerListNode* TrackerListUncheckedIteratorNode(std.TrackerListUncheckedIterator* iterator)
    {
        return *(std.TrackerListNode**)iterator;
    }

    internal static unsafe std.TrackerListUncheckedIterator* ConstructTrackerListUncheckedIterator(std.TrackerListUncheckedIterator* iterator, std.TrackerListNode* node, std.TrackerListVal* list)
    {
        *(std.TrackerListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe std.TrackerListConstIterator* ConstructTrackerListConstIterator(std.TrackerListConstIterator* iterator, std.TrackerListNode* node, std.TrackerListVal* list)
    {
        *(std.TrackerListNode**)iterator = node;
        return iterator;
    }

    /// <summary>
    /// The tracker item pointer is stored at byte 8 of each 12-byte node.
    /// </summary>
    internal static unsafe Fx.TrackerItem** TrackerNodeGetValue(std.TrackerListNode* node)
    {
        return (Fx.TrackerItem**)((byte*)node + 8);
    }

    internal static unsafe std.TrackerListNode** TrackerNodePrev(std.TrackerListNode* node)
    {
        return (std.TrackerListNode**)((byte*)node + 4);
    }

    internal static unsafe std.TrackerListNode** TrackerNodeNext(std.TrackerListNode* node)
    {
        return (std.TrackerListNode**)node;
    }

    /// <summary>
    /// Frees count tracker nodes of 12 bytes each.
    /// </summary>
    internal static unsafe void TrackerNodeAllocDeallocate(std.TrackerNodeAlloc* allocator, std.TrackerListNode* node, uint count)
    {
        DeallocateElements(node, count, 12u);
    }

    internal static unsafe std.TrackerListVal* TrackerListBaseVal(std.TrackerListBase* list)
    {
        return (std.TrackerListVal*)list;
    }

    internal static unsafe Fx.TrackerItem** TrackerNodeValue(std.TrackerListNode* node)
    {
        return (Fx.TrackerItem**)((byte*)node + 8);
    }

    /// <summary>
    /// Monitor list iterators are also a single node pointer, written into the first word.
    /// </summary>
    internal static unsafe std.MonitorListUncheckedIterator* ConstructMonitorListUncheckedIterator(std.MonitorListUncheckedIterator* iterator, std.MonitorListNode* node, std.MonitorListVal* list)
    {
        *(std.MonitorListNode**)iterator = node;
        return iterator;
    }
}
