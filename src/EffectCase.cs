// How a FlyEffectData moves.
public enum EffectCase
{
    Straight,
    Attractor,
    AttractorReverse,
    TweenerFly,
    TweenerAttach,
}
