using System;

/// <summary>What a file-transfer chunk carries.</summary>
[Flags]
internal enum TransferChunkFlags
{
    None = 0,
    Query = 1,
    Begin = 2,
    Data = 4,
    End = 8,
    Complete = 16,
    Cancel = 32,
    Overwrite = 64,
    Resume = 128,
}
