// Language of the build: GameEnviroment.CurLanguage, an Inspector setting (its name is LanguageStr).
public enum Language
{
    Chinese,
    English,
    Thailand,
}
