/*
 * Wraps a Pilot data object as a file, holding its display name, id, local path and MD5. It reads
 * two stored attributes at construction. Recognized settings stored on the object are kept only
 * when the stored MD5 equals the current one or when no MD5 was stored. SaveRecognizedSettings
 * passes only the attributes that differ from what was loaded to
 * PilotIceProjectTreeBulder.saveAfterSettings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CommonPlugin;
using Ascon.Pilot.SDK;
using System.IO;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace PilotIcePlugin
{
    class PilotIceFile : PilotIceObject
    {
        public const string PilotIceType = "#Файл";

        public const string c_AttributeRecognizedSettings = "SAP_RecognizedSettings";
        public const string c_AttributeMd5 = "SAP_Md5";

        public override string Type { get { return PilotIceType; } }

        public string Name { get; protected set; }
        public string Path { get; protected set; }
        public Guid guid { get; protected set; }
        public string Md5 { get; protected set; }

        public string loadedRecognizedSettings = string.Empty;
        /// <summary>
        /// MD5 read from the object's attribute, or an empty string when the attribute is absent.
        /// </summary>
        protected string loadedMd5;

        protected PilotIcePluginCreateParam pilotIcePluginCreateParam;

        public PilotIceFile(IDataObject _iDataObject, PilotIcePluginCreateParam _pilotIcePluginCreateParam, string _path, string _md5)
        {
            pilotIcePluginCreateParam = _pilotIcePluginCreateParam;

            Name = _iDataObject.DisplayName;
            guid = _iDataObject.Id;
            Path = _path;
            Md5 = _md5;

            LoadPublicationSettings(_iDataObject);
        }

        protected void LoadPublicationSettings(IDataObject _iDataObject)
        {
            loadedMd5 = string.Empty;
            if (_iDataObject.Attributes.ContainsKey(c_AttributeMd5))
            {
                loadedMd5 = _iDataObject.Attributes[c_AttributeMd5].ToString();
            }

            loadedRecognizedSettings = string.Empty;
            // Example: a stored "x" against a current "y" leaves loadedRecognizedSettings empty,
            // because the stored settings belong to older file content.
            if (Md5 == loadedMd5 || string.IsNullOrWhiteSpace(loadedMd5))
            {
                if (_iDataObject.Attributes.ContainsKey(c_AttributeRecognizedSettings))
                {
                    loadedRecognizedSettings = _iDataObject.Attributes[c_AttributeRecognizedSettings].ToString();
                }
            }
        }

        public void SaveRecognizedSettings(string _settings)
        {
            // Nothing is saved, and nothing is reported, unless the create parameters carry both a
            // repository and a modifier.
            if (pilotIcePluginCreateParam != null && pilotIcePluginCreateParam.repository != null && pilotIcePluginCreateParam.modifier != null)
            {
                List<PairAttributeSetting> listPairAttributeSetting = new List<PairAttributeSetting>();
                // Each attribute is sent only if it differs from the value loaded at construction.
                // The list may be empty and is still passed on. The loaded values are not updated
                // here, so a second call sends the same pairs again.
                if (loadedMd5 != this.Md5)
                {
                    listPairAttributeSetting.Add(new PairAttributeSetting() { attribute = c_AttributeMd5, setting = this.Md5 });
                }
                if (loadedRecognizedSettings != _settings)
                {
                    listPairAttributeSetting.Add(new PairAttributeSetting() { attribute = c_AttributeRecognizedSettings, setting = _settings });
                }
                PilotIceProjectTreeBulder.saveAfterSettings(guid, pilotIcePluginCreateParam.repository, pilotIcePluginCreateParam.modifier, listPairAttributeSetting);
            }
        }
    }
}
