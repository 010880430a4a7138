/*
 * Holds one slot's boost settings and converts them into a StatBonus. ToStatBonus fills and
 * returns the same StatBonus and hash list on every call, so a result returned earlier changes
 * when the method is called again.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using UnityEngine;

[Serializable]
public class SlotBonus
{
    private StatBonus bonus = new StatBonus();

    public CatSlotID slotOwner;

    public BoostData boostData;

    public int level;

    public float value;

    public string boostID;

    public string target;

    public ActorTrait targetTrait;

    public string titleID;

    public string descID;

    public string spriteID;

    private uint targetHashValue;

    private List<uint> targetHashes = new List<uint>();

    public StatBonus ToStatBonus()
    {
        // boostData must be set, because its id, effect and op are read directly.
        this.bonus.id = this.boostData.id;
        this.bonus.effect = this.boostData.effect;
        this.bonus.op = this.boostData.op;
        this.bonus.value = this.value;
        // The target string becomes a single hash; the list is cleared first so that repeated
        // calls do not add more entries.
        this.targetHashValue = HashedString.StringToUInt(this.target);
        this.targetHashes.Clear();
        this.targetHashes.Add(this.targetHashValue);
        this.bonus.targetHashes = this.targetHashes;
        this.bonus.targetTrait = this.targetTrait;
        this.bonus.source = ModifierSource.Slots;
        return this.bonus;
    }
}
