/*
 * Collects cleanup handlers in a single shared stack and runs them when the app domain unloads or
 * the process exits. The static constructor creates the one instance, and that instance's
 * constructor subscribes to both events. AddHandler pushes handlers, and the unload callback walks
 * the stack. Both paths hold the same static lock, so registering a handler cannot interleave with
 * the cleanup walk.
 */
namespace CrtImplementationDetails
{
    using System;
    using System.Collections;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Permissions;
    using System.Threading;

    /// <summary>
    /// Inherits the non-generic Stack, so enumeration goes newest first and handlers run in reverse
    /// order of registration.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // lockTaken records whether Monitor.Enter succeeded, so the finally block releases
            // only a lock that is actually held.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Prepares the delegate at registration time, before it has to run inside the
                // constrained cleanup region.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // The same delegate instance is attached to both DomainUnload and ProcessExit.
            EventHandler cleanupDomain = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += cleanupDomain;
            AppDomain.CurrentDomain.ProcessExit += cleanupDomain;
        }

        [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    // Each handler gets the source and arguments of whichever event fired; an
                    // exception from one handler leaves the loop and skips the handlers below it.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler) enumerator.Current)(source, arguments);
                    }
                }
                finally
                {
                    IDisposable disposable2 = enumerator as IDisposable;
                    if (disposable2 != null)
                    {
                        disposable2.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

        /// <summary>
        /// The one lock shared by AddHandler and SingletonDomainUnload; it is static, so it guards
        /// the single instance from every thread.
        /// </summary>
        private static object @lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer;
    }
}
