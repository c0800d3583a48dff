/*
 * List button whose only behaviour is disposing the changing-event arguments it receives.
 */
using System.Security.Permissions;

namespace Teigha.Windows
{
    public class RibbonChecklistButton : RibbonListButton
    {
        #region Public constructors

        public RibbonChecklistButton() : base() { }

        #endregion
        #region Protected virtual methods


        /// <summary>
        /// A null argument is skipped; any other argument is disposed, so callers must not use it
        /// afterwards.
        /// </summary>
        protected virtual void OnCurrentChanging(RibbonPropertyChangingEventArgs args)
        {
            if (args != null)
            {
                args.Dispose();
            }
        }

        #endregion

    }
}
