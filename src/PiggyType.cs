// Piggy bank tier, saved as "KEY_PIGGY_TYPE" (0, never saved, is Null). Free..Level3 are the tiers of
// CapsConfig.PiggyConfigMap; PiggyManager tests paid tiers as the range between Free and Max.
public enum PiggyType
{
    Null,
    Free,
    Level1,
    Level2,
    Level3,
    Max,
    Finish,
}
