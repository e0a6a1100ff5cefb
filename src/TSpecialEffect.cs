// Board-wide effect that GameLogic plays while in EGameState_EffectTime.
public enum TSpecialEffect
{
    ENone,
    EEatAColor,
    EEatAColorNDDir,
    EEatAColorNDBomb,
    EEatAColorNDXBomb,
    EEatAColorNDFlyBomb,
    EAllDirBig,
    EEatAllByFlame,
    EResortEffect,
}
