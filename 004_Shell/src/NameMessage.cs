public sealed class NameMessage : Google.Protobuf.IMessage<NameMessage>
	, Google.Protobuf.IMessage
	, System.IEquatable<NameMessage>
	, Google.Protobuf.IDeepCloneable<NameMessage>
	, Google.Protobuf.IBufferMessage
{
	private Google.Protobuf.UnknownFieldSet _unknownFields;
	private string name_ = "";
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public NameMessage() {
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public NameMessage(NameMessage other) : this() {
		name_ = other.name_;
		_unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
	}
	private static readonly Google.Protobuf.MessageParser<NameMessage> _parser = new Google.Protobuf.MessageParser<NameMessage>(NameMessageFactory.Instance.Create);
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static Google.Protobuf.MessageParser<NameMessage> Parser { get { return _parser; } }
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static Google.Protobuf.Reflection.MessageDescriptor TypeDescriptor {
		get { return ProtoReflection.GetFileDescriptor().MessageTypes [5]; }
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
		get { return TypeDescriptor; }
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public NameMessage Clone() {
		return new NameMessage(this);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public string Name {
		get {
			return name_;
		}
		set {
			name_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, StringDecoder.GetString(1375937116));
		}
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override bool Equals(object other) {
		return Equals(other as NameMessage);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool Equals(NameMessage other) {
		if (ReferenceEquals(other, null)) {
			return false;
		}
		if (ReferenceEquals(other, this)) {
			return true;
		}
		if (Name != other.Name) return false;
		return Equals(_unknownFields, other._unknownFields);
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override int GetHashCode() {
		int hash = 1;
		if (Name.Length != 0) hash ^= Name.GetHashCode();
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
		if (Name.Length != 0) {
			output.WriteRawTag(10);
			output.WriteString(Name);
		}
		if (_unknownFields != null) {
			_unknownFields.WriteTo(ref output);
		}
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public int CalculateSize() {
		int size = 0;
		if (Name.Length != 0) {
			size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Name);
		}
		if (_unknownFields != null) {
			size += _unknownFields.CalculateSize();
		}
		return size;
	}
	[System.Diagnostics.DebuggerNonUserCode()]
	[System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void MergeFrom(NameMessage other) {
		if (other == null) {
			return;
		}
		if (other.Name.Length != 0) {
			Name = other.Name;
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
				case 10: {
					Name = input.ReadString();
					break;
				}
			}
		}
	}
	[System.Serializable]
	private sealed class NameMessageFactory {
		public static readonly NameMessageFactory Instance = new NameMessageFactory();
		internal NameMessage Create() {
			return new NameMessage();
		}
	}
}
