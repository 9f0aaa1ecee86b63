/*
 * Per-user settings persisted by ApplicationSettingsBase. Each property reads and writes the base
 * indexer under its own name, and nameof keeps that key equal to the property name through
 * renames. The cast in each getter must match the property type. DefaultSettingValue strings are
 * converted to that type when no stored value exists, and set values reach the user's store only
 * when Save is called.
 */
using AuraPlugin.Types.Enums;
using System.Configuration;

namespace AuraPlugin.Properties
{
    /// <summary>
    /// User settings kept between starts: the saved login details and the messaging (AMM) and ACS servers.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance so its members lock around access from several
        /// threads, and every caller shares this Default.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every text setting here defaults to an empty string, so an unsaved value reads as ""
        /// rather than null.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string SipUserName { get => (string)this[nameof(SipUserName)]; set => this[nameof(SipUserName)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SipSecretKey { get => (string)this[nameof(SipSecretKey)]; set => this[nameof(SipSecretKey)] = value; }

        /// <summary>
        /// The default "None" is converted by name to the enum, so it must stay a member name of
        /// LoginCredentialSecretKeyType.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("None")]
        public LoginCredentialSecretKeyType SipSecretKeyType { get => (LoginCredentialSecretKeyType)this[nameof(SipSecretKeyType)]; set => this[nameof(SipSecretKeyType)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SipDomain { get => (string)this[nameof(SipDomain)]; set => this[nameof(SipDomain)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SipServerAddress { get => (string)this[nameof(SipServerAddress)]; set => this[nameof(SipServerAddress)] = value; }

        [UserScopedSetting, DefaultSettingValue("5061")]
        public int SipPort { get => (int)this[nameof(SipPort)]; set => this[nameof(SipPort)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsSecure { get => (bool)this[nameof(IsSecure)]; set => this[nameof(IsSecure)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MessagingServiceServerAddress { get => (string)this[nameof(MessagingServiceServerAddress)]; set => this[nameof(MessagingServiceServerAddress)] = value; }

        [UserScopedSetting, DefaultSettingValue("8443")]
        public int MessagingServiceServerPort { get => (int)this[nameof(MessagingServiceServerPort)]; set => this[nameof(MessagingServiceServerPort)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MessagingServiceUserName { get => (string)this[nameof(MessagingServiceUserName)]; set => this[nameof(MessagingServiceUserName)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MessagingServicePassword { get => (string)this[nameof(MessagingServicePassword)]; set => this[nameof(MessagingServicePassword)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool MessagingServiceTLS { get => (bool)this[nameof(MessagingServiceTLS)]; set => this[nameof(MessagingServiceTLS)] = value; }

        /// <summary>
        /// A uint cannot hold a negative interval; the default is 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public uint PollIntervalInMinutes { get => (uint)this[nameof(PollIntervalInMinutes)]; set => this[nameof(PollIntervalInMinutes)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ACSUrl { get => (string)this[nameof(ACSUrl)]; set => this[nameof(ACSUrl)] = value; }

        [UserScopedSetting, DefaultSettingValue("8443")]
        public int ACSPort { get => (int)this[nameof(ACSPort)]; set => this[nameof(ACSPort)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ACSIsSecure { get => (bool)this[nameof(ACSIsSecure)]; set => this[nameof(ACSIsSecure)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ACSUserName { get => (string)this[nameof(ACSUserName)]; set => this[nameof(ACSUserName)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ACSPassword { get => (string)this[nameof(ACSPassword)]; set => this[nameof(ACSPassword)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string UserAgentInstanceId { get => (string)this[nameof(UserAgentInstanceId)]; set => this[nameof(UserAgentInstanceId)] = value; }
    }
}
