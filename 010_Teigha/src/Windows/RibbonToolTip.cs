/*
 * Concrete tooltip that stores the title, content, help topic, help source and help flag in
 * fields. These fields back the abstract Get/Set pairs that the base class's public properties
 * call. Expanded content and the progressive flag are exposed directly as properties over their
 * own fields.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Serialization;

namespace Teigha.Windows
{
    public class RibbonToolTip : RibbonToolTipBase
    {
        #region Constructors
        internal bool m_bProgressive = true;
        internal bool m_bHelpEnabled = false;
        internal string m_pTitle = null;
        internal string m_pHelTopic = null;
        internal Uri m_pURI = null;
        internal object m_pContent = null;
        internal object m_pEContent = null;

        public RibbonToolTip()
      : base()
    {
      // Goes through the base setter into SetIsHelpEnabled, so m_bHelpEnabled changes from its
      // initial false to true for every new tooltip.
      IsHelpEnabled = true;
      m_bProgressive = true;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Both branches of the null check return the stored object, which is null when nothing was
    /// set.
    /// </summary>
    public object ExpandedContent {   get { return m_pEContent != null ? m_pEContent : (object)null; }
                                    set { m_pEContent = value; }}

    public bool IsProgressive {get { return m_bProgressive;}
                               set { m_bProgressive = value; }}


    #endregion

    #region Privacy properties

    /// <summary>
    /// Content comes back unchanged; for example, a string set through Content reads back as the
    /// same reference.
    /// </summary>
    internal override object GetContent() { return m_pContent != null ? m_pContent : (object)null; }
    internal override void SetContent(object A_0) { m_pContent = A_0; }
    internal override Uri GetHelpSource() {  return m_pURI != null ? m_pURI : (Uri)null; }
    internal override void SetHelpSource(Uri A_0) { m_pURI = A_0; }
    internal override string GetHelpTopic() { return m_pHelTopic != null ? m_pHelTopic : (string)null; }
    internal override void SetHelpTopic(string A_0) { m_pHelTopic = A_0; }
    internal override bool GetIsHelpEnabled() { return m_bHelpEnabled; }
    internal override void SetIsHelpEnabled(bool A_0) { m_bHelpEnabled = A_0; }
    internal override string GetTitle() { return m_pTitle != null ? m_pTitle : (string)null; }
    internal override void SetTitle(string A_0) { m_pTitle = A_0; }


    #endregion
    #region Overrides
    #endregion
    #region Private fields


    #endregion
  }
}
