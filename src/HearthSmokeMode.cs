/*
 * Names three smoke levels for a hearth: normal, reduced, none.
 */
namespace Peldevik.LightsAndDecor
{
    public enum HearthSmokeMode
    {
        Normal,
        Reduced,
        None
    }
}
