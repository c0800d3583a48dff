/*
 * Hosts a Detect3DViewport inside the shared EyeshotHost base and adds no behavior of its own.
 */
using Insight.UserInterface;

namespace Detect3D.UserInterface
{
    public class Detect3DViewportHost : Insight.UserInterface.EyeshotHost<Detect3DViewport>
    {
        public Detect3DViewportHost() : base()
        {
        }
    }
}
