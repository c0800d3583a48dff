/*
 * Hosts a native drawing viewer inside a WinForms control, using a wrapper DLL whose exported
 * functions are bound to static delegates once per process. The static constructor loads the DLL
 * that matches the process bitness, resolves every export and initialises the viewer resources for
 * the UI language. Each instance then creates its own native viewer inside its window handle and
 * tracks it by an integer ID. Public methods forward to the native viewer only while that ID is
 * valid. Property values are cached in fields and copied to or from the native side by
 * SynchroniseProperties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using TALLENEX.Shared.Imports;
using TALLENEX.Shared.Controls.BaseControls;
using TALLENEX.Shared.StruCad;
using System.Windows.Forms;
using System.Threading;


namespace TALLENEX.Applications.DrawingViewer.Controls
{
    public class DrawingViewerControlOld : BaseControl
    {
        #region Private enums, constants and struct
        /// <summary>
        /// Sentinel for "no native viewer"; every forwarding method checks against it, so an
        /// instance with no viewer silently does nothing.
        /// </summary>
        const int InvalidViewerID = -1;

        private const int WM_DWGVIEW_CONFIGCHANGED = 32769;
        #endregion
		
		#region Private Static methods
        /// <summary>
        /// Stays null when the DLL file is absent, which leaves every instance without a viewer.
        /// </summary>
        private static UnmanagedLibrary mDwgViewerWrapDll;
        delegate Int32 InitDwgViewerResDelegate([MarshalAs(UnmanagedType.LPStr)] string langCode);
		private static InitDwgViewerResDelegate InitDwgViewerRes;
        private static CreateDwgViewerDelegate CreateDwgViewer;
        private static DeleteDwgViewerDelegate DeleteDwgViewer;
        private static LoadDwgFileDelegate LoadDwgFile;
        private static ZoomDwgViewerDelegate ZoomDwgViewer;
        private static MoveDwgViewerDelegate MoveDwgViewer;
        private static GetDwgViewerHandleDelegate GetDwgViewerHandle;
        private static GetDwgViewerPropsDelegate GetDwgViewerProps;
        private static SetDwgViewerPropsDelegate SetDwgViewerProps;
        private static ChooseDwgViewerBackgroundDelegate ChooseDwgViewerBackground;
        private static ChooseDwgViewerSpfFontDelegate ChooseDwgViewerSpfFont;
        private static PrintDwgFileDelegate PrintDwgFile;
        #endregion
		#region Private fields
        /// <summary>
        /// Stays at the sentinel until the constructor gets an ID from CreateDwgViewer, and is
        /// reset to it again in Dispose.
        /// </summary>
        private int mViewerID = InvalidViewerID;
        private Color mBackgroundColor;
        private MouseToolMode mMouseMode;
        private bool mPrintColor;
        private bool mStickFont;
        private string mFontName;
        private bool mShowColors;
        #endregion
		#region Static constructor
        /// <summary>
        /// Runs once before first use of the type; any exception is shown in a message box rather
        /// than rethrown, so the type still loads and instances fall back to having no viewer.
        /// </summary>
        static DrawingViewerControlOld()
        {
            string langCode = "ENG";
            // Maps the UI culture's three-letter code to the wrapper's language code, e.g. "fra"
            // gives "FRA"; any unlisted culture such as "deu" keeps the default "ENG".
            switch (Thread.CurrentThread.CurrentUICulture.ThreeLetterISOLanguageName.ToLower())
            {
                case "eng": langCode = "ENG"; break;
                case "zho": langCode = "CHI"; break;
                case "nld": langCode = "DUT"; break;
                case "ell": langCode = "EL"; break;
                case "spa": langCode = "ES"; break;
                case "fra": langCode = "FRA"; break;
                case "ita": langCode = "IT"; break;
                case "rus": langCode = "RUS"; break;
            }
            try
            {
                string dllName = null;
                // IntPtr.Size is 8 in a 64-bit process, so the DLL picked has to match the process
                // bitness.
                if (IntPtr.Size == 8)
                {
                    dllName = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "DwgViewerWrap64.dll");
                }
                else
                {
                    dllName = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "DwgViewerWrap.dll");
                }
                // Loading only when the file exists lets a missing DLL leave the library null
                // without throwing.
                if (File.Exists(dllName))
                {
                    mDwgViewerWrapDll = new UnmanagedLibrary(dllName);
                }
				if (mDwgViewerWrapDll != null)
				{
					InitDwgViewerRes = mDwgViewerWrapDll.GetUnmanagedFunction<InitDwgViewerResDelegate>("InitDwgViewerRes");
					CreateDwgViewer = mDwgViewerWrapDll.GetUnmanagedFunction<CreateDwgViewerDelegate>("CreateDwgViewer");
					DeleteDwgViewer = mDwgViewerWrapDll.GetUnmanagedFunction<DeleteDwgViewerDelegate>("DeleteDwgViewer");
					LoadDwgFile = mDwgViewerWrapDll.GetUnmanagedFunction<LoadDwgFileDelegate>("LoadDwgFile");
					ZoomDwgViewer = mDwgViewerWrapDll.GetUnmanagedFunction<ZoomDwgViewerDelegate>("ZoomDwgViewer");
					MoveDwgViewer = mDwgViewerWrapDll.GetUnmanagedFunction<MoveDwgViewerDelegate>("MoveDwgViewer");
					GetDwgViewerHandle = mDwgViewerWrapDll.GetUnmanagedFunction<GetDwgViewerHandleDelegate>("GetDwgViewerHandle");
					GetDwgViewerProps = mDwgViewerWrapDll.GetUnmanagedFunction<GetDwgViewerPropsDelegate>("GetDwgViewerProps");
					SetDwgViewerProps = mDwgViewerWrapDll.GetUnmanagedFunction<SetDwgViewerPropsDelegate>("SetDwgViewerProps");
					ChooseDwgViewerBackground = mDwgViewerWrapDll.GetUnmanagedFunction<ChooseDwgViewerBackgroundDelegate>("ChooseDwgViewerBackground");
					ChooseDwgViewerSpfFont = mDwgViewerWrapDll.GetUnmanagedFunction<ChooseDwgViewerSpfFontDelegate>("ChooseDwgViewerSpfFont");
					PrintDwgFile = mDwgViewerWrapDll.GetUnmanagedFunction<PrintDwgFileDelegate>("PrintDwgFile");
					// Called only after all exports are bound, with the language code chosen
					// above.
					InitDwgViewerRes(langCode);
				}

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), StruCadSystemStrings.StruCadErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
		#endregion
        #region Delegates
		// NB note the calling convention here as this will break if for example C++ has declared the functions __cdecl... !!!
		[return: MarshalAs(UnmanagedType.I4)]
		delegate Int32 CreateDwgViewerDelegate(IntPtr parentHandle, Int32 left, Int32 top, Int32 right, Int32 bottom);
        delegate void DeleteDwgViewerDelegate(int viewerID);
		[return: MarshalAs(UnmanagedType.I4)]
		delegate Int32 LoadDwgFileDelegate(Int32 viewerID, [MarshalAs(UnmanagedType.LPStr)] string fileName);
		[return: MarshalAs(UnmanagedType.I4)]
		delegate Int32 ZoomDwgViewerDelegate(Int32 viewerID, ZoomType zoomType);
		[return: MarshalAs(UnmanagedType.I4)]
		delegate Int32 MoveDwgViewerDelegate(Int32 viewerID, Int32 left, Int32 top, Int32 right, Int32 bottom);
        delegate IntPtr GetDwgViewerHandleDelegate(int viewerID);
        delegate void ChooseDwgViewerBackgroundDelegate(int viewerID);
        delegate void ChooseDwgViewerSpfFontDelegate(int viewerID);
        delegate void GetDwgViewerPropsDelegate(int viewerID,
            out MouseToolMode mouseMode, out int backgroundColor,
            out bool showColors, out bool printColor, out bool stickFont, 
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder fontName);
		/// <summary>
		/// showDialog selects between Print and QuickPrint; printerName is what the QuickPrint
		/// overload receives.
		/// </summary>
		delegate bool PrintDwgFileDelegate(int viewerID, bool showDialog, bool printColor,
            [MarshalAs(UnmanagedType.LPStr)] string printerName);
        delegate void SetDwgViewerPropsDelegate(int viewerID,
            MouseToolMode mouseMode, int backgroundColor,
            bool showColors, bool printColor, bool stickFont, 
            [MarshalAs(UnmanagedType.LPStr)] string fontName);
        #endregion
		#region Interop constructors
        /// <summary>
        /// Reading base.Handle creates the window first, so the native viewer can be parented to it
        /// and sized to the control's current client area.
        /// </summary>
        public DrawingViewerControlOld()
        {
			if (mDwgViewerWrapDll != null)
			{
				try
				{
					mViewerID = CreateDwgViewer(base.Handle, 0, 0, Width, Height);
					// Pulls the native viewer's initial settings into the cached fields, so the
					// getters report the native values rather than field defaults.
					SynchroniseProperties(true);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.ToString(), StruCadSystemStrings.StruCadErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
            InitializeComponent();
        }
		#endregion
		#region Public properties
        /// <summary>
        /// Each setter stores the value, then pushes all cached settings to the native viewer at
        /// once; without a viewer only the field changes.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BackgroundColor
        {
            get { return mBackgroundColor; }
            set
            {
                mBackgroundColor = value;
                SynchroniseProperties(false);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MouseToolMode MouseMode
        {
            get { return mMouseMode; }
            set
            {
                mMouseMode = value;
                SynchroniseProperties(false);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool PrintColor
        {
            get { return mPrintColor; }
            set
            {
                mPrintColor = value;
                SynchroniseProperties(false);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool StickFont
        {
            get { return mStickFont; }
            set
            {
                mStickFont = value;
                SynchroniseProperties(false);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FontName
        {
            get { return mFontName; }
            set
            {
                mFontName = value;
                SynchroniseProperties(false);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowColors
        {
            get { return mShowColors; }
            set
            {
                mShowColors = value;
                SynchroniseProperties(false);
            }
        }
        #endregion
		#region Events
		public event EventHandler ConfigChanged;
		#endregion
		#region Public methods
        /// <summary>
        /// Keeps the native viewer filling the control by resizing it to the new Width and Height
        /// after the base handling.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (mViewerID != InvalidViewerID)
                MoveDwgViewer(mViewerID, 0, 0, Width, Height);
        }
        public void LoadDrawing(string fileName)
        {
            if (mViewerID != InvalidViewerID) 
                LoadDwgFile(mViewerID, fileName);
        }
        /// <summary>
        /// Values are passed to the native side as plain ints, so they must match the wrapper's
        /// numbering.
        /// </summary>
        public enum MouseToolMode : int
        {
            Pan = 0,
            Zoom = 1
        }
        /// <summary>
        /// ZoomExtents is 0, while ZoomIn and ZoomOut are +1 and -1.
        /// </summary>
        public enum ZoomType : int
        {
            ZoomIn = 1,
            ZoomOut = -1,
            ZoomExtents = 0
        }
        public void Zoom(ZoomType zoomType)
        {
            if (mViewerID != InvalidViewerID)
                ZoomDwgViewer(mViewerID, zoomType);
        }
        /// <summary>
        /// Shows the print dialog and uses the cached PrintColor setting.
        /// </summary>
        public void Print()
        {
            if (mViewerID != InvalidViewerID)
                PrintDwgFile(mViewerID, true, mPrintColor, String.Empty);
        }
        /// <summary>
        /// Prints without a dialog, passing an empty printer name.
        /// </summary>
        public void QuickPrint()
        {
            if (mViewerID != InvalidViewerID)
                PrintDwgFile(mViewerID, false, mPrintColor, String.Empty);
        }
        public void QuickPrint(string printerName)
        {
            if (mViewerID != InvalidViewerID)
                PrintDwgFile(mViewerID, false, mPrintColor, printerName);
        }
        /// <summary>
        /// The native font chooser can change settings, so the cached fields are refreshed
        /// afterwards.
        /// </summary>
        public void ChooseSpfFont()
        {
            if (mViewerID != InvalidViewerID)
            {
                ChooseDwgViewerSpfFont(mViewerID);
                SynchroniseProperties(true);
            }
        }
		#endregion
		#region Private methods and enums
		/// <summary>
		/// Copies settings in one direction: true reads all of them from the native viewer into the
		/// fields, and false writes all the fields to it. It does nothing when there is no viewer.
		/// </summary>
		private void SynchroniseProperties(bool fromDwgViewer)
		{
			if (mViewerID != InvalidViewerID)
			{
				if (fromDwgViewer)
				{
					Int32 backgroundColor;
					// Preallocated buffer for the native side to write the font name into; its
					// capacity sets how long a name can be.
					StringBuilder fontName = new StringBuilder(512);
					// The out parameters write straight into the backing fields, so the cached
					// mouse mode, colour and flags are replaced in one call.
					GetDwgViewerProps(mViewerID, out mMouseMode, out backgroundColor, out mShowColors, out mPrintColor, out mStickFont, fontName);
					mFontName = fontName.ToString();
					// The native side works with Win32 colour integers, which are converted here;
					// for example FromWin32(255) gives red, because red sits in the low byte.
					mBackgroundColor = ColorTranslator.FromWin32(backgroundColor);
				}
				else
				{
					SetDwgViewerProps(mViewerID, mMouseMode, ColorTranslator.ToWin32(mBackgroundColor), mShowColors, mPrintColor, mStickFont, mFontName);
				}
			}
		}
        /// <summary>
        /// Refreshes the cache before raising ConfigChanged, so handlers see the updated property
        /// values.
        /// </summary>
        private void OnConfigChanged()
        {
            SynchroniseProperties(true);
            if (ConfigChanged != null) 
                ConfigChanged(this, new EventArgs());
        }
        /// <summary>
        /// The base handler runs first; this config-changed message then triggers a re-read of the
        /// settings and the event.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_DWGVIEW_CONFIGCHANGED) 
                OnConfigChanged();
        }
        protected override void OnPrint(System.Windows.Forms.PaintEventArgs e)
        {
            //"Do nothing" rather that raising OnPaint - this control does all of the drawing itself
        }
        /// <summary>
        /// The native viewer is deleted whether or not disposing is true, and resetting the ID
        /// stops a second Dispose from deleting it again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (mViewerID != InvalidViewerID)
            {
                DeleteDwgViewer(mViewerID);
                mViewerID = InvalidViewerID;
            }

            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components = null;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
		#endregion
    }
}
