// Palette entry that a LabelColor applies to its label (an Inspector setting).
public enum ColorEnum
{
    BaseColor,
    BoardText,
    BoardText2,
    MainBtn,
}
