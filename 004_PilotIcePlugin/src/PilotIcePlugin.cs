/*
 * Implements the plugin for a PilotIce source. It builds the project and source tree nodes and
 * reads and writes recognition data for files through a DatabaseCover opened and disposed within
 * each call. Longer operations (loading content and sections, printing, recognizing, exporting,
 * finding) go to command objects built from the shared PilotIcePluginCreateParam. A file is looked
 * up in the database by its guid in "N" format plus its Md5 converted by WrapperMD5, and the
 * stored product id and state drive the node state. Database-touching methods do nothing, or fall
 * back, when the item isn't a PilotIceFile or the database fails to open.
 */
using System;
using System.Collections.Generic;
using CommonPlugin;
using RecognizeInterface;
using DataBaseCom;
using RecognizeLib;
using System.Windows.Forms;
using System.IO;

namespace PilotIcePlugin
{
    class PilotIcePlugin : AbstractPlugin
    {
        /// <summary>
        /// Shared by every method: database parameters, project and top folder guids, names, file
        /// filter and plugin config.
        /// </summary>
        PilotIcePluginCreateParam pilotIcePluginCreateParam;
        public PilotIcePlugin(PilotIcePluginCreateParam _pilotIcePluginCreateParam)
        {
            pilotIcePluginCreateParam = _pilotIcePluginCreateParam;
        }
        public override PluginTreeNode LoadSource()
        {
            PluginTreeNode source = PilotIceProjectTreeBulder.MakePilotIceSourceProjectFolder(pilotIcePluginCreateParam.projectGuid, pilotIcePluginCreateParam.sourceProjectName);
            // The caption switches to the first filter entry only when the filter holds more than
            // one entry; with zero or one entry the builder's caption stays.
            if (pilotIcePluginCreateParam.filesFilter != null && pilotIcePluginCreateParam.filesFilter.Count > 1)
                source.Text = pilotIcePluginCreateParam.filesFilter[0];
            return source;
        }
        public override void SaveDocumentChanges(List<DocumentParam> _documentParams)
        {
            // A null or empty list opens no database; if opening fails, the changes are dropped
            // without notice.
            if (_documentParams != null && _documentParams.Count > 0)
                using (DatabaseCover databaseCover = new DatabaseCover(pilotIcePluginCreateParam.databaseParameters))
                {
                    if (databaseCover.databaseOpen())
                        _documentParams.ForEach(dp => databaseCover.database.changeDocument(dp));
                }
        }
        /// <summary>
        /// Returns -1 when the node, parameters or config are missing or the node was not
        /// recognized; otherwise bit 0 is set when printBitmap is off and bit 1 when the node
        /// parsed badly. Example: printBitmap false and state DTN_BAD_PARSED give 1 | 2 = 3;
        /// printBitmap true and any other state give 0.
        /// </summary>
        public int EvalFlags(DocumentTreeNode _documentTreeNode)
        {
            if (_documentTreeNode == null || pilotIcePluginCreateParam == null || pilotIcePluginCreateParam.pluginConfig == null ||
                _documentTreeNode.state == StateDTN.DTN_NOTRECOGNIZED)
                return -1;
            return (pilotIcePluginCreateParam.pluginConfig.printBitmap ? 0 : 1) | (_documentTreeNode.state == StateDTN.DTN_BAD_PARSED ? 2 : 0);
        }
        public override string GetPath(TaskPrintDocument _taskPrintDocument)
        {
            // Gives an empty string, not null, for any task without a PilotIceFile item.
            if (_taskPrintDocument != null && _taskPrintDocument.DBItem != null && _taskPrintDocument.DBItem is PilotIceFile)
                return ((PilotIceFile)_taskPrintDocument.DBItem).Path;
            return string.Empty;
        }
        public override byte GetState(PluginFileTreeNode _fileNode)
        {
            if(_fileNode != null && _fileNode.DBItem is PilotIceFile)
            {
                PilotIceFile pilotIceFile = (PilotIceFile)_fileNode.DBItem;
                using (DatabaseCover databaseCover = new DatabaseCover(pilotIcePluginCreateParam.databaseParameters))
                {
                    if (databaseCover.databaseOpen())
                    {
                        // storeGetProduct's results are read back from productParam; an id of zero
                        // or less means no stored product, and the base class state is returned
                        // instead.
                        ProductParam productParam = new ProductParam() { guid = pilotIceFile.guid.ToString("N"), md5 = WrapperMD5.ConvetFromX2(pilotIceFile.Md5)};
                        databaseCover.database.storeGetProduct(productParam);
                        if (productParam.id > 0)
                        {
                            return productParam.state;
                        }
                    }
                }
            }
            return base.GetState(_fileNode);
        }
        /// <summary>
        /// Returns null when the node isn't a PilotIceFile, the database doesn't open or no product
        /// id comes back from storeProductExists, which also receives the file extension and
        /// project guid.
        /// </summary>
        public override GetNextFileRecognizeParam CreateRecognizeParam(PluginFileTreeNode _fileNode)
        {
            GetNextFileRecognizeParam returnValue = null;
            if (_fileNode != null && _fileNode.DBItem is PilotIceFile)
            {
                PilotIceFile pilotIceFile = (PilotIceFile)_fileNode.DBItem;
                using(DatabaseCover databaseCover = new DatabaseCover(pilotIcePluginCreateParam.databaseParameters))
                {
                    if (databaseCover.databaseOpen())
                    {
                        ProductParam productParam =  new ProductParam() { guid = pilotIceFile.guid.ToString("N"), md5 = WrapperMD5.ConvetFromX2(pilotIceFile.Md5), ext = Path.GetExtension(pilotIceFile.Path), projectGuid = pilotIcePluginCreateParam.projectGuid.ToString("N") };
                        databaseCover.database.storeProductExists(productParam);
                        if (productParam.id > 0)
                        {
                            // The state is copied into the result before the next line overwrites
                            // it, so the caller sees the state the product had before this call.
                            returnValue = new GetNextFileRecognizeParam() { productId = productParam.id, path = pilotIceFile.Path, state = productParam.state };
                            productParam.state = ((byte)StateRecognize.IN_RECOGNIZED);
                            // Handing a file out for recognition also marks it IN_RECOGNIZED in
                            // the database, so calling this method changes stored state.
                            databaseCover.database.storeProductUpdateState(productParam, true);
                        }
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Rebuilds a file node's children from the database: state and dbId come from the stored
        /// product, each stored layout becomes a tree node, and each of its documents is added
        /// beneath that layout.
        /// </summary>
        public override void LoadFile(PluginFileTreeNode _fileNode, OnCreateXPSNode _onCreateXPSNode)
        {
            if (_fileNode != null && _fileNode.DBItem is PilotIceFile)
            {
                PilotIceFile pilotIceFile = (PilotIceFile)_fileNode.DBItem;
                using (DatabaseCover databaseCover = new DatabaseCover(pilotIcePluginCreateParam.databaseParameters))
                {
                    if (databaseCover.databaseOpen())
                    {
                        ProductParam productParam = new ProductParam() { guid = pilotIceFile.guid.ToString("N"), md5 = WrapperMD5.ConvetFromX2(pilotIceFile.Md5) };
                        databaseCover.database.storeGetProduct(productParam);
                        CommonRecognizeTreeView commonRecognizeTreeView = _fileNode.TreeView as CommonRecognizeTreeView;
                        // Nothing is added when the product isn't stored or the node's tree view
                        // isn't a CommonRecognizeTreeView.
                        if (productParam.id > 0 && commonRecognizeTreeView != null)
                        {
                            _fileNode.State = (StateRecognize)productParam.state;
                            _fileNode.dbId = productParam.id;
                            commonRecognizeTreeView.SetParentNode(_fileNode);
                            List<LayoutParam> layoutParams = databaseCover.database.storeGetLayouts(productParam.id);
                            if (layoutParams != null)
                            {
                                foreach (LayoutParam lp in layoutParams)
                                {
                                    TreeNode treeNode = commonRecognizeTreeView.onNewLayout(lp.layoutId, lp.name, lp.area);
                                    List<DocumentParam> documents = databaseCover.database.storeGetDocuments(lp.dbId);
                                    // A layout whose tree node comes back null, or that has no
                                    // document list, gets no documents.
                                    if (documents != null && treeNode != null)
                                    {
                                        documents.ForEach(dp =>
                                        {
                                            // layoutId receives the layout's database id, not its
                                            // layoutId, before the view sees the document.
                                            dp.layoutId = lp.dbId;
                                            commonRecognizeTreeView.onNewDocument(dp, treeNode);
                                            // The optional callback gets the stamp fields of each
                                            // added document, read with one extra query per
                                            // document.
                                            if (_onCreateXPSNode != null)
                                                _onCreateXPSNode(databaseCover.database.storeGetStampFields(dp.dbId));
                                        });
                                        _fileNode.State = (StateRecognize)productParam.state;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The command is created and not kept, so whatever this call starts comes from the
        /// command's constructor.
        /// </summary>
        public override void CreateTaskPrint(DateTime _dtStart)
        {
            CommandCreateTaskPrint commandCreateTaskPrint = new CommandCreateTaskPrint(pilotIcePluginCreateParam, _dtStart);
        }
        public override void CreateTaskRecognize(DateTime _dtStart)
        {
            CommandCreateTaskRecognize commandCreateTaskRecognize = new CommandCreateTaskRecognize(pilotIcePluginCreateParam, _dtStart);
        }
        public override PluginTreeNode LoadProject()
        {
            // The project node carries a PilotIceProject whose ProductID is the project guid in
            // "N" format, and starts with Loaded false.
            PluginTreeNode projectNode = new PilotIceFolder(pilotIcePluginCreateParam.projectGuid) { DBItem = new PilotIceProject()
                {ProductID = pilotIcePluginCreateParam.projectGuid.ToString("N")}, Text = pilotIcePluginCreateParam.projectName, Loaded = false };
            // The placeholder child with loading text gives the collapsed node an expand button
            // before real content exists.
            PluginTreeNode dummy = new PluginFolderTreeNode() { Text = "загрузка..." };
            projectNode.Nodes.Add(dummy);
            projectNode.Collapse();
            return projectNode;
        }
        public override void LoadContent(PluginTreeNode _rootNode, OnCreatePluginNode _onCreatePluginNode = null, bool _folder = false)
        {
            // If the root isn't a PilotIceSourceFolder, the cast gives null and that null is
            // passed to the command.
            PilotIceSourceFolder pilotIceSourceFolder = _rootNode as PilotIceSourceFolder;
            if (pilotIceSourceFolder != null)
            {
                // With _folder set, the folder's guid is replaced by the top folder guid before
                // loading.
                if (_folder)
                    pilotIceSourceFolder.guid = pilotIcePluginCreateParam.topFolderGuid;
            }
            CommandLoadSourceContent commandLoadSourceContent = new CommandLoadSourceContent(pilotIcePluginCreateParam, pilotIceSourceFolder, _onCreatePluginNode);
        }
        public override void LoadSections(PluginTreeNode _rootNode, OnCreatePluginNode _onCreatePluginNode = null)
        {
            CommandMakeSectionNodes commandMakeSectionNodes = new CommandMakeSectionNodes(pilotIcePluginCreateParam, _rootNode as PilotIceFolder, _onCreatePluginNode);
        }
        public override TreeNode getSectionTreeBottom(PluginFileTreeNode _fileNode, object _doc)
        {
            // A _doc that isn't a LogicPlugin.PluginDocument reaches the builder as null.
            return PilotIceProjectTreeBulder.getSectionTreeBottom(_fileNode, _doc as LogicPlugin.PluginDocument);
        }
        public override void ExportDocument(PluginDocumentTreeNode _documentNode, OnExported _onExported = null, string changeReason = "")
        {
            CommandSaveDocumentInPlugin commandSaveDocumentPilotICE = new CommandSaveDocumentInPlugin(pilotIcePluginCreateParam, _documentNode, _onExported);
        }

        public override void FindDocument(Object _pluginDocument, string _code, OnFoundDocument _onFoundDocument)
        {
            CommandFindDocument commandFindDocument = new CommandFindDocument(pilotIcePluginCreateParam, _pluginDocument, _code, _onFoundDocument);
        }
        public override string GetRecognizedSettings(object _pilotIceFile)
        {
            PilotIceFile pif = _pilotIceFile as PilotIceFile;
            if (pif != null)
                return pif.loadedRecognizedSettings;
            return string.Empty;
        }
        
        public override void SaveRecognizedSettings(object _pilotIceFile, string _settings)
        {
            PilotIceFile pif = _pilotIceFile as PilotIceFile;
            if (pif != null)
                pif.SaveRecognizedSettings(_settings);
        }
    }
    /// <summary>
    /// Type is the configured Project type name under prefix 0, so GlobalPublication.Init must have
    /// run before it is read.
    /// </summary>
    class PilotIceProject : PilotIceObject
    {
        public override string Type
        {
            get 
            {
                return GlobalPublication.settings.GetValue("Project");
            }
        }
    }
}
