using System.Runtime.Serialization;

namespace Insight.CFD
{
    public abstract partial class CFDProject : Project, IDeserializationCallback
    {
    }
}
