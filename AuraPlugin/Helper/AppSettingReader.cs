/*
 * Resolves the plugin's runtime settings on each call. Ports, debug menus and the log directory
 * look first at command-line options, then at appSettings in the config file, then at built-in
 * defaults. Nothing is cached: config is read through ConfigurationManager every time, so changes
 * to appSettings show up on the next call. The numeric log settings come only from config; they
 * are raised to lower limits, and unparsable values take defaults. SetCommandLineArgs must be
 * called before the option lookups for options to have any effect.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace AuraPlugin.Helper
{
    /// <summary>
    /// Reads the program's settings: command-line options first, then App.config appSettings, then defaults.
    /// </summary>
    public class AppSettingReader : IAppSettingReader
    {
        // command-line options
        private const string PortsArg = "--auraPorts=";
        private const string DebugMenusArg = "--showDebugMenus=";
        private const string LoggerPathArg = "--auraLoggerPath=";

        // App.config appSettings keys
        private const string AllowedPortsKey = "AllowedPorts";
        private const string ShowDebugMenuKey = "ShowDebugMenu";
        private const string LogFilesDirKey = "LogFilesDir";
        private const string LogFlushTimeKey = "LogFlushTime";
        private const string HowManyLogFilesKey = "HowManyLogFiles";
        private const string PerLogFileSizeKey = "PerLogFileSize";
        private const string MinimumSpaceNeededForLoggingKey = "MinimumSpaceNeededForLogging";
        private const string SdkClientLogEnabledKey = "AvayaSdkClientLogEnabled";
        private const string SdkClientLogLevelKey = "AvayaSdkClientLogLevel";

        // defaults and lower limits of the log settings
        private const int DefaultLogFlushTimeInSec = 5;
        private const int MinLogFlushTimeInSec = 5;
        private const int DefaultLogFilesToHold = 10;
        private const int MinLogFilesToHold = 5;
        private const int DefaultLogFileSizeLimitKb = 5 * 1024;
        private const int MinLogFileSizeLimitKb = 1024;
        private const int DefaultMinimumDriveSpaceGb = 10;
        private const int MinMinimumDriveSpaceGb = 2;
        private const int KbPerGb = 1024 * 1024;
        /// <summary>
        /// Integer division gives 2047, so the GB-to-KB product stays at most 2047 * 1048576 =
        /// 2146435072, inside int range.
        /// </summary>
        private const int MaxMinimumDriveSpaceGb = int.MaxValue / KbPerGb;
        private const int DefaultSdkLogLevel = 0;

        private const string DefaultLoggerSubDir = "TelraRio\\logs\\AuraPluginLogs";

        public int DefaultPort { get; } = 60000;

        public string[] CommandLineArgs { get; private set; } = new string[0];

        public void SetCommandLineArgs(string[] args)
        {
            // Null is replaced with an empty array, so GetCommandLineValue can enumerate without a
            // null check.
            CommandLineArgs = args ?? new string[0];
        }

        public List<int> AllowedPorts()
        {
            // Command-line ports win only if at least one parses as valid, so "--auraPorts=abc"
            // falls through to config. For example, config "9999,10100" with no option gives
            // [9999, 10100].
            var ports = ParsePorts(GetCommandLineValue(PortsArg));
            if (!ports.Any())
            {
                ports = ParsePorts(GetConfigValue(AllowedPortsKey));
            }
            if (!ports.Any())
            {
                // Reached when neither source gives a valid port, so the returned list is never
                // empty.
                ports.Add(DefaultPort);
            }
            return ports;
        }

        public bool EnableDebugMenus()
        {
            // bool.TryParse accepts "true" or "false" in any case. It fails on null or on text
            // such as "yes" or "1", which then move on to the next source.
            if (bool.TryParse(GetCommandLineValue(DebugMenusArg), out bool fromArgs))
            {
                return fromArgs;
            }
            if (bool.TryParse(GetConfigValue(ShowDebugMenuKey), out bool fromConfig))
            {
                return fromConfig;
            }
            return false;
        }

        public string GetLoggerDirectory()
        {
            var fromArgs = GetCommandLineValue(LoggerPathArg);
            // An empty or whitespace-only value, such as "--auraLoggerPath=", counts as not given.
            if (!string.IsNullOrWhiteSpace(fromArgs))
            {
                return fromArgs;
            }
            var fromConfig = GetConfigValue(LogFilesDirKey);
            if (!string.IsNullOrWhiteSpace(fromConfig))
            {
                return fromConfig;
            }
            // the roaming AppData folder (LogDirectoryUtility.GetAppDataRoamingDirPath() on Windows)
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DefaultLoggerSubDir);
        }

        public AuraLoggerConfig GetLoggerConfig()
        {
            // The value is parsed and limited in GB first, then capped so the later multiplication
            // cannot overflow. For example, "5" gives 5242880 KB, "1" is raised to 2, and "99999"
            // is capped at 2047.
            int minimumDriveSpaceGb = Math.Min(
                GetConfigNumber(MinimumSpaceNeededForLoggingKey, DefaultMinimumDriveSpaceGb, MinMinimumDriveSpaceGb),
                MaxMinimumDriveSpaceGb);

            return new AuraLoggerConfig
            {
                LogFlushTimeInSec = GetConfigNumber(LogFlushTimeKey, DefaultLogFlushTimeInSec, MinLogFlushTimeInSec),
                LogFilesToHold = GetConfigNumber(HowManyLogFilesKey, DefaultLogFilesToHold, MinLogFilesToHold),
                LogFileSizeLimitKb = GetConfigNumber(PerLogFileSizeKey, DefaultLogFileSizeLimitKb, MinLogFileSizeLimitKb),
                MinimumDriveSpaceKb = minimumDriveSpaceGb * KbPerGb
            };
        }

        public (bool, int) SDKLogSettingFromConfigFile()
        {
            // On failure TryParse leaves enabled false, so a missing or unparsable flag reads as
            // disabled.
            bool.TryParse(GetConfigValue(SdkClientLogEnabledKey), out bool enabled);

            int level = DefaultSdkLogLevel;
            // The level must both parse and name a defined LogLevel value; otherwise it stays 0.
            if (int.TryParse(GetConfigValue(SdkClientLogLevelKey), out int configLevel) && Enum.IsDefined(typeof(LogLevel), configLevel))
            {
                level = configLevel;
            }
            return (enabled, level);
        }

        /// <summary>
        /// Value of the command-line option "--name=value", or null when it is not given.
        /// </summary>
        private string GetCommandLineValue(string option)
        {
            // Matching is by case-insensitive prefix and the first matching arg wins, so
            // "--AURAPORTS=1" matches too. Null entries are skipped.
            var arg = CommandLineArgs.FirstOrDefault(c => c != null && c.StartsWith(option, StringComparison.OrdinalIgnoreCase));
            // Everything after the option text is returned trimmed, so an arg equal to the bare
            // option gives an empty string, not null.
            return arg?.Substring(option.Length).Trim();
        }

        private static string GetConfigValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// A whole number from the config: the default when missing or not a number, the lower limit when below it.
        /// </summary>
        private static int GetConfigNumber(string key, int defaultValue, int minValue)
        {
            if (!int.TryParse(GetConfigValue(key), out int value))
            {
                return defaultValue;
            }
            // Only the lower bound is enforced here: "1" with minimum 5 gives 5, while "99" stays
            // 99.
            return Math.Max(value, minValue);
        }

        private static List<int> ParsePorts(string ports)
        {
            var result = new List<int>();
            if (string.IsNullOrWhiteSpace(ports))
            {
                return result;
            }
            foreach (var port in ports.Split(','))
            {
                // Each piece is trimmed and kept only if it falls in 1..65535, so "9999,
                // 0,abc,70000" yields [9999]. Order and duplicates are preserved.
                if (int.TryParse(port.Trim(), out int value) && value > 0 && value <= 65535)
                {
                    result.Add(value);
                }
            }
            return result;
        }
    }
}
