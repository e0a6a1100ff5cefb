// When a story dialog of a stage is triggered (UIDialog.TriggerDialog).
public enum DialogTriggerPos
{
    StageEnd,
}
