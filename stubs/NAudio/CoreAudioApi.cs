// Stand-in for NAudio's Windows audio endpoint layer (NAudio.CoreAudioApi), used on builds that are not
// on Windows, where the real one needs ole32.dll. Only the members that AuraPlugin calls: the device
// enumerator keeps the notification clients registered with it; device changes reach them through
// IMMNotificationClient, as Windows sends them.
using System;
using System.Collections.Generic;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render,
        Capture,
        All
    }

    public enum Role
    {
        Console,
        Multimedia,
        Communications
    }

    [Flags]
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = 15
    }

    public struct PropertyKey
    {
        public Guid formatId;
        public int propertyId;

        public PropertyKey(Guid formatId, int propertyId)
        {
            this.formatId = formatId;
            this.propertyId = propertyId;
        }
    }

    public class MMDeviceEnumerator : IDisposable
    {
        private readonly List<IMMNotificationClient> clients = new List<IMMNotificationClient>();

        public int RegisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            clients.Add(client);
            return 0;
        }

        public void Dispose()
        {
            clients.Clear();
        }
    }
}

namespace NAudio.CoreAudioApi.Interfaces
{
    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, DeviceState newState);
        void OnDeviceAdded(string pwstrDeviceId);
        void OnDeviceRemoved(string deviceId);
        void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId);
        void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key);
    }
}
