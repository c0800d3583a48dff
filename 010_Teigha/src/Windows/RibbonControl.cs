using System;
using System.Windows;
using Teigha.Core;
using Teigha.Ribbon;
using Teigha.UI;
namespace Teigha.Windows
{
    public class RibbonControl : IDisposable
    {
        private unsafe CFxUIWorkspace* m_pCurrentWorkSpace;
        private RibbonTabCollection m_Tabs;
        internal unsafe RibbonControl()
        {
            // A new control starts with no workspace bound.
            m_pCurrentWorkSpace = null;
            *Module1.ghc() = 0;
        }
        /// <summary>
        /// Dispose method helper function.
        /// </summary>
        /// There are not other COM or other existed .NET object wrapped by RibbonControl
        void DisposeManagedResources()
        {
        }
        /// <summary>
        /// Dispose pattern implementation.
        /// </summary>
        /// <param name="fDisposing">
        /// [in] Indicates if this invocation comes from IDispose.Dispose or finalize.
        /// </param>
        protected virtual void Dispose(bool fDisposing)
        {
            // Managed cleanup runs only on an explicit Dispose call, never from a finalizer.
            if (fDisposing)
            {
                DisposeManagedResources();
            }
        }
        /// <summary>
        /// Dispose method of IDispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after a full dispose keeps the object from being cleaned up
            // a second time.
            GC.SuppressFinalize(this);
        }
    }
}
