/*
 * Static callbacks that connect native palette-set, ribbon and UI hooks to managed objects. Native
 * structures store a managed object as a 32-bit GCHandle value at a pointer. The Alloc methods
 * create the handle and write it, the Get and Convert methods read the ICommand back,
 * AssignCommandHandle retargets the handle, and FreeCommandHandle releases it and zeroes the slot.
 * The callbacks find the stored handle at a fixed offset inside the context they receive.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Input;
using Teigha.Ribbon;
using Teigha.Windows;

internal partial class Module1
{
    internal unsafe static void OnPaletteSetStateChanged(CFxPaletteSetNofityReactor* a, CFxPaletteSetReactor.State newState)
    {
        PaletteSetStateEventArgs paletteSetStateEventArgs;
        // The handle slot lies 4 bytes into the reactor. The event is raised only while the object
        // returned by dtu reports IsAlive.
        CFxPaletteSetNofityReactor* ptr = (CFxPaletteSetNofityReactor*)((nint)a + 4);
        if (dtu((go*)ptr).IsAlive)
        {
            // Only ssMinimize maps to Hide, and every other state maps to Show.
            StateEventIndex stateEventIndex = (newState == CFxPaletteSetReactor.State.ssMinimize) ? StateEventIndex.Hide : StateEventIndex.Show;
            paletteSetStateEventArgs = new PaletteSetStateEventArgs(stateEventIndex);
            ((PaletteSet)dtu((go*)ptr).Target).raise_StateChanged(dtu((go*)ptr).Target, paletteSetStateEventArgs);
        }
    }

    internal unsafe static void ExecuteRibbonItemCommand(CFxRibbonItemHandlerContext* a, CFxUIItemDefinition* A_0)
    {
        // The handle sits 4 bytes in, and the argument passed to Execute comes from offset 8
        // through dhu.
        CFxRibbonItemHandlerContext* ptr = (CFxRibbonItemHandlerContext*)((nint)a + 4);
        if (ConvertCommandHandle((boo*)ptr) != null)
        {
            // Both helpers read the same slot, so this returns the same ICommand that passed the
            // null test.
            GetCommandHandleTarget((boo*)ptr).Execute(dhu((gp*)((nint)a + 8)));
        }
    }

    /// <summary>
    /// No menu item is supplied; this always returns null.
    /// </summary>
    internal unsafe static CFxUIMenuItem* GetRibbonItemMenuItem(CFxRibbonItemHandlerContext* a, CFxString* A_0, fp* A_1)
    {
        return null;
    }

    internal unsafe static void ReleaseRibbonItemHandler(CFxRibbonItemHandlerContext* a)
    {
    }

    internal unsafe static gp* AllocObjectHandle(gp* a, object t)
    {
        // GCHandle.Alloc creates a normal handle that keeps t alive until it is freed. ToInt32
        // throws OverflowException if the handle value does not fit in 32 bits.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
        *(int*)a = intPtr.ToInt32();
        return a;
    }

    [SecuritySafeCritical]
    internal unsafe static ICommand GetCommandHandleTarget(boo* a)
    {
        // The slot must hold a value from an Alloc call. Casting a zero slot to GCHandle throws
        // InvalidOperationException.
        IntPtr intPtr = new IntPtr(*(int*)a);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (ICommand)gCHandle.Target;
    }

    [SecuritySafeCritical]
    internal unsafe static ICommand ConvertCommandHandle(boo* a)
    {
        IntPtr intPtr = new IntPtr(*(int*)a);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (ICommand)gCHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static boo* AssignCommandHandle(boo* a, ICommand t)
    {
        IntPtr intPtr = new IntPtr(*(int*)a);
        GCHandle gCHandle = (GCHandle)intPtr;
        // The handle is retargeted in place, so the slot value stays the same and the handle no
        // longer keeps the previous ICommand alive.
        gCHandle.Target = t;
        return a;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeCommandHandle(boo* a)
    {
        IntPtr intPtr = new IntPtr(*(int*)a);
        GCHandle gCHandle = (GCHandle)intPtr;
        // The slot is zeroed after Free, so the stale handle value cannot be read back later.
        gCHandle.Free();
        *(int*)a = 0;
    }

    internal unsafe static boo* AllocCommandHandle(boo* a, ICommand t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
        *(int*)a = intPtr.ToInt32();
        return a;
    }

    internal unsafe static void OnWorkspaceLoaded(UIHook* a)
    {
        // deq is cleared before WorkspaceLoaded is raised with a null sender, so handlers already
        // see the cleared flag.
        deq = false;
        RibbonServices.RibbonPaletteSet.raise_WorkspaceLoaded(null, new EventArgs());
    }

    internal unsafe static void ResetWorkspaceLoading(UIHook* a)
    {
        // Clears the same flag without raising any event.
        deq = false;
    }
}
