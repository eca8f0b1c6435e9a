/*
 * Protocol Buffers message type with one enum field, Status, stored as field 1. The zero value
 * Unspecified is the default and is never written, so a message that has only the default
 * serializes to zero bytes. Tags it does not recognise are kept in _unknownFields. Parsing,
 * merging, cloning, equality and hashing all carry those unknown fields, so a message round-trips
 * without loss.
 */
using System.Diagnostics.CodeAnalysis;
#pragma warning disable CA1050, CA1812, CS8981, IDE0079, IDE1006
public sealed partial class ReplyMessage : global::Google.Protobuf.IMessage<ReplyMessage>, global::Google.Protobuf.IBufferMessage
{
    private global::Google.Protobuf.UnknownFieldSet _unknownFields;
    private global::ReplyMessage.Types.Status status_;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ReplyMessage(ReplyMessage other) : this()
    {
        status_ = other.status_;
        // Unknown fields are cloned rather than shared, so changing the copy does not affect the
        // source.
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    private static readonly global::Google.Protobuf.MessageParser<ReplyMessage> _parser = new global::Google.Protobuf.MessageParser<ReplyMessage>(() => new ReplyMessage());

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.MessageParser<ReplyMessage> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor TypeDescriptor
    {
        // Position 15 in the file descriptor's message list; it must match the order of
        // declaration in the schema.
        get { return global::AdapterProtoReflection.Descriptor.MessageTypes[15]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    global::Google.Protobuf.Reflection.MessageDescriptor global::Google.Protobuf.IMessage.Descriptor
    {
        get { return TypeDescriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::ReplyMessage.Types.Status Status
    {
        get { return status_; }
        set
        {
            status_ = value;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as ReplyMessage);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ReplyMessage other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        if (Status != other.Status) return false;
        // Two messages with equal Status still differ if their preserved unknown fields differ.
        return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        // Unspecified is skipped, so a default message hashes the same as one that never had
        // Status set.
        if (Status != global::ReplyMessage.Types.Status.Unspecified) hash ^= Status.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return global::Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(global::Google.Protobuf.CodedOutputStream output)
    {
        // WriteRawMessage calls InternalWriteTo below.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void global::Google.Protobuf.IBufferMessage.InternalWriteTo(ref global::Google.Protobuf.WriteContext output)
    {
        if (Status != global::ReplyMessage.Types.Status.Unspecified)
        {
            // Tag 8 is field number 1 shifted left by 3 with wire type 0 (varint).
            output.WriteRawTag(8);
            output.WriteEnum((int)Status);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (Status != global::ReplyMessage.Types.Status.Unspecified)
        {
            // One byte for the tag plus the varint length of the value. Status 2 takes 1 + 1 = 2
            // bytes. A negative enum value takes 10 bytes for the value.
            size += 1 + global::Google.Protobuf.CodedOutputStream.ComputeEnumSize((int)Status);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ReplyMessage other)
    {
        if (other == null)
        {
            return;
        }
        // Only a non-default Status overwrites, so merging in a message with Unspecified keeps the
        // current value.
        if (other.Status != global::ReplyMessage.Types.Status.Unspecified)
        {
            Status = other.Status;
        }
        _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(global::Google.Protobuf.CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void global::Google.Protobuf.IBufferMessage.InternalMergeFrom(ref global::Google.Protobuf.ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 ends a group, so parsing stops and leaves the remaining input unread.
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }
            switch (tag)
            {
                default:
                    // Unrecognised tags are stored so re-serialising keeps fields from newer
                    // schemas.
                    _unknownFields = global::Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8: {
                    // The cast accepts any integer, including values the enum does not define.
                    Status = (global::ReplyMessage.Types.Status)input.ReadEnum();
                    break;
                }
            }
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ReplyMessage Clone()
    {
        return new ReplyMessage(this);
    }

}

#pragma warning restore CA1050, CA1812, CS8981, IDE0079, IDE1006
