/*
 * Specializes the generic EyeshotHost for CFDViewport and adds no members of its own.
 */
using Insight.UserInterface;

namespace InFlux.UserInterface
{
    public class CFDViewportHost : EyeshotHost<CFDViewport>
    {
    }
}
