/*
 * Turns field name/value pairs, whether recognised or read from files, into PluginDocument data
 * and tree nodes. FillDocument is the shared entry point: it maps a few known field names onto
 * typed document members and always records the pair as a read-only property, suffixing the key
 * through EvalDuplicateKey when the name is already present. makeXPSTreeNodes builds documents
 * from side files next to each listed path, feeds each name=value line through FillDocument and
 * places the resulting node under the section node the plugin returns. makeXPSTreeNode builds one
 * document directly from a list of stamp fields, reading the known fields itself and then adding
 * all fields as properties.
 */
using RecognizeInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LogicPlugin
{
    public class PluginTreeBuilder
    {
        /// <summary>
        /// Separator placed between a field name and a counter so that repeated names become unique
        /// dictionary keys.
        /// </summary>
        public const string c_DuplicateKey = "_d_";

        public const string c_fieldDocumentName = "Наименование документа";
        public const string c_fieldPilotICEDocumentName = "Имя документа в Pilot-ICE";
        public const string c_fieldDocumentPage = "Лист";
        
        /// <summary>
        /// Tries the bare name first, then the name plus separator plus 1, 2 and so on until a free
        /// key is found; for example, with X and X_d_1 already present it returns X_d_2.
        /// </summary>
        public static string EvalDuplicateKey(PluginDocument _doc, string _fieldName)
        {
            string key = _fieldName;
            int num = 1;
            while (_doc.Props.ContainsKey(key))
            {
                key = _fieldName + c_DuplicateKey + num.ToString();
                num++;
            }

            return key;
        }

        public static void FillDocument(string _fieldName, string _fieldValue, PluginDocument _doc)
        {
            if (_fieldName == "Обозначение документа")
            {
                // Code is set only when the pattern matches somewhere in the value; a value that
                // does not match is still kept as a property below.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(\d+)-.+-([А-Яа-я\.]+)(:?\.ТЧ)?_?");
                System.Text.RegularExpressions.Match m = regex.Match(_fieldValue);
                if (m.Success)
                {
                    _doc.Code = _fieldValue; // Обозначение
                }
            }
            else if (_fieldName == c_fieldDocumentPage)
            {
                // A page that is not a whole number sets NO_PAGE rather than keeping the earlier
                // value.
                int result = -1;
                if (Int32.TryParse(_fieldValue, out result))
                {
                    _doc.Page = result;
                }
                else
                {
                    _doc.Page = PluginDocument.Attributes.NO_PAGE;
                }
            
            }
            else if (_fieldName == c_fieldDocumentName)
            {
                // Names longer than 100 characters are cut to their first 100 characters.
                _doc.Name = _fieldValue.Substring(0, Math.Min(_fieldValue.Length, 100)); // Наименование
            }
            else if (_fieldName == "Последовательность документа")
            {
                // A sequence that fails to convert leaves the previous Sequence unchanged.
                try { _doc.Sequence = Convert.ToInt32(_fieldValue); } catch (Exception) { }
            }
            // This check is separate from the chain above, and only the first non-blank value
            // becomes defaultDocumentName; later values are recorded as properties only.
            if (_fieldName == c_fieldPilotICEDocumentName && string.IsNullOrWhiteSpace(_doc.defaultDocumentName))
            {
                _doc.defaultDocumentName = _fieldValue;
            }

            // Every call adds a property, whether or not the field is known, so repeated names
            // land under suffixed keys instead of replacing earlier values.
            _doc.Props.Add(EvalDuplicateKey(_doc, _fieldName), new CustomProperty()
            {
                Name = _fieldName,
                Category = "Распознанные поля",
                Value = _fieldValue,
                DefaultValue = "",
                ReadOnly = true,
                Desc = "",
                Type = typeof(string)
            });
        }

        public static List<CommonPlugin.PluginDocumentTreeNode> makeXPSTreeNodes(CommonPlugin.AbstractPlugin _plugin, CommonPlugin.PluginFileTreeNode _pluginFileTreeNode, IEnumerable<string> xpsFiles)
        {
            List<CommonPlugin.PluginDocumentTreeNode> resultNodes = null;
            // An empty sequence returns null, and so does a sequence in which no file yields an
            // attached node; callers get null rather than an empty list.
            if (xpsFiles.Count() == 0)
            {
                return resultNodes;
            }

            foreach (string s in xpsFiles)
            {
                // Each path needs a companion file named as the path plus .ini; paths without one
                // are skipped.
                string assFile = s + ".ini";
                if (System.IO.File.Exists(assFile))
                {
                    string fileName = System.IO.Path.GetFileNameWithoutExtension(s);
                    // Starts from the file name without extension and Sequence 1; lines in the
                    // side file can overwrite both through FillDocument.
                    PluginDocument pDoc = new PluginDocument() { Name = fileName, FilePath = s, Sequence = 1 };

                    System.IO.StreamReader sr = new System.IO.StreamReader(assFile);

                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        // Lines with no = sign or starting with one are ignored. Key and value are
                        // trimmed, and a line ending in = gives an empty value; for example, 'A =
                        // 3' gives key A and value 3.
                        int index = line.IndexOf('=');
                        if (index > 0)
                        {
                            string key = line.Substring(0, index).Trim();
                            string value = index == line.Length - 1 ? "" : line.Substring(index + 1).Trim();
                            FillDocument(key, value, pDoc);
                        }
                    }
                    sr.Close();
                    // A page of zero or below becomes NO_PAGE.
                    if (pDoc.Page <= 0) pDoc.Page = PluginDocument.Attributes.NO_PAGE;
                    // The plugin chooses the parent node from the document's data; when it returns
                    // null, the document is dropped and no node is added.
                    TreeNode node = _plugin.getSectionTreeBottom(_pluginFileTreeNode, pDoc);

                    var newNode = new CommonPlugin.PluginDocumentTreeNode
                    {
                        Text = fileName,
                        Loaded = true,
                        DBItem = pDoc,
                        ImageIndex = 3,
                        SelectedImageIndex = 3
                    }; ;
                    if (node != null)
                    {
                        node.Nodes.Add(newNode);
                        // The list is created when the first node is attached, which is why input
                        // with no attachable file returns null.
                        if (resultNodes == null) resultNodes = new List<CommonPlugin.PluginDocumentTreeNode>();
                        if (resultNodes != null) resultNodes.Add(newNode);
                    }
                }
            }
            return resultNodes;
        }

        public static CommonPlugin.PluginDocumentTreeNode makeXPSTreeNode(List<RecognizeLib.StampFieldParam> _stampFieldParams, TreeNode _parentNode)
        {
            CommonPlugin.PluginDocumentTreeNode result = null;
            if (_parentNode != null && _stampFieldParams != null && _stampFieldParams.Count > 0)
            {
                PluginDocument doc = new PluginDocument();

                // Only the first field with each known name feeds the typed members below; later
                // fields with the same name appear only as properties.
                RecognizeLib.StampFieldParam stampFieldParam = _stampFieldParams.FirstOrDefault<RecognizeLib.StampFieldParam>(sf => sf.name == "Обозначение документа");
                if (stampFieldParam != null)
                {
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(\d+)-.+-([А-Яа-я\.]+)(:?\.ТЧ)?_?");
                    System.Text.RegularExpressions.Match m = regex.Match(stampFieldParam.value);
                    if (m.Success)
                    {
                        doc.Code = stampFieldParam.value; // Обозначение
                        // Group 2, the letters and dots captured after the last matching hyphen,
                        // becomes the raw section that is normalised at the end.
                        doc.Section = m.Groups[2].Value; // Раздел
                    }

                    stampFieldParam = null;
                }

                stampFieldParam = _stampFieldParams.FirstOrDefault<RecognizeLib.StampFieldParam>(sf => sf.name == c_fieldDocumentPage);
                if (stampFieldParam != null)
                {
                    int result1 = -1;
                    if (Int32.TryParse(stampFieldParam.value, out result1))
                    {
                        doc.Page = result1;
                    }
                    else
                    {
                        doc.Page = PluginDocument.Attributes.NO_PAGE;
                    }

                    stampFieldParam = null;
                }
                stampFieldParam = _stampFieldParams.FirstOrDefault<RecognizeLib.StampFieldParam>(sf => sf.name == c_fieldDocumentName);
                if (stampFieldParam != null)
                {
                    doc.Name = stampFieldParam.value.Substring(0, Math.Min(stampFieldParam.value.Length, 100)); // Наименование
                    stampFieldParam = null;
                }

                stampFieldParam = _stampFieldParams.FirstOrDefault<RecognizeLib.StampFieldParam>(sf => sf.name == "Последовательность документа");
                if (stampFieldParam != null)
                {
                    int result1 = -1;
                    if (Int32.TryParse(stampFieldParam.value, out result1))
                    {
                        doc.Sequence = result1;
                    }
                    else
                    {
                        // Unlike FillDocument, this path sets a non-numeric sequence to 1 instead
                        // of leaving it unchanged.
                        doc.Sequence = 1;
                    }
                    stampFieldParam = null;
                }

                // Keys get the same "_d_" suffixing as in FillDocument, so repeated names are kept.
                _stampFieldParams.ForEach(fp => doc.Props.Add(EvalDuplicateKey(doc, fp.name), new CustomProperty()
                    {
                        Name = fp.name,
                        Category = "Распознанные поля",
                        Value = fp.value,
                        DefaultValue = "",
                        ReadOnly = true,
                        Desc = "",
                        Type = typeof(string)
                }));

                // The section is normalised through SectionNames and the result is also copied to
                // SectionAuto.
                doc.Section = SectionNames.FullName(SectionNames.NormalizedAbbr(doc.Section));
                doc.SectionAuto = doc.Section;

                // The node text uses the document name, possibly cut to 100 characters, and the
                // same image index 3 as nodes built from files.
                result = new CommonPlugin.PluginDocumentTreeNode
                {
                    Text = doc.Name,
                    Loaded = true,
                    DBItem = doc,
                    ImageIndex = 3,
                    SelectedImageIndex = 3
                };
                // The node is attached to the parent here and also returned; null is returned when
                // the parent is null or the field list is null or empty.
                _parentNode.Nodes.Add(result);
            }
            return result;
        }
    }
}
