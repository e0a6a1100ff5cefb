// Items (boosters, hearts, tickets...). The value indexes CapsConfig.GameItems and the saved
// "FreeItems" counts; None, the last, is their count. UIGameBottom shows 5, 4, 14, 13 in the level
// (hammer, resort, rainbow, exchange). The stage information's +3 moves goes by two names; 12 is unused.
public enum PurchasedItem
{
    ItemPreGame_PlusStep,
    ItemPreGame_AddItemStep = ItemPreGame_PlusStep,
    ItemPreGame_AddEatColor,
    ItemPreGame_AddBomb,
    ItemPreGame_ExtraScore,
    ItemInGame_Resort,
    ItemInGame_Hammer,
    ItemInGame_BuyStep,
    ItemInGame_ChocoStoper,
    ItemInGame_TimeStoper,
    ItemAfterGame_PlusStep,
    ItemAfterGame_PlusBombTime,
    ItemAfterGame_PlusBombTimeAndStep,
    ItemInGame_Exchange = 13,
    ItemInGame_Rainbow,
    ItemPreGame_UnlockLevel,
    Item_Challenge,
    ItemDrawChance,
    Item_PetUpdate,
    Item_GetPet,
    Item_Hearts,
    Item_AddOneHeart,
    Item_InfiniteHeart,
    Item_OpenRiddle,
    Item_PetPosition1,
    Item_PetPosition2,
    None,
}
