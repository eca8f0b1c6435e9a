using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using Shell;
using Tools.DeviceConnection.WebRtc.Core;

namespace Tools.DeviceConnection.WebRtc;

/// <summary>
///     Controller for the WebRTC WebView
///     The WebView2 control is on top of the GUI, and allows the management of webRTC connection,
///     the communications with the remote device is done via the signalling controller
/// </summary>
public class WebRtcWebViewController
{
    private const string inputMediaDeviceKind = "audioinput";
    private const string outputMediaDeviceKind = "audiooutput";
    private readonly WebView2 webView;

    private readonly ClientBase2 signalling;

    private FileSelection configuration;

    private TaskCompletionSource<IEnumerable<MediaDevice>> enumerateDevicesTaskCompletionSource;
    public event EventHandler<IceConnectionStatusEventArgs> IceConnectionStatusChanged;
    public event EventHandler<(string errorCode, string errorMessage)> WebViewError;

    /// <param name="webView">The WebView2 control</param>
    /// <param name="signalling"></param>
    public WebRtcWebViewController(WebView2 webView, ClientBase2 signalling)
    {
        this.webView = webView;
        this.signalling = signalling;

        webView.CoreWebView2.WebMessageReceived += CoreWebView2_OnWebMessageReceived;
    }

    internal async Task<IEnumerable<MediaDevice>> EnumerateInputDevicesAsync()
    {
        return await EnumerateDevicesAsync(inputMediaDeviceKind);
    }

    internal async Task<IEnumerable<MediaDevice>> EnumerateOutputDevicesAsync()
    {
        return await EnumerateDevicesAsync(outputMediaDeviceKind);
    }

    internal async Task<IEnumerable<MediaDevice>> EnumerateDevicesAsync(string deviceKind = "")
    {
        // Only one enumeration can be pending, because a single completion source is shared with
        // the message handler; a second caller gets an error event and an empty list instead of
        // waiting.
        if (enumerateDevicesTaskCompletionSource != null)
        {
            WebViewError?.Invoke(this, ("ALREADY_ENUMERATING", LocalizationResources_DeviceConnection.DetectionOperationInProgress));
            return [];
        }

        // Continuations run asynchronously so that SetResult, called from the WebView message
        // handler, does not run the awaiting caller's code inline on that handler.
        enumerateDevicesTaskCompletionSource = new TaskCompletionSource<IEnumerable<MediaDevice>>(TaskCreationOptions.RunContinuationsAsynchronously);

        try
        {
            await RequestEnumerateDevices(deviceKind);

            var eventDevices = await enumerateDevicesTaskCompletionSource.Task;

            return eventDevices;
        }
        finally
        {
            // Cleared whether the request completed, failed or threw, so a later call can start a
            // new enumeration.
            enumerateDevicesTaskCompletionSource = null;
        }
    }

    /// <summary>
    ///     Receive the js messages from the webView using the webView2 browser communication API
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CoreWebView2_OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        // Every message from the page must be a JSON object with a "route" field; messages without
        // one are ignored, as are unknown routes.
        var jMessage = JObject.Parse(e.WebMessageAsJson);

        if (jMessage.TryGetValue("route", out var jRoute))
            switch (jRoute.Value<string>())
            {
                case "offer":
                    // A local description was set and locally created an offer SDP
                    SendOffer(jMessage);
                    break;
                case "icecandidate":
                    // A local ICE candidate has been found
                    SendIceCandidate(jMessage);
                    break;
                case "detectedmediadevices":
                    // The local audio IO devices have been enumerated
                    CompleteEnumerateDevicesRequest(jMessage);
                    break;
                case "icestatuschanged":
                    // The ICE connection status has changed
                    RaiseConnectionStatusEvent(jMessage);
                    break;
                default:
                    break;
            }
    }

    /// <summary>
    ///     Send an offer sdp to the remote device via the signalling channel
    /// </summary>
    /// <param name="jMessage"></param>
    private void SendOffer(JObject jMessage)
    {
        var offer = jMessage.ToObject<RtcOffer>();
        // The send is not awaited, so the handler returns at once and failures of the signalling
        // call are not observed here.
        signalling.SendOfferAsync(new TextValue(offer.Sdp), configuration);
    }

    /// <summary>
    ///     Send an ice candidate to the remote device via the signalling channel
    /// </summary>
    /// <param name="jMessage"></param>
    private void SendIceCandidate(JObject jMessage)
    {
        if (jMessage.TryGetValue("value", out var jValue))
        {
            var jConvertResult = jValue.ToObject<RtcCandidate>();
            signalling.SendIceCandidateAsync(new TextToken(jConvertResult.Candidate, jConvertResult.SdpMLineIndex));
        }
    }

    /// <summary>
    ///     Complete the promise of the EnumerateDevices method
    /// </summary>
    /// <param name="jMessage"></param>
    private void CompleteEnumerateDevicesRequest(JObject jMessage)
    {
        try
        {
            var convertResult = jMessage.ToObject<MediaDevices>();
            // This assumes an enumeration request is pending; an unrequested
            // "detectedmediadevices" message finds a null completion source.
            enumerateDevicesTaskCompletionSource.SetResult(convertResult.Devices);
        }
        catch (Exception e)
        {
            // A malformed device list faults the pending task, so the awaiting caller sees the
            // exception, and the error event is raised as well.
            enumerateDevicesTaskCompletionSource.SetException(e);
            WebViewError?.Invoke(this, ("ENUMERATION_ERROR" + e.Message, string.Format(LocalizationResources_DeviceConnection.ErrorDuringDetection, e.Message)));
        }
    }

    /// <summary>
    ///     Raises the ICE connection status event
    /// </summary>
    /// <param name="jMessage"></param>
    private void RaiseConnectionStatusEvent(JObject jMessage)
    {
        var e = jMessage.ToObject<RtcIceConnectionStatus>();
        IceConnectionStatusChanged?.Invoke(this, new IceConnectionStatusEventArgs(e));
    }


    /// <summary>
    ///     Initialize a connection with a remote device to transmit the audio
    /// </summary>
    /// <param name="configuration">the connection config</param>
    /// <param name="inputDeviceId">the local audio input device ID</param>
    /// <param name="outputDeviceId">the local audio output device ID</param>
    internal void InitializeAudioConnection(FileSelection configuration, string inputDeviceId, string outputDeviceId)
    {
        // Kept so that the offer created later by the page is sent with the same configuration.
        this.configuration = configuration;

        var iceServers = configuration.GetFiles().Select(e =>
        {
            // Servers without a user name get a credential-less entry; the others carry user name
            // and password for the relay.
            if (!e.HasUserName())
                return new RtcIceServer(new[]
                {
                    e.GetServerAddress()
                });

            return new RtcIceServer(new[]
            {
                e.GetServerAddress()
            }, e.Username, e.Password);
        }).ToArray();

        // Script calls into the WebView must run on the UI thread, hence the dispatcher; the
        // returned task is not awaited, so the call does not wait for the script to finish.
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            // The device IDs go in as JSON string literals, like the ICE server list.
            return webView.ExecuteScriptAsync($"InitialiseAudioCall({JsonConvert.SerializeObject(iceServers)}, {JsonConvert.SerializeObject(inputDeviceId)}, {JsonConvert.SerializeObject(outputDeviceId)})");
        });
    }

    /// <summary>
    ///     Close hanging up the peer
    /// </summary>
    internal void CloseAudioConnection()
    {
#pragma warning disable CS0168 // Variable is declared but never used
        var result = AppBootstrapper.MainWindow.Dispatcher.Invoke(() => { return webView.ExecuteScriptAsync("Hangup()"); });
#pragma warning restore CS0168 // Variable is declared but never used
    }

    /// <summary>
    ///    Set the remote ICE candidate in the local peer connection
    /// </summary>
    /// <param name="candidate">The ICE candidate</param>
    internal void SetRemoteIceCandidate(TextToken candidate)
    {
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            // The candidate text is serialized to a JSON string literal so quotes and special
            // characters survive inside the script.
            return webView.ExecuteScriptAsync($"setRemoteIceCandidate({JsonConvert.SerializeObject(candidate.Text)}, {candidate.GetLength()})");
        });
    }

    /// <summary>
    ///   Set the remote description in the local peer connection (answer) as string arrays because new line char issues with the web view
    /// </summary>
    /// <param name="answer">The answer</param>
    internal void SetRemoteAswer(TextValue answer)
    {
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            // The SDP is passed as a JSON array of lines split on CRLF, so line breaks never
            // appear inside the script text; the page side is expected to join them back.
            var sdpLines = JsonConvert.SerializeObject(answer.Text.Split(["\r\n"],StringSplitOptions.None));
            var expr = $"SetRemoteAnswer({sdpLines});";

            webView.ExecuteScriptAsync(expr);

        });
    }

    /// <summary>
    /// Request the enumeration of the local audio IO devices from the web view2 browser component
    /// </summary>
    private Task RequestEnumerateDevices(string deviceKind)
    {
        // The task from ExecuteScriptAsync is returned, so the caller awaits only the script
        // start, not the device list, which arrives later as a message.
        return AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            // An empty kind is passed through as an empty string argument to the page function.
            return webView.ExecuteScriptAsync($"EnumerateDevices(\"{deviceKind}\")");
        });
    }
}
