/*
 * Defines the feature ids that the feature-based constructors take.
 */
namespace MitaRex
{
    public enum NorvirenFeatures
    {
        RhinoDiamondR7 = 0x34,
        BambooR7 = 0x35
    }
}
