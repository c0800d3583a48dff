using TALLENEX.Shared.Controls;
using TALLENEX.Shared.Controls.BaseControls;
using TALLENEX.Shared.StruCad;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Printing;

using Teigha.Core;
using Teigha.TG;
using Teigha.TD;
using System.IO;


namespace TALLENEX.Applications.DrawingViewer.Controls
{
    public class DrawingViewerControl : BaseControl
    {
        #region enum MouseToolMode
        public enum MouseToolMode
        {
            Pan,
            Zoom
        }
        /// <summary>
        /// Values are +1 for in, -1 for out and 0 for extents.
        /// </summary>
        public enum ZoomType
        {
            ZoomIn = 1,
            ZoomOut = -1,
            ZoomExtents = 0
        }
        #endregion

        #region Variables

        private DrawingViewerControl.MouseToolMode _mouseMode;
        private PrinterSettings _printerSettings;
        private Color _backgroundColor = Color.White;
        private bool _printColor = Properties.Settings.Default.PrintColour;
        private bool _showColors = Properties.Settings.Default.ShowColours;

        // properties in AutoCAD
        private List<DrawingView> _viewers = new List<DrawingView>();
        private DrawingView _viewer = null;
        private OdDbDatabase _tdDatabase = null;
        private OdDgDatabase _tgDatabase = null;
        private System.ComponentModel.IContainer components = null;

        // The engine's services, started once for all controls by the first drawing loaded.
        private static ExSystemServices _systemServices;
        private static ExHostAppServices _dwgHostApp;
        private static OdExDgnHostAppServices _dgnHostApp;
        #endregion

        #region Form Code

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DrawingViewerControl()
            : base()
        {
            this.InitializeComponent();
            if (!DesignMode)
            {
            }
        }

        #endregion

        #region Browsable Properties

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                // Before a drawing is loaded the colour is only stored. CreateViews applies it to
                // the new viewer.
                if (_viewer != null)
                {
                    _viewer.BackgroundColour = _backgroundColor;
                    foreach (DrawingView v in _viewers)
                    {
                        v.BackgroundColour = _backgroundColor;
                    }
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DrawingViewerControl.MouseToolMode MouseMode
        {
            get { return _mouseMode; }
            set
            {
                _mouseMode = value;
                if (_viewer != null)
                {
                    _viewer.MouseMode = _mouseMode;
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool PrintColor
        {
            get { return _printColor; }
            set { _printColor = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowColors
        {
            get { return _showColors; }
            set
            {
                _showColors = value;
                if (_viewer != null)
                {
                    _viewer.ShowColours = _showColors;
                    foreach (DrawingView v in _viewers)
                    {
                        v.ShowColours = _showColors;
                    }
                }
            }
        }

        #endregion

        #region Methods

        public void LoadDrawing(string fileName)
        {
            DeleteViews();
            // A ".dwg" extension in any case selects DWG; every other file is treated as DGN.
            bool DWGFile = string.Equals(Path.GetExtension(fileName), ".dwg", StringComparison.OrdinalIgnoreCase);
            // Create a View with a DWG or DGN Database object Id
            CreateViews(DWGFile, fileName);
        }

        
        /// <summary>
        /// This method creates and sets up DrawingView control in user control window.
        /// </summary>
        /// <param name="DWG">True for a DWG file, false for DGN.</param>
        /// <param name="fName">Name of the drawing file.</param>
        private void CreateViews(bool DWG, string fName)
        {
            // open the drawing through the engine's host services
            StartServices();
            _tdDatabase = DWG ? _dwgHostApp.readFile(fName) : null;
            _tgDatabase = DWG ? null : _dgnHostApp.readFile(fName);

            // add the view control
            _viewer = new DrawingView();
            // The choices are set before ResetDevice so the new device gets this background and its
            // palette.
            _viewer.BackgroundColour = _backgroundColor;
            _viewer.ShowColours = _showColors;
            _viewer.MouseMode = _mouseMode;
            _viewer.TDDatabase = _tdDatabase;
            _viewer.TGDatabase = _tgDatabase;
            if (!DWG)
            {
                _viewer.TGVectorisedModelId = _tgDatabase.getActiveModelId();
                _viewer.TGVectorisedViewId = FirstViewId(_tgDatabase);
            }
            _viewer.ResetDevice(DWG);
            _viewers.Add(_viewer);
            // DeleteViews has just cleared the list, so the first entry is the viewer created
            // here.
            _viewer = _viewers.First();
            _viewer.Dock = DockStyle.Fill;
            _viewer.Margin = new Padding(1);
            Controls.Add(_viewer);
            _viewer.Focus();
            _viewer.FitView();
        }

        private void DeleteViews()
        {
            // Each device is released before its view is dropped from the list and the controls.
            foreach (DrawingView v in _viewers)
            {
                v.DeleteContext();
            }
            _viewers.Clear();
            Controls.Clear();
            _viewer = null;
        }

        /// <summary>
        /// Starts the engine once: system services, graphics, the DGN module and the host
        /// services that read DWG and DGN files.
        /// </summary>
        private static void StartServices()
        {
            if (_systemServices == null)
            {
                _systemServices = new ExSystemServices();
                TD_Db.odInitialize(_systemServices);
                Globals.odgsInitialize();
                Globals.odrxDynamicLinker().loadModule("TG_Db", false);
                _dwgHostApp = new ExHostAppServices();
                _dgnHostApp = new OdExDgnHostAppServices();
            }
        }

        /// <summary>
        /// Id of the first view in the active view group of a DGN database.
        /// </summary>
        private static OdDgElementId FirstViewId(OdDgDatabase database)
        {
            using (OdDgViewGroup viewGroup = (OdDgViewGroup)database.getActiveViewGroupId().safeOpenObject())
            using (OdDgElementIterator iterator = viewGroup.createIterator())
            {
                iterator.start();
                return iterator.item();
            }
        }

        public void Zoom(ZoomType zoomType)
        {
            if (_viewer != null)
            {
                switch (zoomType)
                {
                    case ZoomType.ZoomExtents:
                        _viewer.FitView();
                        break;
                    case ZoomType.ZoomIn:
                        _viewer.Zoom(DrawingView.ZoomFactor);
                        break;
                    case ZoomType.ZoomOut:
                        // Zooming out uses the reciprocal, 1 / 1.5 ≈ 0.667, so one step in and one
                        // step out give back the original scale.
                        _viewer.Zoom(1 / DrawingView.ZoomFactor);
                        break;
                }
            }
        }

        public void Print(string fileName)
        {
            if (_viewer != null)
            {
                PrintDrawing(true, fileName);
            }
        }

        public void QuickPrint(string fileName)
        {
            if (_viewer != null)
            {
                PrintDrawing(false, fileName);
            }
        }

        /// <summary>
        /// Prints the drawing on one page, in colour when PrintColor is set. The dialog, when
        /// shown, chooses the printer, and its choice is kept for the next print. A file name
        /// sends the page to that file rather than to the printer.
        /// </summary>
        private void PrintDrawing(bool showDialog, string fileName)
        {
            if (_printerSettings == null)
            {
                _printerSettings = new PrinterSettings();
            }
            _printerSettings.PrintToFile = !string.IsNullOrEmpty(fileName);
            if (_printerSettings.PrintToFile)
            {
                _printerSettings.PrintFileName = fileName;
            }
            using (PrintDocument document = new PrintDocument())
            {
                document.PrinterSettings = _printerSettings;
                document.DefaultPageSettings.Color = _printColor;
                document.PrintPage += (sender, e) => _viewer.PrintPage(e.Graphics, e.MarginBounds, _printColor);
                if (showDialog)
                {
                    using (PrintDialog dialog = new PrintDialog())
                    {
                        dialog.Document = document;
                        if (dialog.ShowDialog(this) != DialogResult.OK)
                        {
                            return;
                        }
                        // The dialog writes its own "print to file" box into the settings on OK: the
                        // caller's file is kept, printed without the status controller the dialog
                        // puts in, which under Mono asks for another file name.
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            _printerSettings.PrintToFile = true;
                            document.PrintController = new StandardPrintController();
                        }
                    }
                }
                document.Print();
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Determines whether managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Control Designer Generated Code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }

        #endregion
    }
}
