/*
 * Lists gacha styles; Null is zero, others spaced by ten.
 */
using UnityEngine;


namespace Catastrophe
{
    public enum GachaStyle
    {
        Null = 0,
        Normal = 10,
        Portal = 20
    }

    //end of namespace
}
