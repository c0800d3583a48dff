using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;

namespace Teigha.Customization
{
    /// <summary>
    /// The base for ribbon tab collections. Most of its members are placeholders that the concrete
    /// class overrides.
    /// </summary>
    public abstract class RibbonTabSourceCollectionAbs : CustomizationCollection
    {
        public RibbonTabSourceCollectionAbs()
        {
        }

        /// <summary>
        /// Returns the ribbon tab with the given element id
        /// </summary>
        /// <param name="elementId">The element id to look for</param>
#pragma warning disable 109

        public new RibbonTabSource this[string elementId]
        {
            // Always null, so a lookup by element id never finds a tab.
            get
            {
                return null;
            }
        }

        public new RibbonTabSource this[int index]
        {
            get
            {
                // Casts whatever the base holds at that index, so a stored non-tab element throws
                // here.
                return (RibbonTabSource)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

#pragma warning restore 109

        protected override void OnInsertComplete(int idx, object o)
        {
        }

        /// <summary>
        /// Always null; this overload never clones.
        /// </summary>
        public virtual CustomizationElement Clone(CustomizationElement source, CustomizationElement insertBefore, ref ContainerCloneAction action) { return null; }
        protected override void PostProcessCollection(CustomizationElement owner)
        {
        }
        public abstract RibbonTabSource Clone(RibbonTabSource source, RibbonTabSource insertBefore);

        public virtual void Add(RibbonTabSource item)
        {
        }

        /// <summary>
        /// Remove the ribbon tab item at the given index
        /// </summary>
        /// <param name="index">The index value to remove at</param>
        public new virtual void Remove(int index)
        {
        }

        /// <summary>
        /// Remove the input ribbon tab item
        /// </summary>
        /// <param name="item">The item to remove</param>
        public virtual void Remove(RibbonTabSource item)
        {
        }

        /// <summary>
        /// Insert the input ribbon tab at the specified index
        /// </summary>
        /// <param name="index">The index value to insert the value</param>
        /// <param name="value">The ribbon tab to insert</param>
        public virtual void Insert(int index, RibbonTabSource value)
        {
        }
        /// <summary>
        /// The index of the input item.  -1 is returned if input item is not found
        /// </summary>
        /// <param name="value">The ribbon tab item to find index</param>
        /// <returns>Return -1 if the item is not found,  otherwise, return the index value</returns>
        public virtual int IndexOf(RibbonTabSource value)
        {
            // Returns 0 and not -1, so on this base every tab appears to sit at index 0.
            return 0;
        }

        /// <summary>
        /// Determine if the input item is contained in this collection
        /// </summary>
        /// <param name="elementId">The item to find</param>
        /// <returns>Return true if the item is found, otherwise, return false</returns>
        public virtual bool Contains(string elementId)
        {
            return false;
        }

        /// <summary>
        /// Determine if the input item is contained in this collection
        /// </summary>
        /// <param name="value">The item to find</param>
        /// <returns>Return true if the item is found, otherwise, return false</returns>
        public virtual bool Contains(RibbonTabSource value)
        {
            return false;
        }

        /// <summary>
        /// Copy the ribbon tabs of this collection to the given array
        /// </summary>
        /// <param name="array">The destination array</param>
        /// <param name="index">The index at which copying begins</param>
        public virtual void CopyTo(RibbonTabSource[] array, int index)
        {
        }
    }

    /// <summary>
    /// The concrete tab list. Most changes are reported to m_root so the ribbon root can stay in
    /// step.
    /// </summary>
    public class RibbonTabSourceCollection : RibbonTabSourceCollectionAbs
    {
        /// <summary>
        /// The root that receives add, remove and insert notices. Every notifying member uses it
        /// without a null check.
        /// </summary>
        internal RibbonRoot m_root;

        /// <summary>
        /// Add the input ribbon tab item to the collection.  This is for internal use only
        /// </summary>
        /// <param name="ribbonTabSource">The ribbon tab item to add</param>
        internal void AddInternal(RibbonTabSource ribbonTabSource)
        {
            // Adds without notifying the root. Use this while loading, when the root must not be
            // told about each tab.
            List.Add(ribbonTabSource);
        }


        /// <summary>
        /// Constructor of ribbon tab source collection
        /// </summary>
        public RibbonTabSourceCollection(RibbonRoot root)
        {
            Owner = root;
            m_root = root;
        }

        public new RibbonTabSource this[int index] { 
            get {
                // A negative index gives null instead of throwing; an index past the end still
                // throws from the list.
                if (index >= 0)
                {
                    return (RibbonTabSource)List[index];
                }
                else {
                    return null;
                }
            }
            set {
                // A negative index is silently ignored. A replaced slot is reported to the root as
                // an addition, and the old tab gets no removal notice.
                if (index >= 0)
                {
                    this.List[index] = value;
                    m_root.OnRibbonTabAdded(value);
                }
            }
        }
        
        /// <summary>
        /// Add the input ribbon tab item to the collection
        /// </summary>
        /// <param name="item">The ribbon tab item to add</param>
        public override void Add(RibbonTabSource item)
        {
            List.Add(item);
            // The root is told only after the list holds the item, so the root already sees the
            // new count.
            m_root.OnRibbonTabAdded(item);
        }

        /// <summary>
        /// Remove the ribbon tab item at the given index
        /// </summary>
        /// <param name="index">The index value to remove at</param>
        public override void Remove(int index)
        {
            // An index out of range is ignored without any error.
            if (index >= 0 && index < List.Count)
            {
                List.RemoveAt(index);
                // The root receives the index the tab had before it was removed.
                m_root.OnRibbonTabRemoved(index);
            }
        }

        /// <summary>
        /// Remove the input ribbon tab item
        /// </summary>
        /// <param name="item">The item to remove</param>
        public override void Remove(RibbonTabSource item)
        {
            // The root is notified even when the item was not in the list.
            List.Remove(item);
            m_root.OnRibbonTabRemoved(item);
        }

        /// <summary>
        /// Insert the input ribbon tab at the specified index
        /// </summary>
        /// <param name="index">The index value to insert the value</param>
        /// <param name="value">The ribbon tab to insert</param>
        public override void Insert(int index, RibbonTabSource value)
        {
            // Index == Count appends, as in an empty collection. A negative index or one past
            // Count does nothing.
            if (index >= 0 && index <= List.Count)
            {
                List.Insert(index, value);
                m_root.OnRibbonTabInsert(index, value);
            }
        }
        
        /// <summary>
        /// Index of the input item.  -1 is returned if input item is not found
        /// </summary>
        /// <param name="value">The ribbon tab item to find index</param>
        /// <returns>Return -1 if the item is not found,  otherwise, return the index value</returns>
        public override int IndexOf(RibbonTabSource value)
        {
            // Returns -1 when the item is not present.
            return List.IndexOf(value);
        }

        /// <summary>
        /// Determine if the input item is contained in this collection
        /// </summary>
        /// <param name="value">The item to find</param>
        /// <returns>Return true if the item is found, otherwise, return false</returns>
        public override bool Contains(RibbonTabSource value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Copy the collection to the array starting at the given index
        /// </summary>
        /// <param name="array">The destination array</param>
        /// <param name="index">The index at which copying begins</param>
        public override void CopyTo(RibbonTabSource[] array, int index)
        {
            // Copies the list into the array starting at index; the list itself is left as it is.
            // Note that index must be below Count.
            if (array != null && index >=0 && index < List.Count)
            {
                List.CopyTo(array, index);
            }
        }

        /// <summary>
        /// Clone a ribbon tab item and insert it before the given ribbon tab
        /// </summary>
        public override RibbonTabSource Clone(RibbonTabSource source, RibbonTabSource insertBefore)
        {
            RibbonTabSource cust = null;
            // A null or unknown insertBefore gives -1, and then no clone is made.
            int index = List.IndexOf(insertBefore);
            if (index >= 0)
            {

                // The clone is inserted without notifying the root, unlike Insert.
                cust = (RibbonTabSource)(source.Clone());
                List.Insert(index, cust);
                return cust;
            }
            return null;
        }

    }

    
}
