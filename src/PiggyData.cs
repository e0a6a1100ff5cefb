/*
 * Per-tier piggy bank settings: unlock stage, coin thresholds, star rate, price, day limit and
 * reward tables.
 */
using System.Collections.Generic;

public class PiggyData
{
	public int id;

	public int openLevel;

	public int minOpenCoin;

	public int maxCoin;

	public int stars;

	public float price;

	public int timeLimit;

	public Dictionary<PurchasedItem, int> unFullReward;

	public Dictionary<PurchasedItem, int> fullReward;
}
