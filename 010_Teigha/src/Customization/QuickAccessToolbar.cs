/*
 * Quick-access toolbar types whose members mostly return null, false, zero or a fixed default,
 * while their setters and constructors ignore their input. The working parts of QuickAccessToolbar
 * are Parent, which reads and writes the inherited m_Parent, and the QATToolbarNameChanged event.
 * The event's add and remove accessors combine handlers into m_pQATToolbarNameChanged, and
 * raise_QATToolbarNameChanged invokes them. The collection, data, standard-item and utility
 * classes hold no state, so reading back anything assigned to them gives the fixed value again.
 */
using System;

namespace Teigha.Customization
{
    public class QuickAccessToolbar : CustomizationElement
    {
        /// <summary>
        /// Backing delegate for QATToolbarNameChanged; it is null while no handler is subscribed.
        /// </summary>
        internal QuickAccessToolbarNameChangedEventHandler m_pQATToolbarNameChanged;

        /// <summary>
        /// All three constructors ignore their arguments, so neither the UID nor the parent is
        /// stored; Parent must be set separately.
        /// </summary>
        public QuickAccessToolbar(string UID, MenuGroup parent)
        {
        }

        public QuickAccessToolbar(QuickAccessToolbar toolbarIn, MenuGroup parent, int index)
        {
        }

        public QuickAccessToolbar(MenuGroup parent)
        {
        }

        /// <summary>
        /// Alias, Description, Name and RibbonItems always read back null, and their setters
        /// discard the value.
        /// </summary>
        public AliasCollection Alias
        {
            get
            {
                return null;
            }
        }

        public string Description
        {
            get
            {
                return null;
            }
            set
            {
                return;
            }
        }

        public string Name
        {
            get
            {
                return null;
            }
            set
            {
                return;
            }
        }

        public MenuGroup Parent
        {
            get
            {
                return (MenuGroup)m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        public RibbonItemCollection RibbonItems
        {
            get
            {
                return null;
            }
            set
            {
                return;
            }
        }

        public event QuickAccessToolbarNameChangedEventHandler QATToolbarNameChanged
        {
            add
            {
                // Delegate.Combine with a null field returns the new handler alone.
                // Delegate.Remove of the last handler returns null, which the raise method checks
                // for.
                m_pQATToolbarNameChanged = (QuickAccessToolbarNameChangedEventHandler)System.Delegate.Combine(m_pQATToolbarNameChanged, value);
            }
            remove
            {
                m_pQATToolbarNameChanged = (QuickAccessToolbarNameChangedEventHandler)System.Delegate.Remove(m_pQATToolbarNameChanged, value);
            }
        }

        /// <summary>
        /// The constructor discards its arguments, so OldToolbarName and ToolbarChanged always
        /// return null.
        /// </summary>
        public sealed class QuickAccessToolbarNameChangedEventArgs
        {
            public QuickAccessToolbarNameChangedEventArgs(QuickAccessToolbar toolbar, string oldName)
            {
            }

            public string OldToolbarName
            {
                get
                {
                    return null;
                }
            }

            public QuickAccessToolbar ToolbarChanged
            {
                get
                {
                    return null;
                }
            }
        };

        public delegate void QuickAccessToolbarNameChangedEventHandler(object sender, QuickAccessToolbar.QuickAccessToolbarNameChangedEventArgs e);

        /// <summary>
        /// An empty override: calling it on this toolbar does not run the base change tracking.
        /// </summary>
        public override void SetIsModified()
        {
            return;
        }

        /// <summary>
        /// FillPropertyBag and Replace both return without touching their argument.
        /// </summary>
        public override void FillPropertyBag(IPropertyBag bag)
        {
            return;
        }

        public override void Replace(CustomizationElement element)
        {
            return;
        }

        /// <summary>
        /// SpecialName marks this as the event's raise method. It calls every subscribed handler in
        /// subscription order and does nothing when there are none.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal void raise_QATToolbarNameChanged(object sender, QuickAccessToolbarNameChangedEventArgs e)
        {
            if ((m_pQATToolbarNameChanged != null))
            {
                m_pQATToolbarNameChanged(sender, e);
            }

        }
    };

    /// <summary>
    /// Holds no items: the indexer reads null, Add, Insert, Remove and CopyTo do nothing, Contains
    /// and IsNameFree return false, and the finders and Clone overloads return null.
    /// </summary>
    public class QuickAccessToolbarCollection : MenuGroupItemsCollection
    {
        public QuickAccessToolbarCollection()
        {
        }

        public QuickAccessToolbar this[int index]
        {
            get
            {
                return null;
            }
            set
            {
                return;
            }
        }

        public void Add(QuickAccessToolbar qatToolbar)
        {
            return;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool AddQATToolbar(QuickAccessToolbar qatToolbar, object obj)
        {
            return false;
        }

        public QuickAccessToolbar Clone(QuickAccessToolbar source, QuickAccessToolbar insertBefore)
        {
            return null;
        }

        public override CustomizationElement Clone(CustomizationElement source, CustomizationElement insertBefore, ref ContainerCloneAction action)
        {
            return null;
        }

        public QuickAccessToolbar CloneQuickAccessToolbar(QuickAccessToolbar source, QuickAccessToolbar insertBefore, ref ContainerCloneAction action)
        {
            return null;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Contains(QuickAccessToolbar value)
        {
            return false;
        }

        public void CopyTo(QuickAccessToolbar[] array, int index)
        {
            return;
        }

        public QuickAccessToolbar FindToolbarWithAlias(string toolbarAlias)
        {
            return null;
        }

        public QuickAccessToolbar FindToolbarWithName(string toolbarName)
        {
            return null;
        }

        public int IndexOf(QuickAccessToolbar value)
        {
            // Returns 0 for any argument.
            return 0;
        }

        public void Insert(int index, QuickAccessToolbar value)
        {
            return;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsNameFree(string toolbarName)
        {
            return false;
        }

        public void Remove(int index)
        {
            return;
        }

        public void Remove(QuickAccessToolbar qatToolbar)
        {
            return;
        }
    };

    /// <summary>
    /// Id always reads null, and Orientation always reads QuickAccessToolbarOrientation.Above; both
    /// setters discard the value.
    /// </summary>
    public class QuickAccessToolbarData
    {
        public QuickAccessToolbarData()
        {
        }

        public string Id
        {
            get
            {
                return null;
            }
            set
            {
                return;
            }
        }

        public QuickAccessToolbarOrientation Orientation
        {
            get
            {
                return QuickAccessToolbarOrientation.Above;
            }
            set
            {
                return;
            }
        }
    };

    public class QuickAccessToolbarStandardItem : RibbonControlBase
    {
        /// <summary>
        /// Passes the parent on to the RibbonControlBase constructor; Text always reads null, and
        /// its setter discards the value.
        /// </summary>
        public QuickAccessToolbarStandardItem(CustomizationElement parent)
            : base(parent)
        {
        }

        public QuickAccessToolbarStandardItem()
        {
        }

        public override string Text
        {
            get
            {
                return null;
            }
            set
            {
                return;
            }
        }

        public override void FillPropertyBag(IPropertyBag bag)
        {
            return;
        }
    };

    /// <summary>
    /// Both conversions return null, so reading XML produces no data and writing data produces no
    /// string.
    /// </summary>
    public static class QuickAccessToolbarUtil
    {
        public static QuickAccessToolbarData ReadQuickAccessToolbarItems(string sXml)
        {
            return null;
        }

        public static string WriteQuickAccessToolbarItems(QuickAccessToolbarData data)
        {
            return null;
        }
    };
};
