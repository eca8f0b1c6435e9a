using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;

public sealed class ItemBatch : IMessage<ItemBatch>, IMessage, IEquatable<ItemBatch>, IDeepCloneable<ItemBatch>, IBufferMessage
{
    private static readonly MessageParser<ItemBatch> _parser = new MessageParser<ItemBatch>(() => new ItemBatch());
    private static readonly FieldCodec<LabeledStrings> _itemsCodec = FieldCodec.ForMessage(18u, LabeledStrings.Parser);

    private UnknownFieldSet _unknownFields;
    private string _name = string.Empty;
    private readonly RepeatedField<LabeledStrings> _items = new RepeatedField<LabeledStrings>();

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ItemBatch()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ItemBatch(ItemBatch other) : this()
    {
        _name = other._name;
        _items = other._items.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<ItemBatch> Parser
    {
        get { return _parser; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor
    {
        get { return ProtoReflection.GetFileDescriptor().MessageTypes[16]; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ItemBatch Clone()
    {
        return new ItemBatch(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Name
    {
        get { return _name; }
        set { _name = ProtoPreconditions.CheckNotNull(value, nameof(value)); }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public RepeatedField<LabeledStrings> Items
    {
        get { return _items; }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as ItemBatch);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(ItemBatch other)
    {
        if (other == null)
            return false;
        if (ReferenceEquals(other, this))
            return true;
        if (Name != other.Name)
            return false;
        if (!_items.Equals(other._items))
            return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (Name.Length != 0)
            hash ^= Name.GetHashCode();
        hash ^= _items.GetHashCode();
        if (_unknownFields != null)
            hash ^= _unknownFields.GetHashCode();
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
        if (Name.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(Name);
        }
        _items.WriteTo(ref output, _itemsCodec);
        if (_unknownFields != null)
            _unknownFields.WriteTo(ref output);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (Name.Length != 0)
            size += 1 + CodedOutputStream.ComputeStringSize(Name);
        size += _items.CalculateSize(_itemsCodec);
        if (_unknownFields != null)
            size += _unknownFields.CalculateSize();
        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(ItemBatch other)
    {
        if (other == null)
            return;
        if (other.Name.Length != 0)
            Name = other.Name;
        _items.Add((IEnumerable<LabeledStrings>)other._items);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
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
                return;
            switch (tag)
            {
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 10:
                    Name = input.ReadString();
                    break;
                case 18:
                    _items.AddEntriesFrom(ref input, _itemsCodec);
                    break;
            }
        }
    }
}
