// Kind of a tutorial step's dialog (FtueItem.dialogType, read from the Ftue config); no value is named.
public enum DialogType
{
}
