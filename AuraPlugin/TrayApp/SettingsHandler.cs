/*
 * Keeps the login and service settings in two places: the static Configuration values the running
 * code reads, and the persisted DefaultSettings store that survives restarts. Each method copies
 * between them. LoadSettings moves stored values into Configuration at startup, SaveLoginDetails
 * copies a login request into Configuration and optionally into the store, and ClearLoginDetails
 * blanks the SIP fields in both. Each of these except IsSameUserAlreadyLoggedIn ends by raising
 * onConfigurationChanged, whose SipConfigChangedData argument is a snapshot of Configuration taken
 * at that moment. appSettingReader must be assigned before LoadSettings is called.
 */
using AuraPlugin.Properties;
using AuraPlugin.Shared.Classes;
using AuraPlugin.SocketHandling.IncomingHandlers;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using System;
using System.Windows.Forms;

namespace AuraPlugin
{
    public class SettingsHandler : ISettingsHandler
    {
        /// <summary>
        /// Static, so every SettingsHandler instance reads and writes the same persisted store;
        /// values written here reach storage only when Save() is called.
        /// </summary>
        private static Settings DefaultSettings = Settings.Default;

        public IAppSettingReader appSettingReader { get; set; }

        /// <summary>
        /// Handlers get a snapshot of the SIP fields rather than a live view, so reading it later
        /// still shows the values from when the event fired.
        /// </summary>
        public event EventHandler<SipConfigChangedData> onConfigurationChanged;

        /// <summary>
        /// The sender is always null, and the argument captures Configuration when it is built, so
        /// callers must finish their assignments before calling this.
        /// </summary>
        private void DispatchConfigChanged()
        {
            onConfigurationChanged?.Invoke(null, new SipConfigChangedData());
        }

        /// <summary>
        /// Only the five credential fields are blanked; SipPort and IsSecure keep their old values
        /// in both Configuration and the store.
        /// </summary>
        public void ClearLoginDetails()
        {            
            Configuration.SipUserName = string.Empty;
            Configuration.SipSecretKey = string.Empty;
            Configuration.SipSecretKeyType = LoginCredentialSecretKeyType.None;
            Configuration.SipDomain = string.Empty;
            Configuration.SipServerAddress = string.Empty;

            DefaultSettings.SipUserName = string.Empty;
            DefaultSettings.SipSecretKey = string.Empty;
            DefaultSettings.SipSecretKeyType = LoginCredentialSecretKeyType.None;
            DefaultSettings.SipDomain = string.Empty;
            DefaultSettings.SipServerAddress = string.Empty;

            DefaultSettings.Save();

            DispatchConfigChanged();
        }

        /// <summary>
        /// Port and IsSecure are not compared, so a request that differs only in port or security
        /// still counts as the same user.
        /// </summary>
        public bool IsSameUserAlreadyLoggedIn(LoginRequestData loginRequestData)
        {
            return Configuration.SipUserName == loginRequestData.sipUsername
                   && Configuration.SipSecretKey == loginRequestData.sipSecretKey
                   && Configuration.SipSecretKeyType == loginRequestData.sipSecretKeyType
                   && Configuration.SipDomain == loginRequestData.sipDomain
                   && Configuration.SipServerAddress == loginRequestData.sipProxyAddress;
        }

        /// <summary>
        /// With save set to false, only the in-memory Configuration changes, yet the change event
        /// still fires; the stored values stay as they were.
        /// </summary>
        public void SaveLoginDetails(LoginRequestData loginRequestData, IRuntimeData runtimeData, bool save = true)
        {
            Configuration.SipUserName           = loginRequestData.sipUsername;
            Configuration.SipSecretKey          = loginRequestData.sipSecretKey;
            Configuration.SipSecretKeyType      = loginRequestData.sipSecretKeyType;
            Configuration.SipDomain             = loginRequestData.sipDomain;
            Configuration.SipServerAddress      = loginRequestData.sipProxyAddress;
            Configuration.SipPort               = loginRequestData.sipProxyPort.Value;
            Configuration.IsSecure              = loginRequestData.IsSecure();
            // Product and build details come from the runtime data into Configuration only; none
            // of them is written to the persisted store.
            Configuration.ProductName           = runtimeData.GetKey("productName");
            Configuration.Platform              = runtimeData.GetKey("productPlatform");
            Configuration.VendorName            = runtimeData.GetKey("productVendorName");
            Configuration.ProductVersion        = runtimeData.GetKey("productVersion");
            Configuration.ProductBuildNumber    = runtimeData.GetKey("packageVersion");
            // bool.TryParse accepts only "true" or "false", ignoring case; a missing or other
            // value leaves AvLicenseInfoEnabled unchanged.
            bool isLicenseEnabled;
            if (bool.TryParse(runtimeData.GetKey("avLicenseInfoEnabled"), out isLicenseEnabled))
            {
                Configuration.AvLicenseInfoEnabled = isLicenseEnabled;
            }

            if (save)
            {
                DefaultSettings.SipUserName         = loginRequestData.sipUsername;
                DefaultSettings.SipSecretKey        = loginRequestData.sipSecretKey;
                DefaultSettings.SipSecretKeyType    = loginRequestData.sipSecretKeyType;
                DefaultSettings.SipDomain           = loginRequestData.sipDomain;
                DefaultSettings.SipServerAddress    = loginRequestData.sipProxyAddress;
                DefaultSettings.SipPort             = loginRequestData.sipProxyPort.Value;
                DefaultSettings.IsSecure            = loginRequestData.IsSecure();
                DefaultSettings.Save();
            }

            DispatchConfigChanged();
        }

        /// <summary>
        /// Returns true and raises the change event only when the store holds at least one usable
        /// credential set; otherwise it returns false, with no event and no login fields copied.
        /// </summary>
        public bool LoadSettings()
        {
            // Makes the stored directory relative to the logger directory; if the stored value is
            // already rooted, Path.Combine returns it unchanged.
            Configuration.DataDirectory                 = System.IO.Path.Combine(appSettingReader.GetLoggerDirectory(), Configuration.DataDirectory);
            Configuration.CallLogDirectoryPath          = System.IO.Path.Combine(appSettingReader.GetLoggerDirectory(), Configuration.CallLogDirectoryPath);

            // The instance id is copied even when no credentials are stored and the method returns
            // false.
            Configuration.UserAgentInstanceId           = DefaultSettings.UserAgentInstanceId;

            // A set counts as complete only when all of its fields are non-empty. Example: SIP
            // user "u" with an empty secret but messaging user "m" and password "p" still passes,
            // through the messaging pair.
            if
            (
                (
                    DefaultSettings.SipUserName != string.Empty 
                    && DefaultSettings.SipSecretKey != string.Empty
                    && DefaultSettings.SipSecretKeyType != LoginCredentialSecretKeyType.None
                ) 
                ||
                (
                    DefaultSettings.MessagingServiceUserName != string.Empty
                    && DefaultSettings.MessagingServicePassword != string.Empty
                ) 
                ||
                (
                    DefaultSettings.ACSUserName != string.Empty
                    && DefaultSettings.ACSPassword != string.Empty
                )
             )
            {
                // When any one set is complete, all three groups are copied, so empty SIP fields
                // can overwrite Configuration when only the messaging or ACS set matched.
                Configuration.SipUserName                            = DefaultSettings.SipUserName;
                Configuration.SipSecretKey                           = DefaultSettings.SipSecretKey;
                Configuration.SipSecretKeyType                       = DefaultSettings.SipSecretKeyType;
                Configuration.SipDomain                              = DefaultSettings.SipDomain;
                Configuration.SipServerAddress                       = DefaultSettings.SipServerAddress;
                Configuration.SipPort                                = DefaultSettings.SipPort;
                Configuration.IsSecure                               = DefaultSettings.IsSecure;     
                Configuration.MessagingServiceServerAddress          = DefaultSettings.MessagingServiceServerAddress;
                Configuration.MessagingServiceServerPort             = DefaultSettings.MessagingServiceServerPort;
                Configuration.MessagingServiceUserName               = DefaultSettings.MessagingServiceUserName;
                Configuration.MessagingServicePassword               = DefaultSettings.MessagingServicePassword;
                Configuration.PollIntervalInMinutes                  = DefaultSettings.PollIntervalInMinutes;
                Configuration.MessagingServiceServerIsSecure         = DefaultSettings.MessagingServiceTLS;
                Configuration.ACSUrl                                 = DefaultSettings.ACSUrl;
                Configuration.ACSPort                                = DefaultSettings.ACSPort;
                Configuration.ACSIsSecure                            = DefaultSettings.ACSIsSecure;
                Configuration.ACSUserName                            = DefaultSettings.ACSUserName;
                Configuration.ACSPassword                            = DefaultSettings.ACSPassword;

                DispatchConfigChanged();

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable snapshot of the SIP part of Configuration, used as the argument of
    /// onConfigurationChanged.
    /// </summary>
    public class SipConfigChangedData
    {
        /// <summary>
        /// Property initializers run when the object is constructed, so each instance holds the
        /// values of that moment and does not follow later changes.
        /// </summary>
        public string SipUserName { get; } = Configuration.SipUserName;
        public string SipSecretKey { get;  } = Configuration.SipSecretKey;
        public LoginCredentialSecretKeyType SipSecretKeyType { get; } = Configuration.SipSecretKeyType;
        public string SipDomain { get; } = Configuration.SipDomain;
        public string SipServerAddress { get; } = Configuration.SipServerAddress;
        public int SipPort { get; } = Configuration.SipPort;
        public bool IsSecure { get; } = Configuration.IsSecure;
    }
}
