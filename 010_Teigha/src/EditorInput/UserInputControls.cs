/*
 * Input control options as distinct powers of two, combinable with OR, e.g. NullResponseAccepted |
 * NoZeroResponseAccepted = 34; 16384 is skipped, and without [Flags] a combined value prints as a
 * number.
 */
namespace Teigha.EditorInput
{
    public enum UserInputControls
    {
        GovernedByOrthoMode = 1,
        NullResponseAccepted = 2,
        DoNotEchoCancelForCtrlC = 4,
        DoNotUpdateLastPoint = 8,
        NoDwgLimitsChecking = 16,
        NoZeroResponseAccepted = 32,
        NoNegativeResponseAccepted = 64,
        Accept3dCoordinates = 128,
        AcceptMouseUpAsPoint = 256,
        AnyBlankTerminatesInput = 512,
        InitialBlankTerminatesInput = 1024,
        AcceptOtherInputString = 2048,
        GovernedByUCSDetect = 4096,
        NoZDirectionOrtho = 8192,
        UseBasePointElevation = 32768
    }
}
