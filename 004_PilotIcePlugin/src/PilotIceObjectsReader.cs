/*
 * Subscribes to a set of Pilot-ICE objects, either a parent's children or a list of ids. It
 * collects those that are Alive or Frozen and of an accepted type, and calls OnObjectsReadComleted
 * with the collection once the expected number of notifications has arrived. count starts at the
 * number of objects, and each OnNext decrements it until zero triggers the callback. Empty input
 * or a setup failure calls back with null synchronously, before the constructor returns, so
 * callers must handle both a null collection and an immediate callback.
 */
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PilotIcePlugin
{
    public class PilotIceObjectsReader : System.IObserver<IDataObject>
    {
        /// <summary>
        /// Notifications still expected; the read is complete at zero.
        /// </summary>
        private int count;
        private IObjectsRepository repository;
        /// <summary>
        /// A null or empty list accepts every type.
        /// </summary>
        private List<string> pilotIceTypes; //несколько может подаваться
        private OnObjectsReadComleted onObjectsReadComleted;
        /// <summary>
        /// Accepted objects, each Id at most once; this same collection is handed to the callback.
        /// </summary>
        private ObservableCollection<IDataObject> _childNodes = new ObservableCollection<IDataObject>();

        /// <summary>
        /// Создает объект, считывающий дочерние объекты PilotICE по родительскому объекту
        /// </summary>
        /// <param name="_repository">Репозиторий ICE</param>
        /// <param name="_parentObject">Родительский объект</param>
        /// <param name="_pilotIceTypes">Типы считываемых объектов</param> 
        /// <param name="_onObjectsReadComleted">Делегат по окончании</param> 
        public PilotIceObjectsReader(IObjectsRepository _repository, IDataObject _parentObject, List<string> _pilotIceTypes, OnObjectsReadComleted _onObjectsReadComleted)
        {
            try
            {
                repository = _repository;
                onObjectsReadComleted = _onObjectsReadComleted;
                pilotIceTypes = _pilotIceTypes;
                // One notification is expected per child id.
                count = _parentObject.Children.Count;
                if ((count < 1) && (_onObjectsReadComleted != null))
                {
                    // Nothing to read, so the caller is answered immediately with null instead of
                    // an empty collection.
                    _onObjectsReadComleted(null);
                }
                else
                {
                    ///// отвечает реактивно 
                    _repository.SubscribeObjects(
                    _parentObject.Children
                    ).Subscribe(this);
                }
            }
            catch (Exception)
            {
                // A failure while subscribing also answers with null.
                if (_onObjectsReadComleted != null)
                    _onObjectsReadComleted(null);
            }
        }

        /// <summary>
        /// Создает объект, считывающий объекты PilotICE по списку идентификаторов
        /// </summary>
        /// <param name="_repository">Репозиторий ICE</param>
        /// <param name="_readObjects">Идентификаторы считываемых объектов</param>
        /// <param name="_pilotIceTypes">Типы считываемых объектов</param> 
        /// <param name="_onObjectsReadComleted">Делегат по окончании</param> 
        public PilotIceObjectsReader(IObjectsRepository _repository, IEnumerable<Guid> _readObjects, List<string> _pilotIceTypes, OnObjectsReadComleted _onObjectsReadComleted)
        {
            try
            {
                repository = _repository;
                onObjectsReadComleted = _onObjectsReadComleted;
                pilotIceTypes = _pilotIceTypes;
                count = _readObjects.Count();
                if ((count < 1) && (_onObjectsReadComleted != null))
                {
                    _onObjectsReadComleted(null);
                }
                else
                {
                    ///// отвечает реактивно 
                    _repository.SubscribeObjects(
                    _readObjects
                    ).Subscribe(this);
                }
            }
            catch (Exception)
            {
                if (_onObjectsReadComleted != null)
                    _onObjectsReadComleted(null);
            }
        }

        /// <summary>
        /// Example: a parent with 3 children gives count 3, and the third notification brings it to
        /// 0 and fires the callback with whatever was accepted.
        /// </summary>
        public void OnNext(IDataObject value)
        {
            bool counted = false;
            try
            {
                // Once count reaches zero, later notifications from the subscription are ignored.
                if (!IsLoading())
                {
                    count--;
                    counted = true;
                    // Objects in other states, such as in the recycle bin, still count down but
                    // are not collected.
                    if ((value.ObjectStateInfo.State == ObjectState.Alive) || (value.ObjectStateInfo.State == ObjectState.Frozen))
                    {
                        bool res = true;
                        //вырежем объекты ненужного типа
                        if (pilotIceTypes != null)
                        {
                            if (pilotIceTypes.Count == 0)
                            {
                                res = true;
                            }
                            else
                            {
                                res = pilotIceTypes.Contains(value.Type.Name);
                            }
                        }
                        // A repeated notification for the same Id still decrements count but adds
                        // nothing.
                        if (res && (_childNodes.ToList().Exists(n => (n.Id == value.Id)) == false))
                        {   /// добавляем только в случае не повторения записи
                            _childNodes.Add(value);
                        }
                    }
                    if ((count == 0) && (onObjectsReadComleted != null))
                    {
                        onObjectsReadComleted(_childNodes);
                    }
                }
            }
            catch (Exception)
            {
                // A failed notification still counts as received, so the read can finish.
                if (!counted)
                {
                    count--;
                }
                // A failure on the last notification still delivers what was collected.
                if ((count <= 0) && (onObjectsReadComleted != null))
                {
                    onObjectsReadComleted(_childNodes);
                }
            }
        }

        /// <summary>
        /// Errors and completion are not used; only the count ends the read.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        /// <summary>
        /// Returns true once no notifications are outstanding.
        /// </summary>
        private Boolean IsLoading()
        {
            return (count <= 0);
        }
    }
}
