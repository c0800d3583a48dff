/*
 * Managed window wrapper over a native QWidget whose pointer is the wrapper's unmanaged object. It
 * reaches the widget and its HWND through Module1 helpers. Device-independent location and size
 * are converted to and from physical pixels using the window DC's per-axis pixel density divided
 * by 96. As shown, Location, Size and Icon keep no state. Disposal closes the window rather than
 * deleting the widget directly.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using Teigha.Runtime;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Teigha.Windows;

public class Window : DisposableWrapper, IWin32Window
{
    internal virtual unsafe QWidget* GetWnd()
    {
        IntPtr unmanagedObject = base.UnmanagedObject;
        return (QWidget*)unmanagedObject.ToPointer();
    }

    public unsafe void Close()
    {
        // PostMessageW queues message 16 and returns without waiting, so the window closes later,
        // when its message queue processes it.
        Module1.PostMessageW(Module1.glw(GetWnd()), 16u, 0u, 0);
    }

    private unsafe Vector GetDeviceIndependentScale()
    {
        QWidget* wnd = GetWnd();
        if (wnd != null)
        {
            IntPtr hWnd = new IntPtr(Module1.glw(wnd));
            return GetDeviceIndependentScale(hWnd);
        }
        // With no widget, the scale falls back to 1.0 on both axes, which leaves the conversions
        // unchanged.
        return new Vector(1.0, 1.0);
    }

    public static unsafe Vector GetDeviceIndependentScale(IntPtr hWnd)
    {
        Vector result = new Vector(1.0, 1.0);
        HWND__* ptr = (HWND__*)hWnd.ToPointer();
        if (ptr != null)
        {
            HDC__* dc = Module1.GetWindowDC(ptr);
            if (dc != null)
            {
                // Each axis is divided by 96; for example, a device value of 144 gives a scale of
                // 1.5. A null HWND or DC keeps the default of 1.0.
                result.X = Module1.GetDeviceCaps(dc, 88) / 96.0;
                result.Y = Module1.GetDeviceCaps(dc, 90) / 96.0;
                // The DC is released only on the branch where it was obtained.
                Module1.ReleaseDC(ptr, dc);
            }
        }
        return result;
    }

    public virtual unsafe IntPtr Handle
    {
        get
        {
            nint num = new IntPtr(Module1.glw(GetWnd()));
            return num;
        }
    }

    public Point DeviceIndependentLocation
    {
        get
        {
            Point result = new Point(0, 0);
            Vector deviceIndependentScale = this.GetDeviceIndependentScale();
            // Physical values are divided by the scale and truncated, so 301 / 1.5 = 200.67
            // becomes 200. Because Location always returns (0,0), the result here is (0,0).
            result.X = (int)(Location.X / deviceIndependentScale.X);
            result.Y = (int)(Location.Y / deviceIndependentScale.Y);
            return result;
        }
        set
        {
            // Device-independent values are multiplied by the scale, and each axis calls
            // GetDeviceIndependentScale separately, acquiring the DC each time. Location's setter
            // then discards the result.
            Point point = new Point((int)(this.GetDeviceIndependentScale().X * (double)value.X), (int)(this.GetDeviceIndependentScale().Y * (double)value.Y));
            Location = point;
        }
    }

    public Size DeviceIndependentSize
    {
        get
        {
            Size result = new Size(0, 0);
            Vector deviceIndependentScale = this.GetDeviceIndependentScale();
            // The same divide-and-truncate as the location getter applies to width and height, and
            // because Size is always (0,0) the result is (0,0).
            result.Width = (int)((double)Size.Width / deviceIndependentScale.X);
            result.Height = (int)((double)Size.Height / deviceIndependentScale.Y);
            return result;
        }
        set
        {
            // The values are scaled up per axis in the same way, then passed to Size, whose setter
            // ignores them.
            Size size = new Size((int)(this.GetDeviceIndependentScale().X * (double)value.Width), (int)(this.GetDeviceIndependentScale().Y * (double)value.Height));
            Size = size;
        }
    }

    /// <summary>
    /// Always returns null, and assigning to it has no effect.
    /// </summary>
    public Icon Icon
    {
        get
        {
            return null;
        }
        set
        {
        }
    }

    /// <summary>
    /// Always reads (0,0), and writes are ignored.
    /// </summary>
    public Point Location
    {
        get
        { return new Point(0, 0); }
        set
        { }
    }

    /// <summary>
    /// Always reads as 0 by 0, and writes are ignored.
    /// </summary>
    public Size Size
    {
        get
        { return new Size(0, 0); }
        set
        { }
    }

    public unsafe bool Visible
    {
        [return: MarshalAs(UnmanagedType.U1)] get
        { return Module1.gus(GetWnd()); }
    }

    public unsafe FormWindowState WindowState
    {
        get
        {
            QWidget* wnd = GetWnd();
            // Minimized is tested before Maximized, so a widget for which both checks succeed
            // reports Minimized.
            if (Module1.gur(wnd))
            {
                return FormWindowState.Minimized;
            }

            if (Module1.guq(wnd))
            {
                return FormWindowState.Maximized;
            }

            return FormWindowState.Normal;
        }
        set
        {
            QWidget* wnd = GetWnd();
            switch (value)
            {
                case FormWindowState.Minimized:
                    Module1.gup(wnd);
                    break;
                case FormWindowState.Maximized:
                    Module1.guo(wnd);
                    break;
                // Normal and any other value both go through gun.
                default:
                    Module1.gun(wnd);
                    break;
            }
        }
    }

    /// <summary>
    /// Disposing the wrapper posts the close message through Close instead of deleting the native
    /// widget directly.
    /// </summary>
    protected override void DeleteUnmanagedObject()
    {
        Close();
    }
}
