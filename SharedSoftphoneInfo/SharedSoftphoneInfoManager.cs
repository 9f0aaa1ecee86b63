using System;

namespace SharedSoftphoneInfo
{
    /// <summary>
    /// Memory mapped class that implements a specific schema with varaiable among the client session.
    /// To open a MMF you must:
    /// 
    /// 1. Instanciate the object on your program start
    /// 2. Register to SharedInfoUpdated for event monitoring (optional)
    /// 3. Register to the MMF using can use RegisterClient()
    /// 4. Get or set properties
    /// 5. Call UnregisterClient() or Dispose() when your application is closing (also the object destructor with a using directly).
    /// </summary>
    public class SharedSoftphoneInfoManager : SharedMemoryFile
    {
        /// <summary>
        /// Maximum lenght of name properties
        /// </summary>
        public const int MAX_NAME_LENGTH = 100;

        /// <summary>
        /// Maximum clients asking for the file object
        /// </summary>
        public const int MAX_CLIENTS = 20;

        /// <summary>
        /// Mutex used to synchronize MMF regisrations count
        /// </summary>
        private const string SHMEM_MUTEX_NAME = @"Global\FenlarioSharedSoftphoneInfoMutex";
        /// <summary>
        /// Name of MMF to open in the global space
        /// </summary>
        private const string MMF_NAME = "FenlarioSoftphoneInfoMemoryMappedFile";
        /// <summary>
        /// Maximum possible size wf all data in the MMF file object
        /// </summary>
        private const long MMF_SIZE = 30000;

        /// <summary>
        /// Build a new MMF access object
        /// </summary>
        public SharedSoftphoneInfoManager()
            : base(SHMEM_MUTEX_NAME, MMF_NAME, MMF_SIZE, MAX_CLIENTS)
        {
        }

        #region Get only property

        /// <summary>
        /// Current number of client session currently using the MMF
        /// </summary>
        public int ReferenceCount
        {
            // Requires a registered client. Returns 0 when no data copy is available, which looks
            // the same as a real count of zero.
            get
            {
                int retVal = 0;
                // A ClientId of Guid.Empty is treated as not registered. Every getter and setter
                // repeats this check before touching shared data.
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                // This is a snapshot; other processes may change the count as soon as it is
                // returned.
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null)
                {
                    retVal = sharedData.ReferenceCount;
                }
                return retVal;
            }
        }
        #endregion

        #region Get and Set properties

        /// <summary>
        /// Application name. Duplicated name are allowed.
        /// </summary>
        /// <value>Name of the softphone</value>
        /// <exception cref="System.ArgumentOutOfRangeException">Length of name is longer than MAX_NAME_LENGTH</exception>
        /// <exception cref="System.ArgumentNullException">Value is null</exception>
        public string SoftphoneName
        {
            get
            {
                string softphoneName = null;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                // Each getter takes its own copy, so two property reads in a row may reflect
                // different shared states.
                SerializedSharedData sharedData = GetDataCopy();
                // A missing key returns null, so a name that was never set can be told apart from
                // one that was.
                if (sharedData != null && sharedData.Values.ContainsKey("SoftphoneName"))
                {
                    softphoneName = sharedData.Values["SoftphoneName"];
                }
                return softphoneName;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                // Unlike the device name setters, a null name is rejected here rather than stored
                // as empty.
                if (value == null)
                {
                    throw new ArgumentNullException("SoftphoneName");
                }
                // The file has a fixed size shared by all clients. With 30000 bytes across up to
                // 20 clients, that is about 1500 bytes each, so the length of every name is
                // capped.
                if (value.Length > MAX_NAME_LENGTH)
                {
                    throw new ArgumentOutOfRangeException("SoftphoneName", "Softphone name is too long");
                }

                // This key literal must exactly match the one the getter looks up, because the
                // dictionary uses default case-sensitive string keys.
                SetProperty("SoftphoneName", value);
            }
        }

        /// <summary>
        /// Application version using System.Version tags
        /// </summary>
        /// <value>Version of the softphone</value>
        public Version SoftphoneVersion
        {
            get
            {
                // Stays null when no version was ever stored.
                Version softphoneVersion = null;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("SoftphoneVersion"))
                {
                    // new Version throws if the stored text is not a valid version string. The
                    // setter only stores Version.ToString output, which parses back to the same
                    // components.
                    softphoneVersion = new Version(sharedData.Values["SoftphoneVersion"]);
                }
                return softphoneVersion;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("SoftphoneVersion");
                }
                SetProperty("SoftphoneVersion", value.ToString());
            }
        }

        /// <summary>
        /// Current connection state. Some softphone may locally open the connection and take a while to open.
        /// </summary>
        /// <value>True if the application is connected</value>
        public bool IsSoftphoneConnected
        {
            get
            {
                bool isSoftphoneConnected = false;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                // A missing key reads as false, so an explicit false and a flag that was never set
                // look the same.
                if (sharedData != null && sharedData.Values.ContainsKey("IsSoftphoneConnected"))
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case. Any other stored
                    // text throws FormatException.
                    isSoftphoneConnected = Convert.ToBoolean(sharedData.Values["IsSoftphoneConnected"]);
                }
                return isSoftphoneConnected;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                // bool.ToString writes "True" or "False", which the getters parse back.
                SetProperty("IsSoftphoneConnected", value.ToString());
            }
        }

        /// <summary>
        /// Is application ready to answer call.
        /// </summary>
        /// <value>True if the application can answer to calls.</value>
        public bool IsSoftphoneReady
        {
            get
            {
                bool isSoftphoneReady = false;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("IsSoftphoneReady"))
                {
                    isSoftphoneReady = Convert.ToBoolean(sharedData.Values["IsSoftphoneReady"]);
                }
                return isSoftphoneReady;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SetProperty("IsSoftphoneReady", value.ToString());
            }
        }

        /// <summary>
        /// Is the application is the foreground app?
        /// </summary>
        /// <value>True if the application is in the foreground, False otherwise.</value>
        public bool IsInFocus
        {
            get
            {
                bool isInFocus = false;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("IsInFocus"))
                {
                    isInFocus = Convert.ToBoolean(sharedData.Values["IsInFocus"]);
                }
                return isInFocus;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SetProperty("IsInFocus", value.ToString());
            }
        }

        /// <summary>
        /// Is the audio input device name supported by the application?
        /// </summary>
        /// <value>True if the audio input device is supported, False otherwise.</value>
        public bool IsAudioInputDeviceNameSupported
        {
            get
            {
                bool isAudioInputDeviceNameSupported = false;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("IsAudioInputDeviceNameSupported"))
                {
                    isAudioInputDeviceNameSupported = Convert.ToBoolean(sharedData.Values["IsAudioInputDeviceNameSupported"]);
                }
                return isAudioInputDeviceNameSupported;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SetProperty("IsAudioInputDeviceNameSupported", value.ToString());
            }
        }

        /// <summary>
        /// Audio input device name
        /// </summary>
        /// <value>Name of the audio input device</value>
        /// <exception cref="System.ArgumentOutOfRangeException">Length of name is longer than MAX_NAME_LENGTH</exception>
        public string AudioInputDeviceName
        {
            get
            {
                string audioInputDeviceName = null;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("AudioInputDeviceName"))
                {
                    audioInputDeviceName = sharedData.Values["AudioInputDeviceName"];
                }
                return audioInputDeviceName;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                // Null is stored as an empty string rather than rejected. After a set, readers see
                // "" instead of null; null means the value was never set.
                if (value == null)
                {
                    // pass value set if device name not supported
                    value = string.Empty;
                }
                // This check runs after the null substitution, so an empty value always passes.
                if (value.Length > MAX_NAME_LENGTH)
                {
                    throw new ArgumentOutOfRangeException("AudioInputDeviceName", "Audio input device name is too long");
                }

                SetProperty("AudioInputDeviceName", value);
            }
        }

        /// <summary>
        /// Is the audio output device name supported by the application?
        /// </summary>
        /// <value>True if the audio output device is supported, False otherwise.</value>
        public bool IsAudioOutputDeviceNameSupported
        {
            get
            {
                bool isAudioOutputDeviceNameSupported = false;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("IsAudioOutputDeviceNameSupported"))
                {
                    isAudioOutputDeviceNameSupported = Convert.ToBoolean(sharedData.Values["IsAudioOutputDeviceNameSupported"]);
                }
                return isAudioOutputDeviceNameSupported;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SetProperty("IsAudioOutputDeviceNameSupported", value.ToString());
            }
        }

        /// <summary>
        /// Audio output device name
        /// </summary>
        /// <value>Name of the audio output device</value>
        /// <exception cref="System.ArgumentOutOfRangeException">Length of name is longer than MAX_NAME_LENGTH</exception>
        public string AudioOutputDeviceName
        {
            get
            {
                string audioOutputDeviceName = null;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("AudioOutputDeviceName"))
                {
                    audioOutputDeviceName = sharedData.Values["AudioOutputDeviceName"];
                }
                return audioOutputDeviceName;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                // Same null-to-empty rule as AudioInputDeviceName.
                if (value == null)
                {
                    // pass value set if device name not supported
                    value = string.Empty;
                }
                if (value.Length > MAX_NAME_LENGTH)
                {
                    throw new ArgumentOutOfRangeException("AudioOutputDeviceName", "Audio output device name is too long");
                }

                SetProperty("AudioOutputDeviceName", value);
            }
        }

        /// <summary>
        /// Is the call control device name supported by the applications?
        /// </summary>
        /// <value>True if the call control device is supported, False otherwise.</value>
        public bool IsCallControlDeviceNameSupported
        {
            get
            {
                bool isCallControlDeviceNameSupported = false;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("IsCallControlDeviceNameSupported"))
                {
                    isCallControlDeviceNameSupported = Convert.ToBoolean(sharedData.Values["IsCallControlDeviceNameSupported"]);
                }
                return isCallControlDeviceNameSupported;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SetProperty("IsCallControlDeviceNameSupported", value.ToString());
            }
        }

        /// <summary>
        /// Call Control device name
        /// </summary>
        /// <value>Name of the call control</value>
        /// <exception cref="System.ArgumentOutOfRangeException">Length of name is longer than MAX_NAME_LENGTH</exception>
        public string CallControlDeviceName
        {
            get
            {
                string callControlDeviceName = null;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("CallControlDeviceName"))
                {
                    callControlDeviceName = sharedData.Values["CallControlDeviceName"];
                }
                return callControlDeviceName;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                // Same null-to-empty rule as AudioInputDeviceName.
                if (value == null)
                {
                    // pass value set if device name not supported
                    value = string.Empty;
                }
                if (value.Length > MAX_NAME_LENGTH)
                {
                    throw new ArgumentOutOfRangeException("CallControlDeviceName", "Call control device name is too long");
                }

                SetProperty("CallControlDeviceName", value);
            }
        }

        /// <summary>
        /// Set the softphone presence of the companion application
        /// </summary>
        /// <value>True if the spftphone should synchronize its presence with the SetPresence API</value>
        public bool SetPresenceEnabled
        {
            get
            {
                bool setPresenceEnabled = false;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("SetPresenceEnabled"))
                {
                    setPresenceEnabled = Convert.ToBoolean(sharedData.Values["SetPresenceEnabled"]);
                }
                return setPresenceEnabled;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SetProperty("SetPresenceEnabled", value.ToString());
            }
        }

        /// <summary>
        /// Set console logging status.
        /// Used to change the console/file output between verbose debugging and limited error logging
        /// </summary>
        /// <value>True if verbose logging is enabled</value>
        public bool VerboseLoggingEnabled
        {
            get
            {
                bool verboseLoggingEnabled = false;
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SerializedSharedData sharedData = GetDataCopy();
                if (sharedData != null && sharedData.Values.ContainsKey("VerboseLoggingEnabled"))
                {
                    verboseLoggingEnabled = Convert.ToBoolean(sharedData.Values["VerboseLoggingEnabled"]);
                }
                return verboseLoggingEnabled;
            }
            set
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                SetProperty("VerboseLoggingEnabled", value.ToString());
            }
        }

        #endregion

    }
}
