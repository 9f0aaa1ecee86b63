/*
 * Holds an Avaya SDK Client without copying any of its data, so other code can pass an app-side
 * type and recover the SDK object through ToSdk.
 */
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

        public static AppClient FromSDK(Client client)
        {
            if (client == null) { return null; };
            return new AppClient(client);
        }
        public Client ToSdk() { return _client; }

        #endregion
    }
}
