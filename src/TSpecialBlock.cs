// Kind of a block beyond its colour. Level files store these numbers (StageData.SpecialBlock, ExtendBirths);
// EatLineDir0/1 are 2 and 3 ("Dir" + (special - 2) + "Effect"), Flame is 19.
public enum TSpecialBlock
{
    Normal = 0,
    None = Normal,
    Rainbow = 1,
    EatLineDir0 = 2,
    EatLineDir1 = 3,
    Bomb = 4,
    XBomb = 5,
    Nut = 6,
    WenXiang = 7,
    TimeBomb = 8,
    Virus = 9,
    Bee = 10,
    RandomBox = 11,
    Syrup = 12,
    SuperVirus = 13,
    FissionVirus = 14,
    RandomItemBox = 15,
    FlyBomb = 16,
    ColorBubble = 17,
    Key = 18,
    Flame = 19,
}
