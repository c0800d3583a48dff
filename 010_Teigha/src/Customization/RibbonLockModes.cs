/*
 * Flag bits for locking ribbon panels and tabs; LockAll = 0x7 equals all three bits ORed together.
 */
using System;
using System.Xml.Serialization;
namespace Teigha.Customization
{
    [XmlType]
    [Flags]
    public enum RibbonLockModes
    {
        None = 0x0,
        LockDockedPanels = 0x1,
        LockFloatingPanels = 0x2,
        LockTabs = 0x4,
        LockAll = 0x7
    }
}
