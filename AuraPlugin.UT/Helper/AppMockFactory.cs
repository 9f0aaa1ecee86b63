/*
 * Builds Moq mocks of the plugin's interfaces for unit tests; each method returns a fresh mock so
 * a test can add its own setups, and only the app-status and runtime-data mocks come with
 * behaviour already set.
 */
using Moq;
using AuraPlugin.Types.Interfaces;
using System.Collections.Generic;

namespace AuraPlugin.UT.Helper
{
    public static class AppMockFactory
    {
        public static Mock<IAppStatus> GetAppStatusMock(Types.Enums.LoginStatus loginStatus)
        {
            Mock<IAppStatus> appStatus = new Mock<IAppStatus>();
            // A test can still change this by calling Setup again on the returned mock, because a
            // later setup for the same member replaces the earlier one.
            appStatus.Setup(x => x.LoginStatus).Returns(loginStatus);
            return appStatus;
        }

        public static Mock<ISdkLoginFeature> GetSdkLoginFeature()
        {
            return new Mock<ISdkLoginFeature>();
        }

        public static Mock<IRuntimeData> GetRuntimeData(Dictionary<string, string> dic = null)
        {
            var runtimeData = new Mock<IRuntimeData>();
            if (dic != null)
            {
                // Lookups go straight to the dictionary indexer, so a key missing from dic throws
                // KeyNotFoundException rather than returning null; without dic the loose mock
                // returns null for every key.
                runtimeData.Setup(c => c.GetKey(It.IsAny<string>())).Returns<string>((c) => { return dic[c]; });
                runtimeData.Setup(c => c.GetAllConfig()).Returns(dic);
            }
            return runtimeData;
        }

        public static Mock<ISettingsHandler> GetSettingsHandler()
        {
            return new Mock<ISettingsHandler>();
        }

        public static Mock<ISdkBaseOperations> GetSDKBaseOperations()
        {
            return new Mock<ISdkBaseOperations>();
        }


        public static Mock<IAppSettingReader> GetAppSettingReader()
        {
            return new Mock<IAppSettingReader>();
        }
    }
}
