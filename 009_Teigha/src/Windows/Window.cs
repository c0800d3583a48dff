using System;

namespace Teigha.Windows
{
  /// <summary>
  /// Wraps a native application window.
  /// </summary>
  public partial class Window : Teigha.Runtime.DisposableWrapper, System.Windows.Forms.IWin32Window
  {
    private const uint WM_CLOSE = 0x0010;
    private const int LOGPIXELSX = 88;
    private const int LOGPIXELSY = 90;

    /// <summary>
    /// Treats the wrapped pointer as the widget itself. WindowOnHandle overrides this because its
    /// stored pointer is a window handle instead.
    /// </summary>
    internal virtual unsafe QWidget* GetWnd()
    {
      return (QWidget*)UnmanagedObject.ToPointer();
    }

    /// <summary>
    /// Posts a close request to the window.
    /// </summary>
    public unsafe void Close()
    {
      // Posted, not sent, so this returns before WM_CLOSE is handled and the window may still be
      // open afterwards.
      NativeMethods.PostMessageW(NativeMethods.GetWindowHandle(GetWnd()), WM_CLOSE, 0ul, 0L);
    }

    private unsafe System.Windows.Vector GetDeviceIndependentScale()
    {
      QWidget* wnd = GetWnd();
      if (wnd != null)
        return GetDeviceIndependentScale(new IntPtr(NativeMethods.GetWindowHandle(wnd)));

      // With no widget the scale falls back to 1:1, so the conversions below leave values
      // unchanged.
      return new System.Windows.Vector(1d, 1d);
    }

    /// <summary>
    /// Gets the scale between device pixels and device independent units for a window.
    /// </summary>
    /// <param name="hWnd">Window handle</param>
    /// <returns>Horizontal and vertical scale factors</returns>
    public static unsafe System.Windows.Vector GetDeviceIndependentScale(IntPtr hWnd)
    {
      System.Windows.Vector scale = new System.Windows.Vector(1d, 1d);
      HWND__* window = (HWND__*)hWnd.ToPointer();
      if (window != null)
      {
        HDC__* dc = NativeMethods.GetWindowDC(window);
        if (dc != null)
        {
          // 96 DPI is the Windows baseline for one device independent unit per pixel. For example,
          // 144 DPI gives a scale of 1.5.
          scale.X = NativeMethods.GetDeviceCaps(dc, LOGPIXELSX) / 96d;
          scale.Y = NativeMethods.GetDeviceCaps(dc, LOGPIXELSY) / 96d;
          // Each DC from GetWindowDC must be released on the same window, or the DC stays
          // allocated.
          NativeMethods.ReleaseDC(window, dc);
        }
      }
      return scale;
    }

    /// <summary>
    /// Gets the native handle of the window.
    /// </summary>
    public virtual unsafe IntPtr Handle
    {
      get { return new IntPtr(NativeMethods.GetWindowHandle(GetWnd())); }
    }

    /// <summary>
    /// Gets or sets the window location in device independent units.
    /// </summary>
    public System.Drawing.Point DeviceIndependentLocation
    {
      get
      {
        System.Drawing.Point location = new System.Drawing.Point(0, 0);
        System.Windows.Vector scale = GetDeviceIndependentScale();
        // Converts pixels to device independent units and truncates. For example, 301 px at scale
        // 1.5 gives 200, not 201.
        location.X = (int)(Location.X / scale.X);
        location.Y = (int)(Location.Y / scale.Y);
        return location;
      }
      set
      {
        System.Windows.Vector scale = GetDeviceIndependentScale();
        // Converts device independent units to pixels and truncates. For example, 101 at scale
        // 1.25 gives 126, so a get/set round trip can drift by a pixel.
        Location = new System.Drawing.Point((int)(scale.X * value.X), (int)(scale.Y * value.Y));
      }
    }

    /// <summary>
    /// Gets or sets the window size in device independent units.
    /// </summary>
    public System.Drawing.Size DeviceIndependentSize
    {
      get
      {
        System.Drawing.Size size = new System.Drawing.Size(0, 0);
        System.Windows.Vector scale = GetDeviceIndependentScale();
        // Same truncation as the location. For example, a width of 1000 px at scale 1.5 reads back
        // as 666.
        size.Width = (int)(Size.Width / scale.X);
        size.Height = (int)(Size.Height / scale.Y);
        return size;
      }
      set
      {
        System.Windows.Vector scale = GetDeviceIndependentScale();
        Size = new System.Drawing.Size((int)(scale.X * value.Width), (int)(scale.Y * value.Height));
      }
    }

    /// <summary>
    /// Gets or sets the window icon.
    /// </summary>
    public System.Drawing.Icon Icon
    {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Gets a boolean indicating whether the window is visible.
    /// </summary>
    public unsafe bool Visible
    {
      get { return NativeMethods.IsWidgetVisible(GetWnd()); }
    }

    /// <summary>
    /// Gets or sets the window state.
    /// </summary>
    public unsafe System.Windows.Forms.FormWindowState WindowState
    {
      get
      {
        QWidget* wnd = GetWnd();
        // Minimized is tested first, so a widget reporting both minimized and maximized reads as
        // Minimized.
        if (NativeMethods.IsWidgetMinimized(wnd))
          return System.Windows.Forms.FormWindowState.Minimized;

        return NativeMethods.IsWidgetMaximized(wnd)
          ? System.Windows.Forms.FormWindowState.Maximized
          : System.Windows.Forms.FormWindowState.Normal;
      }
      set
      {
        QWidget* wnd = GetWnd();
        switch (value)
        {
          case System.Windows.Forms.FormWindowState.Minimized:
            NativeMethods.ShowWidgetMinimized(wnd);
            break;
          case System.Windows.Forms.FormWindowState.Maximized:
            NativeMethods.ShowWidgetMaximized(wnd);
            break;
          // Any value other than Minimized or Maximized, including out-of-range casts, shows the
          // window normally.
          default:
            NativeMethods.ShowWidgetNormal(wnd);
            break;
        }
      }
    }

    protected override void DeleteUnmanagedObject()
    {
      // Disposing the wrapper posts a close request to the native window rather than deleting it
      // directly.
      Close();
    }
  }

  internal class NonFinalizableWindow : Window
  {
    protected unsafe NonFinalizableWindow(HWND__* hWnd)
      : base(hWnd, true)
    {
      // No finalizer runs for this wrapper, so garbage collection alone does not close the window
      // it refers to.
      GC.SuppressFinalize(this);
    }

    public unsafe NonFinalizableWindow(QWidget* pWnd)
      : base(pWnd, true)
    {
      GC.SuppressFinalize(this);
    }
  }

  internal class WindowOnHandle : NonFinalizableWindow
  {
    public unsafe WindowOnHandle(HWND__* hWnd)
      : base(hWnd)
    {
    }

    internal sealed override unsafe QWidget* GetWnd()
    {
      // Looks the widget up from the stored handle on every call instead of caching it.
      return NativeMethods.FindWidget(UnmanagedObject.ToPointer());
    }
  }
}
