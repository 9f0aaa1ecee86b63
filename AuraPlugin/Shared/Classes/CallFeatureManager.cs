/*
 * Holds one shared CallFeatureManager and a static CallFeatureService reference, and offers a
 * toggle for Send All Calls plus a UI notification when its status changes. The service reference
 * must be assigned to CallFeatureServiceInstance before RegisterForCallFeatureServiceEvents or
 * SendAllCalls is called; while it is null, both return without doing anything. Once registered,
 * the service's SendAllCallsStatusChanged event is relayed as UpdateSACUIEvent, while availability
 * changes are only logged.
 */
using Avaya.ClientServices;
using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable
namespace AuraPlugin.Shared.Classes
{
    [ExcludeFromCodeCoverage]
    internal class CallFeatureManager
    {
        public static CallFeatureService CallFeatureServiceInstance;
        public static CallFeatureManager CallFeatureManagerInstance;

        public event EventHandler UpdateSACUIEvent;

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards; because
        /// the field is public, it can also be assigned directly.
        /// </summary>
        public static CallFeatureManager GetInstance()
        {
            if (CallFeatureManagerInstance == null)
            {
                CallFeatureManagerInstance = new CallFeatureManager();
            }
           
            return CallFeatureManagerInstance;
        }

        public void SendAllCalls()
        {

            if (CallFeatureServiceInstance != null)
            {
                if (CallFeatureServiceInstance.SendAllCallsCapability.Allowed)
                {
                   
                        // Requests the opposite of the current state: when SendAllCallsEnabled is
                        // true it asks for false, otherwise for true. The completion delegates do
                        // nothing with the FeatureException they receive.
                        if (CallFeatureServiceInstance.SendAllCallsEnabled)
                        {
                            CallFeatureServiceInstance.EnableSendAllCalls(false, delegate (FeatureException exception)
                            {
                            });
                        }

                        else
                        {
                            CallFeatureServiceInstance.EnableSendAllCalls(true, delegate (FeatureException exception)
                            {
                            });
                        }
                    
                }

                else
                {
                    SharedFactoryObject.logger.LogWarning("Send all calls not allowed");
                }
            }

        }

        public void RegisterForCallFeatureServiceEvents()
        {
            if (CallFeatureServiceInstance != null)
            {
                CallFeatureServiceInstance.CallFeatureServiceAvailable += new EventHandler(CallFeatureServiceAvailable);
                CallFeatureServiceInstance.CallFeatureServiceUnavailable += new EventHandler(CallFeatureServiceUnavailable);
                CallFeatureServiceInstance.SendAllCallsStatusChanged += new EventHandler<ExtensionToggleFeatureEventArgs>(SendAllCallsStatusChanged);
            }
        }

        public void UnregisterFromCallFeatureServiceEvents()
        {
            if (CallFeatureServiceInstance != null)
            {
                // Removing a freshly built delegate works because delegates compare equal by
                // target and method. So this must run on the same instance that registered, with
                // the same service still assigned.
                CallFeatureServiceInstance.CallFeatureServiceAvailable -= new EventHandler(CallFeatureServiceAvailable);
                CallFeatureServiceInstance.CallFeatureServiceUnavailable -= new EventHandler(CallFeatureServiceUnavailable);
                CallFeatureServiceInstance.SendAllCallsStatusChanged -= new EventHandler<ExtensionToggleFeatureEventArgs>(SendAllCallsStatusChanged);
            }
        }

        public static void CallFeatureServiceAvailable(object sender, EventArgs e)
        {
            SharedFactoryObject.logger.LogWarning("CallFeature Service Available");
        }

        public static void CallFeatureServiceUnavailable(object sender, EventArgs e)
        {
            SharedFactoryObject.logger.LogWarning("CallFeature Service Unavailable");
        }

        public void SendAllCallsStatusChanged(object sender, ExtensionToggleFeatureEventArgs e)
        {

            // The event field is null when nothing has subscribed. The service's event arguments
            // are not passed on; listeners receive EventArgs.Empty.
            if(UpdateSACUIEvent != null)
            {
                UpdateSACUIEvent(this,EventArgs.Empty);
            }
        }
    }
}
