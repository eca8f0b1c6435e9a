/// <summary>The owner of reassembly tables (TransmissionWindow), reset when a fragment is resent.</summary>
internal interface ConnectionOwner
{
    bool IsActive();
    void Reset(bool all);
}
