/*
 * Plain IStatData implementation holding an ID and a cooldown, both settable.
 */
using Quavarel.Managers;
using UnityEngine;

public class StatData : IStatData
{
    public string ID { get; set; }

    public float Cooldown { get; set; }
}
