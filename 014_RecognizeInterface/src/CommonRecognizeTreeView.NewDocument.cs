using System.Windows.Forms;
using RecognizeLib;

namespace RecognizeInterface
{
    public partial class CommonRecognizeTreeView
    {
        /// <summary>Индекс изображения нового документа (the document image, "4.gif").</summary>
        protected int ImageList_New = 1;

        /// <summary>
        /// Adds a recognised document under the layout node. A second document of the same name
        /// turns the first into a main node, and the new one becomes its next variant.
        /// </summary>
        protected virtual void NewDocument(DocumentParam _documentParam, TreeNode _layoutNode)
        {
            recognizedDocument = null;
            if (_layoutNode == null)
                return;

            string name = _documentParam.name;
            TreeNode parentNode = null;
            bool isNew = FindParentNode(_layoutNode, ref name, ref parentNode);

            recognizedDocument = CreateDocument(_documentParam, !isNew);
            recognizedDocument.Text = name;
            recognizedDocument.isRecognized = _documentParam.isRecognized;
            recognizedDocument.dbId = _documentParam.dbId;
            recognizedDocument.ImageIndex = 1;
            recognizedDocument.SelectedImageIndex = 1;
            parentNode.Nodes.Add(recognizedDocument);
            recognizedDocument.state = (StateDTN)_documentParam.state;
        }
    }
}
