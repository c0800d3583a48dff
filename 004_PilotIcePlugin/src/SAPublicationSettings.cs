/*
 * Holds the publication settings that map fixed logical keys to type and attribute names in a
 * Pilot repository. The constructor creates twelve entries: six types under prefix 0, four
 * document attributes under prefix 1 and, under prefix 2, section attributes for Name and Code
 * only; each entry's index is its list position. Values are read from a data object's prefixed
 * attributes in FillSettings, guessed by AutoFillTypes from repository names matching each entry's
 * default ignoring case, and written back by SaveSettings as prefix plus key. CheckSettings passes
 * only when every entry has a value.
 */
using System;
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using System.Linq;
using RecognizeInterface;
using CommonPlugin;
using System.Windows.Forms;
using LogicPlugin;
using System.Runtime.ExceptionServices;

namespace PilotIcePlugin
{
    public class SAPublicationSettings : PublicationSettings
    {
        /// <summary>
        /// Each row is key, description, default; the default is what AutoFillTypes matches against
        /// repository names.
        /// </summary>
        string[,] textTypes = new string[,] 
        {
            {"Section", "Раздел", "section"},
            {"Subsection", "Подраздел", "subsection"},
            {"Project", "Проект", "project"},
            {"Document", "Документ", "document"},
            {"ProjectFolder", "Проектная папка", "Project_folder"},
            {"File", "Файл", "File"}
            
        };

        string[,] textAtrtributes = new string[,]
        {
            {"Name", "Наименование", "name"},
            {"Code", "Шифр", "code"},
            {"SheetNumber", "Номер страницы", "sheet_number"},
            {"DocumentType", "Тип документа", "document_type"}
        };

        public List<SAPublicationSetting> settings { get; protected set; }
        public Guid guid { get; protected set; }

        SAPSPrefix prefix = new SAPSPrefix();

        public class SAPublicationSetting
        {
            public int prefixId;
            public string key;
            public string description;
            public string value;
            public string defaultVal;
            public int index;
        }

        Ascon.Pilot.SDK.IObjectModifier modifier;
        Ascon.Pilot.SDK.IObjectsRepository repository;

        /// <summary>
        /// Returns an empty string when no entry has that prefix and key, but null when an entry
        /// exists whose value was never set.
        /// </summary>
        public string GetValue(string _name, byte _prefixId = 0)
        {
            string returnValue = string.Empty;
            SAPublicationSetting publicationSetting = settings.FirstOrDefault(st => st.prefixId == _prefixId && st.key == _name);
            if (publicationSetting != null)
                returnValue = publicationSetting.value;
            return returnValue;
        }

        public List<string> GetAttributes(string _type)
        {
            List<string> returnValue = null;
            // Returns null for a missing repository, a blank type name, an unknown type or one
            // whose Id is -1; otherwise the type's attribute names sorted.
            if (repository != null && !string.IsNullOrWhiteSpace(_type))
            {
                Ascon.Pilot.SDK.IType type = repository.GetType(_type);
                if (type != null && type.Id != -1)
                {
                    returnValue = type.Attributes.Select(atr => atr.Name).ToList();
                    returnValue.Sort();
                }
            }
            return returnValue;
        }

        public SAPublicationSettings(Ascon.Pilot.SDK.IObjectModifier _modifier, Ascon.Pilot.SDK.IObjectsRepository _repository)
        {
            modifier = _modifier;
            repository = _repository;

            settings = new List<SAPublicationSetting>();
            for (int i = 0; i < textTypes.GetLongLength(0); i++)
            {
                settings.Add(new SAPublicationSetting()
                {
                    prefixId = prefix.index(SAPSPrefix.c_PrefixType),
                    key = textTypes[i, 0],
                    description = textTypes[i, 1],
                    defaultVal = textTypes[i, 2],
                    index = settings.Count
                });
            }
            for (int i = 0; i < textAtrtributes.GetLongLength(0); i++)
            {
                settings.Add(new SAPublicationSetting()
                {
                    prefixId = prefix.index(SAPSPrefix.c_PrefixDocAttr),
                    key = textAtrtributes[i, 0],
                    description = textAtrtributes[i, 1],
                    defaultVal = textAtrtributes[i, 2],
                    index = settings.Count
                });
            }
            // Only the first two attribute rows, Name and Code, get a section entry.
            for (int i = 0; i < 2; i++)
            {
                settings.Add(new SAPublicationSetting()
                {
                    prefixId = prefix.index(SAPSPrefix.c_PrefixSectionAttr),
                    key = textAtrtributes[i, 0],
                    description = textAtrtributes[i, 1],
                    defaultVal = textAtrtributes[i, 2],
                    index = settings.Count
                });
            }
        }

        public void FillSettings(Ascon.Pilot.SDK.IDataObject _dataObject)
        {
            if (_dataObject != null)
            {
                guid = _dataObject.Id;
                foreach (KeyValuePair<string, object> attr in _dataObject.Attributes)
                {
                    // The prefix is found anywhere in the key but removed by length from the
                    // start. Example: "SAPSDocAttr_Code" gives prefix 1, strips 12 characters and
                    // sets the Code entry under prefix 1; keys without a known prefix or with an
                    // unknown remainder are ignored.
                    int index = prefix.index(attr.Key);
                    if (index >= 0)
                    {
                        string entryValue = attr.Key.Substring(prefix.index(index).Length);
                        SAPublicationSetting publicationSetting = settings.FirstOrDefault(st => st.prefixId == index && st.key == entryValue);
                        if (publicationSetting != null)
                            publicationSetting.value = attr.Value.ToString();
                    }

                }
                TypeHelper.Build(repository);
            }
        }

        public void SaveSettings()
        {
            List<PairAttributeSetting> pairAttributeSettings = new List<PairAttributeSetting>();
            settings.ForEach(st => 
            {
                // Entries with blank values are not saved; each saved attribute name is prefix
                // plus key, like "SAPStype_Project", which FillSettings reads back.
                if (!string.IsNullOrWhiteSpace(st.value))
                    pairAttributeSettings.Add(new PairAttributeSetting() { attribute = prefix.index(st.prefixId) + st.key, setting = st.value });
            });
            PilotIceProjectTreeBulder.saveAfterSettings(guid, repository, modifier, pairAttributeSettings);
            TypeHelper.Build(repository);
        }

        /// <summary>
        /// The list is new but holds the same entry objects, so AutoFillInner's changes reach
        /// settings.
        /// </summary>
        public List<SAPublicationSetting> GetSettings(byte _prefixId)
        {
            return settings.Where(st => st.prefixId == _prefixId).ToList();

        }

        protected void AutoFillInner(List<string> _types, byte _prefixId)
        {

            if (_types != null && _types.Count > 0)
                foreach (SAPublicationSetting publicationSetting in GetSettings(_prefixId))
                    for(int i =0; i < _types.Count; i++)
                    {
                        // The first name equal to the default ignoring case wins and is stored
                        // with the repository's casing, e.g. default "Project_folder" and name
                        // "project_folder" set "project_folder"; entries with no match keep their
                        // value.
                        if (String.Compare(_types[i], publicationSetting.defaultVal, true) == 0)
                        {
                            publicationSetting.value = _types[i];
                            break;
                        }
                    }
        }

        public void AutoFillTypes()
        {
            // Types go first because the next two lines look up the Document and Section type
            // names under prefix 0; if either is still unset, GetAttributes returns null and that
            // group stays unchanged.
            AutoFillInner(TypeHelper.Types, 0);
            AutoFillInner(GetAttributes(GetValue("Document")), 1);
            AutoFillInner(GetAttributes(GetValue("Section")), 2);
        }

        public bool CheckSettings()
        {
            return !settings.Any(st => string.IsNullOrWhiteSpace(st.value));
        }


        internal class SAPSPrefix
        {
            public const string c_PrefixType = "SAPStype_";
            public const string c_PrefixDocAttr = "SAPSDocAttr_";
            public const string c_PrefixSectionAttr = "SAPSSectionAttr_";

            string[] prefixes = new string[]
            {
                SAPSPrefix.c_PrefixType,
                SAPSPrefix.c_PrefixDocAttr,
                SAPSPrefix.c_PrefixSectionAttr
            };



            /// <summary>
            /// Returns the position of the first prefix contained anywhere in _value, or -1; the
            /// three prefixes don't contain one another, so each constant maps to its own position
            /// 0, 1 or 2.
            /// </summary>
            public int index(string _value)
            {
                for (int i = 0; i < prefixes.Length; i++)
                {
                    if (_value.IndexOf(prefixes[i]) != -1)
                        return i;
                }
                return -1;
            }

            /// <summary>
            /// Out-of-range indexes give an empty string.
            /// </summary>
            public string index(int _index)
            {
                if (_index >= 0 && _index < prefixes.Length)
                    return prefixes[_index];
                return string.Empty;
            }
        }
    }
}
