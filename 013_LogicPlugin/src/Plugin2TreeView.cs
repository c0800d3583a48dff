/*
 * Tree view for this plugin's recognition results, built on a common recognition tree. It finds
 * the file node that owns a document through a lookup delegate supplied by the caller, falls back
 * to a base search by type name, and uses that file's name to open the document in the view
 * control. Recognition callbacks create Plugin2DocumentTreeNode documents, mark new ones with the
 * new-document image, and apply the main-document choice and the state. Each recognised stamp
 * field is routed into the document's PluginDocument through PluginTreeBuilder.FillDocument, and
 * the target is whatever recognizedDocument refers to when the field arrives.
 */
using RecognizeCtrls;
using RecognizeInterface;
using RecognizeLib;
using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace LogicPlugin
{
    public class Plugin2TreeView : CommonRecognizeTreeView
    {
        /// <summary>
        /// Optional lookup from the caller; when it is null or returns null,
        /// treeView_findDatabaseNode falls back to findBaseNode.
        /// </summary>
        private FindDatabaseNode findDatabaseNode = null;

        public Plugin2TreeView(ViewControl _viewControl, ChangeState _changeState, FindDatabaseNode _findDatabaseNode)
            : base(_viewControl)
        {
            changeState = _changeState;
            findDatabaseNode = _findDatabaseNode;
        }

        public override TreeNode treeView_findDatabaseNode(TreeNode _treeNode)
        {
            TreeNode result = null;
            if (findDatabaseNode != null)
            {
                result = findDatabaseNode(_treeNode);
            }
            if (result == null)
            {
                result = findBaseNode(_treeNode, "PilotIceFileTreeNode");
            }
            return result;
        }

        /// <summary>
        /// Only CommonDocumentTreeNode items are opened, and only when a view control exists; the
        /// method returns false on every path, including after a document has been opened.
        /// </summary>
        public override bool PrepareNode(TreeNode _treeNode, bool _isShow = true)
        {
            if (_treeNode is CommonDocumentTreeNode && viewControl != null)
            {
                CommonPlugin.PluginFileTreeNode pluginFileTreeNode = treeView_findDatabaseNode(_treeNode) as CommonPlugin.PluginFileTreeNode;

                if (pluginFileTreeNode == null) return false;

                // The file name comes from the owning file node, while the layout id and the area
                // come from the document node itself.
                viewControl.documentOpen(pluginFileTreeNode.GetFileName(), ((CommonDocumentTreeNode)_treeNode).LayoutId, ((CommonDocumentTreeNode)_treeNode).Area, false);
            }
            return false;
        }

        protected override ImageList CreateImageList()
        {
            ImageList result = base.CreateImageList();

            // Resources are looked up by the assembly name plus .Properties.Resources, so renaming
            // the assembly or moving the resource class changes this lookup.
            Assembly a = typeof(Plugin2TreeView).Assembly;
            string name = a.GetName().Name + ".Properties.Resources";
            ResourceManager rm = new ResourceManager(name, a);

            // Adds one image to the base list under the key 4np.png, taken from the resource named
            // np4.
            result.Images.Add("4np.png", (Bitmap)rm.GetObject("np4"));

            return result;
        }

        protected override DocumentTreeNode CreateDocument(DocumentParam _documentParam, bool _isRadioButton = false)
        {
            // Documents made here are Plugin2DocumentTreeNode, whose pluginDocument is what
            // onTextFound fills; the stamp id, scale and offsets pass through unchanged.
            return new Plugin2DocumentTreeNode(_documentParam.name, _documentParam.layoutId, _documentParam.area,
                                               _documentParam.stampId, _documentParam.stampScale,
                                               _documentParam.stampOffsetX, _documentParam.stampOffsetY, _isRadioButton);
        }

        public override void onNewDocument(DocumentParam _documentParam)
        {
            base.onNewDocument(_documentParam);

            if (recognizedDocument != null)
            {
                // Gives the newly created document the new-document image in both normal and
                // selected state.
                recognizedDocument.ImageIndex = ImageList_New;
                recognizedDocument.SelectedImageIndex = ImageList_New;
            }
        }

        public override void onNewDocument(DocumentParam _documentParam, TreeNode _treeNode)
        {
            // Unlike the single-argument overload, this one calls NewDocument directly and sets no
            // new-document image.
            NewDocument(_documentParam, _treeNode);

            if (recognizedDocument != null)
            {
                MainDocumentTreeNode mainDocumentTreeNode = recognizedDocument.Parent as MainDocumentTreeNode;

                if (mainDocumentTreeNode != null)
                {
                    // The numeric state is cast through int to StateDTN, so the two enums need
                    // matching numeric values for the state to carry over.
                    mainDocumentTreeNode.state = (StateDTN)((int)_documentParam.state);
                    // The main document changes only when the parameter asks for it, the document
                    // is not already main and a radio button exists. The radio button is unchecked
                    // before ChangeMainNode and checked after it.
                    if (_documentParam.isMain && mainDocumentTreeNode.GetIndex() != recognizedDocument.Index && mainDocumentTreeNode.RBDocumentNode != null)
                    {
                        mainDocumentTreeNode.RBDocumentNode.Checked = false;
                        mainDocumentTreeNode.ChangeMainNode(recognizedDocument);
                        mainDocumentTreeNode.RBDocumentNode.Checked = true;
                    }
                }
                else
                {
                    recognizedDocument.state = (StateDTN)((int)_documentParam.state);
                }
            }
        }

        public override void onTextFound(StampFieldParam _stampFieldParam)
        {
            // Fields with an empty name or an empty value are dropped before any document is
            // touched.
            if (_stampFieldParam.name.Length == 0 || _stampFieldParam.value.Length == 0)
            {
                return;
            }

            // Fields arriving while the current document is not a Plugin2DocumentTreeNode are
            // ignored.
            Plugin2DocumentTreeNode docNode = recognizedDocument as Plugin2DocumentTreeNode;
            if (docNode == null)
            {
                return;
            }

            PluginTreeBuilder.FillDocument(_stampFieldParam.name, _stampFieldParam.value, docNode.pluginDocument);
            // --- Записываем в наименование - наименование из второй строки поэтому анализируем - вторую строку и значение наименование   
            // --- (Соответственно, сначала распознается вторая строка, а потом наименование)
            if (_stampFieldParam.stampId == 2 && _stampFieldParam.name == "Наименование изделия")
                PluginTreeBuilder.FillDocument(PluginTreeBuilder.c_fieldPilotICEDocumentName, _stampFieldParam.value, docNode.pluginDocument);
            else if (_stampFieldParam.stampId == 3 && _stampFieldParam.name == "Наименование")
                PluginTreeBuilder.FillDocument(PluginTreeBuilder.c_fieldPilotICEDocumentName, _stampFieldParam.value, docNode.pluginDocument);

            // A document is registered with GlobalDocument here only when the document-name field
            // arrives; stamps without that field do not register their document at this point.
            if (_stampFieldParam.name == PluginTreeBuilder.c_fieldDocumentName)
            {
                GlobalDocument.addDocument(docNode.pluginDocument);
            }
        }
    }
}
