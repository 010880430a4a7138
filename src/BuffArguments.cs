/*
 * Carries three bool flags and an int star count together in one struct.
 */
using UnityEngine;

public struct BuffArguments
{
	public bool isAlive;
	public bool isInCombat;
	public bool isInInventory;
	public int stars;
}
