// The audio call page: one RTCPeerConnection with the local microphone; everything it learns goes
// to the controller as { route: ... } messages (offer, icecandidate, detectedmediadevices,
// icestatuschanged), and the controller calls the functions below.
var peer = null;

function post(message) {
  window.chrome.webview.postMessage(message);
}

function EnumerateDevices(kind) {
  navigator.mediaDevices.enumerateDevices().then(function (devices) {
    post({
      route: "detectedmediadevices",
      devices: devices
        .filter(function (d) { return !kind || d.kind === kind; })
        .map(function (d) { return { deviceId: d.deviceId, kind: d.kind, label: d.label, groupId: d.groupId }; })
    });
  });
}

function InitialiseAudioCall(iceServers, inputDeviceId, outputDeviceId) {
  Hangup();
  peer = new RTCPeerConnection({ iceServers: iceServers });
  peer.onicecandidate = function (e) {
    if (e.candidate) post({ route: "icecandidate", value: { candidate: e.candidate.candidate, sdpMLineIndex: e.candidate.sdpMLineIndex } });
  };
  peer.oniceconnectionstatechange = function () {
    post({ route: "icestatuschanged", connectionStatus: peer.iceConnectionState });
  };
  var audio = document.getElementById("remoteAudio");
  peer.ontrack = function (e) { audio.srcObject = e.streams[0]; };
  if (outputDeviceId && audio.setSinkId) audio.setSinkId(outputDeviceId);
  var constraints = { audio: inputDeviceId ? { deviceId: { exact: inputDeviceId } } : true };
  navigator.mediaDevices.getUserMedia(constraints).then(function (stream) {
    stream.getTracks().forEach(function (track) { peer.addTrack(track, stream); });
    return peer.createOffer();
  }).then(function (offer) {
    return peer.setLocalDescription(offer);
  }).then(function () {
    post({ route: "offer", sdp: peer.localDescription.sdp, type: peer.localDescription.type });
  });
}

function Hangup() {
  if (peer) {
    peer.getSenders().forEach(function (s) { if (s.track) s.track.stop(); });
    peer.close();
    peer = null;
  }
}

function setRemoteIceCandidate(candidate, sdpMLineIndex) {
  if (peer) peer.addIceCandidate({ candidate: candidate, sdpMLineIndex: sdpMLineIndex });
}

function SetRemoteAnswer(sdpLines) {
  if (peer) peer.setRemoteDescription({ type: "answer", sdp: sdpLines.join("\r\n") });
}
