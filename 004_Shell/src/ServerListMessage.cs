using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

public sealed class ServerListMessage : IMessage<ServerListMessage>, IMessage, IEquatable<ServerListMessage>, IDeepCloneable<ServerListMessage>, IBufferMessage
{
    private UnknownFieldSet unknownFields;
    private string label = string.Empty;
    private readonly RepeatedField<LabeledStrings> servers = new RepeatedField<LabeledStrings>();

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ServerListMessage()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ServerListMessage(ServerListMessage other) : this()
    {
        label = other.label;
        servers = other.servers.Clone();
        unknownFields = UnknownFieldSet.Clone(other.unknownFields);
    }

    private static readonly MessageParser<ServerListMessage> parser = new MessageParser<ServerListMessage>(ServerListFactory.Instance.Create);
    private static readonly FieldCodec<LabeledStrings> serversCodec = FieldCodec.ForMessage<LabeledStrings>(18u, LabeledStrings.Parser);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<ServerListMessage> Parser
    {
        get { return parser; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor ReflectionDescriptor
    {
        get { return ProtoReflection.GetFileDescriptor().MessageTypes[13]; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor
    {
        get { return ReflectionDescriptor; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ServerListMessage Clone()
    {
        return new ServerListMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Label
    {
        get { return label; }
        set { label = ProtoPreconditions.CheckNotNull(value, StringDecoder.GetString(1375937116)); }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public RepeatedField<LabeledStrings> Servers
    {
        get { return servers; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as ServerListMessage);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(ServerListMessage other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        if (Label != other.Label)
        {
            return false;
        }
        if (!servers.Equals(other.servers))
        {
            return false;
        }
        return Equals(unknownFields, other.unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (Label.Length != 0)
        {
            hash ^= Label.GetHashCode();
        }
        hash ^= servers.GetHashCode();
        if (unknownFields != null)
        {
            hash ^= unknownFields.GetHashCode();
        }
        return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Label.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(Label);
        }
        servers.WriteTo(ref output, serversCodec);
        if (unknownFields != null)
        {
            unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (Label.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(Label);
        }
        size += servers.CalculateSize(serversCodec);
        if (unknownFields != null)
        {
            size += unknownFields.CalculateSize();
        }
        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(ServerListMessage other)
    {
        if (other == null)
        {
            return;
        }
        if (other.Label.Length != 0)
        {
            Label = other.Label;
        }
        servers.Add(other.servers);
        unknownFields = UnknownFieldSet.MergeFrom(unknownFields, other.unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                default:
                    unknownFields = UnknownFieldSet.MergeFieldFrom(unknownFields, ref input);
                    break;
                case 10:
                    Label = input.ReadString();
                    break;
                case 18:
                    servers.AddEntriesFrom(ref input, serversCodec);
                    break;
            }
        }
    }

    [Serializable]
    private sealed class ServerListFactory
    {
        public static readonly ServerListFactory Instance = new ServerListFactory();

        internal ServerListMessage Create()
        {
            return new ServerListMessage();
        }
    }
}
