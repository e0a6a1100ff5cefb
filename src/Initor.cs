/*
 * Fills shared game managers with fixed start-up data: four pet-to-block-color pairs, a one-time
 * setup of the world map, and the full in-app purchase catalog for the running build. InitPayment
 * reads the channel name from GameEnviroment.Instance, and inside some channels also the current
 * skin and language, then calls PaymentManager.AddPaymentItem once per product. Each call's return
 * value is kept in the local pi, and the lines right after it change that same item, so the
 * per-item settings depend on sitting directly below the call they belong to. CheckMapInit does
 * its work only while MapController.Instance is null. The class keeps no state of its own; every
 * effect lands in the managers it calls.
 */
using UnityEngine;


/// <summary>
/// Has only static methods and no fields, so no instance is ever needed and nothing here records
/// whether a method already ran. Calling InitPetScoreColor or InitPayment a second time simply
/// repeats every registration call, and what the managers do with repeated entries is decided by
/// them, not by this class.
/// </summary>
public class Initor  {



    /// <summary>
    /// Registers four fixed pairs of block color and pet value with the PetManager singleton. No
    /// color and no pet appears twice among the four lines, so together they give one pet for each
    /// of Purple, Green, Blue and Yellow; any other TBlockColor gets no pair from this method.
    /// </summary>
    public static void InitPetScoreColor()
    {
        // The four lines share no local variable, so changing which pet goes with a color means
        // editing only the second argument on that color's line. Adding a fifth color is one more
        // call of the same shape.
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Purple, PetEnum.Pet_Anole1);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Green, PetEnum.Pet_Anole2);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Blue, PetEnum.Pet_Anole3);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Yellow, PetEnum.Pet_Anole4);
    }

    /// <summary>
    /// Builds and shows the world map, but only while MapController.Instance is null; when a
    /// controller is already there the method returns without touching the map, the windows or the
    /// fly effects. Inside the guard the steps run in a fixed order: construct, Init, ShowMapObj,
    /// fetch two windows, FlyEffectManager.CheckInit, and last the optional hiding of the other
    /// stages of the chapter.
    /// </summary>
    public static void CheckMapInit()
    {
        // This null test is the method's only guard. Without it, every call would construct
        // another CookyMapController and run Init and ShowMapObj again on whatever
        // MapController.Instance then returns.
        if (MapController.Instance == null)
        {
            // The new object is not kept in a local. The next line reads MapController.Instance
            // straight after this construction, and nothing in this method assigns that property,
            // so it has to be non-null by the time Init is called on it.
            new CookyMapController();
            // Init runs before ShowMapObj and before IsAreaFirstStage, so both the display and the
            // first-stage test work on a controller that has been initialized. Moving ShowMapObj
            // above this line would show a map that has not been through Init.
            MapController.Instance.Init();
            // The map is shown before the stage-hiding test below, so on the first stage of a
            // chapter the other stages are shown with the map and then hidden again within this
            // same call, before control returns to the caller.
            MapController.Instance.ShowMapObj();
            UIStageInfo stageInfo = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
            UIInGameNotice notice = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            // CheckInit is a static call on FlyEffectManager and does not read
            // MapController.Instance; it runs after the map and both windows are set up and before
            // the first-stage test, so anything it needs from them already exists.
            FlyEffectManager.CheckInit();

            // IsAreaFirstStage is asked only on the path where the map was just built in this
            // call. A map controller that already existed when the method was entered never has
            // its other stages hidden here, even if the player is on the first stage of a chapter.
            if (MapController.Instance.IsAreaFirstStage()) //chapter的第一关，先把其他关卡藏起来，播完动画再显示
            {
                // HideAreaStages is the only step that undoes part of what ShowMapObj made
                // visible. This method has no matching call that shows the stages again, so they
                // stay hidden until other code reveals them.
                MapController.Instance.HideAreaStages();
            }
        }
    }

    /// <summary>
    /// Fills the PaymentManager catalog for the running build. It chooses one branch by comparing
    /// GameEnviroment.Instance.ChannelName with "AE", "MG", "Android_Mivito", "GooglePlay", "IOS"
    /// or "Amazon"; inside "GooglePlay", "IOS" and "Amazon" it chooses again by CurSkin, and for a
    /// few skins also by CurLanguage or OpenGift. A channel string outside this set registers
    /// nothing and leaves PayingMethod untouched. In the last three channels PayingMethod is set
    /// before the skin test, so an unmatched skin ends with Unity_IAP set and an empty catalog.
    /// </summary>
    public static void InitPayment()
    {
        // pi always holds the item returned by the most recent AddPaymentItem call and is
        // overwritten by every registration. The AddMaxHeartCount, adjustKey and isSubscription
        // lines act on whatever pi holds at that moment, so each has to stay directly below the
        // call for the item it is meant to change. A setter placed before the first registration
        // would meet null and throw a NullReferenceException.
        PaymentManager.PaymentItem pi = null;
        // String == in C# compares ordinal and case-sensitive, so "ae", "AE " or a null
        // ChannelName match none of the six literals and the method falls through without
        // registering anything. Each else-if reads GameEnviroment.Instance.ChannelName again
        // rather than a saved copy.
        if (GameEnviroment.Instance.ChannelName == "AE")
        {
            // AE does not assign PaymentManager.PayingMethod and passes string.Empty in the fourth
            // position, where every other branch passes a price text such as "$0.99"; the float
            // price is still given. It registers five items with ids 0 to 4, and the sixth
            // argument carries the coin amount from the display name, with 0 for the starter
            // package.
            pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "MelraRel.ComeOnCooky.StartPackage", string.Empty,
                0.99f, 0, PaymentManager.PurchaseMethod.None);
            // Every AddPaymentItem call in the method ends with PurchaseMethod.None, including
            // those in branches that set PayingMethod on the manager, so no single item is given
            // its own purchase method here.
            pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "MelraRel.ComeOnCooky.100CoinsPackage", string.Empty,
                0.99f, 100, PaymentManager.PurchaseMethod.None);
            // Item 2, the 550 coin pack, is the first AE item to get extra hearts; the starter
            // package and the 100 coin pack above it get no AddMaxHeartCount setting. The AE float
            // prices climb 0.99, 0.99, 4.99, 9.99 and 19.99 across ids 0 to 4.
            pi = PaymentManager.GetInstance().AddPaymentItem(2, "550 gold coins", "MelraRel.ComeOnCooky.550CoinsPackage", string.Empty,
                4.99f, 550, PaymentManager.PurchaseMethod.None);
            // pi was reassigned by the call just above, so this writes 6 into the default sub-item
            // of item 2. If this line were moved above that call, pi would still refer to item 1
            // and the 100 coin pack would receive the 6 instead. GetDefaultSubItem has to return a
            // non-null sub-item, or the assignment throws.
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
            // Items 3 and 4 repeat the register-then-set pattern, so in AE three items carry
            // AddMaxHeartCount = 6: ids 2, 3 and 4.
            pi = PaymentManager.GetInstance().AddPaymentItem(3, "1100 gold coins", "MelraRel.ComeOnCooky.1100CoinsPackage", string.Empty,
                9.99f, 1100, PaymentManager.PurchaseMethod.None);
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
            // Id 4 is the last and most expensive AE item at 19.99 for 2400 coins; after its
            // setter on the next line pi is not read again and control leaves the whole channel
            // chain.
            pi = PaymentManager.GetInstance().AddPaymentItem(4, "2400 gold coins", "MelraRel.ComeOnCooky.2400CoinsPackage", string.Empty,
                19.99f, 2400, PaymentManager.PurchaseMethod.None);
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;

        }
        else if (GameEnviroment.Instance.ChannelName == "MG")
        {
            // MG is one of four branches that assign PayingMethod and the only one that uses
            // WP_MG. The assignment comes before the first AddPaymentItem, so every MG item is
            // added while the manager already has that method.
            PaymentManager.GetInstance().PayingMethod = PaymentManager.PurchaseMethod.WP_MG;

            // MG registers seven items, ids 0 to 6. The price text and the float are separate
            // literals on every line, so changing a price means editing both, for example "$0.99"
            // together with 0.99f on this starter package.
            pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "2740B32594DD376", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            // The sixth argument follows the display name: 100 here, then 600, 1300, 2900, 6000
            // and 16000 for ids 2 to 6, with 0 on the starter package.
            pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "92D3564934F3974", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
            // Unlike AE and Android_Mivito, the MG item at id 2 gets no AddMaxHeartCount, so in
            // this channel the extra hearts begin at id 3.
            pi = PaymentManager.GetInstance().AddPaymentItem(2, "600 gold coins", "250AC1B83C22DC0", "$4.99", 4.99f, 600, PaymentManager.PurchaseMethod.None);
            pi = PaymentManager.GetInstance().AddPaymentItem(3, "1300 gold coins", "DB9C940E56140FA", "$9.99", 9.99f, 1300, PaymentManager.PurchaseMethod.None);
            // Sets the hearts on item 3, the 1300 coin pack; the same setter follows ids 4, 5 and
            // 6, four items in all for MG.
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
            pi = PaymentManager.GetInstance().AddPaymentItem(4, "2900 gold coins", "9977BC9BC24912F", "$19.99", 19.99f, 2900, PaymentManager.PurchaseMethod.None);
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
            pi = PaymentManager.GetInstance().AddPaymentItem(5, "6000 gold coins", "FA8875B495C01C9", "$39.99", 39.99f, 6000, PaymentManager.PurchaseMethod.None);
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
            // Id 6 is the largest MG item, 16000 coins, with its price written as "$74.00" and
            // 74.00f; MG registers no pack, piggy or subscription items beyond id 6.
            pi = PaymentManager.GetInstance().AddPaymentItem(6, "16000 gold coins", "E568C4605F0A292", "$74.00", 74.00f, 16000, PaymentManager.PurchaseMethod.None);
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
        }
        else if (GameEnviroment.Instance.ChannelName == "Android_Mivito")
        {
            // Android_Mivito registers the same five ids as AE, 0 to 4, with the same coin amounts
            // 0, 100, 550, 1100 and 2400 and the same float prices, but it passes a price text
            // and, like AE, never assigns PayingMethod.
            pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cooky.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cooky.100Coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
            pi = PaymentManager.GetInstance().AddPaymentItem(2, "550 gold coins", "com.landetro.cooky.550Coins", "$4.99", 4.99f, 550, PaymentManager.PurchaseMethod.None);
            // Hearts go on ids 2, 3 and 4, as in AE; after the line above, pi refers to the 550
            // coin pack, so that is the item this line changes.
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
            pi = PaymentManager.GetInstance().AddPaymentItem(3, "1100 gold coins", "com.landetro.cooky.1100Coins", "$9.99", 9.99f, 1100, PaymentManager.PurchaseMethod.None);
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
            pi = PaymentManager.GetInstance().AddPaymentItem(4, "2400 gold coins", "com.landetro.cooky.2400Coins", "$19.99", 19.99f, 2400, PaymentManager.PurchaseMethod.None);
            pi.GetDefaultSubItem().AddMaxHeartCount = 6;
        }
        else if (GameEnviroment.Instance.ChannelName == "GooglePlay")
        {
            // Unity_IAP is set before CurSkin is tested, so a GooglePlay build whose skin matches
            // none of the branches below ends with Unity_IAP set and no items registered. The skin
            // branches here cover Cooky, CandyWorld, DessertCrush, CookieBlast, FishCrush,
            // JewelMania, CandyMania, JellyJam, FarmCrush, FruitBlast, JewelCrush, BillingCrush,
            // ToyCrush, JewelTemple, JellyCrush, JewelWitch and PirateCrush.
            PaymentManager.GetInstance().PayingMethod = PaymentManager.PurchaseMethod.Unity_IAP;
            //cooky
            if (GameEnviroment.Instance.CurSkin == SkinName.Cooky)
            {
                //starter pack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cookiecrush.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // For Cooky on GooglePlay, adjustKey is set on ids 0 to 6, the starter package and
                // the six coin packs, and on none of the items from id 7 onward. Each adjustKey
                // assignment lands on the item registered on the line directly above it.
                pi.adjustKey = "a5d92t";
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cookiecrush.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "a5d92t";
                // From id 2 upward the Cooky coin amounts are 700, 1450, 3000, 6200 and 18000, at
                // float prices 4.99, 9.99, 19.99, 39.99 and 99.99; most later GooglePlay and IOS
                // skins repeat this ladder.
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.cookiecrush.coins600", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "t0wyzr";
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.cookiecrush.coins1300", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "3roasl";
                // Both setters after the call for id 3 change the same item, because neither
                // reassigns pi; the adjustKey line and this hearts line can swap places without
                // effect, but neither may move above the call.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.cookiecrush.coins2900", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "7l8mhp";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.cookiecrush.coins6000", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "7o03yt";
                // Ids 3, 4, 5 and 6 each get AddMaxHeartCount = 6 in this branch, the same four
                // ids that carry extra hearts in nearly every skin branch below.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.cookiecrush.coins16000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "o54yyq";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Ids 7 to 15 pass 0 as the coin amount and get no hearts, no adjustKey and no
                // subscription flag in this branch; nothing in this method sets what they grant.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.cookiecrush.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.landetro.cookiecrush.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.landetro.cookiecrush.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.landetro.cookiecrush.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.landetro.cookiecrush.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.landetro.cookiecrush.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.landetro.cookiecrush.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.landetro.cookiecrush.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.landetro.cookiecrush.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // The piggy items take ids 19, 20 and 21 at 5.99, 14.99 and 49.99. Ids 16, 17 and
                // 18 are skipped in this branch, and 17 and 18 are registered by no branch in the
                // whole method.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.landetro.cookiecrush.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.landetro.cookiecrush.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.landetro.cookiecrush.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                // Wherever a subscription item appears in this method it is registered under id
                // 22. Cooky on GooglePlay registers twenty items in all: ids 0 to 15 and 19 to 22.
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.landetro.cookiecrush.vip1", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // isSubscription goes on the item pi refers to, which is id 22 from the line
                // above; it is the only Cooky item on GooglePlay that gets the flag.
                pi.isSubscription = true;
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
            {
                //candyworld
                //starter pack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.candyworld.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // CandyWorld sets an adjustKey on ids 0 to 15 and on the three piggy ids 19 to 21,
                // nineteen assignments in all, and none on id 22. It registers twenty items, the
                // same ids as Cooky.
                pi.adjustKey = "7ujg2d";
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.candyworld.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "92j0yr";
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "550 gold coins", "com.lorrofen.candyworld.coins550_1", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "5z0rm3";
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1150 gold coins", "com.lorrofen.candyworld.coins1150_1", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "mv38h5";
                // Hearts are set on ids 3 to 6, as in the Cooky branch; each setter here comes
                // after the item's adjustKey line, and both act on the same pi.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "2400 gold coins", "com.lorrofen.candyworld.coins2400_1", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "ks3rgp";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "5200 gold coins", "com.lorrofen.candyworld.coins5200_1", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "yix6kg";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "14000 gold coins", "com.lorrofen.candyworld.coins14000_1", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "vu8a3i";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // From id 7 onward every CandyWorld pack is followed by its own key line, so
                // inserting a new AddPaymentItem between a pack and its key line would move that
                // key onto the new item and leave the pack without one.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.candyworld.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "gi38cr";
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.candyworld.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "cmywlv";
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.candyworld.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "gryww1";
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.candyworld.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "bb8p8r";
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.candyworld.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "s6xeff";
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.candyworld.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "cglfjc";
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.candyworld.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "ujf4t0";
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.candyworld.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "j6njea";
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.candyworld.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "7ujg2d";
                // CandyWorld is one of the few branches that also keys the piggy items; the piggy
                // prices stay at 5.99, 14.99 and 49.99 as in the other GooglePlay skins.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.lorrofen.candyworld.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "tsv7on";
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.lorrofen.candyworld.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "5s3h0u";
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.lorrofen.candyworld.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "x84jjs";
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.lorrofen.candyworld.vip1", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The flag is written to id 22, the last item registered for CandyWorld; the
                // adjustKey setter above belongs to id 21 and is not carried over.
                pi.isSubscription = true;
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
            {
                // DessertCrush on GooglePlay sets no adjustKey and registers twenty-two items: ids
                // 0 to 15, 19 to 22, then 16 and 24. The price text uses a full-width yen sign on
                // ids 1 to 15 and a dollar sign on id 0 and on ids 16 to 24, while each float
                // repeats the number written in its text.
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.gardetec.sweet.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.gardetec.sweet.candy.cookie.coins100", "￥9.99", 9.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.gardetec.sweet.candy.cookie.coins700", "￥5.99", 5.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.gardetec.sweet.candy.cookie.coins1450", "￥11.99", 11.99f, 1500, PaymentManager.PurchaseMethod.None);
                // Hearts go on ids 3, 4, 5 and 6 here, the items carrying 1500, 3000, 6000 and
                // 18000 coins in their sixth argument.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.gardetec.sweet.candy.cookie.coins3000", "￥20.99", 20.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.gardetec.sweet.candy.cookie.coins6200", "￥39.99", 39.99f, 6000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.gardetec.sweet.candy.cookie.coins18000", "￥99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // The pack prices in this branch differ from the Cooky list, for example 4.99 on
                // id 7 and 99.99 on id 14, so copying a pack line between skins also copies prices
                // that may not belong to the target skin.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.gardetec.sweet.candy.cookie.pack3", "￥4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.gardetec.sweet.candy.cookie.pack4", "￥9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.gardetec.sweet.candy.cookie.pack5", "￥11.99", 11.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.gardetec.sweet.candy.cookie.pack6", "￥39.99", 39.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.gardetec.sweet.candy.cookie.pack7", "￥6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.gardetec.sweet.candy.cookie.pack8", "￥29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.gardetec.sweet.candy.cookie.pack9", "￥16.99", 16.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.gardetec.sweet.candy.cookie.pack10", "￥99.99", 99.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.gardetec.sweet.candy.cookie.pack11", "￥1.99", 1.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.gardetec.sweet.candy.cookie.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.gardetec.sweet.candy.cookie.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.gardetec.sweet.candy.cookie.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.gardetec.sweet.candy.cookie.vip", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // Registering ids 16 and 24 after this line keeps the flag on id 22; placing
                // either call between the one for id 22 and this line would put the flag on that
                // item instead.
                pi.isSubscription = true;

                // Ids 16 and 24 come last, out of numeric order. The id is passed explicitly on
                // every call, so a line's position in the list does not decide its id.
                pi = PaymentManager.GetInstance().AddPaymentItem(16, "Step_Pack_2", "com.gardetec.sweet.candy.cookie.pack12", "$1.99", 1.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "com.gardetec.sweet.candy.cookie.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.CookieBlast)
            {
                // CookieBlast registers nineteen items, ids 0 to 15 and 19 to 21, with no
                // adjustKey, no id 22 and so no subscription flag.
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.cookieblast.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.cookieblast.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.lorrofen.cookieblast.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.lorrofen.cookieblast.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts follow ids 3 to 6 again; with no key lines in this branch, each hearts
                // setter sits directly under its call.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.lorrofen.cookieblast.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.lorrofen.cookieblast.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.lorrofen.cookieblast.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // The nine pack ids 7 to 15 run at prices 0.99, 4.99, 9.99, 29.99, 4.99, 14.99,
                // 29.99, 49.99 and 0.99, the same as in the Cooky branch.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.cookieblast.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.cookieblast.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.cookieblast.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.cookieblast.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.cookieblast.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.cookieblast.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.cookieblast.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.cookieblast.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.cookieblast.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // CookieBlast ends at id 21; after this call pi holds the third piggy item and is
                // not read again.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.lorrofen.cookieblast.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.lorrofen.cookieblast.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.lorrofen.cookieblast.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
            {
                // FishCrush sets adjustKey on every item from id 0 to 15, sixteen in all, and on
                // none of the piggy ids 19 to 21. It registers nineteen items and no id 22.
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.fishcrush.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "kg5dvn";
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.fishcrush.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "22p75p";
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.lorrofen.fishcrush.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "ebhd2a";
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.lorrofen.fishcrush.coins1450", "$9.99", 9.99f , 1450, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "19vsf3";
                // Here the order under id 3 is call, key, hearts; all three lines refer to the
                // same item, so the block of three must move as a unit.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.lorrofen.fishcrush.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "r016ko";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.lorrofen.fishcrush.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "gg9504";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.lorrofen.fishcrush.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "drug2f";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // The pack ids keep their key setters one line each; the starter package and
                // Step_Pack_1 in this branch have different keys.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.fishcrush.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "3fgs6k";
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.fishcrush.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "3qckyw";
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.fishcrush.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "v6lxhl";
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.fishcrush.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "get0hg";
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.fishcrush.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "d9oz9d";
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.fishcrush.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "26i6sn";
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.fishcrush.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "gfhr40";
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.fishcrush.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "8ryfiu";
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.fishcrush.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "hmkbld";
                // The three piggy lines carry no setters, so pi after the last of them is not read
                // again.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.lorrofen.fishcrush.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.lorrofen.fishcrush.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.lorrofen.fishcrush.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
            {
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.jewel.mania.crush.pop.free.starterpack.0.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // JewelMania sets adjustKey on ids 0 to 15 and registers twenty items, the usual
                // ids 0 to 15 and 19 to 22, with the subscription flag on id 22.
                pi.adjustKey = "pkjnt0";
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.jewel.mania.crush.pop.free.100coins.0.99", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "hww8sf";
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.jewel.mania.crush.pop.free.700coins.4.99", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "vsfpee";
                
                // The blank line above separates id 2 from id 3 without changing anything; pi
                // still moves on with each call, so the key and hearts below belong to id 3.
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.jewel.mania.crush.pop.free.1450coins.9.99", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "t9ls30";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.jewel.mania.crush.pop.free.3000coins.19.99", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "80s1v6";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.jewel.mania.crush.pop.free.6200coins.39.99", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "3d7x3g";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.jewel.mania.crush.pop.free.18000coins.99.99", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "ke9tu9";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Ids 7 to 15 each get a key and no hearts, in the same order as the display names
                // Super_Valuable_1 through Step_Pack_1.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.jewel.mania.crush.pop.free.supervaluable.0.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "5hgn0y";
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.jewel.mania.crush.pop.free.economypack.4.99", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "fymi6g";
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.jewel.mania.crush.pop.free.heartpack.9.99", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "vj0j6d";
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.jewel.mania.crush.pop.free.levelpack.29.99", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "7ls73n";
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.jewel.mania.crush.pop.free.limitedvaluable.4.99", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "2dl8ly";
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.jewel.mania.crush.pop.free.limitedneed.14.99", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "953sxw";
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.jewel.mania.crush.pop.free.limitedfans.29.99", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "726vfx";
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.jewel.mania.crush.pop.free.limitedluxury.49.99", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "58i6li";
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.jewel.mania.crush.pop.free.steppack.0.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "kvo3w6";
                // No key is set on the piggy items in this branch, so their lines stand alone.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.jewel.mania.crush.pop.free.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.jewel.mania.crush.pop.free.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.jewel.mania.crush.pop.free.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.jewel.mania.crush.pop.free.vip", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The flag lands on id 22, the last item registered for JewelMania on GooglePlay.
                pi.isSubscription = true;
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.CandyMania)
            {
                // CandyMania sets adjustKey on ids 0 to 15, registers nineteen items, ids 0 to 15
                // and 19 to 21, and has no subscription item.
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.candy.mania.cookie.jam.free.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "hyejfj";
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.candy.mania.cookie.jam.free.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "s3nkp1";
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.candy.mania.cookie.jam.free.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "c8m6jm";
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.candy.mania.cookie.jam.free.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "yyl4qc";
                // Extra hearts on ids 3 to 6, with the key assignment for the same item just
                // above.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.candy.mania.cookie.jam.free.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "2bfvfq";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.candy.mania.cookie.jam.free.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "ex36it";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.candy.mania.cookie.jam.free.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "v4regs";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // The pack lines run from id 7 to id 15 with one key each and no hearts.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.candy.mania.cookie.jam.free.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "6emvez";
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.candy.mania.cookie.jam.free.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "nywkqg";
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.candy.mania.cookie.jam.free.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "n4tjms";
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.candy.mania.cookie.jam.free.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "lhqx2r";
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.candy.mania.cookie.jam.free.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "7ffur5";
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.candy.mania.cookie.jam.free.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "vmvyoz";
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.candy.mania.cookie.jam.free.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "qinlqa";
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.candy.mania.cookie.jam.free.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "2pmn8k";
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.candy.mania.cookie.jam.free.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "2aen7w";
                // The branch ends with the three piggy items and no subscription or RemoveAds.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.candy.mania.cookie.jam.free.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.candy.mania.cookie.jam.free.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.candy.mania.cookie.jam.free.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "600112.jelly.jam.fruit.match.cookie.starterpack.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // JellyJam on GooglePlay registers twenty items and sets no adjustKey. Its third
                // arguments differ from the JellyJam lists under "IOS" and "Amazon" further down,
                // so the same id is tied to a different product string in each channel.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "600112.jelly.jam.fruit.match.cookie.coins100.099", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "600112.jelly.jam.fruit.match.cookie.coins700.499", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "600112.jelly.jam.fruit.match.cookie.coins1450.999", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6; no other setter runs between each call and its hearts line
                // in this branch.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "600112.jelly.jam.fruit.match.cookie.coins3000.1999", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "600112.jelly.jam.fruit.match.cookie.coins6200.3999", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "600112.jelly.jam.fruit.match.cookie.coins18000.9999", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                //limited
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "600112.jelly.jam.fruit.match.cookie.pack3.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // The packs from id 7 to 15 carry 0 coins and prices matching the Cooky ladder.
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "600112.jelly.jam.fruit.match.cookie.pack4.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "600112.jelly.jam.fruit.match.cookie.pack5.999", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "600112.jelly.jam.fruit.match.cookie.pack6.2999", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "600112.jelly.jam.fruit.match.cookie.pack7.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "600112.jelly.jam.fruit.match.cookie.pack8.1499", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "600112.jelly.jam.fruit.match.cookie.pack9.2999", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "600112.jelly.jam.fruit.match.cookie.pack10.4999", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "600112.jelly.jam.fruit.match.cookie.pack11.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21 precede the subscription at id 22.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "600112.jelly.jam.fruit.match.cookie.piggy1.599", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "600112.jelly.jam.fruit.match.cookie.piggy2.1499", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "600112.jelly.jam.fruit.match.cookie.piggy3.4999", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "600112.jelly.jam.fruit.match.cookie.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The flag belongs to id 22; nothing is registered after it in this branch.
                pi.isSubscription = true;
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
            {
                // FarmCrush on GooglePlay sets adjustKey on ids 0 to 15 and registers twenty-one
                // items: ids 0 to 15, 19 to 22 and 24.
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.farm.crush.candy.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "hyejfj";
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.farm.crush.candy.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "s3nkp1";
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.farm.crush.candy.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "c8m6jm";
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.farm.crush.candy.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "yyl4qc";
                // Hearts on ids 3 to 6, each written after that item's key.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.farm.crush.candy.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "2bfvfq";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.farm.crush.candy.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "ex36it";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.farm.crush.candy.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "v4regs";
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Each pack from id 7 to 15 takes one key line and no hearts.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.farm.crush.candy.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "6emvez";
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.landetro.farm.crush.candy.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "nywkqg";
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.landetro.farm.crush.candy.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "n4tjms";
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.landetro.farm.crush.candy.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "lhqx2r";
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.landetro.farm.crush.candy.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "7ffur5";
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.landetro.farm.crush.candy.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "vmvyoz";
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.landetro.farm.crush.candy.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "qinlqa";
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.landetro.farm.crush.candy.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "2pmn8k";
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.landetro.farm.crush.candy.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi.adjustKey = "2aen7w";
                // The piggy ids here get no key assignment.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.landetro.farm.crush.candy.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.landetro.farm.crush.candy.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.landetro.farm.crush.candy.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.landetro.farm.crush.candy.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);

                // RemoveAds is registered under id 24 in every branch that has it, here at 3.99.
                pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "com.landetro.farm.crush.candy.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.FruitBlast)
            {
                // FruitBlast sets no adjustKey and registers twenty items. As in DessertCrush, the
                // price text uses a full-width yen sign on ids 1 to 15 and a dollar sign on id 0
                // and ids 19 to 22, with each float equal to the number in its text.
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.renrelor.fruitblast.crush.candy.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.renrelor.fruitblast.crush.candy.coins100", "￥9.99", 9.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.renrelor.fruitblast.crush.candy.coins700", "￥5.99", 5.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1500 gold coins", "com.renrelor.fruitblast.crush.candy.coins1450", "￥11.99", 11.99f, 1500, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6, which carry 1500, 3000, 6000 and 18000 coins here.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.renrelor.fruitblast.crush.candy.coins3000", "￥20.99", 20.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6000 gold coins", "com.renrelor.fruitblast.crush.candy.coins6200", "￥39.99", 39.99f, 6000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.renrelor.fruitblast.crush.candy.coins18000", "￥99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                //limited
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.renrelor.fruitblast.crush.candy.pack3", "￥4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The FruitBlast pack prices differ from most skins, for example 2.99 on id 12 and
                // 6.99 on id 13.
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.renrelor.fruitblast.crush.candy.pack4", "￥9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.renrelor.fruitblast.crush.candy.pack5", "￥11.99", 11.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.renrelor.fruitblast.crush.candy.pack6", "￥39.99", 39.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.renrelor.fruitblast.crush.candy.pack7", "￥5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.renrelor.fruitblast.crush.candy.pack8", "￥2.99", 2.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.renrelor.fruitblast.crush.candy.pack9", "￥6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.renrelor.fruitblast.crush.candy.pack10", "￥99.99", 99.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.renrelor.fruitblast.crush.candy.pack11", "￥1.99", 1.99f, 0, PaymentManager.PurchaseMethod.None);
                // The piggy ids return to dollar texts and the usual 5.99, 14.99 and 49.99.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.renrelor.fruitblast.crush.candy.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.renrelor.fruitblast.crush.candy.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.renrelor.fruitblast.crush.candy.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.renrelor.fruitblast.crush.candy.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The flag goes on id 22, the last item in this branch.
                pi.isSubscription = true;
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JewelCrush)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.jewel.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // JewelCrush on GooglePlay registers twenty-three items, ids 0 to 16 and 19 to 24,
                // the most of any branch in the method, tied with PirateCrush; it sets no
                // adjustKey.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.jewel.candy.cookie.coins_100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.jewel.candy.cookie.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.jewel.candy.cookie.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6, directly under each call.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.jewel.candy.cookie.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.jewel.candy.cookie.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.jewel.candy.cookie.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7 to 15 take their usual prices with no setters.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.jewel.candy.cookie.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.landetro.jewel.candy.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.landetro.jewel.candy.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.landetro.jewel.candy.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.landetro.jewel.candy.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.landetro.jewel.candy.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.landetro.jewel.candy.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.landetro.jewel.candy.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.landetro.jewel.candy.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21 are followed by the subscription, then three extra items.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.landetro.jewel.candy.cookie.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.landetro.jewel.candy.cookie.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.landetro.jewel.candy.cookie.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.landetro.jewel.candy.cookie.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // Ids 16, 23 and 24 are added only after this flag, so it stays on id 22.
                pi.isSubscription = true;

                // Step_Pack_2 takes id 16 at 1.99, the step-pack id that follows Step_Pack_1 at
                // 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(16, "Step_Pack_2", "com.landetro.jewel.candy.cookie.pack12", "$1.99", 1.99f, 0, PaymentManager.PurchaseMethod.None);
                // Store_Pack_1 takes id 23 at 6.99 wherever it appears in this method.
                pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.landetro.jewel.candy.cookie.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                // RemoveAds closes the branch at id 24.
                pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "com.landetro.jewel.candy.cookie.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
            {

                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "bling.crush.match3.free.android.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // BillingCrush on GooglePlay registers twenty items, ids 0 to 15 and 19 to 22, and
                // sets no adjustKey.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "bling.crush.match3.free.android.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "bling.crush.match3.free.android.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "bling.crush.match3.free.android.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6, as in the other skins.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "bling.crush.match3.free.android.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "bling.crush.match3.free.android.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "bling.crush.match3.free.android.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);

                // A blank line separates the call for id 6 from this setter, but no AddPaymentItem
                // lies between them, so the hearts still go on id 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // The packs from id 7 to 15 carry no setters.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "bling.crush.match3.free.android.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "bling.crush.match3.free.android.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "bling.crush.match3.free.android.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "bling.crush.match3.free.android.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "bling.crush.match3.free.android.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "bling.crush.match3.free.android.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "bling.crush.match3.free.android.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "bling.crush.match3.free.android.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "bling.crush.match3.free.android.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21 at the usual prices.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "bling.crush.match3.free.android.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "bling.crush.match3.free.android.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "bling.crush.match3.free.android.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "bling.crush.match3.free.android.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The flag is written to id 22, the last item of this branch.
                pi.isSubscription = true;
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.toy.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // ToyCrush on GooglePlay registers twenty-one items: ids 0 to 15, 19 to 22 and 24,
                // with no adjustKey.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.toy.candy.cookie.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.toy.candy.cookie.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.toy.candy.cookie.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.toy.candy.cookie.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.toy.candy.cookie.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.toy.candy.cookie.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7 to 15 with their usual prices.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.toy.candy.cookie.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.landetro.toy.candy.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.landetro.toy.candy.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.landetro.toy.candy.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.landetro.toy.candy.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.landetro.toy.candy.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.landetro.toy.candy.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.landetro.toy.candy.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.landetro.toy.candy.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                
                // The blank line above has no effect; pi is set by this call to the first piggy
                // item.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.landetro.toy.candy.cookie.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.landetro.toy.candy.cookie.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.landetro.toy.candy.cookie.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.landetro.toy.candy.cookie.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // RemoveAds at id 24 is registered after this flag, so the flag stays on id 22.
                pi.isSubscription = true;

                // RemoveAds is the only item registered after the subscription in this branch.
                pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "com.landetro.toy.candy.cookie.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JewelTemple)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.fennodor.free.jewel.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // JewelTemple registers twenty-two items: ids 0 to 15, 19 to 22, 23 and 24, with
                // no adjustKey.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.fennodor.free.jewel.candy.cookie.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.fennodor.free.jewel.candy.cookie.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.fennodor.free.jewel.candy.cookie.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.fennodor.free.jewel.candy.cookie.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.fennodor.free.jewel.candy.cookie.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.fennodor.free.jewel.candy.cookie.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7 to 15 without setters.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.fennodor.free.jewel.candy.cookie.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.fennodor.free.jewel.candy.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.fennodor.free.jewel.candy.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.fennodor.free.jewel.candy.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.fennodor.free.jewel.candy.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.fennodor.free.jewel.candy.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.fennodor.free.jewel.candy.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.fennodor.free.jewel.candy.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.fennodor.free.jewel.candy.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21 precede the subscription.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.fennodor.free.jewel.candy.cookie.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.fennodor.free.jewel.candy.cookie.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.fennodor.free.jewel.candy.cookie.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.fennodor.free.jewel.candy.cookie.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // Ids 23 and 24 follow this flag, so it stays on id 22.
                pi.isSubscription = true;

                // Store_Pack_1 at id 23 is registered before RemoveAds at 24 here.
                pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.fennodor.free.jewel.candy.cookie.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "com.fennodor.free.jewel.candy.cookie.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush)
            {
                // For JellyJelly-style skins the language picks the block: Language.Chinese takes
                // the first block and every other CurLanguage value takes the else block, and each
                // block registers its own full list.
                if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
                {
                    //starterpack
                    pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.jellycrush.aha.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // The Chinese block registers twenty-one items: ids 0 to 15, 19 to 22 and 23.
                    pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.jellycrush.aha.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.jellycrush.aha.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.jellycrush.aha.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                    // Hearts on ids 3 to 6.
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.jellycrush.aha.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.jellycrush.aha.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.jellycrush.aha.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    // Packs 7 to 15 with no setters.
                    pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.jellycrush.aha.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.jellycrush.aha.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.jellycrush.aha.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.jellycrush.aha.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.jellycrush.aha.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.jellycrush.aha.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.jellycrush.aha.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.jellycrush.aha.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.jellycrush.aha.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // Piggy ids 19 to 21 at the usual prices.
                    pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.jellycrush.aha.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.jellycrush.aha.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.jellycrush.aha.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.jellycrush.aha.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    // Store_Pack_1 at id 23 comes after this flag, keeping it on id 22.
                    pi.isSubscription = true;

                    // Store_Pack_1 is the last item of the Chinese block.
                    pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.jellycrush.aha.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                }
                else
                {
                    //starterpack
                    pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.jellycrush.aha.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // The else block also registers twenty-one items, ids 0 to 15, 19 to 22 and
                    // 23.
                    pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.jellycrush.aha.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.jellycrush.aha.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.jellycrush.aha.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                    // Hearts on ids 3 to 6.
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.jellycrush.aha.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.jellycrush.aha.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.jellycrush.aha.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    // Packs 7 to 15.
                    pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.jellycrush.aha.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.jellycrush.aha.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.jellycrush.aha.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.jellycrush.aha.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.jellycrush.aha.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.jellycrush.aha.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.jellycrush.aha.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.jellycrush.aha.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.jellycrush.aha.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // Piggy ids 19 to 21.
                    pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.jellycrush.aha.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.jellycrush.aha.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.jellycrush.aha.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.jellycrush.aha.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    // The flag goes on id 22; id 23 is added after it.
                    pi.isSubscription = true;

                    // Store_Pack_1 at id 23 closes the else block.
                    pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.jellycrush.aha.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                }
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "600172.com.gummy.candy.android.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // JewelWitch on GooglePlay registers twenty-two items: ids 0 to 15, 19 to 22, then
                // 24 and 23, in that order.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "600172.com.gummy.candy.android.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "600172.com.gummy.candy.android.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "600172.com.gummy.candy.android.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "600172.com.gummy.candy.android.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "600172.com.gummy.candy.android.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "600172.com.gummy.candy.android.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7 to 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "600172.com.gummy.candy.android.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "600172.com.gummy.candy.android.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "600172.com.gummy.candy.android.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "600172.com.gummy.candy.android.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "600172.com.gummy.candy.android.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "600172.com.gummy.candy.android.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "600172.com.gummy.candy.android.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "600172.com.gummy.candy.android.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "600172.com.gummy.candy.android.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "600172.com.gummy.candy.android.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "600172.com.gummy.candy.android.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "600172.com.gummy.candy.android.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "600172.com.gummy.candy.android.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // Ids 24 and 23 are added after this flag, so it stays on id 22.
                pi.isSubscription = true;

                // RemoveAds at id 24 is registered before Store_Pack_1 at id 23; since each id is
                // passed explicitly, the order of these two lines does not change their ids.
                pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "600172.com.gummy.candy.android.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);
                // Store_Pack_1 is the last JewelWitch item on GooglePlay.
                pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "600172.com.gummy.candy.android.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.PirateCrush)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.jewel.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // PirateCrush on GooglePlay registers twenty-three items, ids 0 to 16 and 19 to
                // 24, the same id set as JewelCrush, with no adjustKey.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.jewel.candy.cookie.coins_100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.jewel.candy.cookie.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.jewel.candy.cookie.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.jewel.candy.cookie.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.jewel.candy.cookie.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.jewel.candy.cookie.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7 to 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.jewel.candy.cookie.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.landetro.jewel.candy.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.landetro.jewel.candy.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.landetro.jewel.candy.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.landetro.jewel.candy.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.landetro.jewel.candy.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.landetro.jewel.candy.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.landetro.jewel.candy.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.landetro.jewel.candy.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);

                // Piggy ids 19 to 21 after a blank line that changes nothing.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.landetro.jewel.candy.cookie.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.landetro.jewel.candy.cookie.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.landetro.jewel.candy.cookie.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.landetro.jewel.candy.cookie.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // This flag sits between id 22 and the three extra items, so it lands on id 22
                // only.
                pi.isSubscription = true;
                // Step_Pack_2 at id 16 is registered after the subscription, out of numeric order.
                pi = PaymentManager.GetInstance().AddPaymentItem(16, "Step_Pack_2", "com.landetro.jewel.candy.cookie.pack12", "$1.99", 1.99f, 0, PaymentManager.PurchaseMethod.None);
                // Store_Pack_1 at id 23.
                pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.landetro.jewel.candy.cookie.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                // RemoveAds at id 24 is the last PirateCrush item on GooglePlay.
                pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "com.landetro.jewel.candy.cookie.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);

            }
        }
        else if (GameEnviroment.Instance.ChannelName == "IOS")
        {
            // As on GooglePlay, Unity_IAP is set before the skin test, so an IOS build whose skin
            // has no branch below ends with Unity_IAP and no items. IOS covers Cooky, JellyJam,
            // DessertCrush, JewelCrush, FarmCrush, ToyCrush, BillingCrush, JewelWitch, JellyCrush
            // and PirateCrush.
            PaymentManager.GetInstance().PayingMethod = PaymentManager.PurchaseMethod.Unity_IAP;
            // None of the IOS branches set an adjustKey; only the GooglePlay branches do.
            if (GameEnviroment.Instance.CurSkin == SkinName.Cooky)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Cooky on IOS uses display names without the numeric suffix seen on GooglePlay,
                // for example Super_Valuable instead of Super_Valuable_1, while the ids stay the
                // same.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cookie.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.cookie.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.cookie.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6, all registered before the OpenGift test.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.cookie.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.cookie.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.cookie.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // OpenGift decides whether eight packs are registered: ids 7, 8 and 10 to 15. With
                // OpenGift false the Cooky list on IOS holds twelve items, ids 0 to 6, 9 and 19 to
                // 22; with it true, twenty.
                if (GameEnviroment.Instance.OpenGift)
                {
                    // Id 9 is not in this group; it is registered below, outside the OpenGift
                    // test.
                    pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable", "com.landetro.cookie.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack", "com.landetro.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack", "com.landetro.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(11, "Mega_Valuable", "com.landetro.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(12, "Mega_Need", "com.landetro.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(13, "Mega_Fans", "com.landetro.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(14, "Mega_Luxury", "com.landetro.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack", "com.landetro.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                }

                // Heart_Pack at id 9 is registered whatever OpenGift holds, so it is the only pack
                // from 7 to 15 that every Cooky IOS build has.
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack", "com.landetro.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);

                // Piggy ids 19 to 21 are registered in both OpenGift cases.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.landetro.cookie.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.landetro.cookie.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.landetro.cookie.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.landetro.cookie.vip1", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The flag lands on id 22, the last Cooky item on IOS.
                pi.isSubscription = true;
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "600113.jelly.jam.fruit.match.cookie.starterpack.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // JellyJam on IOS registers twenty items, ids 0 to 15 and 19 to 22, with product
                // strings that differ from the GooglePlay and Amazon JellyJam lists.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "600113.jelly.jam.fruit.match.cookie.coins100.099", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "600113.jelly.jam.fruit.match.cookie.coins700.499", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "600113.jelly.jam.fruit.match.cookie.coins1450.999", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "600113.jelly.jam.fruit.match.cookie.coins3000.1999", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "600113.jelly.jam.fruit.match.cookie.coins6200.3999", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "600113.jelly.jam.fruit.match.cookie.coins18000.9999", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                //limited
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "600113.jelly.jam.fruit.match.cookie.pack3.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Packs 7 to 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "600113.jelly.jam.fruit.match.cookie.pack4.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "600113.jelly.jam.fruit.match.cookie.pack5.999", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "600113.jelly.jam.fruit.match.cookie.pack6.2999", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "600113.jelly.jam.fruit.match.cookie.pack7.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "600113.jelly.jam.fruit.match.cookie.pack8.1499", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "600113.jelly.jam.fruit.match.cookie.pack9.2999", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "600113.jelly.jam.fruit.match.cookie.pack10.4999", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "600113.jelly.jam.fruit.match.cookie.pack11.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "600113.jelly.jam.fruit.match.cookie.piggy1.599", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "600113.jelly.jam.fruit.match.cookie.piggy2.1499", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "600113.jelly.jam.fruit.match.cookie.piggy3.4999", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "600113.jelly.jam.fruit.match.cookie.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The flag goes on id 22, the last item here.
                pi.isSubscription = true;
            }

            else if(GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
            {
                // DessertCrush on IOS registers twenty items, ids 0 to 15 and 19 to 22, all with
                // dollar price texts, unlike its GooglePlay list.
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "net.landetro.cookie.crush.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "net.landetro.cookie.crush.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "net.landetro.cookie.crush.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "net.landetro.cookie.crush.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "net.landetro.cookie.crush.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "net.landetro.cookie.crush.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "net.landetro.cookie.crush.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7, 8 and 10 to 15 come first; id 9 is added after id 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable", "net.landetro.cookie.crush.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack", "net.landetro.cookie.crush.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack", "net.landetro.cookie.crush.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Mega_Valuable", "net.landetro.cookie.crush.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Mega_Need", "net.landetro.cookie.crush.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Mega_Fans", "net.landetro.cookie.crush.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Mega_Luxury", "net.landetro.cookie.crush.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack", "net.landetro.cookie.crush.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Heart_Pack at id 9 is registered after id 15, matching the Cooky IOS order
                // without an OpenGift test.
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack", "net.landetro.cookie.crush.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "net.landetro.cookie.crush.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "net.landetro.cookie.crush.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "net.landetro.cookie.crush.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "net.landetro.cookie.crush.vip", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JewelCrush)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "net.landetro.jewel.crush.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // JewelCrush on IOS registers twenty-two items: ids 0 to 15, 19 to 22, 16 and 23.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "net.landetro.jewel.crush.candy.cookie.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "net.landetro.jewel.crush.candy.cookie.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "net.landetro.jewel.crush.candy.cookie.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "net.landetro.jewel.crush.candy.cookie.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "net.landetro.jewel.crush.candy.cookie.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "net.landetro.jewel.crush.candy.cookie.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7, 8 and 10 to 15, then id 9 after them.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable", "net.landetro.jewel.crush.candy.cookie.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack", "net.landetro.jewel.crush.candy.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack", "net.landetro.jewel.crush.candy.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Mega_Valuable", "net.landetro.jewel.crush.candy.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Mega_Need", "net.landetro.jewel.crush.candy.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Mega_Fans", "net.landetro.jewel.crush.candy.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Mega_Luxury", "net.landetro.jewel.crush.candy.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack", "net.landetro.jewel.crush.candy.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Heart_Pack at id 9 comes after id 15 here too.
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack", "net.landetro.jewel.crush.candy.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "net.landetro.jewel.crush.candy.cookie.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "net.landetro.jewel.crush.candy.cookie.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "net.landetro.jewel.crush.candy.cookie.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "net.landetro.jewel.crush.candy.cookie.vip", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);

                // Step_Pack_2 at id 16 is added after the subscription.
                pi = PaymentManager.GetInstance().AddPaymentItem(16, "Step_Pack_2", "com.landetro.jewel.candy.cookie.pack12", "$1.99", 1.99f, 0, PaymentManager.PurchaseMethod.None);
                // Store_Pack_1 at id 23 is the last item of this branch.
                pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.landetro.jewel.candy.cookie.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
            {
                // FarmCrush on IOS registers nineteen items, ids 0 to 15 and 19 to 21, with no
                // subscription.
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.farm.crush.candy.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.farm.crush.candy.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.farm.crush.candy.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.farm.crush.candy.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.farm.crush.candy.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.farm.crush.candy.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.farm.crush.candy.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7, 8 and 10 to 15 first.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable", "com.landetro.farm.crush.candy.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack", "com.landetro.farm.crush.candy.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack", "com.landetro.farm.crush.candy.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Mega_Valuable", "com.landetro.farm.crush.candy.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Mega_Need", "com.landetro.farm.crush.candy.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Mega_Fans", "com.landetro.farm.crush.candy.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Mega_Luxury", "com.landetro.farm.crush.candy.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack", "com.landetro.farm.crush.candy.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Heart_Pack at id 9 after id 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack", "com.landetro.farm.crush.candy.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21 close the branch.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.landetro.farm.crush.candy.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.landetro.farm.crush.candy.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.landetro.farm.crush.candy.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
            {
                // For ToyCrush on IOS the language decides between two lists with different third
                // arguments: Language.Chinese takes the first, every other language the second.
                if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
                {
                    //starterpack
                    pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.toycrush.zhcn.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // The Chinese block registers twenty items: ids 0 to 15, 19 to 21 and 24, with
                    // no subscription.
                    pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.toycrush.zhcn.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.toycrush.zhcn.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.toycrush.zhcn.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                    // Hearts on ids 3 to 6.
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.toycrush.zhcn.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.toycrush.zhcn.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.toycrush.zhcn.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    // Packs 7 to 15.
                    pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.toycrush.zhcn.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.toycrush.zhcn.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.toycrush.zhcn.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.toycrush.zhcn.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.toycrush.zhcn.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.toycrush.zhcn.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.toycrush.zhcn.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.toycrush.zhcn.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.toycrush.zhcn.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);

                    // Piggy ids 19 to 21.
                    pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.toycrush.zhcn.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.toycrush.zhcn.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.toycrush.zhcn.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);

                    // RemoveAds at id 24 closes the Chinese block.
                    pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "com.toycrush.zhcn.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);

                }
                else
                {
                    //starterpack
                    pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "me.quavelor.toytooncrushsoga.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // The else block registers the same twenty ids as the Chinese one.
                    pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "me.quavelor.toytooncrushsoga.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "me.quavelor.toytooncrushsoga.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "me.quavelor.toytooncrushsoga.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                    // Hearts on ids 3 to 6.
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "me.quavelor.toytooncrushsoga.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "me.quavelor.toytooncrushsoga.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "me.quavelor.toytooncrushsoga.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    // Packs 7 to 15.
                    pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "me.quavelor.toytooncrushsoga.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "me.quavelor.toytooncrushsoga.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "me.quavelor.toytooncrushsoga.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "me.quavelor.toytooncrushsoga.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "me.quavelor.toytooncrushsoga.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "me.quavelor.toytooncrushsoga.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "me.quavelor.toytooncrushsoga.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "me.quavelor.toytooncrushsoga.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "me.quavelor.toytooncrushsoga.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);

                    // Piggy ids 19 to 21.
                    pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "me.quavelor.toytooncrushsoga.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "me.quavelor.toytooncrushsoga.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "me.quavelor.toytooncrushsoga.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);

                    // RemoveAds at id 24 closes the else block.
                    pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "me.quavelor.toytooncrushsoga.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);
                }
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "bling.crush.match3.free.ios.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // BillingCrush on IOS registers nineteen items, ids 0 to 15 and 19 to 21, with no
                // subscription.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "bling.crush.match3.free.ios.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "bling.crush.match3.free.ios.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "bling.crush.match3.free.ios.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "bling.crush.match3.free.ios.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "bling.crush.match3.free.ios.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "bling.crush.match3.free.ios.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7 to 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "bling.crush.match3.free.ios.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "bling.crush.match3.free.ios.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "bling.crush.match3.free.ios.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "bling.crush.match3.free.ios.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "bling.crush.match3.free.ios.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "bling.crush.match3.free.ios.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "bling.crush.match3.free.ios.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "bling.crush.match3.free.ios.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "bling.crush.match3.free.ios.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);

                // Piggy ids 19 to 21 close the branch.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "bling.crush.match3.free.ios.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "bling.crush.match3.free.ios.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "bling.crush.match3.free.ios.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "600173.com.gummy.candy.ios.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // JewelWitch on IOS registers twenty-two items: ids 0 to 15, 19 to 22, then 24 and
                // 23.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "600173.com.gummy.candy.ios.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "600173.com.gummy.candy.ios.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "600173.com.gummy.candy.ios.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "600173.com.gummy.candy.ios.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "600173.com.gummy.candy.ios.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "600173.com.gummy.candy.ios.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7 to 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "600173.com.gummy.candy.ios.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "600173.com.gummy.candy.ios.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "600173.com.gummy.candy.ios.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "600173.com.gummy.candy.ios.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "600173.com.gummy.candy.ios.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "600173.com.gummy.candy.ios.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "600173.com.gummy.candy.ios.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "600173.com.gummy.candy.ios.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "600173.com.gummy.candy.ios.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "600173.com.gummy.candy.ios.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "600173.com.gummy.candy.ios.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "600173.com.gummy.candy.ios.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "600173.com.gummy.candy.ios.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // Ids 24 and 23 follow, so the flag stays on id 22.
                pi.isSubscription = true;

                // RemoveAds at id 24, before Store_Pack_1 at id 23.
                pi = PaymentManager.GetInstance().AddPaymentItem(24, "RemoveAds", "600173.com.gummy.candy.ios.removeads", "$3.99", 3.99f, 0, PaymentManager.PurchaseMethod.None);
                // Store_Pack_1 is the last item here.
                pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "600173.com.gummy.candy.ios.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush)
            {
                // For JellyCrush on IOS, Language.Chinese takes the first block and any other
                // language the else block.
                if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
                {
                    //starterpack
                    pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.jellycrush.aha.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // The Chinese block registers twenty-one items: ids 0 to 15, 19 to 22 and 23.
                    pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.jellycrush.aha.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.jellycrush.aha.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.jellycrush.aha.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                    // Hearts on ids 3 to 6.
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.jellycrush.aha.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.jellycrush.aha.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.jellycrush.aha.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    // Packs 7 to 15.
                    pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.jellycrush.aha.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.jellycrush.aha.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.jellycrush.aha.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.jellycrush.aha.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.jellycrush.aha.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.jellycrush.aha.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.jellycrush.aha.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.jellycrush.aha.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.jellycrush.aha.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // Piggy ids 19 to 21.
                    pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.jellycrush.aha.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.jellycrush.aha.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.jellycrush.aha.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.jellycrush.aha.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    // Id 23 is added after this flag, which stays on id 22.
                    pi.isSubscription = true;

                    // Store_Pack_1 at id 23 closes the Chinese block.
                    pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.jellycrush.aha.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                }
                else
                {
                    //starterpack
                    pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.jellycrush.aha.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // The else block registers the same twenty-one ids.
                    pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.jellycrush.aha.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.jellycrush.aha.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.jellycrush.aha.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                    // Hearts on ids 3 to 6.
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.jellycrush.aha.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.jellycrush.aha.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.jellycrush.aha.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                    pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                    // Packs 7 to 15.
                    pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.jellycrush.aha.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.jellycrush.aha.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.jellycrush.aha.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.jellycrush.aha.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.jellycrush.aha.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.jellycrush.aha.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.jellycrush.aha.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.jellycrush.aha.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.jellycrush.aha.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    // Piggy ids 19 to 21.
                    pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "com.jellycrush.aha.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "com.jellycrush.aha.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "com.jellycrush.aha.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "com.jellycrush.aha.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    // The flag goes on id 22; id 23 follows.
                    pi.isSubscription = true;

                    // Store_Pack_1 closes the else block.
                    pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.jellycrush.aha.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);
                }
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.PirateCrush)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "net.landetro.jewel.crush.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // PirateCrush on IOS registers twenty-two items: ids 0 to 15, 19 to 22, 16 and 23.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "net.landetro.jewel.crush.candy.cookie.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "net.landetro.jewel.crush.candy.cookie.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "net.landetro.jewel.crush.candy.cookie.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "net.landetro.jewel.crush.candy.cookie.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "net.landetro.jewel.crush.candy.cookie.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "net.landetro.jewel.crush.candy.cookie.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                // Packs 7, 8 and 10 to 15, then id 9.
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable", "net.landetro.jewel.crush.candy.cookie.pack3", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack", "net.landetro.jewel.crush.candy.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack", "net.landetro.jewel.crush.candy.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Mega_Valuable", "net.landetro.jewel.crush.candy.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Mega_Need", "net.landetro.jewel.crush.candy.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Mega_Fans", "net.landetro.jewel.crush.candy.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Mega_Luxury", "net.landetro.jewel.crush.candy.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack", "net.landetro.jewel.crush.candy.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Heart_Pack at id 9 after id 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack", "net.landetro.jewel.crush.candy.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Pay_Piggy1", "net.landetro.jewel.crush.candy.cookie.piggy1", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Pay_Piggy2", "net.landetro.jewel.crush.candy.cookie.piggy2", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Pay_Piggy3", "net.landetro.jewel.crush.candy.cookie.piggy3", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "Subscription", "net.landetro.jewel.crush.candy.cookie.vip", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // Step_Pack_2 at id 16 after the subscription.
                pi = PaymentManager.GetInstance().AddPaymentItem(16, "Step_Pack_2", "com.landetro.jewel.candy.cookie.pack12", "$1.99", 1.99f, 0, PaymentManager.PurchaseMethod.None);
                // Store_Pack_1 at id 23 closes the branch.
                pi = PaymentManager.GetInstance().AddPaymentItem(23, "Store_Pack_1", "com.landetro.jewel.candy.cookie.pack6.99", "$6.99", 6.99f, 0, PaymentManager.PurchaseMethod.None);

            }

        }
        else if (GameEnviroment.Instance.ChannelName == "Amazon")
        {
            // Amazon also sets Unity_IAP before the skin test, and JellyJam is its only skin
            // branch, so any other skin on this channel ends with Unity_IAP set and no items.
            PaymentManager.GetInstance().PayingMethod = PaymentManager.PurchaseMethod.Unity_IAP;
            // Only JellyJam is handled here; every other CurSkin value skips this block.
            if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                //starterpack
                pi = PaymentManager.GetInstance().AddPaymentItem(0, "Starter Package", "600147.jelly.jam.fruit.match.cookie.amazon.starterpack.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // The Amazon list uses spaced, capitalized display names such as "100 Gold Coins"
                // and "Piggy Bank 1" in place of the underscored names elsewhere, with the usual
                // ids, coin amounts and prices.
                pi = PaymentManager.GetInstance().AddPaymentItem(1, "100 Gold Coins", "600147.jelly.jam.fruit.match.cookie.amazon.coins100.099", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(2, "700 Gold Coins", "600147.jelly.jam.fruit.match.cookie.amazon.coins700.499", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(3, "1450 Gold Coins", "600147.jelly.jam.fruit.match.cookie.amazon.coins1450.999", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                // Hearts on ids 3 to 6.
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(4, "3000 Gold Coins", "600147.jelly.jam.fruit.match.cookie.amazon.coins3000.1999", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(5, "6200 Gold Coins", "600147.jelly.jam.fruit.match.cookie.amazon.coins6200.3999", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                pi = PaymentManager.GetInstance().AddPaymentItem(6, "18000 Gold Coins", "600147.jelly.jam.fruit.match.cookie.amazon.coins18000.9999", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                pi.GetDefaultSubItem().AddMaxHeartCount = 6;
                //limited
                pi = PaymentManager.GetInstance().AddPaymentItem(7, "Super Valuable", "600147.jelly.jam.fruit.match.cookie.amazon.pack3.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Packs 7 to 15.
                pi = PaymentManager.GetInstance().AddPaymentItem(8, "Economy Pack", "600147.jelly.jam.fruit.match.cookie.amazon.pack4.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(9, "Heart Pack", "600147.jelly.jam.fruit.match.cookie.amazon.pack5.999", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(10, "Level Pack", "600147.jelly.jam.fruit.match.cookie.amazon.pack6.2999", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(11, "Limited Valuable", "600147.jelly.jam.fruit.match.cookie.amazon.pack7.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(12, "Limited Need", "600147.jelly.jam.fruit.match.cookie.amazon.pack8.1499", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(13, "Limited Fans", "600147.jelly.jam.fruit.match.cookie.amazon.pack9.2999", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(14, "Limited Luxury", "600147.jelly.jam.fruit.match.cookie.amazon.pack10.4999", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(15, "Step Pack", "600147.jelly.jam.fruit.match.cookie.amazon.pack11.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                // Piggy ids 19 to 21.
                pi = PaymentManager.GetInstance().AddPaymentItem(19, "Piggy Bank 1", "600147.jelly.jam.fruit.match.cookie.amazon.piggy1.599", "$5.99", 5.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(20, "Piggy Bank 2", "600147.jelly.jam.fruit.match.cookie.amazon.piggy2.1499", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                pi = PaymentManager.GetInstance().AddPaymentItem(21, "Piggy Bank 3", "600147.jelly.jam.fruit.match.cookie.amazon.piggy3.4999", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                // The subscription is named "VIP Pack" here but keeps id 22.
                pi = PaymentManager.GetInstance().AddPaymentItem(22, "VIP Pack", "600147.jelly.jam.fruit.match.cookie.amazon.vippack.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                // The flag lands on id 22, the last item registered for Amazon.
                pi.isSubscription = true;
            }
        }
    }
}
