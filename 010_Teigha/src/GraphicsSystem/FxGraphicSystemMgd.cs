/*
 * Managed descriptor and kernel objects for looking up graphics capabilities. A KernelDescriptor
 * records at most one recognised capability string. Manager.AcquireGraphicsKernel hands out a
 * GraphicsKernel only for descriptors that support 2D drawing. It creates the kernel once and
 * stores it back on the descriptor so later calls reuse it, leaving the kernel and the descriptor
 * referencing each other.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Teigha.ApplicationServices.Core;
using Teigha.GraphicsInterface;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.ApplicationServices;
using Teigha.Windows;
using Teigha.Runtime;


namespace Teigha.GraphicsSystem
{
    public class GraphicsKernel : Teigha.Runtime.DisposableWrapper
    {
        private KernelDescriptor m_KDesc;

        public GraphicsKernel()
        {
        }

        public GraphicsKernel(nint unmanagedPointer) : base()
        {
        }

        /// <summary>
        /// Keeps the descriptor that produced this kernel. The try/finally disposes the half-built
        /// wrapper if the assignment does not complete.
        /// </summary>
        internal GraphicsKernel(KernelDescriptor desc)
            : base()
        {
            bool success = false;
            try
            {
                this.m_KDesc = desc;
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        internal KernelDescriptor getKernelDescriptor()
        {
            // Returns the descriptor passed to the internal constructor, or null for kernels built
            // with the public constructors.
            return this.m_KDesc;
        }

        protected override void DeleteUnmanagedObject()
        {
        }
    }

    public class KernelDescriptor : Teigha.Runtime.DisposableWrapper
    {
        private string m_sCapability;

        private GraphicsKernel m_GraphicKernel;

        internal void setGraphicsKernel(GraphicsKernel gKernel)
        {
            m_GraphicKernel = gKernel;
        }

        internal GraphicsKernel getGraphicsKernel()
        {
            return m_GraphicKernel;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool isValid()
        {
            // True once addRequirement has accepted one of the four known capabilities; a fresh
            // descriptor is invalid.
            return ((this.m_sCapability != null ? 1 : 0) != 0);
        }

        public KernelDescriptor()
        {
        }

        protected override void DeleteUnmanagedObject()
        {
        }

        /// <summary>
        /// Accepts only an exact, case-sensitive match for one of the four capability names and
        /// silently ignores any other string. A later accepted call replaces the earlier one, so
        /// the descriptor holds a single capability. A null argument throws NullReferenceException
        /// from Equals.
        /// </summary>
        public void addRequirement(String capability)
        {
            if (capability.Equals(Drawing2D()) || capability.Equals(Drawing3D()) ||
                capability.Equals(RapidRTRendering3D()) || capability.Equals(Selection3D()))
            {
                m_sCapability = capability;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool supports(String capability)
        {
            // Ordinal comparison against the single stored capability. After
            // addRequirement(Drawing3D()), supports(Drawing3D()) is true and supports(Drawing2D())
            // is false. With nothing stored, every non-null query is false.
            return ((capability.Equals(this.m_sCapability) ? 1 : 0) != 0);
        }

        public static String Drawing2D()
        {
            return "2D Drawing";
        }

        public static String Drawing3D()
        {
            return "3D Drawing";
        }

        public static String RapidRTRendering3D()
        {
            return "3D RapidRTRendering";
        }

        public static String Selection3D()
        {
            return "3D Selection";
        }
    }

    /// <summary>
    /// Represent the arguments for incremental view update.
    /// </summary>
    public sealed class ViewUpdateEventArgs : System.EventArgs
    {
        /// <summary>
        /// Create the instance for ViewUpdateEventArgs class.
        /// </summary>
        public ViewUpdateEventArgs()
        {
        }
    }

    /// <summary>
    /// Provides graphics kernels for kernel descriptors.
    /// </summary>
    public class Manager : Teigha.Runtime.DisposableWrapper
    {
        /// <summary>
        /// Reinterprets the wrapper's unmanaged pointer as a CFxDocument*, so the result is only as
        /// valid as the UnmanagedObject it came from.
        /// </summary>
        internal unsafe CFxDocument* GetImpObj()
        {
            IntPtr hWnd = UnmanagedObject;
            return ((CFxDocument*)hWnd.ToPointer());
        }

        /// <summary>
        /// This constructor function is for internal use.
        /// </summary>
        internal Manager(nint unmanagedObjPtr, [MarshalAs(UnmanagedType.U1)] bool autoDelete)
            : base(unmanagedObjPtr, autoDelete) { }

        protected override void DeleteUnmanagedObject()
        {
        }

        /// <summary>
        /// Returns null unless desc supports Drawing2D(). A descriptor given Drawing3D() yields
        /// null. One given Drawing2D() gets a new kernel on the first call, and because
        /// setGraphicsKernel stores it, that same instance on every later call.
        /// </summary>
        public static GraphicsKernel AcquireGraphicsKernel(KernelDescriptor desc)
        {
            GraphicsKernel kernel = null;
            if (desc.supports(KernelDescriptor.Drawing2D()))
            {
                kernel = desc.getGraphicsKernel();
                if (kernel == null)
                {
                    kernel = new GraphicsKernel(desc);
                    desc.setGraphicsKernel(kernel);
                }
            }
            return kernel;
        }
    }

    internal class DeviceImpl : ImpDevice
    {
        /// <summary>
        /// Passes the pointer and the autoDelete flag straight to ImpDevice.
        /// </summary>
        internal DeviceImpl(nint unmanagedPointer, [MarshalAs(UnmanagedType.U1)] bool autoDelete) : base(unmanagedPointer, autoDelete) { }

    }

    internal class ModelImpl : Model
    {
        /// <summary>
        /// Passes the pointer and the autoDelete flag straight to Model.
        /// </summary>
        internal ModelImpl(nint unmanagedPointer, [MarshalAs(UnmanagedType.U1)] bool autoDelete) : base(unmanagedPointer, autoDelete) { }
    }
}
