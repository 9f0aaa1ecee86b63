/*
 * Tests AppSettingReader against the real appSettings of the test host's configuration file. Each
 * test writes its values through SetAppSetting, and Cleanup blanks them so no test sees another's
 * settings. The reader queries ConfigurationManager on every call instead of caching, so a fresh
 * instance per test plus a rewritten config file is enough to steer each case. The cases cover
 * pure defaults, values used as given, values raised to their lower limits, unparsable values
 * replaced by defaults, and command-line options overriding config.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using AuraPlugin;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using System.Linq;
using System;
using System.Configuration;
using System.Collections.Generic;
using AuraPlugin.Helper;
using System.IO;

namespace AuraPlugin.UT.Others
{
    [TestClass]
    public class AppSettingReader_Test
    {
        /// <summary>
        /// Static, but reassigned in Setup before every test, so each test starts with an empty
        /// command-line args array.
        /// </summary>
        private static IAppSettingReader instance;

        [TestInitialize]
        public void Setup()
        {
            instance = new AppSettingReader();
        }

        // Mono's ConfigurationManager.AppSettings is read-only and its RefreshSection does nothing: write the settings
        // through the configuration file and drop Mono's cached copy of it (no such field on .NET Framework).
        private static void SetAppSetting(string key, string value)
        {
            // ConfigurationUserLevel.None opens the executable's own config file, the same file
            // AppSettings reads from.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            // An existing key is updated in place instead of added again, so repeated calls with
            // one key leave a single entry.
            if (settings[key] == null)
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }
            // Modified writes only the changed entries back to disk. Without the refresh and the
            // cache drop below, AppSettings would keep serving the values loaded before the save.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
            // Both lookups are null-conditional, so where these fields do not exist the reflection
            // step does nothing and only RefreshSection takes effect.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", flags)?.GetValue(null);
            configSystem?.GetType().GetField("cfg", flags)?.SetValue(configSystem, null);
        }

        [TestCleanup]
        public void Cleanup()
        {
            // The count is read once, and Keys[i] is re-read on each pass because each
            // SetAppSetting reloads the settings. Values are only overwritten, never removed, so
            // the index stays valid.
            for (int i = 0, cnt = ConfigurationManager.AppSettings.Keys.Count; i < cnt; i++)
            {
                var key = ConfigurationManager.AppSettings.Keys[i].ToString();
                // This is the only key whose value is left untouched.
                if (string.Equals(key, "TestProjectRetargetTo35Allowed"))
                {
                    continue;
                }
                // Whether the blanked value reads back as null or empty, every reader method
                // treats it as missing and uses its default.
                SetAppSetting(key, null);
            }
        }

        [TestMethod("No Config and No Command line args defined")]
        public void NoConfigNoCmdArgsCheck()
        {
            // Without a SetCommandLineArgs call the args array is empty, so every option lookup
            // falls through to config and then to the defaults.
            Assert.IsFalse(instance.CommandLineArgs.Any());

            var expectedPorts = new List<int> { instance.DefaultPort };
            CollectionAssert.AreEqual(expectedPorts, instance.AllowedPorts());

            Assert.IsFalse(instance.EnableDebugMenus());

            // Must match the reader's fallback exactly: the roaming AppData folder joined with the
            // fixed subfolder.
            var expectedLoggerDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelraRio\\logs\\AuraPluginLogs");
            Assert.AreEqual(expectedLoggerDir, instance.GetLoggerDirectory());

            // 1024 * 1024 * 10 is 10 GB expressed in KB, 10485760.
            var expectedLoggerConfig = new AuraLoggerConfig
            {
                LogFlushTimeInSec = 5,
                LogFilesToHold = 10,
                LogFileSizeLimitKb = 5120,
                MinimumDriveSpaceKb = 1024 * 1024 * 10
            };
            var actualLoggerConfig = instance.GetLoggerConfig();

            // The fields are compared one by one, so the check does not depend on how
            // AuraLoggerConfig implements equality.
            Assert.IsTrue(
                expectedLoggerConfig.LogFlushTimeInSec == actualLoggerConfig.LogFlushTimeInSec &&
                expectedLoggerConfig.LogFilesToHold == actualLoggerConfig.LogFilesToHold &&
                expectedLoggerConfig.LogFileSizeLimitKb == actualLoggerConfig.LogFileSizeLimitKb &&
                expectedLoggerConfig.MinimumDriveSpaceKb == actualLoggerConfig.MinimumDriveSpaceKb
            );

            // Missing keys give false, the value TryParse leaves on failure, and level 0.
            var(sdkEnabled, sdkLevel) = instance.SDKLogSettingFromConfigFile();
            Assert.IsFalse(sdkEnabled);
            Assert.AreEqual(0, sdkLevel);
        }

        [TestMethod("Have values in config")]
        public void ValidValuesInConfig()
        {
            // Written as "9999,10100,10200". The parse keeps order, and CollectionAssert.AreEqual
            // is order-sensitive.
            var expectedPorts = new List<int> { 9999, 10100, 10200 };
            SetAppSetting("AllowedPorts", string.Join(",", expectedPorts));
            SetAppSetting("ShowDebugMenu", "true");
            SetAppSetting("LogFilesDir", "dummy-log-dir");
            SetAppSetting("LogFlushTime", "10");
            SetAppSetting("HowManyLogFiles", "99");
            SetAppSetting("PerLogFileSize", "2000");
            SetAppSetting("MinimumSpaceNeededForLogging", "5");
            SetAppSetting("AvayaSdkClientLogLevel", "3");
            SetAppSetting("AvayaSdkClientLogEnabled", "true");

            CollectionAssert.AreEqual(expectedPorts, instance.AllowedPorts());
            Assert.IsTrue(instance.EnableDebugMenus());
            Assert.AreEqual("dummy-log-dir", instance.GetLoggerDirectory());

            var actualLoggerConfig = instance.GetLoggerConfig();
            Assert.AreEqual(10, actualLoggerConfig.LogFlushTimeInSec);
            Assert.AreEqual(99, actualLoggerConfig.LogFilesToHold);
            Assert.AreEqual(2000, actualLoggerConfig.LogFileSizeLimitKb);
            // The config value is in GB, so 5 becomes 5 * 1048576 = 5242880 KB.
            Assert.AreEqual(1024 * 1024 * 5, actualLoggerConfig.MinimumDriveSpaceKb);

            var(sdkEnabled, sdkLevel) = instance.SDKLogSettingFromConfigFile();
            Assert.IsTrue(sdkEnabled);
            Assert.AreEqual(3, sdkLevel);
        }

        [TestMethod("Have out of Range Values")]
        public void OutOfRangeConfigForLog()
        {
            // Each value is below its lower limit: a 1 s flush is raised to 5, 1 file to 5, 512 KB
            // to 1024, and 1 GB to 2 GB.
            SetAppSetting("LogFlushTime", "1");
            SetAppSetting("HowManyLogFiles", "1");
            SetAppSetting("PerLogFileSize", "512");
            SetAppSetting("MinimumSpaceNeededForLogging", "1");
            SetAppSetting("AvayaSdkClientLogEnabled", "true");
            // 33 is expected not to name a LogLevel member, so the level falls back to 0 while
            // enabled still reads true.
            SetAppSetting("AvayaSdkClientLogLevel", "33");

            var actualLoggerConfig = instance.GetLoggerConfig();
            Assert.AreEqual(5, actualLoggerConfig.LogFlushTimeInSec);
            Assert.AreEqual(5, actualLoggerConfig.LogFilesToHold);
            Assert.AreEqual(1024, actualLoggerConfig.LogFileSizeLimitKb);
            Assert.AreEqual(1024 * 1024 * 2, actualLoggerConfig.MinimumDriveSpaceKb);

            var(sdkEnabled, sdkLevel) = instance.SDKLogSettingFromConfigFile();
            Assert.IsTrue(sdkEnabled);
            Assert.AreEqual(0, sdkLevel);
        }

        [TestMethod("Default value will be used when given value in config is not covnvertable to number")]
        public void NonNumberToDefaultValue()
        {
            // Non-numeric strings fail int.TryParse and take the default, not the lower limit: 5
            // s, 10 files, 5120 KB, 10 GB. A trailing unit such as "kb" or "GB" is not stripped,
            // so "512kb" also fails.
            SetAppSetting("LogFlushTime", "One");
            SetAppSetting("HowManyLogFiles", "One");
            SetAppSetting("PerLogFileSize", "512kb");
            SetAppSetting("MinimumSpaceNeededForLogging", "1GB");
            SetAppSetting("AvayaSdkClientLogEnabled", "true");
            // -99 parses as an int but is expected to fail the LogLevel check, giving 0.
            SetAppSetting("AvayaSdkClientLogLevel", "-99");

            var actualLoggerConfig = instance.GetLoggerConfig();
            Assert.AreEqual(5, actualLoggerConfig.LogFlushTimeInSec);
            Assert.AreEqual(10, actualLoggerConfig.LogFilesToHold);
            Assert.AreEqual(1024 * 5, actualLoggerConfig.LogFileSizeLimitKb);
            Assert.AreEqual(1024 * 1024 * 10, actualLoggerConfig.MinimumDriveSpaceKb);

            var(sdkEnabled, sdkLevel) = instance.SDKLogSettingFromConfigFile();
            Assert.IsTrue(sdkEnabled);
            Assert.AreEqual(0, sdkLevel);
        }

        [TestMethod("Command Line Args take over the Config")]
        [Priority(1)]
        public void CommandLineOnPriority()
        {
            var expectedPortFromConfig = new List<int> { 9999, 10100, 10200 };
            SetAppSetting("AllowedPorts", string.Join(",", expectedPortFromConfig));
            SetAppSetting("ShowDebugMenu", "true");
            SetAppSetting("LogFilesDir", "dummy-log-dir");
            SetAppSetting("LogFlushTime", "10");
            SetAppSetting("HowManyLogFiles", "99");
            SetAppSetting("PerLogFileSize", "2000");
            SetAppSetting("MinimumSpaceNeededForLogging", "5");

            var expectedPortsFromCmdArgs = new List<int> { 8888, 8989, 9000 };
            // Option prefixes match case-insensitively, and the text after '=' is trimmed before
            // use.
            instance.SetCommandLineArgs(new string[]
            {
                "--auraPorts="+string.Join(",", expectedPortsFromCmdArgs),
                "--showDebugMenus=false",
                "--auraLoggerPath=log-dir-from-cmd-args"
            });
            // Each option overrides the config value written above, including "false" over "true"
            // for the debug menus.
            CollectionAssert.AreEqual(expectedPortsFromCmdArgs, instance.AllowedPorts());
            Assert.IsFalse(instance.EnableDebugMenus());
            Assert.AreEqual("log-dir-from-cmd-args", instance.GetLoggerDirectory());
        }
    }
}
