/*
 * Hosts the plugin's main window: a tree of source folders, DWG files, layouts and recognized
 * documents, with a drawing preview and a property grid for the selected document. On first show
 * it recognizes every file not yet recognized and snapshots all document nodes into
 * publicationNodes. That snapshot then drives the three tree layouts, the publish and export menu
 * states, and the saving of recognition results when the form closes. Publication runs on a
 * background task that prints each checked document to a temporary XPS file and passes it to the
 * plugin for export, reaching every control through Invoke. A pending-export counter and
 * printingFlag together decide when the final result message appears and whether the form may
 * close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using CommonPlugin;
using RecognizeCtrls;
using RecognizeInterface;
using TeighaUtils;
using CoreCom;
using LogicPlugin.Properties;
using LocatorCtrls;
using System.Threading.Tasks;
using DataBaseCom;
using RecognizeLib;

namespace LogicPlugin
{
    public partial class fileTreeForm : Form
    {
        #region Constructor
        /// <summary>
        /// Built in the constructor rather than by the designer, because it needs the preview
        /// control and the state-change and file-lookup callbacks of this form.
        /// </summary>
        public Plugin2TreeView          fileTreeView;
        PIConfigForm                    cfgForm = new PIConfigForm();
        FormStampShow                   formEditor;
        /// <summary>
        /// Holds at most one recognition context per original DWG file; makeRecognizeContext drops
        /// any older context for the same file before adding a new one.
        /// </summary>
        List<RecognizeContext>          docContexts = new List<RecognizeContext>();

        TreeNode                        TreeNodeContextMenu;//контекстное меню в дереве
        /// <summary>
        /// Preview panel height remembered while the property grid is hidden, so selecting a
        /// document node again restores the earlier split.
        /// </summary>
        int                             saveSplitterDistance;
        /// <summary>
        /// First root of the tree, taken in fileTreeForm_Shown. setupView clears the tree's roots,
        /// and the full and folder-document layouts re-add this node, so it must be captured before
        /// any layout change.
        /// </summary>
        TreeNode                        TreeNodeMain; //если разрешена публикация
        /// <summary>
        /// Null until fileTreeForm_Shown fills it with every document found in the full tree. Each
        /// entry records the parent, file, layout and document node, and the view and restore code
        /// use these links to move nodes around and later put them back.
        /// </summary>
        List<PublicationNodes>          publicationNodes;//разрешенная к публикации
        /// <summary>
        /// Menu items and toolbar buttons in view order: index 0 is the full view, 1
        /// folder-document, 2 documents only. The click handlers turn a sender into a view number
        /// through its index here.
        /// </summary>
        ToolStripMenuItem[]             toolStrips;
        ToolStripButton[]               toolButtons;
        ColorCheckBox                   checkBoxCommonSelect;
        /// <summary>
        /// Collects one line per document whose printing failed during a publication; End shows it
        /// once all exports are finished.
        /// </summary>
        string                          errDocuments;

        public PluginConfig           pluginConfig;
        AbstractPlugin                Plugin;
        ViewControl                     viewControl;
        StampsParam                     stampsParam;
        TempDirectory                   tempDirectoryXPS;
        FormPrintSettings               formPrintSettings;

        /// <summary>
        /// Exports handed to the plugin but not yet reported back through onExported. Publication
        /// raises it before each export and onExported lowers it; End shows the final message only
        /// when it is zero or below and printing has stopped.
        /// </summary>
        int                             countExportingDocuments;
        /// <summary>
        /// Set by the closing handler when the user agrees to stop; the publication loop checks it
        /// before each document, so the document in progress still finishes.
        /// </summary>
        bool                            needStopPublication;
        /// <summary>
        /// True while Publication is running; it blocks a second start and makes the closing
        /// handler ask before the form may close.
        /// </summary>
        bool                            printingFlag;

        /// <summary>
        /// Wires the form after the designer controls exist: the preview control fills the upper
        /// right panel, the document tree fills the lower left panel, and a group check box above
        /// the tree sets every document's state at once. The static SectionEditor members are set
        /// before InitializeComponent so that the section editor can reach the plugin and this form
        /// from the start.
        /// </summary>
        public fileTreeForm(AbstractPlugin _plugin, PluginConfig config)
        {
            Plugin = _plugin;
            SectionEditor.Plugin = _plugin;
            SectionEditor.parentForm = this;
            pluginConfig = config;
            InitializeComponent();
            // Replaces the designer's caption with one that carries the plugin assembly version.
            Text = "Pilot-ICE | Вектор-Омега Публикация. " + "Версия " + PluginConfig.assemblyVersion;

            viewControl = new ViewControl();
            viewControl.BorderStyle = BorderStyle.FixedSingle;
            viewControl.Size = new Size(477, 410);
            viewControl.Dock = DockStyle.Fill;
            splitContainer2.Panel1.Controls.Add(viewControl);
            formEditor = new FormStampShow(pluginConfig.absoluteStampsPath);

            fileTreeView = new Plugin2TreeView(viewControl, new ChangeState(onChangeState), new FindDatabaseNode(onFindDatabaseNode));
            fileTreeView.Dock = DockStyle.Fill;
            fileTreeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
            fileTreeView.HideSelection = false;
            fileTreeView.HotTracking = true;
            fileTreeView.ImageIndex = 0;
            fileTreeView.Location = new Point(3, 3);
            fileTreeView.Margin = new Padding(0);
            fileTreeView.Name = "fileTreeView";
            fileTreeView.SelectedImageIndex = 0;
            fileTreeView.Size = new Size(248, 415);
            fileTreeView.TabIndex = 0;
            fileTreeView.ShowNodeToolTips = false;
            fileTreeView.AfterExpand += new TreeViewEventHandler(fileTreeView_AfterExpand);
            fileTreeView.AfterSelect += new TreeViewEventHandler(fileTreeView_AfterSelect);
            fileTreeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(fileTreeView_NodeMouseDoubleClick);
            fileTreeView.afterCheckedEvent += new CommonRecognizeTreeView.AfterCheckedEventHandler(afterNodeCheked);
            fileTreeView.ContextMenuStrip = dwgContextMenu;
            // A right click only records the node; it is not selected until a context menu item is
            // clicked, which is why the Opening handler and the item handlers read
            // TreeNodeContextMenu rather than SelectedNode.
            fileTreeView.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) TreeNodeContextMenu = e.Node; };
            // EvalLogicAction returns the flags in the order save, recognize, publish, export, and
            // the four assignments below depend on that order. Before any right click the node is
            // null and all four items come out disabled.
            dwgContextMenu.Opening += (s, e) =>
            {
                List<bool> actions = EvalLogicAction(TreeNodeContextMenu);
                saveMenuItem.Enabled = actions[0];
                recognizeMenuItem.Enabled = actions[1];
                publicationMenuItem.Enabled = actions[2];
                exportMenuItem.Enabled = actions[3];
            };
            splitContainer3.Panel2.Controls.Add(fileTreeView);

            tempDirectoryXPS = new TempDirectory();

            stampsParam = new StampsParam();
            stampsParam.applicationName = pluginConfig.GetPluginTypeName();
            stampsParam.stampsPath = pluginConfig.absoluteStampsPath;

            cfgForm.Text = "Pilot-ICE | Вектор-Омега Публикация | Настройки";

            // Taken from the designer layout so the first hide and show of the property grid has a
            // height to go back to.
            saveSplitterDistance = splitContainer2.SplitterDistance;

            toolStrips = new ToolStripMenuItem[] { MenuItemFull, MenuItemFD, MenuItemOD };
            toolButtons = new ToolStripButton[] { tbFull, tbFD, tbOD };

            formPrintSettings = new FormPrintSettings();
            // Print options persist in the application settings and are written back by the print
            // settings dialog handler.
            formPrintSettings.currentPrinter = Settings.Default.CurrentPrinter;
            formPrintSettings.printColor = Settings.Default.PrintColor;
            formPrintSettings.printToFile = Settings.Default.PrintToFile;

            checkBoxCommonSelect = new ColorCheckBox();      
            checkBoxCommonSelect.AutoSize = false;
            checkBoxCommonSelect.Checked = true;
            // Starts indeterminate because the documents' states are not yet known when the form
            // is built.
            checkBoxCommonSelect.CheckState = CheckState.Indeterminate;
            checkBoxCommonSelect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            checkBoxCommonSelect.Location = new System.Drawing.Point(3, 5);
            checkBoxCommonSelect.Name = "checkBoxCommonSelect";
            checkBoxCommonSelect.Size = new System.Drawing.Size(100, 17);
            checkBoxCommonSelect.TabIndex = 0;
            checkBoxCommonSelect.Text = "XPS12345";
            checkBoxCommonSelect.UseVisualStyleBackColor = true;
            // The custom state-change event, not CheckedChanged, carries the three-way document
            // state to GroupCheked.
            checkBoxCommonSelect.StateDTNChangedEvent += new EventHandler(GroupCheked);
            splitContainer3.Panel1.Controls.Add(checkBoxCommonSelect);
        }

        /// <summary>
        /// Copies the group check box's state onto every document node in the snapshot, inside
        /// BeginUpdate and EndUpdate so the tree repaints once instead of once per node. It relies
        /// on publicationNodes, which is filled only in fileTreeForm_Shown.
        /// </summary>
        private void GroupCheked(object sender, EventArgs e)
        {
            fileTreeView.BeginUpdate();
            publicationNodes.ForEach((pn) =>
                {
                    pn.plugin2DocumentTreeNode.state = checkBoxCommonSelect.state;
                });
            fileTreeView.EndUpdate();
        }

        /// <summary>
        /// Any change to a node's check mark can change which export items apply, so the export
        /// menu is recomputed.
        /// </summary>
        private void afterNodeCheked(object sender, EventArgs e)
        {
            CheckExpotMenu();
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Adds up, for each child of the given file node, the count reported by the tree view's
        /// CountPrintDocuments for that child taken as a layout node. A null file node gives 0.
        /// </summary>
        public int CountPrintDocuments(PluginFileTreeNode pluginFileTreeNode)
        {
            int ret = 0;
            if (pluginFileTreeNode != null)
            {
                foreach (TreeNode node in pluginFileTreeNode.Nodes)
                {
                    ret += fileTreeView.CountPrintDocuments(node as LayoutTreeNode);
                }
            }
            return ret;
        }

        /// <summary>
        /// Enables publishing only when at least one checked document has a section and none has an
        /// empty one. For example three checked documents, two with sections and one without, give
        /// counts 2 and 1, so publishing stays disabled; unchecked documents are not counted. With
        /// _mark true each document is first passed through markPublication, which may fill its
        /// empty section from the configuration.
        /// </summary>
        public void evalPublication(bool _mark = true)
        {
            int cntFillSection = 0;
            int cntEmptySection = 0;

            publicationNodes.ForEach((pn) =>
            {
                if (_mark)
                {
                    markPublication(pn.plugin2DocumentTreeNode);
                }

                if (pn.mainDocumentTreeNode.Checked)
                {
                    if (String.IsNullOrWhiteSpace(pn.plugin2DocumentTreeNode.pluginDocument.Section))
                    {
                        cntEmptySection++;
                    }
                    else
                    {
                        cntFillSection++;
                    }
                }
            });

            enablePublication(cntFillSection > 0 && cntEmptySection == 0);
        }
        
        public void enablePublication(bool _enable)
        {
            tbPublication.Enabled = _enable;
            MenuItemPublication.Enabled = _enable;
        }

        /// <summary>
        /// A document that has a section, or an empty one while the configuration holds a section
        /// guid, gets image 1; in the second case the configured section and guid are copied into
        /// it first. A document with no section and no configured guid gets image 4.
        /// </summary>
        protected void markPublication(Plugin2DocumentTreeNode _plugin2DocumentTreeNode)
        {
            if (!String.IsNullOrWhiteSpace(_plugin2DocumentTreeNode.pluginDocument.Section) || !String.IsNullOrWhiteSpace(pluginConfig.sectionGuid))
            {
                if (String.IsNullOrWhiteSpace(_plugin2DocumentTreeNode.pluginDocument.Section) && !String.IsNullOrWhiteSpace(pluginConfig.sectionGuid))
                {
                    _plugin2DocumentTreeNode.pluginDocument.Section = pluginConfig.section;
                    _plugin2DocumentTreeNode.pluginDocument.parentUid = pluginConfig.sectionGuid;
                }
                _plugin2DocumentTreeNode.SelectedImageIndex = 1;
                _plugin2DocumentTreeNode.ImageIndex = 1;
            }
            else
            {
                _plugin2DocumentTreeNode.SelectedImageIndex = 4;
                _plugin2DocumentTreeNode.ImageIndex = 4;
            }
        }

        /// <summary>
        /// Called from the background publication task, so all control changes run on the UI thread
        /// through Invoke. Starting disables the publish commands and calls restoreNodes, which
        /// puts the tree back into the file and layout structure that GetPublicationDocuments
        /// walks; ending reports whether the user stopped the run.
        /// </summary>
        protected void innerPublication(bool _begin)
        {
            this.Invoke((MethodInvoker)delegate
            {
                enablePublication(!_begin);
                if (_begin)
                {
                    restoreNodes();
                    toolStripGifAnimator.Visible = true;
                }
                else
                {
                    toolStripGifAnimator.Visible = false;
                    toolStripStatusLabel1.Text = "Публикция " + (needStopPublication ? "отклонена." : "завершена.");
                }
            });
        }

        /// <summary>
        /// Runs on a task started by tbAction_Click. For each checked document it prints the layout
        /// area to a numbered XPS file in the temporary folder, then hands a copy of the document
        /// under a temporary node to the plugin for export. Every control and tree change goes
        /// through Invoke, which blocks the task until the UI thread has run it.
        /// </summary>
        protected void Publication()
        {
            // A second run is ignored while one is active; tbAction_Click checks the same flag
            // before starting a task.
            if (printingFlag)
            {
                return;
            }
            printingFlag = true;
            needStopPublication = false;

            innerPublication(true);
            
            // Must follow innerPublication(true): that call restores the full node structure that
            // this walk needs, and only checked documents are returned here.
            List<PublicationNodes> printDocuments = GetPublicationDocuments();

            if (printDocuments != null && printDocuments.Count > 0)
            {
                int cntPrintDocuments = printDocuments.Count;
                countExportingDocuments = 0;
                int nom = 0;
                this.Invoke((MethodInvoker)delegate
                {
                    progressBar1.Visible = true;
                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = cntPrintDocuments;
                    progressBar1.Value = 0;
                    progressBar1.Step = 1;
                });
                // All XPS files of a run go to one temporary folder, which fileTreeForm_FormClosed
                // clears.
                string path = tempDirectoryXPS.GetDirecotry();
                Printing printing = new Printing();
                errDocuments = "";

                foreach (var localPublicationNode in printDocuments)
                {
                    {
                        // Stopping takes effect only between documents; exports already handed to
                        // the plugin still complete and still reach onExported.
                        if (needStopPublication == true)
                        {
                            break;
                        }

                        nom++;
                        // The running number gives each document its own file, for example the
                        // third document is written to tmp3.xps.
                        string pathXPS = Path.Combine(path, "tmp" + nom.ToString() + ".xps");  

                        // A document under a main document node is shown as the main node's text,
                        // " - ", then its own text; other documents show their own text only.
                        string docName = (localPublicationNode.mainDocumentTreeNode is MainDocumentTreeNode ? localPublicationNode.mainDocumentTreeNode.Text + " - " : "" ) +
                            localPublicationNode.plugin2DocumentTreeNode.Text;
                        string fileName = Path.GetFileName(localPublicationNode.pluginFileTreeNode.GetFileName());
                        string strSatus = String.Format("Публикация документа {0} из файла {1} № {2} из {3}", docName, fileName, nom, cntPrintDocuments);
                        this.Invoke((MethodInvoker)delegate
                        {
                            toolStripStatusLabel1.Text = strSatus;
                            this.Update();

                            // Clearing the path first means a document whose printing fails keeps
                            // no link to an earlier XPS file.
                            localPublicationNode.plugin2DocumentTreeNode.pluginDocument.FilePath = string.Empty; 
                        });

                        // The layout id, area, stamp scale and line thickness come from the
                        // recognized document node. Whether the document has full information is
                        // passed as a flag, and vector output is requested unless the
                        // configuration asks for bitmap printing.
                        if (printing.Print(localPublicationNode.pluginFileTreeNode.GetFileName(),
                                            localPublicationNode.layoutTreeNode.LayoutId,
                                            localPublicationNode.plugin2DocumentTreeNode.Area,
                                            localPublicationNode.plugin2DocumentTreeNode.StampScale,
                                            false,
                                            pathXPS,
                                            localPublicationNode.plugin2DocumentTreeNode.state == StateDTN.HASINFO,
                                            "Microsoft XPS Document Writer",
                                            !this.pluginConfig.printBitmap,
                                            false,
                                            localPublicationNode.plugin2DocumentTreeNode.pluginDocument.Thickness)
                                            )
                        {

                            MethodInvoker customMethodInvoker = null;

                            // The stored path is what the double click handler opens and what the
                            // copied document carries into the export.
                            localPublicationNode.plugin2DocumentTreeNode.pluginDocument.FilePath = pathXPS; 

                            // Raised before the export starts, so an export that reports back
                            // quickly cannot drive the counter below zero and show the final
                            // message while the loop is still running.
                            countExportingDocuments++;

                            bool preparedProperties = false;
                            PluginDocument pluginDocument = null;
                            PluginDocumentTreeNode pftn = null;
                            // The copy and its temporary node are created on the UI thread because
                            // the node is added to the visible tree; onExported removes that node
                            // once the plugin reports back.
                            this.Invoke((MethodInvoker)delegate
                            {
                                pluginDocument = new PluginDocument(localPublicationNode.plugin2DocumentTreeNode.pluginDocument);
                                
                                pftn = new PluginDocumentTreeNode();
                                pftn.DBItem = pluginDocument;
                                localPublicationNode.pluginFileTreeNode.Nodes.Add(pftn);
                                preparedProperties = GlobalDocument.prepareProperties(pluginDocument);
                            });

                            // When the properties are ready the document is exported at once;
                            // otherwise the plugin first looks the document up by its code and
                            // onFoundDocument completes the properties and starts the export.
                            if (preparedProperties)
                            {
                                Plugin.ExportDocument(pftn, onExported, "");

                                if (customMethodInvoker == null)
                                {
                                    // After the export call returns, a product id on the copy is
                                    // carried back to the original document and its parent uid is
                                    // cleared; an empty id leaves the original as it was.
                                    customMethodInvoker = delegate
                                    {
                                        if (!String.IsNullOrWhiteSpace(pluginDocument.ProductID))
                                        {
                                            localPublicationNode.plugin2DocumentTreeNode.pluginDocument.ProductID = pluginDocument.ProductID;
                                            localPublicationNode.plugin2DocumentTreeNode.pluginDocument.parentUid = string.Empty;
                                        }
                                    };
                                }
                                this.Invoke(customMethodInvoker);
                            }
                            else
                            {
                                Plugin.FindDocument(pftn, pluginDocument.Code, onFoundDocument);
                            }                            
                        }//if (printing.Print(...
                        else
                        {
                            // A failed print does not stop the run; the document and file names
                            // are appended and shown together by End.
                            errDocuments += String.Format("{0}, файл {1}\r\n", docName, fileName);
                        }
                    }
                }//foreach

                printing.ClearPrintView();
            }//if (printDocuments != null && printDocuments.Count > 0)

            // The order matters: the ending message is set, printingFlag is cleared, and only then
            // can End pass its check. If no export is still pending the final message appears now;
            // otherwise the last onExported call shows it.
            innerPublication(false);
            printingFlag = false;
            End(null);
        }
        #endregion
        #region Private Functions

        /// <summary>
        /// Stores the recognition result of every file node in the snapshot through the plugin, so
        /// the next load can rebuild the file's children in onCreatePluginNode without recognizing
        /// it again. Nothing is stored when the form closes before fileTreeForm_Shown filled the
        /// snapshot.
        /// </summary>
        private void saveRecognizedSettings()
        {
            if (publicationNodes == null)
            {
                return;
            }
            // Nodes moved by the folder-document or documents-only layouts are put back under
            // their layouts first, so each file is saved with all of its children.
            restoreNodes();

            // Several documents share one file node, so the files are made distinct and each is
            // serialized and saved once.
            List<PluginFileTreeNode> pftnList = publicationNodes.Select((pn) => { return pn.pluginFileTreeNode; }).Distinct().ToList();
            List<FileSerializeNode> listFSN = new List<FileSerializeNode>();
            pftnList.ForEach((file) =>
                {
                    listFSN.Add(new FileSerializeNode(file));
                });
            listFSN.ForEach((fsn) =>
                {
                    Plugin.SaveRecognizedSettings(fsn.pluginFileTreeNode.DBItem, fsn.Serialize());
                });

            return;
        }
        /// <summary>
        /// Runs recognition on the file's DWG and fills the shared document properties, then marks
        /// the node loaded so expanding it does not trigger a content load. Any failure is shown in
        /// a message box and the node is left not loaded.
        /// </summary>
        private void recognizeNodeFile(PluginFileTreeNode _pluginFileTreeNode)
        {
            try
            {
                RecognizeCommon.Recognize(_pluginFileTreeNode.GetFileName(), fileTreeView, pluginConfig.absoluteStampsPath);
                GlobalDocument.fillProperties();
                _pluginFileTreeNode.Loaded = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Ошибка при запуске приложения распознавания");
            }
        }

        /// <summary>
        /// Builds the tree's root from the plugin source and loads its content at once, with
        /// onCreatePluginNode restoring saved recognition results for each file node as it is
        /// created. The whole tree is expanded unless the root has no children.
        /// </summary>
        private void fileTreeForm_Load(object sender, EventArgs e)
        {
            fileTreeView.BeginUpdate();
            PluginTreeNode tmpNode = Plugin.LoadSource();
            if (tmpNode != null)
            {
                fileTreeView.Nodes.Add(tmpNode);
                // Children the source may already hold are dropped so LoadContent supplies the
                // only set.
                tmpNode.Nodes.Clear();
                Plugin.LoadContent(tmpNode, onCreatePluginNode, true);
                tmpNode.Loaded = true;

                if (tmpNode.Nodes.Count < 1)
                {
                    fileTreeView.EndUpdate();
                    return;
                }
            }
            fileTreeView.EndUpdate();

            fileTreeView.ExpandAll();            
        }         

        /// <summary>
        /// Appends nine file images and then nine document images to the tree's image list, read
        /// from the F and P folders relative to the working directory. Each node type's offset
        /// points just before its block: with 5 images already present the file offset is 4 and the
        /// document offset 13.
        /// </summary>
        private void LoadTreeViewImages()
        {
            PluginFileTreeNode.offsetImageIndex = fileTreeView.ImageList != null && fileTreeView.ImageList.Images != null ? fileTreeView.ImageList.Images.Count - 1 : 0;
            for (byte i = 1; i <= 9; i++)
            {
                fileTreeView.ImageList.Images.Add(Image.FromFile(String.Format(".\\F\\f{0}.png", i), true));
            }
            PluginDocumentTreeNode.offsetImageIndex = PluginFileTreeNode.offsetImageIndex + 9;
            for (byte i = 1; i <= 9; i++)
            {
                fileTreeView.ImageList.Images.Add(Image.FromFile(String.Format(".\\P\\p{0}.png", i), true));
            }
        }

        /// <summary>
        /// Keeps one recognition context per DWG file: an existing context whose Original equals
        /// the path is removed before the new one is added and returned.
        /// </summary>
        private RecognizeContext makeRecognizeContext(String dwgFile)
        {
            //Удалим из списка все RecognizeContext с таким же CurrentFile
            docContexts.RemoveAll((rc) => { return rc.Original == dwgFile; });

            //Создадим новый RecognizeContext, добавим в список
            RecognizeContext recContext = new RecognizeContext(dwgFile);
            docContexts.Add(recContext);

            return recContext;
        }

        public void onLoadFile(PluginFileTreeNode _fileTreeNode)
        {
        }

        /// <summary>
        /// Reloads the XPS state of a published document through the plugin and mirrors its file
        /// path into a read-only property. When no document node is passed, it is taken as the
        /// grandparent if that is a main document node, else as the parent.
        /// </summary>
        public void LoadStateXPS(PluginDocumentTreeNode _pluginDocumentTreeNode, DocumentTreeNode _documentTreeNode = null)
        {
            if (_pluginDocumentTreeNode != null)
            {
                DocumentTreeNode documentTreeNode = _documentTreeNode == null ? ((_pluginDocumentTreeNode.Parent.Parent is MainDocumentTreeNode ? _pluginDocumentTreeNode.Parent.Parent : _pluginDocumentTreeNode.Parent) as DocumentTreeNode) : _documentTreeNode;

                PluginDocument pluginDocument = _pluginDocumentTreeNode.DBItem as PluginDocument;
                if (pluginDocument != null)
                {
                    pluginDocument.FilePath = String.Empty;
                    // EvalFlags gives -1 for a missing node or one without information; such a
                    // document loses its section and parent uid instead of loading XPS. Otherwise
                    // the id passed is that of the direct parent cast to a document node.
                    int flags = EvalFlags(documentTreeNode);
                    if (flags >= 0)
                    {
                        Plugin.LoadXPS(_pluginDocumentTreeNode, documentTreeNode == null ? 0 : ((DocumentTreeNode)_pluginDocumentTreeNode.Parent).dbId, flags);
                    }
                    else
                    {
                        pluginDocument.Section = String.Empty;
                        pluginDocument.parentUid = String.Empty;
                    }

                    string key = "Путь к файлу";
                    // On a dictionary FirstOrDefault yields a default pair whose Value is null
                    // when the key is absent, so a missing path property shows up as null here and
                    // is created below.
                    CustomProperty customProp = pluginDocument.Props.Where((pdp) => { return pdp.Key == key; }).FirstOrDefault().Value;
                    if (customProp == null)
                    {
                        customProp = new CustomProperty();
                        customProp.Name = key;
                        customProp.Category = "Дополнительная информация";
                        customProp.DefaultValue = "";
                        customProp.ReadOnly = true;
                        customProp.Desc = "";
                        customProp.Type = typeof(string);
                        pluginDocument.Props.Add(key, customProp);
                    }
                    // Only written when it differs, so an unchanged path does not reassign the
                    // property.
                    if (customProp.Value.ToString() != pluginDocument.FilePath)
                    {
                        customProp.Value = pluginDocument.FilePath;
                    }
                }
            }
        }
        #endregion

        #region Work with nodes
        /// <summary>
        /// Given a document node, returns the file node it belongs to, matching either the main
        /// document node itself or a node directly under a main document node. Returns null before
        /// the snapshot exists or when nothing matches.
        /// </summary>
        TreeNode onFindDatabaseNode(TreeNode _documentTreeNode)
        {                       
            if (publicationNodes != null && publicationNodes.Count > 0)
            {
                PublicationNodes publicationNode = publicationNodes.
                         Where((pn) => { return pn.mainDocumentTreeNode == _documentTreeNode || (pn.mainDocumentTreeNode is MainDocumentTreeNode && pn.mainDocumentTreeNode.Nodes.Contains(_documentTreeNode)); }).
                         FirstOrDefault();
                if (publicationNode != null)
                {
                    return publicationNode.pluginFileTreeNode;
                }
            }            

            return null;
        }
        
        /// <summary>
        /// Document states affect only the publish commands, so the counts are recomputed without
        /// re-marking sections or images.
        /// </summary>
        private void onChangeState(DocumentTreeNode _documentTreeNode)
        {
            evalPublication(false);	        
        }

        /// <summary>
        /// Проверка наличия хотя бы одного узла, который ещё загружается
        /// </summary>
        private bool CheckLoading(TreeNodeCollection _nodes)
        {            
            foreach (TreeNode node in _nodes)
            {
                // Folders still being filled carry the placeholder text checked here;
                // fileTreeForm_Shown does nothing while any such folder exists.
                if (node is PluginFolderTreeNode && node.Text == "загрузка...")
                {
                    return true;
                }
                else
                {
                    if (node.Nodes.Count > 0 && CheckLoading(node.Nodes))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Collects file nodes at any depth below the given collection. The search does not descend
        /// into a file node, so its layouts and documents are never visited; null arguments add
        /// nothing.
        /// </summary>
        void FillFilesForRecognize(TreeNodeCollection _nodes, List<PluginFileTreeNode> _listPFTN)
        {
            if (_nodes != null && _listPFTN != null)
            {
                foreach (TreeNode node in _nodes)
                {
                    PluginFileTreeNode pfNode = node as PluginFileTreeNode;
                    if (pfNode != null)
                    {
                        _listPFTN.Add(pfNode);
                    }
                    else if (node.Nodes.Count > 0)
                    {
                        FillFilesForRecognize(node.Nodes, _listPFTN);
                    }
                }
            }
        }

        /// <summary>
        /// Only files whose recognition state is NOT are returned, so files restored from saved
        /// settings are not recognized again.
        /// </summary>
        public List<PluginFileTreeNode> GetFilesForRecognize()
        {
            return GetFilesForPublication().Where((pftn) => { return pftn.State == StateRecognize.NOT; }).ToList();
        }

        /// <summary>
        /// Walks from TreeNodeMain, so the result reflects the full structure only; in the other
        /// layouts file nodes are not in their usual places.
        /// </summary>
        public List<PluginFileTreeNode> GetFilesForPublication()
        {
            List<PluginFileTreeNode> _listPFTN = new List<PluginFileTreeNode>();
            FillFilesForRecognize(TreeNodeMain.Nodes, _listPFTN);
            return _listPFTN;
        }

        /// <summary>
        /// Lists the documents to publish by walking files, their layout children and each layout's
        /// documents. With _all false a layout is used only when the tree view reports it has
        /// documents to print, and a document only when it is checked; under a main document node
        /// both the main node and its inner document must be checked. With _all true every document
        /// is taken, which is how fileTreeForm_Shown builds the snapshot.
        /// </summary>
        List<PublicationNodes> GetPublicationDocuments(bool _all = false)
        {
            List<PublicationNodes> returnList = new List<PublicationNodes>();
            List<PluginFileTreeNode> filesNodes = GetFilesForPublication();
            foreach (PluginFileTreeNode fileNode in filesNodes)
            {
                foreach (TreeNode node in fileNode.Nodes)
                {
                    LayoutTreeNode layoutNode = node as LayoutTreeNode;
                    if (layoutNode != null)
                    {
                        if (_all || fileTreeView.HaveToPrintNodes(layoutNode))
                        {
                            foreach (TreeNode mNode in layoutNode.Nodes)
                            {
                                MainDocumentTreeNode mdtn = mNode as MainDocumentTreeNode;
                                // A main document node stands for its RBDocumentNode; any other
                                // child is used only if it is itself a document node.
                                Plugin2DocumentTreeNode documentNode =
                                    mdtn != null ?
                                    ((mdtn.Checked || _all) ? (mNode as MainDocumentTreeNode).RBDocumentNode as Plugin2DocumentTreeNode : null ) :
                                    mNode as Plugin2DocumentTreeNode;
                                if (documentNode != null)
                                {
                                    if (documentNode.Checked || _all)
                                    {
                                        // The entry stores the main node, not the inner document;
                                        // PublicationNodes.plugin2DocumentTreeNode resolves the
                                        // inner one when needed.
                                        returnList.Add(new PublicationNodes() { parent = fileNode.Parent, pluginFileTreeNode = fileNode, layoutTreeNode = layoutNode, mainDocumentTreeNode = mNode });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Called by the plugin for each node it creates; for a file node with saved recognition
        /// settings, the saved children replace any the node has. Empty settings or a failed
        /// deserialization leave the node as created.
        /// </summary>
        private void onCreatePluginNode(PluginTreeNode _pluginTreeNode)
        {
            PluginFileTreeNode pluginFileTreeNode = _pluginTreeNode as PluginFileTreeNode;
            if (pluginFileTreeNode != null)
            {
                String ser = Plugin.GetRecognizedSettings(pluginFileTreeNode.DBItem);                
                if (!String.IsNullOrWhiteSpace(ser))
                {
                    FileSerializeNode fsn = FileSerializeNode.Deserialize(ser);
                    if (fsn != null)
                    {
                        pluginFileTreeNode.Nodes.Clear();
                        fsn.Build(pluginFileTreeNode);
                    }
                }
            }                     
        }

        /// <summary>
        /// Loads a node's children from the plugin the first time it is expanded. Nodes already
        /// loaded and file nodes are skipped, since a file's children come from recognition or
        /// saved settings.
        /// </summary>
        private void LoadContent(TreeNode _treeNode)
        {
            PluginTreeNode pluginTreeNode = _treeNode as PluginTreeNode;
            if (pluginTreeNode == null)
            {
                return;
            }
            if (pluginTreeNode.Loaded == true || pluginTreeNode is PluginFileTreeNode)
            {
                return;
            }

            fileTreeView.BeginUpdate();
            pluginTreeNode.Nodes.Clear();
            if (Plugin != null)
            {
                Plugin.LoadContent(pluginTreeNode, onCreatePluginNode, false);
                pluginTreeNode.Loaded = true;
            }
            fileTreeView.EndUpdate();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Событие после раскрытия узла соответсвующего узлу из БД плагина
        /// </summary>
        private void fileTreeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            LoadContent(e.Node);
        }

        /// <summary>
        /// Событие копирует исходный файл DWG в файл выбранный пользователем
        /// </summary>
        private void CopyDWG()
        {
            PluginFileTreeNode pftn = fileTreeView.SelectedNode as PluginFileTreeNode;
            if (pftn == null)
            {
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Чертежи AutoCad (*.dwg)|*.dwg";
            saveFileDialog.FileName = pftn.GetFileName();
            saveFileDialog.AddExtension = true;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The third argument overwrites an existing target, which the save dialog normally
                // asks the user to confirm.
                File.Copy(pftn.GetFileName(), saveFileDialog.FileName, true);
            }
        }

        /// <summary>
        /// Results of a walk over document nodes: the section and code of the first document that
        /// has them, and whether any later document differs.
        /// </summary>
        class ValidationContext
        {
            public bool SectionViolation = false;
            public bool DocCodeViolation = false;
            public string Section = "";
            public string DocCode = "";
            public bool Valid = true;
        }

        /// <summary>
        /// The first non-blank section becomes the reference and every later document is compared
        /// with it; the code is handled the same way. For sections "A", "A", "B" the third sets the
        /// section violation, while sections "", "A" give no violation because the blank one is
        /// skipped. Folder nodes are searched recursively; other plugin nodes are not.
        /// </summary>
        void validateDocNodes(TreeNode rootNode, ValidationContext vc)
        {
            foreach (TreeNode node in rootNode.Nodes)
            {
                if (node is PluginTreeNode)
                {
                    PluginDocumentTreeNode pftn = node as PluginDocumentTreeNode;
                    if (pftn != null)
                    {
                        if (String.IsNullOrWhiteSpace(vc.Section))
                        {
                            vc.Section = pftn.GetSection();
                        }
                        else
                        {
                            if (vc.Section != pftn.GetSection())
                            {
                                vc.SectionViolation = true;
                                vc.Valid = false;
                            }
                        }

                        if (String.IsNullOrWhiteSpace(vc.DocCode))
                        {
                            vc.DocCode = pftn.GetCode();
                        }
                        else
                        {
                            if (vc.DocCode != pftn.GetCode())
                            {
                                vc.DocCodeViolation = true;
                                vc.Valid = false;
                            }
                        }
                    }
                    else if (node is PluginFolderTreeNode)
                    {
                        validateDocNodes(node, vc);
                    }
                }
            }
        }

        /// <summary>
        /// Requires every document under the file to share one section and one code, and shows one
        /// line per broken rule before returning false.
        /// </summary>
        bool validateExport(PluginFileTreeNode _pluginFileTreeNode)
        {
            StringBuilder sb = new StringBuilder();
            ValidationContext vc = new ValidationContext();
            validateDocNodes(_pluginFileTreeNode, vc);
            if (vc.SectionViolation)
            {
                sb.AppendLine("Все публикуемые документы должны иметь одинаковый раздел");
            }
            if (vc.DocCodeViolation)
            {
                sb.AppendLine("Все публикуемые документы должны иметь одинаковый шифр");
            }
            // Recomputed from the two violation flags alone, so the result does not depend on how
            // the walk set Valid.
            vc.Valid = !vc.SectionViolation && !vc.DocCodeViolation;

            if (!vc.Valid)
            {
                MessageBox.Show(sb.ToString(), "Ошибки публикации");
            }

            return vc.Valid;
        }

        /// <summary>
        /// Callback from Plugin.FindDocument in Publication. Returned fields are added on the UI
        /// thread as read-only recognized properties, then the shared properties are refilled and
        /// the document is exported; the export's report reaches onExported and lowers the pending
        /// count.
        /// </summary>
        void onFoundDocument(object _pluginDocument, Dictionary<string, string> fields)
        {
            PluginDocumentTreeNode _pftn = _pluginDocument as PluginDocumentTreeNode;
            if (_pftn != null)
            {
                PluginDocument pluginDocument = _pftn.DBItem as PluginDocument;
                
                this.Invoke((MethodInvoker)delegate
                {
                    if (fields != null && fields.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> kvp in fields)
                        {
                            // Fields already present are kept, so recognized values never
                            // overwrite properties the document has.
                            if (!pluginDocument.Props.ContainsKey(kvp.Key))
                            {
                                pluginDocument.Props.Add(kvp.Key, new CustomProperty() 
                                { 
                                    Name = kvp.Key, 
                                    Category = "Распознанные поля",
                                    Value = kvp.Value,
                                    DefaultValue = "", 
                                    ReadOnly = true, 
                                    Desc = "", 
                                    Type = typeof(String)
                                });
                            }
                        }
                        GlobalDocument.fillProperties(pluginDocument);
                    }
                });

                Plugin.ExportDocument(_pftn, onExported, "");
            }
        }

        /// <summary>
        /// Reached after the publication loop and after each export. The summary is shown once
        /// nothing is pending and printing has stopped, and is skipped when the user stopped the
        /// run. An exception is shown each time one arrives, with its full text put on the
        /// clipboard.
        /// </summary>
        void End(Exception _exception)
        {           
            
            if (countExportingDocuments <= 0 && printingFlag == false)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    if (!needStopPublication)
                    {
                        if (String.IsNullOrWhiteSpace(errDocuments))
                        {
                            MessageBox.Show("Документ(ы) успешно опубликован(ы)!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show("При публикации возникли ошибки в следующих документах:\r\n" + errDocuments, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }                        
                    }
                    progressBar1.Visible = false;
                    // With autoclose set the form closes right after the result, which runs
                    // FormClosed and saves the recognition results.
                    if (pluginConfig.autoclose)
                    {
                        Close();
                    }
                });
            }
            if (_exception != null)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    System.Windows.Forms.Clipboard.SetText(_exception.ToString(), TextDataFormat.Text);
                    MessageBox.Show("Возникла ошибка при сохранении в хранилище Pilot-ICE. Обратитесь к разработчикам.\r\n В буфере обмена содержится подробная информация об исключении.\r\n" + _exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
            }
        }

        /// <summary>
        /// Export completion callback. It lowers the pending count, then on the UI thread advances
        /// the progress bar and removes the temporary node Publication added under the file;
        /// without a node only the count changes.
        /// </summary>
        void onExported(Exception _exception, PluginDocumentTreeNode _pftn = null)
        {
            countExportingDocuments--;
            if (_pftn != null)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    progressBar1.PerformStep();
                    _pftn.Remove();
                });
            }
            End(_exception);
        }

        private void SaveDBParams(TreeNode _node)
        {
            
        }

        private void SaveState(PluginFileTreeNode _pluginFileTreeNode)
        {
            
        }

        /// <summary>
        /// Opens the document's stored file, the XPS written by publication, with its associated
        /// program. File nodes and paths of one character or less are ignored, and start errors are
        /// swallowed.
        /// </summary>
        private void fileTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (!(e.Node is PluginFileTreeNode))
            {
                PluginDocumentTreeNode pftn = e.Node as PluginDocumentTreeNode;
                if (pftn != null && pftn.DBItem != null)
                {
                    PluginDocument pluginDocument = pftn.DBItem as PluginDocument;
                    if (pluginDocument != null && pluginDocument.FilePath != null && pluginDocument.FilePath.Length > 1)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(pluginDocument.FilePath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Printing needs a visible preview, a selected document node with an area, a file node for
        /// it and a file name in DWG format; the same checks guard PrintXPS.
        /// </summary>
        private bool showPrintMenu()
        {
            Plugin2DocumentTreeNode plugin2DocumentTreeNode = fileTreeView.SelectedNode as Plugin2DocumentTreeNode;
            PluginFileTreeNode pluginFileTreeNode = fileTreeView.treeView_findDatabaseNode(plugin2DocumentTreeNode) as PluginFileTreeNode;

            PrintToolStripMenuItem.Enabled =            
                viewControl.Visible && 
                 plugin2DocumentTreeNode != null && 
                 pluginFileTreeNode != null && 
                 plugin2DocumentTreeNode.Area != null &&  
                 pluginFileTreeNode.GetFileName() != null &&
                 ReaderFileFormat.isFormatDWG(pluginFileTreeNode.GetFileName());

            return PrintToolStripMenuItem.Enabled;
        }

        /// <summary>
        /// Single-document exports apply only when a document node is selected. The all-documents
        /// exports apply when any snapshot document has a state other than NOINFO; before the
        /// snapshot exists they keep their previous state.
        /// </summary>
        private void CheckExpotMenu()
        {
            MenuItemExportFileDwg.Enabled = fileTreeView.SelectedNode is Plugin2DocumentTreeNode;
            MenuItemExpotDocPdf.Enabled = MenuItemExportFileDwg.Enabled;
            MenuItemExportDocDwg.Enabled = MenuItemExportFileDwg.Enabled;

            if (publicationNodes != null)
            {
                MenuItemExportAllPDF.Enabled = publicationNodes.Any((pn) => { return pn.plugin2DocumentTreeNode.state != StateDTN.NOINFO; });
                MenuItemExportAllDocsDwg.Enabled = MenuItemExportAllPDF.Enabled;
                MenuItemExportAllFilesDwg.Enabled = MenuItemExportAllPDF.Enabled;
            }
        }

        /// <summary>
        /// A document node shows its properties and gets back its saved grid height; any other node
        /// hides the grid by moving the splitter to the full container height, after storing the
        /// old distance. Hiding happens only while the grid is visible, so the stored distance is
        /// not lost on repeated selections.
        /// </summary>
        private void fileTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            CheckExpotMenu();
            showPrintMenu();
            
            Plugin2DocumentTreeNode pdtn = fileTreeView.SelectedNode as Plugin2DocumentTreeNode;
            if (pdtn != null)
            {
                splitContainer2.SplitterDistance = saveSplitterDistance;
                docPropsGrid.Visible = true;
                docPropsGrid.SelectedObject = pdtn.pluginDocument;
            }
            else
            {
                if (docPropsGrid.Visible)
                {
                    saveSplitterDistance = splitContainer2.SplitterDistance;
                    splitContainer2.SplitterDistance = splitContainer2.Size.Height;
                    docPropsGrid.Visible = false;
                    docPropsGrid.SelectedObject = null;
                }
            }
        }

        /// <summary>
        /// Only a change of the document's Section property is sent to the plugin as an XPS
        /// settings update for the selected node.
        /// </summary>
        private void docPropsGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (e.ChangedItem.PropertyDescriptor.ComponentType == typeof(PluginDocument))
            {
                if (e.ChangedItem.PropertyDescriptor.Name == "Section")
                {
                    Plugin.UpdateSettingsXPS(fileTreeView.SelectedNode);
                }
            }
        }

        /// <summary>
        /// Saving must precede clearing the temporary folder; the recognition results are stored
        /// while the node structure is still complete.
        /// </summary>
        private void fileTreeForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            saveRecognizedSettings();
            viewControl.documentClose(true);

            tempDirectoryXPS.Clear();
        }        

        /// <summary>
        /// Publication blocks on Invoke for every control change, so it must run off the UI thread;
        /// the task is started only while no run is active.
        /// </summary>
        private void tbAction_Click(object sender, EventArgs e)
        {
            if (!printingFlag)
            {
               Task.Factory.StartNew(() =>
                {
                    Publication();
                });
            }
        }

        /// <summary>
        /// Функция вычисляет состояние пунктов меню из списка меню в зависимости от выбранного узла
        /// </summary>
        private List<bool> EvalLogicAction(TreeNode _treeNode)
        {
            List<bool> ret = new List<bool>();

            bool root = _treeNode is PluginFolderTreeNode;
            bool fileNode = _treeNode is PluginFileTreeNode;
            bool layoutNode = _treeNode is LayoutTreeNode;
            bool documentNode = _treeNode is DocumentTreeNode;
            bool publicationNode = _treeNode is PluginDocumentTreeNode;

            // Order is save, recognize, publish, export. Save applies to files only; recognize to
            // folders or files whose state allows recognition; publish and export to folders,
            // files, layouts and document nodes, and to published-document nodes only when their
            // state allows.
            ret.Add(fileNode);
            ret.Add(root || (fileNode && CommonSatates.CanTryRecognize((_treeNode as PluginFileTreeNode).State)));
            ret.Add(root || fileNode || layoutNode || documentNode || (publicationNode && CommonSatates.CanTryPrint((_treeNode as PluginDocumentTreeNode).State)));
            ret.Add(root || fileNode || layoutNode || documentNode || (publicationNode && CommonSatates.CanTryExport((_treeNode as PluginDocumentTreeNode).State)));
            
            return ret;
        }

        /// <summary>
        /// Skips assigning when the node is already selected; a null node leaves the selection
        /// alone.
        /// </summary>
        private void SelectNode(TreeNode _treeNode)
        {
            if (_treeNode == null)
            {
                return;
            }
            if (!ReferenceEquals(fileTreeView.SelectedNode, _treeNode))
            {
                fileTreeView.SelectedNode = _treeNode;
            }            
        }

        private void SelectContextNode()
        {
            SelectNode(TreeNodeContextMenu);
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            SelectContextNode();        
        }        

        /// <summary>
        /// The right-clicked node is selected first because CopyDWG works on the selected node.
        /// </summary>
        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            SelectContextNode();
            CopyDWG();
        }

        private void menuItemSaveDWG_Click(object sender, EventArgs e)
        {
            CopyDWG();
        }

        /// <summary>
        /// The dialog edits a copy of the configuration, so cancelling leaves the live
        /// configuration untouched; only OK applies the changes.
        /// </summary>
        private void menuItemSettings_Click(object sender, EventArgs e)
        {
            cfgForm.tmpConfig.Copy(pluginConfig);
            if (cfgForm.ShowDialog() == DialogResult.OK)
            {
                pluginConfig.Change(cfgForm.tmpConfig);                
            }
        }

        private void menuItemPaletteSwitch_Click(object sender, EventArgs e)
        {
            viewControl.documentPaletteSwitch();
        }

        /// <summary>
        /// Opens doc/user.docx next to the plugin assembly; a missing file or a start failure is
        /// reported in a message box.
        /// </summary>
        private void MenuItemHelp_Click(object sender, EventArgs e)
        {
            string helpDocPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "doc", "user.docx");
            if (File.Exists(helpDocPath))
            {
                try
                {
                    System.Diagnostics.Process.Start(helpDocPath);
                }
                catch (Exception _e)
                {
                    System.Windows.Forms.MessageBox.Show(_e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Файл документации " + helpDocPath + " отсутствует.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);   
            }            
        }

        /// <summary>
        /// Stamp templates are edited in a modal dialog that is disposed as soon as it closes.
        /// </summary>
        private void menuItemEditStamps_Click(object sender, EventArgs e)
        {
            FormEditor formStampsParam = new FormEditor(stampsParam);
            formStampsParam.ShowDialog(this);
            formStampsParam.Dispose();
        }
        #endregion

        #region Export
        /// <summary>
        /// Returns -1 for a missing node or one with no information; otherwise bit 0 is set for
        /// vector output and bit 1 for full information. With bitmap printing off and state HASINFO
        /// the result is 1 | 2 = 3; with bitmap printing on and partial information it is 0.
        /// </summary>
        public int EvalFlags(DocumentTreeNode _documentTreeNode)
        {
            if (_documentTreeNode == null)
            {
                return -1;
            }
            if(_documentTreeNode.state == StateDTN.NOINFO)
            {
               return -1;
            }
            return (pluginConfig.printBitmap ? 0 : 1) |
                     (_documentTreeNode.state == StateDTN.HASINFO ? 2 : 0);
        }

        /// <summary>
        /// A document's file node is its grandparent, or its great-grandparent when the document
        /// sits under a main document node.
        /// </summary>
        public PluginFileTreeNode FindFileTreeNode(DocumentTreeNode _documentTreeNode)
        {
            if (_documentTreeNode == null)
            {
                return null;
            }
            PluginFileTreeNode editorNode = _documentTreeNode.Parent.Parent as PluginFileTreeNode;
            if (editorNode == null)
            {
                editorNode = _documentTreeNode.Parent.Parent.Parent as PluginFileTreeNode;
            }

            return editorNode;
        }
        #endregion

        #region Closing

        /// <summary>
        /// While publishing, closing is always cancelled. The first attempt asks whether to stop
        /// and, on Yes, sets needStopPublication; later attempts only say that exports are still
        /// running. Once the run ends and printingFlag clears, the form closes normally.
        /// </summary>
        private void fileTreeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (printingFlag)
            {
                using (new CenterWinDialog(this))
                {
                    if (needStopPublication)
                    {
                        MessageBox.Show
                        (
                        string.Format("Плагин ожидает поток(и) экспорта {0} документов. \r\nПожалуйста подождите.", countExportingDocuments + 1),
                        "Информация",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk
                        );
                        e.Cancel = true;
                    }
                    else
                    {
                        if (MessageBox.Show
                            (
                            "Вы действительно хотите остановить публикацию?",
                            "Вопрос",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question
                            )
                            == DialogResult.Yes)
                        {
                            e.Cancel = true;
                            needStopPublication = true;
                        }
                    }
                }
            }
        }        

        private void MenuItemConnect_Click(object sender, EventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// First-show setup: recognizes every not-yet-recognized file with a progress bar, then
        /// snapshots all documents, marks their sections and applies the saved view. All of it is
        /// skipped while any folder is still loading, which leaves the snapshot null.
        /// </summary>
        private void fileTreeForm_Shown(object sender, EventArgs e)
        {            
            // Must be taken before setupView, which removes all roots from the tree.
            TreeNodeMain = fileTreeView.Nodes[0];

            if (!CheckLoading(fileTreeView.Nodes))
            {
                List<PluginFileTreeNode> pluginFileTreeNodes = GetFilesForRecognize();
                if (pluginFileTreeNodes.Count > 0)
                {
                    progressBar1.Visible = true;
                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = pluginFileTreeNodes.Count;
                    progressBar1.Value = 0;
                    progressBar1.Step = 1;
                    for (int i = 0; i < pluginFileTreeNodes.Count; i++)
                    {
                        fileTreeView.SelectedNode = pluginFileTreeNodes[i];
                        string strSatus = String.Format("Распознавание файла {0}: № {1} из {2}", Path.GetFileName(pluginFileTreeNodes[i].GetFileName()), i + 1, pluginFileTreeNodes.Count);
                        toolStripStatusLabel1.Text = strSatus;

                        // Already on the UI thread, so Invoke runs at once; Update repaints the
                        // status line before the long recognition call blocks the thread.
                        this.Invoke((MethodInvoker)delegate
                        {
                            toolStripStatusLabel1.Text = strSatus;
                            this.Update();
                        });
                        recognizeNodeFile(pluginFileTreeNodes[i]);
                        
                        progressBar1.PerformStep();
                    }
                }
                progressBar1.Value = 0;
                toolStripStatusLabel1.Text = "Документы распознаны! Плагин готов к публикации.";
                
                // Taken with _all true, so every document is captured regardless of check marks;
                // the view and restore code later relies on these links.
                publicationNodes = GetPublicationDocuments(true);
                evalPublication();

                // With the initial flag a saved full view needs no rebuild, since the tree is
                // already in that shape.
                setupView(pluginConfig.typeView, true);
                CheckExpotMenu();
            }
        }

        #region События пунктов меню
        private void опубликоватьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tbAction_Click(sender, e);
        }
        #endregion
        #region Restore functions
        private void главноеМенюToolStripMenuItem_MouseDown(object sender, MouseEventArgs e)
        {
            this.BringToFront();
        }

        /// <summary>
        /// Makes the child a direct child of the parent: it is added when absent, and removed and
        /// added again when the collection holds it but its Parent is another node.
        /// </summary>
        void restoreParent(TreeNode _parent, TreeNode _child)
        {
            if (_parent.Nodes.Contains(_child))
            {
                if (_child.Parent != _parent)
                {
                    _parent.Nodes.Remove(_child);
                    _parent.Nodes.Add(_child);
                }
            }
            else
            {
                _parent.Nodes.Add(_child);   
            }
        }

        /// <summary>
        /// Undoes the folder-document and documents-only layouts: each document node is detached,
        /// and the parent, file, layout and document chain from the snapshot is re-linked.
        /// </summary>
        void restoreNodes()
        {
            publicationNodes.ForEach((pn) =>
            {
                pn.mainDocumentTreeNode.Remove();
                restoreParent(pn.parent, pn.pluginFileTreeNode);
                restoreParent(pn.pluginFileTreeNode, pn.layoutTreeNode);
                restoreParent(pn.layoutTreeNode, pn.mainDocumentTreeNode);
            });
        }

        /// <summary>
        /// Removes nodes whose runtime type equals the given type exactly, so subclasses stay; with
        /// _inverse set, nodes of every other type are removed instead.
        /// </summary>
        void clearNodesType(TreeNodeCollection _treeNodeCollection, Type _type, bool _inverse = false)
        {
            if (_treeNodeCollection != null && _treeNodeCollection.Count > 0)
            {
                bool condition = false;
                
                // The collection is copied first because nodes are removed while iterating.
                List<TreeNode> treeNodes = _treeNodeCollection.Cast<TreeNode>().ToList();
                treeNodes.ForEach((tn) =>
                {
                 
                    condition = tn.GetType() == _type;
                    if (_inverse)
                    {
                        condition = !condition;
                    }
                    if (condition)
                    {
                        tn.Remove();
                    }
                });
            }
        }
        #endregion
        #region View
        /// <summary>
        /// The item's position in toolStrips is the view number; toolbar buttons use toolButtons
        /// the same way.
        /// </summary>
        private void MenuItemView_Click(object sender, EventArgs e)
        {
            setupView((byte)Array.IndexOf(toolStrips, sender));
        }

        private void tbView_Click(object sender, EventArgs e)
        {
            setupView((byte)Array.IndexOf(toolButtons, sender));
        }

        /// <summary>
        /// Rebuilds the tree roots for view 0 (full), 1 (documents directly under their folders) or
        /// 2 (documents only) and saves the choice in the configuration. Menu items and toolbar
        /// buttons are checked to match before any early return.
        /// </summary>
        private void setupView(byte _view, bool _initial = false)
        {
            if (_view < 0)
            {
                return;
            }

            for (byte i = 0; i < toolStrips.Count(); i++)
            {
                toolStrips[i].Checked = i == _view;
                toolButtons[i].Checked = toolStrips[i].Checked;
            }
            // Choosing the current view again does nothing; at first show a saved full view needs
            // nothing either.
            if ((pluginConfig.typeView == _view && !_initial) || (_initial && _view == 0))
            {
                return;
            }

            pluginConfig.typeView = _view;
            pluginConfig.Save();

            fileTreeView.BeginUpdate();
            // Roots are cleared first; each case then adds back either TreeNodeMain or the
            // document nodes.
            fileTreeView.Nodes.Clear();
            switch (_view)
            {
                case 0:
                    restoreNodes();
                    fileTreeView.Nodes.Add(TreeNodeMain);
                    break;

                // After restoring, file nodes of the snapshot's file node type are removed from
                // each distinct parent and the documents are attached to those parents directly.
                // With an empty snapshot no root is added and the tree stays empty.
                case 1:
                    restoreNodes();
                    if (publicationNodes.Count > 0)
                    {
                        Type typePFTN = publicationNodes[0].pluginFileTreeNode.GetType();

                        publicationNodes.Select((pn) => { return pn.parent; }).Distinct().ToList().ForEach((parent) =>
                        {
                            clearNodesType(parent.Nodes, typePFTN);                            
                        });

                        publicationNodes.ForEach((pn) =>
                        {
                            pn.mainDocumentTreeNode.Remove();
                            pn.parent.Nodes.Add(pn.mainDocumentTreeNode);
                        });

                        fileTreeView.Nodes.Add(TreeNodeMain);
                    }
                    break;

                // The documents-only view empties every layout, detaches the main document nodes
                // and makes them the tree's roots.
                case 2:
                    publicationNodes.ForEach((pn) =>
                    {
                        pn.layoutTreeNode.Nodes.Clear();
                    });
                    List<TreeNode> mainNodes = publicationNodes.Select((pds) => { return pds.mainDocumentTreeNode; }).ToList();
                    mainNodes.ForEach((tn) =>
                    {
                        tn.Remove();
                    });
                    fileTreeView.Nodes.AddRange(mainNodes.ToArray());
                    break;
            }
            fileTreeView.EndUpdate();
        }        
        #endregion

        /// <summary>
        /// Settings are copied from the dialog and saved to the application settings whichever
        /// button closes it.
        /// </summary>
        private void PrintSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            formPrintSettings.ShowDialog();
            Settings.Default.CurrentPrinter = formPrintSettings.currentPrinter;
            Settings.Default.PrintColor = formPrintSettings.printColor;
            Settings.Default.PrintToFile = formPrintSettings.printToFile;
            Settings.Default.Save();
        }

        private void MenuItemExpotDocPdf_Click(object sender, EventArgs e)
        {
            CommonAloneExport(TypeExport.DocumentPdf);
        }

        private void MenuItemExportDocDwg_Click(object sender, EventArgs e)
        {
            CommonAloneExport(TypeExport.DocumentDwg);
        }

        private void MenuItemExportFileDwg_Click(object sender, EventArgs e)
        {
            CommonAloneExport(TypeExport.FileDwg);
        }

        /// <summary>
        /// Usable from any thread; Invoke runs the update on the UI thread and repaints the status
        /// line at once.
        /// </summary>
        void SetStatusText(string _str)
        {
            this.Invoke((MethodInvoker)delegate
            {
                toolStripStatusLabel1.Text = _str;
                this.Update();
            });
        }

        /// <summary>
        /// Exports every checked document, or every file holding one, into a folder chosen by the
        /// user. Results are collected in a report and shown as one success and one error message
        /// at the end, and the view active before the export is restored afterwards.
        /// </summary>
        private void CommonAllExport(TypeExport _typeAllExport)
        {
            int codeView = -1;
            for (int i = 0; i < toolButtons.Length; i++)
            {
                if (toolButtons[i].Checked)
                {
                    codeView = i;
                    break;
                }
            }
            // Any view other than full (index 0) is switched to full for the duration of the
            // export, for the same reason publication restores nodes: the document list is
            // collected by walking the file/layout structure. codeView stays -1 when no view
            // button is checked.
            if(codeView > 0)
            {
                setupView(0);
            }

            // Only checked documents are exported; with none, no folder is asked for.
            List<PublicationNodes> printDocuments = GetPublicationDocuments();
            if (printDocuments.Count > 0)
            {
                // The folder dialog starts in the directory of the first document's file; an empty
                // answer cancels the export.
                string folder = DialogFF.SelectFolder(Path.GetDirectoryName(printDocuments[0].pluginFileTreeNode.GetFileName()));
                if (!String.IsNullOrWhiteSpace(folder))
                {
                    List<string> files = new List<string>();
                    string fileName;
                    ExportReport report = new ExportReport();

                    progressBar1.Visible = true;
                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = printDocuments.Count;
                    progressBar1.Value = 0;
                    progressBar1.Step = 1;          

                    foreach (PublicationNodes publicationNode in printDocuments)
                    {
                        Plugin2DocumentTreeNode plug = publicationNode.plugin2DocumentTreeNode;
                        if (plug != null)
                        {
                            fileName = publicationNode.pluginFileTreeNode.GetFileName();
                            string dstFileName = String.Empty;
                            switch (_typeAllExport)
                            {
                                case TypeExport.DocumentPdf:
                                    {
                                        // The target is named from the source file name without
                                        // extension, "_" and a document name built from the node
                                        // text, passed through DialogFF.FindNoExistsFile inside
                                        // the chosen folder.
                                        dstFileName = DialogFF.FindNoExistsFile(folder, DialogFF.GetFileNameWithoutExt(fileName) + "_" + DialogFF.CreateDocumentName(plug.Text, ".pdf"));
                                        SetStatusText(String.Format("Экспортируется документ {0}", dstFileName));
                                    
                                        {
                                            #region PDF export

                                            // A stamp scale of 0 is sent as 1. The last argument
                                            // is true unless the document's state is PARTINFO, and
                                            // a true result from this call is recorded as an
                                            // error.
                                            if (ExportCustomSizePDF.Export(fileName,
                                                                    plug.LayoutId,
                                                                    plug.Area,
                                                                    plug.StampScale == 0 ? 1 : plug.StampScale,
                                                                    Path.Combine(folder, dstFileName),
                                                                    EvalState(plug) != StateDTN.PARTINFO))
                                            {


                                            #endregion

                                                report.reportError += String.Format("\r\nПри экспорте документа {0} возникла ошибка.", dstFileName);
                                            }
                                            else
                                            {
                                                report.reportRight += String.Format("\r\nЭкспорт документа {0} успешно завершён.", dstFileName);
                                            }
                                        }
                                    
                                    } break;
                            
                                case TypeExport.FileDwg:
                                    {
                                        #region If-ы

                                        // Several documents may come from one file; the list of
                                        // handled files makes each source file export only once.
                                        if (!files.Contains(fileName))
                                        {
                                            files.Add(fileName);
                                            dstFileName = DialogFF.FindNoExistsFile(folder, DialogFF.CreateDocumentName(DialogFF.GetFileNameWithoutExt(fileName), Path.GetExtension(fileName)));
                                            SetStatusText(String.Format("Экспортируется файл {0}", Path.GetFileName(fileName)));

                                            #region File export

                                            ExportFile(fileName, Path.Combine(folder, dstFileName), report);

                                            #endregion
                                        }

                                        #endregion
                                    }break;
                            
                                case TypeExport.DocumentDwg:
                                    {                                    

                                        #region If-ы

                                        dstFileName = DialogFF.FindNoExistsFile(folder, DialogFF.GetFileNameWithoutExt(fileName) + "_" + DialogFF.CreateDocumentName(plug.Text, ".dwg"));
                                        SetStatusText(String.Format("Экспортируется документ {0}", dstFileName));

                                        #region Document export

                                        ExportDocument(plug, fileName, Path.Combine(folder, dstFileName), report);

                                        #endregion

                                        #endregion
                                    }break;
                            }
                        }
                        // The bar steps once per document, including documents of a file that was
                        // already exported.
                        progressBar1.PerformStep();
                    }
                    if (!String.IsNullOrWhiteSpace(report.reportRight))
                    {
                        displayMessage(report.reportRight, MessageBoxIcon.Asterisk);
                    }
                    if (!String.IsNullOrWhiteSpace(report.reportError))
                    {
                        displayMessage(report.reportError, MessageBoxIcon.Error);
                    }

                    progressBar1.Value = 0;
                }
            }
            if (codeView > 0)
            {
                setupView((byte)codeView);
            }        
        }

        /// <summary>
        /// A document under a main document node takes the main node's state; otherwise its own. A
        /// null node counts as HASINFO.
        /// </summary>
        RecognizeInterface.StateDTN EvalState(Plugin2DocumentTreeNode _documentNode)
        {
            if (_documentNode != null)
            {
                MainDocumentTreeNode mainDocumentTreeNode = _documentNode.Parent as MainDocumentTreeNode;
                if (mainDocumentTreeNode != null)
                {
                    return mainDocumentTreeNode.state;
                }
                else
                {
                    return _documentNode.state;
                }
            }
            return RecognizeInterface.StateDTN.HASINFO;
        }

        /// <summary>
        /// Exports the selected document, or its whole file, to a path picked in a save dialog that
        /// starts in the source file's folder; an empty answer skips the export.
        /// </summary>
        private void CommonAloneExport(TypeExport _typeAllExport)
        {   
            Plugin2DocumentTreeNode plugin2DocumentTreeNode = fileTreeView.SelectedNode as Plugin2DocumentTreeNode;
            PluginFileTreeNode pluginFileTreeNode = fileTreeView.treeView_findDatabaseNode(plugin2DocumentTreeNode) as PluginFileTreeNode;
            if (plugin2DocumentTreeNode != null && pluginFileTreeNode != null)
            {
                string fileName = pluginFileTreeNode.GetFileName();
                if (String.IsNullOrEmpty(fileName))
                {
                    return;
                }

                string filePath;
                switch (_typeAllExport)
                {
                    case TypeExport.DocumentPdf:
                        filePath = DialogFF.SaveFile(Path.GetDirectoryName(fileName), "pdf", DialogFF.GetFileNameWithoutExt(fileName) + "_" + DialogFF.CreateDocumentName(plugin2DocumentTreeNode.Text, ".pdf"));
                        if (!String.IsNullOrWhiteSpace(filePath))
                        {
                            #region PDF export

                            // A false result is treated as success and the new PDF is opened with
                            // its associated program, ignoring start errors. The stamp scale is
                            // passed as stored, without the fallback used in the bulk export.
                            if (!ExportCustomSizePDF.Export(fileName,
                                                                    plugin2DocumentTreeNode.LayoutId,
                                                                    plugin2DocumentTreeNode.Area,
                                                                    plugin2DocumentTreeNode.StampScale,
                                                                    filePath,
                                                                    EvalState(plugin2DocumentTreeNode) != StateDTN.PARTINFO))
                            {
                                #endregion

                                displayMessage(String.Format("Экспорт документа {0} успешно завершён.", filePath), MessageBoxIcon.Asterisk);
                                try
                                {
                                    System.Diagnostics.Process.Start(filePath);
                                }
                                catch (Exception)
                                {
                                    
                                }
                            }
                            else
                            {
                                displayMessage(String.Format("При экспорте документа {0} возникла ошибка.", filePath), MessageBoxIcon.Error);
                            }
                        }
                        return;

                    case TypeExport.FileDwg:
                        // Substring(1) drops the leading dot, so ".dwg" becomes the "dwg" filter.
                        filePath = DialogFF.SaveFile(Path.GetDirectoryName(fileName), Path.GetExtension(fileName).Substring(1), fileName);
                        if (!String.IsNullOrWhiteSpace(filePath))
                        {
                            #region File export

                            ExportFile(fileName, filePath);

                            #endregion
                        }
                        return;

                    case TypeExport.DocumentDwg:
                        filePath = DialogFF.SaveFile(Path.GetDirectoryName(fileName), "dwg", DialogFF.GetFileNameWithoutExt(fileName) + "_" + DialogFF.CreateDocumentName(plugin2DocumentTreeNode.Text, ".dwg"));
                        if (!String.IsNullOrWhiteSpace(filePath))
                        {
                            #region Document export

                            ExportDocument(plugin2DocumentTreeNode, fileName, filePath);
                            #endregion
                        }
                        return;

                    default:
                        return;
                }                
            }
        }

        /// <summary>
        /// Writes the document's layout area to a new DWG. Success or failure goes into the report
        /// when one is given, otherwise into a message box; only the return value tells the caller
        /// which happened.
        /// </summary>
        bool ExportDocument(Plugin2DocumentTreeNode _documentNode, string _srcFileName, string _dstFileName, ExportReport _exportReport = null)
        {
            bool success = true;    
            string str;
            try
            {
                #region Document export
                DWGExporter.ExportDocument(_srcFileName, _dstFileName, _documentNode.LayoutId, _documentNode.Area);
                #endregion
                str = String.Format("Экспорт документа {0} успешно завершён.", _dstFileName);
                if (_exportReport != null)
                {
                    _exportReport.reportRight += "\r\n" + str;
                }
                else
                {
                    displayMessage(str);
                }
            }
            catch (Exception e)
            {
                success = false;
                str = String.Format("При экспорте {0} возникли ошибки:\n{1}", _dstFileName, e.ToString());
                if (_exportReport != null)
                {
                    _exportReport.reportError += "\r\n" + str;
                }
                else
                {
                    displayMessage(str, MessageBoxIcon.Error);
                }
            }

            return success;
        }

        /// <summary>
        /// Copies a whole DWG through the exporter and reports like ExportDocument, but returns
        /// nothing.
        /// </summary>
        void ExportFile(string _srcFileName, string _dstFileName, ExportReport _exportReport = null)
        {
            try
            {
                // Fonts are looked up first in the configured fonts folder, then in the plugin's
                // own directory.
                List<string> fonts = new List<string>(){pluginConfig.absoluteFontsPath, PluginConfig.GetLocationDirectory() };
                DWGExporter.ExportFile(_srcFileName, _dstFileName, fonts);
                string str = String.Format("Экспорт файла {0} успешно завершён.", _dstFileName);
                if (_exportReport != null)
                {
                    _exportReport.reportRight += "\r\n" + str;
                }
                else
                {
                    displayMessage(str);
                }
            }
            catch (Exception e)
            {
                string str = String.Format("При экспорте файла {0} возникли ошибки:\n{1}", _dstFileName, e.ToString());
                if (_exportReport != null)
                {
                    _exportReport.reportError += "\r\n" + str;
                }
                else
                {
                    displayMessage(str, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Accumulates the result lines of a bulk export, each prefixed with a line break, so the
        /// two messages can be shown at the end.
        /// </summary>
        class ExportReport
        {
            public string reportRight = "";
            public string reportError = "";
        }

        /// <summary>
        /// One snapshot entry: the document's file, layout and top node, plus the file's parent.
        /// The top node is either a main document node or a document node, and the links are kept
        /// so restoreNodes can rebuild the structure after a layout change.
        /// </summary>
        public class PublicationNodes
        {
            public TreeNode parent;
            public PluginFileTreeNode pluginFileTreeNode;
            public LayoutTreeNode layoutTreeNode;
            public TreeNode mainDocumentTreeNode;

            /// <summary>
            /// Resolves the document to print: the inner document of a main document node, or the
            /// top node itself; any other type gives null.
            /// </summary>
            public Plugin2DocumentTreeNode plugin2DocumentTreeNode
            {
                get
                {
                    MainDocumentTreeNode mdtn = mainDocumentTreeNode as MainDocumentTreeNode;
                    if (mdtn != null)
                    {
                        return mdtn.RBDocumentNode as Plugin2DocumentTreeNode;
                    }
                    return mainDocumentTreeNode as Plugin2DocumentTreeNode;
                }
            }
        }

        /// <summary>
        /// Shows a message box titled "Информация", scoped by a CenterWinDialog for this form.
        /// </summary>
        void displayMessage(string _message, MessageBoxIcon _messageBoxIcon = MessageBoxIcon.Asterisk, MessageBoxButtons _messageBoxButtons = MessageBoxButtons.OK)
        {
            using (new CenterWinDialog(this))
            {
                MessageBox.Show(_message, "Информация", _messageBoxButtons, _messageBoxIcon);
            }
        }

        /// <summary>
        /// Starts at 1, so a zero value matches no kind and falls to the default case in
        /// CommonAloneExport.
        /// </summary>
        enum TypeExport : byte
        {
            DocumentPdf = 1,
            DocumentDwg = 2,
            FileDwg = 3
        }

        private void MenuItemExportAllPDF_Click(object sender, EventArgs e)
        {
            CommonAllExport(TypeExport.DocumentPdf);
        }

        private void MenuItemExportAllDocsDwg_Click(object sender, EventArgs e)
        {
            CommonAllExport(TypeExport.DocumentDwg);
        }

        private void MenuItemExportAllFilesDwg_Click(object sender, EventArgs e)
        {
            CommonAllExport(TypeExport.FileDwg);
        }

        private void PrintToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintXPS();
        }

        /// <summary>
        /// Prints the selected document's area from the preview control to the printer chosen in
        /// the print settings, using the checks of showPrintMenu. The stamp scale falls back to 1
        /// when it is not positive.
        /// </summary>
        public void PrintXPS()
        {
            Plugin2DocumentTreeNode plugin2DocumentTreeNode = fileTreeView.SelectedNode as Plugin2DocumentTreeNode;
            PluginFileTreeNode pluginFileTreeNode = fileTreeView.treeView_findDatabaseNode(plugin2DocumentTreeNode) as PluginFileTreeNode;
            if (viewControl.Visible && 
                plugin2DocumentTreeNode != null && 
                pluginFileTreeNode != null && 
                plugin2DocumentTreeNode.Area != null && 
                pluginFileTreeNode.GetFileName() != null && 
                ReaderFileFormat.isFormatDWG(pluginFileTreeNode.GetFileName()))
                {

                Printing printing = new Printing();
                printing.onDocumentPrint = null;
                string prnFile = String.Empty;
                if (formPrintSettings.printToFile)
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.FileName = plugin2DocumentTreeNode.Name;

                    // For a printer whose name contains "xps" in any case, the dialog offers only
                    // XPS files.
                    if (formPrintSettings.currentPrinter.ToLower().IndexOf("xps") >= 0)
                    {
                        saveFileDialog.Filter = "Документы XPS|*.xps";
                        saveFileDialog.AddExtension = true;
                    }
                    // Cancelling the dialog leaves the file name empty and printing still goes
                    // ahead.
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        prnFile = saveFileDialog.FileName;
                    }
                }

                printing.Print(viewControl, plugin2DocumentTreeNode.Area, plugin2DocumentTreeNode.StampScale > 0 ? plugin2DocumentTreeNode.StampScale : 1, false, prnFile, formPrintSettings.printColor, formPrintSettings.currentPrinter, _isVector: true, _showPrint: true, _thickness: plugin2DocumentTreeNode.pluginDocument.Thickness);
            }
        }

    }
}
