/*
 * Mute state, where Unknown is the default zero value.
 */
namespace AuraPlugin.Types.Enums
{
    public enum MuteStatus
    {
        Unknown,
        Muted,
        Unmuted
    }
}
