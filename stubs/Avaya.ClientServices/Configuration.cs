// Stand-in for the Avaya Client SDK and the Aura servers behind it: client and user configuration,
// connection policy and the credential exchange with the SIP server.
using System.Linq;

namespace Avaya.ClientServices
{
    public class ClientConfiguration
    {
        public ClientConfiguration(string dataDirectory)
        {
            DataDirectory = dataDirectory;
        }

        public string DataDirectory { get; }
        public bool AvLicenseInfoEnabled { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string Platform { get; set; }
        public string VendorName { get; set; }
        public string BuildNumber { get; set; }
        public string UserAgentInstanceId { get; set; }
        public SecurityPolicyConfiguration SecurityPolicyConfiguration { get; set; }
        public MediaConfiguration MediaConfiguration { get; set; }
    }

    public class SecurityPolicyConfiguration
    {
        public bool ContinueOnTlsServerIdentityFailure { get; set; }
        public SecurityPolicy RevocationCheckPolicy { get; set; }
    }

    public class MediaConfiguration
    {
        public VoIPConfigurationAudio VoIPAudioConfig { get; set; }
        public VoIPConfigurationVideo VoIPVideoConfig { get; set; }
    }

    public class VoIPConfigurationAudio
    {
    }

    public class VoIPConfigurationVideo
    {
    }

    public class UserConfiguration
    {
        public SipUserConfiguration SipUserConfiguration { get; set; } = new SipUserConfiguration();
        public PpmConfiguration PpmConfiguration { get; set; } = new PpmConfiguration();
        public AmmConfiguration AmmConfiguration { get; set; } = new AmmConfiguration();
        public PresenceConfiguration PresenceConfiguration { get; set; } = new PresenceConfiguration();
        public IPOfficeConfiguration IPOfficeConfiguration { get; set; } = new IPOfficeConfiguration();
    }

    public class SipUserConfiguration
    {
        public bool Enabled { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public ICredentialProvider CredentialProvider { get; set; }
        public ConnectionPolicy ConnectionPolicy { get; set; }
    }

    public class PpmConfiguration
    {
        public bool Enabled { get; set; }
        public bool CallJournalingEnabled { get; set; }
        public bool ContactsEnabled { get; set; }
        public ICredentialProvider CredentialProvider { get; set; }
    }

    public class AmmConfiguration
    {
        public bool Enabled { get; set; }
        public ICredentialProvider CredentialProvider { get; set; }
        public ServerInfo ServerInfo { get; set; }
        public uint PollIntervalInMinutes { get; set; }
    }

    public class PresenceConfiguration
    {
        public bool Enabled { get; set; }
    }

    public class IPOfficeConfiguration
    {
        public bool Enabled { get; set; }
        public bool ContactsEnabled { get; set; }
        public bool PresenceEnabled { get; set; }
        public ICredentialProvider CredentialProvider { get; set; }
    }

    public class ServerInfo
    {
        public ServerInfo(string hostName, int port, bool isSecure)
        {
            HostName = hostName;
            Port = port;
            IsSecure = isSecure;
        }

        internal string HostName { get; }
        internal int Port { get; }
        internal bool IsSecure { get; }
    }

    public class ConnectionPolicy
    {
        public ConnectionPolicy(SignalingServerGroup signalingServerGroup)
        {
            SignalingServerGroup = signalingServerGroup;
        }

        internal SignalingServerGroup SignalingServerGroup { get; }

        /// <summary>The servers to register with, in order (those with a host name).</summary>
        internal SignalingServer[] Servers =>
            SignalingServerGroup?.RegistrationGroups?
                .Where(g => g?.Servers != null)
                .SelectMany(g => g.Servers)
                .Where(s => s != null && !string.IsNullOrWhiteSpace(s.HostName))
                .ToArray() ?? new SignalingServer[0];
    }

    public class SignalingServerGroup
    {
        public SignalingServerGroup(RegistrationGroup[] registrationGroups)
        {
            RegistrationGroups = registrationGroups;
        }

        internal RegistrationGroup[] RegistrationGroups { get; }
    }

    public class RegistrationGroup
    {
        public RegistrationGroup(SignalingServer[] servers)
        {
            Servers = servers;
        }

        internal SignalingServer[] Servers { get; }
    }

    public class SignalingServer
    {
        public SignalingServer(TransportType transport, string hostName, int port, FailbackPolicy failbackPolicy)
        {
            Transport = transport;
            HostName = hostName;
            Port = port;
            FailbackPolicy = failbackPolicy;
        }

        public string HostName { get; }
        internal TransportType Transport { get; }
        internal int Port { get; }
        internal FailbackPolicy FailbackPolicy { get; }
    }

    /// <summary>Answers the server's authentication challenges with the user's credential.</summary>
    public interface ICredentialProvider
    {
        void OnAuthenticationChallenge(Challenge challenge, CredentialCallback credentialCallback);
        void OnCredentialAccepted(Challenge challenge);
        void OnAuthenticationChallengeCancelled(Challenge challenge);
        bool SupportsPreEmptiveChallenge();
    }

    /// <summary>Hands the credential for a challenge back to the server; null gives up.</summary>
    public delegate void CredentialCallback(UserCredential credential);

    public class Challenge
    {
        internal Challenge(int failureCount)
        {
            FailureCount = failureCount;
        }

        /// <summary>How many credentials the server has already rejected for this challenge.</summary>
        public int FailureCount { get; }
    }

    public class UserCredential
    {
        public UserCredential(string userName, string password, string domain, string ha1)
        {
            UserName = userName;
            Password = password;
            Domain = domain;
            HA1 = ha1;
        }

        internal string UserName { get; }
        internal string Password { get; }
        internal string Domain { get; }
        internal string HA1 { get; }
    }
}
