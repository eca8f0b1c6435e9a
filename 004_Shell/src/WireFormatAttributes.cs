using System;

/// <summary>Marks a struct as a wire record whose fields carry [Length(n)] slot numbers.</summary>
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
internal sealed class WireFormatAttribute : Attribute
{
}

/// <summary>Marks a struct as a message record (a wire record sent as one message).</summary>
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
internal sealed class MessageRecordAttribute : Attribute
{
}

/// <summary>The field's 0-based slot in the wire layout.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
internal sealed class LengthAttribute : Attribute
{
    public LengthAttribute(int slot)
    {
        Slot = slot;
    }

    public int Slot { get; }
}
