/*
 * Serializable plain data pairing a value with an alternate repeat value and a repeatable flag.
 */
using System;
using UnityEngine;

[Serializable]
public class PayScoreItem
{
	public float val;

	public float valWhenRepeat;

	public bool repeatAble;
}
