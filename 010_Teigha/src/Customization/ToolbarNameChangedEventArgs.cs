using System.Xml.Serialization;

namespace Teigha.Customization
{
    // Event data for a toolbar whose name is about to change.
    public sealed class ToolbarNameChangedEventArgs
    {
        // Internal implementation object.
        internal object   pImpl;
       
        /// <summary>
        /// Neither argument is kept, so both properties read null.
        /// </summary>
        public ToolbarNameChangedEventArgs(Toolbar toolbar, string oldName)
        {
           
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Gets the old toolbar name
        /// </summary>
        public string OldToolbarName 
        {
            get 
            {
                // Always null, even though a name is passed to the constructor.
                return null;
            }
        }


        //-----------------------------------------------------------------------------
        /// <summary>
        /// Gets the toolbar whose name is changed
        /// </summary>
        public Toolbar ToolbarChanged 
        {
            get 
            {
                return null;
            }
        }
    }
}
