/*
 * Holds the fixed prefix that the anti-cheat code puts on its log messages.
 */
namespace CodeStage.AntiCheat.Common
{
    internal class Constants
    {
        #region constants
        internal const string LOG_PREFIX = "[ACTk] ";
        #endregion
    }
}
