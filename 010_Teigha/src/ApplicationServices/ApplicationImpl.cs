/*
 * Static user-interface helpers on the application class: modal and modeless WinForms dialogs,
 * HTML-window overloads, help and menu entry points, and conversions of points and sizes between
 * the System.Drawing and WPF types. Every dialog overload resolves its owner the same way. It uses
 * the caller's window when one is given, and otherwise wraps the handle that Module1.glw returns
 * for GetMainFrame() in a Win32WindowImpl. The Uri window overloads forward to one-argument
 * overloads on the base class. The conversion helpers are pure functions with no shared state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace Teigha.ApplicationServices
{
    /// <summary>
    /// Represents the application manages the application-level 
    /// settings and control user interface elements.
    /// </summary>
    public abstract partial class Application: Teigha.ApplicationServices.Core.Application
    {
        /// <summary>
        /// Shows formToShow modally and blocks until it closes, returning the DialogResult that
        /// ShowDialog reports. With a null owner the dialog is parented to the main frame, so it
        /// stays above that window while open.
        /// </summary>
        static unsafe public DialogResult ShowModalDialog(IWin32Window owner, Form formToShow, [MarshalAs(UnmanagedType.U1)] bool persistSizeAndPosition)
        {
            IWin32Window hWndIWin32Window = owner;
            if (null == owner)
            {
                // A fresh Win32WindowImpl wrapper is built on each call, and nothing is cached
                // between dialogs.
                HWND__* acadWnd = Module1.glw(GetMainFrame());
                hWndIWin32Window = new Teigha.Windows.Win32WindowImpl(acadWnd);
            }
            
            return formToShow.ShowDialog(hWndIWin32Window);
        }

        /// <summary>
        /// Uses the same owner resolution as the three-argument overload, and passes a non-null
        /// owner through unchanged.
        /// </summary>
        static unsafe public DialogResult ShowModalDialog(IWin32Window owner, Form formToShow)
        {
            IWin32Window hWndIWin32Window = owner;
            if (null == owner)
            {
                HWND__* acadWnd = Module1.glw(GetMainFrame());
                hWndIWin32Window = new Teigha.Windows.Win32WindowImpl(acadWnd);
            }

            return formToShow.ShowDialog(hWndIWin32Window);
        }

        /// <summary>
        /// The local owner starts as null, so this overload always parents the dialog to the main
        /// frame window.
        /// </summary>
        static unsafe public DialogResult ShowModalDialog(Form formToShow)
        {
            IWin32Window hWndIWin32Window = null;
            if (null == hWndIWin32Window)
            {
                HWND__* acadWnd = Module1.glw(GetMainFrame());
                hWndIWin32Window = new Teigha.Windows.Win32WindowImpl(acadWnd);
            }

            return formToShow.ShowDialog(hWndIWin32Window);
        }

        /// <summary>
        /// Shows formToShow without blocking and returns at once, before the user interacts with
        /// it. Any result must therefore be read from the form's own events rather than from this
        /// call.
        /// </summary>
        static unsafe public void ShowModelessDialog(IWin32Window owner, Form formToShow, [MarshalAs(UnmanagedType.U1)] bool persistSizeAndPosition)
        {
            IWin32Window hWndIWin32Window = owner;
            if (null == owner)
            {
                HWND__* acadWnd = Module1.glw(GetMainFrame());
                hWndIWin32Window = new Teigha.Windows.Win32WindowImpl(acadWnd);
            }
            
            formToShow.Show(hWndIWin32Window);
        }

        static unsafe public void ShowModelessDialog(IWin32Window owner, Form formToShow)
        {
            IWin32Window hWndIWin32Window = owner;
            if (null == owner)
            {
                HWND__* acadWnd = Module1.glw(GetMainFrame());
                hWndIWin32Window = new Teigha.Windows.Win32WindowImpl(acadWnd);
            }
            
            formToShow.Show(hWndIWin32Window);
        }

        /// <summary>
        /// Modeless counterpart of ShowModalDialog(Form), whose owner is always the main frame
        /// window.
        /// </summary>
        static unsafe public void ShowModelessDialog(Form formToShow)
        {
            IWin32Window hWndIWin32Window = null;
            if (null == hWndIWin32Window)
            {
                HWND__* acadWnd = Module1.glw(GetMainFrame());
                hWndIWin32Window = new Teigha.Windows.Win32WindowImpl(acadWnd);
            }
            
            formToShow.Show(hWndIWin32Window);
        }

        static public void InvokeContextHelp(nint window, Int32 contextId, String helpPrefix, HelpEventArgs hlpevent)
        {
        }

        static public void InvokeContextHelp(nint window, Int32 contextId, String helpPrefix)
        {
        }

        static public void InvokeContextHelp(nint window, Int32 contextId)
        {
        }

        static public void InvokeHelp(String fileName, String topic)
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool InvokeHelpForExternal(String functionName)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool ShowModalWindow(nint owner, Uri htmlPage, [MarshalAs(UnmanagedType.U1)] bool persistSizeAndPosition)
        {
            // Forwards to the one-argument Uri overload with just htmlPage.
            return ShowModalWindow(htmlPage);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool ShowModalWindow(nint owner, Uri htmlPage)
        {
            return ShowModalWindow(htmlPage);
        }

        static public void ShowModelessWindow(nint owner, Uri htmlPage, [MarshalAs(UnmanagedType.U1)] bool persistSizeAndPosition)
        {
            // Forwards to the one-argument modeless Uri overload with just htmlPage.
            ShowModelessWindow(htmlPage);
        }

        static public void ShowModelessWindow(nint owner, Uri htmlPage)
        {
            ShowModelessWindow(htmlPage);
        }

        static public void AddDefaultContextMenuExtension(Teigha.Windows.ContextMenuExtension menuExtension)
        {
        }

        static public void RemoveDefaultContextMenuExtension(Teigha.Windows.ContextMenuExtension menuExtension)
        {
        }

        static public System.Windows.Point ToSystemWindowsPoint(System.Drawing.Point point)
        {
            // Widens each int coordinate to a double, which is exact: (3, -4) becomes (3.0, -4.0).
            System.Windows.Point res = new System.Windows.Point(point.X, point.Y);
            return res;
        }

        static public System.Drawing.Point ToSystemDrawingPoint(System.Windows.Point point)
        {
            // Casting each double coordinate to int drops the fraction toward zero, so (2.7, -1.5)
            // becomes (2, -1). A round trip through ToSystemWindowsPoint therefore does not
            // restore fractional values.
            System.Drawing.Point res = new System.Drawing.Point((int)point.X, (int)point.Y);
            return res;
        }

        static public System.Windows.Size ToSystemWindowsSize(System.Drawing.Size size)
        {
            // Exact conversion, with both dimensions carried over unchanged as doubles.
            System.Windows.Size res = new System.Windows.Size(size.Width, size.Height);
            return res;
        }

        static public System.Drawing.Size ToSystemDrawingSize(System.Windows.Size size)
        {
            // Same truncation as ToSystemDrawingPoint: a size of 10.9 by 5.2 becomes 10 by 5.
            System.Drawing.Size res = new System.Drawing.Size((int)size.Width, (int)size.Height);
            return res;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool IsConnectEnabled()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool LoadMainMenu(String fileName)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool LoadPartialMenu(String fileName)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool UnloadPartialMenu(String fileName)
        {
            return true;
        }
    }
}
