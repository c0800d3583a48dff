/*
 * Builds a static map of the Pilot type hierarchy, starting from the project type. It records
 * which types directly allow document or file children and which have such types somewhere below
 * them. Build must run before Types or FolderTypes are read. It resets the map and replaces the
 * full type-name list. FolderTypes is computed on first read and cached until the next Build.
 */
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using System.Linq;

namespace PilotIcePlugin
{
    public class LinkFolder
    {
        public const int c_NoType = -1;

        /// <summary>
        /// hasDocument and hasFile mean the type directly allows a document or file child. isFolder
        /// and isDirectory mean it, or any type below it, does.
        /// </summary>
        public bool hasDocument = false;
        public bool isFolder = false;
        public bool hasFile = false;
        public bool isDirectory = false;

        public LinkFolder parent = null;
        public List<LinkFolder> Childs { get { return childs; } }

        public int typeId = c_NoType;
        public string typeName = string.Empty;

        protected List<LinkFolder> childs = new List<LinkFolder>();
    }

    public class TypeHelper
    {
        private TypeHelper() { }

        protected static IObjectsRepository repository;

        /// <summary>
        /// Every type reached from the project type, in the order found. The first entry is always
        /// the project type.
        /// </summary>
        protected static List<LinkFolder> types = new List<LinkFolder>();
        protected static LinkFolder projectFolder;

        protected static List<string> folderTypes = null;
        protected static List<string> allTypes = null;

        protected static int fileTypeId;
        protected static int documentTypeId;

        public static List<string> FolderTypes
        {
            get
            {
                if (folderTypes == null)
                {
                    folderTypes = types.Where(tp => tp.isFolder).Select(tp => tp.typeName).ToList();
                };
                return folderTypes;
            }
        }

        /// <summary>
        /// Returns a new list on each call: the folder type names followed by the document type
        /// name.
        /// </summary>
        public static List<string> FolderWithDocumentTypes
        {
            get
            {
                List<string> folderDocTypes = new List<string>(FolderTypes);
                folderDocTypes.Add(PilotIceTypes.Document);

                return folderDocTypes;
            }
        }

        public static List<string> Types { get { return allTypes; } }

        /// <summary>
        /// Returns false if the file or document type is missing, or if the project type cannot be
        /// resolved. Because of short-circuiting, the tree is not walked when either id is missing,
        /// and the map then holds only the unresolved project entry.
        /// </summary>
        public static bool Build(IObjectsRepository _repository)
        {
            repository = _repository;

            Clear();

            allTypes = repository.GetTypes().Select(tp => tp.Name).ToList();

            types.Add(new LinkFolder() { typeName = PilotIceTypes.Project });

            fileTypeId = GetTypeId(PilotIceTypes.File);
            documentTypeId = GetTypeId(PilotIceTypes.Document);

            return (fileTypeId != LinkFolder.c_NoType) 
                && (documentTypeId != LinkFolder.c_NoType)
                && BuildTree(types[0]);
        }

        protected static void Clear()
        {
            folderTypes = null;
            types.Clear();
        }

        protected static int GetTypeId(string _type)
        {
            IType type = repository.GetType(_type);
            if (type != null)
            {
                return type.Id;
            }

            return LinkFolder.c_NoType;
        }

        protected static bool BuildTree(LinkFolder _linkFolder)
        {
            bool settedTree = false;

            // The root entry is created with a name only and child entries with an id only. The
            // type is looked up by whichever one is set, and both fields are then filled in.
            IType ictype = string.IsNullOrWhiteSpace(_linkFolder.typeName) ? repository.GetType(_linkFolder.typeId) : repository.GetType(_linkFolder.typeName);
            if (ictype != null)
            {
                _linkFolder.typeId = ictype.Id;
                _linkFolder.typeName = ictype.Name;

                // Children added from here on are new to this call and are walked after the loop.
                int indexFirstNew = types.Count;
                foreach (int childTypeId in ictype.Children)
                {
                    if (childTypeId == documentTypeId)
                    {
                        _linkFolder.hasDocument = true;

                        LinkFolder parent = _linkFolder;
                        // Marks this type and its ancestors as leading to documents. The walk
                        // stops at the first ancestor already marked, because an earlier walk has
                        // already marked everything above it. Example: Project→Stage→Section,
                        // where Section allows Document, marks all three. A later Document child
                        // under Stage stops at Stage. Ancestors are followed only through each
                        // entry's single parent link.
                        while (parent != null)
                        {
                            if (parent.isFolder)
                            {
                                break;
                            }
                            parent.isFolder = true;
                            parent = parent.parent;
                        }

                        _linkFolder.isFolder = true;
                    }
                    else if (childTypeId == fileTypeId)
                    {
                        _linkFolder.hasFile = true;

                        LinkFolder parent = _linkFolder;
                        while (parent != null)
                        {
                            if (parent.isDirectory)
                            {
                                break;
                            }
                            parent.isDirectory = true;
                            parent = parent.parent;
                        }

                        _linkFolder.isDirectory = true;
                    }
                    else
                    {
                        // A type already in the map is only linked as a child and is not created
                        // or walked again. Types reachable from several parents, and cycles, are
                        // therefore processed once, and the parent link stays the first one found.
                        LinkFolder linkChild = types.Where(tp => tp.typeId == childTypeId).FirstOrDefault();
                        if (linkChild != null)
                        {
                            _linkFolder.Childs.Add(linkChild);
                            continue;
                        }
                        else
                        {
                            types.Add(new LinkFolder() { typeId = childTypeId, parent = _linkFolder });
                            _linkFolder.Childs.Add(types[types.Count - 1]);
                        }
                    }
                }

                settedTree = true;

                int countNew = types.Count;
                // Walks only the children created in this call. Entries added during those walks
                // are handled by their own recursive calls. settedTree is already true here, so
                // the result depends only on this type being found, and the children's results do
                // not change it.
                for (int index = indexFirstNew; index < countNew; index++)
                {
                    bool settedChild = BuildTree(types[index]);
                    settedTree = settedTree ? true : settedChild;
                }
            }

            return settedTree;
        }
    }
}
