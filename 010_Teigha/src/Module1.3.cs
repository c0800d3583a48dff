/*
 * Low-level helpers that build, read, move and free native memory by fixed byte offsets, assuming
 * 4-byte pointers throughout. Single-slot holders keep one object pointer at offset 0. Vector
 * headers keep first, last and end pointers at offsets 0, 4 and 8, and strings sit in 4-byte
 * slots. A group of callbacks passes document-manager events from a native reactor to a managed
 * DocumentCollection. Each reads a handle 4 bytes into the reactor and checks IsAlive. It then
 * wraps the native document with Document.Create and raises the matching event. Vector
 * construction, move and Tidy all depend on the same three-word layout.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Writes the CFxDatabase** into the holder's first slot and returns the holder so the call can
	/// be chained. GetTupleValue reads that same slot back.
	/// </summary>
	internal unsafe static std.td* InitDatabaseHolder(std.td* holder, CFxDatabase** value)
	{
		*(CFxDatabase***)holder = value;
		return holder;
	}

	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal unsafe static std.qk* Forward(std.qk* value) => value;

	/// <summary>
	/// Hands the tree, reinterpreted as a std.qw*, to ecd and returns the same pointer.
	/// </summary>
	internal unsafe static std.qj* ConstructTree(std.qj* tree)
	{
		ecd((std.qw*)tree);
		return tree;
	}

	/// <summary>
	/// Returns a fixed constant. The tree argument is never read, so every tree reports the same
	/// limit.
	/// </summary>
	internal unsafe static uint MaxSize(std.ql* tree) => 178956970u;

	/// <summary>
	/// Gives the same constant as the other MaxSize overloads. Neither the allocator nor the nil
	/// tag is read.
	/// </summary>
	internal unsafe static uint MaxSize(std.ru* allocator, std._Nil nil) => 178956970u;

	/// <summary>
	/// A plain pointer cast with no offset, so the qz and the ru are treated as starting at the
	/// same address.
	/// </summary>
	internal unsafe static std.ru* AsNodeAllocator(std.qz* allocator) => (std.ru*)allocator;

	internal unsafe static std.ru* AsNodeAllocator(std.ro* allocator) => (std.ru*)allocator;

	/// <summary>
	/// Gives the same fixed constant as the tree overloads, whichever allocator is passed.
	/// </summary>
	internal unsafe static uint MaxSize(std.sb* allocator) => 178956970u;

	internal unsafe static uint AllocatorMaxSize(std.sb* allocator) => 178956970u;

	/// <summary>
	/// Returns node untouched. Neither tree nor hint is read.
	/// </summary>
	internal unsafe static std.qx* KeepNode(std.ql* tree, std.qx* node, std.qk* hint) => node;

	internal unsafe static std.tb* Forward(std.tb* value) => value;

	/// <summary>
	/// Reads the pointer that InitDatabaseHolder stored at offset 0.
	/// </summary>
	internal unsafe static CFxDatabase** GetTupleValue(std.tb* tuple) => *(CFxDatabase***)tuple;

	/// <summary>
	/// Writes nothing and copies nothing from other. The result is simply the destination pointer.
	/// </summary>
	[SpecialName]
	internal unsafe static std.tc* ConstructTuple(std.tc* tuple, std.tc* other) => tuple;

	internal unsafe static std.tc* ConstructTuple(std.tc* tuple) => tuple;

	/// <summary>
	/// Zeroes the first 4-byte field. AdoptContainer later copies exactly this field into
	/// iterators.
	/// </summary>
	internal unsafe static std._Container_base12* ConstructContainerBase(std._Container_base12* container)
	{
		*(int*)container = 0;
		return container;
	}

	/// <summary>
	/// Both 4-byte fields start at zero, so an iterator that is never adopted holds only zeros.
	/// </summary>
	internal unsafe static std._Iterator_base12* ConstructIteratorBase(std._Iterator_base12* iterator)
	{
		*(int*)iterator = 0;
		*(int*)((byte*)iterator + 4) = 0;
		return iterator;
	}

	/// <summary>
	/// Zeroes the two 4-byte words of the proxy and returns it.
	/// </summary>
	internal unsafe static std._Container_proxy* ConstructContainerProxy(std._Container_proxy* proxy)
	{
		*(int*)proxy = 0;
		*(int*)((byte*)proxy + 4) = 0;
		return proxy;
	}

	/// <summary>
	/// Has no body, so calling it leaves the container unchanged.
	/// </summary>
	internal unsafe static void OrphanAll(std._Container_base12* container)
	{
	}

	/// <summary>
	/// Copies the parent's first pointer-sized field into the iterator's first field.
	/// </summary>
	internal unsafe static void AdoptContainer(std._Iterator_base12* iterator, std._Container_base12* parent)
	{
		// With a null parent the iterator is left as it was, for example still holding the zeros
		// from ConstructIteratorBase.
		if (parent != null)
		{
			*(void**)iterator = *(void**)parent;
		}
	}

	internal unsafe static void FreeProxy(std._Container_base12* container)
	{
	}

	internal unsafe static void OrphanMe(std._Iterator_base12* iterator)
	{
	}

	/// <summary>
	/// Stores pObject as given and never reads mod. No reference-count call is made here.
	/// </summary>
	internal unsafe static tt* ConstructDatabasePtr(tt* ptr, OdDbDatabase* pObject, OdRxObjMod mod)
	{
		*(OdDbDatabase**)ptr = pObject;
		return ptr;
	}

	/// <summary>
	/// Reads back the pointer stored at offset 0 by ConstructDatabasePtr.
	/// </summary>
	internal unsafe static OdDbDatabase* GetDatabase(tt* ptr) => *(OdDbDatabase**)ptr;

	// CFxOpenNewFlags *__thiscall CFxOpenNewFlags::CFxOpenNewFlags(CFxOpenNewFlags*a1, int a2)
	internal unsafe static CFxOpenNewFlags* ConstructOpenNewFlags(CFxOpenNewFlags* _This, int value)
	{
		*(int*)_This = value;
		*(int*)((byte*)_This + 4) = 0;
		*(int*)((byte*)_This + 8) = 0;
		*(int*)((byte*)_This + 12) = -1;
		*(int*)((byte*)_This + 16) = 0;
		*(sbyte*)((byte*)_This + 20) = 0;
		// By now the struct holds value at offset 0, zero at offsets 4, 8 and 16, -1 at offset 12,
		// and a zero byte at offset 20.
		return _This;
	}

	// OdMgdDocManagerReactor::documentCreateStarted callback receiver
	internal unsafe static void OnDocumentCreateStarted(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pDocCreating)
	{
		// The managed handle sits 4 bytes past the start of the native reactor. dtu turns it into
		// an object exposing IsAlive and Target, and each use below calls dtu again on the same
		// address.
		go* managedReactor = (go*)((byte*)_This + 4);
		// If the target is no longer alive, the callback returns without creating a document
		// wrapper or raising anything.
		if (dtu(managedReactor).IsAlive)
		{
			// Wraps the native document before raising, so handlers receive a managed Document
			// rather than a raw pointer.
			var pDoc = Teigha.ApplicationServices.Document.Create(pDocCreating);
			// The target must be a DocumentCollection. Any other type makes the cast throw
			// InvalidCastException inside the native callback.
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			// The reactor target itself is passed as the event sender.
			pMgdReactor.raise_DocumentCreateStarted(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentCollectionEventArgs(pDoc));
		}
	}

	internal unsafe static void OnDocumentAttachDatabase(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pDoc)
	{
		// Reads the same offset-4 handle as the other callbacks.
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			// No event is raised here. Only the wrapper's OnAttachDatabase runs, and only while
			// the target is alive.
			Teigha.ApplicationServices.Document.Create(pDoc).OnAttachDatabase();
		}
	}

	// OdMgdDocManagerReactor::documentCreated callback receiver
	internal unsafe static void OnDocumentCreated(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pDocCreating)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pDoc = Teigha.ApplicationServices.Document.Create(pDocCreating);
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			pMgdReactor.raise_DocumentCreated(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentCollectionEventArgs(pDoc));
		}
	}

	// OdMgdDocManagerReactor::documentToBeDestroyed callback receiver
	internal unsafe static void OnDocumentToBeDestroyed(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pDocToDestroy)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pDoc = Teigha.ApplicationServices.Document.Create(pDocToDestroy);
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			pMgdReactor.raise_DocumentToBeDestroyed(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentCollectionEventArgs(pDoc));
			// Cleanup runs only after the event handlers return, so handlers can still use the
			// document during DocumentToBeDestroyed.
			pDoc.Cleanup();
		}
	}

	// OdMgdDocManagerReactor::documentDestroyed callback receiver
	internal unsafe static void OnDocumentDestroyed(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pDocToDestroyed, CFxString* strFileName)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			// No document wrapper is built for an already destroyed document. glz converts
			// strFileName into characters that are copied into a new managed string for the event
			// arguments.
			pMgdReactor.raise_DocumentDestroyed(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentDestroyedEventArgs(new string(glz(strFileName))));
		}
	}

	// OdMgdDocManagerReactor::documentCreateCancelled callback receiver
	internal unsafe static void OnDocumentCreateCancelled(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pDocCreateCancelled)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pDoc = Teigha.ApplicationServices.Document.Create(pDocCreateCancelled);
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			pMgdReactor.raise_DocumentCreationCanceled(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentCollectionEventArgs(pDoc));
		}
	}

	// OdMgdDocManagerReactor::documentBecameCurrent callback receiver
	internal unsafe static void OnDocumentBecameCurrent(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pDocCurrent)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pDoc = Teigha.ApplicationServices.Document.Create(pDocCurrent);
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			pMgdReactor.raise_DocumentBecameCurrent(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentCollectionEventArgs(pDoc));
		}
	}

	// OdMgdDocManagerReactor::documentToBeActivated callback receiver
	internal unsafe static void OnDocumentToBeActivated(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pActivatingDoc)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pDoc = Teigha.ApplicationServices.Document.Create(pActivatingDoc);
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			pMgdReactor.raise_DocumentToBeActivated(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentCollectionEventArgs(pDoc));
		}
	}

	// OdMgdDocManagerReactor::documentToBeDeactivated callback receiver
	internal unsafe static void OnDocumentToBeDeactivated(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pDeActivatedDoc)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pDoc = Teigha.ApplicationServices.Document.Create(pDeActivatedDoc);
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			pMgdReactor.raise_DocumentToBeDeactivated(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentCollectionEventArgs(pDoc));
		}
	}

	// OdMgdDocManagerReactor::documentActivated callback receiver
	internal unsafe static void OnDocumentActivated(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, CFxDocument* pActivatedDoc)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pDoc = Teigha.ApplicationServices.Document.Create(pActivatedDoc);
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			pMgdReactor.raise_DocumentActivated(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentCollectionEventArgs(pDoc));
		}
	}

	// OdMgdDocManagerReactor::documentActivationChanged callback receiver
	internal unsafe static void OnDocumentActivationChanged(Teigha.ApplicationServices.OdMgdDocManagerReactor* _This, [MarshalAs(UnmanagedType.U1)] bool bActivation)
	{
		go* managedReactor = (go*)((byte*)_This + 4);
		if (dtu(managedReactor).IsAlive)
		{
			var pMgdReactor = (Teigha.ApplicationServices.DocumentCollection)dtu(managedReactor).Target;
			// The activation flag arrives as a one-byte bool, as the MarshalAs attribute
			// specifies, and is passed on unchanged.
			pMgdReactor.raise_DocumentActivationChanged(dtu(managedReactor).Target, new Teigha.ApplicationServices.DocumentActivationChangedEventArgs(bActivation));
		}
	}

	/// <summary>
	/// The counter lives 8 bytes into the tx object. The count is whatever gms returns for that
	/// field.
	/// </summary>
	internal unsafe static int GetReferenceCount(tx* obj) => gms((OdRefCounter*)((byte*)obj + 8));

	internal unsafe static void AddReference(tx* obj)
	{
		// Passes the same offset-8 field that GetReferenceCount reads to gmg.
		gmg((OdRefCounter*)((byte*)obj + 8));
	}

	internal unsafe static Teigha.ApplicationServices.OdMgdDocManagerReactor* GetReactor(tw* ptr) => *(Teigha.ApplicationServices.OdMgdDocManagerReactor**)ptr;

	internal unsafe static Teigha.ApplicationServices.OdMgdDocManagerReactor* DetachReactor(tw* ptr)
	{
		// Takes the stored pointer and then nulls the slot. After this the tw no longer holds the
		// reactor, and the returned pointer is the only copy this code keeps.
		Teigha.ApplicationServices.OdMgdDocManagerReactor* reactor = *(Teigha.ApplicationServices.OdMgdDocManagerReactor**)ptr;
		*(Teigha.ApplicationServices.OdMgdDocManagerReactor**)ptr = null;
		return reactor;
	}

	/// <summary>
	/// Hands p to odrxFree.
	/// </summary>
	internal unsafe static void FreeMemory(void* p)
	{
		odrxFree(p);
	}

	/// <summary>
	/// Reads the same slot as GetReactor and leaves it intact.
	/// </summary>
	internal unsafe static Teigha.ApplicationServices.OdMgdDocManagerReactor* PeekReactor(tw* ptr) => *(Teigha.ApplicationServices.OdMgdDocManagerReactor**)ptr;

	/// <summary>
	/// Stores the reactor pointer and ignores mod. Nothing else in the tw is written.
	/// </summary>
	internal unsafe static tw* ConstructReactorPtr(tw* ptr, Teigha.ApplicationServices.OdMgdDocManagerReactor* pObject, OdRxObjMod mod)
	{
		*(Teigha.ApplicationServices.OdMgdDocManagerReactor**)ptr = pObject;
		return ptr;
	}

	internal unsafe static void ReleaseMemory(void* p)
	{
		// Does the same as FreeMemory and passes p to odrxFree.
		odrxFree(p);
	}

	/// <summary>
	/// Passes the string to gnv and returns the same pointer.
	/// </summary>
	internal unsafe static OdString* ConstructString(OdString* str)
	{
		gnv(str);
		return str;
	}

	internal unsafe static OdDbEntity* GetEntity(uq* ptr) => *(OdDbEntity**)ptr;

	internal unsafe static boost.exception_detail.error_info_container* GetErrorInfoContainer(boost.exception_detail.wy* ptr) => *(boost.exception_detail.error_info_container**)ptr;

	/// <summary>
	/// Reads the container pointer held by source and hands it, with the destination, to egy.
	/// </summary>
	internal unsafe static boost.exception_detail.wy* CopyErrorInfoPtr(boost.exception_detail.wy* ptr, boost.exception_detail.wy* source)
	{
		egy(ptr, *(boost.exception_detail.error_info_container**)source);
		return ptr;
	}

	/// <summary>
	/// A zero in the first slot marks the pointer as holding no container.
	/// </summary>
	internal unsafe static boost.exception_detail.wy* ConstructErrorInfoPtr(boost.exception_detail.wy* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}

	internal unsafe static OdDbDictionaryIterator* GetDictionaryIterator(xb* ptr) => *(OdDbDictionaryIterator**)ptr;

	internal unsafe static OdDbLayout* GetLayout(xt* ptr) => *(OdDbLayout**)ptr;

	internal unsafe static CFxDatabase* GetFxDatabase(xv* ptr) => *(CFxDatabase**)ptr;

	internal unsafe static OdDbBlockTable* GetBlockTable(ii* ptr) => *(OdDbBlockTable**)ptr;

	/// <summary>
	/// The slot is zeroed before ehh runs, so ehh starts from a null pointer rather than leftover
	/// bytes.
	/// </summary>
	internal unsafe static ii* ConstructBlockTablePtr(ii* ptr, OdBaseObjectPtr* pObject)
	{
		*(int*)ptr = 0;
		ehh(ptr, *(OdRxObject**)pObject);
		return ptr;
	}

	internal unsafe static OdDbDictionary* GetDictionary(xy* ptr) => *(OdDbDictionary**)ptr;

	/// <summary>
	/// Same sequence as ConstructBlockTablePtr: the slot is zeroed, then ehj receives the source
	/// object pointer.
	/// </summary>
	internal unsafe static xy* ConstructDictionaryPtr(xy* ptr, OdBaseObjectPtr* pObject)
	{
		*(int*)ptr = 0;
		ehj(ptr, *(OdRxObject**)pObject);
		return ptr;
	}

	internal unsafe static OdEdCommandStack* GetCommandStack(xz* ptr) => *(OdEdCommandStack**)ptr;

	internal unsafe static OdEdCommand* GetCommand(og* ptr) => *(OdEdCommand**)ptr;

	internal unsafe static OdEdCommand* PeekCommand(og* ptr) => *(OdEdCommand**)ptr;

	internal unsafe static OdDbDictionaryIterator* PeekDictionaryIterator(xb* ptr) => *(OdDbDictionaryIterator**)ptr;

	internal unsafe static OdEdCommand* GetCommandConst(og* ptr) => *(OdEdCommand**)ptr;

	/// <summary>
	/// The array's header lies 16 bytes before its data pointer, and the counter is at the start of
	/// that header. A count of 1 returns false and a count of 2 returns true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsShared(xu* array) => gms((OdRefCounter*)(*(byte**)array - 16)) > 1;

	/// <summary>
	/// Always returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSupported() => false;

	/// <summary>
	/// Copies numObjects strings from pSource to pDestination in 4-byte steps. For example, 3
	/// copies the slots at offsets 0, 4 and 8, and 0 copies nothing.
	/// </summary>
	internal unsafe static void CopyConstructStrings(OdString* pDestination, OdString* pSource, uint numObjects)
	{
		while (numObjects != 0u)
		{
			numObjects--;
			OdString* place = pDestination;
			bool constructed = false;
			try
			{
				// A null destination skips efe but still counts as constructed, and both pointers
				// still advance.
				if (pDestination != null)
				{
					efe(pDestination, pSource);
				}
				// Reached only when efe returns. If efe throws, the flag stays false.
				constructed = true;
			}
			finally
			{
				// On an exception, delete(place, pDestination) runs before the exception
				// propagates. Strings copied in earlier passes are not touched here.
				if (!constructed)
				{
					delete((void*)place, (void*)pDestination);
				}
			}
			// Moves both cursors by one 4-byte string slot.
			pDestination = (OdString*)((byte*)pDestination + 4);
			pSource = (OdString*)((byte*)pSource + 4);
		}
	}

	/// <summary>
	/// Single-element form of CopyConstructStrings, with the same null skip and the same cleanup
	/// when efe throws.
	/// </summary>
	internal unsafe static void CopyConstructString(OdString* pObject, OdString* value)
	{
		OdString* place = pObject;
		bool constructed = false;
		try
		{
			if (pObject != null)
			{
				efe(pObject, value);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)place, (void*)pObject);
			}
		}
	}

	/// <summary>
	/// Here the counter sits at the very start of the buffer, unlike the offset-8 counter used for
	/// tx.
	/// </summary>
	internal unsafe static void AddReference(xu.Buffer* buffer)
	{
		gmg((OdRefCounter*)buffer);
	}

	/// <summary>
	/// Zeroes the slot first, then passes the source object pointer to ein.
	/// </summary>
	internal unsafe static xt* ConstructLayoutPtr(xt* ptr, OdRxObjectPtr* pObject)
	{
		*(int*)ptr = 0;
		ein(ptr, *(OdRxObject**)pObject);
		return ptr;
	}

	/// <summary>
	/// True only when glg returns 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cmpNoCase(CFxString* rxKey, char* rhs) => glg(rxKey, rhs) == 0;

	/// <summary>
	/// Passes otherString through dpo and returns eiq's result unchanged, so the result is whatever
	/// eiq reports.
	/// </summary>
	internal unsafe static int Compare(OdString* str, OdString* otherString) => eiq(str, dpo(otherString));

	/// <summary>
	/// The negation of a zero Compare result, built from the same eiq and dpo pair.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNotEqual(OdString* s1, OdString* s2) => eiq(s1, dpo(s2)) != 0;

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNotEqual(CFxString* s1, CFxString* s2) => glg(s1, s2) != 0;

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool cmpNoCase(CFxString* rxKey, CFxString* rhs) => glg(rxKey, rhs) == 0;

	/// <summary>
	/// The string data header sits 16 bytes before the character pointer stored in the
	/// OdAnsiString.
	/// </summary>
	internal unsafe static OdStringDataA* GetAnsiStringData(OdAnsiString* str) => (OdStringDataA*)(*(byte**)str - 16);

	/// <summary>
	/// gmh always runs first. Bit 0 of flags then decides whether the 4-byte object itself is also
	/// freed.
	/// </summary>
	internal unsafe static void* DeleteString(OdString* str, uint flags)
	{
		gmh(str);
		// For example, flags 1 destroys and frees the object, while flags 0 or 2 only destroys it.
		// The pointer is returned in every case.
		if ((flags & 1u) != 0u)
		{
			delete((void*)str, 4u);
		}
		return (void*)str;
	}

	internal unsafe static void DestroyString(OdString* pObject)
	{
		gmh(pObject);
	}

	/// <summary>
	/// Destroys strings from the last slot to the first. A count of 0 does nothing.
	/// </summary>
	internal unsafe static void DestroyStrings(OdString* objects, uint numObjects)
	{
		if (numObjects != 0u)
		{
			// Starts one past the end. For 3 strings the cursor begins at offset 12.
			OdString* item = (OdString*)((byte*)objects + numObjects * 4u);
			do
			{
				numObjects--;
				// Steps back before each gmh, so 3 strings are destroyed at offsets 8, 4 and 0 in
				// that order.
				item = (OdString*)((byte*)item - 4);
				gmh(item);
			} while (numObjects != 0u);
		}
	}

	/// <summary>
	/// Elements begin 16 bytes past the buffer header. This is the inverse of GetBuffer's minus 16.
	/// </summary>
	internal unsafe static OdString* GetBufferData(xu.Buffer* buffer) => (OdString*)((byte*)buffer + 16);

	/// <summary>
	/// Steps back 16 bytes from the data pointer to reach the header that GetBufferData offsets
	/// from.
	/// </summary>
	internal unsafe static xu.Buffer* GetBuffer(xu* array) => (xu.Buffer*)(*(byte**)array - 16);

	/// <summary>
	/// Passes the header, found the same way as in GetBuffer, to ejg.
	/// </summary>
	internal unsafe static void ReleaseBuffer(xu* array)
	{
		ejg((xu.Buffer*)(*(byte**)array - 16));
	}

	/// <summary>
	/// Casts the block to OdGeEntity3d and passes it to gom.
	/// </summary>
	internal unsafe static void DestroyBoundBlock(OdGeBoundBlock3d* block)
	{
		gom((OdGeEntity3d*)block);
	}

	internal unsafe static OdDbStub* GetStub(OdDbObjectId* id) => *(OdDbStub**)id;

	/// <summary>
	/// A zero first slot means GetStub on this id returns null.
	/// </summary>
	internal unsafe static OdDbObjectId* ConstructObjectId(OdDbObjectId* id)
	{
		*(int*)id = 0;
		return id;
	}

	/// <summary>
	/// Same detach pattern as DetachReactor: the pointer is returned and the slot is cleared.
	/// </summary>
	internal unsafe static OdResBuf* DetachResBuf(il* ptr)
	{
		OdResBuf* resBuf = *(OdResBuf**)ptr;
		*(OdResBuf**)ptr = null;
		return resBuf;
	}

	internal unsafe static OdResBuf* GetResBuf(il* ptr) => *(OdResBuf**)ptr;

	/// <summary>
	/// Counts 4-byte elements between first (offset 0) and last (offset 4). For example, first
	/// 0x1000 and last 0x100C give 12 &gt;&gt; 2 = 3.
	/// </summary>
	internal unsafe static uint Size(std.zw* vector) => (uint)((*(byte**)((byte*)vector + 4) - *(byte**)vector) >> 2);

	internal unsafe static void DestroyVector(std.zw* vector)
	{
		Tidy(vector);
	}

	/// <summary>
	/// Copies all three header words, then zeroes the source. Without the zeroing, a later Tidy on
	/// the source would free the same buffer a second time.
	/// </summary>
	internal unsafe static std.zw* MoveConstructVector(std.zw* vector, std.zw* _Right)
	{
		*(int*)vector = *(int*)_Right;
		*(int*)((byte*)vector + 4) = *(int*)((byte*)_Right + 4);
		*(int*)((byte*)vector + 8) = *(int*)((byte*)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((byte*)_Right + 4) = 0;
		*(int*)((byte*)_Right + 8) = 0;
		return vector;
	}

	/// <summary>
	/// last lives at offset 4, first at offset 0 and end at offset 8 of the vector value.
	/// </summary>
	internal unsafe static CFxUIRibbonItem*** MyLast(std.aah* value) => (CFxUIRibbonItem***)((byte*)value + 4);

	internal unsafe static CFxUIRibbonItem*** MyFirst(std.aah* value) => (CFxUIRibbonItem***)value;

	internal unsafe static CFxUIRibbonItem*** MyFirstConst(std.aah* value) => (CFxUIRibbonItem***)value;

	internal unsafe static std.aai* GetAllocator(std.aah* value) => (std.aai*)value;

	/// <summary>
	/// Frees the buffer without destroying elements one by one, because the elements are plain
	/// pointers.
	/// </summary>
	internal unsafe static void Tidy(std.zw* vector)
	{
		byte* first = *(byte**)vector;
		// A null first means nothing was allocated, and the header is left as it is.
		if (first != null)
		{
			// Capacity is measured to end, not last. For example, end − first = 16 bytes releases
			// 4 slots of 4 bytes, after which all three words are cleared.
			doh(first, (uint)((*(byte**)((byte*)vector + 8) - first) >> 2), 4u);
			*(int*)vector = 0;
			*(int*)((byte*)vector + 4) = 0;
			*(int*)((byte*)vector + 8) = 0;
		}
	}

	/// <summary>
	/// Same transfer as MoveConstructVector, with no return value. The tag is not read.
	/// </summary>
	internal unsafe static void MoveFrom(std.zw* vector, std.zw* _Right, std.cq tag)
	{
		*(int*)vector = *(int*)_Right;
		*(int*)((byte*)vector + 4) = *(int*)((byte*)_Right + 4);
		*(int*)((byte*)vector + 8) = *(int*)((byte*)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((byte*)_Right + 4) = 0;
		*(int*)((byte*)_Right + 8) = 0;
	}

	internal unsafe static std.aai* GetAllocator(std.aak* pair) => (std.aai*)pair;

	/// <summary>
	/// Passes the count and the element size of 4 to doh. The allocator argument is not read.
	/// </summary>
	internal unsafe static void Deallocate(std.aai* allocator, CFxUIRibbonItem** _Ptr, uint _Count)
	{
		doh((void*)_Ptr, _Count, 4u);
	}

	internal unsafe static CFxUIRibbonItem*** MyEnd(std.aah* value) => (CFxUIRibbonItem***)((byte*)value + 8);

	internal unsafe static CFxUIRibbonItem*** MyLastConst(std.aah* value) => (CFxUIRibbonItem***)((byte*)value + 4);

	internal unsafe static std.aal* GetValue(std.aah* value) => (std.aal*)value;

	internal unsafe static std.aal* GetValueConst(std.aah* value) => (std.aal*)value;

	/// <summary>
	/// Has no body, so neither vector value is changed.
	/// </summary>
	internal unsafe static void SwapAll(std.aah* value, std.aah* _Right)
	{
	}

	internal unsafe static void OrphanAll(std.aah* value)
	{
	}

	/// <summary>
	/// Has no body. Pointer elements need no per-element destruction.
	/// </summary>
	internal unsafe static void DestroyRange(std.zw* vector, CFxUIRibbonItem** _First, CFxUIRibbonItem** _Last)
	{
	}

	internal unsafe static std.aal* GetValue(std.aak* pair) => (std.aal*)pair;

	internal unsafe static std.aal* GetValueConst(std.aak* pair) => (std.aal*)pair;

	internal unsafe static void Deallocate(std.aam* allocator, CFxUIRibbonItem** _Ptr, uint _Count)
	{
		doh((void*)_Ptr, _Count, 4u);
	}

	internal unsafe static std.aai* Forward(std.aai* value) => value;

	/// <summary>
	/// Every word starts at zero, so Size is 0 and Tidy frees nothing. _Al is not read.
	/// </summary>
	internal unsafe static std.aah* ConstructVector(std.aah* value, std.aai* _Al)
	{
		*(int*)value = 0;
		*(int*)((byte*)value + 4) = 0;
		*(int*)((byte*)value + 8) = 0;
		return value;
	}

	internal unsafe static std.zw* Move(std.zw* value) => value;

	internal unsafe static void DestroyRange(CFxUIRibbonItem** _First, CFxUIRibbonItem** _Last, std.aai* _Al)
	{
	}

	internal unsafe static std.aai* Move(std.aai* value) => value;

	/// <summary>
	/// Zeroes the same three words as ConstructVector. The tag and _Val1 are not read.
	/// </summary>
	internal unsafe static std.aak* ConstructCompressedPair(std.aak* pair, std._One_then_variadic_args_t tag, std.aai* _Val1)
	{
		*(int*)pair = 0;
		*(int*)((byte*)pair + 4) = 0;
		*(int*)((byte*)pair + 8) = 0;
		return pair;
	}

	internal unsafe static void DestroyRange(CFxUIRibbonItem** _First, CFxUIRibbonItem** _Last, std.aai* _Al, std.cq tag)
	{
	}

	internal unsafe static std.aal* ConstructVectorValue(std.aal* value)
	{
		*(int*)value = 0;
		*(int*)((byte*)value + 4) = 0;
		*(int*)((byte*)value + 8) = 0;
		return value;
	}

	/// <summary>
	/// Returns the destination unchanged. Nothing is copied from _Right.
	/// </summary>
	internal unsafe static std.aai* CopyAllocator(std.aai* allocator, std.aai* _Right) => allocator;

	[SpecialName]
	internal unsafe static std.aam* CopyAllocator(std.aam* allocator, std.aam* other) => allocator;

	// void __thiscall std::_Container_base::_Orphan_all(std::_Container_base *this)
	internal unsafe static void OrphanAll(std._Container_base0* container)
	{
	}

	/// <summary>
	/// Has no body.
	/// </summary>
	internal unsafe static void SwapAll(std._Container_base0* container, std._Container_base0* other)
	{
	}

	/// <summary>
	/// Iterators compare only the element pointer in their first slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorsDiffer(std.aap* iterator, std.aap* _Right) => *(void**)iterator != *(void**)_Right;

	/// <summary>
	/// Advances by one 4-byte CFxString slot.
	/// </summary>
	internal unsafe static std.aap* Increment(std.aap* iterator)
	{
		*(byte**)iterator = *(byte**)iterator + 4;
		return iterator;
	}

	/// <summary>
	/// Returns the pointer held in the iterator's first slot.
	/// </summary>
	internal unsafe static CFxString* Dereference(std.aap* iterator) => *(CFxString**)iterator;

	internal unsafe static uint Size(std.aaq* vector) => (uint)((*(byte**)((byte*)vector + 4) - *(byte**)vector) >> 2);

	/// <summary>
	/// End takes last from offset 4 and Begin takes first from offset 0. On a freshly constructed
	/// vector both are null, so a Begin-to-End walk does no steps.
	/// </summary>
	internal unsafe static std.aar* End(std.aaq* vector, std.aar* result)
	{
		*(CFxString**)result = *(CFxString**)((byte*)vector + 4);
		return result;
	}

	internal unsafe static std.aar* Begin(std.aaq* vector, std.aar* result)
	{
		*(CFxString**)result = *(CFxString**)vector;
		return result;
	}

	internal unsafe static void DestroyVector(std.aaq* vector)
	{
		Tidy(vector);
	}

	internal unsafe static std.aaq* MoveConstructVector(std.aaq* vector, std.aaq* _Right)
	{
		*(int*)vector = *(int*)_Right;
		*(int*)((byte*)vector + 4) = *(int*)((byte*)_Right + 4);
		*(int*)((byte*)vector + 8) = *(int*)((byte*)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((byte*)_Right + 4) = 0;
		*(int*)((byte*)_Right + 8) = 0;
		return vector;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorsEqual(std.aap* iterator, std.aap* _Right) => *(void**)iterator == *(void**)_Right;

	/// <summary>
	/// Stores only _Parg. The _Pvector argument is not recorded.
	/// </summary>
	internal unsafe static std.aar* ConstructIterator(std.aar* iterator, CFxString* _Parg, std._Container_base0* _Pvector)
	{
		*(CFxString**)iterator = _Parg;
		return iterator;
	}

	internal unsafe static CFxString** MyLast(std.aas* value) => (CFxString**)((byte*)value + 4);

	internal unsafe static CFxString** MyLastConst(std.aas* value) => (CFxString**)((byte*)value + 4);

	internal unsafe static CFxString** MyFirst(std.aas* value) => (CFxString**)value;

	internal unsafe static CFxString** MyFirstConst(std.aas* value) => (CFxString**)value;

	internal unsafe static std.aat* GetValue(std.aas* value) => (std.aat*)value;

	internal unsafe static std.aau* GetAllocator(std.aas* value) => (std.aau*)value;

	/// <summary>
	/// Unlike the pointer vector's Tidy, each string is destroyed with gly before the storage is
	/// released.
	/// </summary>
	internal unsafe static void Tidy(std.aaq* vector)
	{
		CFxString* first = *(CFxString**)vector;
		if (first != null)
		{
			CFxString* last = *(CFxString**)((byte*)vector + 4);
			// Destroys only live elements, first up to last. Spare capacity up to end is never
			// passed to gly.
			for (CFxString* item = first; item != last; item = (CFxString*)((byte*)item + 4))
			{
				gly(item);
			}
			// Reads first again after the loop and uses that value for the release.
			first = *(CFxString**)vector;
			// For example, with first F, last F+8 and end F+16, gly runs twice and doh releases a
			// count of 4.
			doh(first, (uint)((*(byte**)((byte*)vector + 8) - (byte*)first) >> 2), 4u);
			*(int*)vector = 0;
			*(int*)((byte*)vector + 4) = 0;
			*(int*)((byte*)vector + 8) = 0;
		}
	}

	/// <summary>
	/// Transfers the three words and zeroes the source, as MoveConstructVector does. The tag is not
	/// read.
	/// </summary>
	internal unsafe static void MoveFrom(std.aaq* vector, std.aaq* _Right, std.cq tag)
	{
		*(int*)vector = *(int*)_Right;
		*(int*)((byte*)vector + 4) = *(int*)((byte*)_Right + 4);
		*(int*)((byte*)vector + 8) = *(int*)((byte*)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((byte*)_Right + 4) = 0;
		*(int*)((byte*)_Right + 8) = 0;
	}

	internal unsafe static std.aat* GetValue(std.aaw* pair) => (std.aat*)pair;

	internal unsafe static std.aau* GetAllocator(std.aaw* pair) => (std.aau*)pair;

	/// <summary>
	/// Has no body, so mismatched iterators are not detected here.
	/// </summary>
	internal unsafe static void Compat(std.aap* iterator, std.aap* other)
	{
	}

	internal unsafe static std.aap* ConstructIterator(std.aap* iterator, CFxString* _Parg, std._Container_base0* _Pvector)
	{
		*(CFxString**)iterator = _Parg;
		return iterator;
	}

	/// <summary>
	/// Passes the count and the element size of 4 to doh.
	/// </summary>
	internal unsafe static void Deallocate(std.aau* allocator, CFxString* _Ptr, uint _Count)
	{
		doh((void*)_Ptr, _Count, 4u);
	}

	internal unsafe static CFxString** MyEnd(std.aas* value) => (CFxString**)((byte*)value + 8);

	internal unsafe static std.aat* GetValueConst(std.aas* value) => (std.aat*)value;

	internal unsafe static void SwapAll(std.aas* value, std.aas* _Right)
	{
	}

	internal unsafe static void OrphanAll(std.aas* value)
	{
	}

	/// <summary>
	/// Calls gly on each slot in [_First, _Last). Equal pointers mean nothing is destroyed. The
	/// vector argument is not read.
	/// </summary>
	internal unsafe static void DestroyRange(std.aaq* vector, CFxString* _First, CFxString* _Last)
	{
		for (CFxString* item = _First; item != _Last; item = (CFxString*)((byte*)item + 4))
		{
			gly(item);
		}
	}

	internal unsafe static std.aat* GetValueConst(std.aaw* pair) => (std.aat*)pair;

	internal unsafe static void Deallocate(std.aax* allocator, CFxString* _Ptr, uint _Count)
	{
		doh((void*)_Ptr, _Count, 4u);
	}

	internal unsafe static std.aau* Forward(std.aau* value) => value;

	internal unsafe static std.aas* ConstructVector(std.aas* value, std.aau* _Al)
	{
		*(int*)value = 0;
		*(int*)((byte*)value + 4) = 0;
		*(int*)((byte*)value + 8) = 0;
		return value;
	}

	internal unsafe static std.aaq* Move(std.aaq* value) => value;

	internal unsafe static void DestroyRange(CFxString* _First, CFxString* _Last, std.aau* _Al)
	{
		for (CFxString* item = _First; item != _Last; item = (CFxString*)((byte*)item + 4))
		{
			gly(item);
		}
	}

	internal unsafe static std.aau* Move(std.aau* value) => value;

	internal unsafe static std.aaw* ConstructCompressedPair(std.aaw* pair, std._One_then_variadic_args_t tag, std.aau* _Val1)
	{
		*(int*)pair = 0;
		*(int*)((byte*)pair + 4) = 0;
		*(int*)((byte*)pair + 8) = 0;
		return pair;
	}

	/// <summary>
	/// Advances _First itself instead of a copy. The tag is not read.
	/// </summary>
	internal unsafe static void DestroyRange(CFxString* _First, CFxString* _Last, std.aau* _Al, std.cr tag)
	{
		for (; _First != _Last; _First = (CFxString*)((byte*)_First + 4))
		{
			gly(_First);
		}
	}

	internal unsafe static std.aat* ConstructVectorValue(std.aat* value)
	{
		*(int*)value = 0;
		*(int*)((byte*)value + 4) = 0;
		*(int*)((byte*)value + 8) = 0;
		return value;
	}

	internal unsafe static std.aau* CopyAllocator(std.aau* allocator, std.aau* _Right) => allocator;

	[SpecialName]
	internal unsafe static std.aax* CopyAllocator(std.aax* allocator, std.aax* other) => allocator;

	/// <summary>
	/// Returns _Ptr unchanged.
	/// </summary>
	internal unsafe static CFxString* AddressOf(CFxString* _Ptr) => _Ptr;

	/// <summary>
	/// Destroys a single string in place with gly. The memory is not freed.
	/// </summary>
	internal unsafe static void DestroyElement(std.aau* allocator, CFxString* _Ptr)
	{
		gly(_Ptr);
	}

	internal unsafe static void DestroyElement(std.aax* _Al, CFxString* _Ptr)
	{
		gly(_Ptr);
	}

	internal unsafe static void DestroyObject(std.aax* allocator, CFxString* _Ptr)
	{
		gly(_Ptr);
	}

	/// <summary>
	/// Same flag rule as the OdString DeleteString: gly always runs, and bit 0 of flags also frees
	/// the 4 bytes.
	/// </summary>
	internal unsafe static void* DeleteString(CFxString* str, uint flags)
	{
		gly(str);
		if ((flags & 1u) != 0u)
		{
			delete((void*)str, 4u);
		}
		return (void*)str;
	}

	/// <summary>
	/// Both words are zeroed before eql is called, so eql sees a zeroed list.
	/// </summary>
	internal unsafe static std.abk* ConstructList(std.abk* list)
	{
		*(int*)list = 0;
		*(int*)((byte*)list + 4) = 0;
		*(void**)list = eql((std.abu*)list);
		return list;
	}

	internal unsafe static OdDbViewTableRecord* GetViewTableRecord(abj* ptr) => *(OdDbViewTableRecord**)ptr;

	internal unsafe static OdDbViewTableRecord* PeekViewTableRecord(abj* ptr) => *(OdDbViewTableRecord**)ptr;

	/// <summary>
	/// Passes the destination and the source's record pointer to env. The slot is not zeroed first
	/// here.
	/// </summary>
	internal unsafe static abj* CopyViewTableRecordPtr(abj* ptr, abj* pObject)
	{
		env(ptr, *(OdDbViewTableRecord**)pObject);
		return ptr;
	}

	/// <summary>
	/// Returns the record and nulls the slot, so the abj no longer refers to it.
	/// </summary>
	internal unsafe static OdDbViewTableRecord* DetachViewTableRecord(abj* ptr)
	{
		OdDbViewTableRecord* record = *(OdDbViewTableRecord**)ptr;
		*(OdDbViewTableRecord**)ptr = null;
		return record;
	}

	/// <summary>
	/// Zeroes the slot before enu receives the source object pointer.
	/// </summary>
	internal unsafe static abj* ConstructViewTableRecordPtr(abj* ptr, OdRxObjectPtr* pObject)
	{
		*(int*)ptr = 0;
		enu(ptr, *(OdRxObject**)pObject);
		return ptr;
	}

	/// <summary>
	/// Leaves the pointer holding null.
	/// </summary>
	internal unsafe static abj* ConstructViewTableRecordPtr(abj* ptr)
	{
		*(int*)ptr = 0;
		return ptr;
	}
}
