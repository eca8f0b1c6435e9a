using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

public sealed class StatusMessage5 : IMessage<StatusMessage5>, IMessage, IEquatable<StatusMessage5>, IDeepCloneable<StatusMessage5>, IBufferMessage
{
    private static readonly MessageParser<StatusMessage5> parser = new MessageParser<StatusMessage5>(() => new StatusMessage5());

    private UnknownFieldSet unknownFields;
    private ResultCodes.ResultCode status;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public StatusMessage5()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public StatusMessage5(StatusMessage5 other) : this()
    {
        this.status = other.status;
        this.unknownFields = UnknownFieldSet.Clone(other.unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<StatusMessage5> Parser => parser;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ProtoReflection.GetFileDescriptor().MessageTypes[15];

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ResultCodes.ResultCode Status
    {
        get => this.status;
        set => this.status = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public StatusMessage5 Clone()
    {
        return new StatusMessage5(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return this.Equals(other as StatusMessage5);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(StatusMessage5 other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (this.Status != other.Status)
        {
            return false;
        }

        return Equals(this.unknownFields, other.unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (this.Status != ResultCodes.ResultCode.Success)
        {
            hash ^= this.Status.GetHashCode();
        }

        if (this.unknownFields != null)
        {
            hash ^= this.unknownFields.GetHashCode();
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
        if (this.Status != ResultCodes.ResultCode.Success)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int)this.Status);
        }

        if (this.unknownFields != null)
        {
            this.unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (this.Status != ResultCodes.ResultCode.Success)
        {
            size += 1 + CodedOutputStream.ComputeEnumSize((int)this.Status);
        }

        if (this.unknownFields != null)
        {
            size += this.unknownFields.CalculateSize();
        }

        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(StatusMessage5 other)
    {
        if (other == null)
        {
            return;
        }

        if (other.Status != ResultCodes.ResultCode.Success)
        {
            this.Status = other.Status;
        }

        this.unknownFields = UnknownFieldSet.MergeFrom(this.unknownFields, other.unknownFields);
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

            if (tag == 8)
            {
                this.Status = (ResultCodes.ResultCode)input.ReadEnum();
            }
            else
            {
                this.unknownFields = UnknownFieldSet.MergeFieldFrom(this.unknownFields, ref input);
            }
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static class ResultCodes
    {
        public enum ResultCode
        {
            [OriginalName("SUCCESS")]
            Success = 0,
            [OriginalName("GENERIC_ERROR")]
            GenericError = 1,
        }
    }
}
