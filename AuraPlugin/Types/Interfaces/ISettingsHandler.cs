/*
 * Stores, checks and loads login settings, and raises onConfigurationChanged with SIP
 * configuration data. SaveLoginDetails takes the runtime data source as a parameter, and its save
 * flag defaults to true.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;
using System;

namespace AuraPlugin.Types.Interfaces
{
    public interface ISettingsHandler
    {
        event EventHandler<SipConfigChangedData> onConfigurationChanged;
        void ClearLoginDetails();
        bool IsSameUserAlreadyLoggedIn(LoginRequestData loginRequestData);
        void SaveLoginDetails(LoginRequestData loginRequestData, IRuntimeData runtimeData, bool save = true);
        bool LoadSettings();
    }
}
