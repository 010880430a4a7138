/*
 * Bit flags for when a buff applies; values combine with bitwise OR.
 */
using System;

[Flags]
public enum BuffFlags
{
    ActiveInInventory = 1,
    ActiveInCombat = 2,
    Ability = 4,
    AllowWhileDead = 8,
}
