/*
 * Holds authored settings for one enemy type: spawn rules, weights, crit values and display
 * offsets. IsInFaction and IsSpawnableInWorld answer spawn queries, and ValidateData collects
 * errors and warnings about the authored values, then prefixes a summary line.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using Catastrophe.Consts;

/// <summary>
/// Authored data about enemies and stuff
/// </summary>
[System.Serializable]
public class EnemyData
{
	public string id;
	
	public string name;
	public string fullSpriteID;
	public string portraitSpriteID;
	public ActorID resourceID;
	public int minimumLocation;
	public EnemyWorldMethod worldMethod;

    public EnemyType enemyType;
	public CatAssetStatus assetStatus;
	public PreferredTarget preferredTarget;
	public float critMult;
	public float critChance;
	public PreferredTarget preferredCritTarget;
    public EnemyFaction faction;

    public int rarityWeight;

    public string globalMod;
    
	public List<string> worldRequirements = new List<string>();

    public int healthWeight;
    public int goldWeight;
    public int damageWeight;

    public double scaleWeight;

    public int diamonds;

    public int eventCurrency;
    public float hpBarXOffset;
    public float hpBarYOffset;

	public int goldScale;

	public float sizeScale;
	public float attackDelay;

	public string gachaLoot;
	
	/// <summary>
	/// faction is a flag set, and any shared flag counts; e.g. an enemy in A|B is in B.
	/// </summary>
	public bool IsInFaction(EnemyFaction faction)
	{
		return (this.faction & faction) != 0;
	}
	
	/// <summary>
	/// A null world is never spawnable. Blacklist allows every world not in worldRequirements,
	/// Whitelist allows only listed worlds, and any other method yields false.
	/// </summary>
	public bool IsSpawnableInWorld(WorldData worldData)
	{
		bool result = false;

		if (worldData != null)
		{
			switch (worldMethod)
			{
				case EnemyWorldMethod.Blacklist:
					result = !this.worldRequirements.Contains(worldData.id);
					break;
				case EnemyWorldMethod.Whitelist:
					result = this.worldRequirements.Contains(worldData.id);
					break;
			}
		}

		return result;
	}

	/// <summary>
	/// Appends to the given lists, creating them when null, and returns true when either ends up
	/// non-empty. The summary line goes in at index 0 after the checks and also counts any entries
	/// the caller passed in; when there are both errors and warnings it goes only into errors. E.g.
	/// 2 errors and 1 warning give "2 Errors and 1 warnings with" followed by the name.
	/// </summary>
	public bool ValidateData(ref List<string> errors, ref List<string> warnings)
	{
		if (errors == null)
		{
			errors = new List<string>();
		}
		if (warnings == null)
		{
			warnings = new List<string>();
		}

		if (this.critChance < 0 || this.critChance > 1)
		{
			errors.Add(string.Format("critChance is {0}. Percentage value should be between 0 and 1", this.critChance));
		}
		if (this.healthWeight <= 0)
		{
			errors.Add(string.Format("healthWeight is {0}. weight values need to be more than 0", this.healthWeight));
		}
		if (this.goldWeight <= 0)
		{
			errors.Add(string.Format("goldWeight is {0}. weight values need to be more than 0", this.goldWeight));
		}
		if (this.damageWeight <= 0)
		{
			errors.Add(string.Format("damageWeight is {0}. weight values need to be more than 0", this.damageWeight));
		}
		if (this.scaleWeight <= 0)
		{
			errors.Add(string.Format("scaleWeight is {0}. weight values need to be more than 0", this.scaleWeight));
		}
		// critMult must be strictly above 1.
		if (this.critMult <= 1)
		{
			errors.Add(string.Format("critMult is {0}. crit mult values need to be more than 1", this.critMult));
		}
		// Missing-animation statuses add extra checks; Null and unknown statuses only log.
		switch (this.assetStatus)
		{
			case CatAssetStatus.Broken:
				warnings.Add(string.Format("{0} is Broken, if used this will cause errors in the quests sheet", this.id));
				break;
			case CatAssetStatus.EnemyNoAttackOrCritAnim:
				this.ValidateWithNoCritAnim(ref errors, ref warnings);
				this.ValidateWithNoAttackAnim(ref errors, ref warnings);
				break;
			case CatAssetStatus.EnemyNoCritAnim:
				this.ValidateWithNoCritAnim(ref errors, ref warnings);
				break;
			case CatAssetStatus.AllGood:
				break;
			case CatAssetStatus.Null:
				UnityEngine.Debug.LogError("Unexpected case " + this.assetStatus);
				break;
			default:
				UnityEngine.Debug.LogError("Unknown case " + this.assetStatus);
				break;
		}
		if (errors.Count > 0 && warnings.Count > 0)
		{
			errors.Insert(0, string.Format("{0} Errors and {1} warnings with {2}...", errors.Count, warnings.Count, this.name));
		}
		else if (errors.Count > 0)
		{
			errors.Insert(0, string.Format("{0} Errors with {1}...", errors.Count, this.name));
		}
		else if (warnings.Count > 0)
		{
			warnings.Insert(0, string.Format("{0} Warnings with {1}...", warnings.Count, this.name));
		}

		return errors.Count > 0 || warnings.Count > 0;
	}

	/// <summary>
	/// When there is no crit animation, any crit chance above 0 is an error.
	/// </summary>
	private void ValidateWithNoCritAnim(ref List<string> errors, ref List<string> warnings)
	{
		if (this.critChance > 0)
		{
			errors.Add(string.Format("critChance is {0}. crit chance should be 0 for enemies that don't have a crit animation", this.critChance));
		}
	}

	private void ValidateWithNoAttackAnim(ref List<string> errors, ref List<string> warnings)
	{
	}
}
