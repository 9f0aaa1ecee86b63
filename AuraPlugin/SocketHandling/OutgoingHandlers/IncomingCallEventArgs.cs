/*
 * Event data holding the AppCall for an incoming call; the call is set in the constructor and
 * read-only afterwards.
 */
using AuraPlugin.Types.Cls.sdk_classes;
using System;
using static System.Net.Mime.MediaTypeNames;

namespace AuraPlugin.SocketHandling.OutgoingHandlers
{
    public class IncomingCallEventArgs : EventArgs
    {
        public AppCall incomingCall { get; private set; }
        public IncomingCallEventArgs(AppCall incomingCall)
        {
            this.incomingCall = incomingCall;
        }
    }
  
}
