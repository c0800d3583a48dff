/*
 * Builds and fills the plugin's WinForms project tree from Pilot data objects, and turns a project
 * into a stored processing task. The static builder methods create section, folder, document and
 * file nodes, and hand each new node to an optional callback; several of them add the node through
 * Invoke on the control hosting the tree. The command classes share one PilotIcePluginCreateParam.
 * ReadProjectCommand climbs parent objects to fill in the project identity,
 * CommandLoadSourceContent loads one level of a source folder, and CommandCommonCreateTask stores
 * a task record and then walks every folder of the project. Folders that are not yet loaded get a
 * placeholder child, so they show an expand marker before their contents are fetched.
 */
using Ascon.Pilot.SDK;
using CommonPlugin;
using DataBaseCom;
using LogicPlugin;
using RecognizeInterface;
using RecognizeLib;
using System;
using System.Linq;
using System.Windows.Forms;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace PilotIcePlugin
{
    /// <summary>
    /// класс загрузки данных проекта
    /// </summary>
    class PilotIceProjectTreeBulder
    {
        /// <summary>
        /// возвращает вершину секции документа в секциях проекта
        /// </summary>
        public static System.Windows.Forms.TreeNode getSectionTreeBottom(PluginFolderTreeNode node, LogicPlugin.PluginDocument doc)
        {
            // Without a section path there is nothing to place, so callers get null and must
            // handle it. The start node itself is not checked, so it must not be null.
            if (doc == null || doc == null || string.IsNullOrWhiteSpace(doc.Section))
            {
                return null;
            }
            TreeNode parentNode = node;
            TreeNode currentNode = null;
            PilotIceObject obj = null;
            // Each backslash-separated level is matched by exact text against the children of the
            // previous level. For Section "A\B", an existing child "A" is reused and only a
            // missing "B" is created beneath it; the deepest node is returned.
            foreach (var sectionLevel in doc.Section.Split('\\'))
            {
                bool bExist = false;
                foreach (TreeNode sNode in parentNode.Nodes)
                {
                    bExist = sNode.Text == sectionLevel;
                    if (bExist)
                    {
                        currentNode = sNode;
                        break;
                    }
                }

                if (!bExist)
                {
                    // The node type is chosen from the start node, not per level: under a file
                    // node every created level becomes a section, and anywhere else every created
                    // level becomes a subsection. Codes are left empty.
                    if (node.DBItem is PilotIceFile)
                    {
                        obj = new PilotIceSection { Name = sectionLevel, Code = "" };
                    }
                    else
                    {
                        obj = new PilotIceSubsection { Name = sectionLevel, Code = "" };
                    }

                    // Created nodes are marked loaded, so they carry no placeholder child.
                    PluginFolderTreeNode newNode = new PluginFolderTreeNode
                    {
                        Text = sectionLevel,
                        Loaded = true,
                        DBItem = obj
                    };
                    currentNode = newNode;
                    parentNode.Nodes.Add(currentNode);
                }
                // Descend whether the level was found or created, so the next level is searched
                // inside it.
                parentNode = currentNode;
            }

            return currentNode;
        }

        /// <summary>
        /// приводит в порядок настройки аттрибутов
        /// </summary>
        public static System.Collections.Generic.List<PairAttributeSetting> PrepareSettings(System.Collections.Generic.List<PairAttributeSetting> _pairAttributeSettings)
        {
            // Returns a new list that holds only the pairs whose attribute name and value are both
            // non-blank, in their original order; the input list is not changed. An empty input
            // gives an empty list.
            System.Collections.Generic.List<PairAttributeSetting> resultPairAttributeSettings = new System.Collections.Generic.List<PairAttributeSetting>();
            for (int i = 0; i < _pairAttributeSettings.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(_pairAttributeSettings[i].attribute) && !string.IsNullOrWhiteSpace(_pairAttributeSettings[i].setting))
                {
                    resultPairAttributeSettings.Add(_pairAttributeSettings[i]);
                }
            }
            return resultPairAttributeSettings;
        }

        /// <summary>
        /// создает ссылку - связь между файлом исходных данных и результатом распознавания
        /// </summary>
        public static void CreateSourceFileLink(System.Guid _guidSrc, System.Guid _guidDst, IObjectModifier _modifier)
        {
            // Both relation ends share one freshly generated id and a name built from it ("RL_"
            // plus the id as 32 hex digits without dashes). One end targets the source object and
            // the other targets the result object.
            Guid guidRelation = Guid.NewGuid();
            string name = "RL_" + guidRelation.ToString("N");
            ObjectRelationType type = ObjectRelationType.Custom;
            Relation objSource = new Relation
            {
                Id = guidRelation,
                Type = type,
                Name = name,
                TargetId = _guidSrc,
            };
            Relation objDecoration = new Relation
            {
                Id = guidRelation,
                Type = type,
                Name = name,
                TargetId = _guidDst,
            };
            // This method does not call Apply on the modifier, so committing the link is left to
            // the caller.
            _modifier.CreateLink(objSource, objDecoration);
        }

        /// <summary>
        /// обновляет атрибуты объекта
        /// </summary>
        protected static void SaveSettings(IDataObject _iDataObject, IObjectModifier _modifier, System.Collections.Generic.List<PairAttributeSetting> _pairAttributeSettings)
        {
            // With no modifier, or with a null or empty list of pairs, nothing happens.
            var dataObject = _iDataObject;
            if (_modifier != null)
            {
                if (_pairAttributeSettings != null && _pairAttributeSettings.Count > 0)
                {
                    // Walks backwards so that RemoveAt does not shift items not yet visited. A
                    // pair is dropped when the object already has that attribute with the same
                    // value, compared as strings. The list passed in is changed in place.
                    for (int i = _pairAttributeSettings.Count - 1; i >= 0; i--)
                    {
                        if (System.Linq.Enumerable.Any(dataObject.Attributes, attr => attr.Key.ToString() == _pairAttributeSettings[i].attribute && attr.Value.ToString() == _pairAttributeSettings[i].setting))
                        {
                            _pairAttributeSettings.RemoveAt(i);
                        }
                    }

                    // Edit and Apply run only when at least one pair would change something, so an
                    // object that already matches is not touched. Example: pairs (A=1, B=2) on an
                    // object that has A=1 leave only B=2 to set.
                    if (_pairAttributeSettings.Count > 0)
                    {
                        var builder = _modifier.Edit(dataObject);
                        if (builder != null)
                        {
                            for (int i = 0; i < _pairAttributeSettings.Count; i++)
                            {
                                builder.SetAttribute(_pairAttributeSettings[i].attribute, _pairAttributeSettings[i].setting);
                            }

                            // Apply runs once, after all attributes are set on the builder. If
                            // Edit returns null, no attributes are written.
                            _modifier.Apply();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the object by id through ObjectLoader and, once it arrives, writes the settings to
        /// it through SaveSettings. SaveSettings trims the filtered copy made by PrepareSettings,
        /// so the caller's list keeps all its pairs. Nothing happens without a repository or with a
        /// null or empty list.
        /// </summary>
        public static void saveAfterSettings(System.Guid _guid, IObjectsRepository _repository, IObjectModifier _modifier, System.Collections.Generic.List<PairAttributeSetting> _pairAttributeSettings)
        {
            if (_repository != null && _pairAttributeSettings != null && _pairAttributeSettings.Count > 0)
            {
                var loader = new Ascon.Pilot.SDK.CreateObjectSample.ObjectLoader(_repository);
                loader.Load(
                    _guid,
                    (o) =>
                    {
                        SaveSettings(o, _modifier, PrepareSettings(_pairAttributeSettings));
                    });
            }
        }

        /// <summary>
        /// создает узел
        /// </summary>
        public static void makeNode(Ascon.Pilot.SDK.IDataObject _value, PluginTreeNode _root, OnCreatePluginNode _onCreatePluginNode)
        {
            // Dispatches on the type name: documents become document nodes, any type in
            // TypeHelper.FolderTypes becomes a section node, and all other types are ignored.
            string _type = _value.Type.Name;
            if (_type == PilotIceTypes.Document)
            {
                makeDocumentNode(_value, _root, _onCreatePluginNode);
            }
            else if (TypeHelper.FolderTypes.Contains(_type))
            {
                makeSectionNode(_value, _root, _onCreatePluginNode);
            }
        }

        /// <summary>
        /// создает узел документа
        /// </summary>
        public static void makeDocumentNode(Ascon.Pilot.SDK.IDataObject _value, PluginTreeNode _root, OnCreatePluginNode _onCreatePluginNode)
        {
            // Only a PilotIceFolder parent takes document nodes. For any other parent nothing is
            // created and the callback is not called.
            PilotIceFolder root = _root as PilotIceFolder;
            if (root == null)
            {
                return;
            }

            // The document's ProductID is its object id as 32 hex digits without dashes. The node
            // has no children to fetch, so it is marked loaded.
            PilotIceDocumentNode newNode = new PilotIceDocumentNode(_value.Id)
            {
                Text = _value.DisplayName,
                Loaded = true,
                DBItem = new PilotIceDocument()
                {
                    ProductID = _value.Id.ToString("N")
                }
            };
            // Invoke runs the add on the thread that owns the control hosting the tree and waits
            // for it to finish, so the node is already in the tree when the callback below runs.
            // The tree must be attached to a parent control. Adding a child also marks the parent
            // folder as loaded.
            root.TreeView.Parent.Invoke(new MethodInvoker(() =>
            {
                root.Nodes.Add(newNode);
                root.Loaded = true;
            }));
            if (_onCreatePluginNode != null)
            {
                // The callback runs on the calling thread, not inside Invoke.
                _onCreatePluginNode(newNode);
            }
        }

        /// <summary>
        /// создает узел секции документа
        /// </summary>
        public static void makeSectionNode(Ascon.Pilot.SDK.IDataObject _value, PluginTreeNode _root, OnCreatePluginNode _onCreatePluginNode)
        {
            PilotIceFolder root = _root as PilotIceFolder;
            if (root == null)
            {
                return;
            }

            string _name = "";
            string _code = "";
            // Name and Code are read from the object's attributes; any that are missing stay empty
            // strings.
            foreach (var attr in _value.Attributes)
            {
                if (attr.Key == PilotIceSection.Attributes.Name)
                {
                    _name = attr.Value.ToString();
                }

                if (attr.Key == PilotIceSection.Attributes.Code)
                {
                    _code = attr.Value.ToString();
                }
            }

            PilotIceFolder newNode = new PilotIceFolder(_value.Id)
            {
                Text = _value.DisplayName,
                Loaded = false,
                DBItem = new PilotIceSection()
                {
                    ProductID = _value.Id.ToString("N"),
                    Name = _name,
                    Code = _code,
                }
            };
            // The placeholder child makes the collapsed folder show an expand marker before its
            // real children exist; Loaded = false records that they still have to be fetched.
            PluginFolderTreeNode fakeTreeNode = new PluginFolderTreeNode
            {
                Text = "загрузка..."
            };
            newNode.Nodes.Add(fakeTreeNode);
            newNode.Collapse();
            // The node is added on the control's thread, and ControlExpandCollapse runs after the
            // node is in the tree, inside the same Invoke.
            root.TreeView.Parent.Invoke(new MethodInvoker(() =>
            {
                root.Nodes.Add(newNode);
                root.Loaded = true;
                newNode.ControlExpandCollapse();
            }));
            if (_onCreatePluginNode != null)
            {
                _onCreatePluginNode(newNode);
            }
        }

        /// <summary>
        /// делит путь на голову и хвост
        /// </summary>
        public static PairSection SplitSection(string _sectionPath, string _splitter)
        {
            // Splits at the first occurrence of the splitter: with "\" and "A\B\C", the head is
            // "A" and the tail is "B\C". When the splitter is missing or sits at index 0, the
            // whole path becomes the head and the tail is empty.
            PairSection res = new PairSection();
            int index = _sectionPath.IndexOf(_splitter);
            if (index > 0)
            {
                res.headSection = _sectionPath.Substring(0, index);
                res.tailSection = _sectionPath.Substring(index + 1);
            }
            else
            {
                res.headSection = _sectionPath;
                res.tailSection = string.Empty;
            }
            return res;
        }

        /// <summary>
        /// создает объект дерева для корневого исходного каталога
        /// </summary>
        public static PluginTreeNode MakePilotIceSourceProjectFolder(Guid _guid, string Name)
        {
            // Returns a detached, collapsed root source folder with a placeholder child, so it can
            // be expanded and filled later.
            var rootNode = new PilotIceSourceFolder(_guid)
            {
                Text = Name,
                Loaded = false,
            };

            PluginFolderTreeNode fakeTreeNode = new PluginFolderTreeNode
            {
                Text = "загрузка..."
            };
            rootNode.Nodes.Add(fakeTreeNode);
            rootNode.Collapse();
            return rootNode;
        }

        /// <summary>
        /// собирает полный путь вверх по дереву объектов
        /// </summary>
        public static string MakePathName(TreeNode _rootNode)
        {
            // Walks up to the top node, putting each visited node's text followed by the platform
            // directory separator in front of the path built so far. The top node's text is
            // prepended last.
            string _pathName = "";
            TreeNode parent = _rootNode;
            while (parent.Parent != null)
            {
                _pathName = parent.Text + System.IO.Path.DirectorySeparatorChar + _pathName;
                parent = parent.Parent;
            }
            _pathName = parent.Text + _pathName;
            return _pathName;
        }

        /// <summary>
        /// создает объект дерева для исходного каталога
        /// </summary>
        public static void MakePilotIceSourceFolder(IDataObject iDataObject, PilotIceSourceFolder _rootNode, PilotIcePluginCreateParam _pilotIcePluginCreateParam, OnCreatePluginNode _onCreatePluginNode = null)
        {
            // Only project folder objects become source folder nodes; null arguments and other
            // types are ignored.
            if (iDataObject == null || _rootNode == null || iDataObject.Type.Name != PilotIceTypes.ProjectFolder)
            {
                return;
            }

            // The filter applies only when it has at least two entries: entry 0 is a path prefix,
            // and the part of the folder path after the prefix's length must begin some entry, or
            // the folder is skipped. Example: with a five-character prefix, the path "xxxxx\A"
            // gives "\A", which is kept if any entry starts with "\A". A path no longer than the
            // prefix is not filtered.
            if (_pilotIcePluginCreateParam.filesFilter != null && _pilotIcePluginCreateParam.filesFilter.Count > 1)
            {
                string _pathName = System.IO.Path.Combine(MakePathName(_rootNode), iDataObject.DisplayName);
                if (_pathName.Length > _pilotIcePluginCreateParam.filesFilter[0].Length)
                {
                    string searchStr = _pathName.Substring(_pilotIcePluginCreateParam.filesFilter[0].Length);
                    if (_pilotIcePluginCreateParam.filesFilter.FirstOrDefault(str => str.IndexOf(searchStr) == 0) == null)
                    {
                        return;
                    }
                }
            }

            // The node is added directly, without Invoke, and gets a placeholder child so that its
            // own contents can be loaded later.
            var node = new PilotIceSourceFolder(iDataObject.Id)
            {
                Text = iDataObject.DisplayName,
                Loaded = false,
            };

            PluginFolderTreeNode fakeTreeNode = new PluginFolderTreeNode
            {
                Text = "загрузка..."
            };
            node.Nodes.Add(fakeTreeNode);
            node.Collapse();
            _rootNode.Nodes.Add(node);

            if (_onCreatePluginNode != null)
            {
                _onCreatePluginNode(node);
            }
        }

        /// <summary>
        /// создает объект дерева для файла исходного каталога
        /// </summary>
        public static void MakePilotIceFileTreeNode(IDataObject iDataObject, PilotIceSourceFolder _rootNode, PilotIcePluginCreateParam _pilotIcePluginCreateParam, OnCreatePluginNode _onCreatePluginNode = null)
        {
            // Only file objects that pass the DWG format check on their display name become file
            // nodes, and only when a repository is available and the storage path is non-blank.
            if (_pilotIcePluginCreateParam.repository == null || iDataObject == null || _rootNode == null || iDataObject.Type.Name != PilotIceTypes.File || !ReaderFileFormat.isFormatDWG(iDataObject.DisplayName))
            {
                return;
            }

            string _storagePath = _pilotIcePluginCreateParam.repository.GetStoragePath(iDataObject.Id);
            if (string.IsNullOrWhiteSpace(_storagePath))
            {
                return;
            }

            // With at least two filter entries, entry 0 must occur in the storage path, and the
            // rest of the path after that prefix's length must equal one entry exactly. Example:
            // prefix "C:\S" and path "C:\S\a.dwg" give "\a.dwg", which must be listed as it
            // stands.
            if (_pilotIcePluginCreateParam.filesFilter != null && _pilotIcePluginCreateParam.filesFilter.Count > 1)
            {
                if (_storagePath.IndexOf(_pilotIcePluginCreateParam.filesFilter[0]) < 0)
                {
                    return;
                }

                string searchStr = _storagePath.Substring(_pilotIcePluginCreateParam.filesFilter[0].Length);
                if (_pilotIcePluginCreateParam.filesFilter.IndexOf(searchStr) < 0)
                {
                    return;
                }
            }

            // Only the first storage object's state counts. If none is returned, the state stays
            // Missing and no node is created.
            var storageState = StorageObjectState.Missing;
            var list = _pilotIcePluginCreateParam.repository.GetStorageObjects(new string[] { _storagePath }).ToList();
            foreach (var storageObject in list)
            {
                storageState = storageObject.State;
                break;
            }

            if (storageState != StorageObjectState.Missing)
            {
                IFile iFile = null;
                // For an Original file, the MD5 is taken from the object's file entry whose name
                // equals the display name. In every other state, or when no such entry exists,
                // WrapperMD5.GetMd5Hash is given the storage path instead.
                if (storageState == StorageObjectState.Original)
                {
                    iFile = iDataObject.Files.FirstOrDefault(f => f.Name == iDataObject.DisplayName);
                }

                PilotIceFileTreeNode fileNode = new PilotIceFileTreeNode
                {
                    Text = iDataObject.DisplayName,
                    Loaded = false,
                    DBItem = new PilotIceFile(iDataObject, _pilotIcePluginCreateParam, _storagePath, iFile == null ? WrapperMD5.GetMd5Hash(_storagePath) : iFile.Md5)
                };
          
                // Both the add and the callback run inside Invoke on the control's thread, so the
                // callback sees the node already attached.
                _rootNode.TreeView.Parent.Invoke(new MethodInvoker(() =>
                {
                    _rootNode.Nodes.Add(fileNode);
                    if (_onCreatePluginNode != null)
                    {
                        _onCreatePluginNode(fileNode);
                    }
                }));
             }
        }

        
        /// <summary>
        /// ищет дерево документа распознавания
        /// </summary>
        public static DocumentTreeNode FindDocumentTreeNode(PluginDocumentTreeNode _pluginDocumentTreeNode)
        {
            // Takes the grandparent when it is a MainDocumentTreeNode and the parent otherwise,
            // then returns null if that node is not a DocumentTreeNode. The node passed in must
            // have a parent.
            var node = _pluginDocumentTreeNode.Parent.Parent is MainDocumentTreeNode ? _pluginDocumentTreeNode.Parent.Parent : _pluginDocumentTreeNode.Parent;
            return node as DocumentTreeNode;
        }

        /// <summary>
        /// ищет дерево файла pilot-ice
        /// </summary>
        public static PilotIceFileTreeNode FindPilotIceFileTreeNode(TreeNode _treeNode)
        {
            if (_treeNode == null)
            {
                return null;
            }
            TreeNode parent = _treeNode;
            // The search starts with the node itself, so a file node returns itself. Reaching the
            // top without a match gives null.
            while (parent.Parent != null && !(parent is PilotIceFileTreeNode))
            {
                parent = parent.Parent;
            }
            return parent as PilotIceFileTreeNode;
        }
    } 

    /// <summary>
    /// пара секций документа - путей вхождений внутри проекта
    /// </summary>
    public class PairSection
    {
        /// <summary>
        /// Head is the first path level and tail is the remainder, as filled in by SplitSection.
        /// </summary>
        public string headSection;
        public string tailSection;

        /// <summary>
        /// строит путь
        /// </summary>
        public string Unite(string _splitter)
        {
            // Joins head and tail with the splitter, which undoes SplitSection when a split
            // happened. With an empty tail the result ends in the splitter: "A" becomes "A\".
            return headSection + _splitter + tailSection;
        }
    }

    /// <summary>
    /// Base of the read commands. It holds the shared create parameter, which the subclasses read
    /// and ReadProjectCommand writes, and offers ReadFolder, which sends child objects to the
    /// overridable OnReadComleted.
    /// </summary>
    public class     CommandCommon
    {
        protected PilotIcePluginCreateParam pilotIcePluginCreateParam;
        /// <summary>
        /// конструктор
        /// </summary>
        public CommandCommon(PilotIcePluginCreateParam _pilotIcePluginCreateParam)
        {
            pilotIcePluginCreateParam = _pilotIcePluginCreateParam;
        }

        /// <summary>
        /// Receives a batch of read objects. The base version ignores them, so commands that read
        /// folders override it.
        /// </summary>
        protected virtual void OnReadComleted(System.Collections.ObjectModel.ObservableCollection<IDataObject> _childObjects)
        {
        }

        /// <summary>
        /// обработка получения вложенных данных родительского объекта
        /// </summary>
        protected void ReadFolder(Ascon.Pilot.SDK.IDataObject objectFolder)
        {
            if (objectFolder == null)
            {
                return;
            }

            // An object without children starts no read, and OnReadComleted is not called for it.
            // Only project folders and files are requested.
            if (objectFolder.Children != null && objectFolder.Children.Count > 0)
            {
                new PilotIceObjectsReader(
                    pilotIcePluginCreateParam.repository,
                    objectFolder,
                    new System.Collections.Generic.List<string>{ PilotIceTypes.ProjectFolder, PilotIceTypes.File } ,
                    OnReadComleted);
            }
        }
    }

    /// <summary>
    /// повторная команда проекта
    /// </summary>
    public class ReadProjectCommand : CommandCommon
    {
        /// <summary>
        /// Id of the object this command resolves; each step up the parent chain uses a new command
        /// with the parent's id.
        /// </summary>
        private System.Guid guid;
        /// <summary>
        /// конструктор
        /// </summary>
        public ReadProjectCommand(PilotIcePluginCreateParam _pilotIcePluginCreateParam, System.Guid _guid) : base(_pilotIcePluginCreateParam)
        {
            guid = _guid;
            // The read starts in the constructor with no type filter, so creating the command is
            // enough to start resolving the project.
            new PilotIceObjectsReader(pilotIcePluginCreateParam.repository, new Guid[] { guid }, null, OnReadComleted);
        }

        /// <summary>
        /// обработка получения вложенных данных родительского объекта
        /// </summary>
        protected override void OnReadComleted(System.Collections.ObjectModel.ObservableCollection<IDataObject> _childObjects)
        {
            if (_childObjects != null)
            {
                // Only the object with this command's id is used; if it is absent, the chain stops
                // here.
                var child = _childObjects.ToList().FirstOrDefault(obj => obj.Id == guid);
                if (child != null)
                {
                    var _type = child.Type.Name;
                    var _name = child.DisplayName;
                    // Reaching a Project ends the climb: its id and name are stored, and it
                    // becomes the top folder only if no matching folder was met on the way up.
                    if (child.Type.Name == PilotIceTypes.Project)
                    {
                        if (pilotIcePluginCreateParam.topFolderGuid == System.Guid.Empty)
                        {
                            pilotIcePluginCreateParam.topFolderGuid = child.Id;
                        }
                        pilotIcePluginCreateParam.projectGuid = guid;
                        pilotIcePluginCreateParam.projectName = child.DisplayName;
                        pilotIcePluginCreateParam.sourceProjectName = child.DisplayName;
                        return;
                   }
                    else if (pilotIcePluginCreateParam.topFolderGuid == System.Guid.Empty && child.Type.Name == PilotIceTypes.ProjectFolder && child.DisplayName == pilotIcePluginCreateParam.checkFolder)
                    {
                        // The first project folder named checkFolder met while climbing, the one
                        // nearest the start object, becomes the top folder. Later matches are
                        // skipped because the id is then no longer empty.
                        pilotIcePluginCreateParam.topFolderGuid = child.Id;
                    }

                    var _parentId = child.ParentId;
                    // Climbs one level by reading the parent with a new command. An object whose
                    // parent id equals its own id stops the chain.
                    if (child.ParentId != guid)
                    {
                        new ReadProjectCommand(pilotIcePluginCreateParam, child.ParentId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// загрузка содержимого каталога плагина
    /// </summary>
    public class CommandLoadSourceContent : CommandCommon
    {
        private PilotIceSourceFolder rootNode;
        private OnCreatePluginNode onCreatePluginNode;

        /// <summary>
        /// конструктор
        /// </summary>
        public CommandLoadSourceContent(PilotIcePluginCreateParam _pilotIcePluginCreateParam, PilotIceSourceFolder _rootNode, OnCreatePluginNode _onCreatePluginNode = null) : base(_pilotIcePluginCreateParam)
        {
            // Without a root node the command reads nothing and does nothing.
            if (_rootNode == null )
            {
                return;
            }
            rootNode = _rootNode;
            onCreatePluginNode = _onCreatePluginNode;
            // The read has two steps: first the root folder object itself, limited to project and
            // project folder types, then its children through ReadFolder.
            new PilotIceObjectsReader(
                pilotIcePluginCreateParam.repository,
                new Guid[] { rootNode.guid },
                new System.Collections.Generic.List<string>(){ PilotIceTypes.Project, PilotIceTypes.ProjectFolder },
                OnReadCompletedObjectFolder);
        }

        private void OnReadCompletedObjectFolder(System.Collections.ObjectModel.ObservableCollection<IDataObject> _childObjects)
        {
            Ascon.Pilot.SDK.IDataObject iDataObject = null;
            if (_childObjects != null)
            {
                // If the object is null or not found, ReadFolder returns at once, so no nodes are
                // added and the final null callback is not sent.
                iDataObject = _childObjects.ToList().Find(obj => obj.Id == rootNode.guid);
            }
            ReadFolder(iDataObject);
        }

        /// <summary>
        /// обработка получения вложенных данных родительского объекта
        /// </summary>
        protected override void OnReadComleted(System.Collections.ObjectModel.ObservableCollection<IDataObject> _childObjects)
        {
            if (_childObjects != null)
            {
                // Loads only one level: folders become expandable placeholders and files become
                // file nodes, each filtered by the builder methods.
                foreach (var child in _childObjects.ToList())
                {
                    if (child.Type.Name == PilotIceTypes.ProjectFolder)
                    {
                        PilotIceProjectTreeBulder.MakePilotIceSourceFolder(child, rootNode, pilotIcePluginCreateParam, onCreatePluginNode);
                    }
                    else if (child.Type.Name == PilotIceTypes.File)
                    {
                        PilotIceProjectTreeBulder.MakePilotIceFileTreeNode(child, rootNode, pilotIcePluginCreateParam, onCreatePluginNode);
                    }
                }
            }
            if (onCreatePluginNode != null)
            {
                // A null call after the batch tells the callback that this level is done; it comes
                // after every child has been handled.
                onCreatePluginNode(null);
            }
        }
    }

    /// <summary>
    /// создать задание на обработку
    /// </summary>
    public partial class CommandCommonCreateTask : CommandCommon
    {
        /// <summary>
        /// The task record is built from the shared parameter, so projectGuid and sourceProjectName
        /// must be filled in first, for example by ReadProjectCommand.
        /// </summary>
        protected TaskParam taskParam = new TaskParam();

        /// <summary>
        /// конструктор
        /// </summary>
        public CommandCommonCreateTask(PilotIcePluginCreateParam _pilotIcePluginCreateParam, System.DateTime _dtStart, TaskType _taskType) : base(_pilotIcePluginCreateParam)
        {
            taskParam.guid = pilotIcePluginCreateParam.projectGuid;
            taskParam.name = pilotIcePluginCreateParam.sourceProjectName;
            taskParam.type = _taskType;
            taskParam.dtStart = _dtStart;

            // The task is appended through an open database connection that the using block
            // disposes. If opening fails, no task is stored, but the project walk below still
            // starts.
            using (DatabaseCover databaseCover = new DatabaseCover(pilotIcePluginCreateParam.databaseParameters))
            {
                if (databaseCover.databaseOpen())
                {
                    databaseCover.database.transactionPrepare();
                    databaseCover.database.storeTaskAppend(taskParam);
                }
            }

            // After the task is stored, the project object is read and its contents are walked.
            new PilotIceObjectsReader(
                pilotIcePluginCreateParam.repository,
                new Guid[] { pilotIcePluginCreateParam.projectGuid },
                 new System.Collections.Generic.List<string> { PilotIceTypes.Project, PilotIceTypes.ProjectFolder },
                OnReadCompletedObjectFolder);
        }

        private void OnReadCompletedObjectFolder(System.Collections.ObjectModel.ObservableCollection<IDataObject> _childObjects)
        {
            Ascon.Pilot.SDK.IDataObject iDataObject = null;
            if (_childObjects != null)
            {
                iDataObject = _childObjects.ToList().Find(obj => obj.Id == pilotIcePluginCreateParam.projectGuid);
            }
            ReadFolder(iDataObject);
        }

        /// <summary>
        /// обработка получения вложенных данных родительского объекта
        /// </summary>
        protected override void OnReadComleted(System.Collections.ObjectModel.ObservableCollection<IDataObject> _childObjects)
        {
            if (_childObjects != null)
            {
                // Folders are read again through ReadFolder, so the walk descends into every
                // subfolder. Each other child goes to ProcessInner; ReadFolder requests only
                // folders and files.
                foreach (var child in _childObjects)
                {
                    if (child.Type.Name == PilotIceTypes.ProjectFolder)
                    {
                        ReadFolder(child);
                    }
                    else
                    {
                        ProcessInner(child);
                    }
                }
            }
        }
    }

    /// <summary>
    /// создание задания на печать
    /// </summary>
    public class CommandCreateTaskPrint : CommandCommonCreateTask
    {
        /// <summary>
        /// конструктор
        /// </summary>
        public CommandCreateTaskPrint(PilotIcePluginCreateParam _pilotIcePluginCreateParam, System.DateTime _dtStart) : base(_pilotIcePluginCreateParam, _dtStart, TaskType.TaskPrint)
        {
        }
    }

    /// <summary>
    /// создание задания на распознавание
    /// </summary>
    public class CommandCreateTaskRecognize : CommandCommonCreateTask
    {
        private new TaskParam taskParam = new TaskParam();

        /// <summary>
        /// конструктор
        /// </summary>
        public CommandCreateTaskRecognize(PilotIcePluginCreateParam _pilotIcePluginCreateParam, System.DateTime _dtStart) : base(_pilotIcePluginCreateParam, _dtStart, TaskType.TaskRecognize)
        {
        }
    }
}
