using System;
using Google.Protobuf;
using Google.Protobuf.Reflection;

/// <summary>
/// Protobuf message of three strings (fields 1, 2 and 3), the data form of TextTriplet; the items of
/// ServerListMessage and ItemBatch. Empty strings are not written.
/// </summary>
public sealed class LabeledStrings : IMessage<LabeledStrings>, IBufferMessage
{
    private static readonly MessageParser<LabeledStrings> parser = new MessageParser<LabeledStrings>(() => new LabeledStrings());
    private UnknownFieldSet unknownFields;
    private string firstValue = string.Empty;
    private string secondValue = string.Empty;
    private string thirdValue = string.Empty;

    public LabeledStrings()
    {
    }

    public LabeledStrings(LabeledStrings other) : this()
    {
        firstValue = other.firstValue;
        secondValue = other.secondValue;
        thirdValue = other.thirdValue;
        unknownFields = UnknownFieldSet.Clone(other.unknownFields);
    }

    public static MessageParser<LabeledStrings> Parser => parser;

    public static MessageDescriptor Descriptor => ProtoReflection.GetFileDescriptor().MessageTypes[ProtoReflection.LabeledStringsIndex];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public string FirstValue
    {
        get => firstValue;
        set => firstValue = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public string SecondValue
    {
        get => secondValue;
        set => secondValue = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public string ThirdValue
    {
        get => thirdValue;
        set => thirdValue = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public LabeledStrings Clone() => new LabeledStrings(this);

    public override bool Equals(object other) => Equals(other as LabeledStrings);

    public bool Equals(LabeledStrings other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(other, this))
            return true;
        return FirstValue == other.FirstValue && SecondValue == other.SecondValue && ThirdValue == other.ThirdValue
            && Equals(unknownFields, other.unknownFields);
    }

    public override int GetHashCode() => HashCode.Combine(FirstValue, SecondValue, ThirdValue, unknownFields);

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (FirstValue.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(FirstValue);
        }
        if (SecondValue.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(SecondValue);
        }
        if (ThirdValue.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(ThirdValue);
        }
        unknownFields?.WriteTo(ref output);
    }

    public int CalculateSize()
    {
        int size = 0;
        if (FirstValue.Length != 0)
            size += 1 + CodedOutputStream.ComputeStringSize(FirstValue);
        if (SecondValue.Length != 0)
            size += 1 + CodedOutputStream.ComputeStringSize(SecondValue);
        if (ThirdValue.Length != 0)
            size += 1 + CodedOutputStream.ComputeStringSize(ThirdValue);
        if (unknownFields != null)
            size += unknownFields.CalculateSize();
        return size;
    }

    public void MergeFrom(LabeledStrings other)
    {
        if (other == null)
            return;
        if (other.FirstValue.Length != 0)
            FirstValue = other.FirstValue;
        if (other.SecondValue.Length != 0)
            SecondValue = other.SecondValue;
        if (other.ThirdValue.Length != 0)
            ThirdValue = other.ThirdValue;
        unknownFields = UnknownFieldSet.MergeFrom(unknownFields, other.unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
                return;
            switch (tag)
            {
                case 10:
                    FirstValue = input.ReadString();
                    break;
                case 18:
                    SecondValue = input.ReadString();
                    break;
                case 26:
                    ThirdValue = input.ReadString();
                    break;
                default:
                    unknownFields = UnknownFieldSet.MergeFieldFrom(unknownFields, ref input);
                    break;
            }
        }
    }
}
