/*
 * Keeps a static, process-wide cache of document properties keyed by document code. addDocument
 * queues documents, fillProperties moves the queued documents' property copies into the cache and
 * empties the queue, and prepareProperties later copies cached properties into a document that
 * lacks them. A document is therefore visible to prepareProperties only after fillProperties() has
 * run since it was queued.
 */
using System.Collections.Generic;
using System.Linq;

namespace LogicPlugin
{
    class GlobalDocument
    {
        protected static List<PluginDocument> documents = new List<PluginDocument>();

        /// <summary>
        /// База связки свойств и id документа
        /// </summary>
        protected static Dictionary<string, Dictionary<string, CustomProperty>> 
            m_properties = 
            new Dictionary<string, Dictionary<string, CustomProperty>>();

        /// <summary>
        /// Null documents are ignored. A document with a blank code is always queued. Any other
        /// document is queued only when its code has no cache entry yet and no queued document
        /// already has that code.
        /// </summary>
        public static void addDocument(PluginDocument _pluginDocument)
        {
            if (_pluginDocument != null)
            {
                if (string.IsNullOrWhiteSpace(_pluginDocument.Code))
                {
                    documents.Add(_pluginDocument);
                }
                else if (!m_properties.ContainsKey(_pluginDocument.Code))
                {
                    if (!documents.Any(doc => doc.Code == _pluginDocument.Code))
                    {
                        documents.Add(_pluginDocument);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any cached entry for the code with a fresh copy of the document's Props. Later
        /// edits to the document therefore do not reach the cache.
        /// </summary>
        public static void fillProperties(PluginDocument _doc)
        {
            if (m_properties.ContainsKey(_doc.Code))
            {
                m_properties.Remove(_doc.Code);
            }

            m_properties.Add(_doc.Code, _doc.GetProperties());
        }

        /// <summary>
        /// Flushes the queue: each queued document's properties are cached under its code, and a
        /// later queued document with the same code overwrites an earlier one.
        /// </summary>
        public static void fillProperties()
        {
            documents.ForEach(doc => fillProperties(doc));
            documents.Clear();
        }

        /// <summary>
        /// Adds each cached property the document does not already have, skipping the sheet key
        /// "Лист" and keeping existing values. Returns true only when the code was found in the
        /// cache.
        /// </summary>
        public static bool prepareProperties(PluginDocument _pluginDocument)
        {
            if (_pluginDocument != null)
            {
                if (m_properties.ContainsKey(_pluginDocument.Code))
                {
                    foreach (var prop in m_properties[_pluginDocument.Code])
                    {
                        if (prop.Key != "Лист" && 
                            !_pluginDocument.Props.ContainsKey(prop.Key))
                        {
                            _pluginDocument.Props.
                                Add(prop.Key, new CustomProperty(prop.Value));
                        }
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
