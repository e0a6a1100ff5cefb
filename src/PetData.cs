/*
 * Serializable record of one pet's configuration: identity, type, two integer lists, display name,
 * numeric settings, a block color and an unlock setting, with no behavior.
 */
using System;
using UnityEngine;

[Serializable]
public class PetData
{
	public PetEnum id;

	public PetType type;

	public System.Collections.Generic.List<int> exps;

	public System.Collections.Generic.List<int> golds;

	public string name;

	public int rarity;

	public int openStage;

	public TBlockColor collectColor;

	public int needPowerPoint;

	public int canUseInChallenge;

	public int weight;

	public PetUnlock unlock;
}
