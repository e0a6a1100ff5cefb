// Which pooled sprite (and camera) FlyEffectManager uses for a fly or tween effect.
public enum EffectSprite
{
    GameElemSprite,
    GameElemSprite1,
    UISIngleSprite,
    UISingleSpriteOnUI,
    UIBoardSpriteOnUI,
    UIRiddleSprite,
    UIActivitySpriteOnUI,
    Particle,
}
