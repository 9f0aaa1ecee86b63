/*
 * Receives Windows Core Audio endpoint notifications through NAudio's IMMNotificationClient and
 * re-raises device additions, removals and default-device changes as .NET events that carry only
 * the device id. State changes and property changes raise no event and are only written to the
 * console.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;

namespace AuraPlugin.SocketHandling
{
    public class DeviceChangeNotifier : IMMNotificationClient
    {
        public event EventHandler<string> OnDeviceAdded;
        public event EventHandler<string> OnDeviceRemoved;
        public event EventHandler<string> OnDefaultDeviceChanged;

        void IMMNotificationClient.OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            Console.WriteLine("IMMNotificationClient.OnDeviceStateChanged");

        }

        void IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId)
        {
            OnDeviceAdded?.Invoke(this, pwstrDeviceId);
        }

        void IMMNotificationClient.OnDeviceRemoved(string deviceId)
        {
            OnDeviceRemoved?.Invoke(this, deviceId);
        }

        void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // Only the Communications role is forwarded, for either data flow, so subscribers
            // cannot tell a playback default from a recording default. Console and Multimedia role
            // changes are dropped.
            if(role == Role.Communications)
            {
                OnDefaultDeviceChanged?.Invoke(this, defaultDeviceId);
            }
        }

        void IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            Console.WriteLine("IMMNotificationClient.OnPropertyValueChanged");
        }
    }
}
