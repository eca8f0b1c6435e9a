internal sealed class StateTransition : HandlerBase {
    public StateTransition(SerialPortConnection owner) : base(owner) { }

	public override void Connect() {
		Owner.SendPortConfigRequest();
		Owner.CurrentState = new ActiveChannelState(Owner);
	}
}
internal sealed class DeviceVersions {
	public int ProtocolVersion { get; set; }
	public string ClientVersion { get; set; }
	public string FirmwareVersion { get; set; }
}
