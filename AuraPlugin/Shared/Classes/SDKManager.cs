/*
 * Drives the Avaya client SDK lifecycle through one lazily created SDKManager whose Client, User
 * and media interfaces sit in static fields shared with the rest of the plugin. StartClient must
 * run first: it rebuilds ClientConfiguration, creates the Client on the caller's dispatcher and
 * selects default audio devices. SetUserConfiguration then builds the SIP user with either
 * IPOffice or PPM/AMM settings and asks that Client to create it. OnUserCreated stores the user,
 * hooks its registration events through AddUser and starts it, and outcomes reach listeners
 * through this class's events. Shutdown and restart share one completion handler, and the restart
 * flag picks which event is raised.
 */
using Avaya.ClientServices;
using Avaya.ClientServices.Media;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace AuraPlugin.Shared.Classes
{
    /// <summary>
    /// This is class, wraps all major and easy->to->use functionalities of AvayaClientSDK.
    /// It does follows: -
    /// 1. Registers user with given configuration
    /// 2. Register/Respond to necessary events
    /// NOTE: for any realtime communication(like, media, calls and other) has been 
    ///     relegated to respective manager/delegation class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class SDKManager
    {
        /// <summary>
        /// Chooses the configuration path in SetUserConfiguration: true takes
        /// setUpIPOSpecificConfiguration, false takes setUpAuraSpecificConfiguration.
        /// </summary>
        private bool isConfiguredForIPOffice = false;
        /// <summary>
        /// Set by RestartClient and consumed by ClientShutdownCompleted, so exactly one shutdown
        /// completion is reported as a restart; ShutdownClient leaves it false.
        /// </summary>
        private bool restart = false;

        /// <summary>
        /// Raised when Client is considered as setup/ready/up.
        /// </summary>
        public event EventHandler UserRegistrationSuccessfulEvent;

        /// <summary>
        /// Raised when Client registration process started.
        /// </summary>
        public event EventHandler UserRegistrationInProgressEvent;

        /// <summary>
        /// Raise When Client Get UnRegister successfully. 
        /// </summary>
        public event EventHandler UserUnRegistrationSuccessfulEvent;

        /// <summary>
        /// Raised when Client is considered as 'shutdown' procedure complete.
        /// </summary>
        public event EventHandler ClientShutdownCompletedEvent;

        /// <summary>
        /// Raised when Client is considered as 'restart' procedure complete.
        /// </summary>
        public event EventHandler ClientRestartCompletedEvent;

        /// <summary>
        /// AddUser subscribes the user's RegistrationFailed to the delegate this event holds at
        /// that moment, so handlers must be attached here before AddUser runs; later subscribers
        /// are not reached by the user's failures.
        /// </summary>
        public event EventHandler<RegistrationFailureEventArgs> RegistrationFailed;

        /// <summary>
        /// Same rule as RegistrationFailed for the user's subscription, but this event is also
        /// raised directly, with false, when Client creation or user creation fails.
        /// </summary>
        public event EventHandler<AllRegistrationsFailureEventArgs> AllRegistrationsFailed;



        /// <summary>
        /// Backing field for GetInstance; once set it is reused for the life of the process.
        /// </summary>
        public static SDKManager SdkManagerInstance;
        /// <summary>
        /// Replaced by every StartClient call and set to null when construction throws;
        /// RestartClient and ShutdownClient dereference it without a check.
        /// </summary>
        public static Client ClientInstance;
        public ClientConfiguration ClientConfigurationInstance;
        public static User UserInstance;
        public static VideoInterface VideoInterfaceInstance;
        public static MediaServicesInstance mediaServices;
        private static Device mediaDevice;

        /// <summary>
        /// Assigned only in StartClient, and GetSpeakerAndMicList and
        /// CalcAndSetDefaultSpeakerAndMic dereference it, so those two must not run before a
        /// successful start.
        /// </summary>
        public static AudioInterface audioInterface;
        public MicrophoneDevice defaultMicrophone;
        public SpeakerDevice defaultSpeaker;
        /// <summary>
        /// Snapshots taken by GetSpeakerAndMicList; CalcAndSetDefaultSpeakerAndMic searches these
        /// copies, not the live device collections.
        /// </summary>
        public List<MicrophoneDevice> lastMicrophoneList;
        public List<SpeakerDevice> lastSpeakerList;
        /// <summary>
        /// Built together in SetUserConfiguration and then read by the two setUp methods, which
        /// assume both are already assigned.
        /// </summary>
        private UserConfiguration userConfiguration;
        private SipUserConfiguration sipUserConfig;

        public SDKManager()
        {
            // Reading the version here means a Client.Version string that can't be parsed makes
            // the constructor, and so GetInstance, throw.
            Configuration.AvayaClientVersion = GetAvayaClientVersion();
            SharedFactoryObject.logger.LogInfo("SDK Manager > Product Version - " + Configuration.AvayaClientVersion);
        }

        /// <summary>
        /// Get instance of Avaya Client.
        /// </summary>
        /// <returns></returns>
        public static SDKManager GetInstance()
        {
            // The first call creates the instance and later calls return that same object.
            if (SdkManagerInstance == null)
            {
                SharedFactoryObject.logger.LogInfo("SDK Manager initialized.");
                SdkManagerInstance = new SDKManager();
            }
            return SdkManagerInstance;
        }

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <returns></returns>
        public static User GetUser()
        {
            return UserInstance;
        }

        /// <summary>
        /// Gets the Avaya client version.
        /// </summary>
        /// <returns></returns>
        public static string GetAvayaClientVersion()
        {
            // Takes the second space-separated token and turns each '(' into a space; for a string
            // such as "Name 1.2.3(45)" the result is "1.2.3 45)". A version with no space gives an
            // array of length one, and index 1 throws IndexOutOfRangeException.
            string version = Client.Version.Split(' ')[1].Replace('(', ' ');
            SharedFactoryObject.logger.LogInfo("Get AvayaClient Version: " + version);
            return version;
        }

        /// <summary>
        /// Each call builds a fresh ClientConfiguration from the current Configuration values and
        /// replaces the previous one.
        /// </summary>
        public void SetClientConfiguration()
        {
            SharedFactoryObject.logger.LogInfo("Setting client configuraton.");

            // Create data directory
            if (!Directory.Exists(Configuration.DataDirectory))
            {
                Directory.CreateDirectory(Configuration.DataDirectory);
            }

            // Create a default ClientConfiguration
            ClientConfigurationInstance = new ClientConfiguration(Configuration.DataDirectory);

            // requried if AvayaClient needs access to CPU info.
            ClientConfigurationInstance.AvLicenseInfoEnabled = Configuration.AvLicenseInfoEnabled;

            // UC engine need this value to figure out who is connecting to it.
            ClientConfigurationInstance.ProductName = Configuration.ProductName ?? ClientConfigurationInstance.ProductName;
            // Each ?? keeps the value the ClientConfiguration constructor already set when the
            // matching Configuration setting is null; an empty string is not null and does
            // override it.
            ClientConfigurationInstance.ProductVersion = Configuration.ProductVersion ?? ClientConfigurationInstance.ProductVersion;
            ClientConfigurationInstance.Platform = Configuration.Platform ?? ClientConfigurationInstance.Platform;
            ClientConfigurationInstance.VendorName = Configuration.VendorName ?? ClientConfigurationInstance.VendorName;
            ClientConfigurationInstance.BuildNumber = Configuration.ProductBuildNumber ?? ClientConfigurationInstance.BuildNumber;
            // Reuses a stored id when one exists, so the same instance id is presented on every
            // start.
            ClientConfigurationInstance.UserAgentInstanceId = GenerateUserAgentInstanceId();

            // Do not continue when the TLS server identity check fails.
            ClientConfigurationInstance.SecurityPolicyConfiguration = new SecurityPolicyConfiguration
            {
                ContinueOnTlsServerIdentityFailure = false,
                RevocationCheckPolicy = SecurityPolicy.optional
            };


            // Default audio and video configuration used while making/receiving calls
            ClientConfigurationInstance.MediaConfiguration = new MediaConfiguration()
            {
                VoIPAudioConfig = new VoIPConfigurationAudio(),
                VoIPVideoConfig = new VoIPConfigurationVideo()
            };
        }

        /// <summary>
        /// Generates a unique identifier.
        /// </summary>
        /// <returns></returns>
        private static string GenerateUserAgentInstanceId()
        {
            // Configuration.UserAgentInstanceId must not be null here, since reading Length on
            // null throws. Only when it is empty is a new GUID generated, stored in Configuration
            // and saved to the application settings, so the next run takes the branch above.
            if (Configuration.UserAgentInstanceId.Length > 0)
            {
                SharedFactoryObject.logger.LogInfo("'User Agent Instance Id' found: " + Configuration.UserAgentInstanceId);
                return Configuration.UserAgentInstanceId;
            }

            string userAgent = Guid.NewGuid().ToString();
            SharedFactoryObject.logger.LogInfo("'User Agent Instance Id' not found, generated new one: " + userAgent);
            Configuration.UserAgentInstanceId = userAgent;
            Properties.Settings.Default.UserAgentInstanceId = userAgent;
            Properties.Settings.Default.Save();

            return userAgent;
        }

        public void GetSpeakerAndMicList()
        {
            // ToList copies the collections at call time; devices added or removed afterwards are
            // not seen until this runs again.
            lastMicrophoneList = audioInterface.Microphones.ToList();
            lastSpeakerList = audioInterface.Speakers.ToList();
        }

        public void CalcAndSetDefaultSpeakerAndMic()
        {
            // Takes the first device flagged default for any of the communications, console or
            // multimedia roles, so list order decides when these flags are spread over different
            // devices. When no device is flagged, the result is null and that selection below is
            // skipped.
            defaultMicrophone = lastMicrophoneList.FirstOrDefault(mic => mic.isDefaultCommunicationsDevice || mic.isDefaultConsoleDevice || mic.isDefaultMultimediaDevice);
            defaultSpeaker = lastSpeakerList.FirstOrDefault(speaker => speaker.isDefaultCommunicationsDevice || speaker.isDefaultConsoleDevice || speaker.isDefaultMultimediaDevice);

            if (defaultMicrophone != null)
            {
                audioInterface.selectMicrophone(defaultMicrophone);
            }

            if (defaultSpeaker != null)
            {
                audioInterface.selectSpeaker(defaultSpeaker);
            }
        }

        public void StartClient()
        {
            SharedFactoryObject.logger.LogInfo("Starting client.");

            // Called on every start, so a restart picks up any Configuration values changed since
            // the last start.
            SetClientConfiguration();

            // Clear and unsubscribe to ShutDown event, if Client was already running.
            if (ClientInstance != null)
            {
                SharedFactoryObject.logger.LogInfo("Found previous ClientInstance, clear this and create fresh Client");
                // Unhooks the handler from the old Client so that it no longer calls
                // ClientShutdownCompleted; the new Client gets its own subscription after
                // construction.
                ClientInstance.ShutdownCompleted -= ClientShutdownCompleted;
            }
            try
            {
                // Create a new Client
                SharedFactoryObject.logger.LogInfo("Creating new Client with given configuration.");
                // Dispatcher.CurrentDispatcher belongs to the calling thread and is created if
                // that thread has none, so the Client is tied to whichever thread calls
                // StartClient.
                ClientInstance = new Client(ClientConfigurationInstance, Dispatcher.CurrentDispatcher);
            }
            catch (System.Exception e)
            {
                SharedFactoryObject.logger.LogError("Error occurred while creating new 'Client' instance.", e);
                // On failure, ClientInstance stays null, listeners get
                // AllRegistrationsFailed(false), and media setup is skipped; a later
                // SetUserConfiguration then skips CreateUser because of its null-conditional call.
                ClientInstance = null;
                AllRegistrationsFailed?.Invoke(this, new AllRegistrationsFailureEventArgs(false));
                return;
            }

            // Subscribe to the Client's Shutdown event
            ClientInstance.ShutdownCompleted += ClientShutdownCompleted;

            // Optional SDK-wide diagnostic message logger								
            var (settingStatus, logLevel) = SharedFactoryObject.appSettingReader.SDKLogSettingFromConfigFile();
            if (settingStatus)
            {
                // The configured integer is cast straight to the SDK LogLevel.
                Client.LogLevel = (LogLevel)logLevel;
                // Client.LogMessage is static, so removing before adding keeps a single
                // subscription of this handler across repeated StartClient calls.
                Client.LogMessage -= LogMessage;
                Client.LogMessage += LogMessage;
            }

            // Media object to get Video interface and device interface to get all device information.
            // This is optional if you want complete control on video and device control.
            mediaServices = ClientInstance.MediaServices;
            // Every media interface is fetched again from the new Client, replacing the static
            // references from any earlier start.
            VideoInterfaceInstance = mediaServices.getVideoInterface();
            audioInterface = mediaServices.getAudioInterface();
            mediaDevice = mediaServices.getDeviceInterface();
            // Must follow the audioInterface assignment above, because both calls read that static
            // field.
            GetSpeakerAndMicList();
            CalcAndSetDefaultSpeakerAndMic();
        }

        /// <summary>
        /// Raise the appropriate events, basis on anticipation of next expected procedure(Shutdown or restart).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClientShutdownCompleted(object sender, EventArgs e)
        {
            // Clearing the flag before raising the event makes the next completion without a
            // RestartClient call report as a shutdown.
            if (restart)
            {
                restart = false;
                SharedFactoryObject.logger.LogInfo("Client was configured to RESTART, dispatching appropriate event.");
                ClientRestartCompletedEvent?.Invoke(sender, e);
            }
            else
            {
                SharedFactoryObject.logger.LogInfo("Client was configured  to SHUTDOWN, dispatching appropriate event.");
                ClientShutdownCompletedEvent?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Perform procedure to re-try restart of client by softly shutting the Client.
        /// </summary>
        public void RestartClient()
        {
            // The flag is set before Shutdown so that the completion handler sees it; no new
            // Client is created here.
            restart = true;
            SharedFactoryObject.logger.LogInfo("Perform Client RESTART.");
            // ClientInstance must be non-null, for example after a StartClient that failed, or
            // this line throws NullReferenceException.
            ClientInstance.Shutdown(true);
        }

        /// <summary>
        /// Shuts the Client down softly.
        /// </summary>
        public void ShutdownClient()
        {
            SharedFactoryObject.logger.LogInfo("Perform Client SHUTDOWN.");
            // Uses the same Shutdown call as RestartClient; only the restart flag, left false
            // here, makes the completion get reported differently.
            ClientInstance.Shutdown(true);
        }

        /// <summary>
        /// Creates the connection policy for the configured SIP servers.
        /// </summary>
        /// <returns></returns>
        private ConnectionPolicy GetConnectionPolicy()
        {
            // TLS is the default transport; only an explicit IsSecure of false switches it to TCP.
            TransportType connectionMode = TransportType.TLS;
            if (!Configuration.IsSecure)
            {
                connectionMode = TransportType.TCP;
            }
            SharedFactoryObject.logger.LogInfo("Transport type for Connection: " + connectionMode.ToString());

            //Create a SignalingServer list from SMGR and other configured SipServers.
            List<string> sipServerAddresses = Configuration.SipServerAddress.ToLower().Split(',').Select(s => s.Trim()).ToList();
            List<SignalingServer> signalingServerList = new List<SignalingServer>();

            //Create each SignalingServer object, for appropriate server.
            foreach (string sipServerAddress in sipServerAddresses)
            {
                // All servers share the configured SIP port and transport, each with automatic
                // failback.
                signalingServerList.Add(new SignalingServer(connectionMode, sipServerAddress, Configuration.SipPort, FailbackPolicy.auto));
            }

            //Creating Signaling-server List, created above, to be appropriate-ly set as single 'Registration Group'.
            SharedFactoryObject.logger.LogInfo($"Creating Connection Policy with SIP Signaling Server Group for - " +
                $"{Configuration.SipServerAddress}, with {signalingServerList.Count} SIP Servers.");
            // Every server goes into one RegistrationGroup, in the order the addresses were
            // listed.
            var registrationGroup = new RegistrationGroup(signalingServerList.ToArray());

            //Add this registration group to a signaling server group for the connection policy.
            var sipServerGroup = new SignalingServerGroup(new RegistrationGroup[] { registrationGroup });

            return new ConnectionPolicy(sipServerGroup);
        }


        /// <summary>
        /// Set configuration for IP400
        /// </summary>
        private void setUpIPOSpecificConfiguration()
        {
            //Creating IPO Specific Configurations
            var ipOfficeConfiguration = userConfiguration.IPOfficeConfiguration;

            //Explicitly disabling Other Providers, if not in use.
            userConfiguration.PpmConfiguration.Enabled = false;
            // PPM, AMM and UserConfiguration-level presence are turned off on this path, while the
            // IPOffice configuration below is enabled with its own contacts and presence flags.
            userConfiguration.AmmConfiguration.Enabled = false;
            userConfiguration.PresenceConfiguration.Enabled = false;

            //Enabling needed provider.
            ipOfficeConfiguration.Enabled = true;

            //Enabling needed Features.
            ipOfficeConfiguration.ContactsEnabled = true;
            // The IPOffice provider reuses the SIP credential provider, so it authenticates with
            // the same user, secret and domain as SIP registration.
            ipOfficeConfiguration.PresenceEnabled = true;

            //Setting required 'CredentialProvider'
            ipOfficeConfiguration.CredentialProvider = sipUserConfig.CredentialProvider;

            //Setting required new USER configuration.
            userConfiguration.IPOfficeConfiguration = ipOfficeConfiguration;
        }

        /// <summary>
        /// Set Configuration for PPM and AMM.
        /// </summary>
        private void setUpAuraSpecificConfiguration()
        {
            //Enable required feature from PPM
            userConfiguration.PpmConfiguration.Enabled = true;
            // PPM also reuses the SIP credential provider built in SetUserConfiguration.
            userConfiguration.PpmConfiguration.CallJournalingEnabled = true;
            userConfiguration.PpmConfiguration.ContactsEnabled = true;
            userConfiguration.PpmConfiguration.CredentialProvider = sipUserConfig.CredentialProvider;

            //Enable required feature from AMM
            if (!string.IsNullOrEmpty(Configuration.MessagingServiceServerAddress) &&
                    !string.IsNullOrEmpty(Configuration.MessagingServiceUserName) &&
                    !string.IsNullOrEmpty(Configuration.MessagingServicePassword) &&
                    !string.IsNullOrEmpty(Configuration.MessagingServiceServerPort.ToString()))
            {
                // AMM is enabled only when the messaging server address, user name and password
                // are all non-empty.
                userConfiguration.AmmConfiguration.Enabled = true;
            }
            else
            {
                userConfiguration.AmmConfiguration.Enabled = false;
            }
            // Credentials, server and poll interval are set on AMM even when it was disabled
            // above; this provider is built with a null domain and the default Password key type.
            userConfiguration.AmmConfiguration.CredentialProvider = new CredentialProvider(Configuration.MessagingServiceUserName, Configuration.MessagingServicePassword, null);
            userConfiguration.AmmConfiguration.ServerInfo = new ServerInfo(Configuration.MessagingServiceServerAddress, Configuration.MessagingServiceServerPort, Configuration.MessagingServiceServerIsSecure);
            userConfiguration.AmmConfiguration.PollIntervalInMinutes = Configuration.PollIntervalInMinutes;
            // Presence stays enabled on this path, unlike the IPOffice path.
            userConfiguration.PresenceConfiguration.Enabled = true;

        }

        /// <summary>
        /// Builds the user configuration from the saved SIP details and creates the user on the Client.
        /// </summary>
        public void SetUserConfiguration()
        {
            SharedFactoryObject.logger.LogInfo("Setting user configuration.");

            // A new SIP configuration is built on each call, with a CredentialProvider carrying
            // the configured secret and key type and a connection policy from GetConnectionPolicy.
            sipUserConfig = new SipUserConfiguration
            {
                Enabled = true,
                UserName = Configuration.SipUserName,
                Domain = Configuration.SipDomain,
                CredentialProvider = new CredentialProvider(Configuration.SipUserName, Configuration.SipSecretKey, Configuration.SipDomain, Configuration.SipSecretKeyType),
                ConnectionPolicy = GetConnectionPolicy()
            };
            userConfiguration = new UserConfiguration { SipUserConfiguration = sipUserConfig };

            // Exactly one of the two provider setups runs, and both need userConfiguration and
            // sipUserConfig assigned above.
            if (isConfiguredForIPOffice)
            {
                setUpIPOSpecificConfiguration();
            }
            else
            {
                setUpAuraSpecificConfiguration();
            }

            // If StartClient failed, ClientInstance is null and this does nothing, so neither
            // OnUserCreated nor any failure event follows.
            ClientInstance?.CreateUser(userConfiguration, OnUserCreated);
        }

        /// <summary>
        /// Subscribe to necessary event, as required.
        /// </summary>
        /// <param name="user"></param>
        public void AddUser(User user)
        {
            SharedFactoryObject.logger.LogInfo("Add required event listeners for newly created 'User' instance.");
            // The last two subscriptions take this class's own events as handlers, so SDK failures
            // reach its listeners directly, with the user as sender.
            user.RegistrationInProgress += RegistrationInProgress;
            user.RegistrationSuccessful += RegistrationSuccessful;
            user.AllRegistrationsSuccessful += AllRegistrationsSuccessful;
            user.RegistrationFailed += RegistrationFailed;
            user.UnregistrationSuccessful += UnregistrationSuccessful;
            user.UnregistrationFailed += UnregistrationFailed;
            user.AllRegistrationsFailed += AllRegistrationsFailed;

            // A missing call service only logs a warning; user setup goes on without call
            // handling.
            if (user.CallService != null)
            {
                // The static service reference is assigned first, then the manager's handlers are
                // attached.
                CallManager.CallServiceInstance = user.CallService;
                CallManager.GetInstance().AddCallServiceEvents();
            }
            else
            {
                SharedFactoryObject.logger.LogWarning("'Call Service' not found for this user.");
            }

            // A missing contact service is skipped silently, unlike the other services.
            if (user.ContactService != null)
            {
                ContactManager.SetContactServiceInstance(user.ContactService);
                ContactManager.GetInstance().RegisterForContactServiceEvents();
            }

            if (user.CallLogService != null)
            {
                CallLogManager.CallLogServiceInstance = user.CallLogService;
                CallLogManager.GetInstance().AddCallLogServiceEvents(user.CallLogService);
            }
            else
            {
                SharedFactoryObject.logger.LogWarning("'Call Log Service' not found for this user.");
            }

            if (user.CallFeatureService != null)
            {
                CallFeatureManager.CallFeatureServiceInstance = user.CallFeatureService;
                CallFeatureManager.GetInstance().RegisterForCallFeatureServiceEvents();
            }
            else
            {
                SharedFactoryObject.logger.LogWarning("'Call Feature Service' not found for this user.");
            }
        }

        /// <summary>
        /// Unsubscribe to necessary events, as required.
        /// </summary>
        /// <param name="user"></param>
        public void RemoveUser(User user)
        {
            SharedFactoryObject.logger.LogInfo("Remove already added event listeners from 'User' instance.");
            // These removals mirror AddUser so that a user can be detached; the failure events are
            // removed using their current delegate values.
            user.RegistrationInProgress -= RegistrationInProgress;
            user.RegistrationSuccessful -= RegistrationSuccessful;
            user.RegistrationFailed -= RegistrationFailed;
            user.AllRegistrationsSuccessful -= AllRegistrationsSuccessful;
            user.UnregistrationSuccessful -= UnregistrationSuccessful;
            user.UnregistrationFailed -= UnregistrationFailed;
            user.AllRegistrationsFailed -= AllRegistrationsFailed;

            // Manager handlers are detached only for the services this user has.
            if (user.CallService != null)
            {
                CallManager.GetInstance().RemoveCallServiceEvents();
            }

            if (user.ContactService != null)
            {
                ContactManager.GetInstance().UnregisterFromContactServiceEvents();
            }

            if (user.CallLogService != null)
            {
                CallLogManager.GetInstance().RemoveCallLogServiceEvents(user.CallLogService);
            }

            if (user.CallFeatureService != null)
            {
                CallFeatureManager.GetInstance().UnregisterFromCallFeatureServiceEvents();
            }
            // Stop runs after every handler is removed, so events raised while stopping reach none
            // of these handlers. UserInstance is not cleared here.
            user.Stop();
        }

        public void RegistrationInProgress(object sender, EventArgs e)
        {
            SharedFactoryObject.logger.LogInfo("User registration 'in progress'.");
            // The SDK arguments are dropped; listeners get this manager as sender and
            // EventArgs.Empty.
            UserRegistrationInProgressEvent?.Invoke(this, EventArgs.Empty);
        }

        public void RegistrationSuccessful(object sender, EventArgs e)
        {
            SharedFactoryObject.logger.LogSuccess("User registration 'successful'.");
            UserRegistrationSuccessfulEvent?.Invoke(this, EventArgs.Empty);
        }

        public void AllRegistrationsSuccessful(object sender, EventArgs e)
        {
            SharedFactoryObject.logger.LogSuccess("User all registration 'successful'.");
            // Sets the login flag and requests contacts but raises no event;
            // UserRegistrationSuccessfulEvent comes only from RegistrationSuccessful.
            Configuration.IsLoginSuccess = true;
            ContactManager.GetInstance().GetContacts();
        }

        public void UnregistrationSuccessful(object sender, EventArgs e)
        {
            SharedFactoryObject.logger.LogSuccess("User unregistration 'successful'");
            // Clears the login flag set when all registrations succeeded, before notifying
            // listeners.
            Configuration.IsLoginSuccess = false;
            UserUnRegistrationSuccessfulEvent?.Invoke(this, EventArgs.Empty);
        }

        public void UnregistrationFailed(object sender, RegistrationFailureEventArgs e)
        {
            User user = (User)sender;
            // Failure is only logged; no flag changes and no event is raised.
            SharedFactoryObject.logger.LogError("User unregistration 'failed'.", null);
        }

        public void LogMessage(object sender, LogMessageEventArgs e)
        {
            SharedFactoryObject.logger.Log_AuraLogMessageEvents(e);
        }

        private void OnUserCreated( User userCreated, UserCreatedException userEx)
        {
            // On error, UserInstance keeps its previous value and listeners get
            // AllRegistrationsFailed(false).
            if (userEx != null)
            {
                SharedFactoryObject.logger.LogError("Error while creating the user with given config.", userEx);
                AllRegistrationsFailed?.Invoke(this, new AllRegistrationsFailureEventArgs(false));
                return;
            }
            UserInstance = userCreated;
            // Handlers are attached before Start so that the first registration events from Start
            // are not missed.
            AddUser(UserInstance);
            UserInstance.Start();

            SharedFactoryObject.logger.LogInfo("User created with give configuration. Client is up and running.");
        }

    }
}
