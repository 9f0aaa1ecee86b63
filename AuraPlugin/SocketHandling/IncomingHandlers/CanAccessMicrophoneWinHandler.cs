/*
 * Probes microphone access by opening a NAudio WaveInEvent at 44100 Hz mono, starting a recording
 * and disposing the device straight away, then replying with the outcome. An exception thrown
 * while creating, configuring or starting the device counts as no access and sets a Forbidden
 * code. When no exception is thrown, the code stays OK.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using NAudio.Wave;
using System;

namespace AuraPlugin.SocketHandling.IncomingHandlers
{
    public class CanAccessMicrophoneWinHandler : IRequestTypeHandler
    {
        public ISdkCallFeature sdkCallHandling { get; set; }
        public string RequestType { get; } = RequestTypes.CanAccessMicrophoneWin;

        public bool IsMatchingHandler(WebSocketRequest request)
        {
            return request.type == RequestType;
        }

        public void HandleRequest(System.Action<WebSocketResponse> reply, WebSocketRequest request)
        {
            // Declared outside the try block so that the finally block can dispose the device even
            // when StartRecording throws.
            WaveInEvent waveIn = null;
            bool isSuccess = false;
            WebSocketResponseStatusCode code = WebSocketResponseStatusCode.OK;
            try
            {
                waveIn = new WaveInEvent();
                waveIn.WaveFormat = new WaveFormat(44100, 1);
                waveIn.StartRecording();
                isSuccess = true;
            }
            catch (Exception)
            {
                isSuccess = false;
                code = WebSocketResponseStatusCode.Forbidden;
            }
            finally
            {
                // The device is null only when the constructor itself threw. In every other case
                // it is released here, so the probe leaves no capture open.
                if (waveIn != null)
                {
                    waveIn.Dispose();
                    waveIn = null;
                }
            }
            var message = isSuccess ? "Can access Microphone" : "Can not access Microphone.";
            // The reply is sent after the finally block, so the device is already disposed when
            // the client hears the result.
            reply(WebSocketResponse.WithSuccessAndMessage(request.requestId, isSuccess, message, WebSocketResponseStatusCode.OK).WithCode(code));
        }
    }
}
