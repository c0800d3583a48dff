using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Teigha.Customization
{
    /// <summary>
    /// Collection of CUI files. 
    /// </summary>
    /// <remarks>
    /// For backward compatibality should be not sealed
    /// </remarks>
    [DefaultMember("Item")]
    public class CuiFileCollectionBase : StringCollection
    {
        /// <summary>
        /// The constructor leaves this null. It stays null until a derived type assigns Owner.
        /// </summary>
        private ElementBase m_Owner;

        /// <summary>
        /// Nothing in this class sets this flag, and OnModified here is empty.
        /// </summary>
        internal bool m_IsModified;

        /// <summary>
        /// Initialize new instance
        /// </summary>
        public CuiFileCollectionBase()
        {
            m_IsModified = false;
            m_Owner = null;
        }

        /// <summary>
        /// Get or set the parent ElementBase for the collection
        /// </summary>
        protected ElementBase Owner
        {
            get
            {
                return m_Owner;
            }
            set
            {
                m_Owner = value;
            }
        }

        /// <param name="value">Item value to validate</param>
        protected void OnValidate(object value)
        {
        }

        protected virtual void OnModified()
        {
        }

        /// <summary>
        /// Add a reference to the menu file into this collection insert before the given item
        /// </summary>
        /// <param name="fileName">Path to the file to add</param>
        /// <param name="insertBefore">Item to insert before, if the item doesn't exist the value of the file will be add in the end</param>
        public void Add(string fileName, object insertBefore)
        {
            // insertBefore must be a string or null, because any other type throws on the cast. If
            // it is not found, fileName is appended. For example, Add("x","b") on ["a","b"] gives
            // ["a","x","b"], and Add("x","z") gives ["a","b","x"]. Unlike AliasCollection, the
            // file is never dropped.
            int idx = IndexOf((string)insertBefore);
            if (idx >= 0)
            {
                Insert(idx, fileName);
            }
            else
            {
                Add(fileName);
            }
        }

        /// <summary>
        /// Add reference to the menu file to this collection
        /// </summary>
        /// <param name="fileName">Path to reference file</param>
        /// <returns>A integer value of type System.Int.</returns>
        public new int Add(string fileName)
        {
            // Returns the index at which the file name was stored.
            return base.Add(fileName);
        }

        /// <summary>
        /// Add reference to the menu file at the given index
        /// </summary>
        /// <param name="index">Index to insert file reference</param>
        /// <param name="fileName">Path of reference file</param>
        public new void Insert(int index, string fileName)
        {
            base.Insert(index, fileName);
        }

        /// <summary>
        /// Return index of the given item in the collection.
        /// </summary>
        /// <param name="fileName">Path to reference file</param>
        /// <returns>Index of the value if exist, -1 if not.</returns>
        public new int IndexOf(string fileName)
        {
            return base.IndexOf(fileName);
        }

        /// <summary>
        /// Remove reference file by given name
        /// </summary>
        /// <param name="fileName">Path to reference file</param>
        public new void Remove(string fileName)
        {
            base.Remove(fileName);
        }

        /// <summary>
        /// Replace old reference by new reference
        /// </summary>
        /// <param name="newFile">New reference file</param>
        /// <param name="oldFile">Old reference file</param>
        public void Replace(string newFile, string oldFile)
        {
            // The new file comes first in the argument list. Only the first occurrence of oldFile
            // is replaced, and an absent oldFile leaves the collection unchanged.
            int num = IndexOf(oldFile);
            if (num >= 0)
            {
                base[num] = newFile;
            }
        }

        /// <summary>
        /// Determinates if the given reference is exist in the collecction
        /// </summary>
        /// <param name="fileName">Path to the file</param>
        /// <returns>True if reference is exist else false.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public new bool Contains(string fileName)
        {
            return base.Contains(fileName);
        }

        /// <summary>
        /// Return reference fileName by index whithin this collection.
        /// </summary>
        /// <param name="index">Index of the reference</param>
        /// <returns>File name</returns>
        public string GetFileNameByIndex(int index)
        {
            // A negative index returns null, but an index at or past Count throws.
            if (index >= 0)
            {
                return base[index];
            }
            return null;
        }
    }

    /// <summary>
    /// Collection for storing storage all CUIs files from Menus
    /// and partial customizations files.
    /// </summary>
    [DefaultMember("Item")]
    public class PartialCuiFileCollection : CuiFileCollectionBase
    {
        /// <summary>
        /// Initialize new instance
        /// </summary>
        public PartialCuiFileCollection()
        {
        }
    }
}
