/*
 * Builds DataBaseParam records from plugin documents, either for one document or by walking a
 * TreeView branch. The walk collects one record from each PluginDocumentTreeNode it reaches and
 * descends only through nodes of other types.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CommonPlugin;

namespace LogicPlugin
{
    public class PluginDataBase
    {
        /// <summary>
        /// Returns null for a null document. Otherwise it fills the section, takes the name from
        /// the Props entry keyed by the code attribute and the page from the "Лист" entry, and uses
        /// "" for either entry when it is missing.
        /// </summary>
        public static DataBaseParam GetDBParam(PluginDocument _pluginDocument)
        {
            DataBaseParam dbCommonParam = null;

            if (_pluginDocument != null)
            {
                dbCommonParam = new DataBaseParam();
                dbCommonParam.m_section = _pluginDocument.Section;
                CustomProperty customProperty;
                if (_pluginDocument.Props.TryGetValue(PluginDocument.Attributes.Code, out customProperty))
                {
                    dbCommonParam.m_name = customProperty.Value.ToString();
                }
                else
                {
                    dbCommonParam.m_name = "";
                }
                if (_pluginDocument.Props.TryGetValue("Лист", out customProperty))
                {
                    dbCommonParam.m_page = customProperty.Value.ToString();
                }
                else
                {
                    dbCommonParam.m_page = "";
                }
                dbCommonParam.m_parentUid = _pluginDocument.parentUid;
            }

            return dbCommonParam;
        }

        /// <summary>
        /// Appends to the caller's list in depth-first order. A PluginDocumentTreeNode ends its
        /// branch, so its children are never visited. A node whose DBItem is not a PluginDocument
        /// adds nothing, because GetDBParam then receives null.
        /// </summary>
        public static void GetDBParams(TreeNode _treeNode, ref List<DataBaseParam> _DBParams)
        {
            if (_treeNode == null)
            {
                return;
            }

            var node = _treeNode as PluginDocumentTreeNode;
            if (node != null) 
            {
                DataBaseParam param = GetDBParam(node.DBItem as PluginDocument);
                if (param != null)
                {
                    _DBParams.Add(param);
                }
            }
            else if (_treeNode.Nodes.Count > 0)
            {
                foreach (TreeNode tn in _treeNode.Nodes)
                {
                    GetDBParams(tn, ref _DBParams);
                }
            }
        }
    }
}
