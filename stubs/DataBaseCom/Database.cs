// Stand-in for the outside database library DataBaseCom: the cover that opens the recognition
// database and the store calls with their records. No database server can be had here, so the
// cover never opens (the plug-in also sets its parameters to null) and the calls behind it are
// never reached; they keep or return nothing.
using System;
using System.Collections.Generic;
using RecognizeLib;

namespace DataBaseCom
{
    public enum TaskType
    {
        TaskPrint,
        TaskRecognize,
    }

    /// <summary>A drawing file of the store: its host guid, content hash, extension and project.</summary>
    public class ProductParam
    {
        public long id;
        public string guid = "";
        public byte[] md5;
        public string ext = "";
        public string projectGuid = "";
        public byte state;
    }

    /// <summary>A layout of a stored drawing.</summary>
    public class LayoutParam
    {
        public long dbId;
        public long layoutId;
        public string name = "";
        public AreaInfo area;
    }

    /// <summary>A document published from a stored drawing: where it went.</summary>
    public class ExportDocumentParam
    {
        public long prProductId;
        public string parentGuid = "";
        public string path = "";
    }

    /// <summary>A print or recognition task of a project.</summary>
    public class TaskParam
    {
        public Guid guid;
        public string name = "";
        public TaskType type;
        public DateTime dtStart;
    }

    public class Database
    {
        public void transactionPrepare() { }
        public void storeProductExists(ProductParam _productParam) { }
        public void storeGetProduct(ProductParam _productParam) { }
        public void storeProductUpdateState(ProductParam _productParam, bool _commit) { }
        public List<LayoutParam> storeGetLayouts(long _productId) { return new List<LayoutParam>(); }
        public List<DocumentParam> storeGetDocuments(long _layoutId) { return new List<DocumentParam>(); }
        public List<StampFieldParam> storeGetStampFields(long _documentId) { return new List<StampFieldParam>(); }
        public void changeDocument(DocumentParam _documentParam) { }
        public void storeExportDocument(ExportDocumentParam _exportDocumentParam, bool _commit) { }
        public void storeTaskAppend(TaskParam _taskParam) { }
    }

    /// <summary>Opens the database named by the parameters for one use.</summary>
    public class DatabaseCover : IDisposable
    {
        readonly DatabaseParameters parameters;
        public readonly Database database = new Database();

        public DatabaseCover(DatabaseParameters _parameters)
        {
            parameters = _parameters;
        }

        /// <summary>False: without parameters there is nothing to open, and no server is reachable here.</summary>
        public bool databaseOpen()
        {
            return false;
        }

        public void Dispose() { }
    }
}
