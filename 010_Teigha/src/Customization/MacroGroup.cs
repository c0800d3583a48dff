/*
 * Keeps a group's menu macros in a string-keyed dictionary of weak references, passes newly
 * created or added macros to AddMacroInternal, and then marks the group modified. FindMacro turns
 * a native string into a managed key and returns the macro only while its weak reference is still
 * alive. An entry whose macro has been collected therefore yields null. When m_MacroDictionary is
 * null, AddMacro registers nothing, and both CreateMenuMacro overloads still return the new macro
 * without registering it. Name, Citizen and Parent wrap fields, and Parent casts the inherited
 * m_Parent to MenuGroup.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Teigha.Customization
{
    [XmlType]
    public partial class MacroGroup : Teigha.Customization.ElementBase
    {
        internal static MacroGroup m_CurrentMacroGroup = null;
        
        /// <summary>
        /// Weak references let the dictionary find macros without keeping them alive, so a key can
        /// outlive the macro it names.
        /// </summary>
        internal Dictionary<string, WeakReference> m_MacroDictionary;

        unsafe internal CFxUIItemDefinitionCollection* m_pImpl;
        
        internal MenuMacroCollection m_MenuMacros;

        internal string m_Name;

        internal string m_Citizen;

        internal WeakReference m_Owner;

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        protected string Citizen
        {
            get
            {
                return m_Citizen;
            }
            set
            {
                m_Citizen = value;
            }
        }

        public MenuGroup Parent
        {
            get
            {
                // An explicit cast: a null m_Parent gives null, and an element that is not a
                // MenuGroup throws InvalidCastException.
                return (MenuGroup)m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        public MenuMacroCollection MenuMacros
        {
            get
            {
                return m_MenuMacros;
            }
        }

        public override void SetIsModified()
        {
            base.SetIsModified();
        }

        /// <summary>
        /// Does nothing when m_MacroDictionary is null: the macro is not registered and the group
        /// is not marked modified.
        /// </summary>
        public void AddMacro(MenuMacro menuMac)
        {
            if (m_MacroDictionary != null)
            {
                AddMacroInternal(menuMac, true);
                SetIsModified();
            }

        }


        public MenuMacro CreateMenuMacro(string name, string command, string tag, string help, MacroType macroType, string smallImage, string largeImage, string labelId)
        {
            // This constructor takes the tag before the name, while the four-argument overload
            // passes this group, name, command and tag.
            MenuMacro mmacro = new MenuMacro(tag,name, command, help, smallImage, largeImage);
            mmacro.m_mac.m_MacType = MacroType.Any;

            // Parent is assigned before registration, so the macro already refers to this group
            // when AddMacroInternal receives it.
            mmacro.Parent = this;
            if (m_MacroDictionary != null)
            {
                AddMacroInternal(mmacro, true);
                SetIsModified();
            }

            return mmacro;
        }

        public MenuMacro CreateMenuMacro(string name, string command, string tag)
        {
            MenuMacro mmacro = new MenuMacro(this, name, command, tag);
            if (m_MacroDictionary != null)
            {
                AddMacroInternal(mmacro, true);
                SetIsModified();
            }

            return mmacro;
        }

        /// <summary>
        /// U1 marshals the result as a one-byte boolean; the value is always false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsClassA()
        {
            return false;
        }

        protected override void PostProcess(ElementBase mg)
        {
            return;
        }

        /// <summary>
        /// Converts the native id to a managed string and looks it up, giving null when the
        /// dictionary is null, the key is absent or the macro has been collected.
        /// </summary>
        unsafe internal MenuMacro FindMacro(CFxString* id)
        {
            WeakReference currentMacro = null;
            if (m_MacroDictionary != null)
            {
                string currentString = new string(NativeStrings.GetUnicodeChars(id));
                if (m_MacroDictionary.ContainsKey(currentString))
                {
                    currentMacro = null;
                    m_MacroDictionary.TryGetValue(currentString, out currentMacro);
                    // A key that is present but whose target has been collected falls through to
                    // the null return below.
                    if (currentMacro.IsAlive)
                    {
                        return (MenuMacro)currentMacro.Target;
                    }
                }
                return null;
            }

            return null;
        }
    };
};
