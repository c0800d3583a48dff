/*
 * Walks a backslash-separated section path down the project's folder tree, one path element per
 * level, and reports the deepest matching folder object through OnFindSection. The constructor
 * splits the path and loads the project. OnReadCompletedObjectProject resets index and
 * objectParent to the project and reads its folder children. Each OnReadComleted looks up
 * listPath[index] by display name among the children, and on a hit advances index and objectParent
 * and reads the next level. A full match reports the last object, a miss reports the deepest
 * matched parent, and an error reports null.
 */
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.CreateObjectSample;
using CommonPlugin;
using System;
using System.Collections.ObjectModel;
using System.Linq;


namespace PilotIcePlugin
{
    /// <summary>
    /// Класс для поиска узла секции по пути
    /// </summary>
    public class CommandReadOrCreatePluginSectionNodes : CommandCommon
    {
        private OnFindSection onFindSection;
        /// <summary>
        /// Path elements in order from the project root down, e.g. "A\B" gives ["A", "B"].
        /// </summary>
        private string[] listPath;
        /// <summary>
        /// Position in listPath that the next OnReadComleted looks up.
        /// </summary>
        private int index;
        /// <summary>
        /// Deepest object matched so far; it starts as the project and is what a partial match
        /// reports.
        /// </summary>
        private IDataObject objectParent;

        public CommandReadOrCreatePluginSectionNodes(PilotIcePluginCreateParam _pilotIcePluginCreateParam, string _sectionPath, OnFindSection _onFindSection) : base(_pilotIcePluginCreateParam)
        {
            onFindSection = _onFindSection;
            listPath = _sectionPath.Split(new char[] { '\\' });
            if (listPath.Length > 0)
            {
                ObjectLoader objectLoader = new ObjectLoader(pilotIcePluginCreateParam.repository);
                objectLoader.Load(pilotIcePluginCreateParam.projectGuid, delegate (IDataObject o)
                {
                    OnReadCompletedObjectProject(o);
                });
            }
        }

        /// <summary>
        /// Reports the result only when a callback was supplied.
        /// </summary>
        private void ExitFunc(IDataObject _objectParent)
        {
            //вызываем выход
            if (onFindSection != null)
            {
                onFindSection(_objectParent);
            }
        }
        private void OnReadCompletedObjectProject(IDataObject _objectProject)
        {
            try
            {
                index = 0;
                objectParent = _objectProject;
                //первичный контроль : если у проекта есть дети и нет однотипных в списке сразу отдаем ему проект
                if (objectParent.Children.Count > 0)
                {
                    //случай если чертеж лежит в корне и длина ровня 1 но совпадает с именем проекта (listPath[0] != _objectProject.DisplayName))
                    if (!((listPath.Length == 1) && (listPath[0] == _objectProject.DisplayName)))
                    {
                        new PilotIceObjectsReader(pilotIcePluginCreateParam.repository, _objectProject, TypeHelper.FolderTypes, OnReadComleted);
                        return;
                    }
                }
                // Reached when the project has no children or the path names the project, and in
                // both cases the project itself is the answer.
                ExitFunc(objectParent);
            }
            catch (System.Exception)
            {
                // A failure while starting the walk reports null.
                ExitFunc(null);
            }
        }

        protected override void OnReadComleted(ObservableCollection<IDataObject> _childObjects)
        {
            // The walk has already ended, so a late callback does nothing.
            if (index >= listPath.Length)
            {
                return;
            }

            IDataObject newDataObject = null;

            try
            {
                if ((_childObjects != null) && (index < listPath.Length))
                {
                    string searchValue = listPath[index];
                    newDataObject = _childObjects.ToList().Find(obj => obj.DisplayName == searchValue);
                }

                if (newDataObject != null) //нашли кусок пути
                {
                    // Example "A\B\C": A is found at index 0, B at index 1, and C at index 2,
                    // which equals Length - 1, so C is reported.
                    if (index < listPath.Length - 1)
                    {   //путь короче узла
                        index++;
                        objectParent = newDataObject;
                        if (newDataObject.Children.Count > 0)
                        {
                            new PilotIceObjectsReader(pilotIcePluginCreateParam.repository, newDataObject, TypeHelper.FolderTypes, OnReadComleted); //пробуем вложенные
                        }
                        else
                        {
                            // A matched folder without children continues with null; the lookup
                            // then fails and the just-matched folder is reported through
                            // objectParent.
                            OnReadComleted(null);
                        }

                    }
                    else // закончился путь
                    {
                        //вызываем выход
                        onFindSection(newDataObject);
                    }
                }
                else
                {   //операция создания не нужна она решена записью данных секции в документ
                    // A missing element ends the walk with the deepest match found so far, which
                    // may be the project itself.
                    ExitFunc(objectParent);
                }
            }
            catch (System.Exception)
            {
                //вызываем выход
                onFindSection(null); //это выход при ошибке
            }
        }
    }
}
