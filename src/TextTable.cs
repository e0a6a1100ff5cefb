// Created once when the game starts (Match3Application.Init); the game reads its string tables
// through Localization and its config tables through ConfigOperator, so it holds nothing itself.
public class TextTable
{
}
