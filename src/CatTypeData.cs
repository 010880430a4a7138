/*
 * Per cat type, maps each rarity to a list of health multipliers.
 */
using System.Collections.Generic;
using Catastrophe;

public class CatTypeData
{
	public CatType catType;
	public Dictionary<CatRarity, List<double>> healthMultiplier = new Dictionary<CatRarity, List<double>>();
}
