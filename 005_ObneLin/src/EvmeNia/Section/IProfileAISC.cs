/*
 * Adds an integer Team value to the five section dimensions of IRolledProfile.
 */
namespace EvmeNia.Section
{
    public interface IProfileAISC : IRolledProfile
    {
        int Team { get; }
    }
}
