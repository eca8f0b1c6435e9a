using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

/// <summary>
/// Request to set an adapter's IPv4: adapter name (1), address (2), mask (3) and whether DHCP is
/// asked for (4). The service hands it to PingHandler2 as a ConnectionSettings.
/// </summary>
public sealed partial class AdapterIPv4Message : pb::IMessage<AdapterIPv4Message>, pb::IBufferMessage
{
    private static readonly pb::MessageParser<AdapterIPv4Message> _parser = new pb::MessageParser<AdapterIPv4Message>(() => new AdapterIPv4Message());
    private pb::UnknownFieldSet _unknownFields;
    private string name_ = "";
    private string address_ = "";
    private string mask_ = "";
    private bool dhcp_;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AdapterIPv4Message> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor
    {
        get { return global::AdapterProtoReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AdapterIPv4Message()
    {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AdapterIPv4Message(AdapterIPv4Message other) : this()
    {
        name_ = other.name_;
        address_ = other.address_;
        mask_ = other.mask_;
        dhcp_ = other.dhcp_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AdapterIPv4Message Clone()
    {
        return new AdapterIPv4Message(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name
    {
        get { return name_; }
        set { name_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Address
    {
        get { return address_; }
        set { address_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Mask
    {
        get { return mask_; }
        set { mask_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Dhcp
    {
        get { return dhcp_; }
        set { dhcp_ = value; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as AdapterIPv4Message);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AdapterIPv4Message other)
    {
        if (ReferenceEquals(other, null)) return false;
        if (ReferenceEquals(other, this)) return true;
        if (Name != other.Name || Address != other.Address || Mask != other.Mask || Dhcp != other.Dhcp) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (Name.Length != 0) hash ^= Name.GetHashCode();
        if (Address.Length != 0) hash ^= Address.GetHashCode();
        if (Mask.Length != 0) hash ^= Mask.GetHashCode();
        if (Dhcp != false) hash ^= Dhcp.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
        if (Name.Length != 0) { output.WriteRawTag(10); output.WriteString(Name); }
        if (Address.Length != 0) { output.WriteRawTag(18); output.WriteString(Address); }
        if (Mask.Length != 0) { output.WriteRawTag(26); output.WriteString(Mask); }
        if (Dhcp != false) { output.WriteRawTag(32); output.WriteBool(Dhcp); }
        if (_unknownFields != null) _unknownFields.WriteTo(ref output);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (Name.Length != 0) size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
        if (Address.Length != 0) size += 1 + pb::CodedOutputStream.ComputeStringSize(Address);
        if (Mask.Length != 0) size += 1 + pb::CodedOutputStream.ComputeStringSize(Mask);
        if (Dhcp != false) size += 1 + 1;
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AdapterIPv4Message other)
    {
        if (other == null) return;
        if (other.Name.Length != 0) Name = other.Name;
        if (other.Address.Length != 0) Address = other.Address;
        if (other.Mask.Length != 0) Mask = other.Mask;
        if (other.Dhcp != false) Dhcp = other.Dhcp;
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }
            switch (tag)
            {
                default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 10: Name = input.ReadString(); break;
                case 18: Address = input.ReadString(); break;
                case 26: Mask = input.ReadString(); break;
                case 32: Dhcp = input.ReadBool(); break;
            }
        }
    }
}
