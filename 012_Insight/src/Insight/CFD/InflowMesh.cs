/*
 * Wraps an Eyeshot mesh as an InsightMesh for inflow surfaces, passing true to the base, and
 * restores it through the serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Insight.Maths;
using Insight.Common;
using devDept.Eyeshot.Entities;

namespace Insight.CFD
{
    [Serializable]
    internal class InflowMesh : InsightMesh
    {
        internal InflowMesh(Mesh mesh) : base(mesh, true)
        {
        }

        internal InflowMesh(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
        }
    }
}
