/*
 * List button for radio groups whose layout properties are fixed: CanCollapse is true, MaxColumn
 * and MaxRow are 0, CollapsedSize is Standard, and writes to them are ignored.
 */
using System;

namespace Teigha.Windows
{
    public class RibbonRadioButtonGroup : RibbonListButton
  {
        #region Public constructors
        public RibbonRadioButtonGroup() : base() { }
        #endregion

        #region Protected virtual methods


        /// <summary>
        /// Takes changed-event arguments despite its name, and disposes them when they are not
        /// null.
        /// </summary>
        protected virtual void OnCurrentChanging(RibbonPropertyChangedEventArgs args)
        {
            if (args != null)
            {
                args.Dispose();
            }
        }

        protected virtual void OnIntialised(object sender, EventArgs e) {}
        #endregion

        #region Public properties

        public bool CanCollapse { get { return true; } set { } }

        public int MaxColumn { get { return 0; } set { } }

        public int MaxRow { get { return 0; } set { } }

        public RibbonItemSize CollapsedSize { get { return RibbonItemSize.Standard; } set { } }

        #endregion

  }
}
