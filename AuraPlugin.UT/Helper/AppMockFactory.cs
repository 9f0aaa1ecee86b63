using Moq;
using AuraPlugin.Types.Interfaces;
using System.Collections.Generic;

namespace AuraPlugin.UT.Helper
{
    public static class AppMockFactory
    {
        public static Mock<IAppStatus> GetAppStatusMock(Types.Enums.LoginStatus loginStats)
        {
            Mock<IAppStatus> appStatus = new Mock<IAppStatus>();
            appStatus.Setup(x => x.LoginStatus).Returns(loginStats);
            return appStatus;
        }

        public static Mock<ISdkLoginFeature> GetSdkLoginFeature()
        {
            var sdkLoginFeature = new Mock<ISdkLoginFeature>();           
            return sdkLoginFeature;
        }

        public static Mock<IRuntimeData> GetRuntimeData(Dictionary<string, string> dic = null)
        {
            var runtimeData = new Mock<IRuntimeData>();
            if (dic != null)
            {
                runtimeData.Setup(c => c.GetKey(It.IsAny<string>())).Returns<string>((c) => { return dic[c]; });
                runtimeData.Setup(c => c.GetAllConfig()).Returns(dic);
            }
            return runtimeData;
        }

        public static Mock<ISettingsHandler> GetSettingsHandler()
        {
            var settings = new Mock<ISettingsHandler>();
            return settings;
        }

        public static Mock<ISdkBaseOperations> GetSDKBaseOperations()
        {
            var socketOp = new Mock<ISdkBaseOperations>();
            return socketOp;
        }


        public static Mock<IAppSettingReader> GetAppSettingReader()
        {
            var appSetting = new Mock<IAppSettingReader>();
            return appSetting;
        }
    }
}
