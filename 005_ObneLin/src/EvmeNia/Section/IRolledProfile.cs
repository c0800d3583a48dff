/*
 * Exposes five read-only section dimensions as doubles: height, width, web thickness, flange
 * thickness and radius.
 */
namespace EvmeNia.Section
{
    public interface IRolledProfile
    {
        double Height { get; }

        double Width { get; }

        double WebThickness { get; }

        double FlangeThickness { get; }

        double Radius { get; }
    }
}
