/*
 * Rpm LED priority indices, numbered 0 to 2 in declaration order.
 */
namespace Mediators.LedRendering
{
    public enum RpmLedDataPriorityIndex
    {
        RpmNormActive,
        RpmNormBlink,
        PitLimiter
    }
}
