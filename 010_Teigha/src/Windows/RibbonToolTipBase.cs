/*
 * Abstract tooltip base in which each public property forwards its get and set to an internal
 * abstract Get/Set pair, leaving storage to the subclass. Because those members are internal
 * abstract, only types in this assembly can derive a concrete tooltip.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Serialization;

namespace Teigha.Windows
{
  public abstract class RibbonToolTipBase
  {
    #region Constructors

    /// <summary>
    /// Protected, so instances exist only through subclasses.
    /// </summary>
    protected RibbonToolTipBase()
    {
      
    }

    #endregion

    #region Public properties

    public Object Content
    {
        get
        {
            return this.GetContent();
        }
        set
        {
            this.SetContent(value);
        }
    }

    public Uri HelpSource
    {
        get
        {
            return this.GetHelpSource();
        }
        set
        {
            this.SetHelpSource(value);
        }
    }

    public string HelpTopic
    {
        get
        {
            return this.GetHelpTopic();
        }
        set
        {
            this.SetHelpTopic(value);
        }
    }

    /// <summary>
    /// Returns whatever the subclass's GetIsHelpEnabled reports, with no caching in this class.
    /// </summary>
    public bool IsHelpEnabled
    {
        get
        {
            return this.GetIsHelpEnabled();
        }
        set
        {
            this.SetIsHelpEnabled(value);
        }
    }

    public string Title
    {
        get
        {
            return this.GetTitle();
        }
        set
        {
            this.SetTitle(value);
        }
    }

    #endregion

    #region Privacy properties

    internal abstract Object GetContent();
    internal abstract void SetContent(Object A_0);
    internal abstract Uri GetHelpSource();
    internal abstract void SetHelpSource(Uri A_0);
    internal abstract string GetHelpTopic();
    internal abstract void SetHelpTopic(string A_0);
    internal abstract bool GetIsHelpEnabled();
    internal abstract void SetIsHelpEnabled(bool A_0);
    internal abstract string GetTitle();
    internal abstract void SetTitle(string A_0);


    #endregion
    #region Overrides

    /// <summary>
    /// The body is empty, so calling it has no effect and raises no change notification.
    /// </summary>
    protected internal void NotiFyPropertyChanged(string propertyname)
    {
    }

    #endregion
    #region Private fields


    #endregion
  }
}
