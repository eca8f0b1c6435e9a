/*
 * Declares four plain data structs whose fields carry Value attributes numbered from zero in
 * declaration order; the symbol defined here is visible only within this file.
 */
#define quiet_warning_if

[ClassMarker]
internal struct TaggedValue
{
    [Value(0)]
    public int Index;

    [Value(1)]
    public ItemValue Payload;
}

[ClassMarker]
internal struct StatusFlags
{
    [Value(0)]
    public bool IsEnabled;

    [Value(1)]
    public int Rank;

    [Value(2)]
    public int Limit;

    [Value(3)]
    public int Offset;
}

[ClassMarker]
internal struct ActivationState
{
    [Value(0)]
    public bool IsActive;
}

[ClassMarker]
internal struct LabelValue
{
    [Value(0)]
    public string Label;
}
