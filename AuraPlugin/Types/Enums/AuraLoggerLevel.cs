/*
 * Severity levels for log entries, with a separate level for successes.
 */
namespace AuraPlugin.Types.Enums
{
    public enum AuraLoggerLevel
    {
        Info,
        Warning,
        Error,
        Success
    }
}
