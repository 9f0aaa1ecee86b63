/*
 * Holds process-wide settings as mutable static fields for SIP login, the messaging service, the
 * ACS endpoint and client identity, read and assigned directly by other code.
 */
using Avaya.ClientServices.Media;
using AuraPlugin.Types.Enums;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;


namespace AuraPlugin.Shared.Classes
{
    [ExcludeFromCodeCoverage]
    class Configuration
    {

        public static string SipDomain;
        public static string SipServerAddress = string.Empty;
        /// <summary>
        /// The default pairs with IsSecure: 5061 is the standard port for SIP over TLS.
        /// </summary>
        public static int SipPort = 5061;
        public static string SipUserName;
        public static string SipSecretKey;
        public static bool IsSecure = true;
        public static LoginCredentialSecretKeyType SipSecretKeyType;
        public static bool IsLoginSuccess = false;

        public static string DataDirectory = "DataDirectory";
        public static string CallLogDirectoryPath = "CallLogFolder";

        /// <summary>
        /// Evaluated by the static initializer when the class is first used, so SDKManager must be
        /// usable at that point.
        /// </summary>
        public static string AvayaClientVersion = SDKManager.GetAvayaClientVersion();
        public static string BuildNumber = "001";

        /// <summary>
        /// A single shared list that starts empty; every reader sees the same instance.
        /// </summary>
        public static List<AudioCodec> AudioCodecs = new List<AudioCodec>();


        public static string MessagingServiceServerAddress = string.Empty;
        /// <summary>
        /// 8443 is the default port for both the messaging service and ACS, each secure by default.
        /// </summary>
        public static int MessagingServiceServerPort = 8443;
        public static string MessagingServiceUserName;
        public static string MessagingServicePassword;
        public static bool MessagingServiceServerIsSecure = true;

        public static uint PollIntervalInMinutes = 0;


        public static string ACSUrl = string.Empty;
        public static int ACSPort = 8443;
        public static bool ACSIsSecure = true;

        public static string ACSUserName = string.Empty;
        public static string ACSPassword = string.Empty;


        public static string UserAgentInstanceId = string.Empty;

        public static string ProductName = "AvayaCloudAuraClient";
        public static string Platform = "Windows";
        public static string VendorName = "TelraRio";
        public static string ProductVersion = null;
        public static string ProductBuildNumber = null;
        public static bool AvLicenseInfoEnabled = true;
    }
}
