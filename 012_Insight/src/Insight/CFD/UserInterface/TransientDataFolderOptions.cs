/*
 * Transient data folder handling: Move, Copy, Keep, Disassociate or None.
 */
namespace Insight.CFD.UserInterface
{
    public enum TransientDataFolderOptions { Move, Copy, Keep, Disassociate, None }
}
