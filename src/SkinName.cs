// The game's skin (brand) that the build is made for: GameEnviroment.CurSkin, an Inspector setting.
// Cooky, the zero value, is the default(SkinName) that LabelColor, GameLogic and GameArea test;
// 1..16 follow the "SkinN" numbers of GameEnviroment's analytics table.
public enum SkinName
{
    Cooky,
    CookeMania,
    CandyWorld,
    CookieBlast,
    FishCrush,
    CookieCrush,
    JewelMania,
    CandyMania,
    FarmCrush,
    JellyCrush,
    JellyJam,
    FruitBlast,
    JewelCrush,
    BillingCrush,
    ToyCrush,
    JewelTemple,
    JewelWitch,
    JewelTemple2,
    DessertCrush,
    PirateCrush,
    SugarCrush,
}
