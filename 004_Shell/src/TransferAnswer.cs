/// <summary>The user's answer for a file that already exists at the target.</summary>
internal enum TransferAnswer
{
    None,
    Overwrite,
    OverwriteAll,
    Resume,
    ResumeAll,
    Skip,
    SkipAll,
    Cancel,
}
