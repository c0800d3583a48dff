/*
 * Lock modes as bit flags that can be combined; ProtectedAutoWrite is 20, the Write bit 4 plus bit
 * 16.
 */
namespace Teigha.ApplicationServices
{
    public enum DocumentLockMode
    {
        None                = 0,

        AutoWrite           = 1 << 0,
        NotLocked           = 1 << 1,
        Write               = 1 << 2,

        ProtectedAutoWrite  = 1 << 2 | 1 << 4,

        Read                = 1 << 5,
        ExclusiveWrite      = 1 << 6
    }

}
