/*
 * Declares the shared base for plugin objects and the document-history record. PluginObject
 * carries the product id, version id and parent uid. Its Copy and GetUniquieId methods use only
 * ProductID and VersionID. PluginDocumentHistory adds a version number, the document it belongs to
 * and a change reason.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace LogicPlugin
{
    public abstract class PluginObject
    {
        [Browsable(false)]
        public string ProductID { get; set; }
        [Browsable(false)]
        public int VersionID { get; set; }

        [Browsable(false)]
        public abstract string Type { get; }

        /// <summary>
        /// Starts empty rather than null. SectionEditor tests this field with IsNullOrWhiteSpace to
        /// decide how a chosen section is applied.
        /// </summary>
        public string parentUid = String.Empty;

        public const string c_uniquieSplitter = "|";
        
        /// <summary>
        /// Copies only the identity members. parentUid and the members of derived types are left
        /// unchanged.
        /// </summary>
        public virtual void Copy(PluginObject _pluginObject)
        {
            ProductID = _pluginObject.ProductID;
            VersionID = _pluginObject.VersionID;
        }

        /// <summary>
        /// The base id is just ProductID. The splitter constant is presumably for derived types
        /// that join several parts, but no such type is shown.
        /// </summary>
        public virtual string GetUniquieId()
        {
            return ProductID;
        }
    }

    /// <summary>
    /// Links a version number and change reason to the product id and version id of a document.
    /// </summary>
    public class PluginDocumentHistory : PluginObject
    {
        public const string PluginType = "#История документа";

        public override string Type
        {
            get { return PluginType; }
        }

        public static class Attributes
        {
            public const string ChangeReason = "#Причина изменения";
        }

        public int VersionNumber { get; set; }
        public string DocumentProductID { get; set; }
        public int DocumentVersionID { get; set; }
        public string ChangeReason { get; set; }

        public PluginDocumentHistory()
        {
            ChangeReason = "";
        }
    }
}
