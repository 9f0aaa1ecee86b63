/*
 * Tests the hold-call request handler against a mocked SDK call feature whose call ID picks the
 * outcome: 1 finds no call, 2 finds a call whose hold is denied, 3 finds a call whose hold fails,
 * and any other ID holds successfully. ClassInitialize builds the mock, the handler and a base
 * request once and stores them in static fields shared by every test. Each test gives
 * ConvertObjectToTypeAgain the base request and a lambda that sets its own requestId and callId,
 * runs the handler, and checks the response inside the callback it hands over.
 */
using System;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using AuraPlugin.UT.Helper;
using Moq;
using Newtonsoft.Json.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.SocketHandling.IncomingHandlers;

namespace AuraPlugin.UT.SocketMessages.CallActions
{
    [TestClass]
    public class HoldCallHandler_Test
    {
        static Mock<ISdkCallFeature> sdkCallFeatureMock;
        static IRequestTypeHandler instance;
        static WebSocketRequest request;

        [ClassInitialize]
        public static void Setup( TestContext context )
        {
            sdkCallFeatureMock = new Mock<ISdkCallFeature>();
            // Any int is accepted, and the callId is traced to a result: 1 returns null; 2 gives a
            // call with Allowed false and the InsufficientPermission reason; 3 and above give an
            // allowed call whose underlying Call mock reacts to its ID.
            sdkCallFeatureMock.Setup( c => c.GetCallFromCallId( It.IsAny<int>() ) )
                .Returns<int>( callId => callId == 1 ? null : new AppCall( CallObj( callId ) ) { HoldCapability = new AppCapability { Allowed = callId != 2, DenialReason = CapabilityDenialReason.InsufficientPermission } } );

            // The handler reaches the SDK only through sdkCallHandling, so assigning the mock here
            // keeps every test off a real call feature.
            instance = new HoldCallHandler()
            {
                sdkCallHandling = sdkCallFeatureMock.Object
            };

            // The callId of 1 here is overwritten by each test's lambda before the request reaches
            // the handler.
            request = new WebSocketRequest()
            {
                type = RequestTypes.HoldCall,
                data = new
                {
                    callId = 1
                }
            };
        }

        /// <summary>
        /// Builds the Call behind an AppCall; Hold runs its completion callback at once, within the
        /// Hold call itself, so the handler's response is produced before HandleRequest returns.
        /// </summary>
        private static Call CallObj( int callId )
        {
            var call = new Mock<Call>();
            call.Setup( c => c.Hold( It.IsAny<Action<CallFailureException>>() ) )
                .Callback<Action<CallFailureException>>( cb => cb( callId == 3 ? Mock.Of<CallFailureException>( e => e.Message == "Call Hold Failed" ) : null ) );
            return call.Object;
        }

        [TestMethod( "Is Matching Request Type" )]
        public void MatchingRequestType()
        {
            // Matching relies on the request's type being HoldCall.
            Assert.IsTrue( instance.IsMatchingHandler( request ));
        }

        [TestMethod( "Call not found with ID" )]
        public void CallNotFound()
        {
            string reqId = "not-found";

            // Setup Verification method
            Action<WebSocketResponse> verification = ( res ) =>
            {
                // callId 1 makes the mock return null, so the handler reports a 404 that echoes
                // the ID.
                Assert.AreEqual( "No call found with id: 1", res.data.Value<string>( "message" ) );
                Assert.AreEqual( 404, res.data.Value<int>( "code" ));
                Assert.IsFalse( res.data.Value<bool>( "success" ));
                Assert.AreEqual( reqId, res.responseId );
            };

            // Handle Request
            instance.HandleRequest( ( res ) =>
            {
                verification( res ); // Let handler invoke verification method
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>( request, ( r ) =>
            {
                r.requestId = reqId;
                r.data.callId = 1;
            } ) );
        }

        [TestMethod( "Call found but not allowed" )]
        public void NotAllowed()
        {
            string reqId = "request-number";

            // Setup Verification method
            Action<WebSocketResponse> verification = ( res ) =>
            {
                // callId 2 yields Allowed false, and the denial reason's enum name appears at the
                // end of the message with a 403 code.
                Assert.AreEqual( "Hold is not allowed: InsufficientPermission", res.data.Value<string>( "message" ) );
                Assert.AreEqual( 403, res.data.Value<int>( "code" ) );
                Assert.IsFalse( res.data.Value<bool>( "success" ));
                Assert.AreEqual( reqId, res.responseId );
            };

            // Handle Request
            instance.HandleRequest( ( res ) =>
            {
                verification( res ); // Let handler invoke verification method
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>( request, ( r ) =>
            {
                r.requestId = reqId;
                r.data.callId = 2;
            } ) );
        }

        [TestMethod( "Allowed but failed" )]
        public void ButFailed()
        {
            string reqId = "req-56";

            // Setup Verification method
            Action<WebSocketResponse> verification = ( res ) =>
            {
                // callId 3 makes Hold pass the mocked exception, whose message is returned
                // unchanged along with code 0.
                Assert.AreEqual( "Call Hold Failed", res.data.Value<string>( "message" ) );
                Assert.AreEqual( 0, res.data.Value<int>( "code" ) );
                Assert.IsFalse( res.data.Value<bool>( "success" ) );
                Assert.AreEqual( reqId, res.responseId );
            };

            // Handle Request
            instance.HandleRequest( ( res ) =>
            {
                verification( res ); // Let handler invoke verification method
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>( request, ( r ) =>
            {
                r.requestId = reqId;
                r.data.callId = 3;
            } ) );
        }

        [TestMethod( "Allowed and succeeded" )]
        public void Success()
        {
            string reqId = "unmuted-succes";

            // Setup Verification method
            Action<WebSocketResponse> verification = ( res ) =>
            {
                // callId 4 passes neither of the mock's special cases, so Hold succeeds with a
                // null exception and a 200 response follows.
                Assert.AreEqual( "Call holded.", res.data.Value<string>( "message" ) );
                Assert.AreEqual( 200, res.data.Value<int>( "code" ) );
                Assert.IsTrue( res.data.Value<bool>( "success" ) );
                Assert.AreEqual( reqId, res.responseId );
            };

            // Handle Request
            instance.HandleRequest( ( res ) =>
            {
                verification( res ); // Let handler invoke verification method
            }, TestUtility.ConvertObjectToTypeAgain<WebSocketRequest>( request, ( r ) =>
            {
                r.requestId = reqId;
                r.data.callId = 4;
            } ) );
        }
    }
}
