/*
 * Converts a plugin file's tree of layout nodes to and from XML text. The constructor walks the
 * file node's direct children, keeps only LayoutTreeNode ones and wraps each in a
 * LayoutSerializeNode, which in turn captures that layout's documents. Serialize then writes the
 * whole graph with XmlSerializer. Deserialize reads such text back into detached objects whose
 * tree-node references are empty, so Build must then be called with a target PluginFileTreeNode to
 * recreate the layout and document nodes under it. When serialization fails, the error is shown in
 * a message box and an empty string is returned instead of an exception being thrown.
 */
using CommonPlugin;
using RecognizeInterface;
using RecognizeLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace LogicPlugin
{
    [XmlType("FSN")]
    [Serializable]
    public class FileSerializeNode
    {
        /// <summary>
        /// Only this list reaches the XML; the tree-node reference below is ignored, so a
        /// deserialized instance has layouts but no live node until Build runs.
        /// </summary>
        public List<LayoutSerializeNode> layouts = new List<LayoutSerializeNode>();

        [XmlIgnore]
        public PluginFileTreeNode pluginFileTreeNode = null;

        public FileSerializeNode()
        { }

        public FileSerializeNode(PluginFileTreeNode _pluginFileTreeNode)
        {
            pluginFileTreeNode = _pluginFileTreeNode;
            foreach (TreeNode tNode in _pluginFileTreeNode.Nodes)
            {
                LayoutTreeNode curNode = tNode as LayoutTreeNode;
                if (curNode != null)
                {
                    Add(curNode);
                }
            }
        }

        public void Add(LayoutTreeNode _layoutTreeNode)
        {
            // Duplicates are detected by reference to the wrapped tree node, so adding the same
            // LayoutTreeNode twice keeps one entry; null is skipped without error.
            if (_layoutTreeNode != null && !layouts.Any(layout => object.ReferenceEquals(layout.layoutTreeNode, _layoutTreeNode)))
            {
                layouts.Add(new LayoutSerializeNode(_layoutTreeNode));
            }
        }

        public void Build(PluginFileTreeNode _pluginFileTreeNode)
        {
            pluginFileTreeNode = _pluginFileTreeNode;
            if (pluginFileTreeNode != null)
            {
                // Each layout adds its own LayoutTreeNode under the file node in list order, so
                // the rebuilt children follow the saved order.
                layouts.ForEach(layout => layout.Build(pluginFileTreeNode));
            }
            // After rebuilding, the file node is set to the wait-for-edit state and given image 1
            // for both normal and selected display.
            pluginFileTreeNode.State = DataBaseCom.StateRecognize.WaitEdit;
            pluginFileTreeNode.ImageIndex = 1;
            pluginFileTreeNode.SelectedImageIndex = pluginFileTreeNode.ImageIndex;
        }

        public static FileSerializeNode Deserialize(string _value)
        {
            XmlSerializer ser = new XmlSerializer(typeof(FileSerializeNode));
            // With DTD processing prohibited and no resolver set, the reader does not expand DTDs
            // or fetch external resources; malformed text makes Deserialize throw to the caller.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            return (ser.Deserialize(XmlReader.Create(new StringReader(_value), settings)) as FileSerializeNode);
        }
        public string Serialize()
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(FileSerializeNode));
                StringBuilder sb = new StringBuilder();
                ser.Serialize(new StringWriter(sb), this);
                return sb.ToString();
            }
            catch (Exception ex)
            {
                DumpException(ex);
            }

            return String.Empty;
        }

        public static void DumpException(Exception ex)
        {
            // Builds one text block holding the outer exception's details, then those of its
            // direct inner exception if there is one; exceptions nested deeper are not included.
            string messageBoxVar = "";
            messageBoxVar = messageBoxVar + "--------- Outer Exception Data ---------\r\n";
            WriteExceptionInfo(ref messageBoxVar, ex);
            ex = ex.InnerException;
            if (ex != null)
            {
                messageBoxVar = messageBoxVar + "--------- Inner Exception Data ---------\r\n";
                WriteExceptionInfo(ref messageBoxVar, ex);
                ex = ex.InnerException;
            }
            System.Windows.Forms.MessageBox.Show(messageBoxVar);
        }
        public static void WriteExceptionInfo(ref string _value, Exception ex)
        {
            _value = _value + string.Format("Message: {0}\r\n", ex.Message);
            _value = _value + string.Format("Exception Type: {0}\r\n", ex.GetType().FullName);
            _value = _value + string.Format("Source: {0}\r\n", ex.Source);
            _value = _value + string.Format("StrackTrace: {0}\r\n", ex.StackTrace);
            _value = _value + string.Format("TargetSite: {0}\r\n", ex.TargetSite);
        }
    }
}
