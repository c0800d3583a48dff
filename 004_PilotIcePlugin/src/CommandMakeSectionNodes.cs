/*
 * Fills a plugin folder node with the real Pilot-ICE objects beneath it. It loads the project
 * object when the folder has no parent, and the folder's own object otherwise. It then reads that
 * object's folder and document children and hands each one to PilotIceProjectTreeBulder.makeNode,
 * together with the target folder and the optional creation callback.
 */
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.CreateObjectSample;
using CommonPlugin;
using System.Collections.ObjectModel;
using System.Linq;


namespace PilotIcePlugin
{
    /// <summary>
    /// Класс для получения реального дерева корневых узлов несекционированных чертежей
    /// </summary>
    public class CommandMakeSectionNodes : CommandCommon
    {
        private PilotIceFolder pilotIceFolder;
        private OnCreatePluginNode onCreatePluginNode;

        public CommandMakeSectionNodes(PilotIcePluginCreateParam _pilotIcePluginCreateParam, PilotIceFolder _pilotIceFolder, OnCreatePluginNode _onCreatePluginNode = null) : base(_pilotIcePluginCreateParam)
        {
            pilotIceFolder = _pilotIceFolder;
            onCreatePluginNode = _onCreatePluginNode;
            ObjectLoader objectLoader = new ObjectLoader(pilotIcePluginCreateParam.repository);
            // A root folder (no Parent) stands for the project itself, so the project guid is
            // loaded; any other folder is loaded by its own guid.
            objectLoader.Load((pilotIceFolder.Parent == null )? pilotIcePluginCreateParam.projectGuid : pilotIceFolder.guid, delegate (IDataObject o)
            {
                OnReadCompletedObjectProject(o);
            });
        }

        protected override void OnReadComleted(ObservableCollection<IDataObject> _childObjects)
        {
            // A null collection comes from a reader with nothing to read or a failed read, and in
            // that case no nodes are made.
            if (_childObjects != null)
            {
                _childObjects.ToList().ForEach(delegate (IDataObject obj)
                {
                    PilotIceProjectTreeBulder.makeNode(obj, pilotIceFolder, onCreatePluginNode);
                });
            }
        }

        private void OnReadCompletedObjectProject(IDataObject _iDataObject)
        {
            // Objects without children start no reader, so onCreatePluginNode is never called for
            // them.
            if (_iDataObject.Children.Count > 0)
            {
                new PilotIceObjectsReader(pilotIcePluginCreateParam.repository, _iDataObject, TypeHelper.FolderWithDocumentTypes, OnReadComleted);
            }
        }
    }
}
