// What hit a block or a grid cell during the current step.
public enum HitType
{
    None,
    Match,
    Bomb,
    LineBomb,
    Rainbow,
    FlyBomb,
    Item,
}
