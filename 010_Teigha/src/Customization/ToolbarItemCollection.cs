using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Teigha.Customization
{
    /// <summary>
    /// Represents a collection of  toolbar items.
    /// </summary>
    public class ToolbarItemCollection : CustomizationCollection
    {
        /// <summary>
        /// Add the input toolbar item to the collections.
        /// </summary>
        /// <param name="item">The toolbar item to be added to the collection</param>
        internal void AddInternal(ToolbarItemBase item)
        {
            // Adds without notifying the owning toolbar. Use this for loading.
            List.Add(item);
        }

        public ToolbarItemCollection(CustomizationElement owner)
            : base(owner)
        {
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Returns the toolbar item at specified index
        /// </summary>
        /// <param name="index">The index of the item</param>
        public new ToolbarItemBase this[int index]
        {
            get {
                // A negative index gives null; an index past the end throws from the list.
                if (index >= 0)
                {
                    return (ToolbarItemBase)List[index];
                }
                else {
                    return null;
                }
            }
            set {
                // A negative index is ignored. A replacement is reported to the toolbar as an
                // addition, and the old item gets no removal notice.
                if (index >= 0)
                {
                    List[index] = value;
                    ((Toolbar)Owner).OnToolbarButtonAdded(value);
                }
            }
        }


        //-----------------------------------------------------------------------------
        /// <summary>
        /// This method does the input value validation when the add/remove operation
        /// is performed
        /// </summary>
        protected override void OnValidate(object value)
        {
        }


        #region Methods
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Add the input ToolbarItem to this collection
        /// </summary>
        /// <param name="Item">The item to be added to the collection </param>
        public void Add(ToolbarItemBase Item)
        {
            // The Owner must be a Toolbar, or this cast throws after the item has already been
            // added.
            List.Add(Item);
            ((Toolbar)Owner).OnToolbarButtonAdded(Item);
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Remove the existing toolbar item from this collection
        /// </summary>
        /// <param name="element">The toolbar item to be removed from the collection</param>
        public new void Remove(ToolbarItemBase element)
        {
           // The toolbar is notified even when the element was absent.
           List.Remove(element);
            ((Toolbar)Owner).OnToolbarButtonRemoved(element);
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Remove the toolbar item at the specified index from this collection
        /// </summary>
        /// <param name="index">The index of the item to be removed</param>
        public new void Remove(int index)
        {
            // Only negative indexes are screened out; an index past the end throws from RemoveAt
            // before any notice is sent.
            if (index >= 0)
            {
                List.RemoveAt(index);
                ((Toolbar)Owner).OnToolbarButtonRemoved(index);
            }
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Insert the toobar item at the specified index to this collection
        /// </summary>
        /// <param name="index">The index where the item is inserted</param>
        /// <param name="value">The item to be inserted</param>
        public void Insert(int index, ToolbarItemBase value)
        {
            // A negative index appends instead of failing, and the toolbar then gets an add notice
            // rather than an insert notice.
            if (index >= 0)
            {
                List.Insert(index, value);
                ((Toolbar)Owner).OnToolbarButtonInsert(index, value);
            }
            else
            {
                List.Add(value);
                ((Toolbar)Owner).OnToolbarButtonAdded(value);
            }
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Returns the index of the toolbar item in this collection
        /// </summary>
        /// <param name="value">The interface of the toolbar item being searched</param>
        /// <returns>The index of the item, or -1 if it is not found</returns>
        public int IndexOf(ToolbarItemBase value)
        {
            // Returns -1 when the item is not found.
            return List.IndexOf(value);
        }


        //-----------------------------------------------------------------------------
        /// <summary>
        /// Checks for the existance of a specified toolbar item in this collection
        /// </summary>
        /// <param name="value">The toolbar item being searched in the collection</param>
        /// <returns>A boolean</returns>
        public bool Contains(ToolbarItemBase value)
        {
            return List.Contains(value);
        }


        //-----------------------------------------------------------------------------
        /// <summary>
        /// Copies the elements from collection to specified array
        /// </summary>
        /// <param name="array1">
        ///A one-dimensional Array that is the destination of the elements copied 
        ///from collection. The Array must have zero-based indexing.
        /// </param>
        /// <param name="index">
        ///The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(ToolbarItemBase[] array1, int index)
        {
            // A negative index is ignored. A null array or one that is too small still throws from
            // CopyTo.
            if (index >= 0)
            {
                List.CopyTo(array1, index);
            }
        }
        #endregion
    }
}
