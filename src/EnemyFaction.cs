/*
 * Faction bit flags starting at 2; GroupCanine is Dog plus Racoon, value 34.
 */
using System;

[Flags]
public enum EnemyFaction
{
    None = 0,
    Dog = 2,
    Vermin = 4,
    Reptile = 8,
    Bird = 16,
    Racoon = 32,
    GroupCanine = 2 + 32
}
