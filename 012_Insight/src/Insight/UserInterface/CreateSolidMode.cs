/*
 * Solid creation modes; None is value 0 and the default, ahead of Cylinder, Box and Sphere.
 */
namespace Insight.UserInterface
{
    public enum CreateSolidMode
    {
        None,
        Cylinder,
        Box,
        Sphere
    }
}
