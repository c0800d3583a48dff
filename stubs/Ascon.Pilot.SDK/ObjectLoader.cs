// Stand-in for the host SDK's sample helper Ascon.Pilot.SDK.CreateObjectSample.ObjectLoader:
// loads one object by id and hands it to a callback once.
using System;

namespace Ascon.Pilot.SDK.CreateObjectSample
{
    public class ObjectLoader : IObserver<IDataObject>
    {
        private readonly IObjectsRepository _repository;
        private IDisposable _subscription;
        private Action<IDataObject> _onLoaded;
        private Guid _id;
        private bool _loaded;

        public ObjectLoader(IObjectsRepository repository)
        {
            _repository = repository;
        }

        public void Load(Guid id, Action<IDataObject> onLoaded)
        {
            _id = id;
            _onLoaded = onLoaded;
            _loaded = false;
            _subscription = _repository.SubscribeObjects(new[] { id }).Subscribe(this);
            if (_loaded)
                _subscription.Dispose();
        }

        public void OnNext(IDataObject value)
        {
            if (_loaded || value.Id != _id)
                return;
            _loaded = true;
            if (_subscription != null)
                _subscription.Dispose();
            _onLoaded(value);
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
