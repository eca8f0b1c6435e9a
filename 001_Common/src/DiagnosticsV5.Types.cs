using System;

/// <summary>Marks the structs whose fields carry [Value(n)] positions (DiagnosticsV5.cs).</summary>
[AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
internal sealed class ClassMarkerAttribute : Attribute
{
}

/// <summary>The payload TaggedValue carries; no code reads its contents.</summary>
internal struct ItemValue
{
}
