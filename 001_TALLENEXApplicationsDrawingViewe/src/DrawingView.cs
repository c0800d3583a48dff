using System;
using System.Linq;
using System.Windows.Forms;

using Teigha.Core;
using Teigha.TG;
using Teigha.TD;
using System.Drawing;

namespace TALLENEX.Applications.DrawingViewer.Controls
{
    public class DrawingView : UserControl
    {
        #region Constants

        internal const double ZoomFactor = 1.5;                              // proposed factor of multiplication or division of zoom area
        private const double InchToMillimeters = 25.4;
        private const double scaleFactor = 2.0;
        #endregion

        #region Variables

        // AutoCAD members
        private uint[] _currentPalette;
        private OdGsDevice _gsDevice;
        private OdDgElementId _tgVectorisedViewId;
        private OdDgElementId _tgVectorisedModelId;
        private OdDbDatabase _tdDatabase;
        private OdDgDatabase _tgDatabase;
        private OdDbDatabase _database;
        private uint[] _monoPalette = new uint[256];

        // Private members
        private bool _isDWG;
        private bool _leftMouseButtonDown = false;
        private Point _lastMousePosition = new Point();
        private Color _backgroundColor = Properties.Settings.Default.BackgroundColour;
        private DrawingViewerControl.MouseToolMode _mouseMode;
        private bool _printColor = Properties.Settings.Default.PrintColour;
        private bool _showColors = Properties.Settings.Default.ShowColours;
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Form Code

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DrawingView()
        {
            InitializeComponent();
            _monoPalette[0] = ConvertDotNetColourToAutoCAD(Color.White);
            // Mouse moves are handled through the event rather than an override.
            MouseMove += OnMouseMove;
        }

        #endregion

        #region Properties

        public OdDbDatabase DataBase
        {
            get { return _tdDatabase; }
        }

        public bool IsDWG
        {
            get { return _isDWG; }
        }

        /// <summary>
        /// DGN vectorised view ID.
        /// </summary>
        public OdDgElementId TGVectorisedViewId
        {
            get { return _tgVectorisedViewId; }
            set { _tgVectorisedViewId = value; }
        }

        /// <summary>
        /// DGN vectorised model ID.
        /// </summary>
        public OdDgElementId TGVectorisedModelId
        {
            get { return _tgVectorisedModelId; }
            set { _tgVectorisedModelId = value; }
        }

        /// <summary>
        /// DWG database.
        /// </summary>
        public OdDbDatabase TDDatabase
        {
            get { return _tdDatabase; }
            set { _tdDatabase = value; }
        }

        /// <summary>
        /// DGN database.
        /// </summary>
        public OdDgDatabase TGDatabase
        {
            get { return _tgDatabase; }
            set { _tgDatabase = value; }
        }

        /// <summary>
        /// Property indicates if the drawing is shown in colors.
        /// </summary>
        public bool ShowColours
        {
            get { return _showColors; }
            set
            {
                _showColors = value;
                // The device is rebuilt when a drawing is set.
                if (_tdDatabase != null || _tgDatabase != null)
                {
                    ResetDevice(_isDWG);
                }
            }
        }

        /// <summary>
        /// Property defines background color of drawing.
        /// </summary>
        public Color BackgroundColour
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                ResetDevice(_isDWG);
            }
        }

        public DrawingViewerControl.MouseToolMode MouseMode
        {
            get { return _mouseMode; }
            set { _mouseMode = value; }
        }

        #endregion

        /// <summary>
        /// Converts .NET Color to AutoCAD RGB integer color.
        /// </summary>
        /// <param name="colour">Original .NET Color structure.</param>
        /// <returns>Converted integer AutoCAD RGB color.</returns>
        private uint ConvertDotNetColourToAutoCAD(Color colour)
        {
            // Packs red into the low byte, green into bits 8-15 and blue into bits 16-23, the
            // reverse of ARGB order. Example: pure red (255,0,0) gives 0x0000FF.
            return (uint)(colour.R | colour.G << 8 | colour.B << 16);
        }

        /// <summary>
        /// Calculates light level of a color
        /// </summary>
        /// <param name="colour">Color to calculate</param>
        /// <returns>Calculate light level</returns>
        private double CalculateColourBrightness(Color colour)
        {
            // Luma weights of the three channels, giving a result from 0 (black) to 255 (white).
            return (0.2126 * colour.R) + (0.7152 * colour.G) + (0.0722 * colour.B);
        }

        /// <summary>
        /// Resets OdGsDevice object.
        /// </summary>
        /// <param name="DWG">True if you open DWG file, false for DGN.</param>
        public void ResetDevice(bool DWG)
        {
            _isDWG = DWG;

            // get client rectangle
            Rectangle rect = this.Bounds;

            // get OpenGl module
            OdGsModule module = null;
            try
            {
                module = (OdGsModule)Globals.odrxDynamicLinker().loadModule("WinOpenGL.txv", false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // On failure the method returns before any device is created, and the previous
                // _gsDevice stays in place.
                return;
            }

            // Get OpenGL device for redering, in place of the one made before
            DeleteContext();
            _gsDevice = module.createDevice();
            OdRxDictionary props = _gsDevice.properties();
            // A window handle is preferred. A device context is used only when the device exposes
            // no window-handle property.
            if (props.has("WindowHWND"))
            {
                props.putAt("WindowHWND", new OdRxVariantValue(this.Handle.ToInt32()));
            }
            else if (props.has("WindowHDC"))
            {
                props.putAt("WindowHDC", new OdRxVariantValue(this.CreateGraphics().GetHdc().ToInt32()));
            }

            SetViewColours(_showColors, _backgroundColor);

            // creating device based on TD or TG database
            if (_tdDatabase != null || _tgDatabase != null)
            {
                _gsDevice = SetupViews(_gsDevice);

                // set view border properties
                bool tileMode = _tdDatabase == null || _tdDatabase.getTILEMODE();
                // Paper space (TILEMODE off) passes model = false, which skips view 0 when drawing
                // borders.
                SetViewportBorderProperties(_gsDevice, !tileMode);

                    // zoom view to DWG database extents
                    OdGsView pView = _gsDevice.viewAt(0);
                    OdAbstractViewPE vpPE = OdAbstractViewPE.cast(pView);
                    vpPE.zoomExtents(pView);
                // onSize must reach the device before FitView, so extents are fitted to the
                // control's real size.
                OnResize(EventArgs.Empty);

                FitView();
            }
        }

        /// <summary>
        /// Links a device to the drawing's database and gives it the database's views.
        /// </summary>
        /// <param name="device">Device to set up.</param>
        /// <returns>The device holding the views.</returns>
        private OdGsDevice SetupViews(OdGsDevice device)
        {
            if (_tdDatabase != null)
            {
                // setup drawing context object and link it to TD database
                OdGiContextForDbDatabase dbContext = OdGiContextForDbDatabase.createObject();
                dbContext.enableGsModel(true);
                dbContext.setDatabase(_tdDatabase);
                device.setUserGiContext(dbContext);

                // creating 3D drawing environment (here could be some errors reported if something is wrong with DWG file)
                return TD_Db.setupActiveLayoutViews(device, dbContext);
            }
            // the DGN model is drawn as its vectorised view shows it
            OdGiContextForDgDatabase context = OdGiContextForDgDatabase.createObject(_tgDatabase, (OdDgView)_tgVectorisedViewId.safeOpenObject());
            device.setUserGiContext(context);
            return OdGsDeviceForDgModel.setupModelView(_tgVectorisedModelId, _tgVectorisedViewId, device, context);
        }

        /// <summary>
        /// Draws the drawing on a printed page: a device of the engine's GDI module draws the
        /// database's views into the page's device context, fitted to the bounds, on white.
        /// </summary>
        /// <param name="graphics">Graphics of the page.</param>
        /// <param name="bounds">Area of the page to draw in.</param>
        /// <param name="printColour">True to print in colour, false in black on white.</param>
        internal void PrintPage(Graphics graphics, Rectangle bounds, bool printColour)
        {
            OdGsModule module = (OdGsModule)Globals.odrxDynamicLinker().loadModule("WinGDI.txv", false);
            OdGsDevice device = module.createDevice();
            IntPtr hdc = graphics.GetHdc();
            try
            {
                device.properties().putAt("WindowHDC", new OdRxVariantValue(hdc.ToInt32()));
                device = SetupViews(device);
                // White paper takes the palette the view takes for a bright background.
                uint[] palette = printColour ? AllPalettes.getLightPalette() : _monoPalette;
                palette[0] = _monoPalette[0];
                device.setBackgroundColor(palette[0]);
                device.setLogicalPalette(palette, 256);
                device.onSize(new OdGsDCRect(bounds.Left, bounds.Right, bounds.Bottom, bounds.Top));
                OdAbstractViewPE.cast(device.viewAt(0)).zoomExtents(device.viewAt(0));
                device.update();
            }
            finally
            {
                device.Dispose();
                graphics.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// Sets the viewer background and font colours.
        /// </summary>
        /// <param name="showColours">True if colours are to be shown.</param>
        /// <param name="backgroundColour">Background colour.</param>
        private void SetViewColours(bool showColours, Color backgroundColour)
        {
            if (showColours)
            {
                // A background above mid-brightness gets the palette for light backgrounds so
                // entities stay visible. White scores 255 and gets it; black scores 0 and gets
                // the palette for dark backgrounds.
                if (CalculateColourBrightness(backgroundColour) > 127)
                {
                    _currentPalette = AllPalettes.getLightPalette();
                }
                else
                {
                    _currentPalette = AllPalettes.getDarkPalette();
                }

                // Palette entry 0 is the background, so it is overwritten with the chosen colour
                // and also passed to the device.
                _currentPalette[0] = ConvertDotNetColourToAutoCAD(backgroundColour);
                _gsDevice.setBackgroundColor(_currentPalette[0]);
                _gsDevice.setLogicalPalette(_currentPalette, 256);
            }
            else
            {
                // Only entry 0 of the mono palette is set, in the constructor, to white.
                _currentPalette = _monoPalette;
                _gsDevice.setBackgroundColor(_monoPalette[0]);
                _gsDevice.setLogicalPalette(_monoPalette, 256);
            }

            this.Invalidate();
        }

        /// <summary>
        /// Configures the viewport border properties of the device's views.
        /// </summary>
        /// <param name="pDevice">GsDevice object pointer.</param>
        /// <param name="model">If is true then model viewport configuration, otherwise paperspace.</param>
        public void SetViewportBorderProperties(OdGsDevice pDevice, bool model)
        {
            int nViews = pDevice.numViews();
            // Set colours for all not model views of the device
            if (nViews > 1)
            {
                // With model false, view 0 is excluded and only the views after it get a border.
                // Nothing is drawn when there is one view or none.
                for (int i = model ? 0 : 1; i < nViews; i++)
                {
                    OdGsView pView = pDevice.viewAt(i);
                    pView.setViewportBorderVisibility(true);

                    // Foreground colour (entry 7) of the palette in use
                    pView.setViewportBorderProperties(_currentPalette[7], 1);
                }
            }
        }

        public void DeleteContext()
        {
            if (_gsDevice != null)
            {
                _gsDevice.Dispose();
                _gsDevice = null;
            }
        }

        #region Overridden Methods

        /// <summary>
        /// Raises the ResizeEventArgs event. Resamples colour of all pixels in device.
        /// </summary>
        /// <param name="e">EventArgs object.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_gsDevice != null)
            {
                Rectangle rect = this.Bounds;
                // Bounds is in parent coordinates; the offset moves the rectangle to a client
                // origin of (0,0).
                rect.Offset(-this.Location.X, -this.Location.Y);
                // The argument order is left, right, bottom, top, and bottom is the larger value
                // in screen coordinates.
                _gsDevice.onSize(new OdGsDCRect(rect.Left, rect.Right, rect.Bottom, rect.Top));
            }

            this.Invalidate();
        }

        /// <summary>
        /// Paints the background of the control.
        /// </summary>
        /// <param name="e">PaintEventArgs object.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Occurs when the control is redrawn.
        /// </summary>
        /// <param name="e">PaintEventArgs object.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (_gsDevice != null)
            {
                _gsDevice.update();
            }
            else
                base.OnPaint(e);
        }

        /// <summary>
        /// Raises the MouseWheel event.
        /// </summary>
        /// <param name="e">MouseEventArgs object.</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (_gsDevice != null)
            {
                OdGsView view = _gsDevice.viewAt(0);

                var oldWorldPoint = new OdGePoint3d();
                var oldPixelArea = new OdGePoint2d();
                // Pixels per drawing unit before the zoom.
                view.getNumPixelsInUnitSquare(oldWorldPoint, oldPixelArea);

                double zoom;
                // Only the sign of Delta counts: each wheel event zooms by one step, whatever its
                // magnitude.
                zoom = (e.Delta > 0) ? ZoomFactor : 1 / ZoomFactor;
                view.zoom(zoom);

                var newWorldPoint = new OdGePoint3d();
                var newPixelArea = new OdGePoint2d();
                view.getNumPixelsInUnitSquare(newWorldPoint, newPixelArea);

                double xDelta;
                double yDelta;

                if (e.Delta > 0)
                {
                    // ZoomFactor 1.5 pushes a point d pixels from the centre out to 1.5d. Moving
                    // the view by 0.5d pixels, turned into drawing units with the new scale,
                    // brings it back under the cursor. Example: 100 px right lands at 150 px, so
                    // the dolly is 50 px.
                    xDelta = ((e.Location.X - (Width * 0.5)) * 0.5) / newPixelArea.x; // collpase the mouse point
                    // Screen Y grows downward but drawing Y grows upward, so the cursor offset
                    // from the centre is negated.
                    yDelta = ((-e.Location.Y + (Height * 0.5)) * 0.5) / newPixelArea.y; // collpase the mouse point
                }
                else
                {
                    // Zooming out by 1/1.5 pulls a point at d pixels in to d/1.5. The missing
                    // third of d is undone by dollying the other way. Example: 90 px becomes 60
                    // px, so the dolly is -30 px.
                    xDelta = ((e.Location.X - (Width * 0.5)) * -0.33333) / newPixelArea.x; // expand the mouse point
                    yDelta = ((-e.Location.Y + (Height * 0.5)) * -0.33333) / newPixelArea.y; // expand the mouse point

                }

                // Center the device around the mouse cursor.
                view.dolly(xDelta, yDelta, 0);

                Invalidate();
            }

            base.OnMouseWheel(e);
        }

        #endregion Overridden Methods

        internal void FitView()
        {
            if (_gsDevice != null)
            {
                var vpPE = OdAbstractViewPE.cast(_gsDevice.viewAt(0));
                vpPE.zoomExtents(_gsDevice.viewAt(0));
                Invalidate();
            }
        }

        internal void Zoom(double zoom)
        {
            if (_gsDevice != null)
            {
                var view = _gsDevice.viewAt(0);
                _gsDevice.viewAt(0).zoom(zoom);

                var worldPoint = new OdGePoint3d();
                var pixelArea = new OdGePoint2d();
                view.getNumPixelsInUnitSquare(worldPoint, pixelArea);

                double xDelta = (Cursor.Position.X - (Cursor.Position.X * zoom)) / pixelArea.x;
                double yDelta = (Cursor.Position.Y - (Cursor.Position.Y * zoom)) / pixelArea.y;

                view.dolly(-xDelta, yDelta, 0);

                Invalidate();
            }
        }

        /// <summary>
        /// Find active viewport id.
        /// </summary>
        /// <param name="database">Current active database.</param>
        /// <returns>Active viewport Object Id.</returns>
        public static OdDbObjectId active_viewport_id(OdDbDatabase database)
        {
            // In model space (TILEMODE on) the active viewport comes from the viewport table;
            // otherwise it comes from the active layout.
            if (database.getTILEMODE())
            {
                // in model space
                OdDbViewportTable vTable = (OdDbViewportTable)database.getViewportTableId().safeOpenObject();
                return vTable.getActiveViewportId();
            }

            using (OdDbBlockTableRecord activeBTRecordPtr = (OdDbBlockTableRecord)(database.getActiveLayoutBTRId().openObject(OpenMode.kForRead)))
            {
                OdDbLayout layoutPtr = (OdDbLayout)(activeBTRecordPtr.getLayoutId().openObject(OpenMode.kForRead));
                return layoutPtr.activeViewportId();
            }
        }

        #region Mouse Event Methods
        #region Overridden Method

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _leftMouseButtonDown = true;
                // Only the left button starts a pan, and the start point is recorded for the first
                // delta.
                _lastMousePosition = e.Location;
            }
            base.OnMouseDown(e);
        }

        #endregion

        #region Control Methods

        protected void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_leftMouseButtonDown)
            {
                if (_gsDevice != null)
                {
                    if (_mouseMode == DrawingViewerControl.MouseToolMode.Pan)
                    {
                        var view = _gsDevice.viewAt(0);
                        var worldPoint = new OdGePoint3d();
                        var pixelArea = new OdGePoint2d();
                        view.getNumPixelsInUnitSquare(worldPoint, pixelArea);
                        // A pixel drag is divided by pixels per drawing unit to get a dolly
                        // distance in drawing units. X is negated so the drawing follows the
                        // pointer, and Y is not, because screen Y is inverted.
                        var xDelta = (e.Location.X - _lastMousePosition.X) / pixelArea.x;
                        var yDelta = (e.Location.Y - _lastMousePosition.Y) / pixelArea.y;
                        view.dolly(-xDelta, yDelta, 0);
                    }
                    else if (_mouseMode == DrawingViewerControl.MouseToolMode.Zoom)
                    {
                        // Dragging up by the view's height zooms in by scaleFactor, down zooms out.
                        _gsDevice.viewAt(0).zoom(Math.Pow(scaleFactor, (_lastMousePosition.Y - e.Location.Y) / (double)Height));
                    }
                }
                // Updated in every mode, so switching to Pan mid-drag does not jump.
                _lastMousePosition = e.Location;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _leftMouseButtonDown = false;
            base.OnMouseUp(e);
        }
        #endregion Control Methods
        #endregion Mouse Event Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Control Component Code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DWGView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DWGView";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
