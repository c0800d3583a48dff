/*
 * Abstract ribbon list with two static events, CurrentChanging and CurrentChanged, raised through
 * internal helpers that skip the call when no handler is attached. Because the events are static,
 * a handler hears from every list instance and must use the sender to tell them apart. The item
 * accessors return fixed defaults, and the setters ignore their arguments.
 */
using System;

namespace Teigha.Windows
{
  abstract public class RibbonList : RibbonItem
  {
    #region Constructor

    public RibbonList() { }

    #endregion

    #region Public events

    /// <summary>
    /// Static, so a subscription stays attached for the life of the app domain until it is removed.
    /// </summary>
    public static event EventHandler<RibbonPropertyChangingEventArgs> CurrentChanging;
    internal static void raise_CurrentChanging(object sender, RibbonPropertyChangingEventArgs e)
    {
      // Without this check, raising the event with no subscribers would throw a
      // NullReferenceException.
      if(CurrentChanging != null)
      {
        CurrentChanging(sender, e);
      }
    }
    public static event EventHandler<RibbonPropertyChangedEventArgs> CurrentChanged;
    internal static void raise_CurrentChanged(object sender, RibbonPropertyChangedEventArgs e)
    {
        if(CurrentChanged != null)
        {
            CurrentChanged(sender, e);
        }
    }
    #endregion

    #region Public virtual methods

        internal override System.Windows.Media.ImageSource GetImage() { return null;}
        internal override void SetImage(System.Windows.Media.ImageSource A_0) {}

        internal override System.Windows.Media.ImageSource GetLargeImage() { return null;}
        internal override void SetLargeImage(System.Windows.Media.ImageSource A_0) {}

        internal override bool GetShowImage() { return false; }
        internal override void SetShowImage(bool A_0) {}
        internal override bool GetShowText() { return false; }
        internal override void SetShowText(bool A_0) { }
        /// <summary>
        /// Reports Standard regardless of any earlier SetRibbonSize call.
        /// </summary>
        internal override RibbonItemSize GetRibbonSize() { return RibbonItemSize.Standard; }
        internal override void SetRibbonSize(RibbonItemSize A_0) { }

        internal override string GetAutoName() { return null; }
        internal override string GetText() { return null; }
        internal override void SetText(string A_0) {}
        internal override string GetDescription() {return null;}
        internal override void setDescription(string A_0) { }
        internal override object GetTooltip() { return null; }
        internal override void SetTooltip(object A_0) { }
    internal override object CloneItem() { return null; }

    #endregion
  }
}
