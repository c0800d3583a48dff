/*
 * Exception type with the usual serializable constructor pair: one with no parameters and one that
 * restores state from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace CrtImplementationDetails
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
