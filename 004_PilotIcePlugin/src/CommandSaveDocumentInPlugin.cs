/*
 * Exports a plugin document's file into Pilot-ICE. It either updates the ICE document already
 * recorded for it, or finds the target section folder and then updates a matching document there
 * or creates a new one. The constructor reads the object named by ProductID (setting inDocument)
 * or by parentUid. OnReadComletedGuid either edits that document directly, uses the object read as
 * the section folder, or falls back to FindSections, which resolves the document's Section path
 * through CommandReadOrCreatePluginSectionNodes into onFindSection. onFindSection reads the
 * folder's Document children, and OnReadComleted picks or creates the object, sets attributes,
 * adds the file, applies the modifier, stores ProductID and parentUid, and reports through
 * onExported.
 */
using Ascon.Pilot.SDK;
using CommonPlugin;
using LogicPlugin;
using System.Collections.ObjectModel;
using System.Linq;

namespace PilotIcePlugin
{
    public class CommandSaveDocumentInPlugin : CommandCommon
    {
        private PluginDocumentTreeNode pluginDocumentTreeNode;
        /// <summary>
        /// Folder in which a new document is created; it is set only by onFindSection.
        /// </summary>
        private IDataObject objectParent;
        /// <summary>
        /// The "N"-formatted id of objectParent, written back to the document and to the database;
        /// it is set only by onFindSection.
        /// </summary>
        private string saveParentUid;
        private OnExported onExported;
        /// <summary>
        /// True while the export targets the ICE document recorded in ProductID; in that mode
        /// attributes are not rewritten and no source link is made.
        /// </summary>
        protected bool inDocument;

        public CommandSaveDocumentInPlugin(PilotIcePluginCreateParam _pilotIcePluginCreateParam, PluginDocumentTreeNode _pluginDocumentTreeNode, OnExported _onExported) : base(_pilotIcePluginCreateParam)
        {
            inDocument = false;
            try
            {
                onExported = _onExported;
                pluginDocumentTreeNode = _pluginDocumentTreeNode;
                // An empty nullable guid; it stays empty when no id can be parsed, which sends the
                // export to the section search.
                var guidParent = new System.Guid?();
                PluginDocument pluginDocument = pluginDocumentTreeNode.DBItem as PluginDocument;
                if (pluginDocument != null)
                {
                    try
                    {
                        // ProductID, the id of a previously exported document, takes precedence
                        // over parentUid, the id of its last folder.
                        if (!string.IsNullOrWhiteSpace(pluginDocument.ProductID))
                        {
                            guidParent = new System.Guid(pluginDocument.ProductID);
                            inDocument = true;
                        }
                        else
                        {
                            guidParent = new System.Guid(pluginDocument.parentUid);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                if ((guidParent != null) && guidParent.HasValue)
                {
                    // A null type list means the object is read whatever its type.
                    new PilotIceObjectsReader(_pilotIcePluginCreateParam.repository, new System.Guid[] { guidParent.Value }, null, OnReadComletedGuid);
                }
                else
                {
                    FindSections();
                }
            }
            catch (System.Exception e)
            {
                // A failure during setup is reported with a null node, because OnReadComleted will
                // not run.
                if (_onExported != null)
                    _onExported.Invoke(e, null);
            }
        }

        protected void FindSections()
        {
            try
            {
                // The section walk finishes in onFindSection, either with a folder or with null.
                new CommandReadOrCreatePluginSectionNodes(pilotIcePluginCreateParam, ((PluginDocument)pluginDocumentTreeNode.DBItem).Section, onFindSection);
            }
            catch (System.Exception)
            {
                // A failure to start the walk is treated like a section that could not be found.
                onFindSection(null);
            }
        }

        protected void OnReadComletedGuid(ObservableCollection<IDataObject> _childObjects)
        {
            // The object was read by ProductID, so a single live result is the document to update.
            if (inDocument)
            {
                if (_childObjects.Count == 1)
                {
                    var iDataObject = _childObjects[0];
                    // A stored document that is in the recycle bin or deleted is not reused; the
                    // export looks for the section instead.
                    if ((iDataObject.ObjectStateInfo.State == ObjectState.InRecycleBin) || (iDataObject.ObjectStateInfo.State == ObjectState.DeletedPermanently))
                    {
                        inDocument = false;
                        FindSections();
                        return;
                    }
                }
                // Any count other than one (including an empty read) means the stored document
                // is not there, so the export falls back to searching the section.
                if (_childObjects.Count != 1)
                {
                    inDocument = false;
                    FindSections();
                    return;
                }
                // Exactly one usable object: OnReadComleted edits it directly without a name
                // comparison.
                OnReadComleted(_childObjects);
            }
            else
            {
                // The object read by parentUid is used directly as the section folder, skipping
                // the path walk.
                if ((_childObjects != null) && (_childObjects.Count > 0))
                {
                    onFindSection(_childObjects[0]);
                }
                else
                    FindSections();
            }
        }

        private void onFindSection(IDataObject _parentObject)
        {
            try
            {
                // Without a folder the user is told so, and the export still goes on with no
                // collection and objectParent unset.
                if (_parentObject == null)
                {
                    System.Windows.Forms.MessageBox.Show("Не удалось создать или найти секцию.", "Ошибка", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    OnReadComleted(null);
                }
                else
                {
                    objectParent = _parentObject;
                    ((PluginDocument)pluginDocumentTreeNode.DBItem).parentUid = objectParent.Id.ToString("N");
                    saveParentUid = objectParent.Id.ToString("N");
                    // A folder with children has its Document-typed children compared against the
                    // plugin document; an empty folder goes straight to creation.
                    if ((objectParent.Children != null) && (objectParent.Children.Count > 0))
                    {
                        new PilotIceObjectsReader(pilotIcePluginCreateParam.repository, objectParent, new System.Collections.Generic.List<string> { PilotIceTypes.Document }, OnReadComleted);
                    }
                    else
                    {
                        OnReadComleted(null);
                    }
                }
            }
            catch (System.Exception)
            {
                OnReadComleted(null);
            }
        }

        /// <summary>
        /// Попытка из строки найти в данных ICE аттрибут - сравнение не просто bool
        /// </summary>
        /// <param name="_iDataObject">Источник данных, объект iCE</param>
        /// <param name="_attributeName">Имя аттрибута источника данных, объекта iCE</param>
        /// <param name="_value">Значение аттрибута для сравнения</param>
        /// <returns></returns>
        private bool SafeCompareAttribute(IDataObject _iDataObject, string _attributeName, string _value)
        {
            // Stays false when reading the attribute throws.
            bool equal = false;
            try
            {
                if (_iDataObject.Attributes.ContainsKey(_attributeName))
                {
                    // Compares the attribute's string form with the given value exactly.
                    equal = (_iDataObject.Attributes[_attributeName].ToString() == _value);
                }
                else
                {   //если отсутствует инициализация аттрибута айсом возвращаем факт строки параметра
                    equal = string.IsNullOrWhiteSpace(_value);
                }
            }
            catch (System.Exception)
            {
            }
            return equal;
        }

        /// <summary>
        /// Matches an ICE document to the plugin document only when code, name and sheet number all
        /// agree.
        /// </summary>
        private bool EqualDocument(IDataObject _iDataObject, PluginDocument _pluginDocument)
        {
            //null равенства нет просто
            if ((_iDataObject == null) || (_pluginDocument == null)) return false;
            // Each flag stays false if the comparison before it throws, so any failure gives no
            // match.
            bool id = false, name = false, page = false;
            try
            {
                id = SafeCompareAttribute(_iDataObject, DocumentAttributes.Code, _pluginDocument.GetDocumentName());
                // The name is taken first from "Имя документа в Pilot-ICE", then from
                // "Наименование документа", then from Name, in the same order that OnReadComleted
                // uses when writing it, so a document created here matches on the next export.
                name = SafeCompareAttribute(_iDataObject, DocumentAttributes.Name, (_pluginDocument.Props.ContainsKey("Имя документа в Pilot-ICE") ? _pluginDocument.Props["Имя документа в Pilot-ICE"].Value.ToString() : (_pluginDocument.Props.ContainsKey("Наименование документа") ? _pluginDocument.Props["Наименование документа"].Value.ToString() : _pluginDocument.Name)));
                if (_iDataObject.Attributes.ContainsKey(DocumentAttributes.SheetNumber))
                {
                    // The sheet number is compared as strings on both sides.
                    page = _iDataObject.Attributes[DocumentAttributes.SheetNumber].ToString() == _pluginDocument.Page.ToString();
                }
                else
                {   //если такого аттрибута нет
                    // A document without a sheet attribute matches only a plugin document whose
                    // Page is NO_PAGE.
                    page = (_pluginDocument.Page == PluginDocument.Attributes.NO_PAGE);
                }
            }
            catch (System.Exception)
            {
            }
            return (name && id && page);
        }

        /// <summary>
        /// Ends every export path: it edits or creates the ICE document and always reports through
        /// onExported in finally.
        /// </summary>
        protected override void OnReadComleted(ObservableCollection<IDataObject> _childObjects)
        {
            System.Exception exception = null;
            try
            {
                PluginDocument pluginDocument = pluginDocumentTreeNode.DBItem as PluginDocument;
                if (pluginDocument != null)
                {
                    IObjectBuilder objectBuilder = null;
                    IDataObject iDataObject = null;
                    if (_childObjects != null)
                    {
                        //Документ найден по идентификатору - сохраняем без поиска
                        if (inDocument && (_childObjects.Count == 1))
                        {
                            iDataObject = _childObjects[0];
                        }
                        else
                        {
                            // The first child accepted by EqualDocument is reused; with none, a
                            // new document is created below.
                            iDataObject = _childObjects.ToList().Find(obj => EqualDocument(obj, pluginDocument));
                        }
                    }
                    if (iDataObject != null)
                    {
                        // Editing an existing document starts a new file snapshot before the file
                        // is added.
                        objectBuilder = pilotIcePluginCreateParam.modifier.Edit(iDataObject).CreateFileSnapshot("");
                    }
                    else
                    {
                        IType iType = pilotIcePluginCreateParam.repository.GetType(PilotIceTypes.Document);
                        if (iType != null)
                        {
                            // The new document is created under objectParent, the folder from
                            // onFindSection.
                            objectBuilder = pilotIcePluginCreateParam.modifier.Create(objectParent, iType);
                        }
                    }
                    if (objectBuilder != null)
                    {
                        // Code, type, name and sheet number are written only for section-based
                        // exports; an update by ProductID leaves them as they are.
                        if (!inDocument)
                        {
                            objectBuilder.SetAttribute(DocumentAttributes.Code, pluginDocument.GetDocumentName());
                            objectBuilder.SetAttribute(DocumentAttributes.DocumentType, "Рабочий чертеж");
                            if (pluginDocument.Props.ContainsKey("Имя документа в Pilot-ICE"))
                            {
                                objectBuilder.SetAttribute(DocumentAttributes.Name, pluginDocument.Props["Имя документа в Pilot-ICE"].Value.ToString());
                            }
                            else
                            {
                                if (pluginDocument.Props.ContainsKey("Наименование документа"))
                                {
                                    objectBuilder.SetAttribute(DocumentAttributes.Name, pluginDocument.Props["Наименование документа"].Value.ToString());
                                }
                                else
                                {
                                    objectBuilder.SetAttribute(DocumentAttributes.Name, pluginDocument.Name);
                                }
                            }
                            objectBuilder.SetAttribute(DocumentAttributes.SheetNumber, pluginDocument.Page);
                        }
                        // The plugin document's file is attached in every case.
                        objectBuilder.AddFile(pluginDocument.FilePath);
                        PilotIceFileTreeNode iceFileTreeNode = PilotIceProjectTreeBulder.FindPilotIceFileTreeNode(pluginDocumentTreeNode);
                        // Links the new or matched document to its source file node only in
                        // section mode and only when such a node exists.
                        if ((!inDocument) && (iceFileTreeNode != null) && (iceFileTreeNode.DBItem != null))
                        {
                            PilotIceProjectTreeBulder.CreateSourceFileLink(objectBuilder.DataObject.Id, ((PilotIceFile)iceFileTreeNode.DBItem).guid, pilotIcePluginCreateParam.modifier);
                        }
                        // Commits the changes before the object id is read and stored.
                        pilotIcePluginCreateParam.modifier.Apply();
                        // Format "N" gives 32 hex digits without hyphens, the same format the
                        // constructor parses back from ProductID.
                        string ProductID = objectBuilder.DataObject.Id.ToString("N");
                        if (pluginDocument.ProductID != ProductID)
                        {
                            pluginDocument.ProductID = ProductID;
                        }
                        if (pilotIcePluginCreateParam.databaseParameters != null)
                        {
                            using (DataBaseCom.DatabaseCover databaseCover = new DataBaseCom.DatabaseCover(pilotIcePluginCreateParam.databaseParameters))
                            {
                                // The export record is written only when the database opens;
                                // otherwise the document in ICE is still saved.
                                if (databaseCover.databaseOpen())
                                {
                                    // parentUid is overwritten with saveParentUid, the folder
                                    // found by onFindSection during this export.
                                    pluginDocument.parentUid = saveParentUid;
                                    databaseCover.database.storeExportDocument(new DataBaseCom.ExportDocumentParam()
                                    {
                                        prProductId = pluginDocumentTreeNode.dbId,
                                        parentGuid = saveParentUid,
                                        path = pluginDocument.Section,
                                    }, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Thrown so that finally reports the failure through onExported.
                        throw new System.Exception("Не удалось создать или изменить документ.");
                    }
                }
                else
                {
                    throw new System.Exception("Экспортируемый документ пуст.");
                }
            }
            catch (System.Exception e)
            {
                exception = e;
            }
            finally
            {
                // Receives null on success, or the caught exception, together with the exported
                // node.
                if (onExported != null)
                    onExported(exception, pluginDocumentTreeNode);
            }
        }
    }
}
