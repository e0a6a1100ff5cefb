/*
 * Holds a list of rewards, each with a type, amount, item and time limit. The copy constructor
 * builds a new list of new RewardValue objects, so adding or removing entries, or reassigning
 * their properties, in the copy leaves the source unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameRewards
{
    public class RewardValue
    {
        public RewardValue() { }
        public RewardValue(RewardValue copy)
        {
            Type = copy.Type;
            Value = copy.Value;
            ItemId = copy.ItemId;
            TimeLimit = copy.TimeLimit;
        }
        public GameRewardType Type { get; set; }
        public int Value { get; set; }
        public PurchasedItem ItemId { get; set; }
        public int TimeLimit { get; set; }
    }
    public GameRewards()
    {
        Items = new List<RewardValue>();
    }

    public GameRewards(GameRewards copy)
    {
        Items = new List<RewardValue>();
        // copy.Items must not be null; entries are copied in their original order.
        for(var i = 0; i < copy.Items.Count; i++)
        {
            Items.Add(new RewardValue(copy.Items[i]));
        }
    }
    public List<RewardValue> Items { get; set; }
}
