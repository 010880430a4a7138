/*
 * Serializable record of a cat set: id, description, member cats' ActorIDs, and the stat bonuses
 * the set grants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Catastrophe;
using Catastrophe.Consts;
using LabyrinthReference;

[Serializable]
public class CatSetData
{
	public string id;
	public string desc;
	[SerializeField]
	public List<ActorID> catIDs = new List<ActorID>();
	[SerializeField]
	public List<StatBonus> bonuses = new List<StatBonus>();
}
