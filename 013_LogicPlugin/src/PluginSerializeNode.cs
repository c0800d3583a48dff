/*
 * Serializes a PluginDocument's own fields and its recognised properties as short-named XML
 * elements. The constructor copies the product id, parent uid, section, default name and thickness
 * as text, plus each non-null property as a key/value pair, and then fills the document's
 * properties from GlobalDocument. Build copies the stored fields back onto a given document and
 * replays each pair through PluginTreeBuilder.FillDocument.
 */
using CommonPlugin;
using DataBaseCom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LogicPlugin
{
    [Serializable]
    [XmlType("pr")]
    public class PairKV
    {
        // key/value
        public string k;
        public string v;
    }

    [XmlType("PDS")]
    [Serializable]
    public class PluginDocumentSerialize
    {
        public string ProductID;
        public string pUId; //parentUid
        public string sec; //раздел
        public string dfdn; //default file name
        public string thickn; //толщина документа в мм.

        /// <summary>
        /// Pairs store the property name rather than its dictionary key, so a name that had a
        /// duplicate-key suffix is saved under its plain name.
        /// </summary>
        public List<PairKV> props = new List<PairKV>();

        [XmlIgnore]
        public PluginDocument pluginDocument = null;

        public PluginDocumentSerialize() : base()
        { }

        public PluginDocumentSerialize(PluginDocument _pluginDocument) : base()
        {
            pluginDocument = _pluginDocument;
            ProductID = _pluginDocument.ProductID;
            pUId = _pluginDocument.parentUid;
            sec = _pluginDocument.Section;
            dfdn = _pluginDocument.defaultDocumentName;
            thickn = _pluginDocument.Thickness.ToString();
            // Property values are written with ToString, so a typed value comes back as text after
            // a round trip.
            foreach (KeyValuePair<string, CustomProperty> kvp in _pluginDocument.Props) { CustomProperty property = kvp.Value;
                if (property != null)
                {
                    props.Add(new PairKV()
                    {
                        k = property.Name,
                        v = property.Value.ToString()
                    });
                }
            }
            // Запись в документ свойств из singleton
            GlobalDocument.fillProperties(pluginDocument);
        }

        public void Build(PluginDocument _pluginDocument)
        {
            if (_pluginDocument != null)
            {
                pluginDocument = _pluginDocument;
                _pluginDocument.ProductID = ProductID;
                _pluginDocument.parentUid = pUId;
                _pluginDocument.Section = sec;
                _pluginDocument.defaultDocumentName = dfdn;
                try
                {
                    // Thickness text that does not parse, including null, falls back to 100.
                    _pluginDocument.Thickness = Int32.Parse(thickn);
                }
                catch (Exception)
                {
                    _pluginDocument.Thickness = 100;
                }
                // Replaying through FillDocument re-derives Code, Page, Name and Sequence and adds
                // each property again with duplicate-key suffixing. Calling Build twice on the
                // same document therefore adds suffixed copies of every property.
                foreach (PairKV kvp in props)
                {
                    PluginTreeBuilder.FillDocument(kvp.k, kvp.v, pluginDocument);
                }
            }
        }
    }
}
