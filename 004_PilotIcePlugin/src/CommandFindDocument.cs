/*
 * Searches the project's folder tree in Pilot-ICE for a document whose code attribute equals a
 * given code. It reports the result through the OnFoundDocument callback. The constructor loads
 * the project object, and OnReadCompletedObjectProject starts the first PilotIceObjectsReader.
 * Each finished read lands in OnReadComleted, which checks the Document-typed children for a code
 * match and otherwise starts one more reader per non-document child. The cntRecursive counter and
 * the found flag are shared by all these callbacks and decide when the search ends. A match passes
 * the document's name in a props dictionary, while an exhausted tree or an exception passes null
 * props.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK.CreateObjectSample;

using CommonPlugin;
using LogicPlugin;
using Ascon.Pilot.SDK;

namespace PilotIcePlugin
{
    public class CommandFindDocument : CommandCommon
    {
        protected string code;
        protected Object pluginDocument;
        protected OnFoundDocument onFoundDocument;
        /// <summary>
        /// Set when a match is reported or when the final not-found report is sent; the loops check
        /// it to stop starting further reads.
        /// </summary>
        protected bool found;

        public CommandFindDocument(PilotIcePluginCreateParam _pilotIcePluginCreateParam, Object _pluginDocument, string _code, OnFoundDocument _onFoundDocument) : base(_pilotIcePluginCreateParam)
        {
            try
            {
                pluginDocument = _pluginDocument;
                onFoundDocument = _onFoundDocument;
                code = _code;
                ObjectLoader objectLoader = new ObjectLoader(pilotIcePluginCreateParam.repository);
                // The project object arrives through this callback, which starts the reader chain
                // on the project's children.
                objectLoader.Load(pilotIcePluginCreateParam.projectGuid, delegate (IDataObject o)
                {
                    OnReadCompletedObjectProject(o);
                });
            }
            catch (System.Exception)
            {
                // If setting up the load throws, the document is reported with null props, exactly
                // as if nothing had been found.
                if (_onFoundDocument != null)
                {
                    _onFoundDocument(pluginDocument, null); //решаем документ передаем на создание
                }
            }
        }

        private void OnReadCompletedObjectProject(IDataObject _objectProject)
        {
            // Counts the root read; the matching decrement happens at the end of its
            // OnReadComleted.
            cntRecursive++;
            new PilotIceObjectsReader(pilotIcePluginCreateParam.repository, _objectProject, TypeHelper.FolderWithDocumentTypes, OnReadComleted);
        }

        /// <summary>
        /// Number of reads started but not yet finished; shared by every reader callback of this
        /// command.
        /// </summary>
        int cntRecursive = 0;

        protected override void OnReadComleted(ObservableCollection<IDataObject> _childObjects)
        {
            List<IDataObject> childObjects = null;
            // Every read increments when it is started and its callback decrements after spawning
            // its child reads, so the counter reaches zero only after the whole subtree has been visited.
            try
            {
                if (_childObjects != null)
                {
                    // Only Document-typed objects are compared by code; folders are handled in the
                    // second pass below.
                    childObjects = _childObjects.ToList().Where(obj => obj.Type.Name == PilotIceTypes.Document).ToList();
                    if (childObjects.Count > 0)
                    {
                        foreach (IDataObject iDataObject in childObjects)
                        {
                            // Objects without a Code attribute are skipped, and the comparison is
                            // on the attribute's string form.
                            if (iDataObject.Attributes.ContainsKey(DocumentAttributes.Code) && (iDataObject.Attributes[DocumentAttributes.Code].ToString() == code))
                            {
                                //документ код найден!!!
                                found = true;
                                if (onFoundDocument != null)
                                {
                                    // Props stay null when the document has no Name attribute, so
                                    // the callback receives null in that case too.
                                    Dictionary<string, string> props = null;
                                    if (iDataObject.Attributes.ContainsKey(DocumentAttributes.Name))
                                    {
                                        props = new Dictionary<string, string>();
                                        props.Add("Наименование документа", iDataObject.Attributes[DocumentAttributes.Name].ToString());
                                    }
                                    onFoundDocument(pluginDocument, props);
                                }
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                    //Шерстим дальше
                    if (!found)
                    {
                        // No match on this level, so every non-document child (a folder of the
                        // accepted types) is read in turn.
                        childObjects = _childObjects.ToList().Where(obj => obj.Type.Name != PilotIceTypes.Document).ToList();
                        foreach (IDataObject iDataObject in childObjects)
                        {
                            cntRecursive++;
                            new PilotIceObjectsReader(pilotIcePluginCreateParam.repository, iDataObject, TypeHelper.FolderWithDocumentTypes, OnReadComleted);
                            // A reader whose object has no children calls OnReadComleted
                            // synchronously inside its constructor, so found can already be set
                            // here by a nested callback.
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                }
                cntRecursive--;
                // Example: the root read sets the counter to 1, then starts two folder reads (3)
                // and decrements (2); if both folders are empty, each of their callbacks
                // decrements, to 1 and then to 0, and at 0 with no match the document is reported
                // with null props.
                if ((cntRecursive < 1) && (!found))
                {
                    // Marks the search as finished so that no later callback reports again.
                    found = true;
                    onFoundDocument(pluginDocument, null); //документ передаем на создание
                }
            }
            catch (System.Exception)
            {
                // Any error ends the search as not found and passes the document on with null
                // props.
                found = false;
                onFoundDocument(pluginDocument, null); //документ передаем на создание
            }
        }
    }
}
