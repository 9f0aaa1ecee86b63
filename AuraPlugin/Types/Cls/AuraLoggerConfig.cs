namespace AuraPlugin.Types.Cls
{
    /// <summary>
    /// Log file settings read from App.config by the app setting reader.
    /// </summary>
    public class AuraLoggerConfig
    {
        /// <summary>
        /// Units are in the names: seconds for the flush time, kilobytes for the size and space
        /// limits.
        /// </summary>
        public int LogFlushTimeInSec { get; set; }
        public int LogFilesToHold { get; set; }
        public int LogFileSizeLimitKb { get; set; }
        public int MinimumDriveSpaceKb { get; set; }
    }
}
