// In-game flow state of GameLogic.
public enum TGameFlow
{
    EGameState_Playing,
    EGameState_EffectTime,
    EGameState_FTUE,
    EGameState_ResortAnim,
    EGameState_SugarCrushAnim,
    EGameState_EndEatingSpecial,
    EGameState_EndStepRewarding,
    EGameState_End,
}
