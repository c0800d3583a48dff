/*
 * Holds a single member, CameraChanged, whose value is 0.
 */
namespace Teigha.GraphicsSystem
{
    public enum ViewUpdateFlags
    {
        CameraChanged = 0x00
    }
}
