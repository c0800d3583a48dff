// Plain in-memory stand-in for the document-management host program that loads the plug-in (the host
// itself can't be had): a repository of types, objects and files over a storage folder on disk, a
// modifier that commits what a plug-in builds, an event aggregator, a licence manager that always
// refuses, a context menu, and MEF loading of the plug-in assembly.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Application = System.Windows.Forms.Application;
using System.Windows.Threading;
using Ascon.Pilot.SDK;

namespace InMemoryHost
{
    public class HostAttribute : IAttribute
    {
        public string Name { get; set; }
    }

    public class HostType : IType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<IAttribute> Attributes { get; } = new List<IAttribute>();
        public List<int> Children { get; } = new List<int>();
        /// <summary>The attribute that names an object built by a plug-in.</summary>
        public string DisplayAttribute { get; set; }

        IEnumerable<IAttribute> IType.Attributes => Attributes;
        IEnumerable<int> IType.Children => Children;
    }

    public class HostFile : IFile
    {
        public string Name { get; }
        public string Md5 { get; }
        public byte[] Body { get; }

        public HostFile(string name, byte[] body)
        {
            Name = name;
            Body = body;
            using (var md5 = MD5.Create())
                Md5 = string.Concat(md5.ComputeHash(body).Select(b => b.ToString("x2")));
        }
    }

    public class HostObject : IDataObject, IObjectStateInfo
    {
        internal string name;
        internal Dictionary<string, object> attributes = new Dictionary<string, object>();
        internal Dictionary<Guid, int> childTypes = new Dictionary<Guid, int>();
        internal List<IFile> files = new List<IFile>();

        public Guid Id { get; }
        public Guid ParentId { get; }
        public HostType Type { get; }
        public ObjectState State { get; set; } = ObjectState.Alive;
        /// <summary>Former file versions, oldest first.</summary>
        public List<IReadOnlyCollection<IFile>> Snapshots { get; private set; } = new List<IReadOnlyCollection<IFile>>();
        /// <summary>Links to other objects (each relation's TargetId is the other end).</summary>
        public List<Relation> Relations { get; private set; } = new List<Relation>();

        public HostObject(Guid id, Guid parentId, HostType type, string name)
        {
            Id = id;
            ParentId = parentId;
            Type = type;
            this.name = name;
        }

        public string DisplayName
        {
            get
            {
                object value;
                if (name == null && Type.DisplayAttribute != null && attributes.TryGetValue(Type.DisplayAttribute, out value))
                    return value.ToString();
                return name ?? string.Empty;
            }
        }

        IType IDataObject.Type => Type;
        public IReadOnlyDictionary<string, object> Attributes => attributes;
        public IReadOnlyCollection<Guid> Children => childTypes.Keys.ToList();
        public IReadOnlyDictionary<Guid, int> TypesByChildren => childTypes;
        public IObjectStateInfo ObjectStateInfo => this;
        public IReadOnlyCollection<IFile> Files => files;

        internal HostObject Clone()
        {
            var copy = (HostObject)MemberwiseClone();
            copy.attributes = new Dictionary<string, object>(attributes);
            copy.childTypes = new Dictionary<Guid, int>(childTypes);
            copy.files = new List<IFile>(files);
            copy.Snapshots = new List<IReadOnlyCollection<IFile>>(Snapshots);
            copy.Relations = new List<Relation>(Relations);
            return copy;
        }
    }

    public class StorageObject : IStorageDataObject
    {
        public string Path { get; set; }
        public bool IsDirectory { get; set; }
        public IDataObject DataObject { get; set; }
        public StorageObjectState State { get; set; }
    }

    /// <summary>Objects and types in memory; the storage mirrors the objects under the root as folders and files on disk.</summary>
    public class Repository : IObjectsRepository
    {
        private readonly object sync = new object();
        private readonly Dictionary<Guid, HostObject> objects = new Dictionary<Guid, HostObject>();
        private readonly List<HostType> types = new List<HostType>();

        public string StorageRoot { get; }
        public HostObject Root { get; }

        public Repository(string storageRoot)
        {
            StorageRoot = storageRoot;
            Root = new HostObject(SystemObjectIds.RootObjectId, SystemObjectIds.RootObjectId, new HostType { Id = 0, Name = "Root" }, "");
            objects.Add(Root.Id, Root);
        }

        public HostType AddType(string name, params string[] attributes)
        {
            var type = new HostType { Id = types.Count + 1, Name = name };
            type.Attributes.AddRange(attributes.Select(a => new HostAttribute { Name = a }));
            types.Add(type);
            return type;
        }

        public HostObject Add(IDataObject parent, HostType type, string name, IDictionary<string, object> attributes = null)
        {
            var obj = new HostObject(Guid.NewGuid(), parent.Id, type, name);
            if (attributes != null)
                foreach (var a in attributes)
                    obj.attributes[a.Key] = a.Value;
            Commit(new[] { obj }, new Relation[0][]);
            return obj;
        }

        /// <summary>Adds the folders and files found on disk under the parent's storage folder.</summary>
        public void AddStorageContent(IDataObject parent, HostType folderType, HostType fileType)
        {
            string dir = GetStoragePath(parent.Id);
            foreach (string sub in Directory.GetDirectories(dir).OrderBy(d => d))
                AddStorageContent(Add(parent, folderType, Path.GetFileName(sub)), folderType, fileType);
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f))
            {
                var obj = Add(parent, fileType, Path.GetFileName(file));
                obj.files.Add(new HostFile(obj.DisplayName, File.ReadAllBytes(file)));
            }
        }

        public HostObject Get(Guid id)
        {
            lock (sync)
            {
                HostObject obj;
                return objects.TryGetValue(id, out obj) ? obj : null;
            }
        }

        public List<HostObject> GetChildren(Guid id)
        {
            lock (sync)
                return Get(id).Children.Select(Get).ToList();
        }

        internal void Commit(IEnumerable<HostObject> changed, IEnumerable<Relation[]> links)
        {
            lock (sync)
            {
                foreach (var obj in changed)
                {
                    objects[obj.Id] = obj;
                    var parent = Get(obj.ParentId);
                    if (parent != null && parent != obj)
                        parent.childTypes[obj.Id] = obj.Type.Id;
                }
                foreach (var link in links)
                {
                    Get(link[0].TargetId).Relations.Add(link[1]);
                    Get(link[1].TargetId).Relations.Add(link[0]);
                }
            }
        }

        public IType GetType(string name)
        {
            return types.FirstOrDefault(t => t.Name == name);
        }

        public IType GetType(int id)
        {
            return types.FirstOrDefault(t => t.Id == id);
        }

        public IEnumerable<IType> GetTypes()
        {
            return types;
        }

        public IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids)
        {
            return new Subscription(this, ids.ToList());
        }

        public string GetStoragePath(Guid id)
        {
            var names = new List<string>();
            for (var obj = Get(id); obj != null && obj != Root; obj = Get(obj.ParentId))
                names.Insert(0, obj.DisplayName);
            return Path.Combine(new[] { StorageRoot }.Concat(names).ToArray());
        }

        public IEnumerable<IStorageDataObject> GetStorageObjects(IEnumerable<string> paths)
        {
            List<HostObject> all;
            lock (sync)
                all = objects.Values.Where(o => o != Root).ToList();
            foreach (string path in paths)
            {
                var obj = all.FirstOrDefault(o => GetStoragePath(o.Id) == path);
                if (obj != null)
                    yield return new StorageObject
                    {
                        Path = path,
                        IsDirectory = Directory.Exists(path),
                        DataObject = obj,
                        State = File.Exists(path) || Directory.Exists(path) ? StorageObjectState.Original : StorageObjectState.Missing
                    };
            }
        }

        /// <summary>Pushes the objects that exist, as they are now; unknown ids get no answer.</summary>
        private class Subscription : IObservable<IDataObject>, IDisposable
        {
            private readonly Repository repository;
            private readonly List<Guid> ids;

            public Subscription(Repository repository, List<Guid> ids)
            {
                this.repository = repository;
                this.ids = ids;
            }

            /// <summary>
            /// Each object that exists is pushed once, inside Subscribe, and Dispose does nothing,
            /// so a later Commit reaches no observer; the host's subscription instead keeps pushing
            /// an object whenever it changes until it is disposed.
            /// </summary>
            public IDisposable Subscribe(IObserver<IDataObject> observer)
            {
                foreach (var obj in ids.Select(repository.Get).Where(o => o != null).ToList())
                    observer.OnNext(obj);
                return this;
            }

            public void Dispose()
            {
            }
        }
    }

    public class Modifier : IObjectModifier
    {
        private readonly Repository repository;
        private readonly List<Builder> pending = new List<Builder>();
        private readonly List<Relation[]> links = new List<Relation[]>();

        public Modifier(Repository repository)
        {
            this.repository = repository;
        }

        public IObjectBuilder Create(IDataObject parent, IType type)
        {
            return Begin(new HostObject(Guid.NewGuid(), parent.Id, (HostType)type, null));
        }

        public IObjectBuilder Edit(IDataObject obj)
        {
            return Begin(repository.Get(obj.Id).Clone());
        }

        private Builder Begin(HostObject obj)
        {
            var builder = new Builder(obj);
            lock (pending)
                pending.Add(builder);
            return builder;
        }

        public void CreateLink(Relation relation1, Relation relation2)
        {
            lock (pending)
                links.Add(new[] { relation1, relation2 });
        }

        public void Apply()
        {
            lock (pending)
            {
                repository.Commit(pending.Select(b => b.Object).ToList(), links.ToList());
                pending.Clear();
                links.Clear();
            }
        }

        private class Builder : IObjectBuilder
        {
            public HostObject Object { get; }

            public Builder(HostObject obj)
            {
                Object = obj;
            }

            public IDataObject DataObject => Object;

            public IObjectBuilder SetAttribute(string name, string value)
            {
                Object.attributes[name] = value;
                return this;
            }

            public IObjectBuilder SetAttribute(string name, int value)
            {
                Object.attributes[name] = value;
                return this;
            }

            public IObjectBuilder AddFile(string path)
            {
                Object.files.Add(new HostFile(Path.GetFileName(path), File.ReadAllBytes(path)));
                return this;
            }

            public IObjectBuilder CreateFileSnapshot(string reason)
            {
                Object.Snapshots.Add(Object.files);
                Object.files = new List<IFile>();
                return this;
            }
        }
    }

    /// <summary>Licence server stand-in: every request is refused.</summary>
    public class LicenseManager : ILicenseManager
    {
        public List<int> Requested { get; } = new List<int>();
        public List<int> Released { get; } = new List<int>();

        public IObservable<bool> Consume(int licenseType)
        {
            Requested.Add(licenseType);
            return new Refusal();
        }

        public void Release(int licenseType)
        {
            Released.Add(licenseType);
        }

        private class Refusal : IObservable<bool>, IDisposable
        {
            public IDisposable Subscribe(IObserver<bool> observer)
            {
                observer.OnNext(false);
                observer.OnCompleted();
                return this;
            }

            public void Dispose()
            {
            }
        }
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> subscribers = new List<object>();

        public void Subscribe(object subscriber)
        {
            subscribers.Add(subscriber);
        }

        public void Publish<T>(T message)
        {
            foreach (var handler in subscribers.OfType<IHandle<T>>().ToList())
                handler.Handle(message);
        }
    }

    public class FileProvider : IFileProvider
    {
    }

    public class MenuItem
    {
        public string Name;
        public string Header;
        public int Index;
        public IStorageContextMenu Owner;
    }

    public class MenuHost : IMenuHost
    {
        public IStorageContextMenu Owner;
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public void AddItem(string name, string header, byte[] icon, int index)
        {
            // The icon is ignored in this stub, while the host shows it beside the item's header.
            Items.Insert(Math.Min(index, Items.Count), new MenuItem { Name = name, Header = header, Index = index, Owner = Owner });
        }
    }

    /// <summary>The host program: its services, the plug-ins it loaded, its storage context menu.</summary>
    public class Host
    {
        public Repository Repository { get; }
        public Modifier Modifier { get; }
        public LicenseManager LicenseManager { get; } = new LicenseManager();
        public EventAggregator Events { get; } = new EventAggregator();
        public FileProvider FileProvider { get; } = new FileProvider();
        public List<IDataPlugin> Plugins { get; private set; } = new List<IDataPlugin>();
        public List<IStorageContextMenu> ContextMenus { get; private set; } = new List<IStorageContextMenu>();

        public Host(string storageRoot)
        {
            Repository = new Repository(storageRoot);
            Modifier = new Modifier(Repository);
        }

        /// <summary>Composes the plug-ins of an assembly by MEF, handing them the host's services.</summary>
        public void LoadPlugins(string assemblyFile)
        {
            var container = new CompositionContainer(new AssemblyCatalog(assemblyFile));
            container.ComposeExportedValue<IObjectModifier>(Modifier);
            container.ComposeExportedValue<IObjectsRepository>(Repository);
            container.ComposeExportedValue<ILicenseManager>(LicenseManager);
            container.ComposeExportedValue<IEventAggregator>(Events);
            container.ComposeExportedValue<IFileProvider>(FileProvider);
            Plugins = container.GetExportedValues<IDataPlugin>().ToList();
            ContextMenus = container.GetExportedValues<IStorageContextMenu>().ToList();
        }

        /// <summary>The storage objects at the given paths, as the host's selection.</summary>
        public List<IStorageDataObject> Select(params string[] paths)
        {
            return Repository.GetStorageObjects(paths).ToList();
        }

        /// <summary>The context-menu items every plug-in adds for the selection.</summary>
        public List<MenuItem> ContextMenu(IEnumerable<IStorageDataObject> selection)
        {
            var items = new List<MenuItem>();
            foreach (var menu in ContextMenus)
            {
                var menuHost = new MenuHost { Owner = menu };
                menu.BuildContextMenu(menuHost, selection);
                items.AddRange(menuHost.Items);
            }
            return items;
        }

        /// <summary>Runs the item a plug-in added, and gives the window thread it may start a message loop.</summary>
        public void Click(MenuItem item)
        {
            // Mono's Dispatcher.Run pushes one frame for the whole process, so the Run of a second
            // window thread fails ("already running on a different dispatcher"); each click gets a
            // fresh one, as each thread has its own on Windows.
            var frame = typeof(Dispatcher).GetField("main_execution_frame", BindingFlags.NonPublic | BindingFlags.Static);
            if (frame != null)
                frame.SetValue(null, new DispatcherFrame());
            item.Owner.OnMenuItemClick(item.Name);
            PumpWindowThreads(TimeSpan.FromSeconds(5));
        }

        // Like the dispatchers, for the whole process: a window thread of an earlier click keeps its loop.
        private static readonly HashSet<Thread> pumped = new HashSet<Thread> { Thread.CurrentThread };

        /// <summary>
        /// A plug-in shows its window on a thread of its own and runs the WPF dispatcher loop there.
        /// On Windows that loop also pumps Windows Forms messages; Mono's does not, so the host asks
        /// each new dispatcher (waiting up to the given time for one) to run the Windows Forms loop.
        /// </summary>
        public void PumpWindowThreads(TimeSpan wait)
        {
            var field = typeof(Dispatcher).GetField("dispatchers", BindingFlags.NonPublic | BindingFlags.Static);
            if (field == null)
                return;
            var dispatchers = (Dictionary<Thread, Dispatcher>)field.GetValue(null);
            for (var end = DateTime.Now + wait; DateTime.Now < end; Thread.Sleep(50))
            {
                List<Dispatcher> fresh;
                lock (dispatchers)
                    fresh = dispatchers.Where(d => d.Key.IsAlive && pumped.Add(d.Key)).Select(d => d.Value).ToList();
                foreach (var dispatcher in fresh)
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Application.Run()));
                if (fresh.Count > 0)
                    return;
            }
        }

        public void Unload()
        {
            Events.Publish(new UnloadedEventArgs());
        }
    }
}
