/*
 * Holds a process-wide logger and app-setting reader in static properties; both stay null until
 * SetLogger and SetAppSettingReader are called, so those calls must come before any use.
 */
using AuraPlugin.Types.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace AuraPlugin.Shared
{
    [ExcludeFromCodeCoverage]
    public static class SharedFactoryObject
    {
        public static IAuraLogger logger { get; private set; }
        public static IAppSettingReader appSettingReader { get; private set; }

        public static void SetLogger(IAuraLogger _logger)
        {
            logger = _logger;
        }

        public static void SetAppSettingReader(IAppSettingReader _appSettingReader)
        {
            appSettingReader = _appSettingReader;
        }
    }
}
