/// <summary>What the update prompts (UpdateDialogBuilder, UpdatePrompt) report after the update check.</summary>
internal enum InstallAction
{
    None,
    Skip,
    Update,
    ForceUpdate,
    InstallOptional,
    InstallMandatory,
}
