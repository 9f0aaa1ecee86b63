/*
 * Gives ports, logging settings and debug options. Command-line arguments are stored through
 * SetCommandLineArgs and then read back through CommandLineArgs.
 */
using AuraPlugin.Types.Cls;
using System.Collections.Generic;

namespace AuraPlugin.Types.Interfaces
{
    public interface IAppSettingReader
    {
        int DefaultPort { get; }
        string[] CommandLineArgs { get; }
        void SetCommandLineArgs(string[] args);
        List<int> AllowedPorts();
        bool EnableDebugMenus();
        string GetLoggerDirectory();
        AuraLoggerConfig GetLoggerConfig();
        (bool, int) SDKLogSettingFromConfigFile();
    }
}
