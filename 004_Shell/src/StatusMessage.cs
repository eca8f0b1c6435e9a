public sealed class StatusMessage : Google.Protobuf.IMessage<StatusMessage>
	, Google.Protobuf.IMessage
	, System.IEquatable<StatusMessage>
	, Google.Protobuf.IDeepCloneable<StatusMessage>
	, Google.Protobuf.IBufferMessage
{
	private Google.Protobuf.UnknownFieldSet _unknownFields;
	private StatusMessage.StatusValues.StatusCode status_ = StatusMessage.StatusValues.StatusCode.Success;
	private string detail_ = "";
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public StatusMessage() {
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public StatusMessage(StatusMessage other) : this() {
		status_ = other.status_;
		detail_ = other.detail_;
		_unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
	}
	private static readonly Google.Protobuf.MessageParser<StatusMessage> _parser = new Google.Protobuf.MessageParser<StatusMessage>(() => new StatusMessage());
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static Google.Protobuf.MessageParser<StatusMessage> Parser { get { return _parser; } }
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static Google.Protobuf.Reflection.MessageDescriptor TypeDescriptor {
		get { return ProtoReflection.GetFileDescriptor().MessageTypes [19]; }
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
		get { return TypeDescriptor; }
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public StatusMessage Clone() {
		return new StatusMessage(this);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public StatusMessage.StatusValues.StatusCode Status {
		get { return status_; }
		set {
			status_ = value;
		}
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public string Detail {
		get { return detail_; }
		set {
			detail_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, StringDecoder.GetString(1375937116));
		}
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override bool Equals(object other) {
		return Equals(other as StatusMessage);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool Equals(StatusMessage other) {
		if (ReferenceEquals(other, null)) {
			return false;
		}
		if (ReferenceEquals(other, this)) {
			return true;
		}
		if (Status != other.Status) return false;
		if (Detail != other.Detail) return false;
		return Equals(_unknownFields, other._unknownFields);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override int GetHashCode() {
		int hash = 1;
		if (Status != StatusMessage.StatusValues.StatusCode.Success) hash ^= Status.GetHashCode();
		if (Detail.Length != 0) hash ^= Detail.GetHashCode();
		if (_unknownFields != null) {
			hash ^= _unknownFields.GetHashCode();
		}
		return hash;
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override string ToString() {
		return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void WriteTo(Google.Protobuf.CodedOutputStream output) {
		output.WriteRawMessage(this);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
		if (Status != StatusMessage.StatusValues.StatusCode.Success) {
			output.WriteRawTag(8);
			output.WriteEnum((int) Status);
		}
		if (Detail.Length != 0) {
			output.WriteRawTag(18);
			output.WriteString(Detail);
		}
		if (_unknownFields != null) {
			_unknownFields.WriteTo(ref output);
		}
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public int CalculateSize() {
		int size = 0;
		if (Status != StatusMessage.StatusValues.StatusCode.Success) {
			size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int) Status);
		}
		if (Detail.Length != 0) {
			size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Detail);
		}
		if (_unknownFields != null) {
			size += _unknownFields.CalculateSize();
		}
		return size;
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void MergeFrom(StatusMessage other) {
		if (other == null) {
			return;
		}
		if (other.Status != StatusMessage.StatusValues.StatusCode.Success) {
			Status = other.Status;
		}
		if (other.Detail.Length != 0) {
			Detail = other.Detail;
		}
		_unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void MergeFrom(Google.Protobuf.CodedInputStream input) {
		input.ReadRawMessage(this);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
		uint tag;
		while ((tag = input.ReadTag()) != 0) {
			if ((tag & 7) == 4) {
				return;
			}
			switch (tag) {
				default:
					_unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
					break;
				case 8: {
					Status = (StatusMessage.StatusValues.StatusCode) input.ReadEnum();
					break;
				}
				case 18: {
					Detail = input.ReadString();
					break;
				}
			}
		}
	}
	[System.Serializable]
	private sealed class StatusMessageFactory {
		public static readonly StatusMessageFactory Instance = new StatusMessageFactory();
	}
	#region Nested types
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static class StatusValues {
		public enum StatusCode {
			[Google.Protobuf.Reflection.OriginalName("SUCCESS")] Success = 0, 
			[Google.Protobuf.Reflection.OriginalName("GENERIC_ERROR")] GenericError = 1, 
			[Google.Protobuf.Reflection.OriginalName("FEATURE_DISABLED")] FeatureDisabled = 2, 
		}
	}
	#endregion Nested types
}
