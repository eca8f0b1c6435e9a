/*
 * Protocol Buffers message holding two repeated string fields and one single string, serialized by
 * hand over the Google.Protobuf runtime. Field 1 is the names list, field 2 the labels list and
 * field 3 the value, encoded under tags 10, 18 and 26 (field number shifted left three bits plus
 * wire type 2 for length-delimited data). Writing, sizing, parsing and merging follow the same
 * rule: the repeated fields are always processed, the value only when non-empty, and unrecognized
 * fields are kept in the unknown field set so they survive a round trip.
 */
using System;
using System.Collections.Generic;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

public sealed partial class StringListMessage : IMessage<StringListMessage>, IMessage, IEquatable<StringListMessage>, IDeepCloneable<StringListMessage>, IBufferMessage
{
    /// <summary>
    /// The shared parser creates fresh instances through the nested factory before filling them
    /// from input.
    /// </summary>
    private static readonly MessageParser<StringListMessage> _parser = new MessageParser<StringListMessage>(MessageFactory.Instance.Create);
    private static readonly FieldCodec<string> NamesCodec = FieldCodec.ForString(10u);
    private static readonly FieldCodec<string> LabelsCodec = FieldCodec.ForString(18u);

    private UnknownFieldSet _unknownFields;
    private readonly RepeatedField<string> _names = new RepeatedField<string>();
    private readonly RepeatedField<string> _labels = new RepeatedField<string>();
    /// <summary>
    /// Starts empty rather than null; the setter keeps it non-null, and an empty value means "not
    /// set" for writing, sizing, hashing and merging.
    /// </summary>
    private string _value = string.Empty;

    public StringListMessage()
    {
    }

    public StringListMessage(StringListMessage other) : this()
    {
        // Cloning the repeated fields gives the copy its own lists, so adding to one message's
        // Names leaves the other's unchanged; the strings themselves are immutable.
        _names = other._names.Clone();
        _labels = other._labels.Clone();
        _value = other._value;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public static MessageParser<StringListMessage> Parser
    {
        get { return _parser; }
    }

    public static MessageDescriptor Descriptor
    {
        get { return AdapterProtoReflection.GetDescriptor().MessageTypes[11]; }
    }

    MessageDescriptor IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    public RepeatedField<string> Names
    {
        get { return _names; }
    }

    public RepeatedField<string> Labels
    {
        get { return _labels; }
    }

    public string Value
    {
        get { return _value; }
        // Null is rejected with an ArgumentNullException; assign the empty string to clear the
        // value.
        set { _value = ProtoPreconditions.CheckNotNull(value, nameof(value)); }
    }

    public StringListMessage Clone()
    {
        return new StringListMessage(this);
    }

    public override bool Equals(object other)
    {
        return Equals(other as StringListMessage);
    }

    public bool Equals(StringListMessage other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // RepeatedField equality compares element by element in order, so ["a","b"] and ["b","a"]
        // are unequal.
        if (!_names.Equals(other._names))
        {
            return false;
        }
        if (!_labels.Equals(other._labels))
        {
            return false;
        }
        if (Value != other.Value)
        {
            return false;
        }
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        int hash = 1;
        hash ^= _names.GetHashCode();
        hash ^= _labels.GetHashCode();
        // Skipping an empty value keeps the hash of a fresh message equal to that of one whose
        // value was explicitly set to empty, consistent with Equals.
        if (Value.Length != 0)
        {
            hash ^= Value.GetHashCode();
        }
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        _names.WriteTo(ref output, NamesCodec);
        _labels.WriteTo(ref output, LabelsCodec);
        if (Value.Length != 0)
        {
            // Tag 26 is field 3 with wire type 2; WriteString then writes the length prefix
            // followed by the UTF-8 bytes.
            output.WriteRawTag(26);
            output.WriteString(Value);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        int size = 0;
        size += _names.CalculateSize(NamesCodec);
        size += _labels.CalculateSize(LabelsCodec);
        if (Value.Length != 0)
        {
            // One byte for the tag plus the length prefix and the bytes: for "abc" that is 1 + 1 +
            // 3 = 5.
            size += 1 + CodedOutputStream.ComputeStringSize(Value);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    public void MergeFrom(StringListMessage other)
    {
        if (other == null)
        {
            return;
        }
        // Repeated fields are appended, not replaced: merging ["b"] into ["a"] gives ["a","b"],
        // whereas the value is overwritten only by a non-empty one.
        _names.Add(other._names);
        _labels.Add(other._labels);
        if (other.Value.Length != 0)
        {
            Value = other.Value;
        }
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the input, which ends the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 marks the end of an enclosing group, so parsing of this message stops
            // there.
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                default:
                    // Unrecognized tags are stored rather than dropped, so they are written back
                    // out by InternalWriteTo.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 10:
                    // AddEntriesFrom appends, so several occurrences of field 1 in the input
                    // accumulate in one list.
                    _names.AddEntriesFrom(ref input, NamesCodec);
                    break;
                case 18:
                    _labels.AddEntriesFrom(ref input, LabelsCodec);
                    break;
                case 26:
                    // A later occurrence of field 3 in the same input overwrites an earlier one.
                    Value = input.ReadString();
                    break;
            }
        }
    }

    [Serializable]
    private sealed class MessageFactory
    {
        public static readonly MessageFactory Instance = new MessageFactory();

        internal StringListMessage Create()
        {
            return new StringListMessage();
        }
    }
}
