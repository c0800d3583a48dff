/*
 * Prints a rectangular area of a Teigha drawing to a Windows printer, to a file or into a print
 * preview. A Print call stores the render options in fields and opens the active layout.
 * paperSetup then picks a printer paper size that matches an entry of GOSTPapers, and a layout
 * helper built from the WinGDI.txv module goes into m_pPrinterDevice. The PrintDocument then
 * raises PrintPage, which reads the area from StampPrintDocument and the shared m_pPrinterDevice,
 * database, isVector and thickness fields, fits the area to the page margins and draws through the
 * device. MyPrintControllerWithStatusDialog records whether printing ended with Cancel, so Print
 * can tell a user cancel from a failure.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

using Teigha.Core;
using Teigha.TD;

using RecognizeLib;
using RecognizeCtrls;
using LibDWG.Impression;

using System.Windows.Forms;

using System.Collections.Generic;

using SAPR_Alpha;

namespace TeighaUtils
{
    public class Printing
    {
        /// <summary>
        /// A PrintDocument that carries the AreaInfo to print, so PrintPage can read the area back
        /// from its sender.
        /// </summary>
        private class StampPrintDocument : System.Drawing.Printing.PrintDocument
        {
            RecognizeLib.AreaInfo area;
            public RecognizeLib.AreaInfo Area
            {
                get { return area; }
            }
            public StampPrintDocument(RecognizeLib.AreaInfo _area)
                : base()
            {
                area = _area;
            }
        }

        /// <summary>
        /// Logical palette for monochrome output: the constructor fills entries 0 to 254 with
        /// opaque black and entry 255 with opaque white.
        /// </summary>
        UInt32[] GrayPalette = new UInt32[256];

        /// <summary>
        /// ParamName of the ArgumentException that paperSetup throws; the error handler in Print
        /// uses it to show only the message text instead of the full exception.
        /// </summary>
        public const string c_PageSizeNotFound = "PageSizeNotFound";

        /// <summary>
        /// Set by the public ViewControl overload of Print before each job. isVector chooses
        /// between a vector device that draws into the printer HDC and a bitmap device, and
        /// showPrint chooses the status-dialog controller.
        /// </summary>
        private bool isVector = true;
        private bool showPrint = true;

        const double kMmPerInch = 25.4; // Millimeters per inch
        /// <summary>
        /// Multiplying a value in hundredths of an inch, the unit of MarginBounds and PaperSize, by
        /// this factor gives millimetres.
        /// </summary>
        const double kMmPerHInch = 0.254; // 1/100 inch in millimeters

        /// <summary>
        /// Default printer name for every Print overload.
        /// </summary>
        public const string c_namePrinter = "Microsoft XPS Document Writer";

        /// <summary>
        /// Lineweight percentage passed to Print; when positive, PrintPage scales lineweights by
        /// thickness / 100, so 100 gives 1.0 and 50 gives 0.5.
        /// </summary>
        int thickness;

        /// <summary>
        /// Off-screen view reused by the file-based Print overload; it is created lazily and
        /// released by ClearPrintView.
        /// </summary>
        ViewControl printViewControl;

        public Printing()
        {
            for (int i = 0; i < 255; i++)
            {
                GrayPalette[i] = (UInt32)System.Drawing.Color.FromArgb(255, 0, 0, 0).ToArgb();
            }
            GrayPalette[255] = (UInt32)System.Drawing.Color.FromArgb(255, 255, 255, 255).ToArgb();
        }

        public void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// событие после формирования документа, для переопределения в наследниках
        /// </summary>
        /// <param name="prDoc"></param>
        public delegate void OnDocumentPrint(System.Drawing.Printing.PrintDocument prDoc);
        /// <summary>
        /// Invoked after the document and device are set up and just before the preview or the
        /// print, so a handler can still adjust the PrintDocument.
        /// </summary>
        public OnDocumentPrint onDocumentPrint;

        /// <summary>
        /// Layout helper built by the private Print and used by PrintPage; it is valid only between
        /// setup and the finally block that disposes it.
        /// </summary>
        OdGsLayoutHelper m_pPrinterDevice;
        /// <summary>
        /// Drawing being printed; it is set at the start of the private Print and read by
        /// PrintPage.
        /// </summary>
        OdDbDatabase database;
            
        /// <summary>
        /// Page handler. It points the first view at the centre of the stamp area, scales the area
        /// to fit the margin rectangle, and converts the result to device pixels using the printer
        /// DPI. It then draws either as vectors through the printer HDC or through BitmapTiles, and
        /// does nothing when no device has been set up.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs ev)
        {
            if (m_pPrinterDevice != null)
            {
                bool bPaperIsModelLayout = m_pPrinterDevice.isKindOf(OdGsModelLayoutHelper.desc());

                using (OdGsView pGsView = m_pPrinterDevice.viewAt(0))
                {
                    PrintDocument prDoc = (PrintDocument)sender;

                    double iDPI_X = ev.Graphics.DpiX;
                    double iDPI_Y = ev.Graphics.DpiY;

                    // Device pixels per millimetre; at 600 DPI this is 600 / 25.4 ≈ 23.62, so 10
                    // mm maps to about 236 pixels.
                    double dMultFactorToMMXX = iDPI_X / kMmPerInch;
                    double dMultFactorToMMYY = iDPI_Y / kMmPerInch;

                    // Page setup of the layout the helper was built for; it supplies centring,
                    // paper units, rotation and custom scale, and is disposed at the end of the
                    // handler.
                    OdDbLayout pPageSetup = (OdDbLayout)m_pPrinterDevice.layoutId().safeOpenObject();

                    bool bAlignedToWindow = true; // whether the desired scale should fit whole plot area into printing margines
                    bool bPlotCentered = pPageSetup.plotCentered();
                    // True for any paper units other than inches; only for inches is the box size
                    // multiplied by 25.4 further down.
                    bool bUnitsPx = (pPageSetup.plotPaperUnits() != OdDbPlotSettings.PlotPaperUnits.kInches);
                    bool bWithPlotStyles = pPageSetup.printLineweights() || pPageSetup.showPlotStyles();
                    bWithPlotStyles = false;
                    double dOuterOffsetL = 0;
                    double dOuterOffsetR = 0;
                    double dOuterOffsetT = 0;
                    double dOuterOffsetB = 0;
                    double dPaperX, dPaperY, dPaperW, dPaperH;
                    OdGePoint2d pSheetOffset;
                    OdDbPlotSettings.PlotRotation iPaperOrient;
                    // The plot origin read here is later replaced by the centring offset or by
                    // zero, and dPaperX and dPaperY are overwritten from the margins on the next
                    // lines.
                    pPageSetup.getPlotOrigin(out dPaperX, out dPaperY);
                    pSheetOffset = new OdGePoint2d(dPaperX, dPaperY);
                    iPaperOrient = pPageSetup.plotRotation();
                    // MarginBounds is in hundredths of an inch, and multiplying by 0.254 gives
                    // millimetres, so a Left of 50 becomes 12.7 mm.
                    dPaperX = ev.MarginBounds.Left * kMmPerHInch + dOuterOffsetL;
                    dPaperY = ev.MarginBounds.Top * kMmPerHInch + dOuterOffsetT;
                    dPaperW = ev.MarginBounds.Width * kMmPerHInch - dOuterOffsetL - dOuterOffsetR;
                    dPaperH = ev.MarginBounds.Height * kMmPerHInch - dOuterOffsetT - dOuterOffsetB;

                    OdAbstractViewPE pPE = OdAbstractViewPE.cast(pGsView);

                    if ((bWithPlotStyles && database.getTILEMODE()) || thickness>0)
                    {
                        double coeff = thickness>0 ? (double)thickness / 100 : 1.0;

                    //  Sets lineweight to device coordinate ratio
                        
                        OdGsView pVectPage = m_pPrinterDevice.viewAt(0);
                        // Device pixels per millimetre times 0.01 times the thickness factor; at
                        // 600 DPI and thickness 100 this is 23.62 × 0.01 ≈ 0.236.
                        pVectPage.setLineweightToDcScale((Math.Max(iDPI_X, iDPI_Y)) / kMmPerInch 
                            * 0.01 * coeff);
                    }

                    bool bPerspective = pPE.isPerspective(pGsView);
                    // Acquire direction
                    OdGeVector3d vDirection = pPE.direction(pGsView);
                    // Acquire up vector
                    OdGeVector3d vUpVector = pPE.upVector(pGsView);

                    pPE.eyeToWorld(pGsView);
                    pPE.worldToEye(pGsView);

                    // The sender is a StampPrintDocument because this handler is subscribed only
                    // in the private Print, on such a document.
                    AreaInfo pArea = (sender as StampPrintDocument).Area;
                    // The bounds are treated as inclusive, hence the +1: bounds 0 to 99 give a
                    // size of 100. The centre is the midpoint of the bounds.
                    double dBBoxH = (pArea.boundUpperY - pArea.boundLowerY) + 1;
                    double dBBoxW = (pArea.boundUpperX - pArea.boundLowerX) + 1;
                    OdGePoint3d ptCen = new OdGePoint3d((pArea.boundLowerX + pArea.boundUpperX) / 2.0,
                        (pArea.boundLowerY + pArea.boundUpperY) / 2.0, 0);
                    bool isReinit = vDirection.normal().Equals(OdGeVector3d.kZAxis);
                    {
                        OdGePoint3d ptTarg = ptCen;
                        double dViewWRatio = dBBoxW;
                        double dViewHRatio = dBBoxH;
                        // Projecting the centre onto the plane through itself along vDirection
                        // leaves the point unchanged. The camera is then placed at the centre
                        // offset by vDirection, looking at the centre, with the field set to the
                        // area's width and height and the current projection type kept.
                        ptCen = ptCen.orthoProject(new OdGePlane(ptTarg, vDirection));
                        pGsView.setView(ptCen + vDirection, ptCen, vUpVector,
                            dViewWRatio, dViewHRatio,
                            bPerspective ? OdGsView.Projection.kPerspective : OdGsView.Projection.kParallel);
                    }

                    if (!bUnitsPx)
                    {
                        dBBoxW *= kMmPerInch;
                        dBBoxH *= kMmPerInch;
                    }
                    //  Setup a Custom Scale factor
                    double iCustomScaleN, iCustomScaleD, dPreferedScale;
                    pPageSetup.getCustomPrintScale(out iCustomScaleN, out iCustomScaleD);
                    dPreferedScale = iCustomScaleN / iCustomScaleD; // Scale factor
                    if (bAlignedToWindow)
                    {
                        // Because bAlignedToWindow is set to true above, the custom scale is
                        // replaced by the largest scale that fits both dimensions: 200 × 100 mm
                        // available for a 400 × 100 box gives min(0.5, 1.0) = 0.5.
                        dPreferedScale = Math.Min((dPaperW - dPaperX) / dBBoxW, (dPaperH - dPaperY) / dBBoxH);
                    }
                    if (bPlotCentered)
                    {
                        // Centring puts half of the unused width and height on each side; with 200
                        // mm available and 400 × 0.5 = 200 mm used, the x offset is 0.
                        pSheetOffset = new OdGePoint2d(((dPaperW - dPaperX) - dBBoxW * dPreferedScale) / 2.0, ((dPaperH - dPaperY) - dBBoxH * dPreferedScale) / 2.0);
                    }
                    else
                    {
                        pSheetOffset = new OdGePoint2d(0, 0);
                    }
                    //  Calculate dependency for paper orientation
                    switch (iPaperOrient)
                    {
                        // Rotations of 0 and 270 degrees keep dPaperW and dPaperY and move dPaperX
                        // and dPaperH; every other rotation keeps dPaperX and dPaperH and moves
                        // dPaperW and dPaperY. In both cases the printed span on each axis equals
                        // the box size times the scale.
                        case OdDbPlotSettings.PlotRotation.k0degrees:
                        case OdDbPlotSettings.PlotRotation.k270degrees:
                            {
                                dPaperX = (dPaperW) - dBBoxW * dPreferedScale; dPaperH = dPaperY + (dBBoxH * dPreferedScale);
                            }
                            break;
                        default:
                            {
                                dPaperW = dPaperX + dBBoxW * dPreferedScale;
                                dPaperY = dPaperH - (dBBoxH * dPreferedScale);
                            }
                            break;
                    }
                    //  Update a viewport
                    pGsView.setViewport(new OdGePoint2d(0, 0), new OdGePoint2d(1, 1));
                    // Millimetres plus the sheet offset are converted to printer pixels, and y
                    // uses the negated offset. The value from dPaperY becomes nMaxY and the value
                    // from dPaperH becomes nMinY, and the rectangles below are built in that
                    // order.
                    int nMinX = (int)((pSheetOffset.x + dPaperX) * dMultFactorToMMXX);
                    int nMaxX = (int)((pSheetOffset.x + dPaperW) * dMultFactorToMMXX);
                    int nMaxY = (int)((-pSheetOffset.y + dPaperY) * dMultFactorToMMYY);
                    int nMinY = (int)((-pSheetOffset.y + dPaperH) * dMultFactorToMMYY);

                    //  Print
                    if (isVector)
                    {
                        OdGsDCRect rect = new OdGsDCRect(nMinX, nMaxX, nMinY, nMaxY);
                        m_pPrinterDevice.onSize(rect);

                        // The device draws straight into the printer's graphics handle. GetHdc
                        // locks ev.Graphics, so the handle is released once the device has drawn.
                        m_pPrinterDevice.underlyingDevice().properties().
                            putAt("WindowHDC", new OdRxVariantValue(
                            (int)ev.Graphics.GetHdc()));
                        m_pPrinterDevice.update();
                        ev.Graphics.ReleaseHdc();
                    }
                    else
                    {
                        // For the bitmap device the device is sized to a 1 × 1 rectangle, and the
                        // computed pixel rectangle goes to BitmapTiles together with the page
                        // Graphics.
                        OdGsDCRect rect = new OdGsDCRect(0, 0, 1, 1);
                        m_pPrinterDevice.onSize(rect);


                        BitmapTiles bmData = new BitmapTiles(m_pPrinterDevice, new Rectangle(nMinX, nMaxY, nMaxX, nMinY));
                        bmData.Generate(ev.Graphics, 1000, 1000);
                    }

                        // Releases the view extension and the page setup opened in this handler;
                        // pGsView is released by its using block.
                        pPE.Dispose();
                        pPageSetup.Dispose();
                }
            }
        }

        /// <summary>
        /// Converts the area size at the stamp scale into PaperSize units and picks the best fit
        /// among the printer's paper sizes that match a GOSTPapers entry in either orientation. It
        /// then clears the margins and sets the lineweight and standard-scale options on the
        /// layout. It throws ArgumentException with ParamName c_PageSizeNotFound when no paper
        /// fits.
        /// </summary>
        private void paperSetup(
            StampPrintDocument doc, OdDbLayout layout, AreaInfo area, double stampScale)
        {
            var ps = doc.DefaultPageSettings;
            // Dividing by kMmPerHInch turns a millimetre length into hundredths of an inch, the
            // unit of PaperSize; 100 at stamp scale 1 gives 100 / 0.254 = 393.7, which rounds to
            // 394.
            int pageW = Convert.ToInt32(area.width() / stampScale / kMmPerHInch);
            int pageH = Convert.ToInt32(area.height() / stampScale / kMmPerHInch);

            PaperSize chosen = null;
            // Starting at int.MaxValue lets the first acceptable paper pass the size check.
            int chosenW = int.MaxValue;
            int chosenH = int.MaxValue;

            System.Diagnostics.Trace.TraceInformation("document : {0}x{1}", pageW, pageH);

            foreach (PaperSize paper in doc.PrinterSettings.PaperSizes)
            {
                int W = 0;
                int H = 0;
                // A paper counts only when a GOSTPapers entry matches it exactly, as it is or
                // rotated. In both cases W and H end up equal to the paper's own width and height,
                // and they stay 0 when no entry matches.
                GOSTPaperFormat p = GOSTPapers.Find(p1 => p1.Height == paper.Height && p1.Width == paper.Width);

                if (p == null)
                {
                    p = GOSTPapers.Find(p1 => p1.Height == paper.Width && p1.Width == paper.Height);
                    if (p != null)
                    {
                        W = p.Height;
                        H = p.Width;
                    }
                }
                else
                {
                    W = p.Width;
                    H = p.Height;
                }
                // A candidate may not be larger than the current choice in either dimension. It is
                // accepted when it matches the page within p.Error in both sizes, or when it is at
                // least the page size minus p.Error in both. With Error 12 and a page of 394 ×
                // 500, a paper of 400 × 510 is a near match and 600 × 800 is only a fallback.
                if ((p != null) && (W <= chosenW) && (H <= chosenH))
                {
                    if ((Math.Abs(W - pageW) <= p.Error && Math.Abs(H - pageH) <= p.Error) ||
                        ((W + p.Error >= pageW) && (H + p.Error >= pageH)))
                    {
                        chosenW = paper.Width;
                        chosenH = paper.Height;
                        chosen = paper;

                        System.Diagnostics.Trace.TraceInformation("chosen   : {0} : {1}x{2}",
                            paper.PaperName, paper.Width, paper.Height);
                        // A near match ends the search; a larger fallback keeps the loop going in
                        // search of a smaller paper.
                        if (Math.Abs(W - pageW) <= p.Error && Math.Abs(H - pageH) <= p.Error)
                        {
                            break;
                        }
                        continue;
                    }
                }
                if (p != null)
                {
                    System.Diagnostics.Trace.TraceInformation("rejected : {0} : {1}x{2}",
                        paper.PaperName, paper.Width, paper.Height);
                }
            }

            if (chosen == null)
            {
                throw new System.ArgumentException(
                    string.Format("В системных настройках не найден размер ({0}x{1}) бумаги принтера, " +
                    "соответствующий выбранному документу. Возможно, следует загрузить дополнительный файл настроек.",
                    pageW, pageH),
                    c_PageSizeNotFound);
            }
            // Zeroing the margins makes MarginBounds in PrintPage cover the whole paper.
            ps.PaperSize = chosen;
            ps.Margins.Left = 0;
            ps.Margins.Right = 0;
            ps.Margins.Top = 0;
            ps.Margins.Bottom = 0;

            layout.setPrintLineweights(false);
            layout.setScaleLineweights(true);
            
            // The validator is disposed in finally even when refreshing the lists fails.
            OdDbPlotSettingsValidator pPsv = TeighaSVC.HOST.plotSettingsValidator();
            try
            {
                pPsv.refreshLists(layout);
                pPsv.setUseStandardScale(layout, true);
            }
            finally
            {
                if (pPsv != null)
                    pPsv.Dispose();
            }

        }

        /// <summary>
        /// Stores the vector, status-dialog and thickness options in fields for the private
        /// overload and PrintPage, then prints the control's database. Returns false without
        /// printing when the control or its GsDevice is null.
        /// </summary>
        public bool Print(ViewControl _viewControl, RecognizeLib.AreaInfo pArea, double scale, bool bPreview, 
            string fileName = "", bool isColor = true, string _printerName = Printing.c_namePrinter, bool _isVector = true, bool _showPrint = true, int _thickness = 100)
        {
            if (_viewControl != null)
            {
                if (_viewControl.GsDevice != null)
                {
                    isVector = _isVector;
                    showPrint = _showPrint;
                    thickness = _thickness;
                    return Print(_viewControl.Database, pArea, scale, bPreview, fileName, isColor, _printerName);
                }
            }
            return false;
        }

        /// <summary>
        /// Closes and disposes the cached view used by the file overload; the next file print
        /// creates a new one.
        /// </summary>
        public void ClearPrintView()
        {
            if (printViewControl != null)
            {
                printViewControl.documentClose(true);
                printViewControl.Dispose();
                printViewControl = null;
            }
        }

        private void InitPrintView()
        {
            printViewControl = new ViewControl();
            printViewControl.BorderStyle = BorderStyle.FixedSingle;
            printViewControl.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Opens the file into the cached print view with the given layout id and area, then prints
        /// through the ViewControl overload. Returns false when the path is blank or the file does
        /// not exist.
        /// </summary>
        public bool Print(string _sourceFile, long _layoutId,  RecognizeLib.AreaInfo pArea, double scale, bool bPreview,
            string fileName = "", bool isColor = true, string _printerName = Printing.c_namePrinter, bool _isVector = true, bool _showPrint = true, int _thickness = 100)
        {
            bool bRes = false;
            if ((!String.IsNullOrWhiteSpace(_sourceFile)) && (File.Exists(_sourceFile)))
            {
                if (printViewControl == null)
                {
                    InitPrintView();
                }
                printViewControl.documentOpen(_sourceFile, _layoutId, pArea, false, false, null);
                bRes =  Print(printViewControl, pArea, scale, bPreview, fileName, isColor, _printerName, _isVector, _showPrint, _thickness);
            }
            return bRes;
        }

        /// <summary>
        /// Builds the PrintDocument and a printer device for the active layout, then shows a
        /// preview or prints. Device setup has to finish before prDoc.Print or the preview, because
        /// PrintPage reads m_pPrinterDevice. Returns false on a cancel reported by the status
        /// dialog or on an exception, and true otherwise, including after a preview.
        /// </summary>
        private bool Print(OdDbDatabase db, RecognizeLib.AreaInfo pArea, double scale, bool bPreview, 
            string fileName = "", bool isColor = true, string _printerName = Printing.c_namePrinter)
        {
            bool bRes = true;
            ClearMemory.Clear();
            // PrintPage reads this field, so it must be set before printing starts.
            database = db;

            System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();
            StampPrintDocument prDoc = new StampPrintDocument(pArea);

            System.Drawing.Printing.PrinterSettings pS = new System.Drawing.Printing.PrinterSettings();
            pS.PrinterName = _printerName;
            // A non-empty fileName sends the output to that file instead of the printer.
            if (!String.IsNullOrEmpty(fileName))
            {
                pS.PrintToFile = true;
                pS.PrintFileName = fileName;
            }
            else
            {
                pS.PrintToFile = false;
            }
            prDoc.PrinterSettings = pS;

            printDialog.Document = prDoc;
            // Only the status-dialog controller can report a user cancel through isCanceled; with
            // the standard controller isCanceled is always false.
            if (showPrint)
            {
                prDoc.PrintController = new MyPrintControllerWithStatusDialog(new StandardPrintController());
            }
            else
            {
                prDoc.PrintController = new System.Drawing.Printing.StandardPrintController();
            }
            prDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.PrintPage);

            // The active layout block and its layout are opened for write because paperSetup
            // changes lineweight and scale settings on the layout; both are disposed when the
            // using blocks end.
            using (OdDbBlockTableRecord pLayoutBlock =
                (OdDbBlockTableRecord)database.getActiveLayoutBTRId().safeOpenObject(OpenMode.kForWrite))
            using (OdDbLayout pActiveLayout = (OdDbLayout)pLayoutBlock.getLayoutId().safeOpenObject(OpenMode.kForWrite))
            {
                try
                {
                    prDoc.DocumentName = database.getFilename();

                    paperSetup(prDoc, pActiveLayout, pArea, scale);

                    // The vector device draws into the printer HDC in PrintPage, and the bitmap
                    // device is used by the raster branch there.
                    using (OdGsModule pGsModule = (OdGsModule)Globals.odrxDynamicLinker().loadModule("WinGDI.txv", true))
                    using (OdGsDevice pDevice = isVector ? pGsModule.createDevice() : pGsModule.createBitmapDevice())
                    {
                        {
                            // Each option is set only when the device exposes it, and the gradient
                            // options apply only to the vector device.
                            OdRxDictionary pProperties = pDevice.properties();
                            if (pProperties != null)
                            {
                                if (pProperties.has("EnableSoftwareHLR"))
                                {
                                    pProperties.putAt("EnableSoftwareHLR", new OdRxVariantValue(true));
                                }
                                if (pProperties.has("UseTTFCache"))
                                {
                                    pProperties.putAt("UseTTFCache", new OdRxVariantValue(true));
                                }
                                if (pProperties.has("UseTextOut"))
                                {
                                    pProperties.putAt("UseTextOut", new OdRxVariantValue(true));
                                }
                                if (isVector)
                                {
                                    if (pProperties.has("GradientsAsBitmap"))
                                    {
                                        pProperties.putAt("GradientsAsBitmap", new OdRxVariantValue(true));
                                    }
                                    if (pProperties.has("GradientsAsPolys"))
                                    {
                                        pProperties.putAt("GradientsAsPolys", new OdRxVariantValue(true));
                                    }
                                }
                            }
                        }

                        using (OdGiContextForDbDatabase pGiCtx = OdGiContextForDbDatabase.createObject())
                        {
                            pGiCtx.setPlotGeneration(true);
                            pGiCtx.enableGsModel(true);

                            pGiCtx.setDatabase(database);

                            // The helper for the active layout's views becomes m_pPrinterDevice,
                            // which PrintPage and the cleanup below rely on.
                            m_pPrinterDevice = TD_Db.setupActiveLayoutViews(pDevice, pGiCtx);

                            m_pPrinterDevice.setUserGiContext(pGiCtx);
                            // The background is white, and the palette background is read back
                            // from the device so both agree.
                            m_pPrinterDevice.setBackgroundColor((uint)System.Drawing.Color.FromArgb(0, 255, 255, 255).ToArgb());
                            pGiCtx.setPaletteBackground(m_pPrinterDevice.getBackgroundColor());

                            // Colour prints use the light palette; monochrome prints use
                            // GrayPalette, where every index except 255 is black.
                            if (isColor)
                            {
                                m_pPrinterDevice.setLogicalPalette(AllPalettes.getLightPalette(), 256);
                            }
                            else
                            {
                                m_pPrinterDevice.setLogicalPalette(GrayPalette, 256);
                            }
                            // Add plot style support
                            Aux.preparePlotstyles(database, pGiCtx);
                            OdGsView pView = m_pPrinterDevice.viewAt(0);
                            try
                            {
                                OdAbstractViewPE pVectorizer = OdAbstractViewPE.cast(pView);
                                // Zooms the first view to the drawing extents; PrintPage later
                                // resets this view's camera to the stamp area.
                                OdGeBoundBlock3d bb = new OdGeBoundBlock3d();
                                pVectorizer.viewExtents(pView, bb);

                                pVectorizer.zoomExtents(pView, bb);
                            }
                            finally
                            {
                                if (pView != null)
                                    pView.Dispose();
                            }
                        }
                    }

                    if (onDocumentPrint != null)
                    {
                        onDocumentPrint(prDoc);
                    }
                    if (bPreview)
                    {
                        // The preview renders pages through PrintPage, and the dialog's Document
                        // is cleared after it closes, before prDoc is disposed in finally.
                        PrintPreviewDialog ppd = new PrintPreviewDialog();
                        ppd.Document = prDoc;
                        ppd.ShowDialog();
                        ppd.Document = null;
                    }
                    else
                    {
                        prDoc.Print();
                        // The print counts as a success unless the status-dialog controller
                        // reported Cancel.
                        bRes = !isCanceled(prDoc);
                    }
                }
                catch(Exception e)
                {
                    // Only for this HResult value is the job retried once. The status dialog is
                    // ended, the TrueType cache and text-out options are switched off on the
                    // device, and the document is printed again; any other exception counts as a
                    // failure.
                    if (e.HResult == -2147467259)
                    {
                        prDoc.PrintController.OnEndPrint(prDoc, new PrintEventArgs()
                          {
                              Cancel = true
                          });

                        OdRxDictionary pProperties = m_pPrinterDevice.properties();
                        if (pProperties != null)
                        {
                            if (pProperties.has("UseTTFCache"))
                            {
                                pProperties.putAt("UseTTFCache", new OdRxVariantValue(false));
                            }
                            if (pProperties.has("UseTextOut"))
                            {
                                pProperties.putAt("UseTextOut", new OdRxVariantValue(false));
                            }
                            try
                            {
                                prDoc.Print();
                                bRes = !isCanceled(prDoc);
                            }
                            catch (Exception)
                            {
                                bRes = false;
                            }
                        }
                    }
                    else
                    {
                        bRes = false;
                    }
                    // No message is shown when the user cancelled. A page-size error from
                    // paperSetup shows only its message, and any other error shows the full
                    // exception text.
                    if ((!bRes) && !isCanceled(prDoc))
                    {
                        ArgumentException ae = e as ArgumentException;
                        MessageBox.Show(ae != null && ae.ParamName == Printing.c_PageSizeNotFound ? 
                            e.Message: e.ToString(),"Ошибка печати.",
                            System.Windows.Forms.MessageBoxButtons.OK, 
                            System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
                finally
                {
                    if (m_pPrinterDevice != null)
                    {
                        // The status dialog's controller is ended again so its dialog closes
                        // even after an exception.
                        if (prDoc.PrintController is MyPrintControllerWithStatusDialog)
                            prDoc.PrintController.OnEndPrint(prDoc, new PrintEventArgs()
                            {
                                Cancel = true
                            });
                        // Views are erased only after a successful job, while the device is
                        // disposed whenever it was created.
                        if (bRes)
                        {
                            m_pPrinterDevice.eraseAllViews();
                        }
                        m_pPrinterDevice.Dispose();
                    }
                    printDialog.Dispose();
                    prDoc.Dispose();
                }
            }
            ClearMemory.Clear();
            return bRes;
        }

        /// <summary>
        /// True only when the document uses MyPrintControllerWithStatusDialog and that controller's
        /// last OnEndPrint had Cancel set.
        /// </summary>
        private bool isCanceled(System.Drawing.Printing.PrintDocument _printDocument)
        {
            MyPrintControllerWithStatusDialog myPrintController = _printDocument.PrintController as MyPrintControllerWithStatusDialog;
            return (myPrintController!=null) ? myPrintController.isCanceled : false;
        }

        /// <summary>
        /// Paper table used by paperSetup: each entry's Width and Height are compared with printer
        /// PaperSize values in either orientation, and Error is the allowed difference in the same
        /// units. The list is public and static, so a change to it affects every Printing instance.
        /// </summary>
        public static List<GOSTPaperFormat> GOSTPapers = new List<GOSTPaperFormat>()
            {
                new GOSTPaperFormat(3311, 4681, 12),
                new GOSTPaperFormat(4681, 6622,12),
                new GOSTPaperFormat(4681, 9933,12),
                new GOSTPaperFormat(2339, 3311,12),
                new GOSTPaperFormat(3311, 7020,12),
                new GOSTPaperFormat(3311, 9362,12),
                new GOSTPaperFormat(1654, 2339,12),
                new GOSTPaperFormat(2339, 4965,12),
                new GOSTPaperFormat(2339, 6622,12),
                new GOSTPaperFormat(2339, 8276,12),
                new GOSTPaperFormat(1169, 1654,12),
                new GOSTPaperFormat(1654, 3508,12),
                new GOSTPaperFormat(1654, 4681,12),
                new GOSTPaperFormat(1654, 5850,12),
                new GOSTPaperFormat(1654, 7020,12),
                new GOSTPaperFormat(1654, 8189,12),
                new GOSTPaperFormat(827, 1169,8),
                new GOSTPaperFormat(1169, 2480,12),
                new GOSTPaperFormat(1169, 3311,12),
                new GOSTPaperFormat(1169, 4138,12),
                new GOSTPaperFormat(1169, 4965,12),
                new GOSTPaperFormat(1169, 5791,12),
                new GOSTPaperFormat(1169, 6622,12),
                new GOSTPaperFormat(1169, 7449,12),
                new GOSTPaperFormat(1169, 1169,12),
                new GOSTPaperFormat(583, 827,4)
            };

    }
    /// <summary>
    /// Status-dialog print controller that remembers the Cancel flag of the latest OnEndPrint call.
    /// </summary>
    public class MyPrintControllerWithStatusDialog : PrintControllerWithStatusDialog
    {
        /// <summary>
        /// Flag showing that we've aborted the printing process.
        /// </summary>
        public bool isCanceled { get; protected set; }
        /// <summary>
        /// PrintControllerWithStatusDialog constructor.
        /// </summary>
        /// <param name="underlyingController">Underlying controller.</param>
        public MyPrintControllerWithStatusDialog(PrintController underlyingController)
            : base(underlyingController)
        {
        }

        /// <summary>
        /// Records e.Cancel before calling the base, so the flag is set even when the base throws,
        /// and base exceptions are swallowed. The call in Print's finally block passes Cancel =
        /// true, which sets isCanceled after bRes has already been computed.
        /// </summary>
        public override void OnEndPrint(PrintDocument document,
                                        PrintEventArgs e)
        {
            try
            {
                isCanceled = e.Cancel;
                base.OnEndPrint(document, e);
            }
            catch (Exception)
            {

            }
        }
    }
}
