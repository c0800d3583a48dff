// Stand-in for the outside control library RecognizeCtrls: the drawing view. The rendering engine
// is not available: the view opens the drawing through the engine stand-in and keeps its file,
// layout, area and graphics device, but paints only its background.
using System.Windows.Forms;
using RecognizeLib;
using SAPR_Alpha;
using Teigha.Core;
using Teigha.TD;

namespace RecognizeCtrls
{
    public class ViewControl : UserControl
    {
        public OdDbDatabase Database { get; private set; }
        public OdGsDevice GsDevice { get; private set; }
        public string DatabaseFilename { get; private set; }
        public long LayoutId { get; private set; }
        public AreaInfo Area { get; private set; }
        /// <summary>False for the light palette, true for the dark one.</summary>
        public bool DarkPalette { get; private set; }

        /// <summary>Opens the file (a file already open is kept) and shows the area of the layout.</summary>
        public void documentOpen(string _fileName, long _layoutId, AreaInfo _area, bool _zoomExtents, bool _readOnly = false, Container _container = null)
        {
            if (Database == null || DatabaseFilename != _fileName)
            {
                documentClose(false);
                Database = TeighaSVC.HOST.readFile(_fileName);
                OdGiContextForDbDatabase ctx = OdGiContextForDbDatabase.createObject();
                ctx.setDatabase(Database);
                GsDevice = TD_Db.setupActiveLayoutViews(new OdGsModule().createDevice(), ctx);
                DatabaseFilename = _fileName;
            }
            LayoutId = _layoutId;
            Area = _area;
            Invalidate();
        }

        public void documentClose(bool _clearMemory)
        {
            if (GsDevice != null) GsDevice.Dispose();
            if (Database != null) Database.Dispose();
            GsDevice = null;
            Database = null;
            DatabaseFilename = null;
            LayoutId = 0;
            Area = null;
            if (_clearMemory) ClearMemory.Clear();
        }

        public void documentPaletteSwitch()
        {
            DarkPalette = !DarkPalette;
            BackColor = DarkPalette ? System.Drawing.Color.Black : System.Drawing.Color.White;
        }
    }

    /// <summary>Objects of a drawing that the view cannot show.</summary>
    public class Container
    {
        /// <summary>The engine stand-in reads no objects, so no layout holds an SPDS proxy.</summary>
        public bool isContainsSPDS(long _layoutId)
        {
            return false;
        }
    }

    public static class Highlight
    {
        /// <summary>Shows (or stops showing) the document's area in the view.</summary>
        public static void highlightDocument(AreaInfo _area, long _layoutId, bool _highlight, ViewControl _viewControl)
        {
            if (_viewControl != null) _viewControl.Invalidate();
        }
    }
}
