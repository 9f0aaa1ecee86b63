// Stand-in for the Avaya Client SDK and the Aura servers behind it: the client, its user, the user's
// registration with the SIP server and the voice messaging service.
using System;
using System.Linq;
using System.Windows.Threading;
using Avaya.ClientServices.Media;

namespace Avaya.ClientServices
{
    /// <summary>
    /// Simulates a client that holds at most one user that has not been stopped, a user that
    /// registers with a SIP server through a credential challenge, and a voice messaging service
    /// fed by server data loaded from the client's data directory. CreateUser and Start report back
    /// through Notifier, and Start defers Register with Notifier.Later; each registration attempt
    /// carries a generation number that Stop and a later Start bump, so Answer, Succeed and Fail
    /// drop a stale attempt. Phase and data sit behind the shared Switch.Gate lock, while the
    /// events go onto a Notifier and are raised after the lock is released. A credential is
    /// accepted when its user name matches and it has a password or HA1; if the server data holds a
    /// password for the user, the credential must give that password or the MD5 hex of
    /// user:domain:password, and the third rejected answer ends in AuthenticationFailed.
    /// </summary>
    public class Client
    {
        private readonly ClientConfiguration configuration;
        private User user;
        private bool shutDown;

        /// <summary>Events and callbacks come on the thread that calls into the client, so the dispatcher is not needed.</summary>
        public Client(ClientConfiguration configuration, Dispatcher dispatcher)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            MediaServices = new MediaServicesInstance(() => user);
        }

        /// <summary>"Avaya.ClientServices &lt;version&gt; (stand-in)": the second word is the version.</summary>
        public static string Version { get; } =
            $"{typeof(Client).Assembly.GetName().Name} {typeof(Client).Assembly.GetName().Version} (stand-in)";

        /// <summary>The most detailed level that LogMessage reports.</summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Error;

        public static event EventHandler<LogMessageEventArgs> LogMessage;

        public event EventHandler ShutdownCompleted;

        public MediaServicesInstance MediaServices { get; }

        internal string DataDirectory => configuration.DataDirectory;

        public void CreateUser(UserConfiguration userConfiguration, Action<User, UserCreatedException> completion)
        {
            SipUserConfiguration sip = userConfiguration?.SipUserConfiguration;
            bool valid = sip != null && sip.Enabled && !string.IsNullOrWhiteSpace(sip.UserName);
            User created = valid ? new User(this, userConfiguration) : null;
            UserCreatedException error = null;
            lock (Switch.Gate)
            {
                if (shutDown)
                {
                    error = new UserCreatedException("The client has been shut down.");
                }
                else if (!valid)
                {
                    error = new UserCreatedException("The user configuration has no enabled SIP user with a user name.");
                }
                else if (user != null && !user.IsStopped)
                {
                    error = new UserCreatedException("The client already has a user.");
                }
                else
                {
                    user = created;
                }
            }
            if (error != null)
            {
                created = null;
            }
            Log(error == null ? LogLevel.Info : LogLevel.Error, "[Client]",
                error == null ? $"User {sip.UserName} created." : $"User not created: {error.Message}");
            Notifier.Run(() => completion?.Invoke(created, error));
        }

        /// <summary>Stops the user (it unregisters) and reports the shutdown as complete.</summary>
        public void Shutdown(bool graceful)
        {
            User current;
            lock (Switch.Gate)
            {
                shutDown = true;
                current = user;
            }
            current?.Stop();
            Log(LogLevel.Info, "[Client]", "Shutdown completed.");
            Notifier.Run(() => ShutdownCompleted?.Invoke(this, EventArgs.Empty));
        }

        internal static void Log(LogLevel level, string tag, string message)
        {
            if (level <= LogLevel)
            {
                LogMessage?.Invoke(null, new LogMessageEventArgs(level, tag, message));
            }
        }
    }

    public class User
    {
        private enum Phase
        {
            Created,
            Registering,
            Registered,
            Failed,
            Stopped
        }

        /// <summary>After this many rejected credentials for one challenge the server gives up.</summary>
        private const int MaxChallenges = 3;

        private readonly Client client;
        private readonly UserConfiguration configuration;
        private Phase phase = Phase.Created;
        private int generation;
        private ServerData data;
        private ServerFile serverFile;

        internal User(Client client, UserConfiguration configuration)
        {
            this.client = client;
            this.configuration = configuration;
            data = ServerData.Load(client.DataDirectory);
            CallService = new CallService(this);
            CallLogService = new CallLogService(this);
            ContactService = new ContactService(this);
            CallFeatureService = new CallFeatureService(this);
            VoiceMessagingService = new VoiceMessagingService(this);
            ContactService.Load(data.Contacts);
        }

        public event EventHandler RegistrationInProgress;
        public event EventHandler RegistrationSuccessful;
        public event EventHandler AllRegistrationsSuccessful;
        public event EventHandler<RegistrationFailureEventArgs> RegistrationFailed;
        public event EventHandler<AllRegistrationsFailureEventArgs> AllRegistrationsFailed;
        public event EventHandler UnregistrationSuccessful;
        // Events that callers subscribe to but that this server never has cause to raise (no video, no presence server).
#pragma warning disable CS0067
        public event EventHandler<RegistrationFailureEventArgs> UnregistrationFailed;
#pragma warning restore CS0067

        public CallService CallService { get; }
        public CallLogService CallLogService { get; }
        public ContactService ContactService { get; }
        public CallFeatureService CallFeatureService { get; }
        public VoiceMessagingService VoiceMessagingService { get; }

        /// <summary>Calls need the registration.</summary>
        public ServiceStatus CallServiceStatus => IsRegistered ? ServiceStatus.Enabled() : ServiceStatus.Disabled(ServiceStatus.DisabledReasons.NotRegistered);

        /// <summary>The call log is kept whether or not the user is registered.</summary>
        public ServiceStatus CallLogServiceStatus => ServiceStatus.Enabled();

        /// <summary>Voice messaging needs the registration and a voicemail number from the server.</summary>
        public ServiceStatus VoiceMessagingServiceStatus =>
            VoicemailEnabled ? ServiceStatus.Enabled()
            : ServiceStatus.Disabled(IsRegistered ? ServiceStatus.DisabledReasons.ServiceDisableByAdmin : ServiceStatus.DisabledReasons.NotRegistered);

        internal SipUserConfiguration Sip => configuration.SipUserConfiguration;

        internal UserConfiguration Configuration => configuration;

        internal string UserName => Sip.UserName;

        /// <summary>The user's extension: the SIP user name as a number.</summary>
        internal string Extension => Switch.Normalize(Sip.UserName);

        internal string JournalKey => $"{Sip.UserName}@{Sip.Domain}".ToLowerInvariant();

        internal bool IsRegistered
        {
            get
            {
                lock (Switch.Gate)
                {
                    return phase == Phase.Registered;
                }
            }
        }

        internal bool IsStopped
        {
            get
            {
                lock (Switch.Gate)
                {
                    return phase == Phase.Stopped;
                }
            }
        }

        internal ServerData Data
        {
            get
            {
                lock (Switch.Gate)
                {
                    return data;
                }
            }
        }

        /// <summary>server.json changed: the user takes the new data; the data before, or null when not registered.</summary>
        internal ServerData Swap(ServerData loaded)
        {
            lock (Switch.Gate)
            {
                if (phase != Phase.Registered)
                {
                    return null;
                }
                ServerData before = data;
                data = loaded;
                return before;
            }
        }

        /// <summary>Voice messaging is there while the user is registered and the server has a voicemail number.</summary>
        internal bool VoicemailEnabled => IsRegistered && !string.IsNullOrWhiteSpace(Data.VoicemailNumber);

        /// <summary>The display name the server has for a number: a contact's, else none.</summary>
        internal string FindContactName(string address) => ContactService.FindByNumber(address)?.DisplayName.Value;

        /// <summary>Registers with the SIP server, right after the caller's current event or callback returns.</summary>
        public void Start()
        {
            int current;
            lock (Switch.Gate)
            {
                if (phase == Phase.Registering || phase == Phase.Registered)
                {
                    return;
                }
                phase = Phase.Registering;
                current = ++generation;
            }
            Notifier.Later(() => Register(current));
        }

        /// <summary>Unregisters: calls end, services go away, UnregistrationSuccessful.</summary>
        public void Stop()
        {
            bool wasRegistered;
            bool hadVoicemail;
            lock (Switch.Gate)
            {
                if (phase == Phase.Created || phase == Phase.Stopped)
                {
                    return;
                }
                wasRegistered = phase == Phase.Registered;
                hadVoicemail = VoicemailEnabled;
                phase = Phase.Stopped;
                generation++;
            }
            serverFile?.Dispose();
            CallService.EndAll();
            var notifier = new Notifier();
            if (wasRegistered)
            {
                CallService.CapabilitiesChanged(notifier);
                CallFeatureService.Withdraw(notifier);
                if (hadVoicemail)
                {
                    VoiceMessagingService.Withdraw(notifier);
                }
            }
            notifier.Add(() => UnregistrationSuccessful?.Invoke(this, EventArgs.Empty));
            Client.Log(LogLevel.Info, "[User]", $"{UserName} unregistered.");
            notifier.Raise();
        }

        private bool IsCurrent(int current)
        {
            lock (Switch.Gate)
            {
                return current == generation && phase == Phase.Registering;
            }
        }

        private void Register(int current)
        {
            if (!IsCurrent(current))
            {
                return;
            }
            Notifier.Run(() => RegistrationInProgress?.Invoke(this, EventArgs.Empty));
            ServerData loaded = ServerData.Load(client.DataDirectory);
            lock (Switch.Gate)
            {
                data = loaded;
            }
            ContactService.Load(loaded.Contacts);

            SignalingServer server = Sip.ConnectionPolicy?.Servers.FirstOrDefault();
            if (server == null)
            {
                Fail(current, RegistrationError.NoServer);
                return;
            }
            Challenge(current, server, 0);
        }

        /// <summary>The server challenges the credential provider; it answers through the callback, now or later.</summary>
        private void Challenge(int current, SignalingServer server, int failureCount)
        {
            ICredentialProvider provider = Sip.CredentialProvider;
            if (provider == null)
            {
                Fail(current, RegistrationError.AuthenticationFailed);
                return;
            }
            var challenge = new Challenge(failureCount);
            bool answered = false;
            Notifier.Run(() => provider.OnAuthenticationChallenge(challenge, credential =>
            {
                lock (Switch.Gate)
                {
                    if (answered)
                    {
                        return;
                    }
                    answered = true;
                }
                Answer(current, server, provider, challenge, credential);
            }));
        }

        private void Answer(int current, SignalingServer server, ICredentialProvider provider, Challenge challenge, UserCredential credential)
        {
            if (!IsCurrent(current))
            {
                return;
            }
            if (credential == null)
            {
                Fail(current, RegistrationError.AuthenticationFailed);
            }
            else if (Accepts(credential))
            {
                Notifier.Run(() => provider.OnCredentialAccepted(challenge));
                Succeed(current);
            }
            else if (challenge.FailureCount + 1 >= MaxChallenges)
            {
                Fail(current, RegistrationError.AuthenticationFailed);
            }
            else
            {
                Challenge(current, server, challenge.FailureCount + 1);
            }
        }

        /// <summary>
        /// The server takes a credential for this user that has a password or an HA1 digest; where server.json gives
        /// the user's password, only that password or its digest.
        /// </summary>
        private bool Accepts(UserCredential credential)
        {
            if (!string.Equals(credential.UserName?.Trim(), Sip.UserName.Trim(), StringComparison.OrdinalIgnoreCase)
                || (string.IsNullOrEmpty(credential.Password) && string.IsNullOrEmpty(credential.HA1)))
            {
                return false;
            }
            string password = null;
            lock (Switch.Gate)
            {
                data.Passwords?.TryGetValue(Sip.UserName.Trim(), out password);
            }
            return password == null
                || credential.Password == password
                || string.Equals(credential.HA1, Digest($"{credential.UserName}:{credential.Domain}:{password}"), StringComparison.OrdinalIgnoreCase);
        }

        private static string Digest(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        private void Succeed(int current)
        {
            lock (Switch.Gate)
            {
                if (!IsCurrent(current))
                {
                    return;
                }
                phase = Phase.Registered;
                serverFile = new ServerFile(this, client.DataDirectory, data.Text);
            }
            Client.Log(LogLevel.Info, "[User]", $"{UserName} registered.");
            var notifier = new Notifier();
            notifier.Add(() => RegistrationSuccessful?.Invoke(this, EventArgs.Empty));
            notifier.Add(() => AllRegistrationsSuccessful?.Invoke(this, EventArgs.Empty));
            CallService.CapabilitiesChanged(notifier);
            CallLogService.Announce(notifier);
            CallFeatureService.Announce(notifier);
            ContactService.Announce(notifier);
            if (VoicemailEnabled)
            {
                VoiceMessagingService.Announce(notifier);
            }
            notifier.Raise();
        }

        private void Fail(int current, RegistrationError error)
        {
            SignalingServer server;
            lock (Switch.Gate)
            {
                if (!IsCurrent(current))
                {
                    return;
                }
                phase = Phase.Failed;
                server = Sip.ConnectionPolicy?.Servers.FirstOrDefault()
                    ?? new SignalingServer(TransportType.TLS, string.Empty, 0, FailbackPolicy.auto);
            }
            Client.Log(LogLevel.Error, "[User]", $"{UserName} registration failed: {error}.");
            var notifier = new Notifier();
            notifier.Add(() => RegistrationFailed?.Invoke(this, new RegistrationFailureEventArgs(server, error)));
            notifier.Add(() => AllRegistrationsFailed?.Invoke(this, new AllRegistrationsFailureEventArgs(false)));
            notifier.Raise();
        }
    }

    public class ServiceStatus
    {
        public enum DisabledReasons
        {
            None = 0,
            ServiceDisableByAdmin = 1,
            NotRegistered = 2
        }

        private ServiceStatus(bool enabled, DisabledReasons reason)
        {
            IsEnabled = enabled;
            DisabledReason = reason;
        }

        public bool IsEnabled { get; }
        public DisabledReasons DisabledReason { get; }

        internal static ServiceStatus Enabled() => new ServiceStatus(true, DisabledReasons.None);

        internal static ServiceStatus Disabled(DisabledReasons reason) => new ServiceStatus(false, reason);
    }

    public class VoiceMessagingStatus
    {
        internal VoiceMessagingStatus(bool messageWaiting, string messageAccount)
        {
            MessageWaiting = messageWaiting;
            MessageAccount = messageAccount;
        }

        public bool MessageWaiting { get; }

        /// <summary>The number of new messages, as text.</summary>
        public string MessageAccount { get; }
    }

    public class VoiceMessagingService
    {
        private readonly User user;

        internal VoiceMessagingService(User user)
        {
            this.user = user;
        }

        public event EventHandler<StringEventArgs> VoicemailNumberChanged;
        public event EventHandler<VoiceMessagingStatusEventArgs> VoiceMessagingStatusChanged;
        public event EventHandler ServiceAvailable;
        public event EventHandler ServiceUnavailable;

        public string VoicemailNumber => user.VoicemailEnabled ? user.Data.VoicemailNumber.Trim() : null;

        public VoiceMessagingStatus VoiceMessagingStatus
        {
            get
            {
                ServerData data = user.Data;
                bool enabled = user.VoicemailEnabled;
                return new VoiceMessagingStatus(enabled && data.MessageWaiting, (enabled ? Math.Max(0, data.MessageCount) : 0).ToString());
            }
        }

        internal void Announce(Notifier notifier)
        {
            string number = VoicemailNumber;
            VoiceMessagingStatus status = VoiceMessagingStatus;
            notifier.Add(() => ServiceAvailable?.Invoke(this, EventArgs.Empty));
            notifier.Add(() => VoicemailNumberChanged?.Invoke(this, new StringEventArgs(number)));
            notifier.Add(() => VoiceMessagingStatusChanged?.Invoke(this, new VoiceMessagingStatusEventArgs(status.MessageWaiting, status.MessageAccount)));
        }

        internal void Withdraw(Notifier notifier)
        {
            notifier.Add(() => ServiceUnavailable?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>server.json changed while registered: the voicemail server notifies what changed.</summary>
        internal void Changed(ServerData before, Notifier notifier)
        {
            ServerData now = user.Data;
            bool had = !string.IsNullOrWhiteSpace(before.VoicemailNumber);
            if (had != user.VoicemailEnabled)
            {
                if (had)
                {
                    Withdraw(notifier);
                }
                else
                {
                    Announce(notifier);
                }
                return;
            }
            string number = VoicemailNumber;
            VoiceMessagingStatus status = VoiceMessagingStatus;
            if (had && number != before.VoicemailNumber.Trim())
            {
                notifier.Add(() => VoicemailNumberChanged?.Invoke(this, new StringEventArgs(number)));
            }
            if (had && (before.MessageWaiting != now.MessageWaiting || before.MessageCount != now.MessageCount))
            {
                notifier.Add(() => VoiceMessagingStatusChanged?.Invoke(this, new VoiceMessagingStatusEventArgs(status.MessageWaiting, status.MessageAccount)));
            }
        }
    }
}
