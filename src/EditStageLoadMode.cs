// Which level set StageData.LoadCurrentStage reads (GlobalVars.StageMode): the normal one or the B test set.
public enum EditStageLoadMode
{
    Normal,
    TestB,
}
