/*
 * Three container clone actions, numbered Replace 0, Rename 1 and Check 2.
 */
namespace Teigha.Customization
{
    public enum ContainerCloneAction
    {
        Replace = 0,
        Rename = 1,
        Check = 2
    }
}
