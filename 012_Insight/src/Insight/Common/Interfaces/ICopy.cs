/*
 * Single-method contract that adds a deep clone to the project, returned as object.
 */
namespace Insight.Common.Interfaces
{
    interface ICopy
    {
        object AddDeepCloneToProject();
    }
}
