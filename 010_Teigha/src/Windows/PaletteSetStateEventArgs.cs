using System;

namespace Teigha.Windows
{
    /// <summary>
    /// Indicates the State-change operation for the PaletteSet.
    /// </summary>
    /// 
    public sealed class PaletteSetStateEventArgs : System.EventArgs
    {
        /// <summary>
        /// Set once by the constructor. There is no setter, so each args object carries a single
        /// state.
        /// </summary>
        private StateEventIndex m_state;
        
        /// <summary>
        /// The PaletteSetStateEventArgs class provides data for the StateChanged event.
        /// </summary>
        /// <param name="state">The state information of the PaletteSet object.</param>
        public PaletteSetStateEventArgs(StateEventIndex state)
        {
            // The value is stored as given. Nothing checks that it is a defined enum member.
            m_state = state;
        }

        /// <summary>
        /// Gets the indicator for the latest State-change operation.
        /// </summary>
        public StateEventIndex NewState
        {
            get { return m_state; }
        }
    }
}
