/*
 * Describes which stat modifiers and modifier sources changed, with flags saying what kind of
 * change happened, so listeners can decide what to recompute. An event is built through the
 * constructor or a factory. RebuildEverything makes every stat query report affected, and NoChange
 * reports nothing. FromCatInstance collects the effects of a cat's active buffs and marks whether
 * they are inventory or combat buffs. Consumers then ask IsModifierAffected for each stat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Catastrophe;

public class ModifierChangedEvent
{
    /// <summary>
    /// Flags combine bitwise; a cat with one inventory buff and one combat buff yields 2 | 4 = 6.
    /// </summary>
    [System.Flags]
    public enum EventFlags
    {
        None = 0,
        ForceRebuild = 1,
        InventoryBuffChanged = 2,
        CombatBuffChanged = 4
    }

    protected HashSet<string> affectedModifiers;
    protected HashSet<ModifierSource> affectedSources;
    protected EventFlags flags;

    /// <summary>
    /// Both collections are copied into new sets, so later edits to the caller's collections are
    /// not seen; a null argument becomes an empty set.
    /// </summary>
    public ModifierChangedEvent(ICollection<string> affectedModifiers, ICollection<ModifierSource> affectedSources, EventFlags flags)
    {
        if( affectedModifiers != null )
        {
            this.affectedModifiers = new HashSet<string>(affectedModifiers);
        }
        else
        {
            this.affectedModifiers = new HashSet<string>();
        }

        if( affectedSources != null )
        {
            this.affectedSources = new HashSet<ModifierSource>(affectedSources);
        }
        else
        {
            this.affectedSources = new HashSet<ModifierSource>();
        }

        this.flags = flags;
    }

    public ICollection<string> AffectedModifiers { get { return affectedModifiers; } }
    public ICollection<ModifierSource> AffectedSources { get { return affectedSources; } }
    public EventFlags Flags { get { return flags; } }

    public bool IsModifierAffected(string statID, string target = "Global")
    {
        // ForceRebuild makes this true for any statID, even one not in the set.
        return ((flags & EventFlags.ForceRebuild) != 0 || affectedModifiers.Contains(statID));
    }

    /// <summary>
    /// Each read builds a fresh instance, so callers never share or mutate a common object.
    /// </summary>
    public static ModifierChangedEvent RebuildEverything { get { return new ModifierChangedEvent(null, null, EventFlags.ForceRebuild); } }
    public static ModifierChangedEvent NoChange { get { return new ModifierChangedEvent(null, null, EventFlags.None); } }
    public static ModifierChangedEvent FromCatInstance( CatInstance catInstance )
    {
        EventFlags flags = EventFlags.None;
        HashSet<string> affectedModifiers = new HashSet<string>();
        HashSet<ModifierSource> affectedSources = new HashSet<ModifierSource>();

        // A null cat gives no sources, no modifiers and no flags, matching NoChange.
        if( catInstance != null )
        {
            affectedSources.Add(Catastrophe.ModifierSource.Cats);

            List<CatBuff> buffs = catInstance.GetActiveBuffsAfterModifications();
            for( int index = 0; index < buffs.Count; ++index )
            {
                CatBuff buff = buffs[index];

                BuffData buffData = buff.Buff;
                if( buffData != null )
                {
                    // Any buff without ActiveInInventory is counted as a combat buff.
                    if( (buffData.flags & BuffFlags.ActiveInInventory) != 0 )
                    {
                        flags |= EventFlags.InventoryBuffChanged;
                    }
                    else
                    {
                        flags |= EventFlags.CombatBuffChanged;
                    }

                    // A buff without boostData still sets a flag but adds no modifier.
                    if( buffData.boostData != null )
                    {
                        if( !affectedModifiers.Contains(buffData.boostData.effect) )
                        {
                            affectedModifiers.Add(buffData.boostData.effect);
                        }
                    }
                }
            }            
        }

        return new ModifierChangedEvent(affectedModifiers, affectedSources, flags);
    }
}
