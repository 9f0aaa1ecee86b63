using System.ComponentModel;

namespace AuraPlugin.Types.Enums
{
    /// <summary>
    /// Login states, where each Description attribute holds an upper-snake-case text form that can
    /// be read by reflection when a string name is needed.
    /// </summary>
    public enum LoginStatus
    {
        [Description("NOT_LOGGED_IN")]
        NotLoggedIn,
        [Description("LOGGING_IN")]
        LoggingIn,
        [Description("LOGGED_IN")]
        LoggedIn,
        [Description("CONNECT_FAILED")]
        ConnectFailed,
        [Description("RETRYING")]
        Retrying,
        [Description("LOGIN_FAILED")]
        LoginFailed,
    }
}
