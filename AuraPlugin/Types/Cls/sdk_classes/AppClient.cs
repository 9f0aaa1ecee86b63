using Avaya.ClientServices;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppClient
    {
        #region SDK

        private Client _client;

        public AppClient()
        {
        }

        public AppClient(Client client)
        {
            _client = client;
        }

        public static AppClient FromSDK(Client user)
        {
            if (user == null) { return null; };
            return new AppClient(user);
        }
        public Client ToSdk() { return _client; }

        #endregion
    }
}
