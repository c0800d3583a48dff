// Stand-in for the document-management host's plug-in SDK (Ascon.Pilot.SDK), which can't be had:
// the interfaces and values 004_PilotIcePlugin uses, with only the members it calls.
using System;
using System.Collections.Generic;

namespace Ascon.Pilot.SDK
{
    /// <summary>Marker of a plug-in the host loads by MEF.</summary>
    public interface IDataPlugin
    {
    }

    /// <summary>Files of the host; handed to the plug-in, which keeps it.</summary>
    public interface IFileProvider
    {
    }

    public enum ObjectState { Alive, Frozen, InRecycleBin, DeletedPermanently }

    public enum StorageObjectState { Missing, Original }

    public enum ObjectRelationType { Custom }

    public static class SystemObjectIds
    {
        public static readonly Guid RootObjectId = new Guid("00000001-0001-0001-0001-000000000001");
    }

    public interface IAttribute
    {
        string Name { get; }
    }

    public interface IType
    {
        int Id { get; }
        string Name { get; }
        IEnumerable<IAttribute> Attributes { get; }
        /// <summary>Ids of the types an object of this type may hold.</summary>
        IEnumerable<int> Children { get; }
    }

    public interface IFile
    {
        string Name { get; }
        /// <summary>Checksum of the body as lower-case hex.</summary>
        string Md5 { get; }
    }

    public interface IObjectStateInfo
    {
        ObjectState State { get; }
    }

    public interface IDataObject
    {
        Guid Id { get; }
        Guid ParentId { get; }
        string DisplayName { get; }
        IType Type { get; }
        IReadOnlyDictionary<string, object> Attributes { get; }
        IReadOnlyCollection<Guid> Children { get; }
        /// <summary>Child id → its type id.</summary>
        IReadOnlyDictionary<Guid, int> TypesByChildren { get; }
        IObjectStateInfo ObjectStateInfo { get; }
        IReadOnlyCollection<IFile> Files { get; }
    }

    /// <summary>An object of the storage (the host's folder of files on disk).</summary>
    public interface IStorageDataObject
    {
        string Path { get; }
        bool IsDirectory { get; }
        IDataObject DataObject { get; }
        StorageObjectState State { get; }
    }

    public interface IObjectsRepository
    {
        IType GetType(string name);
        IType GetType(int id);
        IEnumerable<IType> GetTypes();
        /// <summary>Pushes each of the objects now and again whenever it changes.</summary>
        IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids);
        string GetStoragePath(Guid id);
        IEnumerable<IStorageDataObject> GetStorageObjects(IEnumerable<string> paths);
    }

    public interface IObjectBuilder
    {
        IDataObject DataObject { get; }
        IObjectBuilder SetAttribute(string name, string value);
        IObjectBuilder SetAttribute(string name, int value);
        IObjectBuilder AddFile(string path);
        /// <summary>Keeps the current files as a former version; files added after it make the new one.</summary>
        IObjectBuilder CreateFileSnapshot(string reason);
    }

    public class Relation
    {
        public Guid Id { get; set; }
        public ObjectRelationType Type { get; set; }
        public string Name { get; set; }
        public Guid TargetId { get; set; }
    }

    public interface IObjectModifier
    {
        IObjectBuilder Create(IDataObject parent, IType type);
        IObjectBuilder Edit(IDataObject obj);
        /// <summary>Links two objects: each end names the object it points at.</summary>
        void CreateLink(Relation relation1, Relation relation2);
        /// <summary>Commits everything built since the last Apply.</summary>
        void Apply();
    }

    public interface ILicenseManager
    {
        /// <summary>Answers once whether a licence of that type was taken.</summary>
        IObservable<bool> Consume(int licenseType);
        void Release(int licenseType);
    }

    public interface IHandle<T>
    {
        void Handle(T message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
    }

    /// <summary>Sent when the host unloads its plug-ins.</summary>
    public class UnloadedEventArgs : EventArgs
    {
    }

    public interface IMenuHost
    {
        void AddItem(string name, string header, byte[] icon, int index);
    }

    /// <summary>Context menu of the storage: the plug-in adds items for the selection and runs the one clicked.</summary>
    public interface IStorageContextMenu
    {
        void BuildContextMenu(IMenuHost menuHost, IEnumerable<IStorageDataObject> selection);
        void OnMenuItemClick(string itemName);
    }
}
