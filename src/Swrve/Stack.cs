/*
 * Selects a regional stack, with two values: US and EU.
 */
namespace Swrve
{
    public enum Stack
    {
        US, EU
    }
}
